using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Evnobex.Components.Charts;

/// <summary>
/// Bullet chart: a horizontal bar showing a measure against a target, with optional
/// background qualitative ranges.
/// </summary>
public class EvnobexChartBullet : EvnobexChartBase
{
    /// <summary>Metrics to plot, one bullet per metric in supplied order.</summary>
    [Parameter]
    public IReadOnlyList<EvnobexChartBulletMetric> Data { get; set; } = Array.Empty<EvnobexChartBulletMetric>();

    /// <summary>Logical series name. Defaults to <c>"Series 1"</c>.</summary>
    [Parameter]
    public string SeriesName { get; set; } = "Series 1";

    /// <summary>Whether to print axis labels and the numeric value alongside each metric (defaults to true).</summary>
    [Parameter]
    public bool ShowMetricLabels { get; set; } = true;

    /// <summary>Fraction of the per-bullet band height occupied by the actual-value bar (defaults to 0.5).</summary>
    [Parameter]
    public double BarHeightFraction { get; set; } = 0.5;

    /// <summary>Whether to draw the qualitative background bands.</summary>
    [Parameter]
    public bool ShowBands { get; set; }

    /// <inheritdoc />
    protected override string ChartType => "bullet";

    /// <inheritdoc />
    protected override EvnobexChartRenderSpec BuildRenderSpec()
    {
        // An empty chart still gets a payload with an empty metrics array so the renderer always
        // finds the key; scales and elements stay unset.
        var spec = new EvnobexChartRenderSpec();
        if (Data.Count == 0)
        {
            spec.Payload = JsonSerializer.SerializeToElement(new { metrics = Array.Empty<object>() });
            return spec;
        }

        // Find the maximum value across actual, target, and all bands; this becomes the X scale's
        // upper bound (5 % margin) so the bullet bar and qualitative bands share a common domain.
        var maxValue = 1.0;
        foreach (var m in Data)
        {
            if (m.Actual > maxValue)
            {
                maxValue = m.Actual;
            }

            if (m.Target > maxValue)
            {
                maxValue = m.Target;
            }

            foreach (var band in m.Bands)
            {
                if (band.UpperBound > maxValue)
                {
                    maxValue = band.UpperBound;
                }
            }
        }

        // Example: largest value 200 gives a pad of 10 and a domain of 0..210.
        var maxPad = maxValue * 0.05;
        // The domain always starts at zero so bar length is proportional to the value; values
        // below zero fall outside it.
        var xScale = new EvnobexChartLinearScale(0.0, maxValue + maxPad, 0.0, 1.0, 6, "G");
        spec.XScale = EvnobexChartLinearScaleSpec.From(xScale);

        // Per-bullet tooltip covers the Actual value because that is the metric the user reads
        // off the bar length.
        var elements = new List<EvnobexChartElementMeta>(Data.Count);
        for (var i = 0; i < Data.Count; i++)
        {
            var m = Data[i];
            // Id matches the index used in the payload's metrics array, which lets click and
            // tooltip lookups map back to Data[i].
            elements.Add(new EvnobexChartElementMeta
            {
                Id = i,
                SeriesName = SeriesName,
                Label = m.Label,
                Value = m.Actual,
                DataItem = m.DataItem,
            });
        }

        spec.Elements = elements;

        // Serialise everything the renderer needs per bullet (label, actual, target, bands) plus
        // the rendering options (ShowMetricLabels, BarHeightFraction, ShowBands) in one payload.
        var payload = new
        {
            metrics = Data.Select((m, i) => new
            {
                id = i,
                label = m.Label,
                actual = m.Actual,
                target = m.Target,
                bands = m.Bands.Select(b => new { label = b.Label, upper = b.UpperBound }).ToArray(),
            }).ToArray(),
            showMetricLabels = ShowMetricLabels,
            barHeightFraction = Math.Clamp(BarHeightFraction, 0.1, 0.9),
            showBands = ShowBands,
        };
        spec.Payload = JsonSerializer.SerializeToElement(payload);
        return spec;
    }

    /// <summary>Screen-reader friendly table per metric, including the actual/target pair.</summary>
    protected override void BuildAccessibleRows(RenderTreeBuilder builder, ref int seq)
    {
        builder.OpenElement(seq++, "thead");
        builder.OpenElement(seq++, "tr");
        builder.OpenElement(seq++, "th"); builder.AddContent(seq++, "Metric"); builder.CloseElement();
        builder.OpenElement(seq++, "th"); builder.AddContent(seq++, "Actual"); builder.CloseElement();
        builder.OpenElement(seq++, "th"); builder.AddContent(seq++, "Target"); builder.CloseElement();
        builder.CloseElement(); // tr
        builder.CloseElement(); // thead
        builder.OpenElement(seq++, "tbody");
        // One row per metric in the same order as the payload; bands are not listed in the table.
        foreach (var m in Data)
        {
            builder.OpenElement(seq++, "tr");
            builder.OpenElement(seq++, "td"); builder.AddContent(seq++, m.Label); builder.CloseElement();
            builder.OpenElement(seq++, "td"); builder.AddContent(seq++, m.Actual.ToString("G", CultureInfo.InvariantCulture)); builder.CloseElement();
            builder.OpenElement(seq++, "td"); builder.AddContent(seq++, m.Target.ToString("G", CultureInfo.InvariantCulture)); builder.CloseElement();
            builder.CloseElement(); // tr
        }

        builder.CloseElement(); // tbody
    }
}
