using System.Text.Json;
using System.Text.Json.Serialization;

namespace Evnobex.Components.Charts;

#pragma warning disable 1591

/// <summary>
/// The chart render contract. <see cref="ChartType"/> is the tag the JS
/// dispatches on. Scales and element metadata are emitted once here; the JS
/// draws them per type.
/// </summary>
public class EvnobexChartRenderSpec
{
    /// <summary>
    /// This is the dispatch key. It must match a chart type that the browser renderer knows.
    /// </summary>
    [JsonPropertyName("chartType")] public string ChartType { get; set; } = "";

    /// <summary>
    /// Fit, RenderMode, TooltipMode and GuideLineStyle are sent as plain strings. The values must
    /// match what the renderer compares against.
    /// </summary>
    [JsonPropertyName("fit")] public string Fit { get; set; } = "Fixed";
    [JsonPropertyName("width")] public int Width { get; set; }
    [JsonPropertyName("height")] public int Height { get; set; }

    [JsonPropertyName("title")] public string Title { get; set; } = "";
    [JsonPropertyName("showTitle")] public bool ShowTitle { get; set; } = true;
    [JsonPropertyName("showLegend")] public bool ShowLegend { get; set; } = true;

    /// <summary>Show the x and y axis lines.</summary>
    [JsonPropertyName("showAxes")] public bool ShowAxes { get; set; } = true;
    [JsonPropertyName("xAxisLabel")] public string XAxisLabel { get; set; } = "";
    [JsonPropertyName("yAxisLabel")] public string YAxisLabel { get; set; } = "";
    /// <summary>Axis-label visibility.</summary>
    [JsonPropertyName("showXAxisLabel")] public bool ShowXAxisLabel { get; set; } = true;
    [JsonPropertyName("showYAxisLabel")] public bool ShowYAxisLabel { get; set; } = true;
    /// <summary>Tick-mark visibility.</summary>
    [JsonPropertyName("showXAxisTicks")] public bool ShowXAxisTicks { get; set; } = true;
    [JsonPropertyName("showYAxisTicks")] public bool ShowYAxisTicks { get; set; } = true;

    [JsonPropertyName("showDataLabels")] public bool ShowDataLabels { get; set; }
    [JsonPropertyName("dataLabelFormat")] public string DataLabelFormat { get; set; } = "G";

    [JsonPropertyName("axisLabelFontSize")] public double AxisLabelFontSize { get; set; } = 12.0;
    [JsonPropertyName("tickLabelFontSize")] public double TickLabelFontSize { get; set; } = 11.0;
    [JsonPropertyName("dataLabelFontSize")] public double DataLabelFontSize { get; set; } = 11.0;
    [JsonPropertyName("titleFontSize")] public double TitleFontSize { get; set; } = 14.0;
    [JsonPropertyName("axisLabelColor")] public string? AxisLabelColor { get; set; }
    [JsonPropertyName("dataLabelColor")] public string? DataLabelColor { get; set; }
    [JsonPropertyName("titleColor")] public string? TitleColor { get; set; }

    [JsonPropertyName("axisLineThickness")] public double AxisLineThickness { get; set; } = 1.0;
    /// <summary>Grid/guide line style.</summary>
    [JsonPropertyName("guideLineStyle")] public string GuideLineStyle { get; set; } = "Solid";
    [JsonPropertyName("axisLineColor")] public string? AxisLineColor { get; set; }

    [JsonPropertyName("showItemBorder")] public bool ShowItemBorder { get; set; } = true;
    [JsonPropertyName("itemBorderColor")] public string ItemBorderColor { get; set; } = "#ffffff";

    [JsonPropertyName("enableLighting")] public bool EnableLighting { get; set; } = true;
    /// <summary>Directional light vector.</summary>
    [JsonPropertyName("lightDirectionX")] public double LightDirectionX { get; set; } = 1.0;
    [JsonPropertyName("lightDirectionY")] public double LightDirectionY { get; set; } = 1.0;
    [JsonPropertyName("lightDirectionZ")] public double LightDirectionZ { get; set; } = 0.7;
    [JsonPropertyName("lightSpread")] public double LightSpread { get; set; } = 24.0;
    [JsonPropertyName("lightDiffuse")] public double LightDiffuse { get; set; } = 1.0;
    [JsonPropertyName("lightDistance")] public double LightDistance { get; set; } = 1.0;
    [JsonPropertyName("playbackSpeed")] public double PlaybackSpeed { get; set; } = 1.0;

