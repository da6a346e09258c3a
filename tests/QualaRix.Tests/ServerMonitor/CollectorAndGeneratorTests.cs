/*
 * Checks the rules behind the server monitor's data on a Linux host. The machine collector reads
 * CPU, processes, memory, network, GPU and system facts, and turns counters into rates between two
 * Collect calls. Collect's boolean flags pick the modules, and a module that is switched off comes
 * back null. The log collector tails files: it first backfills recent complete lines, then hands
 * out only lines finished since the last call. The synthetic generators give each server name a
 * fixed shape and keep every value in range.
 */
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using QualaRix.ServerMonitor;

namespace QualaRix.Tests.ServerMonitor;

/// <summary>The rules the monitor's data rests on: deltas of the machine collector, log tailing, synthetic data.</summary>
public class CollectorAndGeneratorTests
{
    // ===== ServerMetricsCollector =====

    [Fact]
    public void Cpu_of_the_machine_its_cores_and_its_processes_is_measured_between_calls()
    {
        using var collector = new ServerMetricsCollector();
        // The first call only sets the baseline, and CPU percentages come from the change in
        // counters up to the next call; flag one turns on CPU and flag five turns on processes.
        collector.Collect(true, false, false, false, true, false);

        // One core kept busy until the next call must show in this process's share of the machine.
        var sw = Stopwatch.StartNew();
        // Busy-waits so this process keeps one core loaded for the whole measured interval.
        while (sw.ElapsedMilliseconds < 800) { }
        var snapshot = collector.Collect(true, false, false, false, true, false);

        // Counts the per-core rows cpu0, cpu1 and so on; the aggregate row starts with "cpu " and
        // fails the digit test at index 3.
        var coreRows = File.ReadLines("/proc/stat").Count(l => l.StartsWith("cpu") && char.IsDigit(l[3]));
        Assert.Equal(coreRows, snapshot.Cpu!.PerCorePercent.Length);
        Assert.All(snapshot.Cpu.PerCorePercent.Append(snapshot.Cpu.TotalPercent), p => Assert.InRange(p, 0, 100));
        Assert.True(snapshot.Cpu.TotalPercent > 0);

        var self = snapshot.Processes!.Single(p => p.Pid == Environment.ProcessId);
        // A process's CPU is a share of the whole machine, so one busy core gives about 100 /
        // ProcessorCount; on 8 cores the lower bound is 40 / 8 = 5%, which leaves room for
        // scheduling.
        Assert.InRange(self.CpuPercent, 40.0 / Environment.ProcessorCount, 100);
        Assert.Equal("Running", self.Status);
        Assert.InRange(self.LastCoreIndex!.Value, 0, coreRows - 1);
        Assert.True(self.MemoryBytes > 0);
        Assert.Null(snapshot.Memory);
        Assert.Null(snapshot.Network);
        Assert.Null(snapshot.SystemInfo);
    }

