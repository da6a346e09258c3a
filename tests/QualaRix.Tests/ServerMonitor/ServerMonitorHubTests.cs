/*
 * Runs the example app on Kestrel and tests its server monitor hub in two ways. One is a SignalR
 * client that invokes hub methods and collects pushed messages in blocking queues. The other is
 * the monitor component, rendered by bUnit and pointed at the same hub. Messages are taken with
 * Next, which skips non-matching ones, so each test waits for the first message that proves its
 * point. Tests that stop or unsubscribe drain what was already in flight, then wait past a few
 * intervals to show that nothing more arrives.
 */
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using Bunit;
using Evnobex.Components.Common;
using Evnobex.Components.Tools;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.SignalR.Client;
using QualaRix.Example;
using QualaRix.ServerMonitor;

namespace QualaRix.Tests.ServerMonitor;

/// <summary>The example app on a real port, serving the monitor's hub.</summary>
public sealed class ExampleOnKestrel : WebApplicationFactory<Program>
{
    public ExampleOnKestrel()
    {
        // Port 0 lets the OS pick a free port, and starting the server in the constructor puts
        // that port in ClientOptions.BaseAddress before any test builds URLs from it.
        UseKestrel(0);
        StartServer();
    }

    /// <summary>
    /// The hub's absolute address, used both by the SignalR clients and as the monitor's HubUrl.
    /// </summary>
    public Uri HubUri => new(ClientOptions.BaseAddress, "/evnobex-servermonitorhub");
}

