namespace Evnobex.Components.Tools;

/// <summary>
/// A brush from the brush library: size, hardness 0–100 and falloff curve.
/// </summary>
public class BrushPreset
{
    public double Size { get; set; }
    public int Hardness { get; set; }
    public string FalloffCurve { get; set; } = "linear";
}
