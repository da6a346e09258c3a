namespace Evnobex.Components.Tools;

/// <summary>
/// A shadow of the layer's content, offset and blurred.
/// </summary>
public class DropShadowEffect
{
    public bool Enabled { get; set; }
    public string Color { get; set; } = "#000000";
    public double OffsetX { get; set; } = 4;
    public double OffsetY { get; set; } = 4;
    public double Blur { get; set; } = 8;
    public double Spread { get; set; }
}
