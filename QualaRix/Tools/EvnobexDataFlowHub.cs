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

        // Flows the hub has sent or been given, by flow id, for schema discovery
        private static readonly ConcurrentDictionary<string, DataFlowDefinition> _flows = new();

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
                    foreach (var flow in generator.GetFlows()) _flows[flow.Id] = flow;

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
            _flows[flow.Id] = flow;
            return Clients.Caller.SendAsync("FlowSaved", flow);
        }

        /// <summary>
        /// Returns the fields of a step's source: for a local File connector, the header row of the
        /// first file matching its pattern, with types guessed from the row after it. Null when the
        /// flow or step is unknown (save the flow first) or nothing can be read.
        /// </summary>
        public ConnectorSchema? DiscoverSchema(string flowId, string stepId)
        {
            var step = _flows.TryGetValue(flowId, out var flow) ? flow.Steps.FirstOrDefault(s => s.Id == stepId) : null;
            if ((step?.InConfig ?? step?.OutConfig) is not FileConnectorConfig { AccessType: FileAccessType.Local } file
                || !Directory.Exists(file.Path))
                return null;
            var first = Directory.EnumerateFiles(file.Path, file.FilePattern).Order().FirstOrDefault();
            if (first is null) return null;
            var lines = File.ReadLines(first).Take(2).ToList();
            if (lines.Count == 0) return null;
            var names = lines[0].Split(',');
            var values = lines.Count > 1 ? lines[1].Split(',') : [];
            var fields = names.Select((name, i) => new SchemaField(name.Trim(), i < values.Length ? GuessType(values[i].Trim()) : "varchar"))
                .ToList();
            return new ConnectorSchema(Path.GetFileName(first), fields, DateTime.UtcNow);
        }

        private static string GuessType(string value) =>
            long.TryParse(value, out _) ? "integer"
            : decimal.TryParse(value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out _) ? "decimal"
            : DateTime.TryParse(value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out _) ? "timestamp"
            : "varchar";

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
        /// Asks the target service to test a connector's connectivity on behalf of the caller. The
        /// config, credentials included, goes only to the service's own connections, not to the
        /// clients that monitor it.
        /// </summary>
        public async Task TestConnection(string serviceId, ConnectorConfig config)
        {
            await Clients.Group($"dataflow-service-{serviceId}").SendAsync(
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
        /// A service registers to receive the connection tests sent to its id.
        /// </summary>
        public async Task RegisterService(string serviceId)
        {
            await Groups.AddToGroupAsync(Context.ConnectionId, $"dataflow-service-{serviceId}");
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
