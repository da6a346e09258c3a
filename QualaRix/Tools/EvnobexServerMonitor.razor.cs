/*
 * Renders a live server-monitoring dashboard for one or more servers, covering CPU, GPU, memory,
 * network, processes, system information and tailed log lines. Each monitored server has a
 * ServerState, keyed by its domain. Snapshots reach it from one of three sources: a synthetic
 * generator loop in sandbox mode, an in-process collector loop when the component runs in Server
 * render mode, or a SignalR hub otherwise. Every source funnels through ApplySnapshot and
 * ApplyLogBatch inside InvokeAsync, then pushes normalized chart data to a JavaScript module and
 * re-renders. The first OnAfterRenderAsync loads the module and starts the source. Later parameter
 * sets are compared against saved values to restart collection or charts, and DisposeAsync tears
 * everything down.
 */
using System.Globalization;
using System.Text;
using Evnobex.Components.Common;
using QualaRix.ServerMonitor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.JSInterop;

namespace Evnobex.Components.Tools;

/// <summary>
/// Responsive breakpoint state (IsMobile, IsTabletOrMobile, ResponsiveClass) is read from the base
/// class and decides between the desktop section layout and the mobile card layout.
/// IAsyncDisposable lets the collection loop, hub connection and JS module be released when the
/// component leaves the page.
/// </summary>
public class EvnobexServerMonitor : EvnobexResponsiveComponentBase, IAsyncDisposable
{
    #region Parameters

    /// <summary>
    /// Second source for localized labels; L consults it only when CultureState is absent or
    /// returns null for a key.
    /// </summary>
    [CascadingParameter] public EvnobexRootComponentBase? EvnobexAppState { get; set; }

    /// <summary>
    /// First source consulted by L for every visible label, so switching culture changes text on
    /// the next render.
    /// </summary>
    [CascadingParameter] public EvnobexCultureState? CultureState { get; set; }

    /// <summary>Resolve a localization key — culture state first, root app state second, then the fallback.</summary>
    private string L(string key, string fallback) => CultureState?.T(key) ?? EvnobexAppState?.T(key) ?? fallback;

    /// <summary>
    /// Supplies BaseUri for the production-host check and turns the relative HubUrl into an
    /// absolute URI for the SignalR client.
    /// </summary>
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    /// <summary>
    /// Used only to import the JavaScript module on first render; every later JS call goes through
    /// the returned module reference.
    /// </summary>
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;

    /// <summary>
    /// The embedded style block targets "evnobex-server-monitor--tablet" and
    /// "evnobex-server-monitor--mobile", so this prefix must stay in step with those selectors for
    /// the two-column and one-column grids to apply.
    /// </summary>
    protected override string ResponsiveModifierPrefix => "evnobex-server-monitor";
    /// <summary>
    /// Each Show* flag toggles one module in rendering, in the chart list sent to JS and in the
    /// flags passed to collectors or the hub; OnParametersSetAsync compares all seven against their
    /// _prev* copies to detect a change.
    /// </summary>
    [Parameter] public bool ShowCPUMetrics { get; set; } = true;
    [Parameter] public bool ShowGPUMetrics { get; set; } = true;
    [Parameter] public bool ShowMemoryMetrics { get; set; } = true;
    [Parameter] public bool ShowNetworkUsage { get; set; } = true;
    [Parameter] public bool ShowProcessList { get; set; } = true;
    /// <summary>
    /// When false, the header is skipped entirely and the root gets the frameless class, which
    /// removes the border, radius and background.
    /// </summary>
    [Parameter] public bool ShowServerMonitorFrame { get; set; } = true;
    /// <summary>
    /// Milliseconds between collection ticks. Every loop and the hub start call raise it to at
    /// least 1000, so 500 becomes 1000 and 3000 stays 3000. A change restarts the local loop or, in
    /// hub mode, restarts hub monitoring.
    /// </summary>
    [Parameter] public int RefreshInterval { get; set; } = 2000;
    /// <summary>
    /// Written into the root element's inline style after the optional height and before Style.
    /// </summary>
    [Parameter] public string? Width { get; set; } = "100%";
    /// <summary>
    /// Caps the process rows through Take in GetSortedProcesses; the section header still reports
    /// the full process count beside the capped number.
    /// </summary>
    [Parameter] public int MaxDisplayedProcesses { get; set; } = 50;
    /// <summary>
    /// Relative hub path, resolved against NavigationManager when the connection is built.
    /// </summary>
    [Parameter] public string HubUrl { get; set; } = "/evnobex-servermonitorhub";
    /// <summary>Show the System Information section. Default: false.</summary>
    [Parameter] public bool ShowSystemInfo { get; set; }
    /// <summary>
    /// Mapped to a theme CSS class in BuildRenderTree, with any unlisted value falling back to the
    /// dark theme. After initialization, a change triggers the JS refreshTheme call so the canvases
    /// repaint with the new custom-property colours.
    /// </summary>
    [Parameter] public ServerMonitorTheme Theme { get; set; }
    /// <summary>
    /// Added to the inline style only when non-empty; otherwise the element takes its height from
    /// content and CSS.
    /// </summary>
    [Parameter] public string? Height { get; set; }
    /// <summary>
    /// Appended last to the root class list, after the theme, frame, single-widget and responsive
    /// classes.
    /// </summary>
    [Parameter] public string? CssClass { get; set; }
    /// <summary>
    /// Appended verbatim after the width declaration, so its declarations win over the computed
    /// height and width.
    /// </summary>
    [Parameter] public string? Style { get; set; }

    /// <summary>Multi-server target list. Only enabled entries are monitored; when none are given, the local web host is monitored.</summary>
    [Parameter] public List<EvnobexServerMonitorConfig>? Servers { get; set; }

    /// <summary>
    /// Fires when any metric module receives new data. Useful for wiring external notification components.
    /// </summary>
    [Parameter] public EventCallback<ServerMetricsCallbackData> OnMetricsReceived { get; set; }

    /// <summary>Use synthetic sandbox data instead of real metrics (for demos/development).</summary>
    [Parameter] public bool UseSandboxData { get; set; }

    /// <summary>Show tailing server log panels. Default: false.</summary>
    [Parameter] public bool ShowServerLogs { get; set; }

    /// <summary>Log file paths to tail when ShowServerLogs is enabled. Only used in Server render mode.</summary>
    [Parameter] public string[]? LogFilePaths { get; set; }

    /// <summary>Optional content rendered inside a summon UI (inline panel on Desktop, drawer on Tablet, bottom sheet on Mobile) containing filter/sort controls.</summary>
    [Parameter] public RenderFragment? FilterContent { get; set; }

    #endregion

    #region Private Fields

    /// <summary>
    /// Eight hex characters from a fresh Guid. It serves as the root element id, the key for every
    /// JS module call and part of each SVG gradient id, so several monitors on one page do not
    /// share chart or gradient ids.
    /// </summary>
    private readonly string _componentId = $"evnobex-srvmon-{Guid.NewGuid().ToString("N")[..8]}";
    /// <summary>
    /// Empty hides the platform badge. In Server mode it is set once from the runtime OS; in hub
    /// mode it is replaced by the hub's GetServerPlatform answer.
    /// </summary>
    private string _serverPlatform = "";

    /// <summary>
    /// Lookup by ServerId (the configured domain) for hub messages that name a server. With
    /// duplicate domains the later entry replaces the earlier one here, while both remain in
    /// _orderedStates.
    /// </summary>
    private readonly Dictionary<string, ServerState> _serverStates = new();
    /// <summary>
    /// Same states in configuration order; this drives render order, every collection loop and
    /// chart ID lists, and its count decides multi-server mode.
    /// </summary>
    private readonly List<ServerState> _orderedStates = new();

    /// <summary>
    /// Imported on first render; null until then, and every JS-dependent method returns early while
    /// it is null.
    /// </summary>
    private IJSObjectReference? _jsModule;
    /// <summary>
    /// Created in OnInitialized so it exists before the first render hands it to
    /// initResizeObserver; disposed last in DisposeAsync.
    /// </summary>
    private DotNetObjectReference<EvnobexServerMonitor>? _dotNetRef;
    /// <summary>
    /// Set on the first OnAfterRenderAsync. Until then OnParametersSetAsync does nothing, because
    /// the initial parameter pass happens before any JS module or collection exists.
    /// </summary>
    private bool _initialized;
    /// <summary>
    /// Created lazily: always in hub mode, only when a remote server exists in Server mode, never
    /// in sandbox mode unless a source change switched into it later.
    /// </summary>
    private HubConnection? _hubConnection;
    /// <summary>
    /// On mobile, the ServerId whose detail sheet is open; null means no sheet. Set by tapping or
    /// keyboard activation of a card and cleared by any IsOpenChanged callback from the sheet.
    /// </summary>
    private string? _expandedServerId;
    /// <summary>
    /// Open state of the tablet and mobile filter sheet, toggled by the header button and written
    /// back by the sheet's IsOpenChanged.
    /// </summary>
    private bool _filterPanelOpen;

    /// <summary>
    /// Token source of the running collection loop; each start cancels and disposes the previous
    /// one, so at most one loop is driven by this field.
    /// </summary>
    private CancellationTokenSource? _timerCts;
    /// <summary>
    /// True once JS initCharts reports success. It hides the SVG fallback through SvgChartClass and
    /// enables PushChartDataAsync; while false only the SVG charts are visible.
    /// </summary>
    private bool _chartsInitialized;
    /// <summary>
    /// Theme last sent to JS; set during chart initialization so the first parameter pass does not
    /// fire a redundant refreshTheme.
    /// </summary>
    private ServerMonitorTheme _prevTheme;

    /// <summary>
    /// These fields hold the parameter values as of the last SaveModuleState, letting
    /// OnParametersSetAsync tell a real change from a re-render that passed the same values.
    /// </summary>
    private bool _prevShowCpu;
    private bool _prevShowGpu;
    private bool _prevShowMem;
    private bool _prevShowNet;
    private bool _prevShowProc;
    private bool _prevShowSysInfo;
    private int _prevInterval;
    private bool _prevUseSandbox;
    /// <summary>
    /// Compared by reference, so only assigning a new list instance counts as a change; editing the
    /// same list in place is not detected.
    /// </summary>
    private List<EvnobexServerMonitorConfig>? _prevServers;
    private bool _prevShowServerLogs;

    /// <summary>
    /// Sliding window size for every metric history. It also fixes SVG spacing: 298 / 59 ≈ 5.05
    /// units per sample, so a full window of 60 samples spans x = 1 to 299.
    /// </summary>
    private const int MaxHistory = 60;

    /// <summary>Max lines to retain per log panel.</summary>
    private const int MaxLogLines = 500;

    /// <summary>
    /// When the page's host matches any entry, case-insensitively, EffectiveSandbox forces
    /// synthetic data regardless of UseSandboxData.
    /// </summary>
    private static readonly string[] _productionHostnames = ["www.qualarix.com", "qualarix.com"];

    #endregion

    #region Rendering

    /// <summary>
    /// More than one state turns on per-server section borders and titles and suppresses the
    /// single-widget styling.
    /// </summary>
    private bool IsMultiServer => _orderedStates.Count > 1;

    /// <summary>
    /// Once canvases are initialized, the SVG gets visibility:hidden; it stays in the layout and
    /// keeps the container's height while the canvas overlay draws on top.
    /// </summary>
    private string SvgChartClass => "evnobex-monitor-chart " + (_chartsInitialized ? "evnobex-monitor-svg-hidden" : "");

    /// <summary>
    /// Hand-written render tree. Each helper wraps its output in OpenRegion, so its sequence
    /// numbers restart at 0 without colliding with the caller's. Sequence numbers must stay
    /// constant per call site for Blazor's diffing, so new elements need fresh numbers within their
    /// region.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Any theme value not named here, including the default, renders with the dark palette.
        var themeClass = Theme switch
        {
            ServerMonitorTheme.Light => "evnobex-monitor-light",
            ServerMonitorTheme.Nvidia => "evnobex-monitor-nvidia",
            ServerMonitorTheme.AsusRog => "evnobex-monitor-rog",
            ServerMonitorTheme.Nord => "evnobex-monitor-nord",
            _ => "evnobex-monitor-dark"
        };

