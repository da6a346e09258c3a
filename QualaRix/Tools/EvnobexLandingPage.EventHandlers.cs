/*
 * Event handlers that a Blazor landing page editor's markup binds to. Most of them flip visibility
 * flags, set string keys for modes, tabs and devices, or pass slider and input values on to the
 * component's shared change methods. Every handler reads and writes the private fields of the same
 * partial component, so one flag can be set from several places. The three top menus exclude each
 * other: each toggle opens its own menu and closes the other two. Background edits save a copy of
 * the background before the first change of a run, then write the new value and call
 * OnBackgroundPropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Evnobex.Components.Tools
{
    public partial class EvnobexLandingPage : Evnobex.Components.Common.EvnobexResponsiveComponentBase, IAsyncDisposable
    {
        // File menu actions
        private void OnFileMenuToggle() { _showFileMenu = !_showFileMenu; _showTemplateMenu = false; _showHelpMenu = false; }
        /// <summary>
        /// Mouse leave clears only this menu's flag, because opening it through its toggle has
        /// already closed the Template and Help menus.
        /// </summary>
        private void OnFileMenuMouseLeave() { _showFileMenu = false; }
        /// <summary>
        /// Nothing is reset here. The handler closes the menu and raises _showNewProjectConfirm, so
        /// the new project waits until the user answers the confirmation dialog.
        /// </summary>
        private void OnCreateNewProjectPreLoad() { _showFileMenu = false; _showNewProjectConfirm = true; }
        /// <summary>
        /// The menu flag is cleared before the popup opens, so the dropdown does not stay open
        /// behind the popup.
        /// </summary>
        private void OnCreateNewPageActive() { _showFileMenu = false; OpenNewPagePopup(); }
        private void OnFileOpenClick() { _showFileMenu = false; OpenBptlFilePicker(); }

        // Template menu
        private void OnTemplateMenuToggle() { _showTemplateMenu = !_showTemplateMenu; _showFileMenu = false; _showHelpMenu = false; }
        /// <summary>
        /// Mouse leave closes only this menu. It does not toggle, so a second leave event changes
        /// nothing.
        /// </summary>
        private void OnTemplateMenuMouseLeave() { _showTemplateMenu = false; }

        // Help menu
        private void OnHelpMenuToggle() { _showHelpMenu = !_showHelpMenu; _showFileMenu = false; _showTemplateMenu = false; }
        private void OnHelpMenuMouseLeave() { _showHelpMenu = false; }
        /// <summary>
        /// Unlike the File menu items, the Help items leave _showHelpMenu unchanged. The menu
        /// closes only through its toggle or mouse leave.
        /// </summary>
        private void OnHelpShortcutsClick() { OpenHelp(HelpTopic.Shortcuts); }
        private void OnHelpBusinessPageClick() { OpenHelp(HelpTopic.BusinessPage); }
        private void OnHelpGdprClick() { OpenHelp(HelpTopic.Gdpr); }
        private void OnHelpRecruitingClick() { OpenHelp(HelpTopic.Recruiting); }

        // Project settings
        private void OnProjectSettingsToggle() { _showProjectSettings = !_showProjectSettings; }
        private void OnProjectSettingsMouseLeave() { _showProjectSettings = false; }
        /// <summary>
        /// The raw input is written straight into _project with no trimming or checks, so an empty
        /// string is stored as it is.
        /// </summary>
        private void OnProjectNameInput(string v) { _project.Name = v; }
        private void OnProjectBaseUrlInput(string v) { _project.BaseUrl = v; }

        // History
        private void OnHistoryToggle() { _showHistory = !_showHistory; }
        /// <summary>
        /// The handler returns SetMode's Task, so Blazor awaits the mode switch before it
        /// re-renders.
        /// </summary>
        private Task OnEditModeClick() => SetMode(LandingPageMode.Edit);
        private Task OnViewModeClick() => SetMode(LandingPageMode.View);
        private void CaptureTabScrollRef(ElementReference value) { _tabScrollRef = value; }

        // Rename tab
        private void OnRenameInput(ChangeEventArgs e) { _renameDraft = e.Value?.ToString() ?? string.Empty; }
        /// <summary>
        /// This reference is set when the rename input renders. It is the same kind of capture as
        /// the tab scroll reference above.
        /// </summary>
        private void CaptureRenameInputRef(ElementReference value) { _renameInputRef = value; }

        // Properties tabs
        private void OnPageSettingsTab() { _propsTab = "page-settings"; }
        /// <summary>
        /// The properties tab is chosen by a string key, and these two handlers set one of two
        /// keys. A key must match exactly, including case, for the tab to count as selected.
        /// </summary>
        private void OnComponentsTab() { _propsTab = "components"; }

        // Panel collapse
        private void OnCollapseLeft() { _leftPanelCollapsed = true; }

        // General settings
        private void ToggleGeneralSettingsExpanded() { _generalSettingsExpanded = !_generalSettingsExpanded; }
        private void ToggleGdprDevHooks() { _showGdprDevHooks = !_showGdprDevHooks; }
        private void ToggleRemoteGdprInfo() { _showRemoteGdprInfo = !_showRemoteGdprInfo; }
        /// <summary>
        /// A tab is the menu source when its document Id equals _doc.Menu.MenuSourcePageId. The
        /// test is a plain equality with no special handling of null.
        /// </summary>
        private bool IsMenuSourceTab(LandingPageTab t) => t.Document.Id == _doc.Menu.MenuSourcePageId;

        // Menu and SEO settings
        private void ToggleMenuSettingsExpanded() { _menuSettingsExpanded = !_menuSettingsExpanded; }
        private void ToggleSeoSettingsExpanded() { _seoSettingsExpanded = !_seoSettingsExpanded; }
        /// <summary>
        /// The URL from the picker is written to the metadata first, and then the same URL goes to
        /// OnMetaOgImageChanged. The handler sees the new value already stored.
        /// </summary>
        private void OnOgImagePickClick() => OpenImageLibrary("og-image", url => { _doc.Metadata.OgImageUrl = url; OnMetaOgImageChanged(url); });
        private void ToggleJsSettingsExpanded() { _jsSettingsExpanded = !_jsSettingsExpanded; }
        /// <summary>
        /// This adds no state of its own and only opens the JavaScript editor.
        /// </summary>
        private void OnOpenJsEditorClick() => OpenJsEditor();
        private void ToggleBgSettingsExpanded() { _bgSettingsExpanded = !_bgSettingsExpanded; }

        // Background mode
        private void OnBgAnimationClick() => SetBackgroundMode(LandingPageBackgroundMode.Animation);
        /// <summary>
        /// The image and animation handlers both choose the background mode through
        /// SetBackgroundMode instead of writing the mode field directly.
        /// </summary>
        private void OnBgImageClick() => SetBackgroundMode(LandingPageBackgroundMode.Image);
        /// <summary>
        /// The ??= clones the background only while _bgPendingBefore is null. Example: changing the
        /// colour and then the size makes one copy, taken before the colour change. The second edit
        /// reuses that copy. After each write, OnBackgroundPropertyChanged runs.
        /// </summary>
        private void OnBgAnimatedChanged(bool v) { _bgPendingBefore ??= _doc.Background.Clone(); _doc.Background.Animated = v; OnBackgroundPropertyChanged(); }
        private void OnBgColorInput(string v) { _bgPendingBefore ??= _doc.Background.Clone(); _doc.Background.BackgroundColor = v; OnBackgroundPropertyChanged(); }
        /// <summary>
        /// Each click appends the same fixed rgba colour to Colors, and nothing here chooses a
        /// random value. Three clicks therefore add three identical entries.
        /// </summary>
        private void OnAddRandomColorClick() { _bgPendingBefore ??= _doc.Background.Clone(); _doc.Background.Colors.Add("rgba(128,128,255,0.5)"); OnBackgroundPropertyChanged(); }
        private void OnBgImageUrlInput(string v) { _bgPendingBefore ??= _doc.Background.Clone(); _doc.Background.ImageUrl = v; OnBackgroundPropertyChanged(); }
        /// <summary>
        /// The before-copy is taken inside the callback, when a URL comes back from the library,
        /// not when the library opens.
        /// </summary>
        private void OnBgImagePickClick() => OpenImageLibrary("bg-image", url => { _bgPendingBefore ??= _doc.Background.Clone(); _doc.Background.ImageUrl = url; OnBackgroundPropertyChanged(); });
        private void OnBgSizeChanged(string v) { _bgPendingBefore ??= _doc.Background.Clone(); _doc.Background.BackgroundSize = v; OnBackgroundPropertyChanged(); }
        private void OnBgPositionChanged(string v) { _bgPendingBefore ??= _doc.Background.Clone(); _doc.Background.BackgroundPosition = v; OnBackgroundPropertyChanged(); }
        private void OnBgRepeatChanged(string v) { _bgPendingBefore ??= _doc.Background.Clone(); _doc.Background.BackgroundRepeat = v; OnBackgroundPropertyChanged(); }
        private void OnBgAttachmentChanged(string v) { _bgPendingBefore ??= _doc.Background.Clone(); _doc.Background.BackgroundAttachment = v; OnBackgroundPropertyChanged(); }
        private void OnBgImageBgColorInput(string v) { _bgPendingBefore ??= _doc.Background.Clone(); _doc.Background.ImageBackgroundColor = v; OnBackgroundPropertyChanged(); }
        /// <summary>
        /// Each of these builds a one-span fragment holding the label text. Sequence numbers 0 and
        /// 1 are local to each fragment's own builder, so the three fragments can reuse them.
        /// </summary>
        private RenderFragment BgSizeContent(string v) => builder => { builder.OpenElement(0, "span"); builder.AddContent(1, BgSizeLabel(v)); builder.CloseElement(); };
        private RenderFragment BgRepeatContent(string v) => builder => { builder.OpenElement(0, "span"); builder.AddContent(1, BgRepeatLabel(v)); builder.CloseElement(); };
        private RenderFragment BgPositionContent(string v) => builder => { builder.OpenElement(0, "span"); builder.AddContent(1, BgPositionLabel(v)); builder.CloseElement(); };

        // Confirmation dialog texts
        private static readonly RenderFragment RemoveBackgroundImageConfirmContent = builder => builder.AddMarkupContent(0, "<p>Remove the background image from this section?</p>");
        /// <summary>
        /// Both confirmation texts are static, so every instance of the component shares them. They
        /// are added as raw markup and are not HTML-encoded.
        /// </summary>
        private static readonly RenderFragment ReplaceProjectConfirmContent = builder => builder.AddMarkupContent(0, "<p>Loading a new template will replace the current project, including all open pages. What would you like to do with the current project?</p>");

        // Device toggle
        private void OnPaletteSectionDragEnd() { _paletteDragType = null; }
        /// <summary>
        /// Both palette drag-end handlers clear _paletteDragType. This way a later drop on a
        /// section is not taken for a palette drop, because OnSectionDrop checks that field.
        /// </summary>
        private void OnPaletteComponentDragEnd() { _paletteDragType = null; }
        /// <summary>
        /// The device mode is a string key. The toolbar's OnViewDevice handlers below set the same
        /// five values.
        /// </summary>
        private void OnDeviceResponsiveClick() => _deviceMode = "responsive";
        private void OnDeviceDesktopClick() => _deviceMode = "desktop";
        private void OnDeviceTabletClick() => _deviceMode = "tablet";
        private void OnDeviceAndroidClick() => _deviceMode = "android";
        private void OnDeviceIPhoneClick() => _deviceMode = "iphone";

        // Toolbar
        private void OnHelpToolbarClick() => OpenHelp(HelpTopic.Shortcuts);
        private void OnHistoryToggleClick() { _showHistory = !_showHistory; }
        /// <summary>
        /// These are duplicates of OnEditModeClick and OnViewModeClick for the toolbar, and return
        /// SetMode's Task in the same way.
        /// </summary>
        private Task OnEditModeClickClick() => SetMode(LandingPageMode.Edit);
        private Task OnViewModeClickClick() => SetMode(LandingPageMode.View);
        /// <summary>
        /// The toolbar's preview action flips _showAiChatPanel, the same flag that
        /// OnAiChatPanelVisibleChanged sets when the panel reports it has been shown or hidden.
        /// </summary>
        private void OnPreviewPopupClick() => _showAiChatPanel = !_showAiChatPanel;
        private void OnViewDeviceResponsive() => _deviceMode = "responsive";
        private void OnViewDeviceDesktop() => _deviceMode = "desktop";
        private void OnViewDeviceTablet() => _deviceMode = "tablet";
        private void OnViewDeviceAndroid() => _deviceMode = "android";
        private void OnViewDeviceIPhone() => _deviceMode = "iphone";
        private void OnViewPreviewPopupClick() => _showAiChatPanel = !_showAiChatPanel;
        /// <summary>
        /// A drop adds a section only if the active palette drag is of type "section". Any other
        /// value, including null, makes the drop do nothing.
        /// </summary>
        private void OnSectionDrop()
        {
            if (_paletteDragType == "section")
            {
                // The section type comes from _paletteDragComponentType, the value held when the
                // drag started.
                AddSectionFromPalette(_paletteDragComponentType);
                // Clearing the drag type makes a repeated drop event a no-op.
                // _paletteDragComponentType is left as it is.
                _paletteDragType = null;
            }
        }

        private void OnOpenLeftPanel() { _leftPanelCollapsed = false; }
        private void OnOpenRightPanel() { _rightPanelCollapsed = false; }

        // Selected component filters
        private bool IsSelectedComponent(LandingPageSubComponent sc) => sc.Id == _selectedComponentId;
        /// <summary>
        /// These filters compare Ids and type names with ordinary string equality, which is ordinal
        /// and case-sensitive. So "text" would not match the "Text" test.
        /// </summary>
        private bool IsSelectedTextComponent(LandingPageSubComponent sc) => sc.Id == _selectedComponentId && sc.SubComponentType == "Text";
        private bool IsSelectedButtonComponent(LandingPageSubComponent sc) => sc.Id == _selectedComponentId && sc.SubComponentType == "Button";
        private bool IsSelectedGridComponent(LandingPageSubComponent sc) => sc.Id == _selectedComponentId && sc.SubComponentType == "Grid";
        private bool IsSelectedImageComponent(LandingPageSubComponent sc) => sc.Id == _selectedComponentId && sc.SubComponentType == "Image";
        /// <summary>
        /// Card settings cover four sub-component types, which is why one panel serves FeatureCard,
        /// TestimonialCard, PricingTier and CarouselItem.
        /// </summary>
        private bool IsSelectedCardComponent(LandingPageSubComponent sc) =>
            sc.Id == _selectedComponentId && (sc.SubComponentType == "FeatureCard" || sc.SubComponentType == "TestimonialCard" || sc.SubComponentType == "PricingTier" || sc.SubComponentType == "CarouselItem");
        /// <summary>
        /// Grid selection is tested against _selectedGridId, not _selectedComponentId, so the
        /// selected grid and the selected component can differ.
        /// </summary>
        private bool IsSelectedGrid(LandingPageSubComponent c) => c.Id == _selectedGridId && c.SubComponentType == "Grid";

        // Text props-panel
        private Task OnFormatBoldSub() => FormatSelection("bold", null);
        /// <summary>
        /// Every text format handler passes null as the value, because these formatting commands
        /// take no argument.
        /// </summary>
        private Task OnFormatItalicSub() => FormatSelection("italic", null);
        private Task OnFormatUnderlineSub() => FormatSelection("underline", null);
        private Task OnFormatBulletSub() => FormatSelection("insertUnorderedList", null);
        private Task OnFormatNumberedSub() => FormatSelection("insertOrderedList", null);
        /// <summary>
        /// The alignment keys are capitalised ("Left", "Center", "Right") and go to AlignText
        /// unchanged.
        /// </summary>
        private void OnAlignTextSubLeft() => AlignText("Left");
        private void OnAlignTextSubCenter() => AlignText("Center");
        private void OnAlignTextSubRight() => AlignText("Right");
        /// <summary>
        /// These sub-panel sliders call the same change methods as OnTextWidthSliderInput and
        /// OnFontSizeSliderInput, so both panels edit the same values.
        /// </summary>
        private void OnTextWidthSliderSubInput(double v) => OnTextWidthSliderChanged(v);
        private void OnFontSizeSliderSubInput(double v) => OnFontSizeSliderChanged(v);
        /// <summary>
        /// The text, button and image panels share the margin change methods. The method decides
        /// which selected item receives the value.
        /// </summary>
        private void OnTextMarginVerticalInput(double v) => OnMarginVerticalChanged(v);
        private void OnTextMarginHorizontalInput(double v) => OnMarginHorizontalChanged(v);
        /// <summary>
        /// Sub-component padding goes to the ...ChangedSub methods. Section padding from
        /// OnPaddingVerticalInput goes to OnPaddingVerticalChanged instead.
        /// </summary>
        private void OnTextPaddingVerticalInput(double v) => OnPaddingVerticalChangedSub(v);
        private void OnTextPaddingHorizontalInput(double v) => OnPaddingHorizontalChangedSub(v);

        // Button props-panel
        private void OnButtonAlignSubLeft() => AlignButton("Left");
        private void OnButtonAlignSubCenter() => AlignButton("Center");
        private void OnButtonAlignSubRight() => AlignButton("Right");
        private void OnButtonFontSizeSliderSubInput(double v) => OnButtonFontSizeSliderChanged(v);
        private void OnButtonMarginVerticalInput(double v) => OnMarginVerticalChanged(v);
        private void OnButtonMarginHorizontalInput(double v) => OnMarginHorizontalChanged(v);
        private void OnButtonPaddingVerticalInput(double v) => OnPaddingVerticalChangedSub(v);
        private void OnButtonPaddingHorizontalInput(double v) => OnPaddingHorizontalChangedSub(v);
        /// <summary>
        /// A null change value becomes an empty string, so the link type and target methods never
        /// receive null.
        /// </summary>
        private void OnButtonLinkTypeSubChanged(ChangeEventArgs e) => OnButtonLinkTypeChanged(e.Value?.ToString() ?? string.Empty);
        private void OnButtonLinkTargetSubChanged(ChangeEventArgs e) => OnButtonLinkTargetChanged(e.Value?.ToString() ?? string.Empty);

        // Grid.props
        private void OnGridColsInput(double v) => OnGridColsChanged(v);
        /// <summary>
        /// The grid inputs arrive as doubles from the sliders and are passed on without rounding.
        /// </summary>
        private void OnGridRowsInput(double v) => OnGridRowsChanged(v);
        private void OnGridGapInput(double v) => OnGridGapChanged(v);
        private void OnGridWidthInput(double v) => OnGridWidthChanged(v);
        private void OnGridAlignLeft() => AlignGrid("Left");
        private void OnGridAlignCenter() => AlignGrid("Center");
        /// <summary>
        /// AlignGrid takes the same capitalised keys as AlignText and AlignButton.
        /// </summary>
        private void OnGridAlignRight() => AlignGrid("Right");

        // Image.props
        private void OnImageWidthPxInput(double v) => OnImageWidthPxChanged(v);
        private void OnImageHeightPxInput(double v) => OnImageHeightPxChanged(v);
        private void OnImageMarginVerticalInput(double v) => OnMarginVerticalChanged(v);
        private void OnImageMarginHorizontalInput(double v) => OnMarginHorizontalChanged(v);
        private void OnImagePaddingVerticalInput(double v) => OnPaddingVerticalChangedSub(v);
        private void OnImagePaddingHorizontalInput(double v) => OnPaddingHorizontalChangedSub(v);

        // CardComponent.props (FeatureCard / TestimonialCard / PricingTier / CarouselItem)
        private Task OnCardTextBoldFormat() => FormatSelection("bold", null);
        /// <summary>
        /// The card text, style and button groups call FormatSelection with the same arguments, so
        /// all three give the same result on the current selection.
        /// </summary>
        private Task OnCardTextItalicFormat() => FormatSelection("italic", null);
        private Task OnCardTextUnderlineFormat() => FormatSelection("underline", null);
        private Task OnCardTextBulletFormat() => FormatSelection("insertUnorderedList", null);
        private Task OnCardTextNumberedFormat() => FormatSelection("insertOrderedList", null);
        private Task OnCardStyleBoldFormat() => FormatSelection("bold", null);
        private Task OnCardStyleItalicFormat() => FormatSelection("italic", null);
        private Task OnCardStyleUnderlineFormat() => FormatSelection("underline", null);
        private Task OnCardStyleBulletFormat() => FormatSelection("insertUnorderedList", null);
        private Task OnCardStyleNumberedFormat() => FormatSelection("insertOrderedList", null);
        private Task OnCardBtnBoldFormat() => FormatSelection("bold", null);
        private Task OnCardBtnItalicFormat() => FormatSelection("italic", null);
        private Task OnCardBtnUnderlineFormat() => FormatSelection("underline", null);
        private Task OnCardBtnBulletFormat() => FormatSelection("insertUnorderedList", null);
        private Task OnCardBtnNumberedFormat() => FormatSelection("insertOrderedList", null);

        // AI chat panel
        private void OnAiChatPanelVisibleChanged(bool value) { _showAiChatPanel = value; }

        // History panel
        private void OnRestoreClick() => _undoRedo.GoToState(0, _doc);
        /// <summary>
        /// Restore jumps the undo history to state index 0 and applies it to _doc.
        /// </summary>
        private void OnSidebarBrowseClick() => _sidebarTab = "properties";
        /// <summary>
        /// The tab key is set before LoadHtmlEditorContent runs, so the loader sees the new tab.
        /// </summary>
        private void OnSidebarHtmlClick() { _sidebarTab = "html"; LoadHtmlEditorContent(); }
        private void OnSidebarCssClick() { _sidebarTab = "css"; LoadCssEditorContent(); }
        private void OnSidebarCloseClick() { _rightPanelCollapsed = true; }

        // Properties panel — section rows
        private bool IsTargetForField(LandingPageField f) => Enumerable.Contains(GetRelatedFieldKeys(_selectedFieldKey), f.Key);

        // Properties panel — section-level field rows
        private void OnFieldSizeOrLayoutClick() => TogglePropsGroup("content");
        /// <summary>
        /// Property groups are toggled by string key, for example "content", "section", "carousel",
        /// "bgimage", "style", "size", "spacing", "link" and "layout".
        /// </summary>
        private void OnSectionPropsClick() => TogglePropsGroup("section");
        private void OnStandardHeightInput(double v) => OnStandardHeightChanged(v);
        private void OnPaddingVerticalInput(double v) => OnPaddingVerticalChanged(v);
        private void OnPaddingHorizontalInput(double v) => OnPaddingHorizontalChanged(v);
        /// <summary>
        /// The val argument is not used, so this flips the current visibility of _selectedSection
        /// instead of setting it to val. The ! assumes a section is selected.
        /// </summary>
        private void OnSectionVisibilityChanged(bool val) => ExecuteToggleVisibility(_selectedSection!);
        private void OnCarouselFieldClick() => TogglePropsGroup("carousel");
        private void OnCarouselAddPickImage() { _showCarouselImagePicker = true; }
        private void OnBgImageFieldClick() => TogglePropsGroup("bgimage");
        /// <summary>
        /// Closing clears both the image field key and its settings object together.
        /// </summary>
        private void OnImageSettingsClose() { _selectedImageFieldKey = null; _selectedImageSettings = null; }
        /// <summary>
        /// Each settings setter dereferences _selectedImageSettings with !, so these handlers are
        /// meant only while the panel is open. After OnImageSettingsClose the field is null.
        /// </summary>
        private void OnImageSettingsAltInput(string v) { _selectedImageSettings!.AltText = v; OnImageSettingsChanged(); }
        private void OnImageSettingsObjectFitChanged(string v) { _selectedImageSettings!.ObjectFit = v; OnImageSettingsChanged(); }
        private void OnImageSettingsEffectChanged(string v) { _selectedImageSettings!.Effect = v; OnImageSettingsChanged(); }
        private void OnImageSettingsEffectColorInput(string v) { _selectedImageSettings!.EffectColor = v; OnImageSettingsChanged(); }
        private void OnImageSettingsEffectSpeedInput(double v) { _selectedImageSettings!.EffectSpeed = v; OnImageSettingsChanged(); }

        // Properties panel — Style field rows
        private void OnFieldStyleClick() => TogglePropsGroup("style");

        // Properties panel — Text style fields (field-row-inner Format / Color pickers)
        private void OnTextBoldFormat() => ToggleTextStyleField("text_bold");
        /// <summary>
        /// In this panel, text styles are toggled through field keys such as "text_bold", not
        /// through FormatSelection on the current selection.
        /// </summary>
        private void OnTextItalicFormat() => ToggleTextStyleField("text_italic");
        private void OnTextUnderlineFormat() => ToggleTextStyleField("text_underline");
        private void OnTextWidthSliderInput(double v) => OnTextWidthSliderChanged(v);
        private void OnFontSizeSliderInput(double v) => OnFontSizeSliderChanged(v);
        private void OnButtonFontSizeSliderInput(double v) => OnButtonFontSizeSliderChanged(v);

        // Properties panel — Size field row
        private void OnFieldSizeClick() => TogglePropsGroup("size");
        /// <summary>
        /// The size panel's image inputs call the same width and height methods as the image
        /// sub-panel.
        /// </summary>
        private void OnImageWidthPxInputSizePanel(double v) => OnImageWidthPxChanged(v);
        private void OnImageHeightPxInputSizePanel(double v) => OnImageHeightPxChanged(v);

        // Properties panel — Spacing field row
        private void OnFieldSpacingClick() => TogglePropsGroup("spacing");
        /// <summary>
        /// The spacing panel reuses the shared margin methods and the sub-component padding
        /// methods.
        /// </summary>
        private void OnMarginVerticalInput(double v) => OnMarginVerticalChanged(v);
        private void OnMarginHorizontalInput(double v) => OnMarginHorizontalChanged(v);
        private void OnPaddingVerticalInputSpacingPanel(double v) => OnPaddingVerticalChangedSub(v);
        private void OnPaddingHorizontalInputSpacingPanel(double v) => OnPaddingHorizontalChangedSub(v);

        // Properties panel — Link type/page/url field rows
        private void OnFieldLinkClick() => TogglePropsGroup("link");

        // Properties panel — Layout field row (Grid.props, Section.props)
        private void OnFieldLayoutClick() => TogglePropsGroup("layout");

        // HTML sidebar — editor mode
        private void OnHtmlEditorSelectedModeClick() { _htmlEditorMode = "selected"; LoadHtmlEditorContent(); }
        /// <summary>
        /// The mode is set before LoadHtmlEditorContent so that the content matches the chosen
        /// mode.
        /// </summary>
        private void OnHtmlEditorPageModeClick() { _htmlEditorMode = "page"; LoadHtmlEditorContent(); }

        // HTML sidebar — scroll sync
        private void OnHtmlTextareaScroll() { if (_jsModule != null) _ = _jsModule.InvokeVoidAsync("syncEditorScroll", _editorId, "evnobex-lp-html-textarea"); }
        /// <summary>
        /// The scroll sync call is fire-and-forget. Its Task is discarded, so errors from it are
        /// not observed here. While _jsModule is null, scrolling does nothing.
        /// </summary>
        private void OnEditorDialogCssTextareaScroll() { if (_jsModule != null) _ = _jsModule.InvokeVoidAsync("syncEditorScroll", _editorId, "evnobex-lp-css-textarea"); }

        /// <summary>
        /// Closing clears both the dragged sidebar Id and the drop-target Id.
        /// </summary>
        private void OnSectionItemClose() { _dragSidebarId = null; _dropTargetSidebarId = null; }

        /// <summary>
        /// Both rename inputs write the same _renameDraft, so only one rename can hold a draft at a
        /// time.
        /// </summary>
        private void OnHtmlAddSectionRenameInput(ChangeEventArgs e) => _renameDraft = e.Value?.ToString() ?? string.Empty;
        private void OnGridItemSelfHtmlSidebarRenameInput(ChangeEventArgs e) => _renameDraft = e.Value?.ToString() ?? string.Empty;

        // Mobile sections panel
        private void OnMobileSectionsPanelToggled(bool v) { _mobileSectionsPanelOpen = v; }

        // Field, section and component helpers
        private static bool IsLinkTypeField(LandingPageField f) => f.Key == "link_type";
        /// <summary>
        /// Link fields are found by exact, case-sensitive key match.
        /// </summary>
        private static bool IsLinkPageSlugField(LandingPageField f) => f.Key == "link_page_slug";
        private static bool IsLinkUrlField(LandingPageField f) => f.Key == "link_url";
        private static bool IsImageUrlField(LandingPageField f) => f.Key == "imageUrl";
        /// <summary>
        /// PlainText, Text and Number fields count as text inputs.
        /// </summary>
        private static bool IsTextInputField(LandingPageField f) =>
            f.FieldType == LandingPageFieldType.PlainText || f.FieldType == LandingPageFieldType.Text || f.FieldType == LandingPageFieldType.Number;
        /// <summary>
        /// A null slug is returned as an empty string.
        /// </summary>
        private static string GetTabSlug(LandingPageTab t) => t.Document.Metadata.Slug ?? string.Empty;
        private static bool IsNotEmpty(string s) => !string.IsNullOrEmpty(s);
        private static IEnumerable<LandingPageSubComponent> GetSectionSubComponents(LandingPageSection s) => s.SubComponents;
        private static int GetSectionOrder(LandingPageSection s) => s.Order;
        private static int GetSubComponentOrder(LandingPageSubComponent c) => c.Order;
        /// <summary>
        /// A sub component is top level when ParentSubComponentId is null or empty.
        /// </summary>
        private static bool IsTopLevelSubComponent(LandingPageSubComponent c) => string.IsNullOrEmpty(c.ParentSubComponentId);
        /// <summary>
        /// Only these four types pass this test, so card types are not included.
        /// </summary>
        private static bool IsEditableSubComponentType(LandingPageSubComponent sc) =>
            sc.SubComponentType == "Button" || sc.SubComponentType == "Text" || sc.SubComponentType == "Image" || sc.SubComponentType == "Grid";
        private static bool IsEditorVisible(LandingPageSubComponent sc) => !sc.IsEditorHidden;
        /// <summary>
        /// Every template whose behaviour is not Popup passes.
        /// </summary>
        private static bool IsNonPopupTemplate(LandingPageTemplate t) => t.Behavior != LandingPageBehavior.Popup;
        /// <summary>
        /// Returns Item1 of the tuple.
        /// </summary>
        private static string GetFirstItem((string, string, string) e) => e.Item1;
        /// <summary>
        /// Accepts a string and does nothing with it.
        /// </summary>
        private static void IgnoreValue(string value) { }

        // Grid track helpers
        private static double ParseTrackSize(string p) =>
            double.TryParse(p.Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out var result) ? result : 0d;
        /// <summary>
        /// Zero and negative sizes fail this test. ParseTrackSize returns 0 for text it cannot
        /// read, for example "2fr" or "auto", so those fail too, while "1.5" parses to 1.5.
        /// </summary>
        private static bool IsPositive(double v) => v > 0d;
        /// <summary>
        /// Formats with at most two decimals in invariant culture and appends "fr". Examples: 2
        /// becomes "2fr", 1.5 becomes "1.5fr", and 0.333 becomes "0.33fr".
        /// </summary>
        private static string ToFractionTrack(double p) => p.ToString("0.##", CultureInfo.InvariantCulture) + "fr";
    }
}
