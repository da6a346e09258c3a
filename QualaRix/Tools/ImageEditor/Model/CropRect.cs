namespace Evnobex.Components.Tools;

/// <summary>
/// The part of an image's source pixels that an <see cref="ImageObject"/> shows.
/// </summary>
public class CropRect
{
    public double X { get; set; }
    public double Y { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
}
