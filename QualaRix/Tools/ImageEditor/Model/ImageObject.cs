namespace Evnobex.Components.Tools;

/// <summary>
/// A bitmap registered in the browser under <see cref="ImageId"/>, drawn into the object's box.
/// </summary>
public class ImageObject : EditorObject
{
    public override string ObjectType => "image";
    public string ImageId { get; set; } = "";
    public int SourceWidth { get; set; }
    public int SourceHeight { get; set; }
    public CropRect? Crop { get; set; }
    public double Brightness { get; set; }
    public double Contrast { get; set; }
    public double Saturation { get; set; }
    public bool FlipH { get; set; }
    public bool FlipV { get; set; }
}
