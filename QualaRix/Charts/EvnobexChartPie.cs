using System.Globalization;
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Evnobex.Components.Charts;

/// <summary>
/// Pie chart: one slice per point, sized by its share of the total. A positive
/// <see cref="InnerRadius"/> hollows the centre (see <see cref="EvnobexChartDonut"/>).
/// </summary>
public class EvnobexChartPie : EvnobexChartBase
{
    /// <summary>Slices in drawing order, clockwise from twelve o'clock.</summary>
    [Parameter] public IReadOnlyList<EvnobexChartPiePoint> Data { get; set; } = Array.Empty<EvnobexChartPiePoint>();
    [Parameter] public string SeriesName { get; set; } = "Series 1";

    /// <summary>Radius of the hole as a fraction (0..0.9) of the outer radius; 0 draws a full pie.</summary>
    [Parameter] public double InnerRadius { get; set; }

    protected override string ChartType => "pie";

    protected override EvnobexChartRenderSpec BuildRenderSpec()
    {
        var spec = new EvnobexChartRenderSpec();
        var elements = new List<EvnobexChartElementMeta>(Data.Count);
        for (var i = 0; i < Data.Count; i++)
        {
            var p = Data[i];
            elements.Add(new EvnobexChartElementMeta { Id = i, SeriesName = SeriesName, Label = p.Label, Value = p.Value, DataItem = p.DataItem });
        }
        spec.Elements = elements;
        // Negative values would give negative angles, so they are drawn as empty slices.
        spec.Payload = JsonSerializer.SerializeToElement(new
        {
            labels = Data.Select(p => p.Label).ToArray(),
            values = Data.Select(p => Math.Max(0.0, p.Value)).ToArray(),
            innerRadius = Math.Clamp(InnerRadius, 0.0, 0.9),
        });
        return spec;
    }

    protected override void BuildAccessibleRows(RenderTreeBuilder builder, ref int seq)
    {
        builder.OpenElement(seq++, "thead");
        builder.OpenElement(seq++, "tr");
        builder.OpenElement(seq++, "th"); builder.AddContent(seq++, "Slice"); builder.CloseElement();
        builder.OpenElement(seq++, "th"); builder.AddContent(seq++, "Value"); builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(seq++, "tbody");
        foreach (var p in Data)
        {
            builder.OpenElement(seq++, "tr");
            builder.OpenElement(seq++, "td"); builder.AddContent(seq++, p.Label); builder.CloseElement();
            builder.OpenElement(seq++, "td"); builder.AddContent(seq++, p.Value.ToString("G", CultureInfo.InvariantCulture)); builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
