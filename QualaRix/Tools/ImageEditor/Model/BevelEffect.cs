namespace Evnobex.Components.Tools;

/// <summary>
/// A bevel lit from an angle in degrees.
/// </summary>
public class BevelEffect
{
    public bool Enabled { get; set; }
    public double Depth { get; set; } = 3;
    public double Angle { get; set; } = 120;
    public double Softness { get; set; } = 2;
    public string HighlightColor { get; set; } = "#ffffff";
    public string ShadowColor { get; set; } = "#000000";
}
