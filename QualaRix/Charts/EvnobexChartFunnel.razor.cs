/*
 * Turns a list of funnel stages into a chart render spec and an accessible table. BuildRenderSpec
 * first checks whether any stage carries per-series values. It then builds a stage-by-series
 * matrix of non-negative values and totals each level. These go into the JSON payload with the
 * layout options, alongside one element meta per stage or per stage-series cell.
 * BuildAccessibleRows repeats the same grouping test and column count so its rows follow the
 * element order, and both methods take default names from ResolveSeriesNames.
 */
using Microsoft.AspNetCore.Components;
using System.Text.Json;

namespace Evnobex.Components.Charts;

/// <summary>
/// A funnel / conversion chart -- stages narrow in the direction of the flow.
/// </summary>
public class EvnobexChartFunnel : EvnobexChartBase
{
    /// <summary>
    /// Stage rows; each stage's Value sets segment width.
    /// </summary>
    [Parameter] public IReadOnlyList<EvnobexChartFunnelStage> Data { get; set; } = Array.Empty<EvnobexChartFunnelStage>();

    /// <summary>
    /// Series name (legend label) used when no stage has an explicit <see cref="EvnobexChartFunnelStage.Series"/>.
    /// </summary>
    [Parameter] public string SeriesName { get; set; } = "Series 1";

    /// <summary>
    /// Flow direction.
    /// </summary>
    [Parameter] public EvnobexChartFunnelOrientation Orientation { get; set; }

    /// <summary>
    /// Funnel vs pyramid.
    /// </summary>
    [Parameter] public EvnobexChartFunnelStyle Style { get; set; }

    /// <summary>
    /// Gap between the multiple series at each funnel level.
    /// </summary>
    [Parameter] public double SegmentGap { get; set; }

    /// <summary>
    /// Series names (legend entries) for the stacked sub-segments at each funnel level.
    /// Empty => "Series 1", "Series 2"…
    /// </summary>
    [Parameter] public IReadOnlyList<string>? SeriesNames { get; set; }

    /// <summary>
    /// Whether to draw labels on each funnel stage.
    /// </summary>
    [Parameter] public bool ShowStageLabels { get; set; } = true;

    /// <inheritdoc />
    protected override string ChartType => "funnel";

    /// <inheritdoc />
    protected override EvnobexChartRenderSpec BuildRenderSpec()
    {
        var spec = new EvnobexChartRenderSpec();
        // With no stages the payload holds only empty arrays, the orientation and Grouped = false,
        // and no element metas are built, so the later Max and Sum calls never see an empty list.
        if (Data.Count == 0)
        {
            spec.Payload = JsonSerializer.SerializeToElement(new
            {
                Labels = Array.Empty<string>(),
                Values = Array.Empty<double>(),
                Orientation = Orientation.ToString(),
                Grouped = false,
            });
            return spec;
        }

        // The chart counts as grouped once any stage has a non-empty Series, and the column count
        // is the longest Series, so shorter lists are padded below.
        var hasGroups = Data.Any(s => s.Series is { Count: > 0 });
        var seriesCount = hasGroups ? Data.Where(s => s.Series is not null).Max(s => s.Series!.Count) : 1;
        // Keeps at least one column, so every row has a slot 0 for a plain Value.
        if (seriesCount < 1)
        {
            seriesCount = 1;
        }

        // per-series matrix of values [stageIndex][seriesIndex]
        var matrix = new double[Data.Count][];
        for (var i = 0; i < Data.Count; i++)
        {
            var groups = Data[i].Series;
            var row = new double[seriesCount];
            // Negative entries are clamped to 0 and missing trailing entries stay 0. A stage
            // without Series, even in a grouped chart, puts its clamped Value in column 0.
            // Example: Series [5, -2], then no Series with Value 7, then [1, 2, 3] give rows
            // [5,0,0], [7,0,0], [1,2,3].
            if (groups is not null && groups.Count > 0)
            {
                for (var j = 0; j < seriesCount; j++)
                {
                    row[j] = j < groups.Count ? Math.Max(0.0, groups[j]) : 0.0;
                }
            }
            else
            {
                row[0] = Math.Max(0.0, Data[i].Value);
            }

            matrix[i] = row;
        }

        // Each level's width is its row total; the example above gives 5, 7 and 6, so the maximum
        // is 7.
        var levelWidths = matrix.Select(row => row.Sum()).ToArray();
        var maxLevelTotal = levelWidths.Max();
        // All totals are 0 only when every value was zero or negative; the maximum then becomes 1
        // so it is never zero.
        if (maxLevelTotal <= 0)
        {
            maxLevelTotal = 1;
        }

        var resolvedSeriesNames = ResolveSeriesNames(seriesCount);

        // build element metas --
        // single-series: one element per level;
        // grouped: one element per level x series for element-event support per sub-segment.
        var elements = new List<EvnobexChartElementMeta>();
        // Grouped ids are row-major, stage index times column count plus series index, so with 3
        // columns stage 1 series 2 gets id 5 and every id is unique. Value is the clamped matrix
        // cell.
        if (hasGroups)
        {
            for (var i = 0; i < Data.Count; i++)
            {
                var stage = Data[i];
                for (var j = 0; j < seriesCount; j++)
                {
                    var value = matrix[i][j];
                    elements.Add(new EvnobexChartElementMeta
                    {
                        Id = (i * seriesCount) + j,
                        SeriesName = resolvedSeriesNames[j],
                        Label = stage.Label + " — " + resolvedSeriesNames[j],
                        Value = value,
                        DataItem = stage.DataItem,
                    });
                }
            }
        }
        else
        {
            // Ungrouped elements use the SeriesName parameter and the raw stage Value, not the
            // clamped matrix entry.
            for (var i = 0; i < Data.Count; i++)
            {
                var stage = Data[i];
                elements.Add(new EvnobexChartElementMeta
                {
                    Id = i,
                    SeriesName = SeriesName,
                    Label = stage.Label,
                    Value = stage.Value,
                    DataItem = stage.DataItem,
                });
            }
        }

        spec.Elements = elements;
        // Labels and Values carry the raw stage data, while Groups, LevelWidths and MaxLevelTotal
        // come from the clamped matrix. SegmentGap is clamped into 0..0.4, and the enums are sent
        // as their names.
        spec.Payload = JsonSerializer.SerializeToElement(new
        {
            Labels = Data.Select(s => s.Label).ToArray(),
            Values = Data.Select(s => s.Value).ToArray(),
            Groups = matrix, // [stage][series]
            SeriesCount = seriesCount,
            SeriesNames = resolvedSeriesNames,
            LevelWidths = levelWidths,
            MaxLevelTotal = maxLevelTotal,
            Grouped = hasGroups,
            Orientation = Orientation.ToString(),
            Style = Style.ToString(),
            SegmentGap = Math.Clamp(SegmentGap, 0, .4),
            ShowLabels = ShowStageLabels,
        });
        return spec;
    }

