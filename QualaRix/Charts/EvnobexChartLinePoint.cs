namespace Evnobex.Components.Charts;

/// <summary>One point of a <see cref="EvnobexChartLine"/>, with an optional timestamp for playback.</summary>
public record EvnobexChartLinePoint(string Label, double Value, DateTime? Timestamp = null, object? DataItem = null);