        // Counts enabled modules. With one server and exactly one module (for example only
        // ShowCPUMetrics), the single-widget class strips the outer frame so the lone card stands
        // alone.
        var moduleCount = (ShowCPUMetrics ? 1 : 0) + (ShowGPUMetrics ? 1 : 0) + (ShowMemoryMetrics ? 1 : 0) +
                          (ShowNetworkUsage ? 1 : 0) + (ShowProcessList ? 1 : 0) + (ShowSystemInfo ? 1 : 0) + (ShowServerLogs ? 1 : 0);
        var singleWidgetClass = !IsMultiServer && moduleCount == 1 ? "evnobex-monitor-single" : "";
        var responsiveClass = ResponsiveClass;
        // Trim removes only the ends; empty pieces leave inner double spaces, which a class list
        // tolerates.
        var rootClass = $"evnobex-monitor {themeClass} {(ShowServerMonitorFrame ? "" : "evnobex-monitor-frameless")} {singleWidgetClass} {responsiveClass} {CssClass}".Trim();
        // Breakpoint flags are read once per render so every branch below uses the same values.
        var isMobile = IsMobile;
        var isTabletOrMobile = IsTabletOrMobile;

        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "id", _componentId);
        __builder.AddAttribute(2, "class", rootClass);
        // Example: Height "400px", Width "100%", Style null gives "height:400px; width:100%; ".
        __builder.AddAttribute(3, "style", (string.IsNullOrEmpty(Height) ? "" : $"height:{Height}; ") + $"width:{Width}; {Style}");

        if (ShowServerMonitorFrame)
        {
            // The header carries the title, platform badge, last-update time and, on tablet or
            // mobile, the filter toggle.
            RenderHeader(__builder, isTabletOrMobile);
        }

        // On desktop the host's filter controls sit inline under the header; on tablet and mobile
        // they move into a summonable panel driven by _filterPanelOpen.
        if (FilterContent != null)
        {
            if (!isTabletOrMobile)
            {
                __builder.OpenElement(4, "div");
                __builder.AddAttribute(5, "class", "evnobex-monitor-filter-inline");
                __builder.AddContent(6, FilterContent);
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenComponent<EvnobexSummonablePanel>(7);
                __builder.AddComponentParameter(8, "Title", L("ServerMonitor_FilterSort", "Filter / Sort"));
                __builder.AddComponentParameter(9, "ShowCloseButton", true);
                __builder.AddComponentParameter(10, "TabletDrawerWidthPx", 320);
                __builder.AddComponentParameter(11, "MobileSheetHeight", "70vh");
                __builder.AddComponentParameter(12, "IsOpen", _filterPanelOpen);
                // Writing the value back keeps _filterPanelOpen in step when the panel closes
                // itself, so the header button toggles from the correct state.
                __builder.AddComponentParameter(13, "IsOpenChanged", EventCallback.Factory.Create<bool>(this, value => _filterPanelOpen = value));
                __builder.AddComponentParameter(14, "ChildContent", (RenderFragment)(childBuilder =>
                {
                    childBuilder.OpenElement(15, "div");
                    childBuilder.AddAttribute(16, "class", "evnobex-monitor-filter-sheet-body");
                    childBuilder.AddContent(17, FilterContent);
                    childBuilder.CloseElement();
                }));
                __builder.CloseComponent();
            }
        }

        // The detail sheet appears only on mobile. If the stored id no longer matches a state, for
        // example after the server list was rebuilt, GetValueOrDefault yields null and no sheet
        // renders.
        if (isMobile && _expandedServerId is not null)
        {
            var expandedState = _serverStates.GetValueOrDefault(_expandedServerId);
            if (expandedState is not null)
            {
                __builder.OpenComponent<EvnobexSummonablePanel>(18);
                __builder.AddComponentParameter(19, "IsOpen", true);
                // Any open-state change closes the sheet by clearing the id; the reported value is
                // ignored because the sheet is only rendered open.
                __builder.AddComponentParameter(20, "IsOpenChanged", EventCallback.Factory.Create<bool>(this, _ => { _expandedServerId = null; }));
                __builder.AddComponentParameter(21, "Title", expandedState.FriendlyName);
                __builder.AddComponentParameter(22, "ShowCloseButton", true);
                __builder.AddComponentParameter(23, "MobileSheetHeight", "100vh");
                // The fragment captures this state object, so the sheet shows whatever that state
                // holds at each re-render.
                __builder.AddComponentParameter(24, "ChildContent", (RenderFragment)(childBuilder => RenderDetailContent(childBuilder, expandedState)));
                __builder.CloseComponent();
            }
        }

        // Mobile gets a compact tappable card per server; other sizes get the full section with
        // cards, network, processes, system info and logs.
        foreach (var state in _orderedStates)
        {
            if (isMobile)
                RenderMobileCard(__builder, state);
            else
                RenderServerSection(__builder, state);
        }

        __builder.CloseElement();
        // The style block is emitted after the root element as its sibling, once per component
        // instance.
        __builder.AddMarkupContent(25, MonitorStyles);
    }

    private void RenderHeader(RenderTreeBuilder builder, bool isTabletOrMobile)
    {
        // Region 30 isolates the header's sequence numbers from BuildRenderTree's.
        builder.OpenRegion(30);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "evnobex-monitor-header");
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "evnobex-monitor-title");
        builder.AddMarkupContent(4, TitleIconSvg);
        builder.AddContent(5, L("ServerMonitor_Title", "Server Monitor"));
        builder.CloseElement();
        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "evnobex-monitor-meta");
        if (!string.IsNullOrEmpty(_serverPlatform))
        {
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "evnobex-monitor-platform");
            builder.AddContent(10, _serverPlatform);
            builder.CloseElement();
        }

        // Newest update time across states that have received data. Default timestamps are
        // filtered out, and DefaultIfEmpty keeps Max from throwing when none have; a default
        // result hides the time.
        var lastUpdate = _orderedStates.Count > 0
            ? _orderedStates.Where(s => s.LastUpdate != default).Select(s => s.LastUpdate).DefaultIfEmpty(default).Max()
            : default;
        if (lastUpdate != default)
        {
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "evnobex-monitor-time");
            // Shown as 24-hour local time, for example 14:05:09.
            builder.AddContent(13, lastUpdate.ToLocalTime().ToString("HH:mm:ss"));
            builder.CloseElement();
        }

        // The filter toggle exists only at tablet and mobile widths, where the filters live in a
        // panel instead of inline.
        if (isTabletOrMobile)
        {
            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "class", "evnobex-monitor-filter-btn");
            builder.AddAttribute(16, "type", "button");
            builder.AddAttribute(17, "title", L("ServerMonitor_FilterSort", "Filter / Sort"));
            builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _filterPanelOpen = !_filterPanelOpen));
            builder.AddMarkupContent(19, FilterIconSvg);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Body of the mobile detail sheet: CPU and memory charts plus network cards, with no GPU,
    /// process, system-info or log sections. Its gradient ids carry a "D" suffix, distinct from the
    /// card charts' ids.
    /// </summary>
    private void RenderDetailContent(RenderTreeBuilder builder, ServerState state)
    {
        builder.OpenRegion(40);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "evnobex-monitor-detail-scroll");

        if (ShowCPUMetrics)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "evnobex-monitor-detail-metric");
            RenderMetricTitle(builder, "evnobex-monitor-detail-metric-title", L("ServerMonitor_Cpu", "CPU"), "evnobex-mon-cpu-color", FormatLatestPercent(state.CpuHistory));
            RenderAreaChart(builder, $"{state.ServerId}-cpu", $"cpuGradD-{_componentId}-{state.ServerId}", "cpu", state.CpuHistory);
            builder.CloseElement();
        }

        if (ShowMemoryMetrics)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "evnobex-monitor-detail-metric");
            RenderMetricTitle(builder, "evnobex-monitor-detail-metric-title", L("ServerMonitor_Memory", "Memory"), "evnobex-mon-mem-color", FormatLatestPercent(state.MemHistory));
            RenderAreaChart(builder, $"{state.ServerId}-mem", $"memGradD-{_componentId}-{state.ServerId}", "mem", state.MemHistory);
            // The bar and byte figures wait until a memory snapshot has reported a positive total.
            if (state.LastMemTotal > 0)
            {
                RenderBar(builder, null, $"width:{FormatBarWidth(state.MemHistory)}%");
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "evnobex-monitor-card-detail");
                builder.OpenElement(8, "span");
                builder.AddContent(9, FormatBytes(state.LastMemUsed));
                builder.AddContent(10, " / ");
                builder.AddContent(11, FormatBytes(state.LastMemTotal));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // The network block is omitted until at least one interface has appeared in a snapshot.
        if (ShowNetworkUsage && state.NetInterfaces.Count > 0)
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "evnobex-monitor-detail-metric");
            RenderMetricTitle(builder, "evnobex-monitor-detail-metric-title", L("ServerMonitor_Network", "Network"));
            foreach (var iface in state.NetInterfaces)
                RenderNetCard(builder, state, iface, inDetailView: true);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Compact card for one server on mobile. The whole card acts as a button; click or Enter/Space
    /// sets _expandedServerId, which makes BuildRenderTree open the detail sheet for it on the next
    /// render.
    /// </summary>
    private void RenderMobileCard(RenderTreeBuilder builder, ServerState state)
    {
        builder.OpenRegion(50);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "evnobex-monitor-server-section evnobex-monitor-mobile-card");
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _expandedServerId = state.ServerId));
        builder.AddAttribute(3, "role", "button");
        builder.AddAttribute(4, "tabindex", "0");
        // Key values "Enter" and " " (space) both open the sheet; other keys are ignored.
        builder.AddAttribute(5, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, (KeyboardEventArgs e) => { if (e.Key is "Enter" or " ") _expandedServerId = state.ServerId; }));

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "evnobex-monitor-mobile-card-header");
        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "evnobex-monitor-server-title-inline");
        builder.AddContent(10, state.FriendlyName);
        builder.CloseElement();
        builder.OpenElement(11, "span");
        builder.AddAttribute(12, "class", "evnobex-monitor-mobile-card-meta");
        if (ShowCPUMetrics && state.CpuHistory.Count > 0)
        {
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "evnobex-mon-cpu-color");
            // Whole-percent display of the latest sample, for example 37.6 becomes "CPU 38%".
            builder.AddContent(15, $"CPU {state.CpuHistory[^1]:F0}%");
            builder.CloseElement();
        }
        if (ShowMemoryMetrics && state.MemHistory.Count > 0)
        {
            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "evnobex-mon-mem-color");
            builder.AddContent(18, $"MEM {state.MemHistory[^1]:F0}%");
            builder.CloseElement();
        }
        builder.AddMarkupContent(19, ChevronSvg);
        builder.CloseElement();
        builder.CloseElement();

        // Bars show only for enabled metrics; with both disabled the card shows just the name and
        // chevron.
        if (ShowCPUMetrics || ShowMemoryMetrics)
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "evnobex-monitor-mobile-card-bars");
            if (ShowCPUMetrics)
                RenderBar(builder, "margin-top:4px", $"background:var(--evnobex-mon-accent-cpu); width:{FormatBarWidth(state.CpuHistory)}%");
            if (ShowMemoryMetrics)
                RenderBar(builder, "margin-top:4px", $"width:{FormatBarWidth(state.MemHistory)}%");
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Full desktop and tablet section for one server. The section class and title appear only in
    /// multi-server mode, and each module renders only when its flag is on.
    /// </summary>
    private void RenderServerSection(RenderTreeBuilder builder, ServerState state)
    {
        builder.OpenRegion(60);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", IsMultiServer ? "evnobex-monitor-server-section" : "");
        if (IsMultiServer)
        {
            RenderTextDiv(builder, "evnobex-monitor-server-title", state.FriendlyName);
        }

        RenderMetricCards(builder, state);

        if (ShowNetworkUsage)
            RenderNetworkSection(builder, state);

        if (ShowProcessList)
            RenderProcessSection(builder, state);

        // System info needs both the flag and a snapshot that carried the data, so it stays hidden
        // until the first such snapshot.
        if (ShowSystemInfo && state.SystemInfo is not null)
            RenderSystemInfoSection(builder, state.SystemInfo);

        if (ShowServerLogs)
            RenderLogSection(builder, state);

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Grid of CPU, GPU and memory cards. Each card header shows the latest value, and its body
    /// holds the chart plus details that appear once the relevant snapshot fields are known.
    /// </summary>
    private void RenderMetricCards(RenderTreeBuilder builder, ServerState state)
    {
        builder.OpenRegion(70);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "evnobex-monitor-grid");

        if (ShowCPUMetrics)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "evnobex-monitor-card");
            RenderMetricTitle(builder, "evnobex-monitor-card-header", L("ServerMonitor_Cpu", "CPU"), "evnobex-mon-cpu-color", FormatLatestPercent(state.CpuHistory));
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "evnobex-monitor-card-body");
            RenderAreaChart(builder, $"{state.ServerId}-cpu", $"cpuGrad-{_componentId}-{state.ServerId}", "cpu", state.CpuHistory);
            // Per-core bars wait for a CPU snapshot with per-core data; the core count shown below
            // is the array length.
            if (state.LastCpuCores is not null)
            {
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "evnobex-monitor-cores");
                for (int ci = 0; ci < state.LastCpuCores.Length; ci++)
                {
                    var pct = state.LastCpuCores[ci];
                    // CoreTopProcess may be null or shorter than the core array, so the index is
                    // bounds-checked before use.
                    var proc = (state.CoreTopProcess is not null && ci < state.CoreTopProcess.Length) ? state.CoreTopProcess[ci] : null;
                    // Example tooltip: "Core 2: 45%" followed by a new line and "worker (12.3%)";
                    // without a top process only the first line appears.
                    var tooltip = proc is not null ? $"Core {ci}: {pct:F0}%\n{proc}" : $"Core {ci}: {pct:F0}%";
                    builder.OpenElement(8, "div");
                    builder.AddAttribute(9, "class", "evnobex-monitor-core");
                    builder.AddAttribute(10, "title", tooltip);
                    builder.OpenElement(11, "div");
                    builder.AddAttribute(12, "class", "evnobex-monitor-core-fill");
                    // Invariant culture keeps the number in the CSS width plain regardless of the
                    // current culture.
                    builder.AddAttribute(13, "style", "width:" + pct.ToString("F0", CultureInfo.InvariantCulture) + "%");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "evnobex-monitor-card-detail");
                builder.AddContent(16, state.LastCpuCores.Length);
                builder.AddContent(17, " ");
                builder.AddContent(18, L("ServerMonitor_CoresUnit", "cores"));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        if (ShowGPUMetrics)
        {
            // When available, the latest utilization or 0 if no sample exists yet, for example
            // "73%"; otherwise the localized N/A text.
            var gpuValue = state.GpuAvailable
                ? $"{(state.GpuHistory.Count > 0 ? state.GpuHistory[^1] : 0):F0}%"
                : L("ServerMonitor_NotAvailable", "N/A");
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "evnobex-monitor-card");
            RenderMetricTitle(builder, "evnobex-monitor-card-header", L("ServerMonitor_Gpu", "GPU"), "evnobex-mon-gpu-color", gpuValue);
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "evnobex-monitor-card-body");
            // An unavailable GPU gets a placeholder message instead of a chart; GpuAvailable
            // reflects the most recent GPU snapshot.
            if (state.GpuAvailable)
            {
                RenderAreaChart(builder, $"{state.ServerId}-gpu", $"gpuGrad-{_componentId}-{state.ServerId}", "gpu", state.GpuHistory);
                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "evnobex-monitor-card-detail");
                if (!string.IsNullOrEmpty(state.GpuName))
                {
                    builder.OpenElement(25, "span");
                    builder.AddContent(26, state.GpuName);
                    builder.CloseElement();
                }
                // VRAM details need a positive total; a zero total from a GPU that reports no
                // memory hides the line.
                if (state.GpuMemTotal > 0)
                {
                    builder.OpenElement(27, "span");
                    builder.AddContent(28, L("ServerMonitor_Vram", "VRAM:"));
                    builder.AddContent(29, " ");
                    builder.AddContent(30, FormatBytes(state.GpuMemUsed));
                    builder.AddContent(31, " / ");
                    builder.AddContent(32, FormatBytes(state.GpuMemTotal));
                    builder.CloseElement();
                }
                // Temperature is optional and shown rounded, for example 64.7 becomes "65 °C".
                if (state.GpuTemp.HasValue)
                {
                    builder.OpenElement(33, "span");
                    builder.AddContent(34, state.GpuTemp.Value.ToString("F0"));
                    builder.AddContent(35, " °C");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            else
            {
                RenderTextDiv(builder, "evnobex-monitor-unavailable", L("ServerMonitor_GpuUnavailable", "GPU metrics unavailable on this system"));
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        if (ShowMemoryMetrics)
        {
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "evnobex-monitor-card");
            RenderMetricTitle(builder, "evnobex-monitor-card-header", L("ServerMonitor_Memory", "Memory"), "evnobex-mon-mem-color", FormatLatestPercent(state.MemHistory));
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "evnobex-monitor-card-body");
            RenderAreaChart(builder, $"{state.ServerId}-mem", $"memGrad-{_componentId}-{state.ServerId}", "mem", state.MemHistory);
            // As in the mobile view, the memory bar and byte figures wait for a positive total;
            // this card also shows the host process's working set.
            if (state.LastMemTotal > 0)
            {
                RenderBar(builder, null, $"width:{FormatBarWidth(state.MemHistory)}%");
                builder.OpenElement(40, "div");
                builder.AddAttribute(41, "class", "evnobex-monitor-card-detail");
                builder.OpenElement(42, "span");
                builder.AddContent(43, FormatBytes(state.LastMemUsed));
                builder.AddContent(44, " / ");
                builder.AddContent(45, FormatBytes(state.LastMemTotal));
                builder.CloseElement();
                builder.OpenElement(46, "span");
                builder.AddContent(47, "Process: ");
                builder.AddContent(48, FormatBytes(state.LastMemProcess));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Network section for one server: a grid of interface cards, or a placeholder while no
    /// interface has been seen.
    /// </summary>
    private void RenderNetworkSection(RenderTreeBuilder builder, ServerState state)
    {
        builder.OpenRegion(80);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "evnobex-monitor-section");
        RenderTextDiv(builder, "evnobex-monitor-section-header", L("ServerMonitor_Network", "Network"));
        if (state.NetInterfaces.Count > 0)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "evnobex-monitor-net-grid");
            foreach (var iface in state.NetInterfaces)
                RenderNetCard(builder, state, iface, inDetailView: false);
            builder.CloseElement();
        }
        else
        {
            RenderTextDiv(builder, "evnobex-monitor-unavailable", L("ServerMonitor_NoNetworkInterfaces", "No active network interfaces detected"));
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// One interface card with the latest send and receive rates and a dual-series chart. Both
    /// series are scaled to one shared maximum from GetNetMaxThroughput, so their heights are
    /// comparable.
    /// </summary>
    private void RenderNetCard(RenderTreeBuilder builder, ServerState state, string iface, bool inDetailView)
    {
        var sendHist = state.NetSendHistory.GetValueOrDefault(iface);
        var recvHist = state.NetRecvHistory.GetValueOrDefault(iface);
        var maxThroughput = GetNetMaxThroughput(state, iface);

        builder.OpenRegion(90);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "evnobex-monitor-net-card");
        if (inDetailView)
            builder.AddAttribute(2, "style", "margin-bottom:8px");
        RenderTextDiv(builder, "evnobex-monitor-net-name", iface);
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "evnobex-monitor-net-stats");
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "evnobex-mon-net-send-color");
        builder.AddContent(7, "↑ ");
        // The latest sample is formatted per second; an absent or empty history shows "0 B/s".
        builder.AddContent(8, sendHist?.Count > 0 ? FormatBytesPerSec(sendHist[^1]) : "0 B/s");
        builder.CloseElement();
        builder.OpenElement(9, "span");
        builder.AddAttribute(10, "class", "evnobex-mon-net-recv-color");
        builder.AddContent(11, "↓ ");
        builder.AddContent(12, recvHist?.Count > 0 ? FormatBytesPerSec(recvHist[^1]) : "0 B/s");
        builder.CloseElement();
        builder.CloseElement();

        // ApplySnapshot creates both histories together, so this check only fails for a name that
        // never arrived in a snapshot.
        if (sendHist is not null && recvHist is not null)
        {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "evnobex-monitor-chart-container evnobex-monitor-chart-container-sm");
            builder.OpenElement(15, "canvas");
            // The chart id follows "{ServerId}-net-{iface}", the same key InitChartsAsync
            // registers and PushChartDataAsync fills.
            builder.AddAttribute(16, "data-chart-id", $"{state.ServerId}-net-{iface}");
            builder.AddAttribute(17, "class", "evnobex-monitor-canvas evnobex-monitor-canvas-sm");
            builder.CloseElement();
            builder.OpenElement(18, "svg");
            builder.AddAttribute(19, "viewBox", "0 0 300 100");
            builder.AddAttribute(20, "class", SvgChartClass);
            builder.AddAttribute(21, "preserveAspectRatio", "none");
            // Grid lines are left out of the smaller detail-view chart.
            if (!inDetailView)
                builder.AddMarkupContent(22, GridLinesMarkup);
            // Send is drawn first and receive second, so the receive series paints over send where
            // they overlap.
            foreach (var (history, accent) in new[] { (sendHist, "net-send"), (recvHist, "net-recv") })
            {
                builder.OpenElement(23, "polygon");
                builder.AddAttribute(24, "points", GetFillPolygonPoints(history, maxThroughput));
                builder.AddAttribute(25, "fill", $"var(--evnobex-mon-accent-{accent})");
                builder.AddAttribute(26, "fill-opacity", "0.2");
                builder.CloseElement();
                builder.OpenElement(27, "polyline");
                builder.AddAttribute(28, "points", GetPolylinePoints(history, maxThroughput));
                builder.AddAttribute(29, "fill", "none");
                builder.AddAttribute(30, "stroke", $"var(--evnobex-mon-accent-{accent})");
                builder.AddAttribute(31, "stroke-width", "1.5");
                builder.AddAttribute(32, "vector-effect", "non-scaling-stroke");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Process table for one server. The header count uses the full snapshot, while rows come from
    /// the cached, sorted and truncated SortedProcessList through Virtualize.
    /// </summary>
    private void RenderProcessSection(RenderTreeBuilder builder, ServerState state)
    {
        builder.OpenRegion(100);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "evnobex-monitor-section evnobex-monitor-processes");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "evnobex-monitor-section-header");
        builder.AddContent(4, L("ServerMonitor_Processes", "Processes"));
        if (state.CurrentProcesses is not null)
        {
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "evnobex-monitor-process-count");
            builder.AddContent(7, " (showing ");
            // Example: 230 processes with MaxDisplayedProcesses 50 shows "(showing 50 of 230)".
            builder.AddContent(8, Math.Min(state.CurrentProcesses.Length, MaxDisplayedProcesses));
            builder.AddContent(9, " of ");
            builder.AddContent(10, state.CurrentProcesses.Length);
            builder.AddContent(11, ")");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "evnobex-monitor-table-wrap");
        builder.OpenElement(14, "table");
        builder.AddAttribute(15, "class", "evnobex-monitor-table");
        builder.OpenElement(16, "thead");
        builder.OpenElement(17, "tr");
        // The column keys passed here must match the cases in GetSortedProcesses; an unmatched key
        // falls back to CPU-descending order.
        RenderSortHeader(builder, state, "Pid", L("ServerMonitor_ColPid", "PID"));
        RenderSortHeader(builder, state, "Name", L("ServerMonitor_ColName", "Name"), " evnobex-monitor-col-name");
        RenderSortHeader(builder, state, "CpuPercent", L("ServerMonitor_ColCpuPct", "CPU %"));
        RenderSortHeader(builder, state, "MemoryBytes", L("ServerMonitor_ColMemory", "Memory"));
        RenderSortHeader(builder, state, "Status", L("ServerMonitor_ColStatus", "Status"));
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(18, "tbody");
        if (state.CurrentProcesses is not null)
        {
            // ItemSize 28 matches the 28px row height in the styles, so Virtualize's spacer sizes
            // line up; OverscanCount renders 10 extra rows beyond the visible range.
            builder.OpenComponent<Virtualize<ProcessInfo>>(19);
            builder.AddComponentParameter(20, "Items", state.SortedProcessList);
            builder.AddComponentParameter(21, "OverscanCount", 10);
            builder.AddComponentParameter(22, "ItemSize", 28f);
            builder.AddComponentParameter(23, "ItemContent", (RenderFragment<ProcessInfo>)(proc => itemBuilder =>
            {
                itemBuilder.OpenElement(0, "tr");
                itemBuilder.OpenElement(1, "td");
                itemBuilder.AddContent(2, proc.Pid);
                itemBuilder.CloseElement();
                itemBuilder.OpenElement(3, "td");
                itemBuilder.AddAttribute(4, "class", "evnobex-monitor-col-name");
                itemBuilder.AddAttribute(5, "title", proc.Name);
                itemBuilder.AddContent(6, proc.Name);
                itemBuilder.CloseElement();
                itemBuilder.OpenElement(7, "td");
                itemBuilder.AddContent(8, proc.CpuPercent.ToString("F1"));
                itemBuilder.CloseElement();
                itemBuilder.OpenElement(9, "td");
                itemBuilder.AddContent(10, FormatBytes(proc.MemoryBytes));
                itemBuilder.CloseElement();
                itemBuilder.OpenElement(11, "td");
                itemBuilder.OpenElement(12, "span");
                // Any status other than exactly "Running" gets the warning colour.
                itemBuilder.AddAttribute(13, "class", proc.Status == "Running" ? "" : "evnobex-monitor-status-warn");
                itemBuilder.AddContent(14, proc.Status);
                itemBuilder.CloseElement();
                itemBuilder.CloseElement();
                itemBuilder.CloseElement();
            }));
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Clickable header cell. Sorting is stored per ServerState, so each server's table sorts on
    /// its own; extraClass is concatenated directly and therefore starts with a space.
    /// </summary>
    private void RenderSortHeader(RenderTreeBuilder builder, ServerState state, string column, string label, string extraClass = "")
    {
        builder.OpenRegion(110);
        builder.OpenElement(0, "th");
        builder.AddAttribute(1, "class", SortClass(state, column) + extraClass);
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SortBy(state, column)));
        builder.AddContent(3, label);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// System information for one server: CPU model and cores with optional clock, RAM totals, OS
    /// version and a bar per disk.
    /// </summary>
    private void RenderSystemInfoSection(RenderTreeBuilder builder, SystemInfoData info)
    {
        builder.OpenRegion(120);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "evnobex-monitor-section");
        RenderTextDiv(builder, "evnobex-monitor-section-header", L("ServerMonitor_SystemInformation", "System Information"));
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "evnobex-monitor-sysinfo");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "evnobex-monitor-sysinfo-group");
        RenderTextDiv(builder, "evnobex-monitor-sysinfo-label", L("ServerMonitor_Cpu", "CPU"));
        RenderTextDiv(builder, "evnobex-monitor-sysinfo-value", info.CpuModel);
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "evnobex-monitor-sysinfo-detail");
        builder.AddContent(8, info.LogicalCores);
        builder.AddContent(9, " ");
        builder.AddContent(10, L("ServerMonitor_LogicalCores", "logical cores"));
        if (info.CpuClockMhz.HasValue)
        {
            builder.AddContent(11, " · ");
            // Clock speeds of 1000 MHz or more display in GHz, for example 3600 becomes "3.60 GHz"
            // while 800 stays "800 MHz".
            builder.AddContent(12, info.CpuClockMhz.Value >= 1000
                ? $"{info.CpuClockMhz.Value / 1000.0:F2} GHz"
                : $"{info.CpuClockMhz.Value:F0} MHz");
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "evnobex-monitor-sysinfo-group");
        RenderTextDiv(builder, "evnobex-monitor-sysinfo-label", L("ServerMonitor_Memory", "Memory"));
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "evnobex-monitor-sysinfo-value");
        builder.AddContent(17, FormatBytes(info.TotalRamBytes));
        builder.AddContent(18, " ");
        builder.AddContent(19, L("ServerMonitor_Total", "Total"));
        builder.CloseElement();
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "evnobex-monitor-sysinfo-detail");
        builder.AddContent(22, L("ServerMonitor_Used", "Used:"));
        builder.AddContent(23, " ");
        builder.AddContent(24, FormatBytes(info.UsedRamBytes));
        builder.AddContent(25, " · ");
        builder.AddContent(26, L("ServerMonitor_Free", "Free:"));
        builder.AddContent(27, " ");
        builder.AddContent(28, FormatBytes(info.FreeRamBytes));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "evnobex-monitor-sysinfo-group");
        RenderTextDiv(builder, "evnobex-monitor-sysinfo-label", L("ServerMonitor_Os", "OS"));
        RenderTextDiv(builder, "evnobex-monitor-sysinfo-value", info.OsVersion);
        builder.CloseElement();

        if (info.Disks.Length > 0)
        {
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "evnobex-monitor-sysinfo-group");
            RenderTextDiv(builder, "evnobex-monitor-sysinfo-label", L("ServerMonitor_Disks", "Disks"));
            foreach (var disk in info.Disks)
            {
                // Invariant-formatted percentage for the bar width, for example 250 GB used of 500
                // GB gives "50". A zero-byte total yields "0" instead of dividing by zero.
                var usedPercent = disk.TotalBytes > 0
                    ? ((double)disk.UsedBytes / disk.TotalBytes * 100).ToString("F0", CultureInfo.InvariantCulture)
                    : "0";
                builder.OpenElement(33, "div");
                builder.AddAttribute(34, "class", "evnobex-monitor-sysinfo-disk");
                builder.OpenElement(35, "span");
                builder.AddAttribute(36, "class", "evnobex-monitor-sysinfo-disk-name");
                builder.AddContent(37, disk.Name);
                builder.CloseElement();
                builder.OpenElement(38, "span");
                builder.AddContent(39, $"{FormatBytes(disk.UsedBytes)} / {FormatBytes(disk.TotalBytes)} ({disk.DriveFormat})");
                builder.CloseElement();
                RenderBar(builder, "margin-top:3px", $"width:{usedPercent}%");
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// One terminal-style panel per log label, in the order ApplyLogBatch first saw them. The
    /// data-log-id matches the id ScrollLogsToBottom sends to JS.
    /// </summary>
    private void RenderLogSection(RenderTreeBuilder builder, ServerState state)
    {
        builder.OpenRegion(130);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "evnobex-monitor-section");
        RenderTextDiv(builder, "evnobex-monitor-section-header", L("ServerMonitor_ServerLogs", "Server Logs"));
        if (state.LogFileLabels.Count > 0)
        {
            foreach (var label in state.LogFileLabels)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "evnobex-monitor-log-panel");
                RenderTextDiv(builder, "evnobex-monitor-log-label", label);
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "evnobex-monitor-log-terminal");
                builder.AddAttribute(6, "data-log-id", $"{state.ServerId}-log-{label}");
                // A label with an empty buffer, for example after a backfill with no lines, shows
                // the waiting message.
                if (state.LogBuffers.TryGetValue(label, out var logBuf) && logBuf.Count > 0)
                {
                    foreach (var logLine in logBuf)
                        RenderTextDiv(builder, "evnobex-monitor-log-line", logLine);
                }
                else
                {
                    RenderTextDiv(builder, "evnobex-monitor-log-waiting", L("ServerMonitor_WaitingForLogs", "Waiting for log data..."));
                }
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        else
        {
            RenderTextDiv(builder, "evnobex-monitor-unavailable", L("ServerMonitor_NoLogFiles", "No log files configured"));
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Chart pair sharing one container: a canvas that the JS module draws into, and an SVG
    /// fallback in a 300×100 viewBox stretched to fit. Percentage series are scaled against 100.
    /// </summary>
    private void RenderAreaChart(RenderTreeBuilder builder, string chartId, string gradientId, string accent, List<double> history)
    {
        builder.OpenRegion(140);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "evnobex-monitor-chart-container");
        builder.OpenElement(2, "canvas");
        builder.AddAttribute(3, "data-chart-id", chartId);
        builder.AddAttribute(4, "class", "evnobex-monitor-canvas");
        builder.CloseElement();
        builder.OpenElement(5, "svg");
        builder.AddAttribute(6, "viewBox", "0 0 300 100");
        builder.AddAttribute(7, "class", SvgChartClass);
        builder.AddAttribute(8, "preserveAspectRatio", "none");
        builder.AddMarkupContent(9, GridLinesMarkup);
        builder.OpenElement(10, "defs");
        builder.OpenElement(11, "linearGradient");
        builder.AddAttribute(12, "id", gradientId);
        builder.AddAttribute(13, "x1", "0");
        builder.AddAttribute(14, "y1", "0");
        builder.AddAttribute(15, "x2", "0");
        builder.AddAttribute(16, "y2", "1");
        // Vertical gradient from 0.4 opacity at the top to 0.05 at the bottom, in the accent
        // colour of the given metric.
        builder.AddMarkupContent(17, $"<stop offset=\"0%\" stop-color=\"var(--evnobex-mon-accent-{accent})\" stop-opacity=\"0.4\"></stop><stop offset=\"100%\" stop-color=\"var(--evnobex-mon-accent-{accent})\" stop-opacity=\"0.05\"></stop>");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(18, "polygon");
        builder.AddAttribute(19, "points", GetFillPolygonPoints(history, 100));
        builder.AddAttribute(20, "fill", $"url(#{gradientId})");
        builder.CloseElement();
        builder.OpenElement(21, "polyline");
        builder.AddAttribute(22, "points", GetPolylinePoints(history, 100));
        builder.AddAttribute(23, "fill", "none");
        builder.AddAttribute(24, "stroke", $"var(--evnobex-mon-accent-{accent})");
        builder.AddAttribute(25, "stroke-width", "1.5");
        builder.AddAttribute(26, "vector-effect", "non-scaling-stroke");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Label row for a card or detail panel; the value span is added only when a valueClass is
    /// supplied, which the network title omits.
    /// </summary>
    private static void RenderMetricTitle(RenderTreeBuilder builder, string containerClass, string label, string? valueClass = null, string? value = null)
    {
        builder.OpenRegion(150);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", containerClass);
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "evnobex-monitor-card-label");
        builder.AddContent(4, label);
        builder.CloseElement();
        if (valueClass is not null)
        {
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", $"evnobex-monitor-card-value {valueClass}");
            builder.AddContent(7, value);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Track and fill bar; fillStyle carries the width percentage and may override the fill colour.
    /// </summary>
    private static void RenderBar(RenderTreeBuilder builder, string? barStyle, string fillStyle)
    {
        builder.OpenRegion(160);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "evnobex-monitor-mem-bar");
        if (barStyle is not null)
            builder.AddAttribute(2, "style", barStyle);
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "evnobex-monitor-mem-fill");
        builder.AddAttribute(5, "style", fillStyle);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Shared helper for a single text div; null text renders an empty div.
    /// </summary>
    private static void RenderTextDiv(RenderTreeBuilder builder, string cssClass, string? text)
    {
        builder.OpenRegion(170);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", cssClass);
        builder.AddContent(2, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Latest sample to one decimal, for example 42.37 gives "42.4%"; an empty history shows an em
    /// dash.
    /// </summary>
    private static string FormatLatestPercent(List<double> history) =>
        history.Count > 0 ? $"{history[^1]:F1}%" : "—";

    /// <summary>
    /// Latest sample rounded for a CSS width, for example 63.6 gives "64"; invariant culture keeps
    /// the value plain, and an empty history gives "0".
    /// </summary>
    private static string FormatBarWidth(List<double> history) =>
        history.Count > 0 ? history[^1].ToString("F0", CultureInfo.InvariantCulture) : "0";

    private const string TitleIconSvg = """<svg xmlns="http://www.w3.org/2000/svg" width="16" height="16" viewBox="0 0 24 24" fill="none" stroke="currentColor" stroke-width="2" stroke-linecap="round" stroke-linejoin="round"><rect x="2" y="3" width="20" height="14" rx="2" ry="2"></rect><line x1="8" y1="21" x2="16" y2="21"></line><line x1="12" y1="17" x2="12" y2="21"></line></svg>""";

    private const string FilterIconSvg = """<svg xmlns="http://www.w3.org/2000/svg" width="16" height="16" viewBox="0 0 24 24" fill="none" stroke="currentColor" stroke-width="2" stroke-linecap="round" stroke-linejoin="round"><line x1="4" y1="6" x2="20" y2="6"></line><line x1="8" y1="12" x2="16" y2="12"></line><line x1="11" y1="18" x2="13" y2="18"></line></svg>""";

    private const string ChevronSvg = """<svg xmlns="http://www.w3.org/2000/svg" width="14" height="14" viewBox="0 0 24 24" fill="none" stroke="currentColor" stroke-width="2" stroke-linecap="round" stroke-linejoin="round" style="opacity:0.6; flex-shrink:0"><polyline points="9 18 15 12 9 6"></polyline></svg>""";

    /// <summary>
    /// Horizontal guides at y = 25, 50 and 75, the quarter marks of the 100-unit chart height;
    /// non-scaling stroke keeps them thin when the SVG is stretched.
    /// </summary>
    private const string GridLinesMarkup = """<line x1="0" y1="25" x2="300" y2="25" stroke="var(--evnobex-mon-grid)" stroke-width="0.5" vector-effect="non-scaling-stroke"></line><line x1="0" y1="50" x2="300" y2="50" stroke="var(--evnobex-mon-grid)" stroke-width="0.5" vector-effect="non-scaling-stroke"></line><line x1="0" y1="75" x2="300" y2="75" stroke="var(--evnobex-mon-grid)" stroke-width="0.5" vector-effect="non-scaling-stroke"></line>""";

    /// <summary>
    /// Each theme class defines the same set of CSS custom properties, and the layout rules below
    /// read only those properties, so switching the theme class recolours everything.
    /// </summary>
    private const string MonitorStyles = """
    <style>
    .evnobex-monitor-dark {
        --evnobex-mon-bg: #1e1e2e;
        --evnobex-mon-card-bg: #181825;
        --evnobex-mon-border: #313244;
        --evnobex-mon-text: #cdd6f4;
        --evnobex-mon-text-muted: #a6adc8;
        --evnobex-mon-accent-cpu: #a6e3a1;
        --evnobex-mon-accent-gpu: #f38ba8;
        --evnobex-mon-accent-mem: #89b4fa;
        --evnobex-mon-accent-net-send: #fab387;
        --evnobex-mon-accent-net-recv: #94e2d5;
        --evnobex-mon-table-header: #181825;
        --evnobex-mon-table-row-hover: rgba(205,214,244,0.04);
        --evnobex-mon-table-border: rgba(205,214,244,0.06);
        --evnobex-mon-grid: rgba(205,214,244,0.07);
        --evnobex-mon-chart-bg: rgba(0,0,0,0.2);
        --evnobex-mon-header-bg: rgba(0,0,0,0.15);
        --evnobex-mon-status-warn: #fab387;
        --evnobex-mon-log-bg: #11111b;
        --evnobex-mon-log-text: #cdd6f4;
        --evnobex-mon-padding: 10px;
        --evnobex-mon-gap: 10px;
    }

    .evnobex-monitor-light {
        --evnobex-mon-bg: #ffffff;
        --evnobex-mon-card-bg: #f8f9fa;
        --evnobex-mon-border: #dee2e6;
        --evnobex-mon-text: #212529;
        --evnobex-mon-text-muted: #6c757d;
        --evnobex-mon-accent-cpu: #198754;
        --evnobex-mon-accent-gpu: #dc3545;
        --evnobex-mon-accent-mem: #2563eb;
        --evnobex-mon-accent-net-send: #fd7e14;
        --evnobex-mon-accent-net-recv: #20c997;
        --evnobex-mon-table-header: #f1f3f5;
        --evnobex-mon-table-row-hover: rgba(0,0,0,0.03);
        --evnobex-mon-table-border: rgba(0,0,0,0.08);
        --evnobex-mon-grid: rgba(0,0,0,0.08);
        --evnobex-mon-chart-bg: rgba(0,0,0,0.03);
        --evnobex-mon-header-bg: rgba(0,0,0,0.04);
        --evnobex-mon-status-warn: #fd7e14;
        --evnobex-mon-log-bg: #f1f3f5;
        --evnobex-mon-log-text: #212529;
        --evnobex-mon-padding: 10px;
        --evnobex-mon-gap: 10px;
    }

    .evnobex-monitor-nvidia {
        --evnobex-mon-bg: #1a1a1a;
        --evnobex-mon-card-bg: #242424;
        --evnobex-mon-border: #3a3a3a;
        --evnobex-mon-text: #e8e8e8;
        --evnobex-mon-text-muted: #8a8a8a;
        --evnobex-mon-accent-cpu: #76b900;
        --evnobex-mon-accent-gpu: #76b900;
        --evnobex-mon-accent-mem: #76b900;
        --evnobex-mon-accent-net-send: #a8d94a;
        --evnobex-mon-accent-net-recv: #4a9e00;
        --evnobex-mon-table-header: #1e1e1e;
        --evnobex-mon-table-row-hover: rgba(118,185,0,0.06);
        --evnobex-mon-table-border: rgba(255,255,255,0.06);
        --evnobex-mon-grid: rgba(118,185,0,0.12);
        --evnobex-mon-chart-bg: rgba(0,0,0,0.3);
        --evnobex-mon-header-bg: rgba(118,185,0,0.08);
        --evnobex-mon-status-warn: #f5a623;
        --evnobex-mon-log-bg: #0a0a0a;
        --evnobex-mon-log-text: #b0b8a0;
        --evnobex-mon-padding: 10px;
        --evnobex-mon-gap: 10px;
    }

    .evnobex-monitor-rog {
        --evnobex-mon-bg: #0d0d0d;
        --evnobex-mon-card-bg: #1a1a1a;
        --evnobex-mon-border: #333333;
        --evnobex-mon-text: #e0e0e0;
        --evnobex-mon-text-muted: #888888;
        --evnobex-mon-accent-cpu: #ff0032;
        --evnobex-mon-accent-gpu: #ff0032;
        --evnobex-mon-accent-mem: #ff0032;
        --evnobex-mon-accent-net-send: #ff4d6a;
        --evnobex-mon-accent-net-recv: #cc0028;
        --evnobex-mon-table-header: #141414;
        --evnobex-mon-table-row-hover: rgba(255,0,50,0.06);
        --evnobex-mon-table-border: rgba(255,255,255,0.06);
        --evnobex-mon-grid: rgba(255,0,50,0.12);
        --evnobex-mon-chart-bg: rgba(0,0,0,0.35);
        --evnobex-mon-header-bg: rgba(255,0,50,0.08);
        --evnobex-mon-status-warn: #f5a623;
        --evnobex-mon-log-bg: #080808;
        --evnobex-mon-log-text: #c0c0c0;
        --evnobex-mon-padding: 10px;
        --evnobex-mon-gap: 10px;
    }

    .evnobex-monitor-nord {
        --evnobex-mon-bg: #2e3440;
        --evnobex-mon-card-bg: #272c36;
        --evnobex-mon-border: #3b4252;
        --evnobex-mon-text: #eceff4;
        --evnobex-mon-text-muted: #d8dee9;
        --evnobex-mon-accent-cpu: #a3be8c;
        --evnobex-mon-accent-gpu: #bf616a;
        --evnobex-mon-accent-mem: #81a1c1;
        --evnobex-mon-accent-net-send: #ebcb8b;
        --evnobex-mon-accent-net-recv: #88c0d0;
        --evnobex-mon-table-header: #242933;
        --evnobex-mon-table-row-hover: rgba(236,239,244,0.04);
        --evnobex-mon-table-border: rgba(236,239,244,0.06);
        --evnobex-mon-grid: rgba(136,192,208,0.10);
        --evnobex-mon-chart-bg: rgba(0,0,0,0.2);
        --evnobex-mon-header-bg: rgba(136,192,208,0.08);
        --evnobex-mon-status-warn: #ebcb8b;
        --evnobex-mon-log-bg: #242933;
        --evnobex-mon-log-text: #d8dee9;
        --evnobex-mon-padding: 10px;
        --evnobex-mon-gap: 10px;
    }

    .evnobex-monitor-dracula {
        --evnobex-mon-bg: #282a36;
        --evnobex-mon-card-bg: #21222c;
        --evnobex-mon-border: #44475a;
        --evnobex-mon-text: #f8f8f2;
        --evnobex-mon-text-muted: #bfc7d5;
        --evnobex-mon-accent-cpu: #50fa7b;
        --evnobex-mon-accent-gpu: #ff79c6;
        --evnobex-mon-accent-mem: #bd93f9;
        --evnobex-mon-accent-net-send: #f1fa8c;
        --evnobex-mon-accent-net-recv: #8be9fd;
        --evnobex-mon-table-header: #191a21;
        --evnobex-mon-table-row-hover: rgba(248,248,242,0.04);
        --evnobex-mon-table-border: rgba(248,248,242,0.06);
        --evnobex-mon-grid: rgba(189,147,249,0.10);
        --evnobex-mon-chart-bg: rgba(0,0,0,0.25);
        --evnobex-mon-header-bg: rgba(189,147,249,0.08);
        --evnobex-mon-status-warn: #ffb86c;
        --evnobex-mon-log-bg: #191a21;
        --evnobex-mon-log-text: #f8f8f2;
        --evnobex-mon-padding: 10px;
        --evnobex-mon-gap: 10px;
    }

    .evnobex-monitor {
        display: flex;
        flex-direction: column;
        background-color: var(--evnobex-mon-bg);
        color: var(--evnobex-mon-text);
        border: 1px solid var(--evnobex-mon-border);
        border-radius: var(--evnobex-border-radius, 6px);
        overflow: auto;
        font-family: "Segoe UI", "Ubuntu", system-ui, -apple-system, sans-serif;
        font-size: 0.875rem;
        line-height: 1.4;
    }

    .evnobex-monitor-frameless {
        border: none;
        border-radius: 0;
        background-color: transparent;
    }

    .evnobex-monitor-header {
        display: flex;
        justify-content: space-between;
        align-items: center;
        padding: 10px 14px;
        border-bottom: 1px solid var(--evnobex-mon-border);
        background: var(--evnobex-mon-header-bg);
    }

    .evnobex-monitor-title {
        display: flex;
        align-items: center;
        gap: 8px;
        font-weight: 600;
        font-size: 0.95rem;
    }

    .evnobex-monitor-meta {
        display: flex;
        gap: 12px;
        font-size: 0.8rem;
        color: var(--evnobex-mon-text-muted);
    }

    .evnobex-monitor-platform {
        padding: 2px 8px;
        background: var(--evnobex-mon-chart-bg);
        border-radius: 3px;
    }

    /* ── Color utility classes ── */
    .evnobex-mon-cpu-color { color: var(--evnobex-mon-accent-cpu); }
    .evnobex-mon-gpu-color { color: var(--evnobex-mon-accent-gpu); }
    .evnobex-mon-mem-color { color: var(--evnobex-mon-accent-mem); }
    .evnobex-mon-net-send-color { color: var(--evnobex-mon-accent-net-send); }
    .evnobex-mon-net-recv-color { color: var(--evnobex-mon-accent-net-recv); }

    /* ── Metric Cards Grid ── */
    .evnobex-monitor-grid {
        display: grid;
        grid-template-columns: repeat(auto-fit, minmax(260px, 1fr));
        gap: var(--evnobex-mon-gap, 10px);
        padding: var(--evnobex-mon-padding, 10px);
    }

    .evnobex-monitor-card {
        background: var(--evnobex-mon-card-bg);
        border: 1px solid var(--evnobex-mon-border);
        border-radius: 5px;
        overflow: hidden;
    }

    .evnobex-monitor-card-header {
        display: flex;
        justify-content: space-between;
        align-items: center;
        padding: 8px 12px;
        border-bottom: 1px solid var(--evnobex-mon-table-border);
    }

    .evnobex-monitor-card-label {
        font-weight: 600;
        font-size: 0.8rem;
        text-transform: uppercase;
        letter-spacing: 0.04em;
        color: var(--evnobex-mon-text-muted);
    }

    .evnobex-monitor-card-value {
        font-weight: 700;
        font-size: 1.1rem;
        font-variant-numeric: tabular-nums;
    }

    .evnobex-monitor-card-body {
        padding: 8px 12px 10px;
    }

    .evnobex-monitor-card-detail {
        display: flex;
        flex-wrap: wrap;
        gap: 8px;
        margin-top: 6px;
        font-size: 0.75rem;
        color: var(--evnobex-mon-text-muted);
    }

    /* ── SVG Charts ── */
    .evnobex-monitor-chart-container {
        position: relative;
        background: var(--evnobex-mon-chart-bg);
        border-radius: 3px;
        padding: 2px;
        border: 1px solid var(--evnobex-mon-table-border);
    }

    .evnobex-monitor-chart-container-sm {
        padding: 1px;
    }

    .evnobex-monitor-chart {
        width: 100%;
        height: 60px;
        display: block;
    }

    .evnobex-monitor-chart-container-sm .evnobex-monitor-chart {
        height: 40px;
    }

    /* ── WebGL/Canvas overlay ── */
    .evnobex-monitor-canvas {
        position: absolute;
        top: 2px;
        left: 2px;
        right: 2px;
        bottom: 2px;
        width: calc(100% - 4px);
        height: calc(100% - 4px);
        border-radius: 2px;
        display: block;
    }

    .evnobex-monitor-canvas-sm {
        top: 1px;
        left: 1px;
        right: 1px;
        bottom: 1px;
        width: calc(100% - 2px);
        height: calc(100% - 2px);
    }

    .evnobex-monitor-svg-hidden {
        visibility: hidden;
    }

    /* ── CPU Per-Core Bars ── */
    .evnobex-monitor-cores {
        display: flex;
        gap: 2px;
        margin-top: 8px;
    }

    .evnobex-monitor-core {
        flex: 1;
        height: 6px;
        background: var(--evnobex-mon-chart-bg);
        border-radius: 2px;
        overflow: hidden;
    }

    .evnobex-monitor-core-fill {
        height: 100%;
        background: var(--evnobex-mon-accent-cpu);
        border-radius: 2px;
        transition: width 0.4s ease;
    }

    /* ── Memory Bar ── */
    .evnobex-monitor-mem-bar {
        height: 8px;
        background: var(--evnobex-mon-chart-bg);
        border-radius: 3px;
        overflow: hidden;
        margin-top: 8px;
    }

    .evnobex-monitor-mem-fill {
        height: 100%;
        background: var(--evnobex-mon-accent-mem);
        border-radius: 3px;
        transition: width 0.4s ease;
    }

    /* ── Sections (Network, Processes) ── */
    .evnobex-monitor-section {
        padding: 10px;
        border-top: 1px solid var(--evnobex-mon-border);
    }

    .evnobex-monitor-section-header {
        font-weight: 600;
        font-size: 0.8rem;
        text-transform: uppercase;
        letter-spacing: 0.04em;
        color: var(--evnobex-mon-text-muted);
        margin-bottom: 8px;
    }

    .evnobex-monitor-process-count {
        font-weight: 400;
        text-transform: none;
    }

    /* ── Network Cards ── */
    .evnobex-monitor-net-grid {
        display: grid;
        grid-template-columns: repeat(auto-fit, minmax(240px, 1fr));
        gap: 8px;
    }

    .evnobex-monitor-net-card {
        background: var(--evnobex-mon-card-bg);
        border: 1px solid var(--evnobex-mon-border);
        border-radius: 5px;
        padding: 8px 10px;
    }

    .evnobex-monitor-net-name {
        font-weight: 600;
        font-size: 0.8rem;
        color: var(--evnobex-mon-text);
        margin-bottom: 4px;
        overflow: hidden;
        text-overflow: ellipsis;
        white-space: nowrap;
    }

    .evnobex-monitor-net-stats {
        display: flex;
        gap: 16px;
        font-size: 0.8rem;
        font-variant-numeric: tabular-nums;
        margin-bottom: 6px;
    }

    /* ── Process Table ── */
    .evnobex-monitor-processes {
        flex: 1;
        min-height: 0;
        display: flex;
        flex-direction: column;
    }

    .evnobex-monitor-table-wrap {
        flex: 1;
        overflow: auto;
        max-height: 400px;
        background: var(--evnobex-mon-bg);
    }

    .evnobex-monitor-table {
        width: 100%;
        border-collapse: collapse;
        font-size: 0.8rem;
        font-variant-numeric: tabular-nums;
    }

    .evnobex-monitor-table thead {
        position: sticky;
        top: 0;
        z-index: 1;
    }

    .evnobex-monitor-table th {
        padding: 6px 10px;
        text-align: left;
        background: var(--evnobex-mon-table-header);
        color: var(--evnobex-mon-text-muted);
        font-weight: 600;
        font-size: 0.75rem;
        text-transform: uppercase;
        letter-spacing: 0.03em;
        cursor: pointer;
        user-select: none;
        border-bottom: 1px solid var(--evnobex-mon-border);
        white-space: nowrap;
    }

    .evnobex-monitor-table th:hover {
        color: var(--evnobex-mon-text);
    }

    .evnobex-monitor-table th.sort-asc::after { content: " ▲"; font-size: 0.65rem; }
    .evnobex-monitor-table th.sort-desc::after { content: " ▼"; font-size: 0.65rem; }

    .evnobex-monitor-table td {
        padding: 4px 10px;
        border-bottom: 1px solid var(--evnobex-mon-table-border);
        white-space: nowrap;
    }

    .evnobex-monitor-table tbody tr {
        height: 28px;
    }

    .evnobex-monitor-table tbody tr:hover {
        background: var(--evnobex-mon-table-row-hover);
    }

    .evnobex-monitor-col-name {
        max-width: 200px;
        overflow: hidden;
        text-overflow: ellipsis;
    }

    .evnobex-monitor-status-warn {
        color: var(--evnobex-mon-status-warn);
    }

    /* ── Unavailable placeholder ── */
    .evnobex-monitor-unavailable {
        padding: 16px 0;
        text-align: center;
        font-size: 0.8rem;
        color: var(--evnobex-mon-text-muted);
        font-style: italic;
    }

    /* ── System Info ── */
    .evnobex-monitor-sysinfo {
        display: flex;
        flex-direction: column;
        gap: 10px;
    }

    .evnobex-monitor-sysinfo-group {
        background: var(--evnobex-mon-card-bg);
        border: 1px solid var(--evnobex-mon-table-border);
        border-radius: 4px;
        padding: 8px 12px;
    }

    .evnobex-monitor-sysinfo-label {
        font-weight: 600;
        font-size: 0.7rem;
        text-transform: uppercase;
        letter-spacing: 0.04em;
        color: var(--evnobex-mon-text-muted);
        margin-bottom: 2px;
    }

    .evnobex-monitor-sysinfo-value {
        font-size: 0.85rem;
        color: var(--evnobex-mon-text);
        word-break: break-word;
    }

    .evnobex-monitor-sysinfo-detail {
        font-size: 0.75rem;
        color: var(--evnobex-mon-text-muted);
        margin-top: 2px;
    }

    .evnobex-monitor-sysinfo-disk {
        font-size: 0.8rem;
        color: var(--evnobex-mon-text);
        margin-top: 4px;
    }

    .evnobex-monitor-sysinfo-disk-name {
        font-weight: 600;
        margin-right: 8px;
    }

    /* ── Single widget mode: strip outer frame, keep card styling ── */
    .evnobex-monitor-single {
        background-color: transparent;
        border: none;
        border-radius: 0;
        overflow: visible;
    }

    .evnobex-monitor-single .evnobex-monitor-grid {
        padding: 0;
        gap: 0;
    }

    .evnobex-monitor-single .evnobex-monitor-section {
        border-top: none;
        padding: 0;
    }

    .evnobex-monitor-single .evnobex-monitor-processes {
        background: var(--evnobex-mon-card-bg);
        border: 1px solid var(--evnobex-mon-border);
        border-radius: 5px;
        overflow: hidden;
    }

    /* ── Multi-server sections ── */
    .evnobex-monitor-server-section {
        border-top: 1px solid var(--evnobex-mon-border);
        padding-top: 4px;
    }

    .evnobex-monitor-server-section:first-child {
        border-top: none;
        padding-top: 0;
    }

    .evnobex-monitor-server-title {
        font-weight: 600;
        font-size: 0.85rem;
        padding: 6px 10px;
        color: var(--evnobex-mon-text);
        background: var(--evnobex-mon-header-bg);
        border-bottom: 1px solid var(--evnobex-mon-table-border);
        margin-bottom: 4px;
    }

    /* ── Server Log Panels ── */
    .evnobex-monitor-log-panel {
        background: var(--evnobex-mon-card-bg);
        border: 1px solid var(--evnobex-mon-border);
        border-radius: 5px;
        overflow: hidden;
        margin-bottom: 8px;
    }

    .evnobex-monitor-log-panel:last-child {
        margin-bottom: 0;
    }

    .evnobex-monitor-log-label {
        font-weight: 600;
        font-size: 0.75rem;
        text-transform: uppercase;
        letter-spacing: 0.04em;
        color: var(--evnobex-mon-text-muted);
        padding: 6px 10px;
        border-bottom: 1px solid var(--evnobex-mon-table-border);
    }

    .evnobex-monitor-log-terminal {
        background: var(--evnobex-mon-log-bg);
        color: var(--evnobex-mon-log-text);
        font-family: "Cascadia Code", "Fira Code", "JetBrains Mono", "Consolas", "Monaco", monospace;
        font-size: 0.75rem;
        line-height: 1.5;
        max-height: 300px;
        overflow-y: auto;
        padding: 8px 10px;
        white-space: pre-wrap;
        word-break: break-all;
    }

    .evnobex-monitor-log-line {
        min-height: 1.5em;
    }

    .evnobex-monitor-log-waiting {
        color: var(--evnobex-mon-text-muted);
        font-style: italic;
        padding: 8px 0;
        text-align: center;
    }

    .evnobex-monitor-log-terminal::-webkit-scrollbar {
        width: 6px;
    }

    .evnobex-monitor-log-terminal::-webkit-scrollbar-track {
        background: transparent;
    }

    .evnobex-monitor-log-terminal::-webkit-scrollbar-thumb {
        background: var(--evnobex-mon-border);
        border-radius: 3px;
    }

    /* ── Responsive grid: Tablet (≤1024px) — 2 tiles per row ── */
    .evnobex-server-monitor--tablet .evnobex-monitor-grid {
        grid-template-columns: repeat(2, 1fr);
    }

    .evnobex-server-monitor--tablet .evnobex-monitor-net-grid {
        grid-template-columns: repeat(2, 1fr);
    }

    /* ── Responsive grid: Mobile (≤480px) — single column full-width cards ── */
    .evnobex-server-monitor--mobile .evnobex-monitor-grid {
        grid-template-columns: 1fr;
    }

    .evnobex-server-monitor--mobile .evnobex-monitor-net-grid {
        grid-template-columns: 1fr;
    }

    /* ── Mobile tappable server card ── */
    .evnobex-monitor-mobile-card {
        cursor: pointer;
        padding: 10px 14px;
        border-bottom: 1px solid var(--evnobex-mon-border);
        transition: background-color 150ms ease-out;
    }

    .evnobex-monitor-mobile-card:hover,
    .evnobex-monitor-mobile-card:focus {
        background-color: var(--evnobex-mon-table-row-hover);
        outline: none;
    }

    .evnobex-monitor-mobile-card-header {
        display: flex;
        align-items: center;
        justify-content: space-between;
        gap: 8px;
    }

    .evnobex-monitor-server-title-inline {
        font-weight: 600;
        font-size: 0.875rem;
        color: var(--evnobex-mon-text);
    }

    .evnobex-monitor-mobile-card-meta {
        display: flex;
        align-items: center;
        gap: 10px;
        font-size: 0.8rem;
        font-variant-numeric: tabular-nums;
    }

    .evnobex-monitor-mobile-card-bars {
        margin-top: 6px;
    }

    /* ── Filter summon button (Tablet/Mobile header) ── */
    .evnobex-monitor-filter-btn {
        display: flex;
        align-items: center;
        justify-content: center;
        border: none;
        background: transparent;
        cursor: pointer;
        color: var(--evnobex-mon-text-muted);
        padding: 4px 6px;
        border-radius: 4px;
        transition: color 150ms, background-color 150ms;
    }

    .evnobex-monitor-filter-btn:hover {
        color: var(--evnobex-mon-text);
        background-color: var(--evnobex-mon-chart-bg);
    }

    /* ── Inline filter panel (Desktop only) ── */
    .evnobex-monitor-filter-inline {
        padding: 8px 10px;
        border-bottom: 1px solid var(--evnobex-mon-border);
        background: var(--evnobex-mon-header-bg);
        /* The host's controls take the monitor's text colour on its header background. */
        --evnobex-color-text: var(--evnobex-mon-text);
        color: var(--evnobex-mon-text);
    }

    /* ── Filter sheet body (Tablet/Mobile EvnobexSummonablePanel content) ── */
    .evnobex-monitor-filter-sheet-body {
        padding: 12px;
    }

    /* ── Mobile detail view: scrollable metric panels ── */
    .evnobex-monitor-detail-scroll {
        display: flex;
        flex-direction: column;
        gap: 16px;
        padding: 12px;
        overflow-y: auto;
        height: 100%;
    }

    .evnobex-monitor-detail-metric {
        background: var(--evnobex-mon-card-bg);
        border: 1px solid var(--evnobex-mon-border);
        border-radius: 5px;
        padding: 10px 12px;
    }

    .evnobex-monitor-detail-metric-title {
        display: flex;
        justify-content: space-between;
        align-items: center;
        margin-bottom: 8px;
    }
    </style>
    """;

    #endregion

    #region Lifecycle

    /// <summary>
    /// Under interactive server rendering the component runs inside the web host's process, so
    /// local metrics and log files can be read directly without the hub.
    /// </summary>
    private bool IsServerMode => RendererInfo.Name == "Server";

    /// <summary>
    /// Host of the app's base URI compared against the fixed production list, ignoring case.
    /// </summary>
    private bool IsProductionHost =>
        _productionHostnames.Contains(
            new Uri(NavigationManager.BaseUri).Host,
            StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Sandbox data is used when requested or when running on a production host; this value decides
    /// every branch between synthetic, collector and hub sources.
    /// </summary>
    private bool EffectiveSandbox => UseSandboxData || IsProductionHost;

    /// <summary>
    /// Runs before the first render. It creates the JS callback reference, labels the platform by
    /// OS in Server mode (anything other than Windows or macOS is labelled Linux), builds the
    /// server states and records parameter values so the first later comparison sees no change.
    /// </summary>
    protected override void OnInitialized()
    {
        _dotNetRef = DotNetObjectReference.Create(this);
        _serverPlatform = IsServerMode
            ? OperatingSystem.IsWindows() ? "Windows" : OperatingSystem.IsMacOS() ? "macOS" : "Linux"
            : "";
        InitializeServerStates();
        SaveModuleState();
    }

    /// <summary>
    /// Rebuilds every ServerState from the Servers parameter, discarding all histories, process
    /// lists and log buffers. Callers stop collection first, since running loops iterate
    /// _orderedStates.
    /// </summary>
    private void InitializeServerStates()
    {
        _serverStates.Clear();
        _orderedStates.Clear();

        // Only enabled entries count. A null list, an empty list or one with every entry disabled
        // falls back to a single local-host entry with domain "localhost", which IsLocal treats as
        // local.
        var serverList = Servers?.Where(s => s.IsEnabled).ToList();
        if (serverList is null or { Count: 0 })
        {
            // Single-server mode: monitor the local web host
            serverList = new List<EvnobexServerMonitorConfig>
            {
                new EvnobexServerMonitorConfig { FriendlyName = "This web host", Domain = "localhost", IsEnabled = true }
            };
        }

        foreach (var config in serverList)
        {
            // The domain doubles as ServerId, so it is the dictionary key, the chart-id prefix and
            // the id sent in hub subscriptions.
            var state = new ServerState
            {
                ServerId = config.Domain,
                FriendlyName = config.FriendlyName,
                Domain = config.Domain
            };

            // Synthetic generators are attached only in sandbox mode. The log generator is created
            // only if ShowServerLogs is on at the moment states are built.
            if (EffectiveSandbox)
            {
                state.SyntheticGen = new SyntheticMetricsGenerator(config.FriendlyName);
                if (ShowServerLogs)
                {
                    state.SyntheticLogGen = new SyntheticLogGenerator(config.FriendlyName);
                }
            }

            _serverStates[config.Domain] = state;
            _orderedStates.Add(state);
        }
    }

    /// <summary>
    /// One-time setup after the first render, so the root element and canvases exist for the JS
    /// module. Order: import the module, register the resize observer, initialize charts, then
    /// start the data source. Any later render returns immediately.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender || _initialized) return;
        _initialized = true;

        _jsModule = await JSRuntime.InvokeAsync<IJSObjectReference>(
            "import", "./_content/QualaRix/js/evnobexServerMonitor.js");

        // Gives the JS module the root element id and a .NET reference it can call back through.
        await _jsModule.InvokeVoidAsync("initResizeObserver", _componentId, _dotNetRef);

        await InitChartsAsync();

        // Sandbox uses only the generator loop. Server mode runs the in-process loop for local
        // states and opens the hub only for remote ones. Any other render mode gets local data by
        // asking the hub to start monitoring.
        if (EffectiveSandbox)
        {
            StartSandboxCollection();
        }
        else if (IsServerMode)
        {
            StartServerCollection();

            var hasRemote = _orderedStates.Any(s => !s.IsLocal);
            if (hasRemote)
            {
                await InitHubConnection();
                foreach (var state in _orderedStates.Where(s => !s.IsLocal))
                {
                    // Each subscription is attempted independently, so one failed server does not
                    // stop the others from subscribing.
                    try { await _hubConnection!.InvokeAsync("SubscribeToServer", state.ServerId); } catch { }
                }
            }
        }
        else
        {
            await InitHubConnection();
            await StartHubMonitoring();

            foreach (var state in _orderedStates.Where(s => !s.IsLocal))
            {
                try { await _hubConnection!.InvokeAsync("SubscribeToServer", state.ServerId); } catch { }
            }
        }
    }

    /// <summary>
    /// Reacts to parameter changes after initialization. A theme change refreshes JS colours. A
    /// data-source change rebuilds states and restarts everything. Otherwise, module or interval
    /// changes restart collection or update the hub, and module changes also reinitialize charts.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (!_initialized) return;

        // The theme refresh is sent only when canvases are active; _prevTheme is updated first, so
        // a failed JS call is not retried on the next pass.
        if (Theme != _prevTheme && _chartsInitialized && _jsModule is not null)
        {
            _prevTheme = Theme;
            try { await _jsModule.InvokeVoidAsync("refreshTheme", _componentId); } catch { }
        }

        // A source change means UseSandboxData flipped or a new Servers list instance was
        // assigned. The production-host part of EffectiveSandbox is fixed for the page, so it is
        // not compared.
        var sourceChanged = UseSandboxData != _prevUseSandbox || !ReferenceEquals(Servers, _prevServers);

        if (sourceChanged)
        {
            // The loop is cancelled and collectors disposed before states are rebuilt, so no tick
            // writes into the discarded states.
            StopCollection();
            // Entering sandbox mode with a live hub unsubscribes remote servers and stops hub
            // monitoring. The connection itself stays open for a later switch back.
            if (EffectiveSandbox && _hubConnection is not null)
            {
                foreach (var state in _orderedStates.Where(s => !s.IsLocal))
                {
                    try { await _hubConnection.InvokeAsync("UnsubscribeFromServer", state.ServerId); } catch { }
                }
                try { await _hubConnection.InvokeAsync("StopMonitoring"); } catch { }
            }
            // The unsubscribe loop above must run before this call, because it still needs the old
            // states' server ids.
            InitializeServerStates();
            SaveModuleState();

            if (EffectiveSandbox)
            {
                StartSandboxCollection();
            }
            else if (IsServerMode)
            {
                StartServerCollection();
                var hasRemote = _orderedStates.Any(s => !s.IsLocal);
                if (hasRemote)
                {
                    // An existing connection is reused; a new one is built only the first time
                    // remote servers appear.
                    if (_hubConnection is null)
                        await InitHubConnection();
                    foreach (var state in _orderedStates.Where(s => !s.IsLocal))
                    {
                        try { await _hubConnection!.InvokeAsync("SubscribeToServer", state.ServerId); } catch { }
                    }
                }
            }
            else
            {
                if (_hubConnection is null)
                    await InitHubConnection();
                await StartHubMonitoring();
                foreach (var state in _orderedStates.Where(s => !s.IsLocal))
                {
                    try { await _hubConnection!.InvokeAsync("SubscribeToServer", state.ServerId); } catch { }
                }
            }

            // Chart ids depend on the server list, so the JS charts are rebuilt. The early return
            // is safe because SaveModuleState above already recorded the module flags and
            // interval.
            await ReinitChartsAsync();
            return;
        }

        // Any of the seven module flags differing from its saved copy counts as a module change.
        var modulesChanged = ShowCPUMetrics != _prevShowCpu || ShowGPUMetrics != _prevShowGpu ||
                             ShowMemoryMetrics != _prevShowMem || ShowNetworkUsage != _prevShowNet ||
                             ShowProcessList != _prevShowProc || ShowSystemInfo != _prevShowSysInfo ||
                             ShowServerLogs != _prevShowServerLogs;
        var intervalChanged = RefreshInterval != _prevInterval;

        // Local loops are simply restarted, picking up the new flags and interval. The hub needs
        // StopMonitoring plus StartMonitoring for an interval change, because the interval is sent
        // only when monitoring starts; for module changes alone, UpdateModules is enough.
        if (modulesChanged || intervalChanged)
        {
            SaveModuleState();

            if (EffectiveSandbox)
            {
                StopCollection();
                StartSandboxCollection();
            }
            else if (IsServerMode)
            {
                StopCollection();
                StartServerCollection();
            }
            else if (_hubConnection is not null)
            {
                if (intervalChanged)
                {
                    try { await _hubConnection.InvokeAsync("StopMonitoring"); } catch { }
                    await StartHubMonitoring();
                }
                else
                {
                    try { await _hubConnection.InvokeAsync("UpdateModules", ShowCPUMetrics, ShowGPUMetrics, ShowMemoryMetrics, ShowNetworkUsage, ShowProcessList, ShowSystemInfo, ShowServerLogs); } catch { }
                }
            }

            // Canvases are rebuilt only when the module set changed, since an interval change
            // leaves the same charts in place.
            if (modulesChanged)
                await ReinitChartsAsync();
        }
    }

    /// <summary>
    /// Records the current parameter values as the baseline for the next OnParametersSetAsync
    /// comparison, including the Servers reference and the sandbox flag.
    /// </summary>
    private void SaveModuleState()
    {
        _prevShowCpu = ShowCPUMetrics;
        _prevShowGpu = ShowGPUMetrics;
        _prevShowMem = ShowMemoryMetrics;
        _prevShowNet = ShowNetworkUsage;
        _prevShowProc = ShowProcessList;
        _prevShowSysInfo = ShowSystemInfo;
        _prevInterval = RefreshInterval;
        _prevUseSandbox = UseSandboxData;
        _prevServers = Servers;
        _prevShowServerLogs = ShowServerLogs;
    }

    #endregion

    #region Collection

    /// <summary>
    /// Starts a thread-pool loop that, on each tick, takes one synthetic snapshot per state with a
    /// generator and applies it on the renderer's dispatcher. The interval is at least 1000 ms.
    /// Cancelling the token ends the loop through Task.Delay's OperationCanceledException.
    /// </summary>
    private void StartSandboxCollection()
    {
        _timerCts?.Cancel();
        // The previous loop is cancelled and its token source disposed before a new one replaces
        // it.
        _timerCts?.Dispose();
        _timerCts = new CancellationTokenSource();
        var ct = _timerCts.Token;
        var interval = Math.Max(RefreshInterval, 1000);

        _ = Task.Run(async () =>
        {
            try
            {
                while (!ct.IsCancellationRequested)
                {
                    foreach (var state in _orderedStates)
                    {
                        // States built without a generator, for example after leaving sandbox
                        // mode, are skipped.
                        if (state.SyntheticGen is null) continue;
                        var snapshot = state.SyntheticGen.NextSnapshot();
                        // State mutation, JS calls and StateHasChanged run through InvokeAsync on
                        // the renderer's dispatcher rather than on the thread-pool loop.
                        await InvokeAsync(async () =>
                        {
                            ApplySnapshot(state, snapshot);

                            if (ShowServerLogs && state.SyntheticLogGen is not null)
                            {
                                var logBatch = state.SyntheticLogGen.NextBatch();
                                ApplyLogBatch(state, logBatch);
                                await ScrollLogsToBottom(state);
                            }

                            await FireMetricsCallback(state, snapshot);

                            // PushChartDataAsync sends every state's charts, so with several
                            // servers the full set is pushed once per server per tick.
                            if (_chartsInitialized)
                                await PushChartDataAsync();
                            StateHasChanged();
                        });
                    }
                    // The delay starts after all servers are processed, so the effective period is
                    // the interval plus processing time.
                    await Task.Delay(interval, ct);
                }
            }
            catch (OperationCanceledException) { }
            catch { }
        }, ct);
    }

    /// <summary>
    /// Like the sandbox loop, but only for local states, using fresh metric collectors and optional
    /// log tailers. Sampling runs on the thread pool outside InvokeAsync; only applying the result,
    /// logging, callbacks and rendering go through the dispatcher.
    /// </summary>
    private void StartServerCollection()
    {
        _timerCts?.Cancel();
        _timerCts?.Dispose();
        _timerCts = new CancellationTokenSource();
        var ct = _timerCts.Token;
        var interval = Math.Max(RefreshInterval, 1000);

        foreach (var state in _orderedStates.Where(s => s.IsLocal))
        {
            state.Collector?.Dispose();
            state.Collector = new ServerMetricsCollector();

            // Log tailing needs ShowServerLogs plus at least one configured path; otherwise no log
            // collector exists and the logs section shows its "no log files" placeholder.
            if (ShowServerLogs && LogFilePaths is { Length: > 0 })
            {
                state.LogCollector?.Dispose();
                state.LogCollector = new LogStreamCollector(LogFilePaths);
            }
        }

        _ = Task.Run(async () =>
        {
            try
            {
                while (!ct.IsCancellationRequested)
                {
                    foreach (var state in _orderedStates.Where(s => s.IsLocal))
                    {
                        if (state.Collector is null) continue;
                        // The current module flags are passed on every tick; any module the
                        // snapshot leaves null is skipped by ApplySnapshot.
                        var snapshot = state.Collector.Collect(
                            ShowCPUMetrics, ShowGPUMetrics, ShowMemoryMetrics,
                            ShowNetworkUsage, ShowProcessList, ShowSystemInfo);

                        await InvokeAsync(async () =>
                        {
                            ApplySnapshot(state, snapshot);

                            if (ShowServerLogs && state.LogCollector is not null)
                            {
                                var logBatch = state.LogCollector.CollectNewLines();
                                // A null batch is skipped, leaving the buffers untouched and
                                // avoiding a scroll call.
                                if (logBatch is not null)
                                {
                                    ApplyLogBatch(state, logBatch);
                                    await ScrollLogsToBottom(state);
                                }
                            }

                            await FireMetricsCallback(state, snapshot);

                            if (_chartsInitialized)
                                await PushChartDataAsync();
                            StateHasChanged();
                        });
                    }
                    await Task.Delay(interval, ct);
                }
            }
            catch (OperationCanceledException) { }
            catch { }
        }, ct);
    }

    /// <summary>
    /// Cancels the loop and disposes every state's collectors. Synthetic generators stay attached,
    /// and the hub connection is untouched.
    /// </summary>
    private void StopCollection()
    {
        _timerCts?.Cancel();
        _timerCts?.Dispose();
        _timerCts = null;
        foreach (var state in _orderedStates)
        {
            state.Collector?.Dispose();
            state.Collector = null;
            state.LogCollector?.Dispose();
            state.LogCollector = null;
        }
    }

    /// <summary>
    /// Builds the SignalR connection with automatic reconnect and registers all handlers before
    /// StartAsync, so no message arrives unhandled. It then asks the hub for its platform label. A
    /// failure in StartAsync propagates to the caller.
    /// </summary>
    private async Task InitHubConnection()
    {
        _hubConnection = new HubConnectionBuilder()
            .WithUrl(NavigationManager.ToAbsoluteUri(HubUrl))
            .WithAutomaticReconnect()
            .Build();

        // Once reconnected, remote subscriptions are re-sent, and outside Server mode
        // StartMonitoring is re-sent as well. In sandbox mode nothing is re-sent.
        _hubConnection.Reconnected += _ => InvokeAsync(async () =>
        {
            if (EffectiveSandbox) return;
            if (!IsServerMode)
                await StartHubMonitoring();
            foreach (var state in _orderedStates.Where(s => !s.IsLocal))
            {
                try { await _hubConnection!.InvokeAsync("SubscribeToServer", state.ServerId); } catch { }
            }
        });

        // Metrics without a server id belong to the first local state. Without a local state, only
        // the chart push and re-render happen.
        _hubConnection.On<ServerMetricsSnapshot>("ReceiveMetrics", snapshot =>
        {
            _ = InvokeAsync(async () =>
            {
                var localState = _orderedStates.FirstOrDefault(s => s.IsLocal);
                if (localState is not null)
                {
                    ApplySnapshot(localState, snapshot);
                    await FireMetricsCallback(localState, snapshot);
                }
                if (_chartsInitialized)
                    await PushChartDataAsync();
                StateHasChanged();
            });
        });

        // Ids not present in _serverStates are dropped before dispatching, for example after the
        // server list was rebuilt without that server.
        _hubConnection.On<string, ServerMetricsSnapshot>("ReceiveRemoteMetrics", (serverId, snapshot) =>
        {
            if (_serverStates.TryGetValue(serverId, out var state))
            {
                _ = InvokeAsync(async () =>
                {
                    ApplySnapshot(state, snapshot);
                    await FireMetricsCallback(state, snapshot);
                    if (_chartsInitialized)
                        await PushChartDataAsync();
                    StateHasChanged();
                });
            }
        });

        // Untargeted log lines go to the first local state, then its panels are scrolled to the
        // bottom.
        _hubConnection.On<LogLineBatch>("ReceiveLogLines", batch =>
        {
            _ = InvokeAsync(async () =>
            {
                var localState = _orderedStates.FirstOrDefault(s => s.IsLocal);
                if (localState is not null)
                {
                    ApplyLogBatch(localState, batch);
                    await ScrollLogsToBottom(localState);
                }
                StateHasChanged();
            });
        });

        // Remote log lines for unknown server ids are dropped, as with remote metrics.
        _hubConnection.On<string, LogLineBatch>("ReceiveRemoteLogLines", (serverId, batch) =>
        {
            if (_serverStates.TryGetValue(serverId, out var state))
            {
                _ = InvokeAsync(async () =>
                {
                    ApplyLogBatch(state, batch);
                    await ScrollLogsToBottom(state);
                    StateHasChanged();
                });
            }
        });

        await _hubConnection.StartAsync();

        try
        {
            // A null reply clears the platform badge; a failed call leaves the previous value in
            // place.
            var platform = await _hubConnection.InvokeAsync<string?>("GetServerPlatform");
            _serverPlatform = platform ?? "";
        }
        catch { }
    }

    /// <summary>
    /// Sends the clamped interval and every module flag, including logs, to the hub. This does
    /// nothing before a connection exists, and failures are swallowed.
    /// </summary>
    private async Task StartHubMonitoring()
    {
        if (_hubConnection is null) return;
        var hubInterval = Math.Max(RefreshInterval, 1000);
        try
        {
            await _hubConnection.InvokeAsync("StartMonitoring",
                hubInterval, ShowCPUMetrics, ShowGPUMetrics, ShowMemoryMetrics,
                ShowNetworkUsage, ShowProcessList, ShowSystemInfo, ShowServerLogs);
        }
        catch { }
    }

    /// <summary>
    /// Raises OnMetricsReceived once for each module present in the snapshot, so a snapshot
    /// carrying CPU and memory fires twice with WidgetName "CPU" and then "Memory". SourceIP
    /// carries the domain and SourceDNS the friendly name.
    /// </summary>
    private async Task FireMetricsCallback(ServerState state, ServerMetricsSnapshot snapshot)
    {
        if (!OnMetricsReceived.HasDelegate) return;

        var modules = new (string name, object? data)[]
        {
            ("CPU", snapshot.Cpu),
            ("GPU", snapshot.Gpu),
            ("Memory", snapshot.Memory),
            ("Network", snapshot.Network),
            ("Processes", snapshot.Processes),
            ("SystemInfo", snapshot.SystemInfo)
        };

        foreach (var (name, data) in modules)
        {
            if (data is not null)
            {
                await OnMetricsReceived.InvokeAsync(new ServerMetricsCallbackData
                {
                    SourceIP = state.Domain,
                    SourceDNS = state.FriendlyName,
                    WidgetName = name,
                    Data = data
                });
            }
        }
    }

    /// <summary>
    /// Merges one snapshot into a server's state. Each module is optional, and a null module leaves
    /// that module's previous values untouched. Histories grow through AddToHistory, so each stays
    /// within MaxHistory samples.
    /// </summary>
    private void ApplySnapshot(ServerState state, ServerMetricsSnapshot snapshot)
    {
        // The timestamp is taken even when every module is null; it feeds the header's last-update
        // time.
        state.LastUpdate = snapshot.Timestamp;

        if (snapshot.Cpu is not null)
        {
            AddToHistory(state.CpuHistory, snapshot.Cpu.TotalPercent);
            state.LastCpuCores = snapshot.Cpu.PerCorePercent;
        }

        // Availability follows every GPU snapshot, but name, memory and temperature change only
        // while available, so an unavailable report keeps the last known details hidden rather
        // than cleared.
        if (snapshot.Gpu is not null)
        {
            state.GpuAvailable = snapshot.Gpu.Available;
            if (snapshot.Gpu.Available)
            {
                AddToHistory(state.GpuHistory, snapshot.Gpu.UtilizationPercent);
                state.GpuName = snapshot.Gpu.Name;
                state.GpuMemUsed = snapshot.Gpu.MemoryUsedBytes;
                state.GpuMemTotal = snapshot.Gpu.MemoryTotalBytes;
                state.GpuTemp = snapshot.Gpu.TemperatureCelsius;
            }
        }

        if (snapshot.Memory is not null)
        {
            AddToHistory(state.MemHistory, snapshot.Memory.UsedPercent);
            state.LastMemTotal = snapshot.Memory.TotalBytes;
            state.LastMemUsed = snapshot.Memory.UsedBytes;
            state.LastMemProcess = snapshot.Memory.ProcessWorkingSetBytes;
        }

        // Interfaces are added on first sight and never removed. Their send and receive histories
        // are created together, which RenderNetCard and PushChartDataAsync rely on.
        if (snapshot.Network is not null)
        {
            foreach (var ni in snapshot.Network.Interfaces)
            {
                if (!state.NetInterfaces.Contains(ni.Name))
                    state.NetInterfaces.Add(ni.Name);

                if (!state.NetSendHistory.ContainsKey(ni.Name))
                    state.NetSendHistory[ni.Name] = new List<double>();
                if (!state.NetRecvHistory.ContainsKey(ni.Name))
                    state.NetRecvHistory[ni.Name] = new List<double>();

                AddToHistory(state.NetSendHistory[ni.Name], ni.SendBytesPerSec);
                AddToHistory(state.NetRecvHistory[ni.Name], ni.ReceiveBytesPerSec);
            }
        }

        // A new process list replaces the old one and immediately rebuilds the cached sorted list
        // that Virtualize renders.
        if (snapshot.Processes is not null)
        {
            state.CurrentProcesses = snapshot.Processes;
            UpdateSortedProcessList(state);
        }

        if (snapshot.SystemInfo is not null)
        {
            state.SystemInfo = snapshot.SystemInfo;
        }

        // Build per-core top process mapping for CPU tooltips
        if (state.LastCpuCores is not null && state.CurrentProcesses is not null)
        {
            // For each core, the highest-CPU process whose LastCoreIndex points at it. Indices
            // outside the core range are ignored. Slots start at 0% and comparisons are strict, so
            // a core with no process above 0% stays null and its tooltip shows no process line.
            var coreCount = state.LastCpuCores.Length;
            var topProcess = new string[coreCount];
            var topPercent = new double[coreCount];

            foreach (var proc in state.CurrentProcesses)
            {
                if (proc.LastCoreIndex is { } idx && idx >= 0 && idx < coreCount)
                {
                    if (proc.CpuPercent > topPercent[idx])
                    {
                        topPercent[idx] = proc.CpuPercent;
                        topProcess[idx] = $"{proc.Name} ({proc.CpuPercent:F1}%)";
                    }
                }
            }

            state.CoreTopProcess = topProcess;
        }
    }

    /// <summary>
    /// Sliding window: the 61st sample removes the oldest, so the list keeps the latest MaxHistory
    /// values in time order.
    /// </summary>
    private static void AddToHistory(List<double> history, double value)
    {
        history.Add(value);
        if (history.Count > MaxHistory)
            history.RemoveAt(0);
    }

    /// <summary>
    /// Merges per-file log lines into bounded buffers. A new label gets a buffer and a panel. A
    /// backfill clears the buffer before appending. An error adds a single "[ERROR]" line. Normal
    /// lines are appended, then the oldest are dropped until at most MaxLogLines remain.
    /// </summary>
    private void ApplyLogBatch(ServerState state, LogLineBatch batch)
    {
        foreach (var file in batch.Files)
        {
            if (!state.LogBuffers.ContainsKey(file.Label))
            {
                state.LogBuffers[file.Label] = new LinkedList<string>();
                state.LogFileLabels.Add(file.Label);
            }

            var buffer = state.LogBuffers[file.Label];

            if (file.IsBackfill)
            {
                buffer.Clear();
            }

            if (file.HasError)
            {
                buffer.AddLast($"[ERROR] {file.ErrorMessage}");
            }
            else
            {
                foreach (var line in file.Lines)
                {
                    buffer.AddLast(line);
                }

                while (buffer.Count > MaxLogLines)
                {
                    buffer.RemoveFirst();
                }
            }
        }
    }

    /// <summary>
    /// Asks JS to scroll each label's terminal of this server to the bottom. This does nothing
    /// without the module or with logs hidden, and a failed call ends the remaining scrolls
    /// quietly.
    /// </summary>
    private async Task ScrollLogsToBottom(ServerState state)
    {
        if (_jsModule is null || !ShowServerLogs) return;
        try
        {
            foreach (var label in state.LogFileLabels)
            {
                await _jsModule.InvokeVoidAsync("scrollLogToBottom", _componentId, $"{state.ServerId}-log-{label}");
            }
        }
        catch { }
    }

    #endregion

    #region Charts

    /// <summary>
    /// Registers canvases with JS for every enabled chart of every state. CPU, GPU and memory are
    /// single-series (rgb false); network charts are dual-series (rgb true). Only interfaces and
    /// GPUs already known at call time are included. A change in the success flag triggers a
    /// re-render so SvgChartClass updates.
    /// </summary>
    private async Task InitChartsAsync()
    {
        if (_jsModule is null) return;

        try
        {
            var canvasIds = new List<object>();
            foreach (var state in _orderedStates)
            {
                if (ShowCPUMetrics)
                    canvasIds.Add(new { id = $"{state.ServerId}-cpu", rgb = false });
                if (ShowGPUMetrics && state.GpuAvailable)
                    canvasIds.Add(new { id = $"{state.ServerId}-gpu", rgb = false });
                if (ShowMemoryMetrics)
                    canvasIds.Add(new { id = $"{state.ServerId}-mem", rgb = false });
                if (ShowNetworkUsage)
                {
                    foreach (var iface in state.NetInterfaces)
                        canvasIds.Add(new { id = $"{state.ServerId}-net-{iface}", rgb = true });
                }
            }

            var wasInitialized = _chartsInitialized;
            _chartsInitialized = await _jsModule.InvokeAsync<bool>("initCharts", _componentId, canvasIds.ToArray());
            _prevTheme = Theme; // Ensure refreshTheme isn't called during the initial render cycle
            if (_chartsInitialized != wasInitialized)
                StateHasChanged();
        }
        catch { }
    }

    /// <summary>
    /// Rebuilds the JS charts after the module set or server list changed; without a module there
    /// is nothing to rebuild.
    /// </summary>
    private async Task ReinitChartsAsync()
    {
        if (_jsModule is null) return;
        await InitChartsAsync();
    }

    /// <summary>
    /// Builds one payload keyed by the same chart ids as the canvases, with values normalized to
    /// 0–1. Single charts send "d", and network charts send "d1" (send) and "d2" (receive) on one
    /// shared scale. Nothing is sent when no chart has data.
    /// </summary>
    private async Task PushChartDataAsync()
    {
        if (!_chartsInitialized || _jsModule is null) return;

        try
        {
            var charts = new Dictionary<string, object>();

            foreach (var state in _orderedStates)
            {
                if (ShowCPUMetrics && state.CpuHistory.Count > 0)
                    charts[$"{state.ServerId}-cpu"] = new { d = NormalizeHistory(state.CpuHistory, 100) };

                if (ShowGPUMetrics && state.GpuAvailable && state.GpuHistory.Count > 0)
                    charts[$"{state.ServerId}-gpu"] = new { d = NormalizeHistory(state.GpuHistory, 100) };

                if (ShowMemoryMetrics && state.MemHistory.Count > 0)
                    charts[$"{state.ServerId}-mem"] = new { d = NormalizeHistory(state.MemHistory, 100) };

                if (ShowNetworkUsage)
                {
                    foreach (var iface in state.NetInterfaces)
                    {
                        var send = state.NetSendHistory.GetValueOrDefault(iface);
                        var recv = state.NetRecvHistory.GetValueOrDefault(iface);
                        if (send is not null && recv is not null)
                        {
                            var maxThroughput = GetNetMaxThroughput(state, iface);
                            charts[$"{state.ServerId}-net-{iface}"] = new
                            {
                                d1 = NormalizeHistory(send, maxThroughput),
                                d2 = NormalizeHistory(recv, maxThroughput)
                            };
                        }
                    }
                }
            }

            if (charts.Count > 0)
                await _jsModule.InvokeVoidAsync("updateChartData", _componentId, new { charts });
        }
        catch { }
    }

    /// <summary>
    /// Divides each value by the maximum and clamps the result to 0–1, for example [50, 120]
    /// against 100 gives [0.5, 1]. A floor of 0.001 on the maximum avoids division by zero.
    /// </summary>
    private static double[] NormalizeHistory(List<double> values, double maxValue)
    {
        var result = new double[values.Count];
        var safeMax = Math.Max(maxValue, 0.001);
        for (int i = 0; i < values.Count; i++)
            result[i] = Math.Clamp(values[i] / safeMax, 0, 1);
        return result;
    }

    /// <summary>
    /// Right-aligns samples so the newest sits at x = 299 and earlier ones step about 5.05 units
    /// left, and maps 0 to y = 99 and the maximum to y = 1. Example [0, 50, 100] against 100 gives
    /// "288.9,99.0 293.9,50.0 299.0,1.0". Invariant culture keeps the decimal point valid in SVG.
    /// </summary>
    private string GetPolylinePoints(List<double> values, double maxValue)
    {
        if (values.Count == 0) return "";
        var ci = System.Globalization.CultureInfo.InvariantCulture;
        var sb = new StringBuilder();
        double stepX = 298.0 / Math.Max(MaxHistory - 1, 1);
        for (int i = 0; i < values.Count; i++)
        {
            double x = 299 - ((values.Count - 1 - i) * stepX);
            double normalized = Math.Clamp(values[i] / Math.Max(maxValue, 0.001), 0, 1);
            double y = 99 - (normalized * 98);
            if (i > 0) sb.Append(' ');
            sb.Append(x.ToString("F1", ci)).Append(',').Append(y.ToString("F1", ci));
        }
        return sb.ToString();
    }

    /// <summary>
    /// Uses the same points as the polyline, framed by a baseline corner under the first sample and
    /// one at (299, 99), so the polygon closes along the bottom and the gradient fills the area
    /// under the line.
    /// </summary>
    private string GetFillPolygonPoints(List<double> values, double maxValue)
    {
        if (values.Count == 0) return "";
        var ci = System.Globalization.CultureInfo.InvariantCulture;
        double stepX = 298.0 / Math.Max(MaxHistory - 1, 1);
        double bottomY = 99;
        var sb = new StringBuilder();
        double firstX = 299 - ((values.Count - 1) * stepX);
        sb.Append(firstX.ToString("F1", ci)).Append(',').Append(bottomY.ToString("F1", ci)).Append(' ');
        for (int i = 0; i < values.Count; i++)
        {
            double x = 299 - ((values.Count - 1 - i) * stepX);
            double normalized = Math.Clamp(values[i] / Math.Max(maxValue, 0.001), 0, 1);
            double y = 99 - (normalized * 98);
            sb.Append(x.ToString("F1", ci)).Append(',').Append(y.ToString("F1", ci)).Append(' ');
        }
        sb.Append(299.ToString(ci)).Append(',').Append(bottomY.ToString("F1", ci));
        return sb.ToString();
    }

    #endregion

    #region Actions

    /// <summary>
    /// Clicking the active column reverses its direction. A new column starts descending for CPU
    /// and memory and ascending for PID, name and status. The cached list is rebuilt immediately.
    /// </summary>
    private void SortBy(ServerState state, string column)
    {
        if (state.SortColumn == column)
            state.SortDescending = !state.SortDescending;
        else
        {
            state.SortColumn = column;
            state.SortDescending = column is "CpuPercent" or "MemoryBytes";
        }
        UpdateSortedProcessList(state);
    }

    /// <summary>
    /// Returns the class that draws the ▲ or ▼ marker on the active column and an empty string for
    /// the others.
    /// </summary>
    private static string SortClass(ServerState state, string column)
    {
        if (state.SortColumn != column) return "";
        return state.SortDescending ? "sort-desc" : "sort-asc";
    }

    /// <summary>
    /// Orders the current snapshot by the chosen column, comparing names ordinally and ignoring
    /// case. A null or unknown column falls back to CPU descending. At most MaxDisplayedProcesses
    /// items are returned; an absent snapshot yields an empty sequence.
    /// </summary>
    private IEnumerable<ProcessInfo> GetSortedProcesses(ServerState state)
    {
        if (state.CurrentProcesses is null) return [];

        IEnumerable<ProcessInfo> sorted = state.SortColumn switch
        {
            "Pid" => state.SortDescending
                ? state.CurrentProcesses.OrderByDescending(p => p.Pid)
                : state.CurrentProcesses.OrderBy(p => p.Pid),
            "Name" => state.SortDescending
                ? state.CurrentProcesses.OrderByDescending(p => p.Name, StringComparer.OrdinalIgnoreCase)
                : state.CurrentProcesses.OrderBy(p => p.Name, StringComparer.OrdinalIgnoreCase),
            "CpuPercent" => state.SortDescending
                ? state.CurrentProcesses.OrderByDescending(p => p.CpuPercent)
                : state.CurrentProcesses.OrderBy(p => p.CpuPercent),
            "MemoryBytes" => state.SortDescending
                ? state.CurrentProcesses.OrderByDescending(p => p.MemoryBytes)
                : state.CurrentProcesses.OrderBy(p => p.MemoryBytes),
            "Status" => state.SortDescending
                ? state.CurrentProcesses.OrderByDescending(p => p.Status)
                : state.CurrentProcesses.OrderBy(p => p.Status),
            _ => state.CurrentProcesses.OrderByDescending(p => p.CpuPercent)
        };

        return sorted.Take(MaxDisplayedProcesses);
    }

    /// <summary>
    /// Caches the sorted, truncated process list so the Virtualize component
    /// receives a stable collection between renders.
    /// </summary>
    private void UpdateSortedProcessList(ServerState state)
    {
        // ToList runs the deferred sort once, so Virtualize receives a fixed list instead of a
        // query that would re-sort on each enumeration.
        state.SortedProcessList = GetSortedProcesses(state).ToList();
    }

    #endregion

    #region Formatting

    /// <summary>
    /// Per-second max for network throughput: 10% above the highest retained send or
    /// receive sample, with a floor of 1 KB/s.
    /// </summary>
    private static double GetNetMaxThroughput(ServerState state, string ifaceName)
    {
        // Starting at 1024 gives the 1 KB/s floor. For example, a highest sample of 5000 B/s
        // yields 5500, while an idle interface yields 1126.4.
        double max = 1024;
        if (state.NetSendHistory.TryGetValue(ifaceName, out var send))
            max = Math.Max(max, send.Count > 0 ? send.Max() : 0);
        if (state.NetRecvHistory.TryGetValue(ifaceName, out var recv))
            max = Math.Max(max, recv.Count > 0 ? recv.Max() : 0);
        return max * 1.10;
    }

    /// <summary>
    /// Binary units: 512 gives "512 B", 1536 gives "1.5 KB", 3,221,225,472 gives "3.00 GB".
    /// Negative values show "0 B".
    /// </summary>
    private static string FormatBytes(long bytes)
    {
        if (bytes < 0) return "0 B";
        if (bytes < 1024) return $"{bytes} B";
        if (bytes < 1024 * 1024) return $"{bytes / 1024.0:F1} KB";
        if (bytes < 1024 * 1024 * 1024) return $"{bytes / (1024.0 * 1024):F1} MB";
        return $"{bytes / (1024.0 * 1024 * 1024):F2} GB";
    }

    /// <summary>
    /// Same binary steps for rates, for example 2,500,000 B/s gives "2.4 MB/s"; the GB threshold
    /// uses long arithmetic.
    /// </summary>
    private static string FormatBytesPerSec(double bps)
    {
        if (bps < 1024) return $"{bps:F0} B/s";
        if (bps < 1024 * 1024) return $"{bps / 1024.0:F1} KB/s";
        if (bps < 1024L * 1024 * 1024) return $"{bps / (1024.0 * 1024):F1} MB/s";
        return $"{bps / (1024.0 * 1024 * 1024):F2} GB/s";
    }

    #endregion

    #region Disposal

    /// <summary>
    /// Stops the local loop first so no tick touches the torn-down resources, then unsubscribes
    /// remote servers, stops and disposes the hub, and releases the JS charts and module. Each
    /// remote call is wrapped separately so one failure, such as a lost JS connection, does not
    /// skip the later steps.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        StopCollection();

        if (_hubConnection is not null)
        {
            foreach (var state in _orderedStates.Where(s => !s.IsLocal))
            {
                try { await _hubConnection.InvokeAsync("UnsubscribeFromServer", state.ServerId); } catch { }
            }
            try { await _hubConnection.InvokeAsync("StopMonitoring"); } catch { }
            try { await _hubConnection.DisposeAsync(); } catch { }
        }

        if (_jsModule is not null)
        {
            try { await _jsModule.InvokeVoidAsync("dispose", _componentId); } catch { }
            try { await _jsModule.DisposeAsync(); } catch { }
        }

        _dotNetRef?.Dispose();
    }

    #endregion

    /// <summary>
    /// Mutable per-server state read by the render methods. Its data fields are written by
    /// ApplySnapshot and ApplyLogBatch inside InvokeAsync callbacks, and its sort fields by SortBy
    /// from header clicks.
    /// </summary>
    private sealed class ServerState
    {
        /// <summary>
        /// Identity fields copied from the configuration when the state is built and never changed
        /// afterwards.
        /// </summary>
        public string ServerId { get; init; } = "";
        public string FriendlyName { get; init; } = "";
        public string Domain { get; init; } = "";
        /// <summary>
        /// Default until the first snapshot arrives; the header ignores states still at default.
        /// </summary>
        public DateTime LastUpdate;

        /// <summary>
        /// Each history list holds at most MaxHistory samples, oldest first.
        /// </summary>
        public readonly List<double> CpuHistory = new();
        /// <summary>
        /// Per-core percentages from the latest CPU snapshot; null until one arrives, which hides
        /// the core bars.
        /// </summary>
        public double[]? LastCpuCores;

        public readonly List<double> GpuHistory = new();
        /// <summary>
        /// Follows each GPU snapshot; false until one reports the GPU as available.
        /// </summary>
        public bool GpuAvailable;
        public string? GpuName;
        public long GpuMemUsed;
        public long GpuMemTotal;
        public double? GpuTemp;

        public readonly List<double> MemHistory = new();
        public long LastMemTotal;
        public long LastMemUsed;
        public long LastMemProcess;

        /// <summary>
        /// Interface names in first-seen order, which is the order the network cards render.
        /// </summary>
        public readonly List<string> NetInterfaces = new();
        public readonly Dictionary<string, List<double>> NetSendHistory = new();
        public readonly Dictionary<string, List<double>> NetRecvHistory = new();

        /// <summary>
        /// Latest full process snapshot; SortedProcessList below holds the sorted, truncated copy
        /// that the table renders.
        /// </summary>
        public ProcessInfo[]? CurrentProcesses;
        /// <summary>
        /// A new state starts sorted by CPU, highest first.
        /// </summary>
        public string? SortColumn = "CpuPercent";
        public bool SortDescending = true;
        public List<ProcessInfo> SortedProcessList = new();

        public SystemInfoData? SystemInfo;
        /// <summary>
        /// Top process label per core, indexed like LastCpuCores; null entries mean no process was
        /// found for that core.
        /// </summary>
        public string[]? CoreTopProcess;

        /// <summary>
        /// LinkedList makes the trim from the front constant-time per removed line; labels map to
        /// their buffers.
        /// </summary>
        public readonly Dictionary<string, LinkedList<string>> LogBuffers = new();
        public readonly List<string> LogFileLabels = new();

        public SyntheticLogGenerator? SyntheticLogGen;
        public LogStreamCollector? LogCollector;

        public bool IsLocal => Domain is "localhost" or "127.0.0.1";
        public SyntheticMetricsGenerator? SyntheticGen;
        public ServerMetricsCollector? Collector;
    }
}
