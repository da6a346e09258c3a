using System.Net;
using System.Text.Json;
using System.Text.Json.Serialization;
using Evnobex.Components.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Evnobex.Components.Charts;

/// <summary>
/// Shared base for the script-rendered charts. It:
///  - owns the common styling / lighting / rotation / interaction parameters;
///  - renders a single container <c>div</c> with a drawing canvas and a visually hidden
///    screen-reader table (each subclass supplies its rows);
///  - turns the chart's typed data into a neutral <see cref="EvnobexChartRenderSpec"/> payload and hands
///    it to the shared <c>evnobexChartCore.js</c> module.
/// </summary>
public abstract class EvnobexChartBase : ComponentBase, IAsyncDisposable
{
    /// <summary>The chart type id sent to <c>evnobexChartCore.js#initChart</c>.</summary>
    protected abstract string ChartType { get; }

    /// <summary>Build the data-bound part of the render spec, one per subclass.</summary>
    protected abstract EvnobexChartRenderSpec BuildRenderSpec();

    [Inject] protected IJSRuntime JSRuntime { get; set; } = default!;
    [Inject] protected IServiceProvider Services { get; set; } = default!;
    [Inject] protected Microsoft.Extensions.Logging.ILoggerFactory LoggerFactory { get; set; } = default!;

    [CascadingParameter] public EvnobexRootComponentBase? EvnobexAppState { get; set; }

    /// <summary>
    /// Holds <see cref="EvnobexGraphItemTemplate"/> component(s) that supply per-element HTML tooltip
    /// fragments.  When present each element is wrapped in <see cref="EvnobexChartElementEvent"/> and
    /// passed as the template's context parameter.
    /// </summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>Set through <see cref="RegisterItemTemplate"/> - no public API.</summary>
    internal EvnobexGraphItemTemplate? ItemTemplate { get; private set; }
    internal void RegisterItemTemplate(EvnobexGraphItemTemplate template) => ItemTemplate = template;

    /// <summary>
    /// How the chart's outer wrapper is sized.
    /// <list type="bullet">
    ///   <item><description><see cref="EvnobexChartFit.Intrinsic"/> (default) - wrapper width is
    ///     responsive up to <see cref="Width"/> and keeps the <see cref="Width"/> / <see cref="Height"/>
    ///     aspect ratio.</description></item>
    ///   <item><description><see cref="EvnobexChartFit.Container"/> - wrapper is exactly
    ///     <see cref="Width"/> × <see cref="Height"/>.</description></item>
    ///   <item><description><see cref="EvnobexChartFit.ContainerWidth"/> - wrapper width is 100% of
    ///     the parent with a fixed <see cref="Height"/>.</description></item>
    /// </list>
    /// </summary>
    [Parameter] public EvnobexChartFit Fit { get; set; } = EvnobexChartFit.Intrinsic;

    [Parameter] public bool ShowDataLabels { get; set; } = false;
    [Parameter] public string AxisLabelColor { get; set; } = "";
    [Parameter] public string DataLabelColor { get; set; } = "";
    /// <summary>Chart title color. Empty uses the default.</summary>
    [Parameter] public string TitleColor { get; set; } = "";
    /// <summary>Hex/CSS colour for the X and Y axis lines. Empty uses the default.</summary>
    [Parameter] public string AxisLineColor { get; set; } = "";
    [Parameter] public bool ShowItemBorder { get; set; } = false;

    /// <summary>
    /// When <c>true</c> (default) 3D items are lit using
    /// <see cref="LightDirectionX"/> / <see cref="LightDirectionY"/> / <see cref="LightDirectionZ"/> /
    /// <see cref="LightSpread"/> / <see cref="LightDiffuse"/> / <see cref="LightDistance"/>.
    /// </summary>
    [Parameter] public bool EnableLighting { get; set; } = true;

    /// <summary>Rendering backend passed to the script module.</summary>
    [Parameter] public EvnobexChartRenderMode RenderMode { get; set; } = EvnobexChartRenderMode.Svg;

