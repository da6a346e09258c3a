/*
 * Builds the render spec for a single-series scatter chart, plus an accessible Label/X/Y table.
 * ComputeDomain supplies the raw data bounds, and BuildRenderSpec pads them into X and Y linear
 * scales. It then records one element per point and serializes parallel xs/ys/labels arrays with
 * optional UTC tick timestamps into the "scatter" payload. GetTimestamps exposes the same
 * per-point timestamps to the base class, aligned by index with Data.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Evnobex.Components.Charts;

#pragma warning disable 1591

/// <summary>QualaRix scatter chart component.</summary>
public class EvnobexChartScatter : EvnobexChartBase
{
    [Parameter] public IReadOnlyList<EvnobexChartScatterPoint> Data { get; set; } = Array.Empty<EvnobexChartScatterPoint>();
    [Parameter] public string SeriesName { get; set; } = "Series 1";
    [Parameter] public double MarkerSize { get; set; } = 9.0;
    [Parameter] public double MarkerOpacity { get; set; } = 0.85;
    [Parameter] public bool ColorByIndex { get; set; } = true;

    protected override string ChartType => "scatter";

    /// <summary>
    /// Returns null for empty data; otherwise returns one entry per point, with null where that
    /// point has no timestamp.
    /// </summary>
    protected override IReadOnlyList<DateTime?>? GetTimestamps()
    {
        return Data.Count == 0 ? null : Data.Select(p => p.Timestamp).ToList();
    }

    protected override EvnobexChartRenderSpec BuildRenderSpec()
    {
        var spec = new EvnobexChartRenderSpec();
        var (xMin, xMax, yMin, yMax) = ComputeDomain();
        // Padding is 5% of the x range, with a floor of 1e-6 so identical x values still get a
        // nonzero width. For example, xs 10..30 give a pad of 1 and a domain of 9..31.
        double xPad = Math.Max(1e-6, (xMax - xMin) * 0.05);
        double yPad = Math.Max(1e-6, (yMax - yMin) * 0.1);
        var xScale = new EvnobexChartLinearScale(xMin - xPad, xMax + xPad, 0.0, 1.0, 6);
        // The y axis always includes 0. When every y is 0 or more, the bottom is exactly 0 with no
        // padding; otherwise it is yMin minus the pad. For example, ys 2..12 give 0..13, and ys
        // -4..6 give -5..7.
        var yScale = new EvnobexChartLinearScale(Math.Min(0.0, yMin) - (yMin < 0 ? yPad : 0), yMax + yPad, 0.0, 1.0, 6);
        spec.XScale = EvnobexChartLinearScaleSpec.From(xScale);
        spec.YScale = EvnobexChartLinearScaleSpec.From(yScale);
        var elements = new List<EvnobexChartElementMeta>(Data.Count);
        for (int i = 0; i < Data.Count; i++)
        {
            var p = Data[i];
            elements.Add(new EvnobexChartElementMeta
            {
                Id = i,
                SeriesName = SeriesName,
                Label = string.IsNullOrEmpty(p.Label) ? $"({p.X:G}, {p.Y:G})" : p.Label,
                Value = p.Y,
                DataItem = p.DataItem
            });
        }
        spec.Elements = elements;
        var payload = new
        {
            xs = Data.Select(p => p.X).ToArray(),
            ys = Data.Select(p => p.Y).ToArray(),
            labels = Data.Select(p => p.Label ?? string.Empty).ToArray(),
            markerSize = MarkerSize,
            markerOpacity = MarkerOpacity,
            colorByIndex = ColorByIndex,
            timestampsTicks = Data.Any(p => p.Timestamp.HasValue)
                ? Data.Select(p => p.Timestamp.HasValue
                    ? (long?)DateTime.SpecifyKind(p.Timestamp.Value, DateTimeKind.Utc).Ticks
                    : null).ToArray()
                : null
        };
        spec.Payload = System.Text.Json.JsonSerializer.SerializeToElement(payload);
        return spec;
    }

    /// <summary>
    /// Empty data returns a unit square so the scales still get a usable domain. After padding,
    /// that is x -0.05..1.05 and y 0..1.1.
    /// </summary>
    private (double xMin, double xMax, double yMin, double yMax) ComputeDomain()
    {
        if (Data.Count == 0) return (0, 1, 0, 1);
        var xs = Data.Select(p => p.X).ToList();
        var ys = Data.Select(p => p.Y).ToList();
        return (xs.Min(), xs.Max(), ys.Min(), ys.Max());
    }

    /// <summary>
    /// A null Label becomes an empty cell. X and Y are formatted with "G" and the invariant
    /// culture.
    /// </summary>
    protected override void BuildAccessibleRows(RenderTreeBuilder builder, ref int seq)
    {
        builder.OpenElement(seq++, "thead");
        builder.OpenElement(seq++, "tr");
        builder.OpenElement(seq++, "th");
        builder.AddContent(seq++, "Label");
        builder.CloseElement();
        builder.OpenElement(seq++, "th");
        builder.AddContent(seq++, "X");
        builder.CloseElement();
        builder.OpenElement(seq++, "th");
        builder.AddContent(seq++, "Y");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(seq++, "tbody");
        foreach (var p in Data)
        {
            builder.OpenElement(seq++, "tr");
            builder.OpenElement(seq++, "td");
            builder.AddContent(seq++, p.Label ?? string.Empty);
            builder.CloseElement();
            builder.OpenElement(seq++, "td");
            builder.AddContent(seq++, p.X.ToString("G", System.Globalization.CultureInfo.InvariantCulture));
            builder.CloseElement();
            builder.OpenElement(seq++, "td");
            builder.AddContent(seq++, p.Y.ToString("G", System.Globalization.CultureInfo.InvariantCulture));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
