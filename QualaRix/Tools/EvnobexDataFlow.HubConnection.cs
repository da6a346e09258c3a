using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using QualaRix.DataFlow;

namespace Evnobex.Components.Tools;

public partial class EvnobexDataFlow : ComponentBase
{
    /// <summary>
    /// Connects to the data-flow hub at <see cref="HubUrl"/>: the hub's flows replace the list, its
    /// status messages reach the status bar and <see cref="OnFlowStatusReceived"/>, and each enabled
    /// service in <see cref="Services"/> is subscribed to.
    /// </summary>
    private async Task InitHubConnection()
    {
        var hubUri = NavigationManager.ToAbsoluteUri(HubUrl);
        _hubConnection = new HubConnectionBuilder()
            .WithUrl(hubUri)
            .AddJsonProtocol(o => AddDataFlowConverters(o.PayloadSerializerOptions))
            .WithAutomaticReconnect()
            .Build();

        async Task StartMonitoring()
        {
            await _hubConnection.InvokeAsync("StartFlowMonitoring", StatusIntervalMs);
            foreach (var service in Services?.Where(s => s.IsEnabled) ?? [])
                await _hubConnection.InvokeAsync("SubscribeToService", service.Domain);
        }

        // A reconnect gets a new connection id, so monitoring and the subscriptions are sent again.
        _hubConnection.Reconnected += _ => InvokeAsync(async () =>
        {
            try { await StartMonitoring(); } catch (Exception) { }
        });

        _hubConnection.On<List<DataFlowDefinition>>("ReceiveFlowList", flows =>
            _ = InvokeAsync(async () =>
            {
                _flows = flows;
                _activeFlow = null;
                if (_flows.Count > 0) await SelectFlow(_flows[0]);
                StateHasChanged();
            }));

        _hubConnection.On<string, List<DataFlowDefinition>>("ReceiveRemoteFlowList", (serviceId, flows) =>
            _ = InvokeAsync(() =>
            {
                foreach (var flow in flows)
                {
                    var idx = _flows.FindIndex(f => f.Id == flow.Id);
                    if (idx >= 0) _flows[idx] = flow; else _flows.Add(flow);
                }
                StateHasChanged();
            }));

        _hubConnection.On<FlowExecutionSnapshot>("ReceiveFlowStatus", snapshot =>
            _ = InvokeAsync(() => ApplySnapshot(snapshot, hubUri.Host)));

        _hubConnection.On<string, FlowExecutionSnapshot>("ReceiveRemoteFlowStatus", (serviceId, snapshot) =>
            _ = InvokeAsync(() => ApplySnapshot(snapshot, serviceId)));

        _hubConnection.On<DataFlowDefinition>("FlowSaved", flow =>
            _ = InvokeAsync(() => _lastSavedUtc = DateTime.UtcNow));

        // The hub echoes run requests; the status bar shows the run as started or cancelled.
        _hubConnection.On<string>("FlowExecutionStarted", flowId =>
            _ = InvokeAsync(() => ApplySnapshot(RunSnapshot(flowId, FlowExecutionStatus.Running), hubUri.Host)));

        _hubConnection.On<string>("FlowExecutionCancelled", flowId =>
            _ = InvokeAsync(() => ApplySnapshot(RunSnapshot(flowId, FlowExecutionStatus.Cancelled), hubUri.Host)));

        try
        {
            await _hubConnection.StartAsync();
            await StartMonitoring();
        }
        catch (Exception)
        {
            // No hub to reach: the designer works on without live status.
        }
    }

    private FlowExecutionSnapshot RunSnapshot(string flowId, FlowExecutionStatus status) => new()
    {
        FlowId = flowId,
        FlowName = _flows.FirstOrDefault(f => f.Id == flowId)?.Name ?? flowId,
        Status = status,
        CompletedUtc = status == FlowExecutionStatus.Running ? null : DateTime.UtcNow,
    };

    /// <summary>
    /// Connector configs keep their concrete type over the hub (the host registers the same two
    /// converters); the converter reads the "type" discriminator as a name, so enums travel as names.
    /// </summary>
    private static void AddDataFlowConverters(JsonSerializerOptions options)
    {
        options.Converters.Add(new JsonStringEnumConverter());
        options.Converters.Add(new ConnectorConfigConverter());
    }
}
