namespace Evnobex.Components.Tools;

/// <summary>
/// The axis along which selected objects are spaced evenly.
/// </summary>
public enum DistributionType
{
    Horizontal,
    Vertical
}