    /// <summary>Degrees the whole pie/cylinder item group rotates around 3D axis Z.</summary>
    [Parameter] public double Item3DRotationZ { get; set; } = 0;

    /// <summary>Degrees rotated around the 2D chart X axis (applied as a CSS <c>rotateX</c> transform to the chart area).</summary>
    [Parameter] public double Rotation2DX { get; set; } = 0;
    /// <summary>Degrees rotated around the 2D chart Y axis (applied as a CSS <c>rotateY</c> transform to the chart area).</summary>
    [Parameter] public double Rotation2DY { get; set; } = 0;

    /// <summary>When <c>true</c> (default) the data area supports zooming.</summary>
    [Parameter] public bool EnableZoom { get; set; } = true;

    /// <summary>Passed to the script module as the chart's scale-locking flag.</summary>
    [Parameter] public bool LockScale { get; set; } = false;

    /// <summary>Color theme. Defaults to <see cref="EvnobexChartPalette.Default"/> when not set.</summary>
    [Parameter] public EvnobexChartPalette? Palette { get; set; }

    /// <summary>
    /// When <c>true</c> (default), a click on the chart background copies chart data to the clipboard.
    /// Set to <c>false</c> where that side effect is unwanted.
    /// </summary>
    [Parameter] public bool AllowCopyOnBackgroundClick { get; set; } = true;

    /// <summary>
    /// Per-element tooltip HTML. When not set (and no item template exists) the tooltip is the
    /// HTML-encoded label and formatted value.
    /// </summary>
    [Parameter] public Func<EvnobexChartElementEvent, string>? TooltipContent { get; set; }

    /// <summary>
    /// When <c>true</c> and the chart supplies at least two timestamps via <see cref="GetTimestamps"/>,
    /// a playback timeline over those timestamps is enabled. Off by default.
    /// </summary>
    [Parameter] public bool DatetimePlaybackEnable { get; set; } = false;

    /// <summary>
    /// Default hook returning the timestamp per chart element for the playback timeline. Concrete chart types
    /// override this to supply their per-element timestamps.
    /// </summary>
    protected virtual IReadOnlyList<DateTime?>? GetTimestamps() => null;

    /// <summary>Invoked when the user clicks an element. Provides id/series/label/value.</summary>
    [Parameter] public EventCallback<EvnobexChartElementEvent> OnElementClick { get; set; }

    /// <summary>Invoked when the user hovers onto an element (null when the pointer leaves all elements).</summary>
    [Parameter] public EventCallback<EvnobexChartElementEvent?> OnElementHover { get; set; }

    /// <summary>Override to emit the visually hidden screen-reader table rows. No-op by default.</summary>
    protected virtual void BuildAccessibleRows(RenderTreeBuilder builder, ref int seq) { }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The sequence numbers are assigned in a fixed order, so the diff stays stable only while
        // every branch runs the same number of seq++ calls. Subclass rows and the optional child
        // slot come after the shared elements for the same reason.
        int seq = 0;
        builder.OpenElement(seq++, "div");
        builder.AddAttribute(seq++, "id", ElementId);
        builder.AddAttribute(seq++, "class", Fit switch
        {
            EvnobexChartFit.Container => "evnobex-chart evnobex-chart--fit-container",
            EvnobexChartFit.ContainerWidth => "evnobex-chart evnobex-chart--fit-container-width",
            _ => "evnobex-chart"
        });
        // With Intrinsic fit the wrapper shrinks below Width but keeps the Width/Height aspect
        // ratio, for example 600x400 gives aspect-ratio:600/400 and max-width:600px.
        builder.AddAttribute(seq++, "style", Fit == EvnobexChartFit.Container
            ? $"width:{Width}px; height:{Height}px; position:relative;"
            : Fit == EvnobexChartFit.ContainerWidth
                ? $"width:100%; height:{Height}px; position:relative;"
                : $"width:100%; max-width:{Width}px; height:auto; aspect-ratio:{Width}/{Height}; position:relative;");
        builder.AddAttribute(seq++, "role", "img");
        builder.AddAttribute(seq++, "aria-label", AccessibleLabel);

