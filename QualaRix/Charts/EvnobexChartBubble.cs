using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Evnobex.Components.Charts;

/// <summary>
/// Bubble chart: a scatter plot whose markers' radii encode a third numeric dimension. Both axes
/// are linear.
/// </summary>
public class EvnobexChartBubble : EvnobexChartBase
{
    /// <summary>
    /// Points to plot. Each item carries an X quantity, a Y quantity, a non-negative bubble Size,
    /// an optional label, optional timestamp, and an optional <c>DataItem</c> for click handlers.
    /// </summary>
    [Parameter]
    public IReadOnlyList<EvnobexChartBubblePoint> Data { get; set; } = Array.Empty<EvnobexChartBubblePoint>();

    /// <summary>Logical series name. Defaults to <c>"Series 1"</c>.</summary>
    [Parameter]
    public string SeriesName { get; set; } = "Series 1";

    /// <summary>Minimum bubble radius in pixels (defaults to 6).</summary>
    [Parameter]
    public double MinRadius { get; set; } = 6.0;

    /// <summary>Maximum bubble radius in pixels (defaults to 40).</summary>
    [Parameter]
    public double MaxRadius { get; set; } = 40.0;

    /// <summary>Fill opacity (0..1) for every bubble (defaults to 0.7).</summary>
    [Parameter]
    public double BubbleOpacity { get; set; } = 0.7;

    /// <summary>Whether to color-cycle bubbles by data index (defaults to true).</summary>
    [Parameter]
    public bool ColorByIndex { get; set; } = true;

    /// <inheritdoc />
    protected override string ChartType => "bubble";

    /// <inheritdoc />
    protected override IReadOnlyList<DateTime?>? GetTimestamps()
        => Data.Count == 0 ? null : Data.Select(p => p.Timestamp).ToList();

    /// <summary>Builds X scale, Y scale, per-point metadata, and the renderer payload.</summary>
    protected override EvnobexChartRenderSpec BuildRenderSpec()
    {
        // Scales, element metadata and payload are all built from the same Data snapshot, so
        // element Id i, array index i in the payload and row i of the accessible table refer to
        // the same point.
        var spec = new EvnobexChartRenderSpec();
        // With no data the domain falls back to 0..1 so the scales never get a zero-width range.
        var (xMin, xMax, yMin, yMax) = ComputeDomain();

        // 8 % and 12 % padding respectively keep bubbles inside the plot area even at the edges.
        var xPad = Math.Max(1e-6, (xMax - xMin) * 0.08);
        // The 1e-6 floor keeps the range non-zero when every point shares one X or one Y, e.g. all
        // X = 5 gives 5 - 1e-6 .. 5 + 1e-6.
        var yPad = Math.Max(1e-6, (yMax - yMin) * 0.12);
        var xScale = new EvnobexChartLinearScale(xMin - xPad, xMax + xPad, 0.0, 1.0, 6, "G");
        // The Y axis always includes zero; padding below zero is only added when some Y is
        // negative. For Y in 10..50 the domain is 0..54.8 (pad 4.8).
        var yScale = new EvnobexChartLinearScale(
            Math.Min(0.0, yMin) - (yMin < 0.0 ? yPad : 0.0),
            yMax + yPad,
            0.0,
            1.0,
            6,
            "G");

        spec.XScale = EvnobexChartLinearScaleSpec.From(xScale);
        spec.YScale = EvnobexChartLinearScaleSpec.From(yScale);

        var elements = new List<EvnobexChartElementMeta>(Data.Count);
        for (var i = 0; i < Data.Count; i++)
        {
            var p = Data[i];
            elements.Add(new EvnobexChartElementMeta
            {
                Id = i,
                SeriesName = SeriesName,
                Label = string.IsNullOrEmpty(p.Label) ? $"({p.X:G}, {p.Y:G})" : p.Label!,
                Value = p.Size,
                DataItem = p.DataItem,
            });
        }

        spec.Elements = elements;

        // Negative sizes are clamped to zero when finding the largest size, so the renderer can
        // scale radii as size / maxSize.
        var maxSize = Data.Count == 0 ? 1.0 : Data.Max(p => Math.Max(0.0, p.Size));
        // All-zero or all-negative sizes would make maxSize zero and the renderer's division
        // undefined; 1.0 keeps it finite.
        if (maxSize <= 0)
        {
            maxSize = 1.0;
        }

        var payload = new
        {
            xs = Data.Select(p => p.X).ToArray(),
            ys = Data.Select(p => p.Y).ToArray(),
            sizes = Data.Select(p => p.Size).ToArray(),
            labels = Data.Select(p => p.Label ?? string.Empty).ToArray(),
            maxSize,
            minRadius = MinRadius,
            maxRadius = MaxRadius,
            bubbleOpacity = BubbleOpacity,
            colorByIndex = ColorByIndex,
            timestampTicks = Data.Any(p => p.Timestamp.HasValue)
                ? Data.Select(p => p.Timestamp?.Ticks).ToArray()
                : null,
        };
        spec.Payload = JsonSerializer.SerializeToElement(payload);
        return spec;
    }

    private (double xMin, double xMax, double yMin, double yMax) ComputeDomain()
    {
        if (Data.Count == 0)
        {
            return (0.0, 1.0, 0.0, 1.0);
        }

        return (
            Data.Min(p => p.X),
            Data.Max(p => p.X),
            Data.Min(p => p.Y),
            Data.Max(p => p.Y));
    }

    /// <summary>Screen-reader friendly table listing label / X / Y / Size per data point.</summary>
    protected override void BuildAccessibleRows(RenderTreeBuilder builder, ref int seq)
    {
        builder.OpenElement(seq++, "thead");
        builder.OpenElement(seq++, "tr");
        builder.OpenElement(seq++, "th"); builder.AddContent(seq++, "Label"); builder.CloseElement();
        builder.OpenElement(seq++, "th"); builder.AddContent(seq++, "X"); builder.CloseElement();
        builder.OpenElement(seq++, "th"); builder.AddContent(seq++, "Y"); builder.CloseElement();
        builder.OpenElement(seq++, "th"); builder.AddContent(seq++, "Size"); builder.CloseElement();
        // Closing elements take no sequence number, so seq advances only on open and content
        // calls.
        builder.CloseElement(); // tr
        builder.CloseElement(); // thead
        builder.OpenElement(seq++, "tbody");
        foreach (var p in Data)
        {
            builder.OpenElement(seq++, "tr");
            builder.OpenElement(seq++, "td"); builder.AddContent(seq++, p.Label ?? string.Empty); builder.CloseElement();
            builder.OpenElement(seq++, "td"); builder.AddContent(seq++, p.X.ToString("G", CultureInfo.InvariantCulture)); builder.CloseElement();
            builder.OpenElement(seq++, "td"); builder.AddContent(seq++, p.Y.ToString("G", CultureInfo.InvariantCulture)); builder.CloseElement();
            builder.OpenElement(seq++, "td"); builder.AddContent(seq++, p.Size.ToString("G", CultureInfo.InvariantCulture)); builder.CloseElement();
            builder.CloseElement(); // tr
        }

        builder.CloseElement(); // tbody
    }
}
