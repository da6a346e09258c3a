/*
 * Renders the theme builder's editor inputs and handles what follows each edit. Each input
 * fragment takes a current string value and a setter. The colour setters write into _config.Colors
 * and call OnConfigChanged. That method regenerates _generatedCss unless the CSS text is being
 * hand-edited, re-renders, restarts a 500 ms save timer and pushes combined component CSS into the
 * preview through the JS module. The slider, unit and font-weight inputs convert between stored
 * CSS strings such as "1.5rem" or "700" and what their controls display. The same _config,
 * _generatedCss and _cssUserEditing state is shared with advanced CSS text mode, where
 * ApplyCssEdits parses the edited text back into _config, and with the full-screen and edit-mode
 * toggles that JS calls back through JSInvokable methods.
 */
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Timers;
using Evnobex.Components.Common;
using Evnobex.Components.Controls;
using Evnobex.Components.Theming;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Evnobex.Components.Tools;

/// <summary>
/// An interactive theme builder editor. Users can customise colours, typography,
/// borders, shadows and spacing -- then inspect or copy the generated CSS variables.
/// </summary>
public partial class EvnobexThemeBuilder : EvnobexResponsiveComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Guid "N" format gives every instance its own element ids, so two builders on one page never
    /// share a scope. InjectComponentOverrideCss targets _componentId when ThemeSidebar is on and
    /// _previewId otherwise.
    /// </summary>
    private readonly string _componentId = $"evnobex-tb-theme-scope-{Guid.NewGuid():N}";
    private readonly string _previewId = $"evnobex-tb-preview-{Guid.NewGuid():N}";

    #region State

    /// <summary>
    /// The single theme being edited. Setter lambdas mutate it in place, while ApplyCssEdits
    /// replaces the whole object with the parsed result.
    /// </summary>
    private EvnobexThemeConfig _config = new();
    private string _activeSection = "colors";
    /// <summary>
    /// The text shown in advanced mode. It is rebuilt from _config on config changes only while
    /// _cssUserEditing is false, and ApplyCssEdits parses it back into a config.
    /// </summary>
    private string _generatedCss = string.Empty;
    private readonly string _cssTextareaId = $"evnobex-tb-css-ta-{Guid.NewGuid():N}";
    /// <summary>
    /// Only used to pick the sidebar text colours in RootInlineStyle. "Dark" and "Nord" each have
    /// their own pair, and any other value gets the default pair.
    /// </summary>
    private string _baseTheme = "Light";
    private EvnobexComponentBaseStyle _density = EvnobexComponentBaseStyle.Default;
    /// <summary>
    /// Field keys of slider inputs that are currently shown as inline text boxes. A double-click
    /// adds the key, and blur, Enter or Escape removes it. Because it is a set, a repeated
    /// double-click adds nothing twice.
    /// </summary>
    private readonly HashSet<string> _editingFields = [];

    #endregion

    /// <summary>Known CSS unit identifiers.</summary>
    private static readonly string[] CssUnits = ["px", "rem", "em", "%"];

    #region Color Render Fragments

    /// <summary>
    /// Each entry binds one _config.Colors property. The getter supplies the displayed value, and
    /// the lambda writes the new value back and calls OnConfigChanged so the CSS, preview and
    /// autosave follow. Sequence numbers 1237 to 1258 do not repeat across the four colour groups.
    /// </summary>
    private RenderFragment RenderThemeColors => builder =>
    {
        builder.AddContent(1237, RenderColorInput("Primary", _config.Colors.Primary, v => { _config.Colors.Primary = v; OnConfigChanged(); }, swatchVar: "--evnobex-color-primary"));
        builder.AddContent(1238, RenderColorInput("Primary Hover", _config.Colors.PrimaryHover, v => { _config.Colors.PrimaryHover = v; OnConfigChanged(); }, swatchVar: "--evnobex-color-primary-hover"));
        builder.AddContent(1239, RenderColorInput("Secondary", _config.Colors.Secondary, v => { _config.Colors.Secondary = v; OnConfigChanged(); }, swatchVar: "--evnobex-color-secondary"));
        builder.AddContent(1240, RenderColorInput("Success", _config.Colors.Success, v => { _config.Colors.Success = v; OnConfigChanged(); }, swatchVar: "--evnobex-color-success"));
        builder.AddContent(1241, RenderColorInput("Danger", _config.Colors.Danger, v => { _config.Colors.Danger = v; OnConfigChanged(); }, swatchVar: "--evnobex-color-danger"));
        builder.AddContent(1242, RenderColorInput("Warning", _config.Colors.Warning, v => { _config.Colors.Warning = v; OnConfigChanged(); }, swatchVar: "--evnobex-color-warning"));
        builder.AddContent(1243, RenderColorInput("Info", _config.Colors.Info, v => { _config.Colors.Info = v; OnConfigChanged(); }, swatchVar: "--evnobex-color-info"));
    };

    private RenderFragment RenderTextBackground => builder =>
    {
        builder.AddContent(1244, RenderColorInput("Text Color", _config.Colors.TextColor, v => { _config.Colors.TextColor = v; OnConfigChanged(); }, swatchVar: "--evnobex-color-text"));
        builder.AddContent(1245, RenderColorInput("Text Muted", _config.Colors.TextMuted, v => { _config.Colors.TextMuted = v; OnConfigChanged(); }, swatchVar: "--evnobex-color-text-muted"));
        builder.AddContent(1246, RenderColorInput("Background", _config.Colors.Background, v => { _config.Colors.Background = v; OnConfigChanged(); }, swatchVar: "--evnobex-color-bg"));
        builder.AddContent(1247, RenderColorInput("Light Bg", _config.Colors.BgLight, v => { _config.Colors.BgLight = v; OnConfigChanged(); }, swatchVar: "--evnobex-color-bg-light"));
        builder.AddContent(1248, RenderColorInput("Body Bg", _config.Colors.BodyBg, v => { _config.Colors.BodyBg = v; OnConfigChanged(); }, swatchVar: "--evnobex-color-body-bg"));
        builder.AddContent(1249, RenderColorInput("Body Color", _config.Colors.BodyColor, v => { _config.Colors.BodyColor = v; OnConfigChanged(); }, swatchVar: "--evnobex-color-body"));
    };

    private RenderFragment RenderBordersFocus => builder =>
    {
        builder.AddContent(1250, RenderColorInput("Border", _config.Colors.Border, v => { _config.Colors.Border = v; OnConfigChanged(); }, swatchVar: "--evnobex-color-border"));
        builder.AddContent(1251, RenderColorInput("Border Focus", _config.Colors.BorderFocus, v => { _config.Colors.BorderFocus = v; OnConfigChanged(); }, swatchVar: "--evnobex-color-border-focus"));
        builder.AddContent(1252, RenderColorInput("Disabled Bg", _config.Colors.DisabledBg, v => { _config.Colors.DisabledBg = v; OnConfigChanged(); }, swatchVar: "--evnobex-color-disabled-bg"));
        builder.AddContent(1253, RenderColorInput("Disabled Text", _config.Colors.DisabledText, v => { _config.Colors.DisabledText = v; OnConfigChanged(); }, swatchVar: "--evnobex-color-disabled-text"));
        builder.AddContent(1254, RenderColorInput("Track Bg", _config.Colors.TrackBg, v => { _config.Colors.TrackBg = v; OnConfigChanged(); }, swatchVar: "--evnobex-color-track-bg"));
    };

    private RenderFragment RenderStateColors => builder =>
    {
        builder.AddContent(1255, RenderColorInput("Hover Bg", _config.Colors.HoverBg, v => { _config.Colors.HoverBg = v; OnConfigChanged(); }, swatchVar: "--evnobex-color-hover-bg"));
        builder.AddContent(1256, RenderColorInput("Selected Bg", _config.Colors.SelectedBg, v => { _config.Colors.SelectedBg = v; OnConfigChanged(); }, swatchVar: "--evnobex-color-selected-bg"));
        builder.AddContent(1257, RenderColorInput("Active Bg", _config.Colors.ActiveBg, v => { _config.Colors.ActiveBg = v; OnConfigChanged(); }, swatchVar: "--evnobex-color-active-bg"));
        builder.AddContent(1258, RenderColorInput("Danger Bg", _config.Colors.DangerBg, v => { _config.Colors.DangerBg = v; OnConfigChanged(); }, swatchVar: "--evnobex-color-danger-bg"));
    };

    /// <summary>
    /// Renders a label and two editors bound to one value: a colour picker and a free text box.
    /// Both feed the same setter, so a colour typed as text appears in the picker on the next
    /// render, and the reverse. showAlpha stays false unless a caller passes it, and none of the
    /// calls here do.
    /// </summary>
    private RenderFragment RenderColorInput(string label, string value, Action<string> setter, bool showAlpha = false, string? swatchVar = null) =>
        builder =>
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "evnobex-tb-field");

            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", "evnobex-tb-field-label");
            builder.AddContent(4, label);
            builder.CloseElement();

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "evnobex-tb-field-row");

            // swatchVar is only tested for being non-empty. When it is set, the picker and text
            // box get an extra wrapping div, and the CloseElement further down is guarded by the
            // same flag so opens and closes stay balanced.
            bool hasSwatch = !string.IsNullOrEmpty(swatchVar);
            if (hasSwatch)
            {
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "evnobex-tb-color-swatch-wrap");
            }

            builder.OpenComponent<EvnobexColorSelector>(7);
            builder.AddAttribute(8, "Value", value);
            builder.AddAttribute(9, "ValueChanged", EventCallback.Factory.Create<string>(this, v => setter(v)));
            builder.AddAttribute(10, "Size", EvnobexComponentSize.Small);
            builder.AddAttribute(11, "ShowPalette", false);
            builder.AddAttribute(12, "ShowAlpha", showAlpha);
            builder.AddAttribute(13, "ShowEyeDropper", true);
            builder.AddAttribute(14, "ShowColorInputs", true);
            builder.CloseComponent();

            builder.OpenElement(15, "input");
            builder.AddAttribute(16, "type", "text");
            builder.AddAttribute(17, "class", "evnobex-tb-text-input");
            builder.AddAttribute(18, "value", value);
            builder.AddAttribute(19, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) =>
            {
                // If the event carries no value, the current value is passed back to the setter
                // instead of null or an empty string.
                setter(e.Value?.ToString() ?? value);
            }));
            builder.CloseElement();

            if (hasSwatch)
            {
                builder.CloseElement(); // swatch wrap
            }

            builder.CloseElement(); // field-row
            builder.CloseElement(); // field
        };

    #endregion

    #region Other Render Fragments

    /// <summary>
    /// Plain text field that calls the setter on every keystroke with the raw text. Nothing is
    /// validated here.
    /// </summary>
    private RenderFragment RenderTextInput(string label, string value, Action<string> setter) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "evnobex-tb-field");

        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", "evnobex-tb-field-label");
        builder.AddContent(4, label);
        builder.CloseElement();

        builder.OpenElement(5, "input");
        builder.AddAttribute(6, "type", "text");
        builder.AddAttribute(7, "class", "evnobex-tb-text-input");
        builder.AddAttribute(8, "value", value);
        builder.AddAttribute(9, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) =>
        {
            setter(e.Value?.ToString() ?? value);
        }));
        builder.CloseElement();

        builder.CloseElement();
    };

    /// <summary>
    /// CSS font-weight keywords and the numeric equivalents offered by
    /// <see cref="RenderFontWeightDropdown"/>.
    /// </summary>
    private static readonly List<string> FontWeightOptions =
    [
        "100 Thin"        , "200 ExtraLight" , "300 Light"      ,
        "400 Normal"      , "500 Medium"     , "600 SemiBold"   ,
        "700 Bold"        , "800 ExtraBold"  , "900 Black"
    ];

    /// <summary>
    /// Maps a stored weight to its option text, so "700" becomes "700 Bold". Adding a space before
    /// matching stops "7" or "70" from matching "700 Bold". A value with no matching option, such
    /// as "bold", is returned trimmed and then matches no option. Null becomes "".
    /// </summary>
    private static string FontWeightLabel(string value)
    {
        string trimmed = (value ?? "").Trim();
        return FontWeightOptions.FirstOrDefault(o => o.StartsWith(trimmed + " ")) ?? trimmed;
    }

    /// <summary>
    /// Reverses FontWeightLabel by keeping the text before the first space, so "700 Bold" becomes
    /// "700". Blank input yields "400", and text with no space, or with a leading space, is
    /// returned whole.
    /// </summary>
    private static string FontWeightValue(string label)
    {
        if (string.IsNullOrWhiteSpace(label))
        {
            return "400";
        }
        int space = label.IndexOf(' ');
        return space > 0 ? label[..space] : label;
    }

    /// <summary>
    /// Font-weight dropdown that displays the keyword *and* the numeric value
    /// (e.g. "100 Thin ... 900 Black") so the user can pick by either name or
    /// CSS weight while still storing the plain numeric value.
    /// </summary>
    private RenderFragment RenderFontWeightDropdown(string label, string value, Action<string> setter) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "evnobex-tb-field");

        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", "evnobex-tb-field-label");
        builder.AddContent(4, label);
        builder.CloseElement();

        builder.OpenElement(5, "select");
        builder.AddAttribute(6, "class", "evnobex-tb-select");
        // The select's value is the full option text, so the option whose text matches the stored
        // weight is the one shown as selected.
        builder.AddAttribute(7, "value", FontWeightLabel(value));
        builder.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) =>
        {
            setter(FontWeightValue(e.Value?.ToString() ?? string.Empty));
        }));
        // Sequence numbers start at 9 and advance by three per option, so the nine options use 9
        // to 35 without repeating.
        int fwSeq = 9;
        foreach (string opt in FontWeightOptions)
        {
            builder.OpenElement(fwSeq++, "option");
            builder.AddAttribute(fwSeq++, "value", opt);
            builder.AddContent(fwSeq++, opt);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    };

    /// <summary>
    /// Splits the stored value, for example "1.5rem" into "1.5" and "rem". It drives a slider with
    /// the number and a dropdown with the unit, and rebuilds the value string on every change.
    /// Double-clicking the number swaps the slider for a text box, tracked by fieldKey in
    /// _editingFields.
    /// </summary>
    private RenderFragment RenderSliderUnitInput(string fieldKey, string label, string value, double min, double max, double step, string[] units, Action<string> setter) =>
        builder =>
        {
            var inv = CultureInfo.InvariantCulture;

            // Parse the current value into numeric + unit parts
            var (numStr, unit) = SplitValueAndUnit(value);
            // If the number part doesn't parse as an invariant-culture number, the slider starts
            // at min.
            if (!double.TryParse(numStr, NumberStyles.Float, inv, out double numeric))
            {
                numeric = min;
            }

            // A unit this field doesn't offer falls back to the first entry. For example, "auto"
            // splits into "0" and "auto", which displays as 0 with units[0]. The setter is not
            // called, so _config keeps the original string until the user changes something.
            if (!units.Contains(unit))
            {
                unit = units[0];
            }

            // Only the slider receives the clamped value. For example, "5rem" with a max of 3 puts
            // the slider at 3, while the span below still shows 5.
            double clamped = Math.Clamp(numeric, min, max);
            bool editing = _editingFields.Contains(fieldKey);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "evnobex-tb-field");

            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", "evnobex-tb-field-label");
            builder.AddContent(4, label);
            builder.CloseElement();

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "evnobex-tb-field-row evnobex-tb-slider-row");

            if (editing)
            {
                // Inline text edit mode: replaces the slider column when the user double-clicks
                builder.OpenElement(7, "input");
                builder.AddAttribute(8, "type", "text");
                builder.AddAttribute(9, "class", "evnobex-tb-text-input evnobex-tb-unit-value");
                builder.AddAttribute(10, "value", numStr);
                builder.AddAttribute(11, "autofocus", true);
                // Each keystroke stores the raw text plus the current unit, so typing 2 with unit
                // rem stores "2rem". Nothing here parses or clamps the typed text.
                builder.AddAttribute(12, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) =>
                {
                    string val = e.Value?.ToString() ?? numStr;
                    setter(val + unit);
                }));
                // Leaving the box ends inline editing. The Enter and Escape handler below also
                // calls StateHasChanged explicitly.
                builder.AddAttribute(13, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, _ =>
                {
                    _editingFields.Remove(fieldKey);
                }));
                builder.AddAttribute(14, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, e =>
                {
                    if (e.Key is "Enter" or "Escape") { _editingFields.Remove(fieldKey); StateHasChanged(); }
                }));
                builder.CloseElement();
            }
            else
            {
                // EvnobexSlider for drag + fine control
                builder.OpenComponent<EvnobexSlider>(7);
                builder.AddAttribute(8, "Value", clamped);
                builder.AddAttribute(9, "Min", min);
                builder.AddAttribute(10, "Max", max);
                builder.AddAttribute(11, "Step", step);
                builder.AddAttribute(12, "ShowValue", false);
                builder.AddAttribute(13, "ShowLabels", false);
                builder.AddAttribute(14, "ShowTicks", false);
                builder.AddAttribute(15, "Size", EvnobexComponentSize.Small);
                builder.AddAttribute(16, "ValueChanged", EventCallback.Factory.Create<double>(this, v =>
                {
                    // The "0.###" format with invariant culture keeps up to three decimals and a
                    // dot separator whatever the culture. For example, 1.23456 becomes "1.235" and
                    // 2.0 becomes "2", and the unit is then appended.
                    setter(v.ToString("0.###", inv) + unit);
                }));
                builder.CloseComponent();

                // Numeric display with dblclick-to-edit
                builder.OpenElement(17, "span");
                builder.AddAttribute(18, "class", "evnobex-tb-slider-value");
                builder.AddAttribute(19, "title", L("ThemeBuilder_DblClickToEdit", "Double-click to edit"));
                builder.AddAttribute(20, "ondblclick", EventCallback.Factory.Create(this, () =>
                {
                    // Adding the key and re-rendering switches this field to the text-box branch
                    // above on the next render.
                    _editingFields.Add(fieldKey);
                    StateHasChanged();
                }));
                // Shows the parsed number before clamping, formatted the same way the slider
                // writes values.
                builder.AddContent(21, numeric.ToString("0.###", inv));
                builder.CloseElement();
            }

            // Unit dropdown
            builder.OpenElement(22, "select");
            builder.AddAttribute(23, "class", "evnobex-tb-unit-select");
            builder.AddAttribute(24, "value", unit);
            builder.AddAttribute(25, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) =>
            {
                string newUnit = e.Value?.ToString() ?? unit;
                // Changing the unit keeps the number text captured at render time and only swaps
                // the suffix, so "1.5rem" becomes "1.5px". The number itself is not converted.
                setter(numStr + newUnit);
            }));
            foreach (string u in units)
            {
                builder.OpenElement(26, "option");
                builder.AddAttribute(27, "value", u);
                builder.AddContent(28, u);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement(); // slider-row
            builder.CloseElement(); // field
        };

    /// <summary>Number + common unit dropdown (px, rem, em, %).</summary>
    private RenderFragment RenderUnitInput(string label, string value, Action<string> setter) => builder =>
    {
        // Uses the same split as the slider field, but with a free text box for the number and the
        // fixed CssUnits list. It applies no range or parsing.
        var (numPart, unitPart) = SplitValueAndUnit(value);
        // A unit not in the dropdown, such as a keyword, is replaced by the first one, as the slider does.
        if (!CssUnits.Contains(unitPart)) unitPart = CssUnits[0];

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "evnobex-tb-field");

        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", "evnobex-tb-field-label");
        builder.AddContent(4, label);
        builder.CloseElement();

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "evnobex-tb-field-row");

        builder.OpenElement(7, "input");
        builder.AddAttribute(8, "type", "text");
        builder.AddAttribute(9, "class", "evnobex-tb-text-input evnobex-tb-unit-value");
        builder.AddAttribute(10, "value", numPart);
        builder.AddAttribute(11, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) =>
        {
            // Typed text is stored with the current unit, for example "12" with px gives "12px".
            // As elsewhere, a missing event value falls back to the rendered number.
            string num = e.Value?.ToString() ?? numPart;
            setter(num + unitPart);
        }));
        builder.CloseElement();

        builder.OpenElement(12, "select");
        builder.AddAttribute(13, "class", "evnobex-tb-unit-select");
        builder.AddAttribute(14, "value", unitPart);
        builder.AddAttribute(15, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) =>
        {
            string u = e.Value?.ToString() ?? unitPart;
            setter(numPart + u);
        }));
        foreach (string u in CssUnits)
        {
            builder.OpenElement(16, "option");
            builder.AddAttribute(17, "value", u);
            builder.AddContent(18, u);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>
    /// Scans from the end for the last digit, dot or dash and splits after it. "1.5rem" finds '5'
    /// at index 2, so the result is "1.5" and "rem". "auto" has no such character, giving "0" and
    /// "auto". "12" gives "12" and the default "rem". Blank or whitespace input gives "0" and
    /// "rem".
    /// </summary>
    private static (string num, string unit) SplitValueAndUnit(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return ("0", "rem");
        }

        value = value.Trim();

        // Find the last numeric (digit, dot or dash) character; the unit follows it
        int unitStart = 0;
        for (int i = value.Length - 1; i >= 0; i--)
        {
            char c = value[i];
            if (char.IsDigit(c) || c == '.' || c == '-')
            {
                unitStart = i + 1;
                break;
            }
        }

        // Everything up to the split point is the number, including any non-digit characters
        // before the last numeric one. Only the unit side is trimmed again.
        string num = value[..unitStart];
        string unit = value[unitStart..].Trim();

        if (string.IsNullOrEmpty(num))
        {
            num = "0";
        }

        if (string.IsNullOrEmpty(unit))
        {
            unit = "rem";
        }

        return (num, unit);
    }

    #endregion

    #region Lifecycle & Sidebar

    private void SetSection(string section) => _activeSection = section;

    /// <summary>
    /// Every setter calls this after mutating _config. It copies _framework into the config so both
    /// the generated CSS and the saved JSON carry it. It regenerates the text only when it is not
    /// being hand-edited, so typing in advanced mode is not overwritten. It re-renders before the
    /// await so the form updates without waiting for JS, then restarts the save timer and
    /// re-injects preview CSS.
    /// </summary>
    private async void OnConfigChanged()
    {
        _config.Framework = _framework;
        if (!_cssUserEditing)
        {
            _generatedCss = EvnobexThemeCssGenerator.GenerateCss(_config);
            _cssHighlightDirty = true;
        }
        StateHasChanged();

        // Debounce localStorage sync
        ScheduleAutoSave();

        // Inject per-component CSS as a stylesheet
        await InjectComponentOverrideCss();
    }

    /// <summary>
    /// Builds complete component CSS (from the selected framework's component overrides)
    /// and writes it to a &lt;style&gt; element so it takes precedence over framework CDN CSS.
    /// </summary>
    private async Task InjectComponentOverrideCss()
    {
        // Until the JS module is loaded nothing is injected. Each later config change checks
        // again.
        if (_jsModule == null) return;

        // The CSS is scoped to the root element when the sidebar itself is themed, and to the
        // preview pane otherwise. RootInlineStyle follows the same ThemeSidebar split.
        string previewScope = ThemeSidebar ? _componentId : _previewId;
        string targetId = "#" + previewScope;

        // Build full component CSS (matches the framework's actual styling)
        string componentCss = EvnobexDemoThemes.GetAllComponentsCss(previewScope, _config);

        // Generate component override CSS (from token editor overrides)
        string overrideCss = EvnobexThemeCssGenerator.GenerateComponentOverrideCss(_config, targetId);

        // Combine both into a single style element
        string combinedCss = componentCss + overrideCss;

        // Any failure of the JS call is swallowed, and the method returns normally.
        try
        {
            await _jsModule.InvokeVoidAsync("injectPreviewCss",
                previewScope,
                combinedCss);
        }
        catch { /* JS module not available during prerendering */ }
    }

    /// <summary>
    /// Debounces localStorage persistence of the theme config.
    /// </summary>
    private void ScheduleAutoSave()
    {
        // Each call stops and disposes the pending timer and starts a fresh 500 ms one. Edits at
        // 0, 200 and 400 ms therefore produce a single save at about 900 ms.
        _saveDebounce?.Stop();
        _saveDebounce?.Dispose();
        _saveDebounce = new System.Timers.Timer(500);
        // With AutoReset off, the timer fires once and does not repeat.
        _saveDebounce.AutoReset = false;
        _saveDebounce.Elapsed += async (_, _) =>
        {
            try
            {
                // Elapsed runs on a thread-pool thread, so InvokeAsync moves the work onto the
                // component's dispatcher before it reads _config or uses JS interop. The config is
                // serialized when the timer fires, so the save holds the latest edits.
                await InvokeAsync(async () =>
                {
                    var jsm = await GetJsModule();
                    var json = JsonSerializer.Serialize(_config);
                    await jsm.InvokeVoidAsync("saveThemeConfig", LocalStorageKey, json);
                });
            }
            catch { /* circuit disconnected or component disposed before the save ran */ }
        };
        _saveDebounce.Start();
    }

    private string PreviewInlineVariables => EvnobexThemeCssGenerator.GenerateInlineVariables(_config);

    /// <summary>
    /// For example, Height "600px", Width "100%", no toolbar colours, ThemeSidebar off and
    /// _baseTheme "Light" give "height: 600px; width: 100%;" followed by the two sidebar text
    /// variables. Toolbar variables are added only for non-empty parameters. The theme's inline
    /// variables are added to the root only when ThemeSidebar is on.
    /// </summary>
    private string RootInlineStyle
    {
        get
        {
            var sb = new StringBuilder();
            sb.Append("height: ").Append(Height)
              .Append("; width: ").Append(Width)
              .Append(';');

            if (!string.IsNullOrEmpty(ToolbarBackground))
                sb.Append(" --evnobex-tb-toolbar-bg: ").Append(ToolbarBackground).Append(';');
            if (!string.IsNullOrEmpty(ToolbarTextColor))
                sb.Append(" --evnobex-tb-toolbar-text: ").Append(ToolbarTextColor).Append(';');
            if (!string.IsNullOrEmpty(ToolbarAccentColor))
                sb.Append(" --evnobex-tb-toolbar-accent: ").Append(ToolbarAccentColor).Append(';');

            if (ThemeSidebar)
            {
                sb.Append(' ').Append(PreviewInlineVariables);
            }

            // Sidebar text colour (independent of preview theme)
            var sidebarText = _baseTheme switch
            {
                "Dark" => ("#cdd6f4", "#a6adc8"),
                "Nord" => ("#eceff4", "#d8dee9"),
                _ => ("#212529", "#6c757d"),
            };
            // Item1 of the chosen pair becomes the sidebar text colour and Item2 the muted colour.
            sb.Append(" --evnobex-tb-sidebar-text: ").Append(sidebarText.Item1).Append(';');
            sb.Append(" --evnobex-tb-sidebar-text-muted: ").Append(sidebarText.Item2).Append(';');

            return sb.ToString();
        }
    }

    private async Task OnFrameworkChanged()
    {
        _config.Framework = _framework;
        // OnConfigChanged is async void and is not awaited, so the framework stylesheet load below
        // can start before the preview CSS injection finishes. Unlike the injection,
        // loadFrameworkCss is not wrapped in try, so a JS error reaches the caller.
        OnConfigChanged();

        if (_jsModule != null)
        {
            await _jsModule.InvokeVoidAsync("loadFrameworkCss", _previewId, _framework.ToString());
        }
    }

    private async Task ToggleFullScreen()
    {
        var js = await GetJsModule();

        // Attach the fullscreenchange listener lazily (on first use) so the host
        // element is guaranteed to be wired before we enter full-screen. The JS
        // interop then keeps _isFullScreen synced with the actual browser state,
        // including transitions triggered by the user pressing Escape.
        if (!_fullScreenListenerAttached)
        {
            // One .NET reference is shared with edit mode. ??= creates it on first use only.
            _dotNetRef ??= DotNetObjectReference.Create(this);
            await js.InvokeVoidAsync("addFullScreenListener", _containerRef, _dotNetRef);
            // The flag is set only after the attach call returns, so an attach that throws is
            // attempted again on the next toggle.
            _fullScreenListenerAttached = true;
        }

        // _isFullScreen is not flipped here. It changes only when JS calls OnFullScreenChanged, so
        // this choice uses the last state the browser reported.
        if (_isFullScreen)
        {
            await js.InvokeVoidAsync("exitFullScreen");
        }
        else
        {
            await js.InvokeVoidAsync("enterFullScreen", _containerRef);
        }
    }

    [JSInvokable]
    public async Task OnFullScreenChanged(bool isFullScreen)
    {
        // Stores the browser-reported state, forwards it to the parent through FullScreenChanged,
        // then re-renders so the toolbar reflects it.
        _isFullScreen = isFullScreen;
        await FullScreenChanged.InvokeAsync(isFullScreen);
        StateHasChanged();
    }

    private async Task ToggleEditMode()
    {
        // The flag flips first and the JS calls follow its new value. Turning it on wires edit
        // mode to the preview element with the shared .NET reference. Turning it off tears that
        // down and clears the current selection.
        _editMode = !_editMode;
        var js = await GetJsModule();

        if (_editMode)
        {
            _dotNetRef ??= DotNetObjectReference.Create(this);
            await js.InvokeVoidAsync("initEditMode", _previewId, _dotNetRef);
        }
        else
        {
            await js.InvokeVoidAsync("disposeEditMode", _previewId);
            _selectedComponent = null;
        }
    }

    [JSInvokable]
    public async void OnComponentSelected(string componentName)
    {
        // Called from JS with the picked element's name. StateHasChanged runs before the await, so
        // the sidebar switch is rendered even if the scroll call fails.
        _selectedComponent = componentName;

        // Jump to component theme section so users see per-component overrides
        // for the picked element without having to navigate by hand.
        _activeSection = "component";
        _activeCategory = "component";
        StateHasChanged();

        // In advanced mode, scroll the CSS textarea to the matching section
        if (_advancedMode && _jsModule != null)
        {
            try
            {
                await _jsModule.InvokeVoidAsync("scrollCssToComponent", _cssTextareaId, componentName);
            }
            catch { /* JS module not available during prerendering */ }
        }
    }

    private void ToggleAdvancedMode()
    {
        // Turning advanced mode on clears any stale hand-edit flag and rebuilds the text from the
        // current _config. Turning it off changes nothing else.
        _advancedMode = !_advancedMode;
        if (_advancedMode)
        {
            _cssUserEditing = false;
            _generatedCss = EvnobexThemeCssGenerator.GenerateCss(_config);
            _cssHighlightDirty = true;
        }
    }

    private void OnCssInput()
    {
        // From the first keystroke in the textarea, OnConfigChanged stops replacing _generatedCss.
        // ApplyCssEdits, DiscardCssEdits or re-entering advanced mode clears the flag again.
        _cssUserEditing = true;
    }

    /// <summary>
    /// Parses the edited text into a new config and a new override map, then merges in the
    /// underscore-prefixed override tokens from the old config. After that it swaps in the result
    /// and repeats the regenerate, render, save and inject sequence of OnConfigChanged.
    /// </summary>
    private async Task ApplyCssEdits()
    {
        _cssUserEditing = false;
        try
        {
            var parsed = EvnobexThemeCssGenerator.ParseCssToConfig(_generatedCss);
            var parsedOverrides = EvnobexThemeCssGenerator.ParseComponentOverrides(_generatedCss);

            // Preserve any existing overrides that were set in the token editor
            // (tokens with a leading underscore) alongside new CSS-parsed ones.
            foreach (var kvp in _config.ComponentOverrides)
            {
                string component = kvp.Key;
                foreach (var tokenKvp in kvp.Value)
                {
                    string token = tokenKvp.Key;
                    string value = tokenKvp.Value;
                    // Old tokens beginning with '_' are copied over any parsed value with the same
                    // key, while other old tokens survive only if the parsed text contains them.
                    // For example, an old "button" entry holding "_radius" and "color", with
                    // nothing parsed for "button", ends with only "_radius".
                    if (!token.StartsWith('_')) continue;
                    if (!parsedOverrides.ContainsKey(component))
                        parsedOverrides[component] = [];
                    parsedOverrides[component][token] = value;
                }
            }

            parsed.ComponentOverrides = parsedOverrides;
            // After the swap, _framework and _density are synced from the parsed config before
            // RestorePreviewState runs. The text is then rebuilt from the parsed config, so the
            // textarea shows the generated form rather than the typed one.
            _config = parsed;
            _framework = _config.Framework;
            _density = _config.ComponentBaseStyle;
            RestorePreviewState();
            _generatedCss = EvnobexThemeCssGenerator.GenerateCss(_config);
            _cssHighlightDirty = true;
            StateHasChanged();
            ScheduleAutoSave();
            await InjectComponentOverrideCss();
        }
        catch { /* ignore malformed CSS */ }
    }

    /// <summary>
    /// Drops hand edits by rebuilding the text from the unchanged _config, and lets config changes
    /// update the text again.
    /// </summary>
    private void DiscardCssEdits()
    {
        _cssUserEditing = false;
        _generatedCss = EvnobexThemeCssGenerator.GenerateCss(_config);
        _cssHighlightDirty = true;
    }
    #endregion
}