        builder.OpenElement(seq++, "canvas");
        builder.AddAttribute(seq++, "class", "evnobex-chart-canvas");
        builder.AddAttribute(seq++, "data-chart-id", ElementId);
        var canvasStyle = "display:block; width:100%; height:100%;";
        // The transform is only emitted for a non-zero rotation, so an unrotated chart keeps a
        // plain block canvas with no perspective layer.
        if (Rotation2DX != 0 || Rotation2DY != 0)
        {
            // Invariant culture keeps the decimal point a dot, because a comma-decimal culture
            // would produce invalid CSS such as rotateX(12,5deg).
            var invC = System.Globalization.CultureInfo.InvariantCulture;
            canvasStyle += $" transform: perspective(1200px) rotateX({Rotation2DX.ToString(invC)}deg) rotateY({Rotation2DY.ToString(invC)}deg); transform-origin: center center;";
        }
        builder.AddAttribute(seq++, "style", canvasStyle);
        builder.CloseElement();

        // Visually hidden but still in the DOM so AT users get the same data the chart shows.
        builder.OpenElement(seq++, "table");
        builder.AddAttribute(seq++, "class", "evnobex-chart-a11y");
        // The table is clipped to a 1px box rather than hidden with display:none, so assistive
        // technology can still read it.
        builder.AddAttribute(seq++, "style", "position:absolute;width:1px;height:1px;overflow:hidden;clip:rect(0 0 0 0);clip-path:inset(50%);white-space:nowrap;");
        builder.OpenElement(seq++, "caption");
        builder.AddContent(seq++, AccessibleLabel);
        builder.CloseElement();
        BuildAccessibleRows(builder, ref seq);
        builder.CloseElement();

