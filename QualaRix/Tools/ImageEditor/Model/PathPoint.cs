namespace Evnobex.Components.Tools;

/// <summary>
/// A point in canvas coordinates.
/// </summary>
public record PathPoint(double X, double Y);
