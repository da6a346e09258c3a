namespace Evnobex.Components.Tools;

/// <summary>A colour theme for page content; every colour is a CSS value.</summary>
public class LandingPageContentTheme
{
    public string Id { get; set; } = "";
    public string Primary { get; set; } = "";
    public string TextColor { get; set; } = "";
    public string TextMuted { get; set; } = "";
    public string Background { get; set; } = "";
    public string Surface { get; set; } = "";
    public string Border { get; set; } = "";
    public string HoverBg { get; set; } = "";
    /// <summary>CSS added after the theme's variables.</summary>
    public string? CustomCss { get; set; }
}
