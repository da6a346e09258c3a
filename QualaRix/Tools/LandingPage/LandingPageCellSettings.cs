namespace Evnobex.Components.Tools;

/// <summary>Layout and colour of one grid cell; empty values are left out of the style.</summary>
public class LandingPageCellSettings
{
    public string Display { get; set; } = "";
    public string JustifyContent { get; set; } = "";
    public string BackgroundColor { get; set; } = "";
}
