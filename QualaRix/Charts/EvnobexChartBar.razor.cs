/*
 * Turns a list of bar points into a chart render spec and an accessible data table.
 * BuildRenderSpec takes a Y domain from ComputeYDomain, pads it, builds the Y and X linear scales,
 * adds one element meta per point and serializes a JSON payload. RangeBar switches every stage
 * from single values to Low/High spans, including which columns BuildAccessibleRows writes.
 */
using System.Collections.Generic;
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Evnobex.Components.Charts;

/// <summary>
/// Bar chart / histogram renderer. Each <see cref="EvnobexChartBarPoint"/> in <see cref="Data"/>
/// becomes one bar. When <see cref="RangeBar"/> is true, each bar spans [Low, High] — useful
/// for OHLC or confidence-interval rendering.
/// </summary>
public class EvnobexChartBar : EvnobexChartBase
{
    [Parameter] public IReadOnlyList<EvnobexChartBarPoint> Data { get; set; } = Array.Empty<EvnobexChartBarPoint>();
    [Parameter] public string SeriesName { get; set; } = "Series 1";
    [Parameter] public bool RangeBar { get; set; } = false;

    protected override string ChartType => "bar";

    // Timestamps are optional on EvnobexChartBarPoint; collect whatever timestamps exist.
    protected override IReadOnlyList<DateTime?>? GetTimestamps()
        => Data.Count == 0 ? null : Data.Select(p => p.Timestamp).ToList();

    protected override EvnobexChartRenderSpec BuildRenderSpec()
    {
        var spec = new EvnobexChartRenderSpec();
        var (domainMin, domainMax) = ComputeYDomain();
        // Pads the top by a tenth of the span, with a floor of 1e-6 so flat data still gets a
        // range. For example, values 2 and 12 give a domain of 0 to 12, a pad of 1.2 and a scale
        // from 0 to 13.2. The scale minimum is clamped to 0 in the next statement.
        var yPad = Math.Max(1e-6, (domainMax - domainMin) * 0.1);
        var yScale = new EvnobexChartLinearScale(
            Math.Min(0, domainMin),
            domainMax + yPad,
            0, 1, 6, "G");
        spec.YScale = EvnobexChartLinearScaleSpec.From(yScale);

        // The X domain is the bar index range, kept at 0 to 1 or wider so empty data still has a
        // width. The fifth argument is the bar count capped at 12, and is 0 with no data.
        var xScale = new EvnobexChartLinearScale(
            0, Math.Max(1, Data.Count), 0, 1, Math.Min(Data.Count, 12), "G");
        spec.XScale = EvnobexChartLinearScaleSpec.From(xScale);

        var metas = new List<EvnobexChartElementMeta>(Data.Count);
        for (var i = 0; i < Data.Count; i++)
        {
            // In range mode the meta value is the span, so Low 3 and High 7 give 4.
            var pt = Data[i];
            // Id is the index into Data. It keys Tooltips.
            metas.Add(new EvnobexChartElementMeta
            {
                Id = i,
                SeriesName = SeriesName,
                Label = pt.Label,
                Value = RangeBar ? (pt.High - pt.Low) : pt.Value,
                DataItem = pt.DataItem,
            });
        }
        spec.Elements = metas;

        // Only carry timestamps in the payload when at least one bar has one. Otherwise
        // the script has nothing to align them against and the field would be noise.
        var hasTimestamps = Data.Any(p => p.Timestamp.HasValue);
        // Values are always sent, even for range bars. Timestamp ticks keep one entry per bar,
        // with null where a bar has none, so positions line up with labels.
        var payload = new
        {
            labels = Data.Select(p => p.Label).ToArray(),
            values = Data.Select(p => p.Value).ToArray(),
            lows = RangeBar ? Data.Select(p => p.Low).ToArray() : null,
            highs = RangeBar ? Data.Select(p => p.High).ToArray() : null,
            rangeBar = RangeBar,
            timestampTicks = hasTimestamps
                ? Data.Select(p => p.Timestamp.HasValue ? (long?)p.Timestamp.Value.Ticks : null).ToArray()
                : null,
        };
        spec.Payload = JsonSerializer.SerializeToElement(payload);
        return spec;
    }

    private (double Min, double Max) ComputeYDomain()
    {
        // Empty data falls back to 0 to 1, which also keeps Min and Max from throwing on an empty
        // sequence.
        if (Data.Count == 0) return (0, 1);
        // Range domains use the raw lowest Low and highest High, and zero is pulled in only by
        // BuildRenderSpec.
        if (RangeBar)
        {
            var mins = Data.Select(p => p.Low);
            var maxs = Data.Select(p => p.High);
            return (mins.Min(), maxs.Max());
        }
        var values = Data.Select(p => p.Value).ToList();
        // Plain bars always include zero: values -3 and 5 give -3 to 5, and values that are all 4
        // give 0 to 4.
        return (Math.Min(0, values.Min()), Math.Max(0, values.Max()));
    }

    /// <summary>
    /// Continues the caller's sequence counter by reference. Range mode writes Low and High columns
    /// instead of a single Value column.
    /// </summary>
    protected override void BuildAccessibleRows(RenderTreeBuilder builder, ref int seq)
    {
        builder.OpenElement(seq++, "thead"); builder.OpenElement(seq++, "tr");
        builder.OpenElement(seq++, "th"); builder.AddContent(seq++, "Category"); builder.CloseElement();
        builder.OpenElement(seq++, "th"); builder.AddContent(seq++, RangeBar ? "Low" : "Value"); builder.CloseElement();
        if (RangeBar)
        {
            builder.OpenElement(seq++, "th"); builder.AddContent(seq++, "High"); builder.CloseElement();
        }
        builder.CloseElement(); builder.CloseElement();
        builder.OpenElement(seq++, "tbody");
        foreach (var pt in Data)
        {
            builder.OpenElement(seq++, "tr");
            builder.OpenElement(seq++, "td"); builder.AddContent(seq++, pt.Label); builder.CloseElement();
            // Invariant culture keeps the decimal point fixed whatever the user's culture.
            builder.OpenElement(seq++, "td"); builder.AddContent(seq++, (RangeBar ? pt.Low : pt.Value).ToString("G", System.Globalization.CultureInfo.InvariantCulture)); builder.CloseElement();
            if (RangeBar)
            {
                builder.OpenElement(seq++, "td"); builder.AddContent(seq++, pt.High.ToString("G", System.Globalization.CultureInfo.InvariantCulture)); builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
