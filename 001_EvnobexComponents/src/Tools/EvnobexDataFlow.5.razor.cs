using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.RegularExpressions;
using QualaRix.Core;
using QualaRix.DataFlow;
using QualaRix.Documents;
using QualaRix.ServerMonitor;
using Evnobex.Components.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.JSInterop;

namespace Evnobex.Components.Tools;

public partial class EvnobexDataFlow : ComponentBase, IAsyncDisposable
{
    [Inject]
    private NavigationManager NavigationManager { get; set; } = default!;
    [Inject]
    private IJSRuntime JS { get; set; } = default!;

    [Parameter] public string Height { get; set; } = "600px";
    [Parameter] public string Width { get; set; } = "100%";
    [Parameter] public string CssClass { get; set; } = "";
    [Parameter] public string Style { get; set; } = "";
    [Parameter] public string HubUrl { get; set; } = "/evnobex-dataflowhub";

    /// <summary>
    /// First 8 hex characters of a new GUID. The JS module uses this as the instance key, so
    /// "dispose" must receive the same value that was registered.
    /// </summary>
    private string _componentId = Guid.NewGuid().ToString("N")[..8];

    private List<DataFlowDefinition> _flows = new();
    private Dictionary<string, (bool ok, string msg)> _portTestResults = new();
    private Dictionary<string, List<ConnectionValidation>> _validationResults = new();

    // ── Rename state ───────────────────────────────────────
    private string _renameValue = "";

    // ── Panel widths ───────────────────────────────────────
    private int _sidebarWidth = 240;
    private int _propsWidth = 300;

    // ── Log state ──────────────────────────────────────────
    private string _logTab = "setup";
    private string _logFormatTab = "sql";
    private DatabaseProvider _logDbProvider = DatabaseProvider.SqlServer;
    private string _logConnectionString = "";
    private int _logPageSize = 400;
    private int _logTotalPages = 1;
    private List<LogEntry> _logEntries = new();

    // ── Lifecycle ──────────────────────────────────────────

    public async ValueTask DisposeAsync()
    {
        // Unsubscribe first, so a culture change during the awaits below can't re-render a
        // component that is being torn down.
        if (EvnobexAppState is not null)
            EvnobexAppState.CultureChanged -= OnCultureChanged;

        // Cancel before Dispose. Disposing first would make a later Cancel on the same source
        // throw ObjectDisposedException.
        _sandboxCts?.Cancel();
        _sandboxCts?.Dispose();

        if (_hubConnection is not null)
        {
            // Stop monitoring while the connection is still open. After DisposeAsync the invoke
            // can no longer reach the hub. Each call has its own try, so a failed stop still lets
            // the connection be disposed.
            try { await _hubConnection.InvokeAsync("StopFlowMonitoring"); } catch { }
            try { await _hubConnection.DisposeAsync(); } catch { }
        }

        if (_jsModule is not null)
        {
            try
            {
                // Tell the script to release this instance's browser resources before the module
                // reference itself is disposed. The order cannot be reversed, because the call
                // needs the live module.
                await _jsModule.InvokeVoidAsync("dispose", _componentId);
                await _jsModule.DisposeAsync();
            }
            catch { }
        }

        // Released last, so script callbacks that arrive during the awaits above still find a
        // valid .NET reference.
        _dotNetRef?.Dispose();
    }

    // ── Render filter inheritance label (in/out port read-only) ──

