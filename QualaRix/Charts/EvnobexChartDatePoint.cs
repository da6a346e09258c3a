using System;

namespace Evnobex.Components.Charts;
/// <summary>
/// A single time-axis data point — X is a <see cref="System.DateTime"/>, Y is a value. Always used by <see cref="EvnobexChartDateAxis"/>.
/// </summary>
/// <param name="X">The instant for this sample. A <see cref="System.DateTime"/> with a known <see cref="System.DateTime.Kind"/> is recommended.</param>
/// <param name="Y">Value (e.g. CPU% at that instant).</param>
/// <param name="Label">Optional hover label.</param>
/// <param name="DataItem">Opaque payload available on the interactivity callbacks.</param>
public record EvnobexChartDatePoint(DateTime X, double Y, string? Label = null, object? DataItem = null);
