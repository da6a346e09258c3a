namespace Evnobex.Components.Theming;

/// <summary>
/// Predefined style presets for EVNOBEX components.
/// </summary>
public static class EvnobexComponentBaseStylePresets
{
    /// <summary>
    /// Gets the theme metrics for a given component style.
    /// </summary>
    public static EvnobexThemeMetrics GetMetrics(EvnobexComponentBaseStyle style) => style switch
    {
        EvnobexComponentBaseStyle.Compact => new EvnobexThemeMetrics
        {
            PaddingY = "0.3rem",
            PaddingX = "0.5rem",
            BorderRadius = "0.2rem",
            FocusRingWidth = "0.15rem",
            TransitionSpeed = "0.12s",
            ShadowPopup = "0 2px 8px rgba(0, 0, 0, 0.10), 0 1px 2px rgba(0, 0, 0, 0.06)"
        },
        EvnobexComponentBaseStyle.Comfortable => new EvnobexThemeMetrics
        {
            PaddingY = "0.625rem",
            PaddingX = "1rem",
            BorderRadius = "0.375rem",
            FocusRingWidth = "0.25rem",
            TransitionSpeed = "0.2s",
            ShadowPopup = "0 6px 24px rgba(0, 0, 0, 0.14), 0 3px 6px rgba(0, 0, 0, 0.10)"
        },
        EvnobexComponentBaseStyle.Spacious => new EvnobexThemeMetrics
        {
            PaddingY = "0.9rem",
            PaddingX = "1.5rem",
            BorderRadius = "0.625rem",
            FocusRingWidth = "0.3rem",
            TransitionSpeed = "0.25s",
            ShadowPopup = "0 10px 32px rgba(0, 0, 0, 0.18), 0 4px 10px rgba(0, 0, 0, 0.12)"
        },
        _ => new EvnobexThemeMetrics()
    };

    /// <summary>
    /// Gets the theme typography for a given component style.
    /// </summary>
    public static EvnobexThemeTypography GetTypography(EvnobexComponentBaseStyle style) => style switch
    {
        EvnobexComponentBaseStyle.Compact => new EvnobexThemeTypography
        {
            FontSizeSm = "0.75rem",
            FontSizeMd = "0.825rem",
            FontSizeLg = "0.95rem"
        },
        EvnobexComponentBaseStyle.Comfortable => new EvnobexThemeTypography
        {
            FontSizeSm = "0.85rem",
            FontSizeMd = "0.95rem",
            FontSizeLg = "1.125rem"
        },
        EvnobexComponentBaseStyle.Spacious => new EvnobexThemeTypography
        {
            FontSizeSm = "0.95rem",
            FontSizeMd = "1.0625rem",
            FontSizeLg = "1.25rem"
        },
        _ => new EvnobexThemeTypography()
    };

    /// <summary>
    /// Generates CSS variables for a component style.
    /// </summary>
    public static string GenerateCssVariables(EvnobexComponentBaseStyle style)
    {
        // Default writes no variables at all, leaving whatever :root values are already in effect
        // untouched.
        if (style == EvnobexComponentBaseStyle.Default)
            return "";

        // Metrics and typography come from the same style, so all nine variables always describe
        // one preset.
        var metrics = GetMetrics(style);
        var typography = GetTypography(style);

        // Doubled braces in this interpolated verbatim string emit literal { and }. Values are
        // inserted as raw CSS text, so each preset value must already be a valid CSS length, time
        // or shadow. For Compact, the padding line becomes "--evnobex-padding-y: 0.3rem;". Any
        // style value that reaches GetMetrics or GetTypography's default arm yields a
        // property-less object, whose values then fill these variables.
        return $@":root {{
    --evnobex-padding-y: {metrics.PaddingY};
    --evnobex-padding-x: {metrics.PaddingX};
    --evnobex-border-radius: {metrics.BorderRadius};
    --evnobex-focus-ring-width: {metrics.FocusRingWidth};
    --evnobex-transition-speed: {metrics.TransitionSpeed};
    --evnobex-shadow-popup: {metrics.ShadowPopup};
    --evnobex-font-size-sm: {typography.FontSizeSm};
    --evnobex-font-size-md: {typography.FontSizeMd};
    --evnobex-font-size-lg: {typography.FontSizeLg};
}}";
    }
}