    /// <summary>
    /// Rotation and lighting values are passed through unchanged, with no range checks on this
    /// side.
    /// </summary>
    [JsonPropertyName("rotation2DX")] public double Rotation2DX { get; set; }
    [JsonPropertyName("rotation2DY")] public double Rotation2DY { get; set; }
    [JsonPropertyName("item3DRotationX")] public double Item3DRotationX { get; set; }
    [JsonPropertyName("item3DRotationY")] public double Item3DRotationY { get; set; }
    [JsonPropertyName("item3DRotationZ")] public double Item3DRotationZ { get; set; }
    [JsonPropertyName("lockScale")] public bool LockScale { get; set; }
    [JsonPropertyName("renderMode")] public string RenderMode { get; set; } = "Auto";
    [JsonPropertyName("enableZoom")] public bool EnableZoom { get; set; } = true;
    [JsonPropertyName("enableDragRotate")] public bool EnableDragRotate { get; set; } = true;

    /// <summary>Background drag-select; defaults to false.</summary>
    [JsonPropertyName("allowCopyOnBackgroundClick")] public bool AllowCopyOnBackgroundClick { get; set; }

    [JsonPropertyName("tooltipMode")] public string TooltipMode { get; set; } = "Hover";
    [JsonPropertyName("animate")] public bool Animate { get; set; } = true;

    /// <summary>
    /// New specs start from the shared default palette.
    /// </summary>
    [JsonPropertyName("palette")] public EvnobexChartPalette Palette { get; set; } = EvnobexChartPalette.Default;

    /// <summary>
    /// Null means the chart type sends no scale for that axis. Radar sets only YScale.
    /// </summary>
    [JsonPropertyName("xScale")] public EvnobexChartLinearScaleSpec? XScale { get; set; }
    [JsonPropertyName("yScale")] public EvnobexChartLinearScaleSpec? YScale { get; set; }

    /// <summary>
    /// Elements are emitted once for all chart types. Ids index into the per-type payload arrays.
    /// </summary>
    [JsonPropertyName("elements")] public List<EvnobexChartElementMeta> Elements { get; set; } = new();

    /// <summary>
    /// Keyed by element Id. Null means no custom tooltips.
    /// </summary>
    [JsonPropertyName("tooltips")] public Dictionary<int, string>? Tooltips { get; set; }

    /// <summary>Timeline mode with its bounds as UTC ticks.</summary>
    [JsonPropertyName("timelineEnabled")] public bool TimelineEnabled { get; set; }
    /// <summary>
    /// Ticks are 100 ns units counted from 0001-01-01, not Unix milliseconds.
    /// </summary>
    [JsonPropertyName("timelineStartUtcTicks")] public long TimelineStartUtcTicks { get; set; }
    [JsonPropertyName("timelineEndUtcTicks")] public long TimelineEndUtcTicks { get; set; }
    /// <summary>Optional per-element timestamps as UTC ticks.</summary>
    [JsonPropertyName("elementTimestampTicks")] public List<long?>? ElementTimestampTicks { get; set; }

    /// <summary>
    /// Typed, per-chart-type payload (scatter's point arrays, etc.). Opaque at
    /// the C# layer: the chart emits it and the renderer dispatched on <see
    /// cref="ChartType"/> reads it. Null for chart types that do not use it.
    /// </summary>
    [JsonPropertyName("payload")] public JsonElement? Payload { get; set; }
}

/// <summary>
/// A description of a numeric linear scale: the domain (data units), tick
/// values and formatted tick labels.
/// </summary>
public class EvnobexChartLinearScaleSpec
{
    [JsonPropertyName("domainMin")] public double DomainMin { get; set; }
    [JsonPropertyName("domainMax")] public double DomainMax { get; set; }
    [JsonPropertyName("ticks")] public List<double> Ticks { get; set; } = new();
    [JsonPropertyName("tickLabels")] public List<string> TickLabels { get; set; } = new();

    /// <summary>
    /// Ticks and labels are taken from the same sequence, so TickLabels[i] always belongs to
    /// Ticks[i].
    /// </summary>
    public static EvnobexChartLinearScaleSpec From(EvnobexChartLinearScale scale)
    {
        return new EvnobexChartLinearScaleSpec
        {
            DomainMin = scale.DomainMin,
            DomainMax = scale.DomainMax,
            Ticks = scale.Ticks.ToList(),
            TickLabels = scale.Ticks.Select(t => scale.FormatTick(t)).ToList()
        };
    }
}

/// <summary>
/// Identity and display value for one chart element. <see cref="Id"/> is the
/// element's index. <see cref="DataItem"/> is an optional reference to the
/// domain object the element was drawn from; it stays .NET-side (hence
/// <see cref="JsonIgnoreAttribute"/>).
/// </summary>
public class EvnobexChartElementMeta
{
    [JsonPropertyName("id")] public int Id { get; set; }
    [JsonPropertyName("seriesName")] public string SeriesName { get; set; } = "";
    [JsonPropertyName("label")] public string Label { get; set; } = "";
    [JsonPropertyName("value")] public double Value { get; set; }

    /// <summary>
    /// Kept out of the JSON so the domain object never reaches the browser. It is returned through
    /// Id lookup instead.
    /// </summary>
    [JsonIgnore] public object? DataItem { get; set; }
}