    private RenderFragment RenderFilterInheritanceLabel(DataFlowStep filterStep, StepPort port)
    {
        // The fragment reads _activeFlow when it renders, not when it is created. It renders
        // nothing if no flow is active.
        return builder =>
        {
            if (_activeFlow is null) return;
            int seq = 0;

            if (port.Direction == PortDirection.In)
            {
                // Show inherited upstream
                var inConn = _activeFlow.Connections.FirstOrDefault(c => c.TargetStepId == filterStep.Id);
                // Only the first matching connection is shown. A filter with several inputs
                // displays just one upstream step.
                var upstreamStep = inConn is not null ? _activeFlow.Steps.FirstOrDefault(s => s.Id == inConn.SourceStepId) : null;
                // A connection whose source step no longer exists is shown as "(not connected)",
                // the same as having no connection.
                var upstreamName = upstreamStep?.Name ?? "(not connected)";
                var upstreamType = upstreamStep is not null ? GetConnectorLabel(upstreamStep.StepType) : "—";

                builder.OpenElement(seq++, "div");
                builder.AddAttribute(seq++, "class", "evnobex-df-prop-group");
                builder.OpenElement(seq++, "label"); builder.AddContent(seq++, "Inherits from"); builder.CloseElement();
                builder.OpenElement(seq++, "span");
                builder.AddAttribute(seq++, "class", "evnobex-df-prop-value evnobex-df-inherit-label");
                builder.AddContent(seq++, upstreamName + " → " + upstreamType);
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (port.Direction == PortDirection.Out)
            {
                // Show downstream target
                var outConn = _activeFlow.Connections.FirstOrDefault(c => c.SourceStepId == filterStep.Id);
                // As with the IN side, only the first outgoing connection is shown.
                var downstreamStep = outConn is not null ? _activeFlow.Steps.FirstOrDefault(s => s.Id == outConn.TargetStepId) : null;
                var downstreamName = downstreamStep?.Name ?? "(not connected)";
                var downstreamType = downstreamStep is not null ? GetConnectorLabel(downstreamStep.StepType) : "—";

                builder.OpenElement(seq++, "div");
                builder.AddAttribute(seq++, "class", "evnobex-df-prop-group");
                builder.OpenElement(seq++, "label"); builder.AddContent(seq++, "Passes to"); builder.CloseElement();
                builder.OpenElement(seq++, "span");
                builder.AddAttribute(seq++, "class", "evnobex-df-prop-value evnobex-df-inherit-label");
                builder.AddContent(seq++, downstreamName + " → " + downstreamType);
                builder.CloseElement();
                builder.CloseElement();
            }

            // Show the filter's own pattern config on both ports (in and out)
            if (port.Config is FilterConnectorConfig fc)
            {
                builder.OpenElement(seq++, "div");
                builder.AddAttribute(seq++, "class", "evnobex-df-prop-group");
                builder.OpenElement(seq++, "label"); builder.AddContent(seq++, "Match Type"); builder.CloseElement();
                builder.OpenElement(seq++, "span");
                builder.AddAttribute(seq++, "class", "evnobex-df-prop-value");
                builder.AddContent(seq++, fc.FilterMatchType.ToString());
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(seq++, "div");
                builder.AddAttribute(seq++, "class", "evnobex-df-prop-group");
                builder.OpenElement(seq++, "label"); builder.AddContent(seq++, "Pattern"); builder.CloseElement();
                builder.OpenElement(seq++, "span");
                builder.AddAttribute(seq++, "class", "evnobex-df-prop-value");
                builder.AddContent(seq++, fc.Pattern);
                builder.CloseElement();
                builder.CloseElement();
            }
        };
    }

    // ── Split Router route / filter mutation ───────────────

    private static bool IsSplitRouterOutPort(DataFlowStep step, StepPort port)
    {
        // Split Router route ports are OUT ports on a Router with Mode == Split
        return port.Direction == PortDirection.Out
            && step.InConfig is RouterConnectorConfig rc
            && rc.Mode == RouterMode.Split;
    }

    // ── Split Router out port read-only (name + data-from + filters) ──

    private RenderFragment RenderSplitRouterOutPort(DataFlowStep step, StepPort outPort)
    {
        return builder =>
        {
            int seq = 0;
            // If the step is not a router, nothing is rendered, not even the "Data from" row.
            if (step.InConfig is not RouterConnectorConfig rc) return;

            // Inherited data-from (read-only)
            builder.OpenElement(seq++, "div");
            builder.AddAttribute(seq++, "class", "evnobex-df-prop-group");
            builder.OpenElement(seq++, "label"); builder.AddContent(seq++, "Data from"); builder.CloseElement();
            builder.OpenElement(seq++, "span");
            builder.AddAttribute(seq++, "class", "evnobex-df-prop-value evnobex-df-inherit-label");
            builder.AddContent(seq++, step.Name + " → IN port");
            builder.CloseElement();
            builder.CloseElement();

            // Route name
            var route = rc.Routes.FirstOrDefault(r => r.PortId == outPort.Id);
            // An OUT port without a matching route shows only the "Data from" row, with no name or
            // filter editors.
            if (route is null) return;

            builder.OpenElement(seq++, "div");
            builder.AddAttribute(seq++, "class", "evnobex-df-prop-group");
            builder.OpenElement(seq++, "label"); builder.AddContent(seq++, "Route Name"); builder.CloseElement();
            builder.OpenElement(seq++, "input");
            builder.AddAttribute(seq++, "type", "text");
            builder.AddAttribute(seq++, "value", route.Name);
            // When ReadOnly is true the field is read-only in the browser. UpdateRouterRoute also
            // ignores changes in that case, so this is a second guard.
            builder.AddAttribute(seq++, "readonly", ReadOnly);
            builder.AddAttribute(seq++, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
            {
                var v = e.Value?.ToString() ?? "";
                // The updated route is built from the route captured at render time. It replaces
                // whatever sits at that PortId when the change event fires.
                UpdateRouterRoute(step.Id, outPort.Id, route with { Name = v });
            }));
            builder.CloseElement();
            builder.CloseElement();

            // Filters
            builder.OpenElement(seq++, "div");
            builder.AddAttribute(seq++, "class", "evnobex-df-prop-section");
            builder.AddContent(seq++, $"Filters — {outPort.Name} ({route.Filters.Count})");
            builder.CloseElement();

            foreach (var filter in route.Filters)
            {
                // The handlers need this filter's Id to locate it later. Its other fields come
                // from this render-time copy.
                var capturedFilter = filter;

                builder.OpenElement(seq++, "div");
                builder.AddAttribute(seq++, "class", "evnobex-df-filter-row");

                builder.OpenElement(seq++, "select");
                builder.AddAttribute(seq++, "disabled", ReadOnly);
                builder.AddAttribute(seq++, "value", filter.Type.ToString());
                builder.AddAttribute(seq++, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
                {
                    // Values outside FilterType are ignored. The filter keeps its current type.
                    if (Enum.TryParse<FilterType>(e.Value?.ToString(), out var ft))
                        UpdateRouteFilter(step.Id, outPort.Id, capturedFilter.Id, capturedFilter with { Type = ft });
                }));
                builder.OpenElement(seq++, "option"); builder.AddAttribute(seq++, "value", "Glob"); builder.AddContent(seq++, "Glob"); builder.CloseElement();
                builder.OpenElement(seq++, "option"); builder.AddAttribute(seq++, "value", "Regex"); builder.AddContent(seq++, "Regex"); builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(seq++, "input");
                builder.AddAttribute(seq++, "type", "text");
                builder.AddAttribute(seq++, "value", filter.Pattern);
                builder.AddAttribute(seq++, "placeholder", "Pattern");
                builder.AddAttribute(seq++, "readonly", ReadOnly);
                builder.AddAttribute(seq++, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
                {
                    // A null event value becomes "*", not an empty pattern.
                    var v = e.Value?.ToString() ?? "*";
                    UpdateRouteFilter(step.Id, outPort.Id, capturedFilter.Id, capturedFilter with { Pattern = v });
                }));
                builder.CloseElement();

                builder.OpenElement(seq++, "label");
                builder.OpenElement(seq++, "input");
                builder.AddAttribute(seq++, "type", "checkbox");
                builder.AddAttribute(seq++, "disabled", ReadOnly);
                builder.AddAttribute(seq++, "checked", filter.IsExclude);
                builder.AddAttribute(seq++, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
                {
                    // Anything other than a parsable "true" counts as unchecked, so the filter is
                    // stored as an include.
                    var v = bool.TryParse(e.Value?.ToString(), out var b) && b;
                    UpdateRouteFilter(step.Id, outPort.Id, capturedFilter.Id, capturedFilter with { IsExclude = v });
                }));
                builder.CloseElement();
                builder.AddContent(seq++, " Exclude");
                builder.CloseElement();

