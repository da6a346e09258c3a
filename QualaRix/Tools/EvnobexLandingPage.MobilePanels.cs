/*
 * Builds the mobile branch of the landing page editor: a toolbar of six icon buttons and five
 * sheet bodies for the section list, element editing, HTML source, CSS source and saving. Each is
 * a RenderFragment property, so every read creates a fresh delegate whose body runs at render time
 * against the component's current state, such as _doc, _selectedComponentId, _selectedSection, the
 * editor strings and the per-sheet open flags. Toolbar buttons call OpenMobilePanel with a sheet
 * name, and the sheets write user input back through component methods such as
 * UpdateSubComponentField, OnTrackingIdChanged, OnHtmlEditorInput and SaveBptl. The HTML and CSS
 * open setters reload their editor text only when a sheet is opened, so the text is current before
 * the sheet renders.
 */
using System.Text.Json;
using Evnobex.Components.Common;
using Evnobex.Components.Controls;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Linq;
using System.Web;

namespace Evnobex.Components.Tools;

public partial class EvnobexLandingPage : EvnobexResponsiveComponentBase, IAsyncDisposable
{
    // Mobile sheet content (mobile branch only)
    private RenderFragment MobileSectionsPanelContent => __builder2 =>
    {
        // Sequence numbers are fixed constants within this fragment so Blazor's diff can match
        // frames between renders. Inside the loop below, the same numbers 22 to 41 repeat for
        // every section and no key is set, so rows are matched by their position in the ordered
        // list.
        __builder2.OpenElement(0, "div");
        __builder2.AddAttribute(1, "class", "evnobex-lp-mobile-sheet-body");
        __builder2.OpenElement(2, "div");
        __builder2.AddAttribute(3, "class", "evnobex-lp-sidebar-header evnobex-lp-sidebar-header-inline");
        __builder2.OpenElement(4, "div");
        __builder2.AddAttribute(5, "class", "evnobex-lp-sidebar-actions");
        __builder2.OpenElement(6, "button");
        __builder2.AddAttribute(7, "class", "evnobex-lp-btn evnobex-lp-btn-sm");
        // The handler is built through EventCallback.Factory with this component as receiver, so a
        // click re-renders the component and refreshes both disabled states computed below.
        __builder2.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, MoveSelectedUp));
        __builder2.AddAttribute(9, "title", L("LandingPage_MoveUp", "Move up"));
        // CanMoveSelectedUp is re-evaluated on every render, so the arrow enables or disables
        // itself as the selection moves through the list.
        __builder2.AddAttribute(10, "disabled", !CanMoveSelectedUp());
        __builder2.AddMarkupContent(11, "↑");
        __builder2.CloseElement();
        __builder2.AddMarkupContent(12, "\n");
        __builder2.OpenElement(13, "button");
        __builder2.AddAttribute(14, "class", "evnobex-lp-btn evnobex-lp-btn-sm");
        __builder2.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, MoveSelectedDown));
        __builder2.AddAttribute(16, "title", L("LandingPage_MoveDown", "Move down"));
        __builder2.AddAttribute(17, "disabled", !CanMoveSelectedDown());
        __builder2.AddMarkupContent(18, "↓");
        __builder2.CloseElement();
        __builder2.CloseElement();
        __builder2.CloseElement();
        __builder2.AddMarkupContent(19, "\n");
        __builder2.OpenElement(20, "div");
        __builder2.AddAttribute(21, "class", "evnobex-lp-section-list");
        // Ordering affects only the displayed order, not _doc.Sections itself. OrderBy is stable,
        // so two sections with the same Order keep their sequence from _doc.Sections.
        foreach (var sec in _doc.Sections.OrderBy(s => s.Order))
        {
            // _selectedComponentId is also matched against sub-component ids elsewhere in this
            // file, so while a sub-component is selected, no row is highlighted unless a section
            // shares that id.
            var isSelected = _selectedComponentId == sec.Id;
            __builder2.OpenElement(22, "div");
            // Flags are appended as optional class tokens. A selected, hidden section gets
            // "evnobex-lp-section-item selected hidden-section", and a plain visible row keeps
            // only the base class followed by two spaces.
            __builder2.AddAttribute(23, "class", $"evnobex-lp-section-item {(isSelected ? "selected" : "")} {(!sec.IsVisible ? "hidden-section" : "")}");
            // The foreach variable is a fresh variable on each iteration, so every row's lambda
            // selects its own section. The sheet is closed by clearing the flag directly after the
            // selection call rather than through a setter.
            __builder2.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { SelectSectionFromSidebar(sec.Id); _mobileSectionsPanelOpen = false; }));
            __builder2.OpenElement(25, "span");
            __builder2.AddAttribute(26, "class", "evnobex-lp-section-icon");
            __builder2.AddContent(27, GetSectionIcon(sec.SectionType));
            __builder2.CloseElement();
            __builder2.AddMarkupContent(28, "\n");
            __builder2.OpenElement(29, "span");
            __builder2.AddAttribute(30, "class", "evnobex-lp-section-label");
            __builder2.AddContent(31, LSectionLabel(sec));
            __builder2.CloseElement();
            __builder2.AddMarkupContent(32, "\n");
            __builder2.OpenElement(33, "div");
            __builder2.AddAttribute(34, "class", "evnobex-lp-section-actions");
            __builder2.OpenElement(35, "button");
            __builder2.AddAttribute(36, "class", "evnobex-lp-btn-icon evnobex-lp-trash-btn");
            __builder2.AddAttribute(37, "title", L("LandingPage_Delete", "Delete"));
            __builder2.AddAttribute(38, "disabled", ReadOnly);
            // Deletion goes through ConfirmDeleteSection with the section object, not its id. In
            // read-only mode the button is disabled.
            __builder2.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ConfirmDeleteSection(sec)));
            // Stopping propagation keeps the trash click from also reaching the row's onclick,
            // which would select the section and close the sheet.
            __builder2.AddEventStopPropagationAttribute(40, "onclick", true);
            __builder2.AddMarkupContent(41, "<svg viewBox=\"0 0 16 16\" width=\"12\" height=\"12\"><path d=\"M2 4h12M5 4V3h6v1M4 4l1 9h6l1-9\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.3\" stroke-linecap=\"round\" stroke-linejoin=\"round\"></path></svg>");
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.CloseElement();
        }
        __builder2.CloseElement();
        __builder2.CloseElement();
    };

    /// <summary>
    /// Plain flag setter. Unlike the HTML and CSS setters, opening the edit sheet loads nothing,
    /// because the sheet body reads the selection fresh on every render.
    /// </summary>
    private void SetMobileEditPanelOpen(bool v) => _mobileEditPanelOpen = v;

    private RenderFragment MobileEditPanelContent => __builder2 =>
    {
        __builder2.OpenElement(0, "div");
        __builder2.AddAttribute(1, "class", "evnobex-lp-mobile-sheet-body");
        // A null Id on the returned entity is treated as "nothing selected", and only the hint is
        // rendered.
        var mobileSelEntity = GetSelectedEntity();
        if (mobileSelEntity.Id == null)
        {
            __builder2.OpenElement(2, "div");
            __builder2.AddAttribute(3, "class", "evnobex-lp-editor-hint");
            __builder2.AddContent(4, L("LandingPage_Mobile_EditEmptyState", "Tap an element in the preview to edit."));
            __builder2.CloseElement();
        }
        else
        {
            __builder2.OpenElement(5, "div");
            __builder2.AddAttribute(6, "class", "evnobex-lp-detail-panel");
            __builder2.OpenElement(7, "div");
            __builder2.AddAttribute(8, "class", "evnobex-lp-detail-header");
            __builder2.OpenElement(9, "span");
            __builder2.AddContent(10, mobileSelEntity.Label);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(11, "\n");
            __builder2.OpenElement(12, "span");
            __builder2.AddAttribute(13, "class", "evnobex-lp-props-type");
            __builder2.AddContent(14, LTypeBadge(mobileSelEntity.TypeExtra));
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(15, "\n");
            __builder2.OpenElement(16, "div");
            __builder2.AddAttribute(17, "class", "evnobex-lp-detail-body");
            // For a sub-component, the lookup runs inside _selectedSection using
            // _selectedComponentId, not the entity's Id. For a section, it runs over all of
            // _doc.Sections by the entity's Id. If _selectedSection is null or no id matches, the
            // result is null.
            var trackingTarget = !mobileSelEntity.IsSection
                ? (object?)_selectedSection?.SubComponents.FirstOrDefault(sc => sc.Id == _selectedComponentId)
                : _doc.Sections.FirstOrDefault(x => x.Id == mobileSelEntity.Id);
            // TrackingId is read through type patterns because trackingTarget is typed as object.
            // Any other object, or null, yields an empty string.
            var trackingTargetId = trackingTarget is LandingPageSection sec
                ? sec.TrackingId
                : (trackingTarget is LandingPageSubComponent argsc ? argsc.TrackingId : "");
            // The Tracking ID field appears only when a concrete section or sub-component was
            // found. OnTrackingIdChanged receives only the new string, so it works out the target
            // from the current selection.
            if (trackingTarget != null)
            {
                __builder2.OpenElement(18, "div");
                __builder2.AddAttribute(19, "class", "evnobex-lp-field");
                __builder2.OpenElement(20, "label");
                __builder2.AddAttribute(21, "class", "evnobex-lp-field-label");
                __builder2.AddContent(22, L("LandingPage_TrackingId", "Tracking ID"));
                __builder2.CloseElement();
                __builder2.AddMarkupContent(23, "\n");
                __builder2.OpenComponent<EvnobexTextInput>(24);
                __builder2.AddComponentParameter(25, "Value", trackingTargetId);
                __builder2.AddComponentParameter(26, "Placeholder", L("LandingPage_TrackingIdPlaceholder", "e.g. hero-cta"));
                __builder2.AddComponentParameter(27, "Disabled", ReadOnly);
                __builder2.AddComponentParameter(28, "ValueChanged", EventCallback.Factory.Create<string>(this, OnTrackingIdChanged));
                __builder2.CloseComponent();
                __builder2.CloseElement();
            }
            // Sections show only the tracking field. Field editors appear only for a selected
            // sub-component that exposes a Fields collection.
            if (!mobileSelEntity.IsSection && mobileSelEntity.Fields != null)
            {
                // Padding and Margin are left out of this sheet. The key comparison is ordinal and
                // case-sensitive, so a key spelled "padding" would still be shown.
                foreach (var @field in mobileSelEntity.Fields.Where(f => f.Key != "Padding" && f.Key != "Margin"))
                {
                    // The slider and text lambdas below close over this field object. The slider
                    // writes the object's Value directly, so the next render shows the new number.
                    var capturedField = @field;
                    // The sub-component is looked up again for each field. If it is null, only the
                    // label is rendered and no editor appears for that field.
                    var sc = _selectedSection?.SubComponents.FirstOrDefault(x => x.Id == _selectedComponentId);
                    __builder2.OpenElement(29, "div");
                    __builder2.AddAttribute(30, "class", "evnobex-lp-field");
                    __builder2.OpenElement(31, "label");
                    __builder2.AddAttribute(32, "class", "evnobex-lp-field-label");
                    __builder2.AddContent(33, LField(capturedField));
                    __builder2.CloseElement();
                    // Number fields get a slider. Every other field type falls through to a text
                    // input, provided the sub-component was found.
                    if (capturedField.FieldType == LandingPageFieldType.Number && sc != null)
                    {
                        __builder2.OpenComponent<EvnobexSlider>(34);
                        // Value is parsed as a float with the invariant culture, so "12.5" gives
                        // 12.5 in any locale. Null or unparsable text such as "abc" falls back to
                        // Min, or 0 when Min is null. Widening float to double can add digits: 0.1
                        // becomes 0.10000000149011612.
                        __builder2.AddComponentParameter(35, "Value", float.TryParse(capturedField.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var nv) ? (double)nv : (double)(capturedField.Min ?? 0));
                        // Missing bounds default to a 0 to 100 range with step 1. A field with
                        // only Max = 10 therefore slides over 0 to 10 in steps of 1.
                        __builder2.AddComponentParameter(36, "Min", (double)(capturedField.Min ?? 0));
                        __builder2.AddComponentParameter(37, "Max", (double)(capturedField.Max ?? 100));
                        __builder2.AddComponentParameter(38, "Step", (double)(capturedField.Step ?? 1));
                        __builder2.AddComponentParameter(39, "Disabled", ReadOnly);
                        // The new value is formatted with the invariant culture, so 2.5 becomes
                        // "2.5" and 42.0 becomes "42" regardless of locale. It is stored on the
                        // field first and then passed by key to UpdateSubComponentField for the
                        // sub-component captured at render time.
                        __builder2.AddComponentParameter(40, "ValueChanged", EventCallback.Factory.Create<double>(this, (double v) => { capturedField.Value = v.ToString(System.Globalization.CultureInfo.InvariantCulture); UpdateSubComponentField(sc, capturedField.Key, capturedField.Value); }));
                        __builder2.CloseComponent();
                    }
                    else if (sc != null)
                    {
                        __builder2.OpenComponent<EvnobexTextInput>(41);
                        __builder2.AddComponentParameter(42, "Value", capturedField.Value);
                        __builder2.AddComponentParameter(43, "Placeholder", capturedField.Placeholder);
                        __builder2.AddComponentParameter(44, "Disabled", ReadOnly);
                        // A null value from the input is passed as an empty string. Unlike the
                        // slider, this handler does not assign capturedField.Value itself and
                        // leaves that to UpdateSubComponentField.
                        __builder2.AddComponentParameter(45, "ValueChanged", EventCallback.Factory.Create<string>(this, (string? v) => UpdateSubComponentField(sc, capturedField.Key, v ?? "")));
                        __builder2.CloseComponent();
                    }
                    __builder2.CloseElement();
                }
            }
            __builder2.CloseElement();
            __builder2.CloseElement();
        }
        __builder2.CloseElement();
    };

    /// <summary>
    /// The editor text is reloaded each time the sheet opens, so it reflects edits made elsewhere
    /// since the last load. Closing keeps the current text.
    /// </summary>
    private void SetMobileHtmlPanelOpen(bool v)
    {
        _mobileHtmlPanelOpen = v;
        if (v) LoadHtmlEditorContent();
    }

    private RenderFragment MobileHtmlPanelContent => __builder2 =>
    {
        __builder2.OpenElement(0, "div");
        __builder2.AddAttribute(1, "class", "evnobex-lp-mobile-sheet-body evnobex-lp-mobile-sheet-body-code");
        // The landscape tip appears only while IsMobile is true, even though this fragment belongs
        // to the mobile sheets.
        if (IsMobile)
        {
            __builder2.OpenElement(2, "div");
            __builder2.AddAttribute(3, "class", "evnobex-lp-mobile-landscape-hint");
            __builder2.AddContent(4, L("LandingPage_Mobile_LandscapeHint", "Tip: rotate to landscape for easier editing."));
            __builder2.CloseElement();
        }
        __builder2.OpenElement(5, "div");
        __builder2.AddAttribute(6, "class", "evnobex-lp-editor-pane");
        __builder2.OpenElement(7, "div");
        __builder2.AddAttribute(8, "class", "evnobex-lp-editor-toggle");
        __builder2.OpenElement(9, "label");
        // The two radios share the name "htmlModeMob", so the browser treats them as one group.
        // _htmlEditorMode is expected to be "selected" or "page". Any other value leaves both
        // unchecked and still shows the editor, because the hint check below tests only for
        // "selected".
        __builder2.AddAttribute(10, "class", $"evnobex-lp-editor-radio {(_htmlEditorMode == "selected" ? "active" : "")}");
        __builder2.OpenElement(11, "input");
        __builder2.AddAttribute(12, "type", "radio");
        __builder2.AddAttribute(13, "name", "htmlModeMob");
        __builder2.AddAttribute(14, "checked", _htmlEditorMode == "selected");
        // The mode is set before LoadHtmlEditorContent runs, so the reload picks the source for
        // the newly chosen scope.
        __builder2.AddAttribute(15, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => { _htmlEditorMode = "selected"; LoadHtmlEditorContent(); }));
        __builder2.CloseElement();
        __builder2.AddMarkupContent(16, "\n");
        __builder2.AddContent(17, L("LandingPage_HtmlModeSelected", "Selected object"));
        __builder2.CloseElement();
        __builder2.AddMarkupContent(18, "\n");
        __builder2.OpenElement(19, "label");
        __builder2.AddAttribute(20, "class", $"evnobex-lp-editor-radio {(_htmlEditorMode == "page" ? "active" : "")}");
        __builder2.OpenElement(21, "input");
        __builder2.AddAttribute(22, "type", "radio");
        __builder2.AddAttribute(23, "name", "htmlModeMob");
        __builder2.AddAttribute(24, "checked", _htmlEditorMode == "page");
        __builder2.AddAttribute(25, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => { _htmlEditorMode = "page"; LoadHtmlEditorContent(); }));
        __builder2.CloseElement();
        __builder2.AddMarkupContent(26, "\n");
        __builder2.AddContent(27, L("LandingPage_HtmlModeEntirePage", "Entire page"));
        __builder2.CloseElement();
        __builder2.CloseElement();
        // In "selected" mode with no section selected, there is nothing to edit, so a hint
        // replaces the editor. In "page" mode, the editor is always shown.
        if (_htmlEditorMode == "selected" && _selectedSection == null)
        {
            __builder2.OpenElement(28, "div");
            __builder2.AddAttribute(29, "class", "evnobex-lp-editor-hint");
            __builder2.AddContent(30, L("LandingPage_HintSelectSectionHtml", "Select a section to edit its HTML."));
            __builder2.CloseElement();
        }
        else
        {
            // When HasAnyHtmlOverride is true, a notice and a reset button are shown.
            // ResetHtmlOverride is the only action offered here, and it is disabled in read-only
            // mode.
            if (HasAnyHtmlOverride())
            {
                __builder2.OpenElement(31, "div");
                __builder2.AddAttribute(32, "class", "evnobex-lp-editor-hint evnobex-lp-editor-override-hint");
                __builder2.OpenElement(33, "span");
                __builder2.AddContent(34, L("LandingPage_HintHtmlOverride", "Edits replace the section's structured rendering."));
                __builder2.CloseElement();
                __builder2.AddMarkupContent(35, "\n");
                __builder2.OpenElement(36, "button");
                __builder2.AddAttribute(37, "type", "button");
                __builder2.AddAttribute(38, "class", "evnobex-lp-editor-reset-btn");
                __builder2.AddAttribute(39, "disabled", ReadOnly);
                __builder2.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetHtmlOverride));
                __builder2.AddContent(41, L("LandingPage_ResetToStructured", "Reset to structured"));
                __builder2.CloseElement();
                __builder2.CloseElement();
            }
            __builder2.OpenElement(42, "div");
            __builder2.AddAttribute(43, "class", "evnobex-lp-highlight-editor");
            // The pre and the textarea are both fed from _htmlEditorContent. The pre carries the
            // highlighted tokens and is aria-hidden, so assistive technology reads only the
            // editable textarea.
            __builder2.OpenElement(44, "pre");
            __builder2.AddAttribute(45, "class", "evnobex-lp-highlight-pre");
            __builder2.AddAttribute(46, "aria-hidden", "true");
            __builder2.AddContent(47, RenderHtmlTokens(_htmlEditorContent));
            __builder2.CloseElement();
            __builder2.AddMarkupContent(48, "\n");
            __builder2.OpenElement(49, "textarea");
            __builder2.AddAttribute(50, "class", "evnobex-lp-highlight-textarea evnobex-lp-html-textarea");
            __builder2.AddAttribute(51, "spellcheck", "false");
            // The value is pushed from _htmlEditorContent and updated through OnHtmlEditorInput on
            // each keystroke, with no binding. The two must stay in step, or the highlight and the
            // text will diverge.
            __builder2.AddAttribute(52, "value", _htmlEditorContent);
            __builder2.AddAttribute(53, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnHtmlEditorInput));
            __builder2.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnHtmlEditorClick));
            // The key includes _htmlEditorVersion. When the version changes, Blazor discards and
            // recreates the textarea instead of patching it, which resets its live DOM value.
            // While the version is unchanged, the element is kept, so typing and caret position
            // are not disturbed.
            __builder2.SetKey($"mob-html-{_htmlEditorVersion}");
            __builder2.CloseElement();
            __builder2.CloseElement();
        }
        __builder2.CloseElement();
        __builder2.CloseElement();
    };

    /// <summary>
    /// Mirrors the HTML setter: the CSS text is reloaded only when the sheet opens.
    /// </summary>
    private void SetMobileCssPanelOpen(bool v)
    {
        _mobileCssPanelOpen = v;
        if (v) LoadCssEditorContent();
    }

    private RenderFragment MobileCssPanelContent => __builder2 =>
    {
        __builder2.OpenElement(0, "div");
        __builder2.AddAttribute(1, "class", "evnobex-lp-mobile-sheet-body evnobex-lp-mobile-sheet-body-code");
        if (IsMobile)
        {
            __builder2.OpenElement(2, "div");
            __builder2.AddAttribute(3, "class", "evnobex-lp-mobile-landscape-hint");
            __builder2.AddContent(4, L("LandingPage_Mobile_LandscapeHint", "Tip: rotate to landscape for easier editing."));
            __builder2.CloseElement();
        }
        __builder2.OpenElement(5, "div");
        __builder2.AddAttribute(6, "class", "evnobex-lp-editor-pane");
        __builder2.OpenElement(7, "div");
        __builder2.AddAttribute(8, "class", "evnobex-lp-css-picker-bar");
        __builder2.OpenElement(9, "button");
        // The picker button's class and caption both follow _cssPickerActive. It reads "Cancel"
        // while picking and "Pick Element" otherwise, and ToggleCssPicker flips that state.
        __builder2.AddAttribute(10, "class", $"evnobex-lp-btn evnobex-lp-btn-sm {(_cssPickerActive ? "active" : "")}");
        __builder2.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleCssPicker));
        __builder2.AddContent(12, _cssPickerActive ? L("LandingPage_Cancel", "Cancel") : L("LandingPage_PickElement", "Pick Element"));
        __builder2.CloseElement();
        // The Clear button and the selector preview appear only when a non-empty selector has been
        // picked.
        if (!string.IsNullOrEmpty(_pickedCssSelector))
        {
            __builder2.OpenElement(13, "button");
            __builder2.AddAttribute(14, "class", "evnobex-lp-btn evnobex-lp-btn-sm");
            __builder2.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearPickedElement));
            __builder2.AddContent(16, L("LandingPage_Clear", "Clear"));
            __builder2.CloseElement();
            __builder2.AddMarkupContent(17, "\n");
            __builder2.OpenElement(18, "span");
            __builder2.AddAttribute(19, "class", "evnobex-lp-css-selector-preview");
            __builder2.AddAttribute(20, "title", _pickedCssSelector);
            // min-width:0 lets this flex item shrink below its text width. The full selector
            // remains available through the title tooltip.
            __builder2.AddAttribute(21, "style", "flex:1;min-width:0;");
            __builder2.AddContent(22, _pickedCssSelector);
            __builder2.CloseElement();
        }
        __builder2.CloseElement();
        __builder2.AddMarkupContent(23, "\n");
        __builder2.OpenElement(24, "div");
        __builder2.AddAttribute(25, "class", "evnobex-lp-highlight-editor");
        __builder2.OpenElement(26, "pre");
        __builder2.AddAttribute(27, "class", "evnobex-lp-highlight-pre");
        __builder2.AddAttribute(28, "aria-hidden", "true");
        // RenderCssTokens highlights the same string that the textarea edits, so both views show
        // _cssEditorContent.
        __builder2.AddContent(29, RenderCssTokens(_cssEditorContent));
        __builder2.CloseElement();
        __builder2.AddMarkupContent(30, "\n");
        __builder2.OpenElement(31, "textarea");
        __builder2.AddAttribute(32, "class", "evnobex-lp-highlight-textarea evnobex-lp-css-textarea");
        __builder2.AddAttribute(33, "spellcheck", "false");
        __builder2.AddAttribute(34, "value", _cssEditorContent);
        __builder2.AddAttribute(35, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnCssEditorInput));
        // As in the HTML sheet, bumping _cssEditorVersion forces a fresh textarea so a newly
        // loaded stylesheet replaces whatever the DOM element held.
        __builder2.SetKey($"mob-css-{_cssEditorVersion}");
        __builder2.CloseElement();
        __builder2.CloseElement();
        __builder2.CloseElement();
        __builder2.CloseElement();
    };

    /// <summary>
    /// Plain flag setter. The save sheet has no content to preload.
    /// </summary>
    private void SetMobileSavePanelOpen(bool v) => _mobileSavePanelOpen = v;

    private RenderFragment MobileSavePanelContent => __builder2 =>
    {
        __builder2.OpenElement(0, "div");
        __builder2.AddAttribute(1, "class", "evnobex-lp-mobile-save-body");
        __builder2.OpenElement(2, "p");
        __builder2.AddAttribute(3, "class", "evnobex-lp-mobile-save-msg");
        __builder2.AddContent(4, L("LandingPage_Mobile_SaveConfirmMsg", "Save the current project as a .bptl file?"));
        __builder2.CloseElement();
        __builder2.AddMarkupContent(5, "\n");
        __builder2.OpenElement(6, "div");
        __builder2.AddAttribute(7, "class", "evnobex-lp-mobile-save-actions");
        __builder2.OpenElement(8, "button");
        __builder2.AddAttribute(9, "class", "evnobex-lp-btn evnobex-lp-btn-primary");
        // Save is disabled, not hidden, when EnableSave is false, while Export below is not
        // rendered at all unless EnableExport is true.
        __builder2.AddAttribute(10, "disabled", !EnableSave);
        // The sheet closes only after SaveBptl finishes. If SaveBptl throws, the sheet stays
        // open.
        __builder2.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => { await SaveBptl(false); _mobileSavePanelOpen = false; }));
        __builder2.AddContent(12, L("LandingPage_SaveBptl", "Save .bptl"));
        __builder2.CloseElement();
        if (EnableExport)
        {
            __builder2.OpenElement(13, "button");
            __builder2.AddAttribute(14, "class", "evnobex-lp-btn");
            // As with save, the sheet closes only after ExportHtml completes, so an exception
            // leaves it open.
            __builder2.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => { await ExportHtml(); _mobileSavePanelOpen = false; }));
            __builder2.AddContent(16, L("LandingPage_ExportHtml", "Export Current Page as HTML"));
            __builder2.CloseElement();
        }
        __builder2.OpenElement(17, "button");
        __builder2.AddAttribute(18, "class", "evnobex-lp-btn evnobex-lp-btn-subtle");
        // Cancel only clears the flag. Nothing is saved or exported.
        __builder2.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _mobileSavePanelOpen = false));
        __builder2.AddContent(20, L("Cancel", "Cancel"));
        __builder2.CloseElement();
        __builder2.CloseElement();
        __builder2.CloseElement();
    };

    /// <summary>
    /// Each toolbar button shows the active class while its own flag is set and calls
    /// OpenMobilePanel with one of "sections", "edit", "html", "css" or "save". The titles, icons
    /// and panel names are paired by position in this fragment.
    /// </summary>
    private RenderFragment MobileToolbar => __builder2 =>
    {
        __builder2.OpenElement(0, "div");
        __builder2.AddAttribute(1, "class", "evnobex-lp-mobile-toolbar");
        __builder2.AddAttribute(2, "role", "toolbar");

        __builder2.OpenElement(3, "button");
        __builder2.AddAttribute(4, "class", $"evnobex-lp-btn evnobex-lp-btn-icon {(_mobileSectionsPanelOpen ? "active" : "")}");
        __builder2.AddAttribute(5, "title", L("LandingPage_Mobile_AddSection", "Add Section"));
        // This button opens the "sections" sheet, which lists, selects, reorders and deletes
        // sections.
        __builder2.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenMobilePanel("sections")));
        __builder2.AddMarkupContent(7, "<svg viewBox=\"0 0 24 24\" width=\"20\" height=\"20\"><rect x=\"3\" y=\"6\" width=\"18\" height=\"4\" rx=\"1\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.6\"></rect><rect x=\"3\" y=\"14\" width=\"18\" height=\"4\" rx=\"1\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.6\"></rect><line x1=\"12\" y1=\"2\" x2=\"12\" y2=\"5.5\" stroke=\"currentColor\" stroke-width=\"1.6\" stroke-linecap=\"round\"></line><line x1=\"9.5\" y1=\"3.75\" x2=\"14.5\" y2=\"3.75\" stroke=\"currentColor\" stroke-width=\"1.6\" stroke-linecap=\"round\"></line></svg>");
        __builder2.CloseElement();

        __builder2.OpenElement(8, "button");
        __builder2.AddAttribute(9, "class", $"evnobex-lp-btn evnobex-lp-btn-icon {(_mobileEditPanelOpen ? "active" : "")}");
        __builder2.AddAttribute(10, "title", L("LandingPage_Edit", "Edit"));
        __builder2.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenMobilePanel("edit")));
        __builder2.AddMarkupContent(12, "<svg viewBox=\"0 0 24 24\" width=\"20\" height=\"20\"><rect x=\"3\" y=\"5\" width=\"14\" height=\"13\" rx=\"1.5\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.6\"></rect><circle cx=\"15\" cy=\"13\" r=\"3.2\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.6\"></circle><circle cx=\"15\" cy=\"13\" r=\"1\" fill=\"currentColor\"></circle><line x1=\"9\" y1=\"5\" x2=\"9\" y2=\"3\" stroke=\"currentColor\" stroke-width=\"1.6\" stroke-linecap=\"round\"></line><line x1=\"6\" y1=\"3\" x2=\"12\" y2=\"3\" stroke=\"currentColor\" stroke-width=\"1.6\" stroke-linecap=\"round\"></line></svg>");
        __builder2.CloseElement();

        __builder2.OpenElement(13, "button");
        __builder2.AddAttribute(14, "class", $"evnobex-lp-btn evnobex-lp-btn-icon {(_mobileHtmlPanelOpen ? "active" : "")}");
        __builder2.AddAttribute(15, "title", L("LandingPage_Html", "HTML"));
        __builder2.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenMobilePanel("html")));
        __builder2.AddMarkupContent(17, "<svg viewBox=\"0 0 24 24\" width=\"20\" height=\"20\"><path d=\"M6 4l-5 5 5 5M18 4l5 5-5 5M13 3l-3 18\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.8\"></path></svg>");
        __builder2.CloseElement();

        __builder2.OpenElement(18, "button");
        __builder2.AddAttribute(19, "class", $"evnobex-lp-btn evnobex-lp-btn-icon {(_mobileCssPanelOpen ? "active" : "")}");
        __builder2.AddAttribute(20, "title", L("LandingPage_Css", "CSS"));
        __builder2.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenMobilePanel("css")));
        __builder2.AddMarkupContent(22, "<svg viewBox=\"0 0 24 24\" width=\"20\" height=\"20\"><path d=\"M15 5l4 4-9 9-5 1 1-5 9-9z\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.7\" stroke-linejoin=\"round\"></path><path d=\"M11 9l4 4\" stroke=\"currentColor\" stroke-width=\"1.6\"></path></svg>");
        __builder2.CloseElement();

        __builder2.OpenElement(23, "button");
        __builder2.AddAttribute(24, "class", $"evnobex-lp-btn evnobex-lp-btn-icon {(_mobileSavePanelOpen ? "active" : "")}");
        __builder2.AddAttribute(25, "title", L("LandingPage_Save", "Save"));
        __builder2.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenMobilePanel("save")));
        __builder2.AddMarkupContent(27, "<svg viewBox=\"0 0 24 24\" width=\"20\" height=\"20\"><path d=\"M5 3h11l3 3v15H5z\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.6\"></path><rect x=\"8\" y=\"3\" width=\"8\" height=\"5\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.4\"></rect><rect x=\"8\" y=\"13\" width=\"8\" height=\"6\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.4\"></rect></svg>");
        __builder2.CloseElement();

        __builder2.OpenElement(28, "button");
        __builder2.AddAttribute(29, "class", $"evnobex-lp-btn evnobex-lp-btn-icon {(_showPreview ? "active" : "")}");
        __builder2.AddAttribute(30, "title", L("LandingPage_Preview", "Preview"));
        // The preview flag is flipped first, and then OpenMobilePanel is called with an empty
        // name. The icon below reflects the new flag on the following render.
        __builder2.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _showPreview = !_showPreview; OpenMobilePanel(""); }));
        // While the preview is shown, the eye icon carries a diagonal slash. Otherwise it shows a
        // filled pupil.
        if (_showPreview)
        {
            __builder2.AddMarkupContent(32, "<svg viewBox=\"0 0 24 24\" width=\"20\" height=\"20\"><path d=\"M12 5C6.5 5 2 12 2 12s4.5 7 10 7 10-7 10-7-4.5-7-10-7zm0 3.5a3.5 3.5 0 1 1 0 7 3.5 3.5 0 0 1 0-7z\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.7\"></path><path d=\"M3 3l18 18\" stroke=\"currentColor\" stroke-width=\"1.8\"></path></svg>");
        }
        else
        {
            __builder2.AddMarkupContent(33, "<svg viewBox=\"0 0 24 24\" width=\"20\" height=\"20\"><path d=\"M12 5C6.5 5 2 12 2 12s4.5 7 10 7 10-7 10-7-4.5-7-10-7zm0 3.5a3.5 3.5 0 1 1 0 7 3.5 3.5 0 0 1 0-7z\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.7\"></path><circle cx=\"12\" cy=\"12\" r=\"1.6\" fill=\"currentColor\"></circle></svg>");
        }
        __builder2.CloseElement();

        __builder2.CloseElement();
    };
}
