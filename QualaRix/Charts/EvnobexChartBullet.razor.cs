using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Evnobex.Components.Charts;

/// <summary>
/// A single bullet-chart metric: <see cref="Actual"/> against <see cref="Target"/>, with one or more
/// background quality bands. Designed for KPI scorecards
/// ("Actual of 84 vs Target of 100 — Satisfactory / Good / Excellent bands").
/// </summary>
/// <param name="Label">Metric name shown alongside the chart.</param>
/// <param name="Actual">Current observed value.</param>
/// <param name="Target">Comparison target.</param>
/// <param name="Bands">Upper bounds of each band, in ascending order.</param>
/// <param name="DataItem">Opaque payload available on the interactivity callbacks.</param>
public record EvnobexChartBulletMetric(
    string Label,
    double Actual,
    double Target,
    IReadOnlyList<EvnobexChartBulletBand> Bands,
    object? DataItem = null);

/// <summary>One horizontal background band — e.g. Poor, Satisfactory, Good, Excellent.</summary>
public record EvnobexChartBulletBand(string Label, double UpperBound);
