/*
 * Tears down the component's hub, JavaScript and cancellation resources, and builds the
 * property-panel fragments for filter steps and Split Router out ports. The fragments read
 * `_activeFlow` and the step's router config when they render, and their event handlers call the
 * four route and filter mutators below. Each mutator walks the same path: it finds the step by Id
 * and reads the `RouterConnectorConfig` from the step's first IN port. It then rebuilds the route
 * list, config and port as new records, stores the port back on the step, and reselects the step
 * before calling `MarkUnsaved`. The mutators do nothing when `ReadOnly` is set or when any lookup
 * misses.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.RegularExpressions;
using QualaRix.DataFlow;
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
    /// Takes the first eight hex digits of a hyphen-free GUID. `DisposeAsync` passes this id to the
    /// JS module's `dispose`, so it must stay the same for the component's lifetime.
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
        // Unsubscribes from culture changes so the app state no longer calls back into a disposed
        // component.
        if (EvnobexAppState is not null)
            EvnobexAppState.CultureChanged -= OnCultureChanged;

        // Cancel runs before Dispose because calling Cancel on a disposed token source throws an
        // `ObjectDisposedException`.
        _sandboxCts?.Cancel();
        _sandboxCts?.Dispose();

        if (_hubConnection is not null)
        {
            // Each hub call has its own try, so a failed stop request, for example on a connection
            // that is already closed, still lets the connection be disposed.
            try { await _hubConnection.InvokeAsync("StopFlowMonitoring"); } catch { }
            try { await _hubConnection.DisposeAsync(); } catch { }
        }

        if (_jsModule is not null)
        {
            // Both JS calls share one try, so if the component-level `dispose` throws, the module
            // reference is not disposed here. Errors are swallowed so teardown continues when the
            // JS runtime is gone.
            try
            {
                await _jsModule.InvokeVoidAsync("dispose", _componentId);
                await _jsModule.DisposeAsync();
            }
            catch { }
        }

        // Released last, after the JS side has been told to dispose this component id.
        _dotNetRef?.Dispose();
    }

    // ── Render filter inheritance label (in/out port read-only) ──

    private RenderFragment RenderFilterInheritanceLabel(DataFlowStep filterStep, StepPort port)
    {
        // The fragment reads `_activeFlow` when Blazor renders it, not when this method is called,
        // so it always shows the current connections.
        return builder =>
        {
            if (_activeFlow is null) return;
            int seq = 0;

            // For an IN port only the first connection targeting the filter step is shown. For
            // example, a step named "Orders" of some connector type renders as "Orders → <label>",
            // and no connection renders as "(not connected) → —".
            if (port.Direction == PortDirection.In)
            {
                // Show inherited upstream
                var inConn = _activeFlow.Connections.FirstOrDefault(c => c.TargetStepId == filterStep.Id);
                // A connection whose source step no longer exists falls back to the "(not
                // connected)" text, the same as no connection at all.
                var upstreamStep = inConn is not null ? _activeFlow.Steps.FirstOrDefault(s => s.Id == inConn.SourceStepId) : null;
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
                // Mirrors the IN branch using the first connection leaving the filter step, so
                // only one downstream target is listed even if several exist.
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
                // Rendered after the connection label for either direction. Ports whose config is
                // not a `FilterConnectorConfig` show only the connection label.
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
            // Returns before rendering anything when the step is not a router, so a mismatched
            // call yields an empty fragment.
            if (step.InConfig is not RouterConnectorConfig rc) return;

            // Inherited data-from (read-only)
            builder.OpenElement(seq++, "div");
            builder.AddAttribute(seq++, "class", "evnobex-df-prop-group");
            builder.OpenElement(seq++, "label"); builder.AddContent(seq++, "Data from"); builder.CloseElement();
            builder.OpenElement(seq++, "span");
            builder.AddAttribute(seq++, "class", "evnobex-df-prop-value evnobex-df-inherit-label");
            // A split route does not list an upstream step. It always takes its data from the
            // router's own IN port.
            builder.AddContent(seq++, step.Name + " → IN port");
            builder.CloseElement();
            builder.CloseElement();

            // Route name
            var route = rc.Routes.FirstOrDefault(r => r.PortId == outPort.Id);
            // The route is matched to this port by `PortId`. When no route matches, only the "Data
            // from" row is rendered.
            if (route is null) return;

            builder.OpenElement(seq++, "div");
            builder.AddAttribute(seq++, "class", "evnobex-df-prop-group");
            builder.OpenElement(seq++, "label"); builder.AddContent(seq++, "Route Name"); builder.CloseElement();
            builder.OpenElement(seq++, "input");
            builder.AddAttribute(seq++, "type", "text");
            builder.AddAttribute(seq++, "value", route.Name);
            // When given a bool, Blazor omits the attribute when the value is false, so the input
            // is editable unless `ReadOnly` is set.
            builder.AddAttribute(seq++, "readonly", ReadOnly);
            builder.AddAttribute(seq++, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
            {
                var v = e.Value?.ToString() ?? "";
                // `route` is the record captured at render time, so the edit copies that snapshot
                // with the new name. A null value becomes an empty name.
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
                // The handlers below use this row's filter both to find it by Id and as the base
                // record for the replacement.
                var capturedFilter = filter;

                builder.OpenElement(seq++, "div");
                builder.AddAttribute(seq++, "class", "evnobex-df-filter-row");

                builder.OpenElement(seq++, "select");
                builder.AddAttribute(seq++, "disabled", ReadOnly);
                // Only Glob and Regex are offered. The select's value is the enum name, so the
                // parse in the handler can map it back.
                builder.AddAttribute(seq++, "value", filter.Type.ToString());
                builder.AddAttribute(seq++, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
                {
                    // A null or unrecognised value fails the parse, and the filter is left
                    // unchanged.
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
                    // A cleared or null pattern becomes "*", unlike the route name, which falls
                    // back to an empty string.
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
                    // A checkbox change carries a bool, whose text "True" or "False" parses
                    // case-insensitively. Anything unparseable counts as false.
                    var v = bool.TryParse(e.Value?.ToString(), out var b) && b;
                    UpdateRouteFilter(step.Id, outPort.Id, capturedFilter.Id, capturedFilter with { IsExclude = v });
                }));
                builder.CloseElement();
                builder.AddContent(seq++, " Exclude");
                builder.CloseElement();

                // The button is hidden when read-only, and the mutators also reject changes when
                // `ReadOnly` is set, so removal is blocked at both points.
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
    /// Replaces one route, found by its port Id, inside the router config. The step object itself
    /// is kept and only its port entry is swapped for a new record. Reassigning `_selectedStep`
    /// makes the property panel render the updated config.
    /// </summary>
    private void UpdateRouterRoute(string stepId, string portId, RouterRoute updatedRoute)
    {
        if (_activeFlow is null || ReadOnly) return;
        var idx = _activeFlow.Steps.FindIndex(s => s.Id == stepId);
        if (idx < 0) return;
        var step = _activeFlow.Steps[idx];

        // The RouterConnectorConfig lives on the IN port
        var inPort = step.Ports.FirstOrDefault(p => p.Direction == PortDirection.In);
        // The config is read from the first IN port. With no IN port, or a non-router config, the
        // call silently does nothing.
        if (inPort?.Config is not RouterConnectorConfig rc) return;

        var routeIdx = rc.Routes.FindIndex(r => r.PortId == portId);
        if (routeIdx < 0) return;

        // Copies the list so the previous config record, and any render-time snapshot of it, keeps
        // its original routes.
        var newRoutes = new List<RouterRoute>(rc.Routes);
        newRoutes[routeIdx] = updatedRoute;
        var newRc = rc with { Routes = newRoutes };

        // The port record is replaced by `with`, so its index is needed to store the new record
        // back into `step.Ports`.
        var portIdx = step.Ports.FindIndex(p => p.Id == inPort.Id);
        if (portIdx < 0) return;
        step.Ports[portIdx] = step.Ports[portIdx] with { Config = newRc };

        _activeFlow.Steps[idx] = step;
        _selectedStep = step;
        MarkUnsaved();
    }

    /// <summary>
    /// Follows the same path as `UpdateRouterRoute`, one level deeper. For example, routes [R1, R2]
    /// where R2 has filters [A, B]: editing B gives filters [A, B'], then R2', then routes [R1,
    /// R2'], then a new config and a new IN port.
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
        // A filter id that is no longer present, for example one removed before the change event
        // arrived, leaves the flow untouched and unmarked.
        if (filterIdx < 0) return;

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

        // Appends a default-constructed filter. Its Id and default pattern come from
        // `DataFlowFilter`'s own initialisers.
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
    /// Removes by filter Id using the same rebuild path as the other mutators.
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

        // Every filter with this Id is dropped. There is no existence check here, so an unknown id
        // leaves the list as it was, but the route is still rebuilt and the flow is still marked
        // unsaved.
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
}
