namespace Evnobex.Entities;

/// <summary>A top-left position in CSS pixels.</summary>
public record struct EvnobexPosition(int X, int Y);
