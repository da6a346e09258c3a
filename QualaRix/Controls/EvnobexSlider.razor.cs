using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;

using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Evnobex.Components.Controls
{
	public partial class EvnobexSlider : ComponentBase
	{
		[Parameter]
    public bool Enabled { get; set; } = true;
    
    [Parameter]
    public string Label { get; set; }

    [Parameter]
    public double Value { get; set; } = 0;

    [Parameter]
    public EventCallback<double> ValueChanged { get; set; }

		[Parameter]
    public EventCallback<double> OnValueChanged { get; set; }

    [Parameter]
    public bool Range { get; set; } = false;

    [Parameter]
    public double ValueLow { get; set; } = 0;

    [Parameter]
    public EventCallback<double> ValueLowChanged { get; set; }

    [Parameter]
    public EventCallback<double> OnValueLowChanged { get; set; }

    [Parameter]
    public double ValueHigh { get; set; } = 100;

    [Parameter]
    public EventCallback<double> ValueHighChanged { get; set; }

    [Parameter]
    public EventCallback<double> OnValueHighChanged { get; set; }

    [Parameter]
    public double MinGap { get; set; } = 0;

    [Parameter]
    public string? ColorLow { get; set; }

    [Parameter]
    public string? ColorHigh { get; set; }

    [Parameter]
    public string? LabelLow { get; set; }

    [Parameter]
    public string? LabelHigh { get; set; }

    [Parameter]
    public double Min { get; set; } = 0;

    [Parameter]
    public double Max { get; set; } = 100;

    [Parameter]
    public double Step { get; set; } = 1;

    [Parameter]
    public bool ShowLabels { get; set; } = true;

    [Parameter]
    public bool ShowValue { get; set; } = true;

    [Parameter]
    public bool ShowTicks { get; set; } = false;

    [Parameter]
    public bool Disabled { get; set; } = false;

    [Parameter]
    public string ValueFormat { get; set; } = "0";

    [Parameter]
    public EvnobexComponentSize Size { get; set; } = EvnobexComponentSize.Medium;

    [Parameter]
    public string CssClass { get; set; } = "";

    /// <summary>
    /// Optional accent color painted into the component via the
    /// <c>--evnobex-slider-accent</c> CSS variable. Accepts any valid CSS
    /// color (hex, <c>rgb()</c>, or named CSS color like <c>blue</c> /
    /// <c>tomato</c>). Leaving this null preserves the default theme
    /// primary color via the CSS fallback chain.
    /// </summary>
    [Parameter]
    public string? Color { get; set; }

    /// <summary>
    /// Any other enum value falls back to the medium class.
    /// </summary>
    private string SizeCssClass => Size switch
    {
        EvnobexComponentSize.Small => "evnobex-slider-sm",
        EvnobexComponentSize.Medium => "evnobex-slider-md",
        EvnobexComponentSize.Large => "evnobex-slider-lg",
        _ => "evnobex-slider-md"
    };

    private string DisabledCssClass => Disabled ? "disabled" : "";

    // Clamped low thumb value: never crosses ValueHigh (respecting MinGap) and
    // never escapes the Min/Max bounds. Computed live from both source props so
    // a parent-driven change to either is reflected without a stale cached field.
    private double EffectiveValueLow
    {
        get
        {
            var ceiling = ValueHigh - MinGap;
            // Math.Clamp throws when its lower bound exceeds its upper, so the ceiling is raised
            // to at least Min. With Min 0, ValueHigh 5 and MinGap 10, the ceiling is -5, so the
            // low value becomes 0. The outer clamp covers a ceiling above Max.
            return Math.Clamp(Math.Clamp(ValueLow, Min, Math.Max(Min, ceiling)), Min, Max);
        }
    }

    // Clamped high thumb value: never falls below ValueLow (respecting MinGap)
    // and never escapes Min/Max. Kept separate from EffectiveValueLow so each
    // thumb clamps to its own bound rather than sharing one adjustment.
    private double EffectiveValueHigh
    {
        get
        {
            // The floor is built from the already clamped low value, not raw ValueLow, so both
            // thumbs keep the same gap on screen.
            var floor = EffectiveValueLow + MinGap;
            // The floor is capped at Max so the clamp bounds never invert. With Max 100, low 95
            // and MinGap 10, the floor of 105 becomes 100, so the gap can shrink at the top end.
            return Math.Clamp(Math.Clamp(ValueHigh, Math.Min(Max, floor), Max), Min, Max);
        }
    }

    private double FillPercent
    {
        get
        {
            // Guards against dividing by zero when Max equals Min, and against a reversed range.
            // With Min 0, Max 200 and Value 50, the result is 25.
            if (Max <= Min)
                return 0;
            return Math.Clamp((Value - Min) / (Max - Min) * 100.0, 0, 100);
        }
    }

    private double FillPercentLow => PercentOf(EffectiveValueLow);
    private double FillPercentHigh => PercentOf(EffectiveValueHigh);

    private double PercentOf(double v)
    {
        // Same guard as FillPercent. Both range thumbs and the fill div share this mapping, so
        // they stay aligned.
        if (Max <= Min)
            return 0;
        return Math.Clamp((v - Min) / (Max - Min) * 100.0, 0, 100);
    }

    // Emits per-side thumb colors (Range mode) or a single accent (Range mode
    // off) as CSS custom props on the root. Isolation via custom properties
    // keeps the runnable-track rules shared across the two stacked inputs in
    // Range mode while still letting each thumb wear its own color — a raw
    // `color:` on one input would bleed onto the other.
    private string RootStyle
    {
        get
        {
            var parts = new List<string>();
            if (Range)
            {
                var low = ResolveCssColor(ColorLow);
                if (!string.IsNullOrEmpty(low))
                    parts.Add($"--evnobex-slider-thumb-low: {low}");
                var high = ResolveCssColor(ColorHigh);
                if (!string.IsNullOrEmpty(high))
                    parts.Add($"--evnobex-slider-thumb-high: {high}");
            }
            else
            {
                var color = ResolveCssColor(Color);
                if (!string.IsNullOrEmpty(color))
                    parts.Add($"--evnobex-slider-accent: {color}");
            }
            // Returns an empty string when no colour resolves, which leaves the CSS fallbacks in
            // effect.
            return string.Join("; ", parts);
        }
    }

    // Inline color for the per-side value badge. Scoped to the element it's
    // attached to, so it doesn't leak onto the other side or the thumb.
    private string LowValueColorStyle
    {
        get
        {
            var c = Range ? ResolveCssColor(ColorLow) : null;
            return string.IsNullOrEmpty(c) ? "" : $"color: {c}; font-weight: 600;";
        }
    }

    private string HighValueColorStyle
    {
        get
        {
            var c = Range ? ResolveCssColor(ColorHigh) : null;
            return string.IsNullOrEmpty(c) ? "" : $"color: {c}; font-weight: 600;";
        }
    }

    // Accepts anything a consumer might naturally pass and rewrites it to a
    // CSS color string the browser will accept. Hex colors are lowercased,
    // with #rgb expanded to #rrggbb; rgb()/rgba() ride through unchanged.
    // Named CSS colors (blue, tomato, ...) are resolved through
    // System.Drawing.KnownColor so we emit "rgb(r,g,b)" instead of "blue".
    // Anything else resolves to an empty string.
    private static string ResolveCssColor(string? color)
    {
        if (string.IsNullOrWhiteSpace(color))
            return "";

        var trimmed = color.Trim();

        if (trimmed.StartsWith('#'))
        {
            var hex = trimmed.ToLowerInvariant();
            // Expands "#abc" to "#aabbcc".
            if (hex.Length == 4)
                hex = $"#{hex[1]}{hex[1]}{hex[2]}{hex[2]}{hex[3]}{hex[3]}";
            // Only six hex digits are returned here. Other hex forms fall through to the checks
            // below.
            if (hex.Length == 7 && Regex.IsMatch(hex, "^#[0-9a-f]{6}$"))
                return hex;
        }

        if (trimmed.StartsWith("rgb(", StringComparison.OrdinalIgnoreCase) ||
            trimmed.StartsWith("rgba(", StringComparison.OrdinalIgnoreCase))
        {
            return trimmed;
        }

        // Names match without regard to case. The result keeps only the RGB channels, so "blue"
        // becomes "rgb(0,0,255)".
        if (Enum.TryParse<KnownColor>(trimmed, ignoreCase: true, out var known))
        {
            var c = System.Drawing.Color.FromKnownColor(known);
            return $"rgb({c.R},{c.G},{c.B})";
        }

        return "";
    }

    private async Task HandleInput(ChangeEventArgs e)
    {
	    // Input that cannot be parsed is ignored and Value keeps its last good value.
	    if (Disabled)
		    return;
        // The browser sends range values with a '.' decimal point, so parsing uses the invariant
        // culture rather than the user's culture.
        if (double.TryParse(
            e.Value?.ToString(),
            NumberStyles.Float,
            CultureInfo.InvariantCulture,
            out var parsed))
        {
            // Value is set before either callback runs, so both see the new value. The binding
            // callback runs before the notification one.
            Value = parsed;
            await ValueChanged.InvokeAsync(Value);
            await OnValueChanged.InvokeAsync(Value);
        }
    }

    // Low thumb write path. Clamps parsed input against ValueHigh - MinGap so
    // the slider can't be dragged past the gap constraint; the effective value
    // also layers on a second clamp at render time for defense-in-depth against
    // parent-driven updates that bypass this handler.
    private async Task HandleLowInput(ChangeEventArgs e)
    {
	    if (Disabled)
		    return;
        if (!double.TryParse(
            e.Value?.ToString(),
            NumberStyles.Float,
            CultureInfo.InvariantCulture,
            out var parsed))
            return;

        // The ceiling comes from raw ValueHigh. With ValueHigh 60 and MinGap 10, dragging the low
        // thumb to 70 stores 50.
        var ceiling = ValueHigh - MinGap;
        // The upper bound is raised to at least Min so Math.Clamp cannot throw. The bound against
        // Max is applied by EffectiveValueLow at render time.
        ValueLow = Math.Clamp(parsed, Min, Math.Max(Min, ceiling));
        await ValueLowChanged.InvokeAsync(ValueLow);
        await OnValueLowChanged.InvokeAsync(ValueLow);
    }

    // High thumb write path. Mirrors HandleLowInput against the floor instead
    // of the ceiling.
    private async Task HandleHighInput(ChangeEventArgs e)
    {
	    if (Disabled)
		    return;
        if (!double.TryParse(
            e.Value?.ToString(),
            NumberStyles.Float,
            CultureInfo.InvariantCulture,
            out var parsed))
            return;

        // The floor comes from raw ValueLow. With ValueLow 40 and MinGap 10, dragging the high
        // thumb to 45 stores 50.
        var floor = ValueLow + MinGap;
        // The floor is capped at Max so the clamp bounds never invert.
        ValueHigh = Math.Clamp(parsed, Math.Min(Max, floor), Max);
        await ValueHighChanged.InvokeAsync(ValueHigh);
        await OnValueHighChanged.InvokeAsync(ValueHigh);
    }
	}
}
