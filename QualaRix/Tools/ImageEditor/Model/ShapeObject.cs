namespace Evnobex.Components.Tools;

/// <summary>
/// A rectangle, ellipse, triangle, line or arrow, optionally filled with an image (cover-cropped by offset and scale).
/// </summary>
public class ShapeObject : EditorObject
{
    public override string ObjectType => "shape";
    public ShapeType ShapeType { get; set; }
    public string? FillColor { get; set; }
    public string StrokeColor { get; set; } = "#000";
    public double StrokeWidth { get; set; } = 2;
    /// <summary>"center", "inside" or "outside".</summary>
    public string StrokeAlignment { get; set; } = "center";
    public double CornerRadius { get; set; }
    public string LineDash { get; set; } = "solid";
    public string ArrowStart { get; set; } = "none";
    public string ArrowEnd { get; set; } = "arrow";
    public string? FillImageId { get; set; }
    public double FillImageOffsetX { get; set; }
    public double FillImageOffsetY { get; set; }
    public double FillImageScale { get; set; } = 1.0;
    public int FillImageSourceWidth { get; set; }
    public int FillImageSourceHeight { get; set; }
}