        // Hidden ChildContent slot so child components (e.g. EvnobexGraphItemTemplate) can register with this chart.
        if (ChildContent is not null)
        {
            // The slot is display:none because item templates only register themselves and supply
            // fragments. Their markup is rendered to HTML separately for tooltips.
            builder.OpenElement(seq++, "div");
            builder.AddAttribute(seq++, "style", "display:none;");
            builder.OpenComponent<CascadingValue<EvnobexChartBase>>(seq++);
            builder.AddComponentParameter(seq++, "Value", this);
            // IsFixed is set because the cascaded value is this chart instance, which never
            // changes, so descendants don't need to subscribe to updates.
            builder.AddComponentParameter(seq++, "IsFixed", true);
            builder.AddComponentParameter(seq++, "ChildContent",
                (RenderFragment)(b => b.AddContent(0, ChildContent)));
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// With no Title the label falls back to the chart type id, for example "boxWhisker chart".
    /// </summary>
    protected virtual string AccessibleLabel =>
        string.IsNullOrEmpty(Title) ? $"{ChartType} chart" : Title;

    /// <summary>
    /// The module is imported and initChart is called only on the first render. Later renders send
    /// updateChart only once Initialized is set, so a failed first init means no updates are sent
    /// at all.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            try
            {
                // A closed circuit or a script error is swallowed so the component still renders
                // without a drawn chart.
                JsModule = await JSRuntime.InvokeAsync<IJSObjectReference>(
                    "import", "./_content/QualaRix/js/evnobexChartCore.js");
                // The .NET reference lets the script call the JSInvokable Notify* methods. It is
                // released in DisposeAsync.
                DotNetRef = DotNetObjectReference.Create(this);
                var spec = await BuildSpecAsync();
                await JsModule.InvokeVoidAsync("initChart", ElementId, spec, DotNetRef);
                Initialized = true;
            }
            catch (JSDisconnectedException) { }
            catch (JSException) { }
        }
        else if (Initialized && JsModule is not null)
        {
            try
            {
                var spec = await BuildSpecAsync();
                await JsModule.InvokeVoidAsync("updateChart", ElementId, spec);
            }
            catch (JSDisconnectedException) { }
            catch (JSException) { }
        }
    }

    /// <summary>
    /// The subclass spec is built first and shared settings are then written over it, so a subclass
    /// cannot override these fields through BuildRenderSpec.
    /// </summary>
    private async Task<EvnobexChartRenderSpec> BuildSpecAsync()
    {
        var spec = BuildRenderSpec();
        spec.ChartType = ChartType;
        spec.Fit = Fit.ToString();
        spec.Width = Width;
        spec.Height = Height;

        spec.Title = Title;
        spec.ShowTitle = ShowTitle;
        spec.ShowLegend = ShowLegend;
        spec.ShowAxes = ShowAxes;

        spec.XAxisLabel = XAxisLabel;
        spec.YAxisLabel = YAxisLabel;
        spec.ShowXAxisLabel = ShowXAxisLabel;
        spec.ShowYAxisLabel = ShowYAxisLabel;
        spec.ShowXAxisTicks = ShowXAxisTicks;
        spec.ShowYAxisTicks = ShowYAxisTicks;

        spec.ShowDataLabels = ShowDataLabels;
        spec.DataLabelFormat = DataLabelFormat;
        spec.AxisLabelColor = AxisLabelColor;
        spec.DataLabelColor = DataLabelColor;
        spec.AxisLabelFontSize = AxisLabelFontSize;
        spec.TickLabelFontSize = TickLabelFontSize;
        spec.DataLabelFontSize = DataLabelFontSize;
        spec.TitleColor = TitleColor;
        spec.TitleFontSize = TitleFontSize;

        spec.AxisLineColor = AxisLineColor;
        spec.AxisLineThickness = AxisLineThickness;
        spec.GuideLineStyle = GuideLineStyle.ToString();
        spec.ShowItemBorder = ShowItemBorder;
        spec.ItemBorderColor = ItemBorderColor;

        spec.EnableLighting = EnableLighting;
        spec.LightDirectionX = LightDirectionX;
        spec.LightDirectionY = LightDirectionY;
        spec.LightDirectionZ = LightDirectionZ;
        spec.LightSpread = LightSpread;
        spec.LightDiffuse = LightDiffuse;
        spec.LightDistance = LightDistance;

        spec.RenderMode = RenderMode.ToString();

        spec.Item3DRotationX = Item3DRotationX;
        spec.Item3DRotationY = Item3DRotationY;
        spec.Item3DRotationZ = Item3DRotationZ;
        spec.Rotation2DX = Rotation2DX;
        spec.Rotation2DY = Rotation2DY;
        spec.EnableZoom = EnableZoom;
        spec.EnableDragRotate = EnableDragRotate;
        spec.LockScale = LockScale;
        spec.Animate = AnimateOnDataChange;

        spec.Palette = Palette ?? EvnobexChartPalette.Default;
        spec.TooltipMode = TooltipMode.ToString();
        spec.AllowCopyOnBackgroundClick = AllowCopyOnBackgroundClick;

        // Only chart types that supply at least two timestamps enable the playback timeline.
        if (DatetimePlaybackEnable)
        {
            var stamps = GetTimestamps();
            // Null timestamps are dropped for the min/max range but kept as null in
            // ElementTimestampTicks, so that list stays index-aligned with spec.Elements.
            if (stamps is not null && stamps.Count > 0)
            {
                var parsed = stamps.Where(t => t.HasValue).Select(t => t!.Value).ToList();
                // A single distinct point gives no span to play, so at least two non-null stamps
                // are required.
                if (parsed.Count >= 2)
                {
                    spec.TimelineEnabled = true;
                    spec.TimelineStartUtcTicks = parsed.Min().Ticks;
                    spec.TimelineEndUtcTicks = parsed.Max().Ticks;
                    spec.PlaybackSpeed = PlaybackSpeed;
                    spec.ElementTimestampTicks = stamps.Select(t => t is null ? (long?)null : t.Value.Ticks).ToList();
                }
            }
        }

        if (TooltipMode != EvnobexChartTooltipMode.Off)
        {
            // Tooltips a subclass already put into the spec are kept, and the loop below skips
            // those ids.
            spec.Tooltips ??= new Dictionary<int, string>(spec.Elements.Count);

            // Prefer a per-item <EvnobexGraphItemTemplate> registered with this chart; fall back to the
            // TooltipContent delegate when no template child exists.
            var templateFragment = ItemTemplate?.ChildContent;
            HtmlRenderer? renderer = null;
            try
            {
                // The HtmlRenderer is created only when a template exists and is shared across all
                // elements. The finally block disposes it even if rendering one element throws.
                if (templateFragment is not null)
                    renderer = new HtmlRenderer(Services, LoggerFactory);

                foreach (var elem in spec.Elements)
                {
                    if (spec.Tooltips.ContainsKey(elem.Id)) continue;
                    var evt = new EvnobexChartElementEvent(elem.Id, elem.SeriesName, elem.Label, elem.Value, elem.DataItem);
                    if (renderer is not null && templateFragment is not null)
                    {
                        spec.Tooltips[elem.Id] = await RenderFragmentToHtmlAsync(renderer, templateFragment, evt);
                    }
                    else
                    {
                        // The delegate's result is used as raw HTML, while the fallback text is
                        // HTML-encoded. The value uses DataLabelFormat in invariant culture, so
                        // 1234.5 with "G" becomes "1234.5".
                        spec.Tooltips[elem.Id] = TooltipContent?.Invoke(evt)
                            ?? System.Net.WebUtility.HtmlEncode($"{elem.Label}: {elem.Value.ToString(DataLabelFormat, System.Globalization.CultureInfo.InvariantCulture)}");
                    }
                }
            }
            finally
            {
                if (renderer is not null)
                    await renderer.DisposeAsync();
            }
        }

        // The last spec is kept so click and hover callbacks can map an element id back to its
        // DataItem.
        _lastSpec = spec;
        return spec;
    }

    /// <summary>
    /// Render a Blazor fragment to an HTML string using the host's DI container.
    /// </summary>
    private static async Task<string> RenderFragmentToHtmlAsync(
        HtmlRenderer renderer,
        RenderFragment<EvnobexChartElementEvent> templateFragment,
        EvnobexChartElementEvent evt)
    {
        // The render must run on the HtmlRenderer's own dispatcher, which is why the work is
        // wrapped in InvokeAsync.
        return await renderer.Dispatcher.InvokeAsync(async () =>
        {
            var fragment = templateFragment(evt);
            // The fragment is passed to EvnobexFragmentHost as its Body parameter, so that name must
            // match the host's parameter.
            var parameters = ParameterView.FromDictionary(
                new Dictionary<string, object?>(1, StringComparer.Ordinal) { ["Body"] = fragment });
            var output = await renderer.RenderComponentAsync<EvnobexFragmentHost>(parameters);
            return output.ToHtmlString();
        });
    }

    private EvnobexChartRenderSpec? _lastSpec;

    /// <summary>The container's <c>id</c>.</summary>
    protected readonly string ElementId = $"evnobex-chart-{Guid.NewGuid():N}";
    protected IJSObjectReference? JsModule;
    protected DotNetObjectReference<EvnobexChartBase>? DotNetRef;
    protected bool Initialized;

    // Sizing
    [Parameter] public int Width { get; set; } = 600;
    [Parameter] public int Height { get; set; } = 400;

    // Title
    [Parameter] public string Title { get; set; } = "";
    [Parameter] public bool ShowTitle { get; set; } = true;

    // Legend
    [Parameter] public bool ShowLegend { get; set; } = true;

    // Axes
    [Parameter] public bool ShowAxes { get; set; } = true;
    [Parameter] public string XAxisLabel { get; set; } = "";
    [Parameter] public string YAxisLabel { get; set; } = "";
    [Parameter] public bool ShowXAxisLabel { get; set; } = true;
    [Parameter] public bool ShowYAxisLabel { get; set; } = true;
    [Parameter] public bool ShowXAxisTicks { get; set; } = true;
    [Parameter] public bool ShowYAxisTicks { get; set; } = true;

    // Styling
    [Parameter] public string DataLabelFormat { get; set; } = "G";
    [Parameter] public double AxisLabelFontSize { get; set; } = 12;
    [Parameter] public double TickLabelFontSize { get; set; } = 11;
    [Parameter] public double DataLabelFontSize { get; set; } = 11;
    [Parameter] public double TitleFontSize { get; set; } = 14;

    /// <summary>Stroke thickness of the X and Y axis base lines.</summary>
    [Parameter] public double AxisLineThickness { get; set; } = 1.0;

    /// <summary>Line style for guide lines.</summary>
    [Parameter] public EvnobexChartGuideLineStyle GuideLineStyle { get; set; } = EvnobexChartGuideLineStyle.Solid;
    [Parameter] public string ItemBorderColor { get; set; } = "#ffffff";

    // 3D lighting
    /// <summary>Light-source vector X. Default <c>1</c>.</summary>
    [Parameter] public double LightDirectionX { get; set; } = 1.0;
    /// <summary>Light-source vector Y. Default <c>1</c>.</summary>
    [Parameter] public double LightDirectionY { get; set; } = 1.0;
    /// <summary>Light-source vector Z. Default <c>0.7</c>.</summary>
    [Parameter] public double LightDirectionZ { get; set; } = 0.7;
    /// <summary>Light spread. Default <c>24</c>.</summary>
    [Parameter] public double LightSpread { get; set; } = 24.0;
    /// <summary>Diffuse light weight. Default <c>1</c>.</summary>
    [Parameter] public double LightDiffuse { get; set; } = 1.0;
    /// <summary>Light distance. Default <c>1</c>.</summary>
    [Parameter] public double LightDistance { get; set; } = 1.0;

    // 3D rotation
    [Parameter] public double Item3DRotationX { get; set; } = 30.0;
    [Parameter] public double Item3DRotationY { get; set; } = -30.0;

    // Interaction
    /// <summary>When <c>true</c> (default), dragging over the chart rotates the scene.</summary>
    [Parameter] public bool EnableDragRotate { get; set; } = true;

    [Parameter] public EvnobexChartTooltipMode TooltipMode { get; set; } = EvnobexChartTooltipMode.Hover;

    /// <summary>When <c>true</c> (default) the chart animates when its data changes.</summary>
    [Parameter] public bool AnimateOnDataChange { get; set; } = true;

    /// <summary>
    /// Playback rate multiplier for the <see cref="DatetimePlaybackEnable"/> timeline. Default <c>1.0</c>.
    /// </summary>
    [Parameter] public double PlaybackSpeed { get; set; } = 1.0;

    /// <summary>
    /// destroyChart runs before the module reference is disposed, because afterwards the module can
    /// no longer be called. Both calls swallow errors since the circuit may already be gone.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (JsModule is not null)
        {
            try { await JsModule.InvokeVoidAsync("destroyChart", ElementId); }
            catch { /* circuit closing */ }
            try { await JsModule.DisposeAsync(); }
            catch { /* same */ }
        }
        DotNetRef?.Dispose();
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// These methods are called from the script through DotNetRef. Argument order and types must
    /// match the script's invocation.
    /// </summary>
    [JSInvokable]
    public async Task NotifyElementClick(int elementId, string? seriesName, string? label, double value)
    {
        if (OnElementClick.HasDelegate)
            await OnElementClick.InvokeAsync(new EvnobexChartElementEvent(elementId, seriesName, label, value, ResolveDataItem(elementId)));
    }

    [JSInvokable]
    public async Task NotifyElementHover(int elementId, string? seriesName, string? label, double value)
    {
        if (OnElementHover.HasDelegate)
            await OnElementHover.InvokeAsync(new EvnobexChartElementEvent(elementId, seriesName, label, value, ResolveDataItem(elementId)));
    }

    /// <summary>
    /// This is a linear search over the last spec's elements. An unknown id, or no spec yet, gives
    /// a null DataItem.
    /// </summary>
    private object? ResolveDataItem(int elementId)
    {
        if (_lastSpec is null) return null;
        foreach (var e in _lastSpec.Elements)
            if (e.Id == elementId) return e.DataItem;
        return null;
    }

    [JSInvokable]
    public async Task NotifyHoverEnd()
    {
        if (OnElementHover.HasDelegate)
            await OnElementHover.InvokeAsync(null);
    }
}
