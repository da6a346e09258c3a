using System.Collections.Concurrent;
using QualaRix.DataFlow;
using Microsoft.AspNetCore.SignalR;

namespace Evnobex.Components.Tools
{
    /// <summary>
    /// SignalR hub for the EVNOBEX DataFlow module. Manages real-time flow execution monitoring
    /// and connector testing for the ETL orchestrator.
    /// </summary>
    public class EvnobexDataFlowHub : Hub
    {
        // Per-connection monitoring sessions
        private static readonly ConcurrentDictionary<string, DataFlowSession> _sessions = new();

        /// <summary>
        /// Starts broadcasting flow execution snapshots at the specified interval.
        /// </summary>
        public Task StartFlowMonitoring(int intervalMs)
        {
            var connectionId = Context.ConnectionId;
            StopExisting(connectionId);

            var cts = new CancellationTokenSource();
            var session = new DataFlowSession(cts);
            _sessions[connectionId] = session;

            var client = Clients.Client(Context.ConnectionId);
            var ct = cts.Token;
            var interval = Math.Max(intervalMs, 1000);

            _ = Task.Run(async () =>
            {
                try
                {
                    var generator = new SyntheticFlowGenerator();

                    // Send initial flow list
                    await client.SendAsync("ReceiveFlowList", generator.GetFlows(), ct);

                    while (!ct.IsCancellationRequested)
                    {
                        var snapshot = generator.NextSnapshot();
                        await client.SendAsync("ReceiveFlowStatus", snapshot, ct);
                        await Task.Delay(interval, ct);
                    }
                }
                catch (OperationCanceledException) { }
                catch { }
            }, ct);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Stops flow monitoring for this connection.
        /// </summary>
        public Task StopFlowMonitoring()
        {
            StopExisting(Context.ConnectionId);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Notifies the caller that a flow was saved.
        /// </summary>
        public Task SaveFlow(DataFlowDefinition flow)
        {
            return Clients.Caller.SendAsync("FlowSaved", flow);
        }

        /// <summary>
        /// Notifies the caller that flow execution has started.
        /// </summary>
        public Task ExecuteFlow(string flowId)
        {
            return Clients.Caller.SendAsync("FlowExecutionStarted", flowId);
        }

        /// <summary>
        /// Notifies the caller that flow execution has been cancelled.
        /// </summary>
        public Task CancelFlow(string flowId)
        {
            return Clients.Caller.SendAsync("FlowExecutionCancelled", flowId);
        }

        /// <summary>
        /// Asks the target service to test a connector's connectivity on behalf of the caller.
        /// </summary>
        public async Task TestConnection(string serviceId, ConnectorConfig config)
        {
            await Clients.Group($"dataflow-{serviceId}").SendAsync(
                "TestConnectionRequest",
                Context.ConnectionId,
                config);
        }

        /// <summary>
        /// Service pushes a test connection result back to the client.
        /// </summary>
        public async Task PushTestConnectionResult(string callerConnectionId, bool success, string? errorMessage)
        {
            await Clients.Client(callerConnectionId).SendAsync(
                "ReceiveTestConnectionResult",
                success,
                errorMessage);
        }

        /// <summary>
        /// Service pushes a flow execution snapshot for remote monitoring.
        /// </summary>
        public async Task PushRemoteFlowStatus(string serviceId, FlowExecutionSnapshot snapshot)
        {
            await Clients.Group($"dataflow-{serviceId}").SendAsync(
                "ReceiveRemoteFlowStatus",
                serviceId,
                snapshot);
        }

        /// <summary>
        /// Service pushes a flow list for remote monitoring.
        /// </summary>
        public async Task PushRemoteFlowList(string serviceId, List<DataFlowDefinition> flows)
        {
            await Clients.Group($"dataflow-{serviceId}").SendAsync(
                "ReceiveRemoteFlowList",
                serviceId,
                flows);
        }

        /// <summary>
        /// Client subscribes to remote updates from a specific service.
        /// </summary>
        public async Task SubscribeToService(string serviceId)
        {
            await Groups.AddToGroupAsync(Context.ConnectionId, $"dataflow-{serviceId}");
        }

        /// <summary>
        /// Client unsubscribes from remote updates from a specific service.
        /// </summary>
        public async Task UnsubscribeFromService(string serviceId)
        {
            await Groups.RemoveFromGroupAsync(Context.ConnectionId, $"dataflow-{serviceId}");
        }

        /// <summary>
        /// Cleans up monitoring session when the SignalR connection drops.
        /// </summary>
        public override Task OnDisconnectedAsync(Exception? exception)
        {
            StopExisting(Context.ConnectionId);
            return base.OnDisconnectedAsync(exception);
        }

        private static void StopExisting(string key)
        {
            if (_sessions.TryRemove(key, out var session))
            {
                session.Cts.Cancel();
                session.Cts.Dispose();
            }
        }

        private record DataFlowSession(CancellationTokenSource Cts);
    }
}
