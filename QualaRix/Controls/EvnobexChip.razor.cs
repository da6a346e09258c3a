/*
 * Code-behind for a Blazor chip whose parent-set parameters drive derived CSS class names and an
 * inline color style. ColorStyle normalizes the Color parameter through ResolveColor and writes it
 * into the properties that suit the current variant. HandleClick toggles Selected and reports it
 * through SelectedChanged before raising OnClick, and HandleClose raises OnClose. Disabled stops
 * both handlers.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Evnobex.Components.Controls;

public partial class EvnobexChip
{
    #region Parameters

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public string Text { get; set; } = "";

    [Parameter]
    public string? Icon { get; set; }

    [Parameter]
    public string? AvatarText { get; set; }

    [Parameter]
    public string? Color { get; set; }

    [Parameter]
    public EvnobexChipVariant Variant { get; set; }

    [Parameter]
    public EvnobexComponentSize Size { get; set; } = EvnobexComponentSize.Medium;

    [Parameter]
    public bool Enabled { get; set; } = true;

    [Parameter]
    public bool Disabled { get; set; } = false;

    [Parameter]
    public bool Closable { get; set; } = false;

    [Parameter]
    public bool Selected { get; set; } = false;

    [Parameter]
    public string CssClass { get; set; } = "";

    [Parameter]
    public EventCallback<bool> SelectedChanged { get; set; }

    [Parameter]
    public EventCallback OnClick { get; set; }

    [Parameter]
    public EventCallback OnClose { get; set; }

    #endregion

    #region CSS classes

    /// <summary>
    /// Medium and any value not listed here fall through to the medium class.
    /// </summary>
    private string SizeCssClass => Size switch
    {
        EvnobexComponentSize.Small => "evnobex-chip-sm",
        EvnobexComponentSize.Large => "evnobex-chip-lg",
        _ => "evnobex-chip-md",
    };

    private string VariantCssClass => Variant switch
    {
        EvnobexChipVariant.Outlined => "evnobex-chip-outlined",
        EvnobexChipVariant.Soft => "evnobex-chip-soft",
        _ => "evnobex-chip-filled",
    };

    private string SelectedCssClass => Selected ? "selected" : "";
    private string DisabledCssClass => Disabled ? "disabled" : "";
    /// <summary>
    /// The chip is marked clickable only when a click or selection callback is bound and the chip
    /// is not disabled.
    /// </summary>
    private string ClickableCssClass => (OnClick.HasDelegate || SelectedChanged.HasDelegate) && !Disabled ? "clickable" : "";

    #endregion

    #region Color helpers

    private string ColorStyle
    {
        get
        {
            // Builds an inline style from the consumer color for the current variant,
            // so the consumer color overrides the component CSS.
            if (string.IsNullOrWhiteSpace(Color))
            {
                return "";
            }

            // A non-blank color that ResolveColor rejects gives an empty style, so the component
            // CSS colors stay in effect.
            var resolved = ResolveColor(Color);
            if (string.IsNullOrEmpty(resolved))
            {
                return "";
            }

            // Contrast text color for filled variant
            var textContrast = "#fff";

            // The soft variant mixes 12% of the color into the background variable, falling back
            // to white when that variable is unset. Any variant value not listed gets no inline
            // style.
            return Variant switch
            {
                EvnobexChipVariant.Filled => $"background-color: {resolved}; border-color: {resolved}; color: {textContrast};",
                EvnobexChipVariant.Outlined => $"border-color: {resolved}; color: {resolved};",
                EvnobexChipVariant.Soft => $"background-color: color-mix(in srgb, {resolved} 12%, var(--evnobex-color-bg, #fff)); color: {resolved};",
                _ => ""
            };
        }
    }

    private static string? ResolveColor(string input)
    {
        if (string.IsNullOrWhiteSpace(input))
            return null;

        var c = input.Trim();

        // 3 or 6 digit hex
        if (c.StartsWith('#'))
        {
            var hex = c.ToLowerInvariant();
            // The color is lowercased before the length check, so "#ABC" becomes "#abc" and then
            // "#aabbcc". Other lengths, such as "#abcd", fail the length test below and continue
            // to the later checks.
            if (hex.Length == 4)
            {
                // expand #abc → #aabbcc
                hex = $"#{hex[1]}{hex[1]}{hex[2]}{hex[2]}{hex[3]}{hex[3]}";
            }
            if (hex.Length == 7 && System.Text.RegularExpressions.Regex.IsMatch(hex, "^#[0-9a-f]{6}$"))
            {
                return hex;
            }
        }

        // rgb(...)
        if (c.StartsWith("rgb(", StringComparison.OrdinalIgnoreCase))
        {
            // Any rgb( value is passed through as written, without checking what is inside the
            // parentheses.
            return c;
        }

        // Named colors (Drawing.Color / KnownColor parseable)
        if (Enum.TryParse<System.Drawing.KnownColor>(c, ignoreCase: true, out var known))
        {
            // Named colors are turned into rgb() form, so "red" becomes "rgb(255,0,0)".
            var rgb = System.Drawing.Color.FromKnownColor(known);
            return $"rgb({rgb.R},{rgb.G},{rgb.B})";
        }

        return null;
    }

    #endregion

    #region Event handlers

    private async Task HandleClick()
    {
        if (Disabled)
        {
            return;
        }

        if (SelectedChanged.HasDelegate)
        {
            // Selected is flipped locally before notifying, and the selection callback runs before
            // OnClick, so OnClick handlers see the new state.
            Selected = !Selected;
            await SelectedChanged.InvokeAsync(Selected);
        }

        if (OnClick.HasDelegate)
        {
            await OnClick.InvokeAsync();
        }
    }

    private async Task HandleClose()
    {
        if (Disabled)
        {
            return;
        }

        // OnClose is invoked whether or not a handler is bound.
        await OnClose.InvokeAsync();
    }

    #endregion
}