                // In read-only mode the remove and add buttons are left out entirely, not just
                // disabled.
                if (!ReadOnly)
                {
                    builder.OpenElement(seq++, "button");
                    builder.AddAttribute(seq++, "class", "evnobex-df-btn-icon");
                    builder.AddAttribute(seq++, "title", "Remove filter");
                    builder.AddAttribute(seq++, "onclick", EventCallback.Factory.Create(this, () =>
                        RemoveRouteFilter(step.Id, outPort.Id, capturedFilter.Id)));
                    builder.AddContent(seq++, "×");
                    builder.CloseElement();
                }

                builder.CloseElement(); // row
            }

            if (!ReadOnly)
            {
                builder.OpenElement(seq++, "button");
                builder.AddAttribute(seq++, "class", "evnobex-df-btn evnobex-df-btn-sm");
                builder.AddAttribute(seq++, "onclick", EventCallback.Factory.Create(this, () =>
                    AddRouteFilter(step.Id, outPort.Id)));
                builder.AddContent(seq++, "+ Add Filter");
                builder.CloseElement();
            }
        };
    }

    /// <summary>
    /// Replaces the route with the same PortId on a router step. An unknown flow, step, port or
    /// route is a silent no-op, and nothing is marked unsaved.
    /// </summary>
    private void UpdateRouterRoute(string stepId, string portId, RouterRoute updatedRoute)
    {
        if (_activeFlow is null || ReadOnly) return;
        var idx = _activeFlow.Steps.FindIndex(s => s.Id == stepId);
        if (idx < 0) return;
        var step = _activeFlow.Steps[idx];

        // The RouterConnectorConfig lives on the IN port
        var inPort = step.Ports.FirstOrDefault(p => p.Direction == PortDirection.In);
        if (inPort?.Config is not RouterConnectorConfig rc) return;

        var routeIdx = rc.Routes.FindIndex(r => r.PortId == portId);
        if (routeIdx < 0) return;

        // A copy of the list is made, so the previous RouterConnectorConfig record keeps its
        // original Routes. The `with` expression keeps every other config field, such as Mode.
        var newRoutes = new List<RouterRoute>(rc.Routes);
        newRoutes[routeIdx] = updatedRoute;
        var newRc = rc with { Routes = newRoutes };

        var portIdx = step.Ports.FindIndex(p => p.Id == inPort.Id);
        if (portIdx < 0) return;
        // The port entry is replaced inside the step's existing Ports list. That list object is
        // mutated in place, not copied.
        step.Ports[portIdx] = step.Ports[portIdx] with { Config = newRc };

        _activeFlow.Steps[idx] = step;
        // The step is set as the selection again so the properties panel renders from the updated
        // step.
        _selectedStep = step;
        MarkUnsaved();
    }

    /// <summary>
    /// Same lookup chain as UpdateRouterRoute, one level deeper. The filter is matched by Id within
    /// the route's list, and the first match is replaced.
    /// </summary>
    private void UpdateRouteFilter(string stepId, string portId, string filterId, DataFlowFilter updatedFilter)
    {
        if (_activeFlow is null || ReadOnly) return;
        var idx = _activeFlow.Steps.FindIndex(s => s.Id == stepId);
        if (idx < 0) return;
        var step = _activeFlow.Steps[idx];

        var inPort = step.Ports.FirstOrDefault(p => p.Direction == PortDirection.In);
        if (inPort?.Config is not RouterConnectorConfig rc) return;

        var routeIdx = rc.Routes.FindIndex(r => r.PortId == portId);
        if (routeIdx < 0) return;
        var route = rc.Routes[routeIdx];

        var filterIdx = route.Filters.FindIndex(f => f.Id == filterId);
        if (filterIdx < 0) return;

        // Filter list and route list are both copied, so the earlier route and config records are
        // not changed.
        var newFilters = new List<DataFlowFilter>(route.Filters);
        newFilters[filterIdx] = updatedFilter;
        var newRoute = route with { Filters = newFilters };

        var newRoutes = new List<RouterRoute>(rc.Routes);
        newRoutes[routeIdx] = newRoute;
        var newRc = rc with { Routes = newRoutes };

        var portIdx = step.Ports.FindIndex(p => p.Id == inPort.Id);
        if (portIdx < 0) return;
        step.Ports[portIdx] = step.Ports[portIdx] with { Config = newRc };
        _activeFlow.Steps[idx] = step;
        _selectedStep = step;
        MarkUnsaved();
    }

    /// <summary>
    /// Appends a default DataFlowFilter at the end of the route's list. Its initial Type, Pattern
    /// and Id come from that record's defaults.
    /// </summary>
    private void AddRouteFilter(string stepId, string portId)
    {
        if (_activeFlow is null || ReadOnly) return;
        var idx = _activeFlow.Steps.FindIndex(s => s.Id == stepId);
        if (idx < 0) return;
        var step = _activeFlow.Steps[idx];

        var inPort = step.Ports.FirstOrDefault(p => p.Direction == PortDirection.In);
        if (inPort?.Config is not RouterConnectorConfig rc) return;

        var routeIdx = rc.Routes.FindIndex(r => r.PortId == portId);
        if (routeIdx < 0) return;
        var route = rc.Routes[routeIdx];

        // The collection initializer runs after the copy, so the new filter always comes last.
        var newFilters = new List<DataFlowFilter>(route.Filters) { new DataFlowFilter() };
        var newRoute = route with { Filters = newFilters };

        var newRoutes = new List<RouterRoute>(rc.Routes);
        newRoutes[routeIdx] = newRoute;
        var newRc = rc with { Routes = newRoutes };

        var portIdx = step.Ports.FindIndex(p => p.Id == inPort.Id);
        if (portIdx < 0) return;
        step.Ports[portIdx] = step.Ports[portIdx] with { Config = newRc };
        _activeFlow.Steps[idx] = step;
        _selectedStep = step;
        MarkUnsaved();
    }

    /// <summary>
    /// Removes every filter with this Id. If none match, the list is rebuilt unchanged, and the
    /// flow is still marked unsaved.
    /// </summary>
    private void RemoveRouteFilter(string stepId, string portId, string filterId)
    {
        if (_activeFlow is null || ReadOnly) return;
        var idx = _activeFlow.Steps.FindIndex(s => s.Id == stepId);
        if (idx < 0) return;
        var step = _activeFlow.Steps[idx];

        var inPort = step.Ports.FirstOrDefault(p => p.Direction == PortDirection.In);
        if (inPort?.Config is not RouterConnectorConfig rc) return;

        var routeIdx = rc.Routes.FindIndex(r => r.PortId == portId);
        if (routeIdx < 0) return;
        var route = rc.Routes[routeIdx];

        var newFilters = route.Filters.Where(f => f.Id != filterId).ToList();
        var newRoute = route with { Filters = newFilters };

        var newRoutes = new List<RouterRoute>(rc.Routes);
        newRoutes[routeIdx] = newRoute;
        var newRc = rc with { Routes = newRoutes };

        var portIdx = step.Ports.FindIndex(p => p.Id == inPort.Id);
        if (portIdx < 0) return;
        step.Ports[portIdx] = step.Ports[portIdx] with { Config = newRc };
        _activeFlow.Steps[idx] = step;
        _selectedStep = step;
        MarkUnsaved();
    }

    // ── Connector config UI ────────────────────────────────

    // portDirection tells us if we're showing the IN port or an OUT route port

    private RenderFragment RenderConnectorProps(ConnectorConfig config, PortDirection portDirection = PortDirection.In) => builder =>
    {
        int seq = 0;

        switch (config)
        {
            case SqlServerConnectorConfig c:
                // All five SQL providers share one field layout through RenderSqlFields.
                seq = RenderSqlFields(builder, seq, c.ConnectionString, c.TableName, c.WriteMode);
                break;
            case PostgreSqlConnectorConfig c:
                seq = RenderSqlFields(builder, seq, c.ConnectionString, c.TableName, c.WriteMode);
                break;
            case SqliteConnectorConfig c:
                seq = RenderSqlFields(builder, seq, c.ConnectionString, c.TableName, c.WriteMode);
                break;
            case MySqlConnectorConfig c:
                seq = RenderSqlFields(builder, seq, c.ConnectionString, c.TableName, c.WriteMode);
                break;
            case OracleConnectorConfig c:
                seq = RenderSqlFields(builder, seq, c.ConnectionString, c.TableName, c.WriteMode);
                break;

            case FileConnectorConfig c:
                seq = FieldText(builder, seq, "File Path", c.FilePath, v => UpdateConfig(c with { FilePath = v }));
                seq = FieldSelect(builder, seq, "Format", c.FileFormat.ToString(),
                    ["CSV", "JSON", "Text", "Binary", "IniFile", "Markdown"],
                    v => Enum.TryParse<FileFormat>(v, out var f) ? UpdateConfig(c with { FileFormat = f }) : UpdateConfig(c));
                break;

            case DocumentConnectorConfig c:
                seq = FieldText(builder, seq, "File Pattern", c.FilePattern, v => UpdateConfig(c with { FilePattern = v }));
                seq = FieldSelect(builder, seq, "Format", c.Format.ToString(),
                    ["Word", "Excel", "PowerPoint", "Visio", "Markdown"],
                    v => Enum.TryParse<DocumentFormat>(v, out var f) ? UpdateConfig(c with { Format = f }) : UpdateConfig(c));
                // Hide access mode — always OpenForRead, not applicable to DataFlow layout
                break;

            case HtmlTableConnectorConfig c:
                seq = FieldText(builder, seq, "URL", c.Url, v => UpdateConfig(c with { Url = v }));
                seq = FieldText(builder, seq, "CSS Selector", c.CssSelector, v => UpdateConfig(c with { CssSelector = v }));
                seq = FieldText(builder, seq, "Execute JS", c.ExecuteJs, v => UpdateConfig(c with { ExecuteJs = v }));
                seq = FieldNum(builder, seq, "Wait (ms)", c.WaitMilliseconds, v => UpdateConfig(c with { WaitMilliseconds = v }));
                seq = FieldText(builder, seq, "Output File", c.OutputEvnobexFileName, v => UpdateConfig(c with { OutputEvnobexFileName = v }));
                seq = FieldNum(builder, seq, "Download File Indexes", c.DownloadFileIndexes, v => UpdateConfig(c with { DownloadFileIndexes = v }));
                seq = FieldNum(builder, seq, "Output File Indexes", c.OutputFileIndexes, v => UpdateConfig(c with { OutputFileIndexes = v }));
                break;

            case GoogleSheetConnectorConfig c:
                seq = FieldText(builder, seq, "URL", c.Url, v => UpdateConfig(c with { Url = v }));
                seq = FieldText(builder, seq, "Output File", c.OutputEvnobexFileName, v => UpdateConfig(c with { OutputEvnobexFileName = v }));
                seq = FieldNum(builder, seq, "Download File Indexes", c.DownloadFileIndexes, v => UpdateConfig(c with { DownloadFileIndexes = v }));
                seq = FieldNum(builder, seq, "Output File Indexes", c.OutputFileIndexes, v => UpdateConfig(c with { OutputFileIndexes = v }));
                break;

            case MonitorConnectorConfig c:
                seq = FieldSelect(builder, seq, "Monitor Type", c.MonitorType.ToString(),
                    ["File", "FilePlainExtract", "DotNetEvent", "Url", "WindowsService", "CertificateExpiry", "WindowsProcess", "RecycleBin", "Stopwatch", "FileSystem"],
                    v => Enum.TryParse<MonitorType>(v, out var m) ? UpdateConfig(c with { MonitorType = m }) : UpdateConfig(c));
                seq = FieldText(builder, seq, "Path / URL", c.PathOrUrl, v => UpdateConfig(c with { PathOrUrl = v }));
                seq = FieldText(builder, seq, "Pattern", c.Pattern, v => UpdateConfig(c with { Pattern = v }));
                seq = FieldText(builder, seq, "Interval", c.Interval, v => UpdateConfig(c with { Interval = v }));
                seq = FieldToggle(builder, seq, "Recursive", c.Recursive, v => UpdateConfig(c with { Recursive = v }));
                break;
            case LogFileConnectorConfig c:
                seq = FieldText(builder, seq, "Log Folder", c.LogFolder, v => UpdateConfig(c with { LogFolder = v }));
                seq = FieldText(builder, seq, "File Pattern", c.FilePattern, v => UpdateConfig(c with { FilePattern = v }));
                break;
            case WebsocketConnectorConfig c:
                seq = FieldText(builder, seq, "URL", c.Url, v => UpdateConfig(c with { Url = v }));
                seq = FieldText(builder, seq, "Path", c.Path, v => UpdateConfig(c with { Path = v }));
                // Blank or whitespace-only input is stored as null, not as an empty string. Null
                // is shown as an empty box.
                seq = FieldText(builder, seq, "Send Data", c.SendData ?? "", v => UpdateConfig(c with { SendData = string.IsNullOrWhiteSpace(v) ? null : v }));
                break;
            case RouterConnectorConfig c:
                seq = FieldSelect(builder, seq, "Mode", c.Mode.ToString(),
                    ["Split", "Merge", "Script"],
                    v => Enum.TryParse<RouterMode>(v, out var m) ? UpdateConfig(c with { Mode = m }) : UpdateConfig(c));
                seq = FieldToggle(builder, seq, "Specific Order", c.UseSpecificOrder, v => UpdateConfig(c with { UseSpecificOrder = v }));
                // Routes are configured per-port via IN and OUT tabs — not shown here
                break;
            case FilterConnectorConfig c:
                // Match Type + Pattern are inherited from connected upstream ports — show read-only
                seq = FieldSelect(builder, seq, "Default Action", c.FilterMatchType.ToString(),
                    ["Include", "Exclude"],
                    v => UpdateConfig(c with { FilterMatchType = v == "Exclude" ? FilterType.Exclude : FilterType.Include }));
                break;

            // DestinationConfig — configured on DestinationStep's IN port
            case ConsoleDestinationConfig c:
                seq = FieldSelect(builder, seq, "Output Format", c.OutputFormat.ToString(),
                    ["Auto", "RawText", "PrettyJson"],
                    v => Enum.TryParse<ConsoleOutputFormat>(v, out var f) ? UpdateConfig(c with { OutputFormat = f }) : UpdateConfig(c));
                seq = FieldToggle(builder, seq, "Clear Before Write", c.ClearBeforeWrite, v => UpdateConfig(c with { ClearBeforeWrite = v }));
                break;

            case ExcelDestinationConfig c:
                seq = FieldText(builder, seq, "Workbook Name", c.WorkbookName, v => UpdateConfig(c with { WorkbookName = v }));
                seq = FieldText(builder, seq, "Worksheet Names", c.WorksheetNames, v => UpdateConfig(c with { WorksheetNames = v }));
                break;

            case WordDestinationConfig c:
                seq = FieldText(builder, seq, "Word Document", c.WordDocument, v => UpdateConfig(c with { WordDocument = v }));
                break;

            // PortConfig — writer ports (out port writes to a destination)
            case FileWriterPortConfig c:
                seq = FieldSelect(builder, seq, "Write Mode", c.WriteMode.ToString(),
                    ["Append", "Overwrite"],
                    v => Enum.TryParse<OutputMode>(v, out var m) ? UpdateConfig(c with { WriteMode = m }) : UpdateConfig(c));
                seq = FieldSelect(builder, seq, "Timestamp", c.TimestampStrategy.ToString(),
                    ["None", "Recurring", "Once"],
                    v => Enum.TryParse<TimestampStrategy>(v, out var s) ? UpdateConfig(c with { TimestampStrategy = s }) : UpdateConfig(c));
                seq = FieldText(builder, seq, "Timestamp Format", c.TimestampFormat, v => UpdateConfig(c with { TimestampFormat = v }));
                seq = FieldToggle(builder, seq, "Append New Line", c.AppendNewLine, v => UpdateConfig(c with { AppendNewLine = v }));
                break;

            case LogFileWriterPortConfig c:
                seq = FieldText(builder, seq, "Destination Folder", c.DestFolder, v => UpdateConfig(c with { DestFolder = v }));
                seq = FieldText(builder, seq, "File Name Format", c.FileNameFormat, v => UpdateConfig(c with { FileNameFormat = v }));
                seq = FieldSelect(builder, seq, "Replace Strategy", c.ReplaceStrategy.ToString(),
                    ["None", "IfExists"],
                    v => Enum.TryParse<ReplaceStrategy>(v, out var s) ? UpdateConfig(c with { ReplaceStrategy = s }) : UpdateConfig(c));
                break;

            case ExeProcessPortConfig c:
                seq = FieldText(builder, seq, "Exe Path", c.ExePath, v => UpdateConfig(c with { ExePath = v }));
                seq = FieldText(builder, seq, "Arguments", c.Arguments, v => UpdateConfig(c with { Arguments = v }));
                seq = FieldSelect(builder, seq, "Window Mode", c.WindowMode.ToString(),
                    ["Normal", "Hidden", "Maximized", "Minimized"],
                    v => Enum.TryParse<EvnobexConsoleWindowMode>(v, out var m) ? UpdateConfig(c with { WindowMode = m }) : UpdateConfig(c));
                seq = FieldToggle(builder, seq, "Show Console Output", c.ShowConsoleOutput, v => UpdateConfig(c with { ShowConsoleOutput = v }));
                break;

            case SystemCommandPortConfig c:
                seq = FieldText(builder, seq, "Command", c.Command, v => UpdateConfig(c with { Command = v }));
                break;

            case DocxTextPortConfig c:
                seq = FieldSelect(builder, seq, "Paragraph Style", c.ParagraphStyle.ToString(),
                    ["Default", "Heading", "Subheading", "Normal"],
                    v => Enum.TryParse<ParagraphStyle>(v, out var s) ? UpdateConfig(c with { ParagraphStyle = s }) : UpdateConfig(c));
                seq = FieldToggle(builder, seq, "Append New Line", c.AppendNewLine, v => UpdateConfig(c with { AppendNewLine = v }));
                break;

            case WorkbookPortConfig c:
                seq = FieldText(builder, seq, "Cell Range", c.CellRange, v => UpdateConfig(c with { CellRange = v }));
                seq = FieldSelect(builder, seq, "Worksheet Mode", c.WorksheetMode.ToString(),
                    ["Auto", "CellRange", "NamedRanges"],
                    v => Enum.TryParse<ExcelWorksheetMode>(v, out var m) ? UpdateConfig(c with { WorksheetMode = m }) : UpdateConfig(c));
                seq = FieldToggle(builder, seq, "Use Worksheet Codenames", c.UseWorksheetCodenames, v => UpdateConfig(c with { UseWorksheetCodenames = v }));
                break;
        }
    };
}
