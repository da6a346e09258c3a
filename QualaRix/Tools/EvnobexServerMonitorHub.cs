using System.Collections.Concurrent;
using Microsoft.AspNetCore.SignalR;
using QualaRix.ServerMonitor;

namespace Evnobex.Components.Tools;

/// <summary>
/// SignalR hub for EvnobexServerMonitor. StartMonitoring pushes this machine's metrics (and the
/// configured log files) to the caller; SubscribeToServer pushes another server's. Metrics of other
/// machines would come from agents running there, which are not part of this code: for a server id
/// that is not this machine the hub pushes <see cref="SyntheticMetricsGenerator"/> data instead.
/// </summary>
public class EvnobexServerMonitorHub : Hub
{
    /// <summary>Interval of subscription pushes; SubscribeToServer carries none.</summary>
    private const int SubscriptionIntervalMs = 2000;

    // Per-connection monitoring sessions, and per connection-and-server subscriptions.
    private static readonly ConcurrentDictionary<string, MonitorSession> _sessions = new();
    private static readonly ConcurrentDictionary<(string ConnectionId, string ServerId), CancellationTokenSource> _subscriptions = new();

    /// <summary>The log files tailed for this machine; set by MapEvnobexServerMonitorHub.</summary>
    internal static string[] LogFilePaths { get; set; } = [];

    public string? GetServerPlatform() =>
        OperatingSystem.IsWindows() ? "Windows" : OperatingSystem.IsMacOS() ? "macOS" : "Linux";

    /// <summary>
    /// Pushes ReceiveMetrics every intervalMs (at least 1000) with the enabled modules, and
    /// ReceiveLogLines while logs are enabled, first as a backfill. A second call restarts the loop.
    /// </summary>
    public Task StartMonitoring(int intervalMs, bool cpu, bool gpu, bool mem, bool net, bool proc, bool sysInfo, bool logs)
    {
        StopSession(Context.ConnectionId);
        var session = new MonitorSession(new CancellationTokenSource()) { Modules = new Modules(cpu, gpu, mem, net, proc, sysInfo, logs) };
        _sessions[Context.ConnectionId] = session;

        var client = Clients.Client(Context.ConnectionId);
        var ct = session.Cts.Token;
        var interval = Math.Max(intervalMs, 1000);

        _ = Task.Run(async () =>
        {
            using var collector = new ServerMetricsCollector();
            LogStreamCollector? logCollector = null;
            try
            {
                while (!ct.IsCancellationRequested)
                {
                    // Read once per pass, so UpdateModules takes effect on the next sample.
                    var m = session.Modules;
                    await client.SendAsync("ReceiveMetrics", collector.Collect(m.Cpu, m.Gpu, m.Mem, m.Net, m.Proc, m.SysInfo), ct);

                    // Turning logs off drops the tail, so turning them on again starts with a backfill.
                    logCollector = m.Logs ? logCollector ?? new LogStreamCollector(LogFilePaths) : null;
                    if (logCollector?.CollectNewLines() is { } batch)
                        await client.SendAsync("ReceiveLogLines", batch, ct);

                    await Task.Delay(interval, ct);
                }
            }
            catch (OperationCanceledException) { }
            catch { }
        }, ct);

        return Task.CompletedTask;
    }

    /// <summary>Changes the modules of this connection's monitoring without restarting it.</summary>
    public Task UpdateModules(bool cpu, bool gpu, bool mem, bool net, bool proc, bool sysInfo, bool logs)
    {
        if (_sessions.TryGetValue(Context.ConnectionId, out var session))
            session.Modules = new Modules(cpu, gpu, mem, net, proc, sysInfo, logs);
        return Task.CompletedTask;
    }

    public Task StopMonitoring()
    {
        StopSession(Context.ConnectionId);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Pushes ReceiveRemoteMetrics and ReceiveRemoteLogLines for the server with all modules.
    /// This machine, under any of its names, is measured; any other server is synthetic.
    /// </summary>
    public Task SubscribeToServer(string serverId)
    {
        var key = (Context.ConnectionId, serverId);
        StopSubscription(key);
        var cts = new CancellationTokenSource();
        _subscriptions[key] = cts;

        var client = Clients.Client(Context.ConnectionId);
        var ct = cts.Token;

        _ = Task.Run(async () =>
        {
            using var collector = IsThisMachine(serverId) ? new ServerMetricsCollector() : null;
            var logCollector = collector is null ? null : new LogStreamCollector(LogFilePaths);
            var synthetic = collector is null ? new SyntheticMetricsGenerator(serverId) : null;
            var syntheticLogs = collector is null ? new SyntheticLogGenerator(serverId) : null;
            try
            {
                while (!ct.IsCancellationRequested)
                {
                    var snapshot = collector?.Collect(true, true, true, true, true, true) ?? synthetic!.NextSnapshot();
                    await client.SendAsync("ReceiveRemoteMetrics", serverId, snapshot, ct);

                    if ((logCollector?.CollectNewLines() ?? syntheticLogs?.NextBatch()) is { } batch)
                        await client.SendAsync("ReceiveRemoteLogLines", serverId, batch, ct);

                    await Task.Delay(SubscriptionIntervalMs, ct);
                }
            }
            catch (OperationCanceledException) { }
            catch { }
        }, ct);

        return Task.CompletedTask;
    }

    public Task UnsubscribeFromServer(string serverId)
    {
        StopSubscription((Context.ConnectionId, serverId));
        return Task.CompletedTask;
    }

    /// <summary>Stops this connection's monitoring and subscriptions when it drops.</summary>
    public override Task OnDisconnectedAsync(Exception? exception)
    {
        StopSession(Context.ConnectionId);
        foreach (var key in _subscriptions.Keys.Where(k => k.ConnectionId == Context.ConnectionId))
            StopSubscription(key);
        return base.OnDisconnectedAsync(exception);
    }

    private static bool IsThisMachine(string serverId) =>
        serverId is "localhost" or "127.0.0.1" or "::1" ||
        string.Equals(serverId, Environment.MachineName, StringComparison.OrdinalIgnoreCase);

    private static void StopSession(string connectionId)
    {
        if (_sessions.TryRemove(connectionId, out var session))
        {
            session.Cts.Cancel();
            session.Cts.Dispose();
        }
    }

    private static void StopSubscription((string, string) key)
    {
        if (_subscriptions.TryRemove(key, out var cts))
        {
            cts.Cancel();
            cts.Dispose();
        }
    }

    private record Modules(bool Cpu, bool Gpu, bool Mem, bool Net, bool Proc, bool SysInfo, bool Logs);

    private sealed record MonitorSession(CancellationTokenSource Cts)
    {
        public volatile Modules Modules = null!;
    }
}
