/*
 * Turns the `Data` list into a treemap render spec and an accessible table. `BuildRenderSpec`
 * gives each node its list index as its id in two places: in the element metadata, which keeps the
 * raw value and `DataItem`, and in a JSON payload, which also carries the padding, colouring and
 * label-area settings. `BuildAccessibleRows` writes the same nodes, in the same order, as table
 * rows.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Globalization;
using System.Text.Json;

namespace Evnobex.Components.Charts;

public class EvnobexChartTreeMap : EvnobexChartBase
{
    protected override string ChartType => "treeMap";

    [Parameter]
    public IReadOnlyList<EvnobexChartTreeMapNode> Data { get; set; } = Array.Empty<EvnobexChartTreeMapNode>();

    [Parameter]
    public string SeriesName { get; set; } = "Series 1";

    [Parameter]
    public double CellPadding { get; set; } = 2.0;

    [Parameter]
    public bool ColorByIndex { get; set; } = true;

    /// <summary>
    /// Labels in cells whose pixel area is below this threshold will be suppressed to
    /// avoid label clutter in dense treemaps.
    /// </summary>
    [Parameter]
    public double MinLabelArea { get; set; } = 1400.0;

    /// <summary>
    /// Both the element list and the payload number nodes by position in `Data`, so element id 3
    /// and payload node id 3 are the same entry. Reordering `Data` changes every id.
    /// </summary>
    protected override EvnobexChartRenderSpec BuildRenderSpec()
    {
        var spec = new EvnobexChartRenderSpec();

        var elements = new List<EvnobexChartElementMeta>(Data.Count);
        for (var i = 0; i < Data.Count; i++)
        {
            var n = Data[i];
            elements.Add(new EvnobexChartElementMeta
            {
                Id = i,
                SeriesName = SeriesName,
                Label = n.Label,
                Value = n.Value,
                DataItem = n.DataItem,
            });
        }
        spec.Elements = elements;

        // Values are clamped to zero only here. A node with `Value` -5 is sent as 0 in the
        // payload, while its element metadata and table row still show -5. Negative `CellPadding`
        // and `MinLabelArea` are also sent as 0.
        var payload = new
        {
            nodes = Data.Select((n, i) => new
            {
                id = i,
                label = n.Label,
                value = Math.Max(0.0, n.Value),
            }).ToArray(),
            cellPadding = Math.Max(0.0, CellPadding),
            colorByIndex = ColorByIndex,
            minLabelArea = Math.Max(0.0, MinLabelArea),
        };
        // With no serializer options, the JSON property names match the anonymous member names
        // exactly, such as `nodes`, `cellPadding` and `minLabelArea`.
        spec.Payload = JsonSerializer.SerializeToElement(payload);
        return spec;
    }

    /// <summary>
    /// Each builder call consumes the next `seq` value. The header and each row therefore use
    /// fixed, increasing sequence numbers.
    /// </summary>
    protected override void BuildAccessibleRows(RenderTreeBuilder builder, ref int seq)
    {
        builder.OpenElement(seq++, "thead");
        builder.OpenElement(seq++, "tr");
        builder.OpenElement(seq++, "th"); builder.AddContent(seq++, "Node"); builder.CloseElement();
        builder.OpenElement(seq++, "th"); builder.AddContent(seq++, "Value"); builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(seq++, "tbody");
        foreach (var n in Data)
        {
            builder.OpenElement(seq++, "tr");
            builder.OpenElement(seq++, "td"); builder.AddContent(seq++, n.Label); builder.CloseElement();
            // Invariant "G" formatting keeps the decimal point regardless of culture. For example,
            // 1234.5 is shown as "1234.5", even under a culture that uses a comma as the decimal
            // separator.
            builder.OpenElement(seq++, "td"); builder.AddContent(seq++, n.Value.ToString("G", CultureInfo.InvariantCulture)); builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}

/// <summary>A single node in a treemap.</summary>
public record EvnobexChartTreeMapNode(string Label, double Value, object? DataItem = null);
