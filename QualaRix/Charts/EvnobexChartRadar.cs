/*
 * Builds the render spec for a single-series radar chart and a matching accessible table.
 * BuildRenderSpec picks an outer value, turns it into one linear scale stored as the spec's
 * YScale, and records one element per point with its list index as Id. It then packs labels,
 * values and display options into a JSON payload for the "radar" renderer. BuildAccessibleRows
 * emits an Axis/Value header and one row per point from the same Data list.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Evnobex.Components.Charts;

#pragma warning disable 1591

/// <summary>QualaRix radar (spider) chart component.</summary>
public class EvnobexChartRadar : EvnobexChartBase
{
    [Parameter] public IReadOnlyList<EvnobexChartRadarPoint> Data { get; set; } = Array.Empty<EvnobexChartRadarPoint>();
    [Parameter] public string SeriesName { get; set; } = "Series 1";
    [Parameter] public bool FillArea { get; set; } = true;
    [Parameter] public bool Smoothing { get; set; } = false;
    [Parameter] public bool ShowMarkers { get; set; } = true;
    [Parameter] public double MarkerSize { get; set; } = 6.0;
    [Parameter] public double LineThickness { get; set; } = 2.0;
    [Parameter] public int GridRings { get; set; } = 4;

    /// <summary>
    /// The outer grid value. 0 (default) derives it from the data maximum; a
    /// positive value fixes it.
    /// </summary>
    [Parameter] public double MaxValue { get; set; } = 0.0;

    protected override string ChartType => "radar";

    protected override EvnobexChartRenderSpec BuildRenderSpec()
    {
        var spec = new EvnobexChartRenderSpec();
        // A positive MaxValue wins. Otherwise, empty data gives 1.0, and non-empty data gives its
        // maximum plus 10% headroom; for example, a largest value of 50 gives 55.
        double maxValue = MaxValue > 0.0 ? MaxValue : (Data.Count == 0 ? 1.0 : Data.Max(p => p.Value) * 1.1);
        // Catches a derived outer value that is zero or negative, such as all values at or below 0
        // (a maximum of -3 gives -3.3), and resets it to 1.0 so the scale's domain 0..maxValue is
        // never empty or inverted.
        if (maxValue <= 0.0) maxValue = 1.0;
        // One linear scale serves both value mapping and ring spacing.
        var scale = new EvnobexChartLinearScale(0.0, maxValue, 0.0, 1.0, GridRings + 1);
        spec.YScale = EvnobexChartLinearScaleSpec.From(scale);
        var elements = new List<EvnobexChartElementMeta>(Data.Count);
        for (int i = 0; i < Data.Count; i++)
        {
            var p = Data[i];
            // Id is the list index, so element i lines up with labels[i] and values[i] in the
            // payload.
            elements.Add(new EvnobexChartElementMeta { Id = i, SeriesName = SeriesName, Label = p.Label, Value = p.Value, DataItem = p.DataItem });
        }
        spec.Elements = elements;
        // The payload carries the resolved maxValue rather than the raw MaxValue parameter, so it
        // matches the domain put in YScale.
        var payload = new
        {
            labels = Data.Select(p => p.Label).ToArray(),
            values = Data.Select(p => p.Value).ToArray(),
            maxValue,
            fillArea = FillArea,
            smoothing = Smoothing,
            showMarkers = ShowMarkers,
            markerSize = MarkerSize,
            lineThickness = LineThickness,
            gridRings = GridRings
        };
        spec.Payload = System.Text.Json.JsonSerializer.SerializeToElement(payload);
        return spec;
    }

    /// <summary>
    /// Each OpenElement and AddContent takes the next sequence number from the shared seq counter.
    /// Values use "G" with the invariant culture, so the decimal separator is '.' whatever the
    /// current culture is.
    /// </summary>
    protected override void BuildAccessibleRows(RenderTreeBuilder builder, ref int seq)
    {
        builder.OpenElement(seq++, "thead");
        builder.OpenElement(seq++, "tr");
        builder.OpenElement(seq++, "th");
        builder.AddContent(seq++, "Axis");
        builder.CloseElement();
        builder.OpenElement(seq++, "th");
        builder.AddContent(seq++, "Value");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(seq++, "tbody");
        // Empty Data leaves an empty tbody under the header.
        foreach (var p in Data)
        {
            builder.OpenElement(seq++, "tr");
            builder.OpenElement(seq++, "td");
            builder.AddContent(seq++, p.Label);
            builder.CloseElement();
            builder.OpenElement(seq++, "td");
            builder.AddContent(seq++, p.Value.ToString("G", System.Globalization.CultureInfo.InvariantCulture));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
