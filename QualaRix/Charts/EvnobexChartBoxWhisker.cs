/*
 * Builds the box-and-whisker render spec from a list of category summaries, which the base class
 * then fills with shared settings and tooltips and sends to the script module. The vertical range
 * covers every minimum, maximum and outlier, padded by ten percent, and the horizontal range has
 * one unit per category. Each category becomes one element whose Id is its list index, which the
 * base class uses to find the data item on click or hover. The hidden table repeats each
 * category's five numbers for screen readers.
 */
using System.Globalization;
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Evnobex.Components.Charts;

/// <summary>
/// Box-and-whisker chart for the five-number distribution summary.
/// </summary>
public class EvnobexChartBoxWhisker : EvnobexChartBase
{
    /// <summary>Categories to plot, one box each.</summary>
    [Parameter] public IReadOnlyList<EvnobexChartBoxWhiskerPoint> Data { get; set; } = Array.Empty<EvnobexChartBoxWhiskerPoint>();
    [Parameter] public string SeriesName { get; set; } = "Series 1";
    [Parameter] public double BoxWidthFraction { get; set; } = 0.55;
    [Parameter] public bool ShowOutliers { get; set; } = true;
    [Parameter] public double OutlierSize { get; set; } = 5;

    protected override string ChartType => "boxWhisker";

    protected override EvnobexChartRenderSpec BuildRenderSpec()
    {
        var spec = new EvnobexChartRenderSpec();
        // Returning early keeps the infinite starting min and max below from ever reaching a
        // scale.
        if (Data.Count == 0)
        {
            spec.XScale = EvnobexChartLinearScaleSpec.From(new EvnobexChartLinearScale(0, 1, 0, 1, 5));
            spec.YScale = EvnobexChartLinearScaleSpec.From(new EvnobexChartLinearScale(0, 1, 0, 1, 5));
            spec.Payload = JsonSerializer.SerializeToElement(new { Categories = Array.Empty<object>() });
            return spec;
        }

        // Outliers widen the range even when ShowOutliers is false, so hiding them does not change
        // the axis.
        double min = double.PositiveInfinity;
        double max = double.NegativeInfinity;
        foreach (var point in Data)
        {
            if (point.Min < min) min = point.Min;
            if (point.Max > max) max = point.Max;
            if (point.Outliers is not null)
            {
                foreach (double value in point.Outliers)
                {
                    if (value < min) min = value;
                    if (value > max) max = value;
                }
            }
        }

        // Equal bounds, e.g. all values 5, become 4.5 to 5.5 so the scale has a non-zero span;
        // with min 2 and max 12 the pad is 1 and the axis runs 1 to 13.
        if (min == max) { min -= 0.5; max += 0.5; }
        double pad = Math.Max(1e-6, (max - min) * 0.1);
        var yScale = new EvnobexChartLinearScale(min - pad, max + pad, 0, 1, 6);
        spec.YScale = EvnobexChartLinearScaleSpec.From(yScale);
        // The domain is at least 0 to 1, and ticks are capped at 12, so 20 categories get 12
        // ticks.
        var xScale = new EvnobexChartLinearScale(0, Math.Max(1, Data.Count), 0, 1, Math.Min(Data.Count, 12));
        spec.XScale = EvnobexChartLinearScaleSpec.From(xScale);

        var elements = new List<EvnobexChartElementMeta>(Data.Count);
        // Id equals the index into Data, and Value is the median, which the default tooltip shows.
        for (int i = 0; i < Data.Count; i++)
        {
            var point = Data[i];
            elements.Add(new EvnobexChartElementMeta { Id = i, SeriesName = SeriesName, Label = point.Label, Value = point.Median, DataItem = point.DataItem });
        }
        spec.Elements = elements;

        // Parallel arrays share the category index; a null outlier list becomes an empty array so
        // every index has an entry, and a box width of 1.2 is clamped to 0.9.
        var payload = new
        {
            Labels = Data.Select(p => p.Label).ToArray(),
            Mins = Data.Select(p => p.Min).ToArray(),
            Q1s = Data.Select(p => p.Q1).ToArray(),
            Medians = Data.Select(p => p.Median).ToArray(),
            Q3s = Data.Select(p => p.Q3).ToArray(),
            Maxes = Data.Select(p => p.Max).ToArray(),
            Outliers = Data.Select(p => p.Outliers?.ToArray() ?? Array.Empty<double>()).ToArray(),
            BoxWidthFraction = Math.Clamp(BoxWidthFraction, 0.1, 0.9),
            ShowOutliers = ShowOutliers,
            OutlierSize = OutlierSize
        };
        spec.Payload = JsonSerializer.SerializeToElement(payload);
        return spec;
    }

    /// <summary>
    /// The six headers match the label cell plus five value cells in each row; outliers are not
    /// listed.
    /// </summary>
    protected override void BuildAccessibleRows(RenderTreeBuilder builder, ref int seq)
    {
        builder.OpenElement(seq++, "thead");
        builder.OpenElement(seq++, "tr");
        foreach (string header in new[]{"Category", "Min", "Q1", "Median", "Q3", "Max"})
        {
            builder.OpenElement(seq++, "th");
            builder.AddContent(seq++, header);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(seq++, "tbody");
        foreach (var point in Data)
        {
            builder.OpenElement(seq++, "tr");
            builder.OpenElement(seq++, "td");
            builder.AddContent(seq++, point.Label);
            builder.CloseElement();
            foreach (double value in new[]{point.Min, point.Q1, point.Median, point.Q3, point.Max})
            {
                builder.OpenElement(seq++, "td");
                builder.AddContent(seq++, value.ToString("G", CultureInfo.InvariantCulture));
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
