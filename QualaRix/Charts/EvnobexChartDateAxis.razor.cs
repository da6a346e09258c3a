using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Evnobex.Components.Charts;

/// <summary>
/// Server-rendered time-continuous sparkline / line chart. Mirrors <see cref="EvnobexChartSparkline"/>
/// but plots against <see cref="EvnobexChartDateScale"/> for the X axis. The Y axis is a normal linear scale
/// since bullet/sparkline series are value-over-time, not value-vs-value.
/// </summary>
public class EvnobexChartDateAxis : EvnobexChartBase
{
    /// <summary>Time-ordered series of points in Scatter-style X/Y form.</summary>
    [Parameter]
    public IReadOnlyList<EvnobexChartDatePoint> Data { get; set; } = Array.Empty<EvnobexChartDatePoint>();
    /// <summary>Series name reported on each element's metadata.</summary>
    [Parameter]
    public string SeriesName { get; set; } = "Series 1";
    /// <summary>Fill the area under the line with the series colour at low opacity. Default false.</summary>
    [Parameter]
    public bool FillArea { get; set; }
    /// <summary>Draw markers at each data point.</summary>
    [Parameter]
    public bool ShowMarkers { get; set; } = true;
    /// <summary>Marker radius in pixels.</summary>
    [Parameter]
    public double MarkerSize { get; set; } = 6;
    /// <summary>Strict polyline by default; opt into smoothing for organically-flowing series (e.g. CPU%).</summary>
    [Parameter]
    public bool Smoothing { get; set; }
    /// <summary>Stroke width of the line in pixels.</summary>
    [Parameter]
    public double LineThickness { get; set; } = 2;
    /// <summary>Optional explicit formatting for date-axis tick labels. When null, the date scale picks one from the chosen tick unit.</summary>
    [Parameter]
    public string? DateAxisFormat { get; set; }
    protected override string ChartType => "dateAxis";
    protected override IReadOnlyList<DateTime?>? GetTimestamps()
    {
        return Data.Count == 0 ? null : Data.Select(p => (DateTime?)p.X).ToList();
    }
    protected override EvnobexChartRenderSpec BuildRenderSpec()
    {
        var spec = new EvnobexChartRenderSpec();
        if (Data.Count == 0)
        {
            // With no points there is no time range, so both axes fall back to a unit 0..1 domain
            // and the payload carries empty arrays of the same shape as a populated chart.
            spec.XScale = EvnobexChartLinearScaleSpec.From(new EvnobexChartLinearScale(0, 1, 0, 1));
            spec.YScale = EvnobexChartLinearScaleSpec.From(new EvnobexChartLinearScale(0, 1, 0, 1));
            spec.Payload = JsonSerializer.SerializeToElement(new 
                { 
                    Xs = Array.Empty<long>(), 
                    Ys = Array.Empty<double>(), 
                    Labels = Array.Empty<string>() 
                });
            return spec;
        }
        // Min and max are taken over all points, so the axis covers the full range even when the
        // data is not sorted by time.
        DateTime xMin = Data.Min(p => p.X);
        DateTime xMax = Data.Max(p => p.X);
        // The date scale is built over a 0..1 range only to pick the unit, the ticks and the
        // format; the spec carries raw DateTime ticks as the domain instead.
        var dateScale = new EvnobexChartDateScale(xMin, xMax, 0, 1, targetTickCount: 6, tickFormat: DateAxisFormat);
        // For date axis the X is time (ticks). We expose linear-scale fields with Ticks/TickLabels.
        spec.XScale = new EvnobexChartLinearScaleSpec
        {
            DomainMin = xMin.Ticks,
            DomainMax = xMax.Ticks,
            Ticks = dateScale.Ticks.Select(t => (double)t.Ticks).ToList(),
            TickLabels = dateScale.Ticks.Select(dateScale.FormatTick).ToList(),
        };
        // Y is plain linear over the data range, with a tiny pad (10%) so markers don't sit on the chart edges.
        double yMin = Data.Min(p => p.Y);
        double yMax = Data.Max(p => p.Y);
        // The 1e-6 floor keeps a flat series, where yMax equals yMin, from getting a zero-height
        // domain. Example: Y from 20 to 80 gives a pad of 6 and a domain of 0..86.
        double pad = Math.Max(1e-6, (yMax - yMin) * 0.10);
        // The lower bound never sits above zero, so a positive series is anchored at 0. Padding
        // goes below the minimum only when yMin is negative.
        var yScale = new EvnobexChartLinearScale(
            domainMin: Math.Min(0, yMin) - (yMin < 0 ? pad : 0),
            domainMax: yMax + pad,
            rangeMin: 0,
            rangeMax: 1,
            targetTickCount: 6);
        spec.YScale = EvnobexChartLinearScaleSpec.From(yScale);

        var elements = new List<EvnobexChartElementMeta>(Data.Count);
        for (int i = 0; i < Data.Count; i++)
        {
            var p = Data[i];
            elements.Add(new EvnobexChartElementMeta
            {
                Id = i,
                SeriesName = SeriesName,
                Label = string.IsNullOrEmpty(p.Label) ? p.X.ToString(dateScale.TickFormat, System.Globalization.CultureInfo.InvariantCulture) : p.Label,
                Value = p.Y,
                DataItem = p.DataItem,
            });
        }
        spec.Elements = elements;

        var payload = new
        {
            Xs = Data.Select(p => p.X.Ticks).ToArray(),
            Ys = Data.Select(p => p.Y).ToArray(),
            Labels = Data.Select(p => p.Label ?? string.Empty).ToArray(),
            FillArea,
            ShowMarkers,
            MarkerSize,
            LineThickness,
            Smoothing,
            // Locking interactivity to the date unit makes the tooltip read "2026-05-02" rather than
            // "1714554560" on hover.
            XValueLabels = Data.Select(p => (long?)p.X.Ticks).ToArray(),
            XValueFormat = dateScale.Unit.ToString(),
        };
        // The anonymous object is serialised with default options, so its property names appear as
        // written: Xs, Ys, FillArea and so on.
        spec.Payload = JsonSerializer.SerializeToElement(payload);
        return spec;
    }
    protected override void BuildAccessibleRows(RenderTreeBuilder builder, ref int seq)
    {
        builder.OpenElement(seq++, "thead");
        builder.OpenElement(seq++, "tr");
        builder.OpenElement(seq++, "th"); builder.AddContent(seq++, "Date"); builder.CloseElement();
        builder.OpenElement(seq++, "th"); builder.AddContent(seq++, "Value"); builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(seq++, "tbody");
        foreach (var p in Data)
        {
            builder.OpenElement(seq++, "tr");
            // The table always uses a fixed invariant format that includes time of day, whatever
            // DateAxisFormat is, so screen-reader output does not change with the zoom unit.
            builder.OpenElement(seq++, "td"); builder.AddContent(seq++, p.X.ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture)); builder.CloseElement();
            builder.OpenElement(seq++, "td"); builder.AddContent(seq++, p.Y.ToString("G", System.Globalization.CultureInfo.InvariantCulture)); builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
