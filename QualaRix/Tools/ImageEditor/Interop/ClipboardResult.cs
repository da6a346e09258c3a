namespace Evnobex.Components.Tools;

/// <summary>
/// Pixels copied from a selection into a new browser image: its id, size and canvas position.
/// </summary>
public class ClipboardResult
{
    public string ImageId { get; set; } = "";
    public int Width { get; set; }
    public int Height { get; set; }
    public double X { get; set; }
    public double Y { get; set; }
}
