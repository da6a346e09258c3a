namespace Evnobex.Components.Tools;

/// <summary>
/// The image the browser made of a cut or combined shape: its image id, place on the canvas and pixel size.
/// </summary>
public class ClipResult
{
    public double X { get; set; }
    public double Y { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
    public string ImageId { get; set; } = "";
    public int SourceWidth { get; set; }
    public int SourceHeight { get; set; }
}
