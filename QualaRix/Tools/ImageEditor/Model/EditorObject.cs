namespace Evnobex.Components.Tools;

/// <summary>
/// An object on a layer: its box in canvas coordinates (rotated about its centre, in degrees), opacity 0–1 and stacking order.
/// </summary>
public abstract class EditorObject
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public double X { get; set; }
    public double Y { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
    public double Rotation { get; set; }
    public double Opacity { get; set; } = 1.0;
    public double SkewX { get; set; }
    public double SkewY { get; set; }
    public bool IsLocked { get; set; }
    public bool IsSelected { get; set; }
    /// <summary>Higher values are drawn later, on top.</summary>
    public int ZOrder { get; set; }
    /// <summary>The type name written to files: "shape", "text", "path", "image" or "webcomponent".</summary>
    public abstract string ObjectType { get; }
}
