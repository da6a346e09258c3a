/*
 * Holds a fixed, in-memory catalogue of themable components. Each entry pairs a component
 * identifier and label with a category, the CSS selectors it covers, and overridable properties
 * that each carry a value type and a default. Some entries also carry named presets that assign
 * values to those property keys. SelectorAliases links a selector to others for the same element,
 * such as the -moz- forms of the -webkit- slider pseudo-elements. GetByCategory filters Components
 * in catalogue order, and GetCategoryDisplayName gives each category its label. All members are
 * static and need no setup call. The fields are readonly references, but the arrays and dictionary
 * they hold can still be changed.
 */
namespace Evnobex.Components.Theming;

/// <summary>
/// Static registry of all overridable EVNOBEX components and their properties.
/// </summary>
public static class EvnobexThemeComponentRegistry
{
    /// <summary>Selector aliases: maps a selector to additional selectors that represent the same visual element.</summary>
    public static readonly Dictionary<string, string[]> SelectorAliases = new()
    {
        [".evnobex-slider-input::-webkit-slider-thumb"] = [".evnobex-slider-input::-moz-range-thumb"],
        [".evnobex-slider-input::-webkit-slider-runnable-track"] = [".evnobex-slider-input::-moz-range-track"],
        [".evnobex-dropdown-input"] = [".evnobex-dropdown-popup"],
        [".evnobex-multiselect-input"] = [".evnobex-multiselect-popup"],
        [".evnobex-checkbox-box.checked"] = [".evnobex-checkbox-box.indeterminate"],
        [".evnobex-daterange-selector-day.range-start"] = [".evnobex-daterange-selector-day.range-end"],
    };
    /// <summary>
    /// Returns the catalogue entries whose Category equals the argument, in catalogue order. Each
    /// call scans all of Components and builds a new array. Callers may change the returned array
    /// without touching the catalogue, though the entries inside it are the same objects. A
    /// category with no entries gives an empty array, never null. For example, Progress yields
    /// Loader, ProgressBar and ProgressCircle. Layout yields Tab, Dialogue and Error, because
    /// EvnobexError is registered under Layout.
    /// </summary>
    public static EvnobexThemeComponentInfo[] GetByCategory(EvnobexComponentCategory category)
        => Components.Where(c => c.Category == category).ToArray();

    /// <summary>
    /// Maps a category to the label shown to users. The only case where label and enum name differ
    /// is DateInput, which gets a space ("Date Input"). Every other listed case returns its enum
    /// name unchanged. Charts has no case, so it falls through to ToString() and yields "Charts". A
    /// category added to the enum later gets its identifier as the label until a case is added
    /// here. A value cast from an integer that no enum member defines makes ToString() return the
    /// number as text, for example "42", rather than throwing.
    /// </summary>
    public static string GetCategoryDisplayName(EvnobexComponentCategory category) => category switch
    {
        EvnobexComponentCategory.Inputs => "Inputs",
        EvnobexComponentCategory.Selection => "Selection",
        EvnobexComponentCategory.DateInput => "Date Input",
        EvnobexComponentCategory.Progress => "Progress",
        EvnobexComponentCategory.Image => "Image",
        EvnobexComponentCategory.Layout => "Layout",
        EvnobexComponentCategory.Tools => "Tools",
        EvnobexComponentCategory.AI => "AI",
        _ => category.ToString(),
    };

