using System.Collections.Generic;

namespace Evnobex.Components.Charts;

/// <summary>
/// Immutable container for one box-and-whisker series output in five-number summary form.
/// </summary>
/// <param name="Label">Category label displayed on the horizontal axis.</param>
/// <param name="Min">Value of the lower whisker.</param>
/// <param name="Q1">First quartile (Q1 / 25th percentile).</param>
/// <param name="Median">Median value.</param>
/// <param name="Q3">Third quartile (Q3 / 75th percentile).</param>
/// <param name="Max">Value of the upper whisker.</param>
/// <param name="Outliers">Optional outliers outside the whiskers.</param>
/// <param name="DataItem">Optional source object surfaced to click handlers.</param>
public record EvnobexChartBoxWhiskerPoint(
    string Label,
    double Min,
    double Q1,
    double Median,
    double Q3,
    double Max,
    IReadOnlyList<double>? Outliers = null,
    object? DataItem = null);
