namespace Evnobex.Components.Tools;

/// <summary>
/// The image the browser made of a layer after erasing: its new image id and where it goes on the canvas.
/// </summary>
public class EraserResult
{
    public double X { get; set; }
    public double Y { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
    public string ImageId { get; set; } = "";
}
