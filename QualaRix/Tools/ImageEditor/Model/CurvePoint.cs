namespace Evnobex.Components.Tools;

/// <summary>
/// A point of a curves adjustment, input X to output Y, both 0–255.
/// </summary>
public class CurvePoint
{
    public double X { get; set; }
    public double Y { get; set; }
}
