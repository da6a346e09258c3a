namespace Evnobex.Components.Tools;

/// <summary>
/// One anchor of a pen path with its optional incoming (Cp1) and outgoing (Cp2) control points. A smooth node keeps both handles opposite each other.
/// </summary>
public class BezierNode
{
    public double X { get; set; }
    public double Y { get; set; }
    public double? Cp1X { get; set; }
    public double? Cp1Y { get; set; }
    public double? Cp2X { get; set; }
    public double? Cp2Y { get; set; }
    public bool IsSmooth { get; set; }
}
