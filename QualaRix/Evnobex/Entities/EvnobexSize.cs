namespace Evnobex.Entities;

/// <summary>A width and height in CSS pixels.</summary>
public record struct EvnobexSize(int Width, int Height);