    [Fact]
    public void Memory_network_gpu_and_system_info_describe_this_machine()
    {
        using var collector = new ServerMetricsCollector();
        // Flags two to four turn on memory, network and GPU, and flag six turns on system
        // information, while CPU and processes stay off.
        var s = collector.Collect(false, true, true, true, false, true);

        Assert.Null(s.Cpu);
        Assert.Null(s.Processes);
        Assert.InRange(s.Memory!.UsedBytes, 1, s.Memory.TotalBytes);
        // UsedPercent must equal used over total to six decimal places; for example, 4 GB used of
        // 16 GB gives 25.
        Assert.Equal(100.0 * s.Memory.UsedBytes / s.Memory.TotalBytes, s.Memory.UsedPercent, 6);
        Assert.True(s.Memory.ProcessWorkingSetBytes > 0);

        var up = NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
        // Compared as sorted name sets: every up, non-loopback interface appears and no other.
        Assert.Equal(up.Select(n => n.Name).Order(), s.Network!.Interfaces.Select(i => i.Name).Order());
        Assert.All(s.Network.Interfaces, i => Assert.True(i.SendBytesPerSec >= 0 && i.ReceiveBytesPerSec >= 0));

        // Without a DRM card that reports its load the GPU is unavailable.
        var hasGpu = Directory.Exists("/sys/class/drm") && Directory.GetFiles("/sys/class/drm", "gpu_busy_percent", SearchOption.AllDirectories).Length > 0;
        // Gpu is returned even without such a card; only its Available flag changes.
        Assert.Equal(hasGpu, s.Gpu!.Available);

        var info = s.SystemInfo!;
        Assert.Equal(Environment.ProcessorCount, info.LogicalCores);
        Assert.Equal(RuntimeInformation.OSDescription, info.OsVersion);
        Assert.Equal(s.Memory.TotalBytes, info.TotalRamBytes);
        // Used plus free must add up to total exactly.
        Assert.Equal(info.TotalRamBytes, info.UsedRamBytes + info.FreeRamBytes);
        var root = Assert.Single(info.Disks, d => d.Name == "/");
        Assert.InRange(root.UsedBytes, 1, root.TotalBytes);
        Assert.False(string.IsNullOrEmpty(root.DriveFormat));
    }

    // ===== LogStreamCollector =====

    [Fact]
    public void Log_backfill_takes_the_last_complete_lines_then_only_new_complete_lines()
    {
        var dir = Directory.CreateTempSubdirectory("qualarix-log-test").FullName;
        var small = Path.Combine(dir, "small.log");
        File.WriteAllLines(small, Enumerable.Range(0, 600).Select(i => $"line {i}"));
        // Lines of 2 KB: the backfill starts inside the file and drops the line it cut.
        var wide = Path.Combine(dir, "wide.log");
        // Each line is a three-digit index and a colon plus 2044 x's, which is 2048 characters, or
        // 2049 bytes with its newline.
        File.WriteAllLines(wide, Enumerable.Range(0, 300).Select(i => $"{i:D3}:" + new string('x', 2044)));

        var collector = new LogStreamCollector([small, wide]);
        var backfill = collector.CollectNewLines()!.Files;
        Assert.All(backfill, f => Assert.True(f.IsBackfill && !f.HasError));
        Assert.Equal(["small.log", "wide.log"], backfill.Select(f => f.Label));
        Assert.Equal(Enumerable.Range(100, 500).Select(i => $"line {i}"), backfill[0].Lines);
        // A cut line would be shorter than 2048, so every line being full length shows the partial
        // first line was dropped.
        Assert.All(backfill[1].Lines, l => Assert.Equal(2048, l.Length));
        Assert.EndsWith("299:" + new string('x', 2044), backfill[1].Lines[^1]);
        // The backfill of wide lines stops at a bounded amount: here at least 200 and at most 256
        // of the 300 lines.
        Assert.InRange(backfill[1].Lines.Length, 200, 256);

        // With nothing new, the collector returns null rather than an empty batch.
        Assert.Null(collector.CollectNewLines());

        // A line still being written waits for its newline.
        File.AppendAllText(small, "a\r\nb");
        var next = Assert.Single(collector.CollectNewLines()!.Files);
        Assert.False(next.IsBackfill);
        // The \r\n ending is removed along with the line, and b has no newline yet, so it stays
        // pending.
        Assert.Equal(["a"], next.Lines);
        File.AppendAllText(small, "c\n");
        // The pending b joins the appended c once the newline arrives, giving the single line bc.
        Assert.Equal(["bc"], Assert.Single(collector.CollectNewLines()!.Files).Lines);

        // A truncated file is read again from the top.
        File.WriteAllText(small, "new\n");
        // The file is now shorter than the read position, so reading restarts from the top and
        // yields its only line.
        Assert.Equal(["new"], Assert.Single(collector.CollectNewLines()!.Files).Lines);
        Directory.Delete(dir, true);
    }

