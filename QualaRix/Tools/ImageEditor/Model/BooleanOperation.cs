namespace Evnobex.Components.Tools;

/// <summary>
/// How two selected shapes are combined into one image.
/// </summary>
public enum BooleanOperation
{
    Union,
    Difference,
    Intersection,
    Exclusion
}
