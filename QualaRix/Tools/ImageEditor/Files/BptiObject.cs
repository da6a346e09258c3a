/*
 * Flat serializable record for any canvas object in a file. The geometry fields apply to every
 * object, and the Type string decides which of the groups that follow carries data. The typed
 * fields are nullable, so a reader can tell a value that was stored from one that was absent.
 * Booleans and numbers that belong to one type are nullable for the same reason, and enum-like
 * settings such as weights, caps and joins are kept as strings.
 */
namespace Evnobex.Components.Tools;

/// <summary>
/// An object in a file: the common geometry, then the fields of its <see cref="Type"/> ("shape", "text", "path", "image",
/// "webcomponent"); the others stay null.
/// </summary>
public class BptiObject
{
    /// <summary>
    /// Decides which of the typed field groups below holds data.
    /// </summary>
    public string? Type { get; set; }
    /// <summary>The object's Id in "N" format, which text on a path refers to.</summary>
    public string? Id { get; set; }
    public double X { get; set; }
    public double Y { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
    public double Rotation { get; set; }
    /// <summary>
    /// Opacity as a fraction; it defaults to 1.0 when absent.
    /// </summary>
    public double Opacity { get; set; } = 1.0;
    public double SkewX { get; set; }
    public double SkewY { get; set; }
    public bool IsLocked { get; set; }
    public int ZOrder { get; set; }

    /// <summary>
    /// Shape group: the shape kind, colours, stroke width and alignment, corner radius, dash, arrow
    /// ends, and an optional image fill with its offset, scale and source size.
    /// </summary>
    public string? ShapeType { get; set; }
    public string? FillColor { get; set; }
    public string? StrokeColor { get; set; }
    public double? StrokeWidth { get; set; }
    public string? StrokeAlignment { get; set; }
    public double? CornerRadius { get; set; }
    public string? LineDash { get; set; }
    public string? ArrowStart { get; set; }
    public string? ArrowEnd { get; set; }
    public string? FillImageId { get; set; }
    public double? FillImageOffsetX { get; set; }
    public double? FillImageOffsetY { get; set; }
    public double? FillImageScale { get; set; }
    public int? FillImageSourceWidth { get; set; }
    public int? FillImageSourceHeight { get; set; }

    /// <summary>
    /// Text group; FontWeight, FontStyle and TextAlign are kept as strings.
    /// </summary>
    public string? Text { get; set; }
    public string? FontFamily { get; set; }
    public double? FontSize { get; set; }
    public string? FontWeight { get; set; }
    public string? FontStyle { get; set; }
    public string? Color { get; set; }
    public string? TextAlign { get; set; }
    public string? FontUrl { get; set; }
    /// <summary>
    /// Holds another object's Id in the same N format that Id above uses.
    /// </summary>
    public string? AttachedPathId { get; set; }
    public double? PathTextOffset { get; set; }
    public bool? PathTextReverse { get; set; }
    public bool? AutoFitText { get; set; }

    /// <summary>
    /// Path group: a plain point list or pen-path nodes, plus the closed flag and the stroke cap
    /// and join.
    /// </summary>
    public List<PathPoint>? Points { get; set; }
    public List<BezierNode>? BezierNodes { get; set; }
    public bool? IsClosed { get; set; }
    public string? LineCap { get; set; }
    public string? LineJoin { get; set; }
    public int? Hardness { get; set; }
    public string? FalloffCurve { get; set; }

    /// <summary>
    /// Image group: the stored image Id, its source size, an optional crop, tone values and flip
    /// flags.
    /// </summary>
    public string? ImageId { get; set; }
    public int? SourceWidth { get; set; }
    public int? SourceHeight { get; set; }
    public CropRect? Crop { get; set; }
    public double? Brightness { get; set; }
    public double? Contrast { get; set; }
    public double? Saturation { get; set; }
    public bool? FlipH { get; set; }
    public bool? FlipV { get; set; }

    /// <summary>
    /// Web component group, mostly mirroring WebComponentObject, with ComponentType kept as a
    /// string.
    /// </summary>
    public string? ComponentType { get; set; }
    public string? Label { get; set; }
    public string? Placeholder { get; set; }
    public string? Value { get; set; }
    public string? BackgroundColor { get; set; }
    public string? BorderColor { get; set; }
    public string? TextColor { get; set; }
    public string? AccentColor { get; set; }
    public double? BorderWidth { get; set; }
    public double? BorderRadius { get; set; }
    public string? BorderStyle { get; set; }
    /// <summary>
    /// Slider or progress value, on the same 0 to 100 scale as WebComponentObject.Progress.
    /// </summary>
    public double? Progress { get; set; }
    public bool? IsChecked { get; set; }
    public List<string>? Options { get; set; }
    public int? SelectedIndex { get; set; }
}