/// <summary>The hub the example maps, through a SignalR client and through the monitor itself.</summary>
public class ServerMonitorHubTests(ExampleOnKestrel example) : BunitContext, IClassFixture<ExampleOnKestrel>
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);

    /// <summary>
    /// Each test opens and starts its own connection; the caller disposes it with await using.
    /// </summary>
    private async Task<HubConnection> ConnectAsync()
    {
        var connection = new HubConnectionBuilder().WithUrl(example.HubUri).Build();
        await connection.StartAsync();
        return connection;
    }

    /// <summary>The next message that matches, skipping others.</summary>
    private static T Next<T>(BlockingCollection<T> queue, Func<T, bool> match)
    {
        // Polls in 200 ms slices until the shared 15-second limit; non-matching items are taken
        // and discarded, so a later Next never sees them.
        var until = DateTime.UtcNow + Wait;
        while (DateTime.UtcNow < until)
            if (queue.TryTake(out var item, 200) && match(item)) return item;
        throw new TimeoutException("no matching message");
    }

    [Fact]
    public void Remote_server_is_shown_through_the_hub_beside_this_machine()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        // Server mode with interactivity makes the monitor measure this machine directly, while
        // the far server's data comes through the hub.
        SetRendererInfo(new RendererInfo("Server", true));
        var cut = Render<EvnobexRoot>(r => r.AddChildContent<EvnobexServerMonitor>(p => p
            .Add(c => c.HubUrl, example.HubUri.ToString())
            .Add(c => c.ShowSystemInfo, true).Add(c => c.ShowServerLogs, true)
            .Add(c => c.Servers, [new() { FriendlyName = "Here", Domain = "localhost" }, new() { FriendlyName = "Far", Domain = "far.example" }])));

        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll(".evnobex-monitor-sysinfo").Count), Wait);
        Assert.Equal(["Here", "Far"], cut.FindAll(".evnobex-monitor-server-title").Select(e => e.TextContent));
        var os = cut.FindAll(".evnobex-monitor-sysinfo").Select(e => e.TextContent).ToArray();
        Assert.Contains(RuntimeInformation.OSDescription, os[0]);
        Assert.Contains("Linux (simulated)", os[1]);
        // Log blocks are keyed as the domain, then -log-, then the file label, so this waits for
        // the remote access.log to show lines.
        cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindAll("[data-log-id='far.example-log-access.log'] .evnobex-monitor-log-line")), Wait);
    }

    [Fact]
    public async Task StartMonitoring_pushes_the_enabled_modules_UpdateModules_changes_them_and_StopMonitoring_ends()
    {
        await using var hub = await ConnectAsync();
        var metrics = new BlockingCollection<ServerMetricsSnapshot>();
        hub.On<ServerMetricsSnapshot>("ReceiveMetrics", metrics.Add);

        Assert.Equal("Linux", await hub.InvokeAsync<string?>("GetServerPlatform"));
        // The interval is 1000 ms, followed by seven module flags; only the first, CPU, is on, so
        // every other module arrives null.
        await hub.InvokeAsync("StartMonitoring", 1000, true, false, false, false, false, false, false);
        var first = Next(metrics, _ => true);
        Assert.NotNull(first.Cpu);
        Assert.True(first is { Gpu: null, Memory: null, Network: null, Processes: null, SystemInfo: null });

        // Takes the same seven flags without an interval; here the third and fifth bring in memory
        // and processes, and CPU goes away.
        await hub.InvokeAsync("UpdateModules", false, false, true, false, true, false, false);
        // Snapshots sent before the change may still be queued, so this skips ahead to the first
        // one without CPU.
        var changed = Next(metrics, s => s.Cpu is null);
        Assert.NotNull(changed.Memory);
        Assert.Contains(changed.Processes!, p => p.Pid == Environment.ProcessId);

        await hub.InvokeAsync("StopMonitoring");
        // Gives in-flight pushes time to land, drains them, then waits more than two intervals to
        // show that nothing new arrives.
        await Task.Delay(1500);
        while (metrics.TryTake(out _)) { }
        await Task.Delay(2500);
        Assert.Empty(metrics);
    }

    [Fact]
    public async Task Logs_through_the_hub_are_backfilled_then_tailed()
    {
        await using var hub = await ConnectAsync();
        var logs = new BlockingCollection<LogLineBatch>();
        hub.On<LogLineBatch>("ReceiveLogLines", logs.Add);

        // Only the last flag, the log module, is on.
        await hub.InvokeAsync("StartMonitoring", 1000, false, false, false, false, false, false, true);
        var backfill = Assert.Single(Next(logs, _ => true).Files);
        Assert.Equal(("example.log", true), (backfill.Label, backfill.IsBackfill));
        Assert.Contains(backfill.Lines, l => l.EndsWith(" Example started"));

        // The GUID makes the marker unique, so the match cannot come from lines already in the
        // file.
        var marker = $"hub tail {Guid.NewGuid():N}";
        ExampleLogFile.Append(marker);
        var tail = Next(logs, b => b.Files.Any(f => f.Lines.Any(l => l.EndsWith(marker))));
        Assert.False(tail.Files.Single().IsBackfill);
    }

    [Fact]
    public async Task Subscriptions_push_synthetic_data_for_other_servers_and_measured_data_for_this_machine()
    {
        await using var hub = await ConnectAsync();
        var remote = new BlockingCollection<(string Id, ServerMetricsSnapshot Snapshot)>();
        var remoteLogs = new BlockingCollection<(string Id, LogLineBatch Batch)>();
        hub.On<string, ServerMetricsSnapshot>("ReceiveRemoteMetrics", (id, s) => remote.Add((id, s)));
        hub.On<string, LogLineBatch>("ReceiveRemoteLogLines", (id, b) => remoteLogs.Add((id, b)));

        // Subscriptions are kept per server id: far.example gets generated data, while localhost
        // is taken as this machine and gets measured data.
        await hub.InvokeAsync("SubscribeToServer", "far.example");
        await hub.InvokeAsync("SubscribeToServer", "localhost");
        var far = Next(remote, r => r.Id == "far.example");
        Assert.Equal("Linux (simulated)", far.Snapshot.SystemInfo!.OsVersion);
        var here = Next(remote, r => r.Id == "localhost");
        Assert.Equal(RuntimeInformation.OSDescription, here.Snapshot.SystemInfo!.OsVersion);
        Assert.True(Next(remoteLogs, r => r.Id == "far.example").Batch.Files.Single().IsBackfill);

        await hub.InvokeAsync("UnsubscribeFromServer", "far.example");
        // Drains after a short pause, then waits several seconds; far.example must stop while
        // localhost keeps arriving, so unsubscribing from one server leaves the others running.
        await Task.Delay(500);
        while (remote.TryTake(out _)) { }
        await Task.Delay(4500);
        Assert.DoesNotContain(remote, r => r.Id == "far.example");
        Assert.Contains(remote, r => r.Id == "localhost");
    }
}
