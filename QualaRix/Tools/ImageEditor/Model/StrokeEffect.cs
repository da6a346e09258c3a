namespace Evnobex.Components.Tools;

/// <summary>
/// An outline around the layer's content; position "outside", "inside" or "center", opacity 0–1.
/// </summary>
public class StrokeEffect
{
    public bool Enabled { get; set; }
    public string Color { get; set; } = "#000000";
    public double Width { get; set; } = 2;
    public string Position { get; set; } = "outside";
    public double Opacity { get; set; } = 1.0;
}