    /// <summary>
    /// GetByCategory keeps the order of this array, and that order does not follow the section
    /// banners. Tools entries resume after Charts, RichTextEditor is an Inputs entry near the end,
    /// and EvnobexError is a Layout entry. So Inputs yields TextInput, TextArea, NumericInput,
    /// Upload, Email, then RichTextEditor. Property keys such as border-color recur across entries
    /// but are distinct within one entry. Presets use their own entry's keys and assign every key
    /// except border-radius. Properties that set designCssAttr without designCssClass name either
    /// border-radius or a CSS custom property starting with --evnobex-.
    /// </summary>
    public static readonly EvnobexThemeComponentInfo[] Components =
    [
        // ===== Inputs =====
        new("EvnobexTextInput", "Text Input", EvnobexComponentCategory.Inputs,
            [".evnobex-text-input", ".evnobex-text-input-container", ".evnobex-password-toggle", ".evnobex-text-input-validation-message"],
            [
                new("border-color", "Border Color", EvnobexOverridePropertyType.Color, "#ced4da"),
                new("border-radius", "Border Radius", EvnobexOverridePropertyType.Size, "0.25rem"),
                new("background-color", "Background", EvnobexOverridePropertyType.Color, "#ffffff"),
                new("color", "Text Color", EvnobexOverridePropertyType.Color, "#212529"),
                new("font-size", "Font Size", EvnobexOverridePropertyType.Size, "1rem"),
                new("padding", "Padding", EvnobexOverridePropertyType.Size, "0.5rem 0.75rem"),
                new("toggle-color", "Toggle Icon Color", EvnobexOverridePropertyType.Color, "#6c757d", designCssClass: ".evnobex-password-toggle", designCssAttr: "color"),
                new("validation-color", "Validation Text Color", EvnobexOverridePropertyType.Color, "#dc3545", designCssClass: ".evnobex-text-input-validation-message", designCssAttr: "color"),
                new("validation-font-size", "Validation Font Size", EvnobexOverridePropertyType.Size, "0.875rem", designCssClass: ".evnobex-text-input-validation-message", designCssAttr: "font-size"),
            ]),

        new("EvnobexTextArea", "Text Area", EvnobexComponentCategory.Inputs,
            [".evnobex-textarea", ".evnobex-textarea-container", ".evnobex-textarea-div"],
            [
                new("border-color", "Border Color", EvnobexOverridePropertyType.Color, "#ced4da"),
                new("border-radius", "Border Radius", EvnobexOverridePropertyType.Size, "0.25rem"),
                new("background-color", "Background", EvnobexOverridePropertyType.Color, "#ffffff"),
                new("color", "Text Color", EvnobexOverridePropertyType.Color, "#212529"),
                new("font-size", "Font Size", EvnobexOverridePropertyType.Size, "1rem"),
                new("padding", "Padding", EvnobexOverridePropertyType.Size, "0.5rem 0.75rem"),
                new("div-min-height", "Div Min Height", EvnobexOverridePropertyType.Size, "calc(1.5em * 3 + 1rem)", designCssClass: ".evnobex-textarea-div", designCssAttr: "min-height"),
            ]),

        new("EvnobexNumericInput", "Numeric Input", EvnobexComponentCategory.Inputs,
            [".evnobex-numeric-input", ".evnobex-numeric-btn", ".evnobex-numeric-input-symbol-prefix"],
            [
                new("border-color", "Border Color", EvnobexOverridePropertyType.Color, "#ced4da"),
                new("border-radius", "Border Radius", EvnobexOverridePropertyType.Size, "0.25rem"),
                new("background-color", "Background", EvnobexOverridePropertyType.Color, "#ffffff"),
                new("color", "Text Color", EvnobexOverridePropertyType.Color, "#212529"),
                new("font-size", "Font Size", EvnobexOverridePropertyType.Size, "1rem"),
                new("prefix-color", "Prefix Color", EvnobexOverridePropertyType.Color, "#6c757d", designCssClass: ".evnobex-numeric-input-symbol-prefix", designCssAttr: "color"),
                new("prefix-font-size", "Prefix Font Size", EvnobexOverridePropertyType.Size, "0.95rem", designCssClass: ".evnobex-numeric-input-symbol-prefix", designCssAttr: "font-size"),
                new("prefix-font-weight", "Prefix Font Weight", EvnobexOverridePropertyType.Text, "400", designCssClass: ".evnobex-numeric-input-symbol-prefix", designCssAttr: "font-weight"),
            ]),

        new("EvnobexUpload", "Upload", EvnobexComponentCategory.Inputs,
            [".evnobex-upload", ".evnobex-upload-drop-zone"],
            [
                new("border-color", "Border Color", EvnobexOverridePropertyType.Color, "#ced4da", designCssClass: ".evnobex-upload-drop-zone", designCssAttr: "border-color"),
                new("border-radius", "Border Radius", EvnobexOverridePropertyType.Size, "0.5rem", designCssClass: ".evnobex-upload-drop-zone", designCssAttr: "border-radius"),
                new("background-color", "Background", EvnobexOverridePropertyType.Color, "#f8f9fa", designCssClass: ".evnobex-upload-drop-zone", designCssAttr: "background-color"),
                new("color", "Text Color", EvnobexOverridePropertyType.Color, "#212529"),
                new("icon-color", "Icon Color", EvnobexOverridePropertyType.Color, "#6c757d", designCssClass: ".evnobex-upload-icon", designCssAttr: "color"),
                new("hint-color", "Hint Color", EvnobexOverridePropertyType.Color, "#6c757d", designCssClass: ".evnobex-upload-hint", designCssAttr: "color"),
            ]),

        new("EvnobexEmail", "Email", EvnobexComponentCategory.Inputs,
            [".evnobex-email", ".evnobex-email-header", ".evnobex-email-body", ".evnobex-email-textarea", ".evnobex-email-footer", ".evnobex-email-btn-send", ".evnobex-email-btn-reply", ".evnobex-email-btn-cancel", ".evnobex-email-popup"],
            [
                new("border-color", "Border Color", EvnobexOverridePropertyType.Color, "#ced4da"),
                new("border-radius", "Border Radius", EvnobexOverridePropertyType.Size, "6px"),
                new("background-color", "Background", EvnobexOverridePropertyType.Color, "#ffffff"),
                new("textarea-color", "Textarea Text", EvnobexOverridePropertyType.Color, "#212529", designCssClass: ".evnobex-email-textarea", designCssAttr: "color"),
                new("label-color", "Label Color", EvnobexOverridePropertyType.Color, "#6c757d", designCssClass: ".evnobex-email-field-label", designCssAttr: "color"),
                new("send-btn-bg", "Send Button Bg", EvnobexOverridePropertyType.Color, "#0d6efd", designCssClass: ".evnobex-email-btn-send", designCssAttr: "background-color"),
                new("send-btn-color", "Send Button Text", EvnobexOverridePropertyType.Color, "#ffffff", designCssClass: ".evnobex-email-btn-send", designCssAttr: "color"),
                new("reply-btn-color", "Reply Button Color", EvnobexOverridePropertyType.Color, "#0d6efd", designCssClass: ".evnobex-email-btn-reply", designCssAttr: "color"),
                new("cancel-btn-color", "Cancel Button Color", EvnobexOverridePropertyType.Color, "#6c757d", designCssClass: ".evnobex-email-btn-cancel", designCssAttr: "color"),
            ]),

        // ===== Selection =====
        new("EvnobexCheckBox", "Checkbox", EvnobexComponentCategory.Selection,
            [".evnobex-checkbox-box", ".evnobex-checkbox-label", ".evnobex-checkbox-checked"],
            [
                new("border-color", "Border Color", EvnobexOverridePropertyType.Color, "#ced4da"),
                new("border-radius", "Border Radius", EvnobexOverridePropertyType.Size, "4px"),
                new("background-color", "Background", EvnobexOverridePropertyType.Color, "#ffffff"),
                new("color", "Label Color", EvnobexOverridePropertyType.Color, "#212529"),
                new("checked-bg", "Checked Fill Color", EvnobexOverridePropertyType.Color, "#0d6efd", designCssClass: ".evnobex-checkbox-box.checked", designCssAttr: "background-color"),
                new("checked-border", "Checked Border Color", EvnobexOverridePropertyType.Color, "#0d6efd", designCssClass: ".evnobex-checkbox-box.checked", designCssAttr: "border-color"),
                new("check-color", "Check Symbol Color", EvnobexOverridePropertyType.Color, "#ffffff", designCssClass: ".evnobex-checkbox-box svg", designCssAttr: "stroke"),
            ]),

        new("EvnobexSwitch", "Switch", EvnobexComponentCategory.Selection,
            [".evnobex-switch", ".evnobex-switch-track", ".evnobex-switch-thumb", ".evnobex-switch-label"],
            [
                new("border-color", "Border Color", EvnobexOverridePropertyType.Color, "#ced4da", designCssClass: ".evnobex-switch-track", designCssAttr: "border-color"),
                new("border-radius", "Border Radius", EvnobexOverridePropertyType.Size, "9999px"),
                new("track-bg", "Track Background", EvnobexOverridePropertyType.Color, "#e9ecef", designCssClass: ".evnobex-switch-track", designCssAttr: "background-color"),
                new("active-bg", "Active Track Color", EvnobexOverridePropertyType.Color, "#0d6efd", designCssClass: ".evnobex-switch-track.active", designCssAttr: "background-color"),
                new("label-color", "Label Color", EvnobexOverridePropertyType.Color, "#212529", designCssClass: ".evnobex-switch-label", designCssAttr: "color"),
            ]),

        new("EvnobexDropdown", "Dropdown", EvnobexComponentCategory.Selection,
            [".evnobex-dropdown", ".evnobex-dropdown-input-wrapper", ".evnobex-dropdown-popup", ".evnobex-dropdown-item", ".evnobex-dropdown-item:hover", ".evnobex-dropdown-item.selected", ".evnobex-dropdown-item-check"],
            [
                new("border-color", "Border Color", EvnobexOverridePropertyType.Color, "#ced4da"),
                new("border-radius", "Border Radius", EvnobexOverridePropertyType.Size, "6px"),
                new("background-color", "Background", EvnobexOverridePropertyType.Color, "#ffffff", designCssClass: ".evnobex-dropdown-input-wrapper", designCssAttr: "background-color"),
                new("color", "Text Color", EvnobexOverridePropertyType.Color, "#212529", designCssClass: ".evnobex-dropdown-input", designCssAttr: "color"),
                new("font-size", "Font Size", EvnobexOverridePropertyType.Size, "0.9rem"),
                new("popup-bg", "Popup Background", EvnobexOverridePropertyType.Color, "#ffffff", designCssClass: ".evnobex-dropdown-popup", designCssAttr: "background-color"),
                new("popup-border-color", "Popup Border Color", EvnobexOverridePropertyType.Color, "#dee2e6", designCssClass: ".evnobex-dropdown-popup", designCssAttr: "border-color"),
                new("popup-border-radius", "Popup Border Radius", EvnobexOverridePropertyType.Size, "8px", designCssClass: ".evnobex-dropdown-popup", designCssAttr: "border-radius"),
                new("item-hover-bg", "Item Hover Bg", EvnobexOverridePropertyType.Color, "#f0f0f0", designCssClass: ".evnobex-dropdown-item:hover", designCssAttr: "background-color"),
                new("item-selected-bg", "Selected Item Bg", EvnobexOverridePropertyType.Color, "#e8f0fe", designCssClass: ".evnobex-dropdown-item.selected", designCssAttr: "background-color"),
                new("check-color", "Check Icon Color", EvnobexOverridePropertyType.Color, "#0d6efd", designCssClass: ".evnobex-dropdown-item-check", designCssAttr: "color"),
            ]),

        new("EvnobexMultiSelect", "Multi Select", EvnobexComponentCategory.Selection,
            [".evnobex-multiselect", ".evnobex-multiselect-input-wrapper", ".evnobex-multiselect-popup", ".evnobex-multiselect-chip", ".evnobex-multiselect-chip.custom", ".evnobex-multiselect-item", ".evnobex-multiselect-item:hover", ".evnobex-multiselect-item.selected", ".evnobex-multiselect-item-check-box", ".evnobex-multiselect-item-check-box.checked", ".evnobex-multiselect-custom-badge"],
            [
                new("border-color", "Border Color", EvnobexOverridePropertyType.Color, "#ced4da"),
                new("border-radius", "Border Radius", EvnobexOverridePropertyType.Size, "6px"),
                new("background-color", "Background", EvnobexOverridePropertyType.Color, "#ffffff", designCssClass: ".evnobex-multiselect-input-wrapper", designCssAttr: "background-color"),
                new("color", "Text Color", EvnobexOverridePropertyType.Color, "#212529", designCssClass: ".evnobex-multiselect-input", designCssAttr: "color"),
                new("font-size", "Font Size", EvnobexOverridePropertyType.Size, "0.9rem"),
                new("popup-bg", "Popup Background", EvnobexOverridePropertyType.Color, "#ffffff", designCssClass: ".evnobex-multiselect-popup", designCssAttr: "background-color"),
                new("popup-border-color", "Popup Border Color", EvnobexOverridePropertyType.Color, "#dee2e6", designCssClass: ".evnobex-multiselect-popup", designCssAttr: "border-color"),
                new("popup-border-radius", "Popup Border Radius", EvnobexOverridePropertyType.Size, "8px", designCssClass: ".evnobex-multiselect-popup", designCssAttr: "border-radius"),
                new("item-hover-bg", "Item Hover Bg", EvnobexOverridePropertyType.Color, "#f0f0f0", designCssClass: ".evnobex-multiselect-item:hover", designCssAttr: "background-color"),
                new("item-selected-bg", "Selected Item Bg", EvnobexOverridePropertyType.Color, "#e8f0fe", designCssClass: ".evnobex-multiselect-item.selected", designCssAttr: "background-color"),
                new("chip-bg", "Chip Background", EvnobexOverridePropertyType.Color, "rgba(13,110,253,0.1)", designCssClass: ".evnobex-multiselect-chip", designCssAttr: "background-color"),
                new("chip-color", "Chip Text Color", EvnobexOverridePropertyType.Color, "#0d6efd", designCssClass: ".evnobex-multiselect-chip", designCssAttr: "color"),
                new("check-bg", "Checkbox Checked Bg", EvnobexOverridePropertyType.Color, "#0d6efd", designCssClass: ".evnobex-multiselect-item-check-box.checked", designCssAttr: "background-color"),
                new("custom-chip-bg", "Custom Chip Bg", EvnobexOverridePropertyType.Color, "rgba(108,117,125,0.1)", designCssClass: ".evnobex-multiselect-chip.custom", designCssAttr: "background-color"),
                new("custom-chip-color", "Custom Chip Color", EvnobexOverridePropertyType.Color, "#212529", designCssClass: ".evnobex-multiselect-chip.custom", designCssAttr: "color"),
                new("custom-badge-bg", "Custom Badge Bg", EvnobexOverridePropertyType.Color, "rgba(108,117,125,0.15)", designCssClass: ".evnobex-multiselect-custom-badge", designCssAttr: "background-color"),
            ]),

        new("EvnobexSlider", "Slider", EvnobexComponentCategory.Selection,
            [".evnobex-slider", ".evnobex-slider-fill", ".evnobex-slider-track-container", ".evnobex-slider-input::-webkit-slider-thumb", ".evnobex-slider-input::-moz-range-thumb", ".evnobex-slider-input::-webkit-slider-runnable-track", ".evnobex-slider-input::-moz-range-track"],
            [
                new("fill-color", "Fill Color", EvnobexOverridePropertyType.Color, "#0d6efd", designCssClass: ".evnobex-slider-fill", designCssAttr: "background-color"),
                new("track-color", "Track Color", EvnobexOverridePropertyType.Color, "#e9ecef", designCssClass: ".evnobex-slider-input::-webkit-slider-runnable-track", designCssAttr: "background"),
                new("thumb-color", "Handle Color", EvnobexOverridePropertyType.Color, "#ffffff", designCssClass: ".evnobex-slider-input::-webkit-slider-thumb", designCssAttr: "background-color"),
                new("thumb-border-color", "Handle Border", EvnobexOverridePropertyType.Color, "#ced4da", designCssClass: ".evnobex-slider-input::-webkit-slider-thumb", designCssAttr: "border-color"),
                new("thumb-border-radius", "Handle Radius", EvnobexOverridePropertyType.Size, "50%", designCssClass: ".evnobex-slider-input::-webkit-slider-thumb", designCssAttr: "border-radius"),
                new("color", "Label Color", EvnobexOverridePropertyType.Color, "#212529"),
            ]),

        new("EvnobexRating", "Rating", EvnobexComponentCategory.Selection,
            [".evnobex-rating", ".evnobex-rating-star"],
            [
                new("filled-color", "Star Color", EvnobexOverridePropertyType.Color, "#ffc107", designCssClass: ".evnobex-rating-star.filled path", designCssAttr: "fill"),
                new("empty-color", "Empty Star Color", EvnobexOverridePropertyType.Color, "#e0e0e0", designCssClass: ".evnobex-rating-star.empty path", designCssAttr: "fill"),
            ]),

        new("EvnobexColorSelector", "Color Selector", EvnobexComponentCategory.Selection,
            [".evnobex-color-selector", ".evnobex-color-selector-popup"],
            [
                new("border-color", "Border Color", EvnobexOverridePropertyType.Color, "#ced4da"),
                new("border-radius", "Border Radius", EvnobexOverridePropertyType.Size, "6px"),
                new("background-color", "Popup Background", EvnobexOverridePropertyType.Color, "#ffffff", designCssClass: ".evnobex-color-selector-popup", designCssAttr: "background-color"),
            ]),

        new("EvnobexLanguage", "Language", EvnobexComponentCategory.Selection,
            [".evnobex-language"],
            [
                new("border-color", "Border Color", EvnobexOverridePropertyType.Color, "#ced4da"),
                new("border-radius", "Border Radius", EvnobexOverridePropertyType.Size, "6px"),
                new("background-color", "Background", EvnobexOverridePropertyType.Color, "#ffffff"),
                new("color", "Text Color", EvnobexOverridePropertyType.Color, "#212529"),
            ]),

        new("EvnobexChip", "Chip", EvnobexComponentCategory.Selection,
            [".evnobex-chip", ".evnobex-chip-filled", ".evnobex-chip-outlined", ".evnobex-chip-soft", ".evnobex-chip-avatar", ".evnobex-chip-close", ".evnobex-chip-content", ".evnobex-chip-icon"],
            [
                new("background-color", "Filled Background", EvnobexOverridePropertyType.Color, "#0d6efd", designCssClass: ".evnobex-chip-filled", designCssAttr: "background-color"),
                new("filled-color", "Filled Text Color", EvnobexOverridePropertyType.Color, "#ffffff", designCssClass: ".evnobex-chip-filled", designCssAttr: "color"),
                new("outlined-border", "Outlined Border", EvnobexOverridePropertyType.Color, "#0d6efd", designCssClass: ".evnobex-chip-outlined", designCssAttr: "border-color"),
                new("outlined-color", "Outlined Text", EvnobexOverridePropertyType.Color, "#0d6efd", designCssClass: ".evnobex-chip-outlined", designCssAttr: "color"),
                new("soft-color", "Soft Text Color", EvnobexOverridePropertyType.Color, "#0d6efd", designCssClass: ".evnobex-chip-soft", designCssAttr: "color"),
                new("border-radius", "Border Radius", EvnobexOverridePropertyType.Size, "9999px"),
                new("font-size", "Font Size", EvnobexOverridePropertyType.Size, "0.85rem"),
                new("close-opacity", "Close Button Opacity", EvnobexOverridePropertyType.Text, "0.65", designCssClass: ".evnobex-chip-close", designCssAttr: "opacity"),
            ]),

        new("EvnobexFilter", "Filter", EvnobexComponentCategory.Selection,
            [".evnobex-filter", ".evnobex-filter-btn", ".evnobex-filter-badge", ".evnobex-filter-row", ".evnobex-filter-row-header", ".evnobex-filter-row-label", ".evnobex-filter-row-input", ".evnobex-filter-actions"],
            [
                new("border-color", "Button Border", EvnobexOverridePropertyType.Color, "#ced4da", designCssClass: ".evnobex-filter-btn", designCssAttr: "border-color"),
                new("background-color", "Button Background", EvnobexOverridePropertyType.Color, "#ffffff", designCssClass: ".evnobex-filter-btn", designCssAttr: "background-color"),
                new("color", "Icon Color", EvnobexOverridePropertyType.Color, "#212529", designCssClass: ".evnobex-filter-btn", designCssAttr: "color"),
                new("badge-bg", "Badge Background", EvnobexOverridePropertyType.Color, "#0d6efd", designCssClass: ".evnobex-filter-badge", designCssAttr: "background"),
                new("row-border", "Row Separator", EvnobexOverridePropertyType.Color, "#e9ecef", designCssClass: ".evnobex-filter-row", designCssAttr: "border-bottom-color"),
                new("label-color", "Label Color", EvnobexOverridePropertyType.Color, "#212529", designCssClass: ".evnobex-filter-row-label", designCssAttr: "color"),
            ]),

        new("EvnobexGrid", "Grid", EvnobexComponentCategory.Selection,
            [".evnobex-grid"],
            [
                new("background-color", "Background", EvnobexOverridePropertyType.Color, "#ffffff", designCssClass: ".evnobex-grid", designCssAttr: "background"),
                new("header-bg", "Header Background", EvnobexOverridePropertyType.Color, "#f8f9fa", designCssClass: ".evnobex-grid-header", designCssAttr: "background"),
                new("color", "Header Text Color", EvnobexOverridePropertyType.Color, "#212529", designCssClass: ".evnobex-grid-header-cell", designCssAttr: "color"),
                new("border-color", "Border Color", EvnobexOverridePropertyType.Color, "#dee2e6", designCssClass: ".evnobex-grid", designCssAttr: "border-color"),
                new("footer-bg", "Paging Background", EvnobexOverridePropertyType.Color, "#f8f9fa", designCssClass: ".evnobex-grid-paging", designCssAttr: "background"),
                new("toolbar-bg", "Toolbar Background", EvnobexOverridePropertyType.Color, "#f8f9fa", designCssClass: ".evnobex-grid-toolbar", designCssAttr: "background"),
                new("item-hover-bg", "Row Hover", EvnobexOverridePropertyType.Color, "rgba(0,0,0,0.02)", designCssClass: ".evnobex-grid-row:hover", designCssAttr: "background"),
                new("item-selected-bg", "Row Selected", EvnobexOverridePropertyType.Color, "#e7f1ff", designCssClass: ".evnobex-grid-row-selected", designCssAttr: "background"),
            ]),

        new("EvnobexButton", "Button", EvnobexComponentCategory.Selection,
            [".evnobex-button", ".evnobex-button-filled", ".evnobex-button-outlined", ".evnobex-button-soft", ".evnobex-button-textonly", ".evnobex-button-link", ".evnobex-button-icon", ".evnobex-button-text", ".evnobex-button-anim-wrapper"],
            [
                new("background-color", "Filled Background", EvnobexOverridePropertyType.Color, "#0d6efd", designCssClass: ".evnobex-button-filled", designCssAttr: "background-color"),
                new("filled-color", "Filled Text Color", EvnobexOverridePropertyType.Color, "#ffffff", designCssClass: ".evnobex-button-filled", designCssAttr: "color"),
                new("outlined-border", "Outlined Border", EvnobexOverridePropertyType.Color, "#0d6efd", designCssClass: ".evnobex-button-outlined", designCssAttr: "border-color"),
                new("outlined-color", "Outlined Text", EvnobexOverridePropertyType.Color, "#0d6efd", designCssClass: ".evnobex-button-outlined", designCssAttr: "color"),
                new("soft-color", "Soft Text Color", EvnobexOverridePropertyType.Color, "#0d6efd", designCssClass: ".evnobex-button-soft", designCssAttr: "color"),
                new("border-radius", "Border Radius", EvnobexOverridePropertyType.Size, "0.3rem"),
                new("font-size", "Font Size", EvnobexOverridePropertyType.Size, "0.9rem"),
            ]),

        // ===== Date Input =====
        new("EvnobexDateSelector", "Date Selector", EvnobexComponentCategory.DateInput,
            [".evnobex-date-selector", ".evnobex-calendar", ".evnobex-date-selector-popup", ".evnobex-date-selector-day.selected", ".evnobex-date-selector-day:hover:not(.disabled):not(.selected)", ".evnobex-date-selector-day.today:not(.selected)"],
            [
                new("border-color", "Border Color", EvnobexOverridePropertyType.Color, "#ced4da"),
                new("border-radius", "Border Radius", EvnobexOverridePropertyType.Size, "6px"),
                new("background-color", "Background", EvnobexOverridePropertyType.Color, "#ffffff"),
                new("color", "Text Color", EvnobexOverridePropertyType.Color, "#212529"),
                new("popup-bg", "Popup Background", EvnobexOverridePropertyType.Color, "#ffffff", designCssClass: ".evnobex-date-selector-popup", designCssAttr: "background-color"),
                new("popup-border-color", "Popup Border Color", EvnobexOverridePropertyType.Color, "#dee2e6", designCssClass: ".evnobex-date-selector-popup", designCssAttr: "border-color"),
                new("selected-day-bg", "Selected Day Color", EvnobexOverridePropertyType.Color, "#0d6efd", designCssClass: ".evnobex-date-selector-day.selected", designCssAttr: "background-color"),
                new("selected-day-color", "Selected Day Text", EvnobexOverridePropertyType.Color, "#ffffff", designCssClass: ".evnobex-date-selector-day.selected", designCssAttr: "color"),
                new("selected-cell-color", "Selected Cell Text", EvnobexOverridePropertyType.Color, "#ffffff", designCssClass: ".evnobex-date-selector-cell.selected", designCssAttr: "color"),
                new("today-color", "Today Text Color", EvnobexOverridePropertyType.Color, "#0d6efd", designCssClass: ".evnobex-date-selector-day.today:not(.selected)", designCssAttr: "color"),
                new("day-hover-bg", "Day Hover Bg", EvnobexOverridePropertyType.Color, "#f0f0f0", designCssClass: ".evnobex-date-selector-day:hover:not(.disabled):not(.selected)", designCssAttr: "background-color"),
            ]),


new("EvnobexTimeSelector", "Time Selector", EvnobexComponentCategory.DateInput,
            [".evnobex-time-selector", ".evnobex-time-popup"],
            [
                new("border-color", "Border Color", EvnobexOverridePropertyType.Color, "#ced4da"),
                new("border-radius", "Border Radius", EvnobexOverridePropertyType.Size, "6px"),
                new("background-color", "Background", EvnobexOverridePropertyType.Color, "#ffffff"),
                new("color", "Text Color", EvnobexOverridePropertyType.Color, "#212529"),
            ]),

        new("EvnobexDateTimeSelector", "DateTime Selector", EvnobexComponentCategory.DateInput,
            [".evnobex-datetime-selector", ".evnobex-datetime-selector-popup", ".evnobex-datetime-selector-day.selected", ".evnobex-datetime-selector-day:hover:not(.disabled):not(.selected)", ".evnobex-datetime-selector-day.today:not(.selected)"],
            [
                new("border-color", "Border Color", EvnobexOverridePropertyType.Color, "#ced4da"),
                new("border-radius", "Border Radius", EvnobexOverridePropertyType.Size, "6px"),
                new("background-color", "Background", EvnobexOverridePropertyType.Color, "#ffffff"),
                new("color", "Text Color", EvnobexOverridePropertyType.Color, "#212529"),
                new("popup-bg", "Popup Background", EvnobexOverridePropertyType.Color, "#ffffff", designCssClass: ".evnobex-datetime-selector-popup", designCssAttr: "background-color"),
                new("popup-border-color", "Popup Border Color", EvnobexOverridePropertyType.Color, "#dee2e6", designCssClass: ".evnobex-datetime-selector-popup", designCssAttr: "border-color"),
                new("selected-day-bg", "Selected Day Color", EvnobexOverridePropertyType.Color, "#0d6efd", designCssClass: ".evnobex-datetime-selector-day.selected", designCssAttr: "background-color"),
                new("selected-day-color", "Selected Day Text", EvnobexOverridePropertyType.Color, "#ffffff", designCssClass: ".evnobex-datetime-selector-day.selected", designCssAttr: "color"),
                new("selected-cell-color", "Selected Cell Text", EvnobexOverridePropertyType.Color, "#ffffff", designCssClass: ".evnobex-datetime-selector-cell.selected", designCssAttr: "color"),
                new("today-color", "Today Text Color", EvnobexOverridePropertyType.Color, "#0d6efd", designCssClass: ".evnobex-datetime-selector-day.today:not(.selected)", designCssAttr: "color"),
                new("day-hover-bg", "Day Hover Bg", EvnobexOverridePropertyType.Color, "#f0f0f0", designCssClass: ".evnobex-datetime-selector-day:hover:not(.disabled):not(.selected)", designCssAttr: "background-color"),
            ]),

        new("EvnobexDateRangeSelector", "Date Range Selector", EvnobexComponentCategory.DateInput,
            [".evnobex-daterange-selector", ".evnobex-daterange-selector-popup", ".evnobex-daterange-selector-day.in-range", ".evnobex-daterange-selector-day.range-start", ".evnobex-daterange-selector-day:hover:not(.disabled):not(.range-start):not(.range-end)", ".evnobex-daterange-selector-day.today:not(.range-start):not(.range-end)"],
            [
                new("border-color", "Border Color", EvnobexOverridePropertyType.Color, "#ced4da"),
                new("border-radius", "Border Radius", EvnobexOverridePropertyType.Size, "6px"),
                new("background-color", "Background", EvnobexOverridePropertyType.Color, "#ffffff"),
                new("color", "Text Color", EvnobexOverridePropertyType.Color, "#212529"),
                new("popup-bg", "Popup Background", EvnobexOverridePropertyType.Color, "#ffffff", designCssClass: ".evnobex-daterange-selector-popup", designCssAttr: "background-color"),
                new("popup-border-color", "Popup Border Color", EvnobexOverridePropertyType.Color, "#dee2e6", designCssClass: ".evnobex-daterange-selector-popup", designCssAttr: "border-color"),
                new("range-bg", "Range Highlight", EvnobexOverridePropertyType.Color, "#e7f1ff", designCssClass: ".evnobex-daterange-selector-day.in-range", designCssAttr: "background-color"),
                new("range-endpoint-bg", "Start/End Date Color", EvnobexOverridePropertyType.Color, "#0d6efd", designCssClass: ".evnobex-daterange-selector-day.range-start", designCssAttr: "background-color"),
                new("range-start-color", "Start Date Text", EvnobexOverridePropertyType.Color, "#ffffff", designCssClass: ".evnobex-daterange-selector-day.range-start", designCssAttr: "color"),
                new("range-end-color", "End Date Text", EvnobexOverridePropertyType.Color, "#ffffff", designCssClass: ".evnobex-daterange-selector-day.range-end", designCssAttr: "color"),
                new("selected-cell-color", "Selected Cell Text", EvnobexOverridePropertyType.Color, "#ffffff", designCssClass: ".evnobex-daterange-selector-cell.selected", designCssAttr: "color"),
                new("today-color", "Today Text Color", EvnobexOverridePropertyType.Color, "#0d6efd", designCssClass: ".evnobex-daterange-selector-day.today:not(.range-start):not(.range-end)", designCssAttr: "color"),
                new("day-hover-bg", "Day Hover Bg", EvnobexOverridePropertyType.Color, "#f0f0f0", designCssClass: ".evnobex-daterange-selector-day:hover:not(.disabled):not(.range-start):not(.range-end)", designCssAttr: "background-color"),
            ]),

        // ===== Progress =====
        new("EvnobexLoader", "Loader", EvnobexComponentCategory.Progress,
            [".evnobex-loader", ".evnobex-loader-spinner", ".evnobex-loader-dot"],
            [
                new("dot-color", "Dot Color", EvnobexOverridePropertyType.Color, "#0d6efd", designCssClass: ".evnobex-loader-dot", designCssAttr: "background"),
            ]),

        new("EvnobexProgressBar", "Progress Bar", EvnobexComponentCategory.Progress,
            [".evnobex-progressbar", ".evnobex-progressbar-fill", ".evnobex-progressbar-track", ".evnobex-progressbar-label", ".evnobex-progressbar-inside-label"],
            [
                new("fill-color", "Fill Color", EvnobexOverridePropertyType.Color, "#0d6efd", designCssClass: ".evnobex-progressbar-fill", designCssAttr: "background-color"),
                new("track-color", "Track Color", EvnobexOverridePropertyType.Color, "#e9ecef", designCssClass: ".evnobex-progressbar-track", designCssAttr: "background-color"),
                new("label-color", "Label Color", EvnobexOverridePropertyType.Color, "#212529", designCssClass: ".evnobex-progressbar-label", designCssAttr: "color"),
                new("inside-label-color", "Inside Label Color", EvnobexOverridePropertyType.Color, "#ffffff", designCssClass: ".evnobex-progressbar-inside-label", designCssAttr: "color"),
                new("border-radius", "Border Radius", EvnobexOverridePropertyType.Size, "9999px"),
                new("height", "Track Height", EvnobexOverridePropertyType.Size, "16px", designCssClass: ".evnobex-progressbar-track", designCssAttr: "height"),
            ]),

        new("EvnobexProgressCircle", "Progress Circle", EvnobexComponentCategory.Progress,
            [".evnobex-progress-circle", ".evnobex-progress-circle-progress", ".evnobex-progress-circle-track", ".evnobex-progress-circle-label", ".evnobex-progress-circle-help-text"],
            [
                new("stroke-color", "Stroke Color", EvnobexOverridePropertyType.Color, "#0d6efd", designCssClass: ".evnobex-progress-circle-progress", designCssAttr: "stroke"),
                new("track-color", "Track Color", EvnobexOverridePropertyType.Color, "#d1d5db", designCssClass: ".evnobex-progress-circle-track", designCssAttr: "stroke"),
                new("label-color", "Label Color", EvnobexOverridePropertyType.Color, "#212529", designCssClass: ".evnobex-progress-circle-label", designCssAttr: "fill"),
                new("help-text-color", "Help Text Color", EvnobexOverridePropertyType.Color, "#6c757d", designCssClass: ".evnobex-progress-circle-help-text", designCssAttr: "fill"),
            ]),

        // ===== Image =====
        new("EvnobexCarousel", "Carousel", EvnobexComponentCategory.Image,
            [".evnobex-carousel", ".evnobex-carousel-arrow", ".evnobex-carousel-dot", ".evnobex-carousel-dot.active", ".evnobex-carousel-pagination"],
            [
                new("border-radius", "Border Radius", EvnobexOverridePropertyType.Size, "0.5rem"),
                new("arrow-bg", "Arrow Background", EvnobexOverridePropertyType.Color, "rgba(255,255,255,0.85)", designCssClass: ".evnobex-carousel-arrow", designCssAttr: "background"),
                new("arrow-color", "Arrow Color", EvnobexOverridePropertyType.Color, "#212529", designCssClass: ".evnobex-carousel-arrow", designCssAttr: "color"),
                new("arrow-border", "Arrow Border", EvnobexOverridePropertyType.Color, "#dee2e6", designCssClass: ".evnobex-carousel-arrow", designCssAttr: "border-color"),
                new("dot-active-color", "Active Dot Color", EvnobexOverridePropertyType.Color, "#0d6efd", designCssClass: ".evnobex-carousel-dot.active", designCssAttr: "background"),
                new("dot-border-color", "Dot Border Color", EvnobexOverridePropertyType.Color, "#ffffff", designCssClass: ".evnobex-carousel-dot", designCssAttr: "border-color"),
            ]),

        // ===== Layout =====
        new("EvnobexTab", "Tab", EvnobexComponentCategory.Layout,
            [".evnobex-tab", ".evnobex-tab-header", ".evnobex-tab-header-item", ".evnobex-tab-content"],
            [
                new("border-color", "Border Color", EvnobexOverridePropertyType.Color, "#ced4da"),
                new("border-radius", "Border Radius", EvnobexOverridePropertyType.Size, "0.25rem"),
                new("background-color", "Background", EvnobexOverridePropertyType.Color, "#ffffff"),
                new("color", "Text Color", EvnobexOverridePropertyType.Color, "#212529"),
                new("hover-color", "Tab Hover Text", EvnobexOverridePropertyType.Color, "#6c757d", designCssClass: ".evnobex-tab-header-item:hover", designCssAttr: "color"),
                new("hover-border-color", "Tab Hover Border", EvnobexOverridePropertyType.Color, "#adb5bd", designCssClass: ".evnobex-tab-header-item:hover", designCssAttr: "border-bottom-color"),
                new("active-color", "Selected Tab Text", EvnobexOverridePropertyType.Color, "#0d6efd", designCssClass: ".evnobex-tab-header-item.evnobex-tab-active", designCssAttr: "color"),
                new("active-border-color", "Selected Tab Border", EvnobexOverridePropertyType.Color, "#0d6efd", designCssClass: ".evnobex-tab-header-item.evnobex-tab-active", designCssAttr: "border-bottom-color"),
                new("inactive-color", "Unselected Tab Text", EvnobexOverridePropertyType.Color, "#6c757d", designCssClass: ".evnobex-tab-header-item", designCssAttr: "color"),
                new("content-bg", "Content Background", EvnobexOverridePropertyType.Color, "#ffffff", designCssClass: ".evnobex-tab-content", designCssAttr: "background-color"),
            ]),

        new("EvnobexDialogue", "Dialogue", EvnobexComponentCategory.Layout,
            [".evnobex-dialogue", ".evnobex-dialogue-header", ".evnobex-dialogue-body", ".evnobex-dialogue-footer", ".evnobex-dialogue-btn"],
            [
                new("border-color", "Border Color", EvnobexOverridePropertyType.Color, "#dee2e6"),
                new("border-radius", "Border Radius", EvnobexOverridePropertyType.Size, "8px"),
                new("background-color", "Background", EvnobexOverridePropertyType.Color, "#ffffff"),
                new("color", "Text Color", EvnobexOverridePropertyType.Color, "#212529"),
                new("header-bg", "Header Background", EvnobexOverridePropertyType.Color, "#f8f9fa", designCssClass: ".evnobex-dialogue-header", designCssAttr: "background-color"),
                new("footer-bg", "Footer Background", EvnobexOverridePropertyType.Color, "#f8f9fa", designCssClass: ".evnobex-dialogue-footer", designCssAttr: "background-color"),
                new("btn-yes-bg", "Yes Button Color", EvnobexOverridePropertyType.Color, "#0d6efd", designCssClass: ".evnobex-dialogue-btn-yes", designCssAttr: "background-color"),
                new("btn-no-bg", "No Button Color", EvnobexOverridePropertyType.Color, "#dc3545", designCssClass: ".evnobex-dialogue-btn-no", designCssAttr: "background-color"),
                new("btn-cancel-bg", "Cancel Button Color", EvnobexOverridePropertyType.Color, "#6c757d", designCssClass: ".evnobex-dialogue-btn-cancel", designCssAttr: "background-color"),
            ]),

        // ===== Tools =====
        new("EvnobexServerMonitor", "Server Monitor", EvnobexComponentCategory.Tools,
            [".evnobex-monitor"],
            [
                new("border-radius", "Border Radius", EvnobexOverridePropertyType.Size, "6px", designCssAttr: "border-radius"),
                new("mon-bg", "Background", EvnobexOverridePropertyType.Color, "#ffffff", designCssAttr: "--evnobex-mon-bg"),
                new("mon-card-bg", "Card Background", EvnobexOverridePropertyType.Color, "#f8f9fa", designCssAttr: "--evnobex-mon-card-bg"),
                new("mon-header-bg", "Header Background", EvnobexOverridePropertyType.ColorAlpha, "rgba(0,0,0,0.04)", designCssAttr: "--evnobex-mon-header-bg"),
                new("mon-border", "Border Color", EvnobexOverridePropertyType.Color, "#dee2e6", designCssAttr: "--evnobex-mon-border"),
                new("mon-text", "Text Color", EvnobexOverridePropertyType.Color, "#212529", designCssAttr: "--evnobex-mon-text"),
                new("mon-text-muted", "Text Muted", EvnobexOverridePropertyType.Color, "#6c757d", designCssAttr: "--evnobex-mon-text-muted"),
                new("mon-accent-cpu", "CPU Accent", EvnobexOverridePropertyType.Color, "#198754", designCssAttr: "--evnobex-mon-accent-cpu"),
                new("mon-accent-gpu", "GPU Accent", EvnobexOverridePropertyType.Color, "#dc3545", designCssAttr: "--evnobex-mon-accent-gpu"),
                new("mon-accent-mem", "Memory Accent", EvnobexOverridePropertyType.Color, "#2563eb", designCssAttr: "--evnobex-mon-accent-mem"),
                new("mon-accent-net-send", "Net Send", EvnobexOverridePropertyType.Color, "#fd7e14", designCssAttr: "--evnobex-mon-accent-net-send"),
                new("mon-accent-net-recv", "Net Receive", EvnobexOverridePropertyType.Color, "#20c997", designCssAttr: "--evnobex-mon-accent-net-recv"),
                new("mon-chart-bg", "Chart Background", EvnobexOverridePropertyType.ColorAlpha, "rgba(0,0,0,0.03)", designCssAttr: "--evnobex-mon-chart-bg"),
                new("mon-log-bg", "Log Background", EvnobexOverridePropertyType.Color, "#f1f3f5", designCssAttr: "--evnobex-mon-log-bg"),
                new("mon-log-text", "Log Text", EvnobexOverridePropertyType.Color, "#212529", designCssAttr: "--evnobex-mon-log-text"),
                new("mon-padding", "Grid Padding", EvnobexOverridePropertyType.Size, "10px", designCssAttr: "--evnobex-mon-padding"),
                new("mon-gap", "Grid Gap", EvnobexOverridePropertyType.Size, "10px", designCssAttr: "--evnobex-mon-gap"),
            ],
            [
                new("Dark", "Dark", new()
                {
                    ["mon-bg"] = "#1e1e2e",
                    ["mon-card-bg"] = "#181825",
                    ["mon-header-bg"] = "rgba(0,0,0,0.15)",
                    ["mon-border"] = "#313244",
                    ["mon-text"] = "#cdd6f4",
                    ["mon-text-muted"] = "#a6adc8",
                    ["mon-accent-cpu"] = "#a6e3a1",
                    ["mon-accent-gpu"] = "#f38ba8",
                    ["mon-accent-mem"] = "#89b4fa",
                    ["mon-accent-net-send"] = "#fab387",
                    ["mon-accent-net-recv"] = "#94e2d5",
                    ["mon-chart-bg"] = "rgba(0,0,0,0.2)",
                    ["mon-log-bg"] = "#11111b",
                    ["mon-log-text"] = "#cdd6f4",
                    ["mon-padding"] = "10px",
                    ["mon-gap"] = "10px",
                }),
                new("Light", "Light", new()
                {
                    ["mon-bg"] = "#ffffff",
                    ["mon-card-bg"] = "#f8f9fa",
                    ["mon-header-bg"] = "rgba(0,0,0,0.04)",
                    ["mon-border"] = "#dee2e6",
                    ["mon-text"] = "#212529",
                    ["mon-text-muted"] = "#6c757d",
                    ["mon-accent-cpu"] = "#198754",
                    ["mon-accent-gpu"] = "#dc3545",
                    ["mon-accent-mem"] = "#2563eb",
                    ["mon-accent-net-send"] = "#fd7e14",
                    ["mon-accent-net-recv"] = "#20c997",
                    ["mon-chart-bg"] = "rgba(0,0,0,0.03)",
                    ["mon-log-bg"] = "#f1f3f5",
                    ["mon-log-text"] = "#212529",
                    ["mon-padding"] = "10px",
                    ["mon-gap"] = "10px",
                }),
                new("Nvidia", "Nvidia", new()
                {
                    ["mon-bg"] = "#1a1a1a",
                    ["mon-card-bg"] = "#242424",
                    ["mon-header-bg"] = "rgba(118,185,0,0.08)",
                    ["mon-border"] = "#3a3a3a",
                    ["mon-text"] = "#e8e8e8",
                    ["mon-text-muted"] = "#8a8a8a",
                    ["mon-accent-cpu"] = "#76b900",
                    ["mon-accent-gpu"] = "#76b900",
                    ["mon-accent-mem"] = "#76b900",
                    ["mon-accent-net-send"] = "#a8d94a",
                    ["mon-accent-net-recv"] = "#4a9e00",
                    ["mon-chart-bg"] = "rgba(0,0,0,0.3)",
                    ["mon-log-bg"] = "#0a0a0a",
                    ["mon-log-text"] = "#b0b8a0",
                    ["mon-padding"] = "10px",
                    ["mon-gap"] = "10px",
                }),
                new("AsusRog", "ASUS ROG", new()
                {
                    ["mon-bg"] = "#0d0d0d",
                    ["mon-card-bg"] = "#1a1a1a",
                    ["mon-header-bg"] = "rgba(255,0,50,0.08)",
                    ["mon-border"] = "#333333",
                    ["mon-text"] = "#e0e0e0",
                    ["mon-text-muted"] = "#888888",
                    ["mon-accent-cpu"] = "#ff0032",
                    ["mon-accent-gpu"] = "#ff0032",
                    ["mon-accent-mem"] = "#ff0032",
                    ["mon-accent-net-send"] = "#ff4d6a",
                    ["mon-accent-net-recv"] = "#cc0028",
                    ["mon-chart-bg"] = "rgba(0,0,0,0.35)",
                    ["mon-log-bg"] = "#080808",
                    ["mon-log-text"] = "#c0c0c0",
                    ["mon-padding"] = "10px",
                    ["mon-gap"] = "10px",
                }),
                new("Nord", "Nord", new()
                {
                    ["mon-bg"] = "#2e3440",
                    ["mon-card-bg"] = "#272c36",
                    ["mon-header-bg"] = "rgba(136,192,208,0.08)",
                    ["mon-border"] = "#3b4252",
                    ["mon-text"] = "#eceff4",
                    ["mon-text-muted"] = "#d8dee9",
                    ["mon-accent-cpu"] = "#a3be8c",
                    ["mon-accent-gpu"] = "#bf616a",
                    ["mon-accent-mem"] = "#81a1c1",
                    ["mon-accent-net-send"] = "#ebcb8b",
                    ["mon-accent-net-recv"] = "#88c0d0",
                    ["mon-chart-bg"] = "rgba(0,0,0,0.2)",
                    ["mon-log-bg"] = "#242933",
                    ["mon-log-text"] = "#d8dee9",
                    ["mon-padding"] = "10px",
                    ["mon-gap"] = "10px",
                }),
            ]),

        new("EvnobexTerminalClient", "Terminal Client", EvnobexComponentCategory.Tools,
            [".evnobex-terminal-wrapper"],
            [
                new("border-radius", "Border Radius", EvnobexOverridePropertyType.Size, "6px", designCssAttr: "border-radius"),
                new("term-bg", "Background", EvnobexOverridePropertyType.Color, "#ffffff", designCssAttr: "--evnobex-term-bg"),
                new("term-border", "Border Color", EvnobexOverridePropertyType.Color, "#dee2e6", designCssAttr: "--evnobex-term-border"),
                new("term-tabbar-bg", "Tab Bar Background", EvnobexOverridePropertyType.Color, "#f1f3f5", designCssAttr: "--evnobex-term-tabbar-bg"),
                new("term-accent", "Accent Color", EvnobexOverridePropertyType.Color, "#198754", designCssAttr: "--evnobex-term-accent"),
                new("term-tab-text", "Tab Text", EvnobexOverridePropertyType.Color, "#6c757d", designCssAttr: "--evnobex-term-tab-text"),
                new("term-tab-hover-bg", "Tab Hover Bg", EvnobexOverridePropertyType.Color, "#e9ecef", designCssAttr: "--evnobex-term-tab-hover-bg"),
                new("term-tab-hover-text", "Tab Hover Text", EvnobexOverridePropertyType.Color, "#212529", designCssAttr: "--evnobex-term-tab-hover-text"),
            ],
            [
                new("Dark", "Dark", new()
                {
                    ["term-bg"] = "#1e1e2e",
                    ["term-border"] = "#313244",
                    ["term-tabbar-bg"] = "#181825",
                    ["term-accent"] = "#a6e3a1",
                    ["term-tab-text"] = "#a6adc8",
                    ["term-tab-hover-bg"] = "#313244",
                    ["term-tab-hover-text"] = "#cdd6f4",
                }),
                new("Light", "Light", new()
                {
                    ["term-bg"] = "#ffffff",
                    ["term-border"] = "#dee2e6",
                    ["term-tabbar-bg"] = "#f1f3f5",
                    ["term-accent"] = "#198754",
                    ["term-tab-text"] = "#6c757d",
                    ["term-tab-hover-bg"] = "#e9ecef",
                    ["term-tab-hover-text"] = "#212529",
                }),
                new("MateDesktop", "MATE Desktop", new()
                {
                    ["term-bg"] = "#2e3436",
                    ["term-border"] = "#555753",
                    ["term-tabbar-bg"] = "#1c1f20",
                    ["term-accent"] = "#8ae234",
                    ["term-tab-text"] = "#888a85",
                    ["term-tab-hover-bg"] = "#3c3f41",
                    ["term-tab-hover-text"] = "#d3d7cf",
                }),
                new("AmigaWorkbench13", "Amiga WB 1.3", new()
                {
                    ["term-bg"] = "#0055aa",
                    ["term-border"] = "#003d7a",
                    ["term-tabbar-bg"] = "#003d7a",
                    ["term-accent"] = "#ff8800",
                    ["term-tab-text"] = "#aaccff",
                    ["term-tab-hover-bg"] = "#004488",
                    ["term-tab-hover-text"] = "#ffffff",
                }),
                new("AmigaWorkbench31", "Amiga WB 3.1", new()
                {
                    ["term-bg"] = "#aaaaaa",
                    ["term-border"] = "#888888",
                    ["term-tabbar-bg"] = "#999999",
                    ["term-accent"] = "#6688bb",
                    ["term-tab-text"] = "#333333",
                    ["term-tab-hover-bg"] = "#bbbbbb",
                    ["term-tab-hover-text"] = "#000000",
                }),
                new("MsDos", "MS-DOS", new()
                {
                    ["term-bg"] = "#000000",
                    ["term-border"] = "#333333",
                    ["term-tabbar-bg"] = "#0000aa",
                    ["term-accent"] = "#aaaaaa",
                    ["term-tab-text"] = "#666666",
                    ["term-tab-hover-bg"] = "#000088",
                    ["term-tab-hover-text"] = "#aaaaaa",
                }),
                new("Commodore64", "Commodore 64", new()
                {
                    ["term-bg"] = "#4040e0",
                    ["term-border"] = "#7878ff",
                    ["term-tabbar-bg"] = "#3030b0",
                    ["term-accent"] = "#7878ff",
                    ["term-tab-text"] = "#7878ff",
                    ["term-tab-hover-bg"] = "#5050c0",
                    ["term-tab-hover-text"] = "#ffffff",
                }),
                new("Nord", "Nord", new()
                {
                    ["term-bg"] = "#2e3440",
                    ["term-border"] = "#3b4252",
                    ["term-tabbar-bg"] = "#272c36",
                    ["term-accent"] = "#88c0d0",
                    ["term-tab-text"] = "#d8dee9",
                    ["term-tab-hover-bg"] = "#3b4252",
                    ["term-tab-hover-text"] = "#eceff4",
                }),
            ]),

        new("EvnobexImageEditor", "Image Editor", EvnobexComponentCategory.Tools,
            [".evnobex-ie"],
            [
                new("border-radius", "Border Radius", EvnobexOverridePropertyType.Size, "8px", designCssAttr: "border-radius"),
                new("ie-bg", "Background", EvnobexOverridePropertyType.Color, "#ffffff", designCssAttr: "--evnobex-ie-bg"),
                new("ie-text", "Text Color", EvnobexOverridePropertyType.Color, "#212529", designCssAttr: "--evnobex-ie-text"),
                new("ie-toolbar-bg", "Toolbar Background", EvnobexOverridePropertyType.Color, "#f1f3f5", designCssAttr: "--evnobex-ie-toolbar-bg"),
                new("ie-surface", "Surface / Borders", EvnobexOverridePropertyType.Color, "#dee2e6", designCssAttr: "--evnobex-ie-surface"),
                new("ie-surface-hover", "Surface Hover", EvnobexOverridePropertyType.Color, "#ced4da", designCssAttr: "--evnobex-ie-surface-hover"),
                new("ie-surface-active", "Surface Active", EvnobexOverridePropertyType.Color, "#adb5bd", designCssAttr: "--evnobex-ie-surface-active"),
                new("ie-accent", "Accent Color", EvnobexOverridePropertyType.Color, "#2563eb", designCssAttr: "--evnobex-ie-accent"),
                new("ie-accent-hover", "Accent Hover", EvnobexOverridePropertyType.Color, "#1d4ed8", designCssAttr: "--evnobex-ie-accent-hover"),
                new("ie-text-muted", "Text Muted", EvnobexOverridePropertyType.Color, "#6c757d", designCssAttr: "--evnobex-ie-text-muted"),
                new("ie-text-dim", "Text Dim", EvnobexOverridePropertyType.Color, "#adb5bd", designCssAttr: "--evnobex-ie-text-dim"),
                new("ie-error", "Error / Delete", EvnobexOverridePropertyType.Color, "#dc3545", designCssAttr: "--evnobex-ie-error"),
                new("ie-tab-bg", "Tab Bar Background", EvnobexOverridePropertyType.Color, "#e9ecef", designCssAttr: "--evnobex-ie-tab-bg"),
                new("ie-color-scheme", "Color Scheme", EvnobexOverridePropertyType.Text, "light", designCssAttr: "--evnobex-ie-color-scheme"),
            ],
            [
                new("Dark", "Dark", new()
                {
                    ["ie-bg"] = "#1e1e2e",
                    ["ie-text"] = "#cdd6f4",
                    ["ie-toolbar-bg"] = "#181825",
                    ["ie-surface"] = "#313244",
                    ["ie-surface-hover"] = "#45475a",
                    ["ie-surface-active"] = "#585b70",
                    ["ie-accent"] = "#89b4fa",
                    ["ie-accent-hover"] = "#74c7ec",
                    ["ie-text-muted"] = "#a6adc8",
                    ["ie-text-dim"] = "#6c7086",
                    ["ie-error"] = "#f38ba8",
                    ["ie-tab-bg"] = "#11111b",
                    ["ie-color-scheme"] = "dark",
                }),
                new("Light", "Light", new()
                {
                    ["ie-bg"] = "#ffffff",
                    ["ie-text"] = "#212529",
                    ["ie-toolbar-bg"] = "#f1f3f5",
                    ["ie-surface"] = "#dee2e6",
                    ["ie-surface-hover"] = "#ced4da",
                    ["ie-surface-active"] = "#adb5bd",
                    ["ie-accent"] = "#2563eb",
                    ["ie-accent-hover"] = "#1d4ed8",
                    ["ie-text-muted"] = "#6c757d",
                    ["ie-text-dim"] = "#adb5bd",
                    ["ie-error"] = "#dc3545",
                    ["ie-tab-bg"] = "#e9ecef",
                    ["ie-color-scheme"] = "light",
                }),
                new("Nord", "Nord", new()
                {
                    ["ie-bg"] = "#2e3440",
                    ["ie-text"] = "#eceff4",
                    ["ie-toolbar-bg"] = "#272c36",
                    ["ie-surface"] = "#3b4252",
                    ["ie-surface-hover"] = "#434c5e",
                    ["ie-surface-active"] = "#4c566a",
                    ["ie-accent"] = "#88c0d0",
                    ["ie-accent-hover"] = "#81a1c1",
                    ["ie-text-muted"] = "#d8dee9",
                    ["ie-text-dim"] = "#7b88a1",
                    ["ie-error"] = "#bf616a",
                    ["ie-tab-bg"] = "#242933",
                    ["ie-color-scheme"] = "dark",
                }),
            ]),

        new("EvnobexChartColorGenerator", "Chart Color Generator", EvnobexComponentCategory.Tools,
            [".evnobex-chart-color-generator", ".evnobex-ccg-swatches", ".evnobex-ccg-json"],
            [
                new("background-color", "Background", EvnobexOverridePropertyType.Color, "#ffffff"),
                new("border-color", "Border Color", EvnobexOverridePropertyType.Color, "#ced4da"),
                new("border-radius", "Border Radius", EvnobexOverridePropertyType.Size, "0.5rem"),
                new("color", "Text Color", EvnobexOverridePropertyType.Color, "#212529"),
                new("swatch-bg", "Swatch Panel Background", EvnobexOverridePropertyType.Color, "#f8f9fa", designCssClass: ".evnobex-ccg-swatches", designCssAttr: "background-color"),
                new("json-font-size", "JSON Font Size", EvnobexOverridePropertyType.Size, "0.78rem", designCssClass: ".evnobex-ccg-json", designCssAttr: "font-size"),
            ]),


// ===== Charts =====
        new("EvnobexChartBar", "Bar Chart", EvnobexComponentCategory.Charts,
            [ ".evnobex-chart", ".evnobex-chart-title", ".evnobex-chart-canvas" ],
            [
                new("title-color", "Title Color", EvnobexOverridePropertyType.Color, "#212529", designCssClass: ".evnobex-chart-title", designCssAttr: "color"),
                new("title-font-size", "Title Font Size", EvnobexOverridePropertyType.Size, "0.95rem", designCssClass: ".evnobex-chart-title", designCssAttr: "font-size"),
                new("background-color", "Background", EvnobexOverridePropertyType.Color, "transparent"),
            ]),

new("EvnobexChartPie", "Pie Chart", EvnobexComponentCategory.Charts,
            [ ".evnobex-chart", ".evnobex-chart-canvas", ".evnobex-chart-tooltip" ],
            [
                new("background-color", "Background", EvnobexOverridePropertyType.Color, "transparent"),
                new("tooltip-bg", "Tooltip Background", EvnobexOverridePropertyType.Color, "#ffffff", designCssClass: ".evnobex-chart-tooltip", designCssAttr: "background"),
                new("tooltip-border", "Tooltip Border Color", EvnobexOverridePropertyType.Color, "#ced4da", designCssClass: ".evnobex-chart-tooltip", designCssAttr: "border-color"),
            ]),

        new("EvnobexChartDonut", "Donut Chart", EvnobexComponentCategory.Charts,
            [ ".evnobex-chart", ".evnobex-chart-canvas", ".evnobex-chart-tooltip" ],
            [
                new("background-color", "Background", EvnobexOverridePropertyType.Color, "transparent"),
                new("tooltip-bg", "Tooltip Background", EvnobexOverridePropertyType.Color, "#ffffff", designCssClass: ".evnobex-chart-tooltip", designCssAttr: "background"),
                new("tooltip-border", "Tooltip Border Color", EvnobexOverridePropertyType.Color, "#ced4da", designCssClass: ".evnobex-chart-tooltip", designCssAttr: "border-color"),
            ]),

        new("EvnobexChartLine", "Line Chart", EvnobexComponentCategory.Charts,
            [ ".evnobex-chart", ".evnobex-chart-canvas", ".evnobex-chart-tooltip" ],
            [
                new("background-color", "Background", EvnobexOverridePropertyType.Color, "transparent"),
                new("tooltip-bg", "Tooltip Background", EvnobexOverridePropertyType.Color, "#ffffff", designCssClass: ".evnobex-chart-tooltip", designCssAttr: "background"),
                new("tooltip-border", "Tooltip Border Color", EvnobexOverridePropertyType.Color, "#ced4da", designCssClass: ".evnobex-chart-tooltip", designCssAttr: "border-color"),
            ]),

        new("EvnobexChartScatter", "Scatter Chart", EvnobexComponentCategory.Charts,
            [ ".evnobex-chart", ".evnobex-chart-canvas", ".evnobex-chart-tooltip" ],
            [
                new("background-color", "Background", EvnobexOverridePropertyType.Color, "transparent"),
                new("tooltip-bg", "Tooltip Background", EvnobexOverridePropertyType.Color, "#ffffff", designCssClass: ".evnobex-chart-tooltip", designCssAttr: "background"),
                new("tooltip-border", "Tooltip Border Color", EvnobexOverridePropertyType.Color, "#ced4da", designCssClass: ".evnobex-chart-tooltip", designCssAttr: "border-color"),
            ]),

        new("EvnobexChartHistogram", "Histogram Chart", EvnobexComponentCategory.Charts,
            [ ".evnobex-chart", ".evnobex-chart-canvas", ".evnobex-chart-tooltip" ],
            [
                new("background-color", "Background", EvnobexOverridePropertyType.Color, "transparent"),
                new("tooltip-bg", "Tooltip Background", EvnobexOverridePropertyType.Color, "#ffffff", designCssClass: ".evnobex-chart-tooltip", designCssAttr: "background"),
                new("tooltip-border", "Tooltip Border Color", EvnobexOverridePropertyType.Color, "#ced4da", designCssClass: ".evnobex-chart-tooltip", designCssAttr: "border-color"),
            ]),

        new("EvnobexChartDateAxis", "Date Axis Chart", EvnobexComponentCategory.Charts,
            [ ".evnobex-chart", ".evnobex-chart-canvas", ".evnobex-chart-tooltip" ],
            [
                new("background-color", "Background", EvnobexOverridePropertyType.Color, "transparent"),
                new("tooltip-bg", "Tooltip Background", EvnobexOverridePropertyType.Color, "#ffffff", designCssClass: ".evnobex-chart-tooltip", designCssAttr: "background"),
                new("tooltip-border", "Tooltip Border Color", EvnobexOverridePropertyType.Color, "#ced4da", designCssClass: ".evnobex-chart-tooltip", designCssAttr: "border-color"),
            ]),

        new("EvnobexChartRadar", "Radar Chart", EvnobexComponentCategory.Charts,
            [ ".evnobex-chart", ".evnobex-chart-canvas", ".evnobex-chart-tooltip" ],
            [
                new("background-color", "Background", EvnobexOverridePropertyType.Color, "transparent"),
                new("tooltip-bg", "Tooltip Background", EvnobexOverridePropertyType.Color, "#ffffff", designCssClass: ".evnobex-chart-tooltip", designCssAttr: "background"),
                new("tooltip-border", "Tooltip Border Color", EvnobexOverridePropertyType.Color, "#ced4da", designCssClass: ".evnobex-chart-tooltip", designCssAttr: "border-color"),
            ]),

        new("EvnobexChartPolar", "Polar Chart", EvnobexComponentCategory.Charts,
            [ ".evnobex-chart", ".evnobex-chart-canvas", ".evnobex-chart-tooltip" ],
            [
                new("background-color", "Background", EvnobexOverridePropertyType.Color, "transparent"),
                new("tooltip-bg", "Tooltip Background", EvnobexOverridePropertyType.Color, "#ffffff", designCssClass: ".evnobex-chart-tooltip", designCssAttr: "background"),
                new("tooltip-border", "Tooltip Border Color", EvnobexOverridePropertyType.Color, "#ced4da", designCssClass: ".evnobex-chart-tooltip", designCssAttr: "border-color"),
            ]),

        new("EvnobexChartFunnel", "Funnel Chart", EvnobexComponentCategory.Charts,
            [ ".evnobex-chart", ".evnobex-chart-canvas", ".evnobex-chart-tooltip" ],
            [
                new("background-color", "Background", EvnobexOverridePropertyType.Color, "transparent"),
                new("tooltip-bg", "Tooltip Background", EvnobexOverridePropertyType.Color, "#ffffff", designCssClass: ".evnobex-chart-tooltip", designCssAttr: "background"),
                new("tooltip-border", "Tooltip Border Color", EvnobexOverridePropertyType.Color, "#ced4da", designCssClass: ".evnobex-chart-tooltip", designCssAttr: "border-color"),
            ]),

        new("EvnobexChartBubble", "Bubble Chart", EvnobexComponentCategory.Charts,
            [ ".evnobex-chart", ".evnobex-chart-canvas", ".evnobex-chart-tooltip" ],
            [
                new("background-color", "Background", EvnobexOverridePropertyType.Color, "transparent"),
                new("tooltip-bg", "Tooltip Background", EvnobexOverridePropertyType.Color, "#ffffff", designCssClass: ".evnobex-chart-tooltip", designCssAttr: "background"),
                new("tooltip-border", "Tooltip Border Color", EvnobexOverridePropertyType.Color, "#ced4da", designCssClass: ".evnobex-chart-tooltip", designCssAttr: "border-color"),
            ]),

        new("EvnobexChartBullet", "Bullet Chart", EvnobexComponentCategory.Charts,
            [ ".evnobex-chart", ".evnobex-chart-canvas", ".evnobex-chart-tooltip" ],
            [
                new("background-color", "Background", EvnobexOverridePropertyType.Color, "transparent"),
                new("tooltip-bg", "Tooltip Background", EvnobexOverridePropertyType.Color, "#ffffff", designCssClass: ".evnobex-chart-tooltip", designCssAttr: "background"),
                new("tooltip-border", "Tooltip Border Color", EvnobexOverridePropertyType.Color, "#ced4da", designCssClass: ".evnobex-chart-tooltip", designCssAttr: "border-color"),
            ]),

        new("EvnobexChartBoxWhisker", "Box & Whisker Chart", EvnobexComponentCategory.Charts,
            [ ".evnobex-chart", ".evnobex-chart-canvas", ".evnobex-chart-tooltip" ],
            [
                new("background-color", "Background", EvnobexOverridePropertyType.Color, "transparent"),
                new("tooltip-bg", "Tooltip Background", EvnobexOverridePropertyType.Color, "#ffffff", designCssClass: ".evnobex-chart-tooltip", designCssAttr: "background"),
                new("tooltip-border", "Tooltip Border Color", EvnobexOverridePropertyType.Color, "#ced4da", designCssClass: ".evnobex-chart-tooltip", designCssAttr: "border-color"),
            ]),

        new("EvnobexChartTreeMap", "Treemap Chart", EvnobexComponentCategory.Charts,
            [ ".evnobex-chart", ".evnobex-chart-canvas", ".evnobex-chart-tooltip" ],
            [
                new("background-color", "Background", EvnobexOverridePropertyType.Color, "transparent"),
                new("tooltip-bg", "Tooltip Background", EvnobexOverridePropertyType.Color, "#ffffff", designCssClass: ".evnobex-chart-tooltip", designCssAttr: "background"),
                new("tooltip-border", "Tooltip Border Color", EvnobexOverridePropertyType.Color, "#ced4da", designCssClass: ".evnobex-chart-tooltip", designCssAttr: "border-color"),
            ]),

        new("EvnobexChartTrendline", "Trendline Chart", EvnobexComponentCategory.Charts,
            [ ".evnobex-chart", ".evnobex-chart-canvas", ".evnobex-chart-tooltip" ],
            [
                new("background-color", "Background", EvnobexOverridePropertyType.Color, "transparent"),
                new("tooltip-bg", "Tooltip Background", EvnobexOverridePropertyType.Color, "#ffffff", designCssClass: ".evnobex-chart-tooltip", designCssAttr: "background"),
                new("tooltip-border", "Tooltip Border Color", EvnobexOverridePropertyType.Color, "#ced4da", designCssClass: ".evnobex-chart-tooltip", designCssAttr: "border-color"),
            ]),

        // ===== Tools (continued) =====
        new("EvnobexBannerProducer", "Banner Producer", EvnobexComponentCategory.Tools,
            [ ".evnobex-bp" ],
            [
                new("border-radius", "Border Radius", EvnobexOverridePropertyType.Size, "10px", designCssAttr: "border-radius"),
                new("bp-bg", "Background", EvnobexOverridePropertyType.Color, "#ffffff", designCssAttr: "--evnobex-bp-bg"),
                new("bp-text", "Text Color", EvnobexOverridePropertyType.Color, "#1a1a2e", designCssAttr: "--evnobex-bp-text"),
                new("bp-text-muted", "Text Muted", EvnobexOverridePropertyType.Color, "#64748b", designCssAttr: "--evnobex-bp-text-muted"),
                new("bp-accent", "Accent Color", EvnobexOverridePropertyType.Color, "#6366f1", designCssAttr: "--evnobex-bp-accent"),
                new("bp-accent-hover", "Accent Hover", EvnobexOverridePropertyType.Color, "#4f46e5", designCssAttr: "--evnobex-bp-accent-hover"),
                new("bp-surface", "Surface", EvnobexOverridePropertyType.Color, "#f8fafc", designCssAttr: "--evnobex-bp-surface"),
                new("bp-surface-hover", "Surface Hover", EvnobexOverridePropertyType.Color, "#f1f5f9", designCssAttr: "--evnobex-bp-surface-hover"),
                new("bp-border", "Border", EvnobexOverridePropertyType.Color, "#e2e8f0", designCssAttr: "--evnobex-bp-border"),
                new("bp-canvas-bg", "Canvas Background", EvnobexOverridePropertyType.Color, "#f0f0f0", designCssAttr: "--evnobex-bp-canvas-bg"),
            ],
            [
                new("Dark", "Dark", new()
                {
                    ["bp-bg"] = "#1e1e2e",
                    ["bp-text"] = "#cdd6f4",
                    ["bp-text-muted"] = "#a6adc8",
                    ["bp-accent"] = "#89b4fa",
                    ["bp-accent-hover"] = "#74c7ec",
                    ["bp-surface"] = "#181825",
                    ["bp-surface-hover"] = "#313244",
                    ["bp-border"] = "#313244",
                    ["bp-canvas-bg"] = "#11111b",
                }),
                new("Light", "Light", new()
                {
                    ["bp-bg"] = "#ffffff",
                    ["bp-text"] = "#1a1a2e",
                    ["bp-text-muted"] = "#64748b",
                    ["bp-accent"] = "#6366f1",
                    ["bp-accent-hover"] = "#4f46e5",
                    ["bp-surface"] = "#f8fafc",
                    ["bp-surface-hover"] = "#f1f5f9",
                    ["bp-border"] = "#e2e8f0",
                    ["bp-canvas-bg"] = "#f0f0f0",
                }),
                new("Nord", "Nord", new()
                {
                    ["bp-bg"] = "#2e3440",
                    ["bp-text"] = "#eceff4",
                    ["bp-text-muted"] = "#d8dee9",
                    ["bp-accent"] = "#88c0d0",
                    ["bp-accent-hover"] = "#81a1c1",
                    ["bp-surface"] = "#272c36",
                    ["bp-surface-hover"] = "#3b4252",
                    ["bp-border"] = "#3b4252",
                    ["bp-canvas-bg"] = "#242933",
                }),
            ]),

        new("EvnobexImageLibrary", "Image Library", EvnobexComponentCategory.Tools,
            [ ".evnobex-il" ],
            [
                new("border-radius", "Border Radius", EvnobexOverridePropertyType.Size, "8px", designCssAttr: "border-radius"),
                new("il-bg", "Background", EvnobexOverridePropertyType.Color, "#ffffff", designCssAttr: "--evnobex-il-bg"),
                new("il-text", "Text Color", EvnobexOverridePropertyType.Color, "#212529", designCssAttr: "--evnobex-il-text"),
                new("il-text-muted", "Text Muted", EvnobexOverridePropertyType.Color, "#6c757d", designCssAttr: "--evnobex-il-text-muted"),
                new("il-border", "Border Color", EvnobexOverridePropertyType.Color, "#dee2e6", designCssAttr: "--evnobex-il-border"),
                new("il-surface", "Surface", EvnobexOverridePropertyType.Color, "#f8f9fa", designCssAttr: "--evnobex-il-surface"),
                new("il-surface-hover", "Surface Hover", EvnobexOverridePropertyType.Color, "#e9ecef", designCssAttr: "--evnobex-il-surface-hover"),
                new("il-accent", "Accent Color", EvnobexOverridePropertyType.Color, "#2563eb", designCssAttr: "--evnobex-il-accent"),
                new("il-accent-hover", "Accent Hover", EvnobexOverridePropertyType.Color, "#1d4ed8", designCssAttr: "--evnobex-il-accent-hover"),
                new("il-accent-text", "Accent Text", EvnobexOverridePropertyType.Color, "#ffffff", designCssAttr: "--evnobex-il-accent-text"),
                new("il-color-scheme", "Color Scheme", EvnobexOverridePropertyType.Text, "light", designCssAttr: "--evnobex-il-color-scheme"),
            ],
            [
                new("Dark", "Dark", new()
                {
                    ["il-bg"] = "#1e1e2e",
                    ["il-text"] = "#cdd6f4",
                    ["il-text-muted"] = "#a6adc8",
                    ["il-border"] = "#313244",
                    ["il-surface"] = "#181825",
                    ["il-surface-hover"] = "#313244",
                    ["il-accent"] = "#89b4fa",
                    ["il-accent-hover"] = "#74c7ec",
                    ["il-accent-text"] = "#1e1e2e",
                    ["il-color-scheme"] = "dark",
                }),
                new("Light", "Light", new()
                {
                    ["il-bg"] = "#ffffff",
                    ["il-text"] = "#212529",
                    ["il-text-muted"] = "#6c757d",
                    ["il-border"] = "#dee2e6",
                    ["il-surface"] = "#f8f9fa",
                    ["il-surface-hover"] = "#e9ecef",
                    ["il-accent"] = "#2563eb",
                    ["il-accent-hover"] = "#1d4ed8",
                    ["il-accent-text"] = "#ffffff",
                    ["il-color-scheme"] = "light",
                }),
                new("Nord", "Nord", new()
                {
                    ["il-bg"] = "#2e3440",
                    ["il-text"] = "#eceff4",
                    ["il-text-muted"] = "#d8dee9",
                    ["il-border"] = "#4c566a",
                    ["il-surface"] = "#3b4252",
                    ["il-surface-hover"] = "#434c5e",
                    ["il-accent"] = "#88c0d0",
                    ["il-accent-hover"] = "#81a1c1",
                    ["il-accent-text"] = "#2e3440",
                    ["il-color-scheme"] = "dark",
                }),
            ]),

        new("EvnobexAppFramework", "App Framework", EvnobexComponentCategory.Tools,
            [ ".evnobex-appfw", ".evnobex-appfw-header", ".evnobex-appfw-menu-area", ".evnobex-appfw-menu-item", ".evnobex-appfw-menu-item-active", ".evnobex-appfw-content", ".evnobex-appfw-footer" ],
            [
                new("appfw-bg", "Background", EvnobexOverridePropertyType.Color, "#ffffff", designCssAttr: "--evnobex-appfw-bg"),
                new("appfw-fg", "Text Color", EvnobexOverridePropertyType.Color, "#212529", designCssAttr: "--evnobex-appfw-fg"),
                new("appfw-header-bg", "Header Background", EvnobexOverridePropertyType.Color, "#212529", designCssAttr: "--evnobex-appfw-header-bg"),
                new("appfw-header-fg", "Header Text", EvnobexOverridePropertyType.Color, "#ffffff", designCssAttr: "--evnobex-appfw-header-fg"),
                new("appfw-menu-bg", "Menu Background", EvnobexOverridePropertyType.Color, "#f8f9fa", designCssAttr: "--evnobex-appfw-menu-bg"),
                new("appfw-menu-fg", "Menu Text", EvnobexOverridePropertyType.Color, "#212529", designCssAttr: "--evnobex-appfw-menu-fg"),
                new("appfw-menu-hover", "Menu Hover", EvnobexOverridePropertyType.Color, "#e9ecef", designCssAttr: "--evnobex-appfw-menu-hover"),
                new("appfw-menu-active", "Active Item", EvnobexOverridePropertyType.Color, "#0d6efd", designCssAttr: "--evnobex-appfw-menu-active"),
                new("appfw-menu-active-fg", "Active Item Text", EvnobexOverridePropertyType.Color, "#ffffff", designCssAttr: "--evnobex-appfw-menu-active-fg"),
                new("appfw-border", "Border Color", EvnobexOverridePropertyType.Color, "#dee2e6", designCssAttr: "--evnobex-appfw-border"),
                new("appfw-radius", "Item Border Radius", EvnobexOverridePropertyType.Size, "0.25rem", designCssAttr: "--evnobex-appfw-radius"),
            ],
            [
                new("Light", "Light", new()
                {
                    ["appfw-bg"] = "#ffffff",
                    ["appfw-fg"] = "#212529",
                    ["appfw-header-bg"] = "#212529",
                    ["appfw-header-fg"] = "#ffffff",
                    ["appfw-menu-bg"] = "#f8f9fa",
                    ["appfw-menu-fg"] = "#212529",
                    ["appfw-menu-hover"] = "#e9ecef",
                    ["appfw-menu-active"] = "#0d6efd",
                    ["appfw-menu-active-fg"] = "#ffffff",
                    ["appfw-border"] = "#dee2e6",
                    ["appfw-radius"] = "0.25rem",
                }),
                new("Dark", "Dark", new()
                {
                    ["appfw-bg"] = "#1e1e2e",
                    ["appfw-fg"] = "#cdd6f4",
                    ["appfw-header-bg"] = "#11111b",
                    ["appfw-header-fg"] = "#cdd6f4",
                    ["appfw-menu-bg"] = "#181825",
                    ["appfw-menu-fg"] = "#cdd6f4",
                    ["appfw-menu-hover"] = "#313244",
                    ["appfw-menu-active"] = "#89b4fa",
                    ["appfw-menu-active-fg"] = "#1e1e2e",
                    ["appfw-border"] = "#313244",
                    ["appfw-radius"] = "0.25rem",
                }),
                new("Nord", "Nord", new()
                {
                    ["appfw-bg"] = "#2e3440",
                    ["appfw-fg"] = "#eceff4",
                    ["appfw-header-bg"] = "#3b4252",
                    ["appfw-header-fg"] = "#eceff4",
                    ["appfw-menu-bg"] = "#272c36",
                    ["appfw-menu-fg"] = "#d8dee9",
                    ["appfw-menu-hover"] = "#3b4252",
                    ["appfw-menu-active"] = "#88c0d0",
                    ["appfw-menu-active-fg"] = "#2e3440",
                    ["appfw-border"] = "#4c566a",
                    ["appfw-radius"] = "0.25rem",
                }),
            ]),

        new("EvnobexLandingPage", "Landing Page", EvnobexComponentCategory.Tools,
            [ ".evnobex-lp" ],
            [
                new("border-radius", "Border Radius", EvnobexOverridePropertyType.Size, "8px", designCssAttr: "border-radius"),
                new("lp-bg", "Background", EvnobexOverridePropertyType.Color, "#ffffff", designCssAttr: "--evnobex-lp-bg"),
                new("lp-text", "Text Color", EvnobexOverridePropertyType.Color, "#333333", designCssAttr: "--evnobex-lp-text"),
                new("lp-border", "Border Color", EvnobexOverridePropertyType.Color, "#dee2e6", designCssAttr: "--evnobex-lp-border"),
                new("lp-surface", "Surface", EvnobexOverridePropertyType.Color, "#f8f9fa", designCssAttr: "--evnobex-lp-surface"),
                new("lp-accent", "Accent Color", EvnobexOverridePropertyType.Color, "#0d6efd", designCssAttr: "--evnobex-lp-accent"),
                new("lp-text-muted", "Text Muted", EvnobexOverridePropertyType.Color, "#888888", designCssAttr: "--evnobex-lp-text-muted"),
            ],
            [
                new("Dark", "Dark", new()
                {
                    ["lp-bg"] = "#1e1e2e",
                    ["lp-text"] = "#cdd6f4",
                    ["lp-border"] = "#313244",
                    ["lp-surface"] = "#181825",
                    ["lp-accent"] = "#89b4fa",
                    ["lp-text-muted"] = "#a6adc8",
                }),
                new("Light", "Light", new()
                {
                    ["lp-bg"] = "#ffffff",
                    ["lp-text"] = "#333333",
                    ["lp-border"] = "#dee2e6",
                    ["lp-surface"] = "#f8f9fa",
                    ["lp-accent"] = "#0d6efd",
                    ["lp-text-muted"] = "#888888",
                }),
                new("Nord", "Nord", new()
                {
                    ["lp-bg"] = "#2e3440",
                    ["lp-text"] = "#eceff4",
                    ["lp-border"] = "#4c566a",
                    ["lp-surface"] = "#3b4252",
                    ["lp-accent"] = "#88c0d0",
                    ["lp-text-muted"] = "#d8dee9",
                }),
            ]),

        // ===== Inputs (continued) =====
        new("EvnobexRichTextEditor", "Rich Text Editor", EvnobexComponentCategory.Inputs,
            [ ".evnobex-rte", ".evnobex-rte-toolbar", ".evnobex-rte-btn", ".evnobex-rte-editor", ".evnobex-rte-dialog" ],
            [
                new("background-color", "Background", EvnobexOverridePropertyType.Color, "#ffffff"),
                new("color", "Text Color", EvnobexOverridePropertyType.Color, "#333333"),
                new("border-color", "Border Color", EvnobexOverridePropertyType.Color, "#ced4da"),
                new("toolbar-bg", "Toolbar Background", EvnobexOverridePropertyType.Color, "#f8f9fa", designCssClass: ".evnobex-rte-toolbar", designCssAttr: "background"),
                new("btn-color", "Button Color", EvnobexOverridePropertyType.Color, "#333333", designCssClass: ".evnobex-rte-btn", designCssAttr: "color"),
                new("active-btn-bg", "Active Button Background", EvnobexOverridePropertyType.Color, "#0d6efd", designCssClass: ".evnobex-rte-btn.active", designCssAttr: "background"),
                new("active-btn-color", "Active Button Text", EvnobexOverridePropertyType.Color, "#ffffff", designCssClass: ".evnobex-rte-btn.active", designCssAttr: "color"),
            ]),

        // ===== AI =====
        new("EvnobexAISpeechToText", "Speech to Text", EvnobexComponentCategory.AI,
            [ ".evnobex-ai-stt" ],
            [
                new("border-color", "Border Color", EvnobexOverridePropertyType.Color, "#ced4da"),
                new("border-radius", "Border Radius", EvnobexOverridePropertyType.Size, "0.25rem"),
                new("background-color", "Background", EvnobexOverridePropertyType.Color, "#ffffff"),
                new("color", "Text Color", EvnobexOverridePropertyType.Color, "#212529"),
            ]),

        new("EvnobexAITextPrompt", "Text Prompt", EvnobexComponentCategory.AI,
            [ ".evnobex-ai-text-prompt" ],
            [
                new("border-color", "Border Color", EvnobexOverridePropertyType.Color, "#ced4da"),
                new("border-radius", "Border Radius", EvnobexOverridePropertyType.Size, "0.25rem"),
                new("background-color", "Background", EvnobexOverridePropertyType.Color, "#ffffff"),
                new("color", "Text Color", EvnobexOverridePropertyType.Color, "#212529"),
            ]),

        // ===== Errors =====
        new("EvnobexError", "Error", EvnobexComponentCategory.Layout,
            [ ".evnobex-error-card", ".evnobex-error-container", ".evnobex-error-technical-panel", ".evnobex-error-stacktrace" ],
            [
                new("border-color", "Card Border", EvnobexOverridePropertyType.Color, "#e2e8f0"),
                new("border-radius", "Card Radius", EvnobexOverridePropertyType.Size, "0.75rem"),
                new("background-color", "Card Background", EvnobexOverridePropertyType.Color, "#ffffff"),
                new("color", "Text Color", EvnobexOverridePropertyType.Color, "#212529"),
                new("box-shadow", "Card Shadow", EvnobexOverridePropertyType.Size, "0 4px 24px rgba(0,0,0,0.08)"),
                new("danger-color", "Icon/Badge Color", EvnobexOverridePropertyType.Color, "#dc3545", designCssClass: ".evnobex-error-icon", designCssAttr: "color"),
                new("stacktrace-bg", "Stack Trace Background", EvnobexOverridePropertyType.Color, "#f8f9fa", designCssClass: ".evnobex-error-stacktrace", designCssAttr: "background"),
            ]),
    ];
}
