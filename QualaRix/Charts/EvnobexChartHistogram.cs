/*
 * Bins raw values into equal-width intervals between their minimum and maximum. From these bins it
 * builds a render spec with one element per bin, linear X and Y scales, and a payload of bin edges
 * and counts. It also writes an accessible table of the same bins. The bin count comes from
 * BinCount or, when that is not positive, from SuggestBinCount. BuildAccessibleRows repeats the
 * binning arithmetic of BuildRenderSpec instead of sharing it, so the two must change together.
 */
using Microsoft.AspNetCore.Components;
using System.Text.Json;

namespace Evnobex.Components.Charts;

/// <summary>
/// A histogram -- bins the supplied values and draws one bar per bin.
/// </summary>
public class EvnobexChartHistogram : EvnobexChartBase
{
    /// <summary>
    /// Raw values to bin.
    /// </summary>
    [Parameter] public IReadOnlyList<double> Values { get; set; } = Array.Empty<double>();

    /// <summary>
    /// Series name (legend label).
    /// </summary>
    [Parameter] public string SeriesName { get; set; } = "Series 1";

    /// <summary>
    /// Number of bins. 0 => auto-suggest using Sturges' formula.
    /// </summary>
    [Parameter] public int BinCount { get; set; }

    /// <summary>
    /// Format applied to bin-edge tick values for X-axis labels.
    /// </summary>
    [Parameter] public string BinEdgeFormat { get; set; } = "G3";

    /// <inheritdoc />
    protected override string ChartType => "histogram";

    /// <inheritdoc />
    protected override EvnobexChartRenderSpec BuildRenderSpec()
    {
        var spec = new EvnobexChartRenderSpec();
        // With no values both scales span 0 to 1 and the payload holds only an empty BinEdges
        // array, so Min and Max never run on an empty list.
        if (Values.Count == 0)
        {
            spec.XScale = EvnobexChartLinearScaleSpec.From(new EvnobexChartLinearScale(0, 1, 0, 1, 5));
            spec.YScale = EvnobexChartLinearScaleSpec.From(new EvnobexChartLinearScale(0, 1, 0, 1, 5));
            spec.Payload = JsonSerializer.SerializeToElement(new
            {
                BinEdges = Array.Empty<object>(),
            });
            return spec;
        }

        var min = Values.Min();
        var max = Values.Max();
        // When all values are equal within 1e-12 the range is widened by one unit, e.g. all 3s
        // become 3 to 4, so the bin width is never zero.
        if (Math.Abs(max - min) < 1e-12)
        {
            max = min + 1.0;
        }

        // A BinCount of zero or below falls back to the suggested count.
        var binCount = BinCount > 0 ? BinCount : SuggestBinCount(Values.Count);
        var binWidth = (max - min) / binCount;
        var counts = new int[binCount];
        foreach (var v in Values)
        {
            // Values 0 to 10 in 5 bins give width 2; the value 10 maps to index 5, which the upper
            // clamp moves into bin 4, so the maximum lands in the last bin.
            var idx = (int)Math.Floor((v - min) / binWidth);
            if (idx < 0)
            {
                idx = 0;
            }

            if (idx >= binCount)
            {
                idx = binCount - 1;
            }

            counts[idx]++;
        }

        var labels = new List<EvnobexChartElementMeta>(binCount);
        var from = new double[binCount];
        var to = new double[binCount];
        for (var i = 0; i < binCount; i++)
        {
            var binFrom = min + (i * binWidth);
            var binTo = min + ((i + 1) * binWidth);
            from[i] = binFrom;
            to[i] = binTo;
            labels.Add(new EvnobexChartElementMeta
            {
                Id = i,
                SeriesName = SeriesName,
                Label = $"[{binFrom.ToString(BinEdgeFormat, System.Globalization.CultureInfo.InvariantCulture)}, {binTo.ToString(BinEdgeFormat, System.Globalization.CultureInfo.InvariantCulture)})",
                Value = counts[i],
            });
        }

        spec.Elements = labels;

        var xScale = new EvnobexChartLinearScale(min, max, 0, 1, Math.Min(binCount + 1, 12), BinEdgeFormat);
        // The Y top is the tallest count plus 10%, at least 1: a tallest bin of 4 gives 5, and 50
        // gives 55.
        var yMax = counts.Max();
        var yPad = Math.Max(1.0, yMax * 0.1);
        var yScale = new EvnobexChartLinearScale(0, yMax + yPad, 0, 1, 6, "N0");
        spec.XScale = EvnobexChartLinearScaleSpec.From(xScale);
        spec.YScale = EvnobexChartLinearScaleSpec.From(yScale);

        spec.Payload = JsonSerializer.SerializeToElement(new
        {
            From = from,
            To = to,
            Counts = counts,
            BinCount = binCount,
            Min = min,
            Max = max,
            BinWidth = binWidth,
        });
        return spec;
    }

    /// <summary>
    /// Sturges' rule, ceil(log2 n + 1), clamped to 5..40. For example, 100 values give ceil(7.64) =
    /// 8 bins, 1000 give 11, and 3 give 3, raised to 5. One value or none yields a single bin.
    /// </summary>
    private static int SuggestBinCount(int n)
    {
        if (n <= 1)
        {
            return 1;
        }

        var sturges = (int)Math.Ceiling(Math.Log2(n) + 1);
        return Math.Clamp(sturges, 5, 40);
    }

    /// <inheritdoc />
    protected override void BuildAccessibleRows(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder,
        ref int seq)
    {
        builder.OpenElement(seq++, "thead");
        builder.OpenElement(seq++, "tr");
        builder.OpenElement(seq++, "th");
        builder.AddContent(seq++, "Bin");
        builder.CloseElement();
        builder.OpenElement(seq++, "th");
        builder.AddContent(seq++, "Count");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(seq++, "tbody");
        // With no values the body stays empty after the header row.
        if (Values.Count > 0)
        {
            var min = Values.Min();
            var max = Values.Max();
            if (Math.Abs(max - min) < 1e-12)
            {
                max = min + 1.0;
            }

            var binCount = BinCount > 0 ? BinCount : SuggestBinCount(Values.Count);
            var binWidth = (max - min) / binCount;
            var counts = new int[binCount];
            foreach (var v in Values)
            {
                var idx = (int)Math.Floor((v - min) / binWidth);
                if (idx < 0)
                {
                    idx = 0;
                }

                if (idx >= binCount)
                {
                    idx = binCount - 1;
                }

                counts[idx]++;
            }

            for (var i = 0; i < binCount; i++)
            {
                var binFrom = min + (i * binWidth);
                var binTo = min + ((i + 1) * binWidth);
                builder.OpenElement(seq++, "tr");
                builder.OpenElement(seq++, "td");
                builder.AddContent(seq++, $"[{binFrom.ToString(BinEdgeFormat, System.Globalization.CultureInfo.InvariantCulture)}, {binTo.ToString(BinEdgeFormat, System.Globalization.CultureInfo.InvariantCulture)})");
                builder.CloseElement();
                builder.OpenElement(seq++, "td");
                // "N0" with the invariant culture groups thousands, so 1234 shows as 1,234.
                builder.AddContent(seq++, counts[i].ToString("N0", System.Globalization.CultureInfo.InvariantCulture));
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }
}
