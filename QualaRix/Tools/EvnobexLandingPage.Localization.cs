using Evnobex.Ai.Abstractions;
using Evnobex.Components.Common;
using Evnobex.Components.Tools.Abstractions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System.Text.Json;

namespace Evnobex.Components.Tools;

/// <summary>
/// Main editor component for Landing Pages. Manages a multi-page/tabbed landing page project
/// with a section-based visual editor, live preview, props/CSS/HTML panels, component palette,
/// and save/export functionality.
/// </summary>
public partial class EvnobexLandingPage : EvnobexResponsiveComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Cascaded root component state. Supplies label overrides when no nearer
    /// <see cref="EvnobexCultureState"/> resolves a key, and raises culture changes.
    /// </summary>
    [CascadingParameter] public EvnobexRootComponentBase? EvnobexAppState { get; set; }

    /// <summary>
    /// Cascaded culture state from a wrapping <see cref="EvnobexCultureSwitcher"/>. When present,
    /// labels are resolved through <see cref="EvnobexCultureState.T"/> first.
    /// </summary>
    [CascadingParameter] public EvnobexCultureState? CultureState { get; set; }

    /// <summary>
    /// Prefix for this component's scoped <c>ResponsiveArrangerService</c> layouts
    /// (e.g. "evnobex-lp-map") so the three-way split can persist its own arrangement.
    /// </summary>
    protected override string? ResponsiveModifierPrefix => "evnobex-lp";

    /// <summary>
    /// Resolves an editor label by key, preferring the nearest <see cref="EvnobexCultureState"/>,
    /// then the root state, then the English fallback.
    /// </summary>
    private string L(string key, string fallback)
    {
        // Only a null result falls through to the root state, so a culture state that returns the
        // key itself stops there and the English fallback is used.
        var t = CultureState?.T(key) ?? EvnobexAppState?.T(key);
        // A lookup that echoes the key back is treated as a missing translation. For example,
        // T("LandingPage_Help") returning "LandingPage_Help" yields the fallback.
        return t is null || t == key ? fallback : t;
    }

    /// <summary>Re-renders the editor when a cascaded culture state changes the active language.</summary>
    private void OnCultureChanged() => _ = InvokeAsync(StateHasChanged);

    /// <summary>The translated sidebar label for a props field, falling back to <paramref name="f"/>'s built-in English label.</summary>
    private string LField(LandingPageField f) => LFieldByKey(f.Key, f.Label);

    /// <summary>Resolves a props-field label by its underlying key (used for translated history phrases too).</summary>
    private string LFieldByKey(string key, string fallback)
    {
        // Maps a prop key to the resource suffix; several keys share one suffix, for example "alt"
        // and "altText" both use "AltText". "text" resolves through "LandingPage_FldLbl_Label",
        // not "…_Text".
        var loc = key switch
        {
            "title" => "Title",
            "subtitle" => "Subtitle",
            "description" => "Description",
            "heading" => "Heading",
            "body" => "Body",
            "content" => "Content",
            "text" => "Label",
            "quote" => "Quote",
            "author" => "Author",
            "name" => "Name",
            "price" => "Price",
            "features" => "Features",
            "imageUrl" => "ImageUrl",
            "src" => "Image",
            "alt" => "AltText",
            "altText" => "AltText",
            "caption" => "Caption",
            "linked_page_slug" => "LinkedPage",
            "bgImage" => "BgImage",
            "bgColor" => "BgColor",
            "background_color" => "Background",
            "object_fit" => "ContentFit",
            "layout" => "ImagePosition",
            "icon" => "IconClass",
            "icon_position" => "IconPosition",
            "variant" => "Variant",
            "text_style" => "TextStyle",
            "size" => "Size",
            "base_color" => "BaseColor",
            "font_color" => "FontColor",
            "alignment" => "Alignment",
            "animated_border" => "AnimatedBorder",
            "animation_mode" => "AnimationMode",
            "css_class" => "CssClass",
            "link_type" => "LinkType",
            "link_page_slug" => "Page",
            "link_url" => "Url",
            "open_in_new_tab" => "OpenInNewTab",
            "text_bold" => "Bold",
            "text_italic" => "Italic",
            "text_underline" => "Underline",
            "shadow_enabled" => "DropShadow",
            "shadow_x" => "ShadowX",
            "shadow_y" => "ShadowY",
            "shadow_blur" => "ShadowBlur",
            "shadow_color" => "ShadowColor",
            "columns" => "Columns",
            "rows" => "Rows",
            "column_widths" => "ColumnWidths",
            "gap" => "Gap",
            "width" => "WidthPct",
            "show_borders" => "ShowBorders",
            _ => null,
        };
        // Keys outside the table return the fallback directly, with no resource lookup.
        return loc is null ? fallback : L($"LandingPage_FldLbl_{loc}", fallback);
    }

    /// <summary>The translated history label for a command, falling back to its built-in English phrase.</summary>
    private string LHistory(ILandingPageCommand cmd)
    {
        // Commands without a description key keep their English Description, and any
        // DescriptionArgs are ignored.
        var key = cmd.DescriptionKey;
        if (string.IsNullOrEmpty(key)) return cmd.Description;

        // The translated template may hold composite-format placeholders such as "{0}".
        var template = L(key, cmd.Description);
        // Null args are treated as an empty list.
        var args = cmd.DescriptionArgs ?? Array.Empty<string>();
        // Without args the template is returned as-is, so braces in it are never parsed.
        if (args.Length == 0) return template;

        // Each arg is translated before formatting, so "comp:" and "field:" markers never reach
        // the output raw.
        var resolved = new object[args.Length];
        for (var i = 0; i < args.Length; i++) resolved[i] = TranslateHistoryArg(args[i]);
        // string.Format throws when a translation has malformed braces or references more args
        // than were supplied, for example "{0} → {1}" with one arg. The English Description is
        // then shown instead.
        try { return string.Format(template, resolved); }
        catch { return cmd.Description; }
    }

    /// <summary>Resolves a translated history placeholder ("comp:"/"field:" markers) to UI text.</summary>
    private string TranslateHistoryArg(string arg)
    {
        // A null or empty arg becomes an empty string, never null.
        if (string.IsNullOrEmpty(arg)) return string.Empty;
        // "comp:" is 5 characters. "comp:Button" resolves the badge for "Button".
        if (arg.StartsWith("comp:", StringComparison.Ordinal)) return LTypeBadge(arg[5..]);
        if (arg.StartsWith("field:", StringComparison.Ordinal))
        {
            // "field:" is 6 characters. The rest has the form "key|English fallback".
            var rest = arg[6..];
            // The split is at the first '|', so the fallback part may itself contain further bars.
            var bar = rest.IndexOf('|');
            // Without a bar the whole rest serves as both key and fallback. For example,
            // "field:title" looks up "title" with fallback "title".
            var key = bar < 0 ? rest  : rest[..bar];
            var fallback = bar < 0 ? rest : rest[(bar + 1)..];
            return LFieldByKey(key, fallback);
        }
        // Args without a known marker pass through verbatim.
        return arg;
    }

    /// <summary>
    /// The translated label for a section. Preset sections keep a generated label ("Cards 2",
    /// "Text 3", …) that can't be statically interned, so this keys off the section type and
    /// falls back to the stored label when the user has renamed it away from the type name.
    /// </summary>
    private string LSectionLabel(LandingPageSection sec)
    {
        // Matching is case-insensitive against the enum name, so a label "features" on a Features
        // section is still translated.
        var typeName = sec.SectionType.ToString();
        // Only an empty label, or one equal to the type name, is translated; any other stored
        // label, such as "Cards 2", is shown verbatim. An empty label falls back to the type name.
        return string.IsNullOrEmpty(sec.Label) || string.Equals(sec.Label, typeName, StringComparison.OrdinalIgnoreCase)
            ? L($"LandingPage_SecLbl_{typeName}", string.IsNullOrEmpty(sec.Label) ? typeName : sec.Label)
            : sec.Label;
    }

    /// <summary>
    /// The translated display label for a sub-component. Preset-generated sub-components reuse
    /// a small set of fixed labels ("Image", "Text Block", "Heading", …), so this maps the
    /// canonical English label to its localized resource. Unknown labels are returned verbatim.
    /// </summary>
    private string LSubComponentLabel(LandingPageSubComponent sc)
    {
        // A null Label is treated as empty. Matching is by exact, case-sensitive English label
        // within each sub-component type.
        var label = sc.Label ?? string.Empty;
        return sc.SubComponentType switch
        {
            "Image" => label switch
            {
                "Image" => L("LandingPage_SubLbl_Image", "Image"),
                _ => label,
            },
            "Text" => label switch
            {
                "Text Block" => L("LandingPage_SubLbl_TextBlock", "Text Block"),
                "Heading" => L("LandingPage_SubLbl_Heading", "Heading"),
                "Subheading" => L("LandingPage_SubLbl_Subheading", "Subheading"),
                "Description" => L("LandingPage_SubLbl_Description", "Description"),
                "Email" => L("LandingPage_SubLbl_Email", "Email"),
                "Footer Links" => L("LandingPage_SubLbl_FooterLinks", "Footer Links"),
                "Copyright" => L("LandingPage_SubLbl_Copyright", "Copyright"),
                "Content" => L("LandingPage_SubLbl_Content", "Content"),
                _ => label,
            },
            "Grid" => label switch
            {
                "Grid" => L("LandingPage_SubLbl_Grid", "Grid"),
                _ => label,
            },
            "FeatureCard" => label switch
            {
                "Feature" => L("LandingPage_SubLbl_FeatureCardDefault", "Feature"),
                _ => label,
            },
            "TestimonialCard" => label switch
            {
                "Author Name" => L("LandingPage_SubLbl_TestimonialAuthor", "Author Name"),
                _ => label,
            },
            "PricingTier" => label switch
            {
                "Plan" => L("LandingPage_SubLbl_PricingTierName", "Plan"),
                _ => label,
            },
            "CarouselItem" => label switch
            {
                "Slide" => L("LandingPage_SubLbl_CarouselSlide", "Slide"),
                _ => label,
            },
            "Button" => label switch
            {
                "Click Here" => L("LandingPage_SubLbl_ButtonDefault", "Click Here"),
                "Get Started" => L("LandingPage_SubLbl_ButtonGetStarted", "Get Started"),
                _ => label,
            },
            _ => label,
        };
    }

    /// <summary>
    /// Translates the <see cref="LandingPageSection.Label"/> of a freshly-created section in place,
    /// keyed off its section type.
    /// </summary>
    private void TranslateNewSectionLabel(LandingPageSection sec)
    {
        // This overwrites the stored label. Once it differs from the type name, LSectionLabel
        // shows it verbatim, so the label stays in the language active at creation.
        var typeName = sec.SectionType.ToString();
        // The current label is the fallback, so a missing resource leaves it unchanged.
        sec.Label = L($"LandingPage_SecLbl_{typeName}", sec.Label);
    }

    /// <summary>
    /// Translates the <see cref="LandingPageSubComponent.Label"/> of a freshly-generated
    /// sub-component in place, using <see cref="LSubComponentLabel"/>.
    /// </summary>
    private void TranslateNewSubComponentLabel(LandingPageSubComponent sc)
    {
        // After translation the label no longer matches the English cases in LSubComponentLabel,
        // so later culture changes leave it as created.
        var translated = LSubComponentLabel(sc);
        // The label is assigned only when the text actually changes.
        if (!string.Equals(translated, sc.Label, StringComparison.Ordinal)) sc.Label = translated;
    }

    /// <summary>The template-id suffix used to key a localized template name "LandingPage_Tpl_{Suffix}Name".</summary>
    private static string TemplateKeySuffix(string id) => id switch
    {
        "business-landing" => "Business",
        "product-showcase" => "Product",
        "portfolio" => "Portfolio",
        "minimal" => "Minimal",
        "recruitment" => "Recruitment",
        "presentation" => "Presentation",
        "empty-popup" => "EmptyPopup",
        "gdpr-popup" => "GdprPopup",
        _ => string.Empty,
    };

    /// <summary>The localized name of a built-in template, falling back to its code-defined name for unknown ids.</summary>
    private string LTemplateName(LandingPageTemplate t)
    {
        // Unknown template ids get an empty suffix and keep their code-defined name, with no
        // lookup.
        var sfx = TemplateKeySuffix(t.Id);
        return string.IsNullOrEmpty(sfx) ? t.Name : L($"LandingPage_Tpl_{sfx}Name", t.Name);
    }

    /// <summary>The localized description of a built-in template, falling back to its code-defined description for unknown ids.</summary>
    private string LTemplateDescription(LandingPageTemplate t)
    {
        // Same suffix rule as LTemplateName.
        var sfx = TemplateKeySuffix(t.Id);
        // A null description becomes an empty string, both as the fallback and as the result for
        // unknown ids.
        var fallback = t.Description ?? string.Empty;
        return string.IsNullOrEmpty(sfx) ? fallback : L($"LandingPage_Tpl_{sfx}Desc", fallback);
    }

    /// <summary>The localized type badge for a component-type name, falling back to English for unknown components.</summary>
    private string LTypeBadge(string typeName)
    {
        // Null or empty input is returned unchanged.
        if (string.IsNullOrEmpty(typeName)) return typeName;
        // The parse ignores case, so "button" matches Button. Enum.TryParse also accepts numeric
        // strings; values outside the switch fall back to the given text.
        if (Enum.TryParse<LandingPageComponentType>(typeName, ignoreCase: true, out var ct))
            return TranslateComponentLabel(ct, typeName);
        // Names that are not component types are shown as given.
        return typeName;
    }

    /// <summary>Translates a <see cref="LandingPageComponentType"/> into its localized UI label, falling back to English.</summary>
    private string TranslateComponentLabel(LandingPageComponentType type, string fallback) => type switch
    {
        LandingPageComponentType.Header => L("LandingPage_CompHeader", "Header"),
        LandingPageComponentType.Features => L("LandingPage_CompFeatures", "Features"),
        LandingPageComponentType.Content => L("LandingPage_CompContent", "Content"),
        LandingPageComponentType.ImageText => L("LandingPage_CompImageText", "Image & Text"),
        LandingPageComponentType.Testimonials => L("LandingPage_CompTestimonials", "Testimonials"),
        LandingPageComponentType.Pricing => L("LandingPage_CompPricing", "Pricing"),
        LandingPageComponentType.Contact => L("LandingPage_CompContact", "Contact"),
        LandingPageComponentType.Footer => L("LandingPage_CompFooter", "Footer"),
        LandingPageComponentType.Custom => L("LandingPage_CompCustom", "Custom"),
        LandingPageComponentType.Carousel => L("LandingPage_CompCarousel", "Carousel"),
        LandingPageComponentType.FeatureCard => L("LandingPage_CompFeatureCard", "Feature Card"),
        LandingPageComponentType.TestimonialCard => L("LandingPage_CompTestimonialCard", "Testimonial Card"),
        LandingPageComponentType.PricingTier => L("LandingPage_CompPricingTier", "Pricing Tier"),
        LandingPageComponentType.CarouselItem => L("LandingPage_CompCarouselItem", "Carousel Item"),
        LandingPageComponentType.Button => L("LandingPage_CompButton", "Button"),
        LandingPageComponentType.Text => L("LandingPage_CompText", "Text"),
        LandingPageComponentType.Image => L("LandingPage_CompImage", "Image"),
        LandingPageComponentType.Grid => L("LandingPage_CompGrid", "Grid"),
        _ => fallback,
    };


    // ==================== Parameters ====================

    /// <summary>
    /// Callback invoked when the editor mode changes externally (not used in edit mode).
    /// </summary>
    [Parameter] public EventCallback<LandingPageMode> ModeChanged { get; set; }

    /// <summary>
    /// The edited BPTL project.
    /// </summary>
    [Parameter] public LandingPageProject Value { get; set; }

    /// <summary>
    /// Callback raised when the edited <see cref="LandingPageProject"/> value changes.
    /// </summary>
    [Parameter] public EventCallback<LandingPageProject> ValueChanged { get; set; }

    /// <summary>
    /// Optional custom templates to include in the template browser. These are
    /// displayed alongside the built-in templates.
    /// </summary>
    [Parameter] public List<LandingPageTemplate> Templates { get; set; }

    /// <summary>
    /// Callback invoked when the user saves. Returns a <see cref="LandingPageSaveResult"/>
    /// containing sections and template (two-entity pattern).
    /// </summary>
    [Parameter] public EventCallback<LandingPageSaveResult> OnSave { get; set; }

    /// <summary>
    /// Legacy callback invoked when the user saves as a template (backward compat).
    /// </summary>
    [Parameter] public EventCallback<LandingPageExportResult> OnExport { get; set; }

    /// <summary>
    /// When true, the editor is read-only: no save UI is rendered.
    /// </summary>
    [Parameter] public bool ReadOnly { get; set; }

    /// <summary>
    /// When true, the complete group (header + settings) starts in minified state.
    /// </summary>
    [Parameter] public bool Minified { get; set; }

    /// <summary>
    /// Callback invoked when the user saves the project as a .bptl binary file.
    /// Receives the file content as a byte array.
    /// </summary>
    [Parameter] public EventCallback<byte[]> OnSaveBptl { get; set; }

    /// <summary>
    /// Determines the save/load format mode:
    /// <see cref="LandingPageSaveMode.Prompt"/> shows a modal dialog for JSON vs BPTL (default),
    /// <see cref="LandingPageSaveMode.Bptl"/> silently saves/restores as .bptl binary,
    /// <see cref="LandingPageSaveMode.Json"/> silently saves/restores as JSON.
    /// </summary>
    [Parameter] public LandingPageSaveMode SaveMode { get; set; }

    /// <summary>
    /// Initial .bptl binary data to restore when the component loads.
    /// Set this from the parent to auto-load a previously saved .bptl file on open.
    /// </summary>
    [Parameter] public byte[] InitialBptlData { get; set; }

    /// <summary>
    /// Optional URL to fetch on component init. When set and the server responds
    /// successfully, the loaded .bptl bytes are parsed and loaded into the editor
    /// (overriding <see cref="InitialBptlData"/> / localStorage restore). On failure
    /// the editor falls back to its normal starter flow.
    /// </summary>
    [Parameter] public string InitialBptlUrl { get; set; }

    /// <summary>
    /// When true, exposes an "Image Library" affordance in the image-settings dialog
    /// that lets the user pick a pre-uploaded image (hash + URL + alt + icon) instead
    /// of pasting a URL. The parent is responsible for bundling the items into the
    /// .bptl save — see <see cref="ImageLibraryItems"/>.
    /// </summary>
    [Parameter] public bool ImageLibraryAvailable { get; set; }

    /// <summary>
    /// The image library rendered into the picker. Parent owns the source of truth
    /// (typically a server-side endpoint that returns a list of <c>ImageLibraryItem</c>
    /// rows for the current user).
    /// </summary>
    [Parameter] public List<ImageLibraryItem> ImageLibraryItems { get; set; }

    /// <summary>
    /// When true, each <see cref="LandingPageContentTheme"/> reskins only the
    /// region it governs (wrapped in <c>data-content-theme="X"</c>); when false
    /// (default) the theme is exported as CSS-variable overrides on
    /// <c>:root[data-page-theme="..."]</c>. Round-trips with the toolbar's
    /// content-theme button.
    /// </summary>
    [Parameter] public bool ContentThemeIsolation { get; set; }

    /// <summary>
    /// Fired when the user changes the content-theme assignment on the currently
    /// selected sub-component. <c>null</c> means "Default" — inherit the page theme.
    /// Parents may use this to sync the choice to their own UI; the LP editor's
    /// own toolbar button always reflects <c>SelectedSubComponent.ContentTheme</c>
    /// either way.
    /// </summary>
    [Parameter] public EventCallback<string?> ContentThemeChanged { get; set; }

    /// <summary>
    /// Page-level theme state. When the page theme changes (overlay hover preview,
    /// body picker commit, etc.) this should match what the renderer applied so the
    /// editor's output preview tracks the same theme — the Custom JS panel's
    /// <c>const theme</c> input field is re-injected with this value on every render.
    /// </summary>
    [Parameter] public string PageTheme { get; set; }

    /// <summary>The content themes available for reskinning sub-components.</summary>
    [Parameter] public List<LandingPageContentTheme> ContentThemes { get; set; }

    /// <summary>Named colors offered by the editor's color pickers.</summary>
    [Parameter] public Dictionary<string, string> ColorPalette { get; set; }

    /// <summary>The AI vendor keys supplied by the host.</summary>
    [Parameter] public EvnobexAiVendorKeys AiKeys { get; set; }

    /// <summary>
    /// This is optional; it may be null when no fetcher is registered.
    /// </summary>
    private ILandingPageCloneFetcher? CloneFetcher => (ILandingPageCloneFetcher?)Services.GetService(typeof(ILandingPageCloneFetcher));

    /// <summary>
    /// The confirm button label follows the clone phase. Any phase other than Input, Review or
    /// Error shows "Generate".
    /// </summary>
    private string CloneYesLabel => _cloneWithAiPhase switch
    {
        CloneWithAiPhase.Input => L("LandingPage_CloneWithAi_Analyze", "Analyze"),
        CloneWithAiPhase.Review => L("LandingPage_CloneWithAi_Generate", "Generate"),
        CloneWithAiPhase.Error => L("LandingPage_CloneWithAi_Retry", "Retry"),
        _ => L("LandingPage_CloneWithAi_Generate", "Generate"),
    };

    /// <summary>
    /// Gates generation until every clarifying question has a selected answer.
    /// </summary>
    private bool AllClarifyingQuestionsAnswered()
    {
        // Before any analysis exists there is nothing to answer, so this counts as complete.
        if (_cloneAnalysisResult is null) return true;
        // Questions are matched by Id. Extra answers are ignored, and an empty question list
        // counts as complete.
        foreach (var q in _cloneAnalysisResult.ClarifyingQuestions)
            if (!_cloneSelectedAnswers.ContainsKey(q.Id)) return false;
        return true;
    }

    private enum HelpTopic { Shortcuts, BusinessPage, Gdpr, Recruiting }

    /// <summary>
    /// Remove reports whether the key was present. Only when it was absent is it added, so one call
    /// flips the group's state.
    /// </summary>
    private void TogglePropsGroup(string key)
    {
        if (!_expandedPropsGroups.Remove(key))
            _expandedPropsGroups.Add(key);
    }

    private bool IsPropsGroupExpanded(string key) => _expandedPropsGroups.Contains(key);
    /// <summary>
    /// A blank or whitespace slug never counts as a duplicate. Comparison is exact and
    /// case-sensitive, with null read as empty. More than one match is required, so a document that
    /// is itself among the tabs does not flag against itself.
    /// </summary>
    private bool HasDuplicateSlug =>
        !string.IsNullOrWhiteSpace(_doc.Metadata.Slug) &&
        _tabs.Count(t => (t.Document.Metadata.Slug ?? "") == (_doc.Metadata.Slug ?? "")) > 1;

    // ==================== JS highlight sync ====================

    private void OnJsTopChanged()
    {
        // The flag is set before NotifyDocumentChanged so any render that call triggers already
        // sees the highlight as stale.
        _jsTopHighlightDirty = true;
        NotifyDocumentChanged();
    }

    private void OnJsBottomChanged()
    {
        // Same ordering as the top script.
        _jsBottomHighlightDirty = true;
        NotifyDocumentChanged();
    }

    // ==================== Background settings helpers ====================

    private static string BgSizeLabel(string v) => v switch
    {
        "cover" => "Cover (fill)",
        "contain" => "Contain (fit)",
        "auto" => "Auto",
        "100% 100%" => "Stretch",
        _ => v,
    };

    /// <summary>
    /// Unknown CSS values are shown as their raw text.
    /// </summary>
    private static string BgRepeatLabel(string v) => v switch
    {
        "no-repeat" => "No Repeat",
        "repeat" => "Repeat",
        "repeat-x" => "Repeat X",
        "repeat-y" => "Repeat Y",
        _ => v,
    };

    /// <summary>
    /// Unknown CSS values are shown as their raw text.
    /// </summary>
    private static string BgPositionLabel(string v) => v switch
    {
        "center" => "Center",
        "top" => "Top",
        "bottom" => "Bottom",
        "left" => "Left",
        "right" => "Right",
        "top left" => "Top Left",
        "top right" => "Top Right",
        _ => v,
    };

    /// <summary>
    /// Mobile panels are mutually exclusive.
    /// </summary>
    private void OpenMobilePanel(string panel)
    {
        // Every panel is closed first, so at most one is open afterwards. An unrecognised name
        // leaves all of them closed.
        _mobileSectionsPanelOpen = false;
        _mobileEditPanelOpen = false;
        _mobileHtmlPanelOpen = false;
        _mobileCssPanelOpen = false;
        _mobileSavePanelOpen = false;

        switch (panel)
        {
            case "sections":
                _mobileSectionsPanelOpen = true;
                break;
            case "edit":
                _mobileEditPanelOpen = true;
                break;
            case "html":
                // Editor content is loaded on open, so the panel shows the current document.
                _mobileHtmlPanelOpen = true;
                LoadHtmlEditorContent();
                break;
            case "css":
                // Editor content is loaded on open, so the panel shows the current document.
                _mobileCssPanelOpen = true;
                LoadCssEditorContent();
                break;
            case "save":
                _mobileSavePanelOpen = true;
                break;
        }
    }

    /// <inheritdoc />
    protected override void OnInitialized()
    {
        // Culture-change re-rendering is subscribed only when a root state is cascaded.
        if (EvnobexAppState != null)
            EvnobexAppState.CultureChanged += OnCultureChanged;
    }

    // ==================== Help ====================

    private void OpenHelp(HelpTopic topic)
    {
        // Choosing a topic also closes the help menu.
        _showHelpMenu = false;
        _activeHelpTopic = topic;
    }

    private string HelpTitle(HelpTopic t) => t switch
    {
        HelpTopic.Shortcuts => L("LandingPage_HelpShortcuts", "Keyboard Shortcuts"),
        HelpTopic.BusinessPage => L("LandingPage_HelpBusinessPage", "How to create a business page"),
        HelpTopic.Gdpr => L("LandingPage_HelpGdpr", "How to configure GDPR"),
        HelpTopic.Recruiting => L("LandingPage_HelpRecruiting", "How to create a recruiting page"),
        _ => L("LandingPage_Help", "Help"),
    };

    /// <summary>
    /// Key combinations stay untranslated; only the action text is localized.
    /// </summary>
    private (string Keys, string Action)[] GetShortcutRows() => new[]
    {
        ("Ctrl+Z", L("LandingPage_Shortcut_Undo", "Undo")),
        ("Ctrl+Y / Ctrl+Shift+Z", L("LandingPage_Shortcut_Redo", "Redo")),
        ("Ctrl+S", L("LandingPage_Shortcut_Save", "Save")),
        ("Ctrl+Shift+S", L("LandingPage_Shortcut_SaveAs", "Save As…")),
        ("Ctrl+O", L("LandingPage_Shortcut_OpenBptl", "Open .bptl")),
        ("Ctrl+N", L("LandingPage_Shortcut_NewPage", "New page")),
        ("Ctrl+Shift+N", L("LandingPage_Shortcut_NewProject", "New project")),
        ("Ctrl+E", L("LandingPage_Shortcut_ToggleEditPreview", "Toggle Edit / Preview")),
        ("Ctrl+,", L("LandingPage_Shortcut_ProjectSettings", "Project settings")),
        ("Ctrl+Shift+F", L("LandingPage_Shortcut_ToggleFullscreen", "Toggle fullscreen")),
    };

    /// <summary>
    /// Only one case renders per call, so each case can start its sequence numbers at 0.
    /// </summary>
    private RenderFragment RenderHelpContent(HelpTopic topic) => builder =>
    {
        switch (topic)
        {
            case HelpTopic.Shortcuts:
                // AddContent inserts text, so the translated lead is escaped and shown literally.
                builder.OpenElement(0, "p"); builder.AddAttribute(1, "class", "evnobex-lp-help-lead"); builder.AddContent(2, L("LandingPage_HelpShortcutsLead", "On macOS, use ⌘ instead of Ctrl. Shortcuts only fire when no dialog is open and no text field has focus.")); builder.CloseElement();
                builder.OpenElement(3, "table"); builder.AddAttribute(4, "class", "evnobex-lp-help-table"); builder.OpenElement(5, "tbody");
                // Row sequence numbers continue after the 0–5 used by the lead paragraph, table
                // and tbody.
                var rowSeq = 6;
                // Each row is a tr holding a kbd cell for the keys and a plain cell for the
                // action.
                foreach (var (keys, action) in GetShortcutRows())
                {
                    builder.OpenElement(rowSeq++, "tr");
                    builder.OpenElement(rowSeq++, "td"); builder.OpenElement(rowSeq++, "kbd"); builder.AddContent(rowSeq++, keys); builder.CloseElement(); builder.CloseElement();
                    builder.OpenElement(rowSeq++, "td"); builder.AddContent(rowSeq++, action); builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement(); // tbody
                builder.CloseElement(); // table
                break;

            case HelpTopic.BusinessPage:
                // AddMarkupContent inserts the string as raw HTML. A translation for this key must
                // therefore be valid markup using the same help classes, or the layout breaks.
                builder.AddMarkupContent(0, L("LandingPage_HelpBusinessPageBody",
                    "<p class=\"evnobex-lp-help-lead\">A business page introduces your company, product, and value proposition — and points visitors at a single primary action (sign up, contact sales, book a demo).</p>\n<ol class=\"evnobex-lp-help-list\">\n    <li><b>Start from a template.</b> File → New Page (Ctrl+N) and pick a business template — it gives you hero, features, pricing and contact sections wired together.</li>\n    <li><b>Set company info.</b> Open Project Settings (Ctrl+,) and set the project name and base URL — these drive page metadata and link generation.</li>\n    <li><b>Edit the hero.</b> Click the headline and rewrite it as your value proposition (one sentence). Replace the subheading and the CTA button label. Replace the hero image: click it → \"Edit image…\" or \"From Library\".</li>\n    <li><b>Replace the logo.</b> Header section → click the logo image field → set URL or open the image library.</li>\n    <li><b>Trim and tune sections.</b> Use the Sections sidebar to delete sections you don't need. Drag in extras (Features, Testimonials, Pricing) from the palette.</li>\n    <li><b>Wire CTAs.</b> Every Button has a Link field — point it at your sign-up route, mailto:, or external URL.</li>\n    <li><b>Theme it.</b> Project Settings → palette controls colors used across all sections. Pick a primary color that matches your brand.</li>\n    <li><b>Preview and save.</b> Ctrl+E to preview on real device sizes, Ctrl+S to save the .bptl. Export as static HTML when ready (File → Export Page as HTML).</li>\n</ol>"));
                break;

            case HelpTopic.Gdpr:
                // The translated body is inserted as raw HTML, as for the business page, so a
                // translation must be valid markup.
                builder.AddMarkupContent(0, L("LandingPage_HelpGdprBody",
                    "<p class=\"evnobex-lp-help-lead\">GDPR consent is built as a separate \"popup\" page inside the same project, and can either render in the page or be exported as a self-contained .js module reused across sites.</p>\n<ol class=\"evnobex-lp-help-list\">\n    <li><b>Add a GDPR popup page.</b> File → New Page (Ctrl+N) → choose the GDPR / consent template. It becomes its own tab in the project.</li>\n    <li><b>Edit the consent text.</b> Click the body copy and explain what data you collect and why. Be specific: vague text fails compliance review.</li>\n    <li><b>Define cookie categories.</b> The template provides Necessary / Analytics / Marketing toggles. <b>Necessary must be on and locked. Analytics and Marketing must default to off</b> — pre-checked optional categories violate GDPR.</li>\n    <li><b>Style the buttons.</b> Three buttons are required by best practice: <i>Accept all</i>, <i>Reject all</i>, <i>Customize</i>. Reject must be as visually prominent as Accept (no dark patterns).</li>\n    <li><b>Preview the flow.</b> Ctrl+E to switch to preview and click through Accept / Reject / Customize. Confirm the popup hides after a choice and respects the user's selection.</li>\n    <li><b>Reuse across sites.</b> File → Export GDPR Module (.js) — produces a self-contained script. Host it on your CDN, then add <code>&lt;script src=\"https://cdn.example.com/gdpr.js\"&gt;&lt;/script&gt;</code> to any site. Updates to consent text/categories only need re-deploying the .js.</li>\n    <li><b>Audit before launch.</b> Verify your privacy policy URL is linked, the data-controller name is correct, and the consent log is captured by your analytics integration.</li>\n</ol>"));
                break;

            case HelpTopic.Recruiting:
                // The translated body is inserted as raw HTML, as for the business page, so a
                // translation must be valid markup.
                builder.AddMarkupContent(0, L("LandingPage_HelpRecruitingBody",
                    "<p class=\"evnobex-lp-help-lead\">A recruiting page sells the company to candidates — culture, growth, perks — and routes interest to your ATS or hiring inbox with as little friction as possible.</p>\n<ol class=\"evnobex-lp-help-list\">\n    <li><b>Start from a template.</b> File → New Page (Ctrl+N) and pick a hiring / careers template, or start from a business template and remove the pricing section.</li>\n    <li><b>Lead with intent.</b> Hero headline = what you're hiring for (\"We're hiring engineers who care about craft\"). Subheading = one sentence on the company.</li>\n    <li><b>Show, don't tell.</b> Replace the hero image with a real team photo. Use the image editor (click image → \"Edit image…\") to crop and apply a consistent treatment to every team photo.</li>\n    <li><b>Add \"Why work here\".</b> Use a Features section: 3–6 short cards covering culture, growth, comp philosophy, remote policy, learning budget — whatever's distinctive.</li>\n    <li><b>List open roles.</b> Add a Cards or Carousel section with one card per role: title, location, brief blurb, \"Apply\" button linking to the ATS posting.</li>\n    <li><b>Add a fallback path.</b> Include a \"Don't see your role?\" section with a mailto: button to your hiring inbox — captures speculative applicants who otherwise bounce.</li>\n    <li><b>Add social proof.</b> A Testimonials section with quotes from current employees beats any marketing copy.</li>\n    <li><b>Preview, save, ship.</b> Ctrl+E for preview, Ctrl+S to save, then Export Page as HTML and host under <code>/careers</code> on your domain.</li>\n</ol>"));
                break;
        }
    };
}
