namespace Evnobex.Components.Tools;

/// <summary>
/// A stroke: freehand, calligraphy ("calligraphy:&lt;nib&gt;") or spray ("spray:&lt;grain&gt;:&lt;feather&gt;") points, or pen bezier nodes.
/// Points and nodes are canvas coordinates taken when the path was drawn; the object's box says where it is now.
/// </summary>
public class PathObject : EditorObject
{
    public override string ObjectType => "path";
    public List<PathPoint> Points { get; set; } = new();
    public List<BezierNode>? BezierNodes { get; set; }
    public string? StrokeColor { get; set; } = "#000";
    public double StrokeWidth { get; set; } = 2;
    public bool IsClosed { get; set; }
    public string LineCap { get; set; } = "round";
    public string LineJoin { get; set; } = "round";
    /// <summary>Brush hardness 0–100 (the nib angle for calligraphy, the density for spray).</summary>
    public int Hardness { get; set; } = 100;
    public string? FalloffCurve { get; set; } = "linear";
}
