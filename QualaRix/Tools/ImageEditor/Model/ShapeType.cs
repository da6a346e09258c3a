namespace Evnobex.Components.Tools;

/// <summary>
/// The kinds of <see cref="ShapeObject"/>. Lines and arrows keep a signed width and height, so the box runs from start to end.
/// </summary>
public enum ShapeType
{
    Rectangle,
    Ellipse,
    Triangle,
    Line,
    Arrow
}