    /// <summary>
    /// Uses the SeriesNames entry at each index when it exists and is non-empty, otherwise a
    /// 1-based default: ["A", ""] with three columns yields "A", "Series 2", "Series 3".
    /// </summary>
    private string[] ResolveSeriesNames(int seriesCount)
    {
        var names = new string[seriesCount];
        for (var j = 0; j < seriesCount; j++)
        {
            names[j] = SeriesNames is not null && j < SeriesNames.Count && !string.IsNullOrEmpty(SeriesNames[j])
                ? SeriesNames[j]
                : $"Series {j + 1}";
        }

        return names;
    }

    /// <inheritdoc />
    protected override void BuildAccessibleRows(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder,
        ref int seq)
    {
        // Must match the grouping test and column count in BuildRenderSpec, or table rows and
        // chart elements stop lining up.
        var hasGroups = Data.Any(s => s.Series is { Count: > 0 });
        var seriesCount = hasGroups ? Data.Where(s => s.Series is not null).Max(s => s.Series!.Count) : 1;
        if (seriesCount < 1)
        {
            seriesCount = 1;
        }

        var resolved = ResolveSeriesNames(seriesCount);

        builder.OpenElement(seq++, "thead");
        builder.OpenElement(seq++, "tr");
        builder.OpenElement(seq++, "th");
        builder.AddContent(seq++, "Stage");
        builder.CloseElement();
        if (hasGroups)
        {
            builder.OpenElement(seq++, "th");
            builder.AddContent(seq++, "Series");
            builder.CloseElement();
        }

        builder.OpenElement(seq++, "th");
        builder.AddContent(seq++, "Value");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(seq++, "tbody");
        foreach (var s in Data)
        {
            if (hasGroups)
            {
                var groups = s.Series;
                // One row per series per stage, in the same order as the element ids. The cell
                // shows the raw entry, negatives included, or 0 when the stage has no entry at
                // that index.
                for (var k = 0; k < seriesCount; k++)
                {
                    var v = groups is not null && groups.Count > 0 && k < groups.Count ? groups[k] : 0;
                    builder.OpenElement(seq++, "tr");
                    builder.OpenElement(seq++, "td");
                    builder.AddContent(seq++, s.Label);
                    builder.CloseElement();
                    builder.OpenElement(seq++, "td");
                    builder.AddContent(seq++, resolved[k]);
                    builder.CloseElement();
                    builder.OpenElement(seq++, "td");
                    builder.AddContent(seq++, v.ToString("G",
                        System.Globalization.CultureInfo.InvariantCulture));
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            else
            {
                builder.OpenElement(seq++, "tr");
                builder.OpenElement(seq++, "td");
                builder.AddContent(seq++, s.Label);
                builder.CloseElement();
                builder.OpenElement(seq++, "td");
                builder.AddContent(seq++, s.Value.ToString("G",
                    System.Globalization.CultureInfo.InvariantCulture));
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }
}
