namespace Evnobex.Components.Tools;

/// <summary>
/// Which edge or centre line selected objects are aligned on.
/// </summary>
public enum AlignmentType
{
    Left,
    CenterH,
    Right,
    Top,
    CenterV,
    Bottom
}
