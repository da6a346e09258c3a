namespace Evnobex.Components.Tools;

/// <summary>
/// A ruler guide at a canvas position: a horizontal guide at a y, a vertical one at an x.
/// </summary>
public class EditorGuide
{
    public bool IsHorizontal { get; set; }
    public double Position { get; set; }
    public string Color { get; set; } = "#00bcd4";
}
