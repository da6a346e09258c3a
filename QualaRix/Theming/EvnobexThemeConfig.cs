/*
 * Holds a theme as plain settings: a framework choice, a name, a base style, three groups of CSS
 * values and a map of per-component overrides. Each group starts as a new instance with its own
 * defaults, so a freshly created config is complete without further setup. All values are kept as
 * raw CSS text and none is checked here, so a malformed value passes through unchanged.
 */
using System.Collections.Generic;

namespace Evnobex.Components.Theming;

public class EvnobexThemeConfig
{
    /// <summary>
    /// Has no initializer, so it holds the enum's zero value until set.
    /// </summary>
    public EvnobexCssFramework Framework { get; set; }
    public string ThemeName { get; set; } = "Custom Theme";
    public EvnobexComponentBaseStyle ComponentBaseStyle { get; set; } = EvnobexComponentBaseStyle.Default;
    
    /// <summary>
    /// A caller-built instance still gets the defaults for any member it leaves unset, because each
    /// property has its own initializer.
    /// </summary>
    public EvnobexThemeColors Colors { get; set; } = new();
    public EvnobexThemeMetrics Metrics { get; set; } = new();
    public EvnobexThemeTypography Typography { get; set; } = new();
    
    // Granular component overrides
    // e.g., ComponentOverrides["EvnobexButton"] = new() { { "Border", "2px solid blue" } }
    public Dictionary<string, Dictionary<string, string?>> ComponentOverrides { get; set; } = new();
}

public class EvnobexThemeColors
{
    public string Primary { get; set; } = "#0d6efd";
    public string Secondary { get; set; } = "#6c757d";
    public string Success { get; set; } = "#198754";
    public string Danger { get; set; } = "#dc3545";
    public string Warning { get; set; } = "#ffc107";
    public string Info { get; set; } = "#0dcaf0";

    public string TextColor { get; set; } = "#212529";
    public string TextMuted { get; set; } = "#6c757d";

    /// <summary>
    /// Unlike the other colors, these three are nullable, so a caller may clear them instead of
    /// supplying a color.
    /// </summary>
    public string? Background { get; set; } = "#ffffff";
    public string? Border { get; set; } = "#ced4da";
    public string? BorderFocus { get; set; } = "#80bdff";
    public string DisabledBg { get; set; } = "#e9ecef";
    public string TrackBg { get; set; } = "#e9ecef";
    public string BodyBg { get; set; } = "#ffffff";
    public string BodyColor { get; set; } = "#212529";
    /// <summary>
    /// A full rgba() expression rather than a hex color, so the focus shadow can be
    /// semi-transparent.
    /// </summary>
    public string FocusShadow { get; set; } = "rgba(13,110,253,0.25)";
    public string HoverBg { get; set; } = "#f0f0f0";
    public string SelectedBg { get; set; } = "#e7f1ff";
    public string ActiveBg { get; set; } = "#d4e4fc";
    public string PrimaryHover { get; set; } = "#0b5ed7";
    public string BgLight { get; set; } = "#f8f9fa";
    public string DangerBg { get; set; } = "#fde8ea";
    public string DisabledText { get; set; } = "#d3d3d3";
}

public class EvnobexThemeMetrics
{
    public string BorderRadius { get; set; } = "0.25rem";
    /// <summary>
    /// A very large pixel radius, so corners round fully whatever the element's height.
    /// </summary>
    public string BorderRadiusPill { get; set; } = "9999px";
    public string TransitionSpeed { get; set; } = "0.15s";
    public string FocusRingWidth { get; set; } = "0.2rem";
    public string PaddingY { get; set; } = "0.5rem";
    public string PaddingX { get; set; } = "0.75rem";
    /// <summary>
    /// Two comma-separated layers in one box-shadow value.
    /// </summary>
    public string ShadowPopup { get; set; } = "0 4px 16px rgba(0, 0, 0, 0.12), 0 2px 4px rgba(0, 0, 0, 0.08)";
}

public class EvnobexThemeTypography
{
    /// <summary>
    /// The CSS keyword inherit takes the font from the surrounding element instead of naming one.
    /// </summary>
    public string FontFamily { get; set; } = "inherit";
    public string FontSizeSm { get; set; } = "0.8rem";
    public string FontSizeMd { get; set; } = "0.9rem";
    public string FontSizeLg { get; set; } = "1.05rem";
    public string FontWeightNormal { get; set; } = "400";
    public string FontWeightBold { get; set; } = "600";
}
