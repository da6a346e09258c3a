/*
 * Builds a single-series line chart from ordered points. BuildRenderSpec derives a padded Y scale
 * from the point values and an index-based X scale. It adds one element meta per point and a
 * payload of labels, values, style flags and optional timestamp ticks. GetTimestamps exposes each
 * point's optional timestamp to the base class, and BuildAccessibleRows writes one label-and-value
 * row per point.
 */
using Microsoft.AspNetCore.Components;
using System.Text.Json;

namespace Evnobex.Components.Charts;

/// <summary>
/// A line chart. Points are plotted in their provided order; set any
/// <see cref="EvnobexChartLinePoint.Timestamp"/> to make the X axis a time axis.
/// </summary>
public class EvnobexChartLine : EvnobexChartBase
{
    /// <summary>
    /// Ordered points of the line.
    /// </summary>
    [Parameter] public IReadOnlyList<EvnobexChartLinePoint> Data { get; set; } = Array.Empty<EvnobexChartLinePoint>();

    /// <summary>
    /// Series name (legend label).
    /// </summary>
    [Parameter] public string SeriesName { get; set; } = "Series 1";

    /// <summary>
    /// Whether to draw markers at each point.
    /// </summary>
    [Parameter] public bool ShowMarkers { get; set; } = true;

    /// <summary>
    /// Marker diameter in DIPs.
    /// </summary>
    [Parameter] public double MarkerSize { get; set; } = 6;

    /// <summary>
    /// Whether to fill the area under the line.
    /// </summary>
    [Parameter] public bool FillArea { get; set; }

    /// <summary>
    /// Whether to smooth the line.
    /// </summary>
    [Parameter] public bool Smoothing { get; set; }

    /// <summary>
    /// Line thickness in DIPs.
    /// </summary>
    [Parameter] public double LineThickness { get; set; } = 2;

    /// <inheritdoc />
    protected override string ChartType => "line";

    /// <inheritdoc />
    protected override IReadOnlyList<DateTime?>? GetTimestamps()
        => Data.Count == 0 ? null : Data.Select(p => p.Timestamp).ToList();

    /// <inheritdoc />
    protected override EvnobexChartRenderSpec BuildRenderSpec()
    {
        var spec = new EvnobexChartRenderSpec();

        // Padding is 10% of the value span, never below 1e-6, so equal values still get a
        // non-empty range. The lower bound is 0 for non-negative data and the minimum minus
        // padding otherwise: values 5..25 give 0..27, and -10..30 give -14..34.
        var (yMin, yMax) = ComputeYDomain();
        var yPaddingPx = Math.Max(1e-6, (yMax - yMin) * 0.1);
        var yScale = new EvnobexChartLinearScale(
            Math.Min(0, yMin) - (yMin < 0 ? yPaddingPx : 0),
            yMax + yPaddingPx,
            0, 1, 6);
        spec.YScale = EvnobexChartLinearScaleSpec.From(yScale);

        // The X domain is the point index 0..Count-1, widened to 0..1 for zero or one point so the
        // span is never zero.
        var xScale = new EvnobexChartLinearScale(0, Math.Max(1, Data.Count - 1), 0, 1, Math.Min(Data.Count, 12));
        spec.XScale = EvnobexChartLinearScaleSpec.From(xScale);

        var labels = new List<EvnobexChartElementMeta>(Data.Count);
        // Element ids equal point indexes, matching the order of the payload arrays.
        for (var i = 0; i < Data.Count; i++)
        {
            var p = Data[i];
            labels.Add(new EvnobexChartElementMeta
            {
                Id = i,
                SeriesName = SeriesName,
                Label = p.Label,
                Value = p.Value,
                DataItem = p.DataItem,
            });
        }

        spec.Elements = labels;

        // Timestamps are sent as DateTime ticks only when some point has one; points without a
        // timestamp keep a null entry, so the array stays aligned with Labels and Values.
        // Otherwise the field is null.
        spec.Payload = JsonSerializer.SerializeToElement(new
        {
            Labels = Data.Select(p => p.Label).ToArray(),
            Values = Data.Select(p => p.Value).ToArray(),
            FillArea,
            ShowMarkers,
            MarkerSize,
            LineThickness,
            Smoothing,
            Timestamps = Data.Any(p => p.Timestamp.HasValue)
                ? Data.Select(p => p.Timestamp is null ? null : (long?)p.Timestamp.Value.Ticks).ToArray()
                : null,
        });
        return spec;
    }

    /// <summary>
    /// An empty series yields 0..1, which becomes 0..1.1 after padding.
    /// </summary>
    private (double min, double max) ComputeYDomain()
    {
        if (Data.Count == 0)
        {
            return (0, 1);
        }

        var values = Data.Select(p => p.Value).ToList();
        return (values.Min(), values.Max());
    }

    /// <inheritdoc />
    protected override void BuildAccessibleRows(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder,
        ref int seq)
    {
        builder.OpenElement(seq++, "thead");
        builder.OpenElement(seq++, "tr");
        builder.OpenElement(seq++, "th");
        builder.AddContent(seq++, "Point");
        builder.CloseElement();
        builder.OpenElement(seq++, "th");
        builder.AddContent(seq++, "Value");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(seq++, "tbody");
        foreach (var p in Data)
        {
            builder.OpenElement(seq++, "tr");
            builder.OpenElement(seq++, "td");
            builder.AddContent(seq++, p.Label);
            builder.CloseElement();
            builder.OpenElement(seq++, "td");
            // Invariant "G" formatting keeps the table text independent of the current culture.
            builder.AddContent(seq++, p.Value.ToString("G", System.Globalization.CultureInfo.InvariantCulture));
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