    [Fact]
    public void A_missing_log_reports_its_error_once_and_is_backfilled_once_it_appears()
    {
        var path = Path.Combine(Path.GetTempPath(), $"qualarix-missing-{Guid.NewGuid():N}.log");
        var collector = new LogStreamCollector([path]);

        var error = Assert.Single(collector.CollectNewLines()!.Files);
        Assert.True(error.HasError && error.IsBackfill);
        Assert.Contains(path, error.ErrorMessage);
        // The error is reported only on the first call; later calls stay quiet while the file is
        // still missing.
        Assert.Null(collector.CollectNewLines());

        File.WriteAllText(path, "arrived\n");
        var appeared = Assert.Single(collector.CollectNewLines()!.Files);
        // A file that appears later is handled like a fresh one: it is backfilled and no longer
        // carries the error.
        Assert.True(appeared.IsBackfill && !appeared.HasError);
        Assert.Equal(["arrived"], appeared.Lines);
        File.Delete(path);
    }

    // ===== Synthetic data =====

    [Fact]
    public void Synthetic_metrics_keep_a_named_servers_shape_and_stay_in_range()
    {
        var a = new SyntheticMetricsGenerator("db-1");
        var b = new SyntheticMetricsGenerator("db-1");
        var first = a.NextSnapshot();
        var twin = b.NextSnapshot();
        Assert.Equal(first.SystemInfo!.LogicalCores, twin.SystemInfo!.LogicalCores);
        Assert.Equal(first.SystemInfo.TotalRamBytes, twin.SystemInfo.TotalRamBytes);
        // Two generators with the same name agree on cores, RAM and the process list, so a
        // server's shape depends only on its name.
        Assert.Equal(first.Processes!.Select(p => (p.Pid, p.Name)), twin.Processes!.Select(p => (p.Pid, p.Name)));

        // Checks two hundred samples to confirm that every value stays within its range.
        for (var i = 0; i < 200; i++)
        {
            var s = a.NextSnapshot();
            var cores = s.SystemInfo!.LogicalCores;
            Assert.InRange(s.Cpu!.TotalPercent, 0, 100);
            Assert.Equal(cores, s.Cpu.PerCorePercent.Length);
            Assert.All(s.Cpu.PerCorePercent, p => Assert.InRange(p, 0, 100));
            Assert.True(s.Gpu!.Available);
            Assert.InRange(s.Gpu.MemoryUsedBytes, 0, s.Gpu.MemoryTotalBytes);
            // Memory and system information describe the same RAM, so their used bytes match.
            Assert.Equal(s.Memory!.UsedBytes, s.SystemInfo.UsedRamBytes);
            Assert.Equal(s.SystemInfo.TotalRamBytes, s.SystemInfo.UsedRamBytes + s.SystemInfo.FreeRamBytes);
            Assert.All(s.Processes!, p => Assert.InRange(p.LastCoreIndex!.Value, 0, cores - 1));
            Assert.All(s.SystemInfo.Disks, d => Assert.InRange(d.UsedBytes, 0, d.TotalBytes));
            // A synthetic server has exactly one interface, and it always receives some traffic.
            Assert.True(s.Network!.Interfaces.Single().ReceiveBytesPerSec > 0);
        }
    }

    [Fact]
    public void Synthetic_logs_start_with_a_backfill_then_add_a_few_lines_at_a_time()
    {
        var gen = new SyntheticLogGenerator("edge");
        var backfill = Assert.Single(gen.NextBatch().Files);
        Assert.True(backfill.IsBackfill);
        // The first batch is a 20-line backfill, with the generator's name in brackets on every
        // line.
        Assert.Equal(20, backfill.Lines.Length);
        Assert.All(backfill.Lines, l => Assert.Contains("[edge]", l));

        for (var i = 0; i < 30; i++)
        {
            var next = Assert.Single(gen.NextBatch().Files);
            Assert.False(next.IsBackfill);
            // After the backfill, each batch adds 0 to 3 lines and is never a backfill.
            Assert.InRange(next.Lines.Length, 0, 3);
        }
    }
}
