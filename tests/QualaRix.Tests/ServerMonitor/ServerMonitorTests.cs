/*
 * Renders the server monitor inside the root component under bUnit and checks what it shows. It is
 * fed by the real collectors for this machine, and by the generators in sandbox mode. The JS
 * module runs in loose mode, so every interop call is recorded. LastCharts serializes the second
 * argument of the latest updateChartData call and reads its charts object, whose entries are keyed
 * by chart id. Chart ids and log block ids start with the server's domain, localhost for this
 * machine. Waits are capped at 15 seconds because samples arrive on the refresh timer.
 */
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text.Json;
using Bunit;
using Evnobex.Components.Common;
using Evnobex.Components.Tools;
using Microsoft.AspNetCore.Components;
using QualaRix.ServerMonitor;

namespace QualaRix.Tests.ServerMonitor;

/// <summary>The monitor's jobs, rendered as the example joins it: inside EvnobexRoot, fed by the real collectors and generators.</summary>
public class ServerMonitorTests : BunitContext
{
    private const string ModulePath = "./_content/QualaRix/js/evnobexServerMonitor.js";
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);

    private readonly BunitJSModuleInterop _js;

    public ServerMonitorTests()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        _js = JSInterop.SetupModule(ModulePath);
        // Only initCharts gets an explicit result, true; every other module call falls back to
        // loose mode's default.
        _js.Setup<bool>("initCharts", _ => true).SetResult(true);
    }

    private IRenderedComponent<EvnobexRoot> InRoot(Action<ComponentParameterCollectionBuilder<EvnobexServerMonitor>> parameters)
        => Render<EvnobexRoot>(r => r.AddChildContent(parameters));

    /// <summary>The chart series last pushed to JS, by chart id.</summary>
    private JsonElement LastCharts() =>
        JsonSerializer.SerializeToElement(_js.Invocations["updateChartData"][^1].Arguments[1]).GetProperty("charts");

    [Fact]
    public void Live_dashboard_measures_this_machine_and_refreshes_its_charts_every_interval()
    {
        SetRendererInfo(new RendererInfo("Server", true));
        // A 1-second refresh lets a second sample arrive within the wait, and only the top five
        // processes are listed.
        var cut = InRoot(p => p.Add(c => c.ShowSystemInfo, true).Add(c => c.RefreshInterval, 1000).Add(c => c.MaxDisplayedProcesses, 5));

        cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindAll(".evnobex-monitor-core")), Wait);
        Assert.Equal("Linux", cut.Find(".evnobex-monitor-platform").TextContent);
        // One tile for each per-core row in /proc/stat, with the aggregate row excluded.
        Assert.Equal(File.ReadLines("/proc/stat").Count(l => l.StartsWith("cpu") && char.IsDigit(l[3])), cut.FindAll(".evnobex-monitor-core").Count);
        // Accepts either decimal separator, so the check holds under any current culture, for
        // example 42.5% or 42,5%.
        Assert.Matches(@"^\d+[.,]\d%$", cut.Find(".evnobex-monitor-card-value.evnobex-mon-mem-color").TextContent);
        Assert.Contains(cut.FindAll(".evnobex-monitor-card-detail"), d => d.TextContent.Contains(" / ") && d.TextContent.Contains("Process:"));

        var interfaces = NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .Select(n => n.Name).Order();
        Assert.Equal(interfaces, cut.FindAll(".evnobex-monitor-net-name").Select(e => e.TextContent).Order());

        // The top 5 processes by CPU, sortable by name.
        var count = cut.Find(".evnobex-monitor-process-count").TextContent;
        // The leading space and the total show the list is cut to MaxDisplayedProcesses.
        Assert.Matches(@"^ \(showing 5 of \d+\)$", count);
        var cpu = cut.FindAll(".evnobex-monitor-table tbody tr td:nth-child(3)").Select(td => double.Parse(td.TextContent)).ToList();
        // The default order is CPU descending, read from the third column.
        Assert.Equal(cpu.OrderDescending(), cpu);
        cut.Find(".evnobex-monitor-table th.evnobex-monitor-col-name").Click();
        // Clicking the name header sorts ascending by name, ignoring case; a refresh may re-render
        // in between, so the check waits.
        cut.WaitForAssertion(() =>
        {
            var names = cut.FindAll(".evnobex-monitor-table tbody td.evnobex-monitor-col-name").Select(td => td.TextContent).ToList();
            Assert.Equal(names.Order(StringComparer.OrdinalIgnoreCase), names);
            Assert.Contains("sort-asc", cut.Find(".evnobex-monitor-table th.evnobex-monitor-col-name").ClassName);
        }, Wait);

        var sysInfo = cut.Find(".evnobex-monitor-sysinfo").TextContent;
        Assert.Contains($"{Environment.ProcessorCount} logical cores", sysInfo);
        Assert.Contains(RuntimeInformation.OSDescription, sysInfo);
        Assert.Contains("/", cut.FindAll(".evnobex-monitor-sysinfo-disk-name").Select(e => e.TextContent));

        // A second sample a RefreshInterval later extends the rolling CPU and memory charts.
        cut.WaitForAssertion(() => Assert.True(LastCharts().GetProperty("localhost-cpu").GetProperty("d").GetArrayLength() >= 2), Wait);
        Assert.True(LastCharts().GetProperty("localhost-mem").GetProperty("d").GetArrayLength() >= 2);
        // Each network chart also carries a d1 series beside d.
        Assert.All(LastCharts().EnumerateObject().Where(c => c.Name.StartsWith("localhost-net-")), c => Assert.True(c.Value.TryGetProperty("d1", out _)));
    }

    [Fact]
    public void Log_tail_shows_existing_lines_then_each_new_line_and_the_error_of_a_missing_file()
    {
        var dir = Directory.CreateTempSubdirectory("qualarix-monitor-test").FullName;
        var log = Path.Combine(dir, "app.log");
        // Two complete lines exist before the monitor starts, so they arrive as the backfill.
        File.WriteAllText(log, "first\nsecond\n");
        SetRendererInfo(new RendererInfo("Server", true));

        var cut = InRoot(p => p.Add(c => c.ShowServerLogs, true).Add(c => c.RefreshInterval, 1000)
            .Add(c => c.LogFilePaths, [log, Path.Combine(dir, "gone.log")]));

        string[] Lines(string label) => cut.FindAll($"[data-log-id='localhost-log-{label}'] .evnobex-monitor-log-line").Select(e => e.TextContent).ToArray();
        cut.WaitForAssertion(() => Assert.Equal(["first", "second"], Lines("app.log")), Wait);
        // The missing file shows one line made of the file-not-found message with its full path.
        Assert.Equal([$"[ERROR] Could not find file '{Path.Combine(dir, "gone.log")}'."], Lines("gone.log"));

        File.AppendAllText(log, "third\n");
        cut.WaitForAssertion(() => Assert.Equal(["first", "second", "third"], Lines("app.log")), Wait);
        // New lines trigger scrollLogToBottom, with the log block's id as the second argument.
        Assert.Contains(_js.Invocations["scrollLogToBottom"], i => (string)i.Arguments[1]! == "localhost-log-app.log");
        Directory.Delete(dir, true);
    }

    [Fact]
    public void Sandbox_mode_shows_synthetic_servers_without_a_hub()
    {
        // Outside Server mode the monitor would otherwise reach even local metrics through the hub.
        SetRendererInfo(new RendererInfo("WebAssembly", true));
        // Port 1 has no hub, so all the data shown must come from the generators.
        var cut = InRoot(p => p.Add(c => c.UseSandboxData, true).Add(c => c.ShowSystemInfo, true)
            .Add(c => c.HubUrl, "http://127.0.0.1:1/no-hub")
            .Add(c => c.Servers, [new() { FriendlyName = "Web", Domain = "web.sandbox" }, new() { FriendlyName = "Db", Domain = "db.sandbox" }]));

        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll(".evnobex-monitor-sysinfo").Count), Wait);
        Assert.Equal(["Web", "Db"], cut.FindAll(".evnobex-monitor-server-title").Select(e => e.TextContent));
        Assert.Contains("Simulated GPU", cut.Markup);
        Assert.Contains("Simulated", cut.FindAll(".evnobex-monitor-sysinfo-value")[0].TextContent);
        // The generators always report a GPU, so the Db server gets a gpu chart.
        cut.WaitForAssertion(() => Assert.True(LastCharts().TryGetProperty("db.sandbox-gpu", out _)), Wait);
    }

    [Fact]
    public void Module_switches_and_themes_change_the_monitor_without_a_restart()
    {
        SetRendererInfo(new RendererInfo("Server", true));
        var cut = InRoot(p => p.Add(c => c.UseSandboxData, true));
        var monitor = cut.FindComponent<EvnobexServerMonitor>();
        cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindAll(".evnobex-monitor-table tbody tr")), Wait);
        string Cards() => string.Join(",", cut.FindAll(".evnobex-monitor-card-label").Select(e => e.TextContent));
        // The sandbox defaults show the CPU, GPU and Memory cards and a process table, while
        // system information stays off.
        Assert.Equal("CPU,GPU,Memory", Cards());

        // New parameters on the live component take effect at once: the GPU card and process list
        // go away, system information appears, and the charts are set up again.
        monitor.Render(p => p.Add(c => c.ShowGPUMetrics, false).Add(c => c.ShowProcessList, false).Add(c => c.ShowSystemInfo, true));
        Assert.Equal("CPU,Memory", Cards());
        Assert.Empty(cut.FindAll(".evnobex-monitor-processes"));
        cut.WaitForAssertion(() => Assert.Single(cut.FindAll(".evnobex-monitor-sysinfo")), Wait);
        // The last initCharts call holds the full chart set, so no id in it may end in -gpu.
        Assert.DoesNotContain(JsonSerializer.Serialize(_js.Invocations["initCharts"][^1].Arguments[1]), "-gpu");

        monitor.Render(p => p.Add(c => c.ShowProcessList, true));
        cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindAll(".evnobex-monitor-table tbody tr")), Wait);

        // Switching the theme sets the theme's class and calls refreshTheme on the module exactly
        // once.
        monitor.Render(p => p.Add(c => c.Theme, ServerMonitorTheme.Nord));
        Assert.Contains("evnobex-monitor-nord", cut.Find(".evnobex-monitor").ClassName);
        Assert.Single(_js.Invocations["refreshTheme"]);
    }

    [Fact]
    public void Mobile_cards_open_a_detail_sheet_of_their_server()
    {
        SetRendererInfo(new RendererInfo("Server", true));
        // Override forces the mobile layout, where servers appear as cards instead of tables.
        var cut = Render<EvnobexRoot>(r => r.AddChildContent<EvnobexResponsiveLayout>(l => l
            .Add(c => c.Override, EvnobexDeviceClass.Mobile)
            .AddChildContent<EvnobexServerMonitor>(p => p.Add(c => c.UseSandboxData, true).Add(c => c.RefreshInterval, 60_000)
                .Add(c => c.Servers, [new() { FriendlyName = "Web", Domain = "web.sandbox" }, new() { FriendlyName = "Db", Domain = "db.sandbox" }]))));

        // One sample per server, then none for a minute, so no render races the clicks.
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll(".evnobex-monitor-mobile-card").Count(c => c.TextContent.Contains("MEM"))), Wait);
        Assert.Empty(cut.FindAll(".evnobex-monitor-table"));

        // Clicking the second card opens a sheet titled with that server's name, showing its
        // details with its own CPU chart.
        cut.FindAll(".evnobex-monitor-mobile-card")[1].Click();
        Assert.Equal("Db", cut.Find(".evnobex-sp-title").TextContent);
        Assert.Contains("Memory", cut.Find(".evnobex-monitor-detail-scroll").TextContent);
        Assert.Single(cut.FindAll(".evnobex-monitor-detail-scroll canvas[data-chart-id='db.sandbox-cpu']"));

        // Closing the sheet removes the detail view.
        cut.Find(".evnobex-sp-close-btn").Click();
        Assert.Empty(cut.FindAll(".evnobex-monitor-detail-scroll"));
    }

    [Fact]
    public void OnMetricsReceived_fires_once_per_module_per_sample_with_the_servers_name()
    {
        SetRendererInfo(new RendererInfo("Server", true));
        var received = new List<ServerMetricsCallbackData>();
        // Every callback carries the server's friendly name as SourceDNS and its domain as
        // SourceIP.
        var cut = InRoot(p => p.Add(c => c.RefreshInterval, 1000)
            .Add(c => c.Servers, [new() { FriendlyName = "Web host", Domain = "127.0.0.1" }])
            .Add(c => c.OnMetricsReceived, d => received.Add(d)));

        // Ten callbacks cover two full samples.
        cut.WaitForAssertion(() => Assert.True(received.Count >= 10), Wait);
        // System information is off by default, so five modules report per sample, in this order.
        Assert.Equal(["CPU", "GPU", "Memory", "Network", "Processes", "CPU", "GPU", "Memory", "Network", "Processes"],
            received.Take(10).Select(d => d.WidgetName));
        Assert.All(received, d => Assert.Equal(("Web host", "127.0.0.1"), (d.SourceDNS, d.SourceIP)));
        // Data carries each module's own object: CpuMetrics for CPU and a ProcessInfo array for
        // Processes.
        Assert.IsType<CpuMetrics>(received[0].Data);
        Assert.IsType<ProcessInfo[]>(received[4].Data);
    }
}
