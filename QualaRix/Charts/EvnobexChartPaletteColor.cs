namespace Evnobex.Components.Charts;

/// <summary>One palette entry: a CSS hex colour and an optional label.</summary>
public record EvnobexChartPaletteColor(string Hex, string? Label);
