/*
 * Keeps the selected colour as integer channels _r, _g, _b plus _alpha, and rebuilds them from
 * Value on every parameter set. All input paths (hex text, palette, eye dropper) go through
 * SetFromText and TryParse, then EmitAsync writes Value back as hex, or as rgba when the colour is
 * translucent, and raises ValueChanged. The JS module is loaded only on the first render when
 * ShowEyeDropper is set, and it is released in DisposeAsync. The popup's open state is purely
 * local and is toggled by the swatch, Escape and the close handler.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Evnobex.Components.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Evnobex.Components.Controls;

/// <summary>
/// A colour swatch that opens a popup to pick a colour: the browser's colour input, a hex input, an
/// optional opacity slider, a palette and the browser's eye dropper. The value is <c>#rrggbb</c>, or
/// <c>rgba(r, g, b, a)</c> when the opacity is below 100%.
/// </summary>
public partial class EvnobexColorSelector : ComponentBase, IAsyncDisposable
{
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;

    /// <summary>The colour: <c>#rgb</c>, <c>#rrggbb</c>, <c>#rrggbbaa</c>, <c>rgb()</c> or <c>rgba()</c>.</summary>
    [Parameter] public string Value { get; set; } = "#000000";
    [Parameter] public EventCallback<string> ValueChanged { get; set; }
    [Parameter] public EvnobexComponentSize Size { get; set; } = EvnobexComponentSize.Medium;
    [Parameter] public bool ShowPalette { get; set; } = true;
    [Parameter] public bool ShowAlpha { get; set; }
    /// <summary>Shows the eye dropper button where the browser has the EyeDropper API.</summary>
    [Parameter] public bool ShowEyeDropper { get; set; }
    /// <summary>Shows the hex text input.</summary>
    [Parameter] public bool ShowColorInputs { get; set; } = true;
    /// <summary>The palette's colours; null for the built-in palette.</summary>
    [Parameter] public IReadOnlyList<string>? PaletteColors { get; set; }
    [Parameter] public string CssClass { get; set; } = "";
    [Parameter] public bool Disabled { get; set; }

    [CascadingParameter] public EvnobexRootComponentBase? EvnobexAppState { get; set; }
    [CascadingParameter] public EvnobexCultureState? CultureState { get; set; }

    /// <summary>
    /// Looks a key up in the cascaded culture state first, then the app state, and uses the
    /// fallback text when both give null or are absent.
    /// </summary>
    private string L(string key, string fallback) => CultureState?.T(key) ?? EvnobexAppState?.T(key) ?? fallback;

    private static readonly string[] DefaultPalette =
    [
        "#000000", "#495057", "#adb5bd", "#ffffff", "#dc3545", "#fd7e14", "#ffc107", "#198754",
        "#20c997", "#0dcaf0", "#0d6efd", "#6610f2", "#6f42c1", "#d63384", "#795548", "#607d8b",
    ];

    /// <summary>
    /// Stays null unless the eye dropper was requested and the import worked, and PickFromScreen
    /// checks for this.
    /// </summary>
    private IJSObjectReference? _jsModule;
    private bool _isOpen;
    private bool _eyeDropperSupported;
    /// <summary>
    /// The working colour, kept between renders so slider and hex edits change it without parsing
    /// Value each time.
    /// </summary>
    private int _r, _g, _b;
    private double _alpha = 1;

    private IReadOnlyList<string> Palette => PaletteColors ?? DefaultPalette;
    /// <summary>
    /// Formats each channel as two lower-case hex digits, so (255, 128, 0) gives "#ff8000".
    /// </summary>
    private string Hex => $"#{_r:x2}{_g:x2}{_b:x2}";

    // Bound with @bind so that a render arriving while the user drags does not move the input back.
    private int AlphaPercent
    {
        // An alpha of 0.457 shows as 46.
        get => (int)Math.Round(_alpha * 100);
        // Out-of-range input is clamped, so 150 gives an alpha of 1.0 and -5 gives 0.
        set => _alpha = Math.Clamp(value, 0, 100) / 100.0;
    }

    /// <summary>The colour input keeps the opacity.</summary>
    private string NativeHex
    {
        get => Hex;
        set
        {
            // The parsed alpha is discarded through the out _ slot, so only the three colour
            // channels change. Text that does not parse leaves them as they were.
            if (TryParse(value, out var r, out var g, out var b, out _)) (_r, _g, _b) = (r, g, b);
        }
    }

    private string SizeCssClass => Size switch
    {
        EvnobexComponentSize.Small => "evnobex-color-selector-sm",
        EvnobexComponentSize.Large => "evnobex-color-selector-lg",
        _ => "evnobex-color-selector-md",
    };

    protected override void OnParametersSet()
    {
        // A Value that does not parse leaves the previous channels in place, rather than resetting
        // them to black.
        if (TryParse(Value, out var r, out var g, out var b, out var a))
            (_r, _g, _b, _alpha) = (r, g, b, a);
    }

    /// <summary>
    /// Runs only once, on the first render, because JS interop is not available before the
    /// component has rendered.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender && ShowEyeDropper)
        {
            try
            {
                _jsModule = await JSRuntime.InvokeAsync<IJSObjectReference>("import", "./_content/QualaRix/js/evnobexColorSelector.js");
                _eyeDropperSupported = await _jsModule.InvokeAsync<bool>("isEyeDropperSupported");
            }
            catch { /* no JS (prerendering); the eye dropper stays hidden */ }
        }
    }

    private void TogglePopup()
    {
        // A disabled selector never opens, but it can still be closed.
        if (!Disabled) _isOpen = !_isOpen;
    }

    private void ClosePopup() => _isOpen = false;

    private void HandleKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Escape") _isOpen = false;
    }

    /// <summary>Text that does not parse as a colour is ignored.</summary>
    private Task OnHexChange(ChangeEventArgs e)
    {
        var text = e.Value?.ToString()?.Trim() ?? "";
        // Adds the missing "#" to bare hex such as "ff8000". Text containing "(" is left unchanged
        // so rgb() and rgba() still parse. Empty text stays empty and fails in TryParse.
        if (text.Length > 0 && text[0] != '#' && !text.Contains('(')) text = "#" + text;
        return SetFromText(text, keepAlpha: false);
    }

    private Task SelectPalette(string color) => SetFromText(color, keepAlpha: false);

    private async Task PickFromScreen()
    {
        // Nothing happens when the module failed to load or was never requested.
        if (_jsModule is null) return;
        var picked = await _jsModule.InvokeAsync<string?>("pickColor");
        // keepAlpha is true, so a colour picked from the screen takes the current opacity rather
        // than the opaque alpha that TryParse returns.
        if (picked is not null) await SetFromText(picked, keepAlpha: true);
    }

    private Task SetFromText(string? text, bool keepAlpha)
    {
        // Unparseable text changes nothing and raises no ValueChanged.
        if (!TryParse(text, out var r, out var g, out var b, out var a)) return Task.CompletedTask;
        (_r, _g, _b) = (r, g, b);
        if (!keepAlpha) _alpha = a;
        return EmitAsync();
    }

    private Task EmitAsync()
    {
        // Value is set locally before the callback so the component is correct even without a
        // bound parent. With alpha 0.456 and channels (255, 128, 0) this gives "rgba(255, 128, 0,
        // 0.46)". InvariantCulture keeps the decimal point a "." in every locale.
        Value = _alpha >= 1
            ? Hex
            : string.Create(CultureInfo.InvariantCulture, $"rgba({_r}, {_g}, {_b}, {Math.Round(_alpha, 2)})");
        return ValueChanged.InvokeAsync(Value);
    }

    private static bool TryParse(string? text, out int r, out int g, out int b, out double a)
    {
        (r, g, b, a) = (0, 0, 0, 1);
        if (string.IsNullOrWhiteSpace(text)) return false;
        text = text.Trim();

        var hex = HexPattern.Match(text);
        if (hex.Success)
        {
            var digits = hex.Groups[1].Value;
            // #rgb and #rgba double each digit.
            if (digits.Length <= 4) digits = string.Concat(digits.Select(d => $"{d}{d}"));
            r = Convert.ToInt32(digits[..2], 16);
            g = Convert.ToInt32(digits[2..4], 16);
            b = Convert.ToInt32(digits[4..6], 16);
            if (digits.Length == 8) a = Convert.ToInt32(digits[6..8], 16) / 255.0;
            return true;
        }

        var rgb = RgbPattern.Match(text);
        if (!rgb.Success) return false;
        // Up to three digits are matched, so values are clamped. rgb(300, 0, 0) gives r = 255.
        r = Math.Clamp(int.Parse(rgb.Groups[1].Value, CultureInfo.InvariantCulture), 0, 255);
        g = Math.Clamp(int.Parse(rgb.Groups[2].Value, CultureInfo.InvariantCulture), 0, 255);
        b = Math.Clamp(int.Parse(rgb.Groups[3].Value, CultureInfo.InvariantCulture), 0, 255);
        if (rgb.Groups[4].Success) a = Math.Clamp(double.Parse(rgb.Groups[4].Value, CultureInfo.InvariantCulture), 0, 1);
        return true;
    }

    /// <summary>
    /// Accepts 3, 4, 6 or 8 hex digits. Five or seven digits fail to match.
    /// </summary>
    private static readonly Regex HexPattern = new(@"^#([0-9a-fA-F]{3,4}|[0-9a-fA-F]{6}|[0-9a-fA-F]{8})$", RegexOptions.Compiled);
    /// <summary>
    /// rgb( and rgba( both accept an optional fourth alpha value. The colour channels must be whole
    /// numbers.
    /// </summary>
    private static readonly Regex RgbPattern = new(@"^rgba?\(\s*(\d{1,3})\s*,\s*(\d{1,3})\s*,\s*(\d{1,3})\s*(?:,\s*([\d.]+)\s*)?\)$", RegexOptions.Compiled);

    public async ValueTask DisposeAsync()
    {
        if (_jsModule is not null)
        {
            // The circuit may already be gone at disposal, and disposing the module then throws
            // JSDisconnectedException, which is swallowed.
            try { await _jsModule.DisposeAsync(); }
            catch (JSDisconnectedException) { }
        }
    }
}
