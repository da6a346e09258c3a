namespace Evnobex.Components.Tools;

/// <summary>
/// A glow inside the edges of the layer's content; opacity 0–1.
/// </summary>
public class InnerGlowEffect
{
    public bool Enabled { get; set; }
    public string Color { get; set; } = "#ffffff";
    public double Size { get; set; } = 10;
    public double Opacity { get; set; } = 0.75;
}
