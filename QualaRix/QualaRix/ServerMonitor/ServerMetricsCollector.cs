using System.Diagnostics;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace QualaRix.ServerMonitor;

/// <summary>
/// Measures the machine it runs on. CPU, process and network figures are rates over the time since
/// the previous call (since boot, or since a process started, on the first call), so one instance
/// is kept per monitored host. CPU load, memory, process state and GPU load are read from /proc and
/// /sys, which only Linux has; elsewhere those modules stay null and the GPU reads as unavailable.
/// </summary>
public sealed class ServerMetricsCollector : IDisposable
{
    /// <summary>Jiffies of the previous /proc/stat read: index 0 is the whole CPU, 1.. the cores.</summary>
    private long[] _prevCpuBusy = [];
    private long[] _prevCpuAll = [];
    private readonly Dictionary<int, (TimeSpan Cpu, DateTime At)> _prevProcessCpu = new();
    private readonly Dictionary<string, (long Sent, long Received, long AtMs)> _prevNet = new();

    public ServerMetricsSnapshot Collect(bool cpu, bool gpu, bool mem, bool net, bool proc, bool sysInfo)
    {
        var memInfo = mem || sysInfo ? ReadKeyValues("/proc/meminfo", ':') : null;
        return new ServerMetricsSnapshot
        {
            Timestamp = DateTime.UtcNow,
            Cpu = cpu ? CollectCpu() : null,
            Gpu = gpu ? CollectGpu() : null,
            Memory = mem ? CollectMemory(memInfo!) : null,
            Network = net ? CollectNetwork() : null,
            Processes = proc ? CollectProcesses() : null,
            SystemInfo = sysInfo ? CollectSystemInfo(memInfo!) : null
        };
    }

    private CpuMetrics? CollectCpu()
    {
        if (!File.Exists("/proc/stat")) return null;

        // Rows "cpu", "cpu0", "cpu1", ...: user nice system idle iowait irq softirq steal (jiffies).
        // Idle time is idle + iowait; guest time is already counted in user.
        var rows = File.ReadLines("/proc/stat")
            .TakeWhile(l => l.StartsWith("cpu", StringComparison.Ordinal))
            .Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1).Take(8).Select(long.Parse).ToArray())
            .ToArray();
        var all = rows.Select(r => r.Sum()).ToArray();
        var busy = rows.Select(r => r.Sum() - r[3] - r[4]).ToArray();

        // A changed row count (a core went on- or offline) restarts the deltas from boot.
        var sameShape = _prevCpuAll.Length == all.Length;
        var percents = new double[all.Length];
        for (var i = 0; i < all.Length; i++)
        {
            var dAll = all[i] - (sameShape ? _prevCpuAll[i] : 0);
            var dBusy = busy[i] - (sameShape ? _prevCpuBusy[i] : 0);
            percents[i] = dAll > 0 ? Math.Clamp(100.0 * dBusy / dAll, 0, 100) : 0;
        }
        _prevCpuAll = all;
        _prevCpuBusy = busy;

        return new CpuMetrics { TotalPercent = percents[0], PerCorePercent = percents[1..] };
    }

    /// <summary>
    /// Reads the first DRM card that reports its load (amdgpu and i915 expose gpu_busy_percent).
    /// No such card means no readable GPU.
    /// </summary>
    private static GpuMetrics CollectGpu()
    {
        const string drm = "/sys/class/drm";
        var device = Directory.Exists(drm)
            ? Directory.GetDirectories(drm, "card*").Order()
                .Select(c => Path.Combine(c, "device"))
                .FirstOrDefault(d => File.Exists(Path.Combine(d, "gpu_busy_percent")))
            : null;
        if (device is null) return new GpuMetrics { Available = false };

        var driver = ReadKeyValues(Path.Combine(device, "uevent"), '=').GetValueOrDefault("DRIVER");
        var hwmon = Path.Combine(device, "hwmon");
        var tempFile = Directory.Exists(hwmon)
            ? Directory.GetDirectories(hwmon).Select(h => Path.Combine(h, "temp1_input")).FirstOrDefault(File.Exists)
            : null;
        return new GpuMetrics
        {
            Available = true,
            Name = $"{Path.GetFileName(Path.GetDirectoryName(device))} ({driver})",
            UtilizationPercent = ReadLong(Path.Combine(device, "gpu_busy_percent")) ?? 0,
            MemoryUsedBytes = ReadLong(Path.Combine(device, "mem_info_vram_used")) ?? 0,
            MemoryTotalBytes = ReadLong(Path.Combine(device, "mem_info_vram_total")) ?? 0,
            TemperatureCelsius = tempFile is null ? null : ReadLong(tempFile) / 1000.0
        };
    }

    private static MemoryMetrics? CollectMemory(Dictionary<string, string> memInfo)
    {
        if (!TryReadRam(memInfo, out var total, out var available)) return null;
        return new MemoryMetrics
        {
            TotalBytes = total,
            UsedBytes = total - available,
            UsedPercent = total > 0 ? 100.0 * (total - available) / total : 0,
            ProcessWorkingSetBytes = Environment.WorkingSet
        };
    }

    private NetworkMetrics CollectNetwork()
    {
        var nowMs = Environment.TickCount64;
        var interfaces = new List<NetworkInterfaceMetrics>();
        foreach (var ni in NetworkInterface.GetAllNetworkInterfaces())
        {
            if (ni.OperationalStatus != OperationalStatus.Up || ni.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;
            var stats = ni.GetIPStatistics();
            // The first sample of an interface averages over the time since boot (tick count 0).
            var prev = _prevNet.GetValueOrDefault(ni.Name);
            var seconds = (nowMs - prev.AtMs) / 1000.0;
            interfaces.Add(new NetworkInterfaceMetrics
            {
                Name = ni.Name,
                SendBytesPerSec = seconds > 0 ? Math.Max(0, stats.BytesSent - prev.Sent) / seconds : 0,
                ReceiveBytesPerSec = seconds > 0 ? Math.Max(0, stats.BytesReceived - prev.Received) / seconds : 0
            });
            _prevNet[ni.Name] = (stats.BytesSent, stats.BytesReceived, nowMs);
        }
        return new NetworkMetrics { Interfaces = interfaces.ToArray() };
    }

    private ProcessInfo[] CollectProcesses()
    {
        var now = DateTime.UtcNow;
        var cores = Environment.ProcessorCount;
        var seen = new Dictionary<int, (TimeSpan Cpu, DateTime At)>();
        var list = new List<ProcessInfo>();
        foreach (var p in Process.GetProcesses())
        {
            using (p)
            {
                try
                {
                    var cpuTime = p.TotalProcessorTime;
                    // A process seen for the first time is measured over its whole life.
                    var (prevCpu, prevAt) = _prevProcessCpu.TryGetValue(p.Id, out var prev)
                        ? prev
                        : (TimeSpan.Zero, p.StartTime.ToUniversalTime());
                    var wallMs = (now - prevAt).TotalMilliseconds;
                    var (status, core) = ReadProcessState(p.Id);
                    list.Add(new ProcessInfo
                    {
                        Pid = p.Id,
                        Name = p.ProcessName,
                        CpuPercent = wallMs > 0 ? Math.Max(0, (cpuTime - prevCpu).TotalMilliseconds / wallMs / cores * 100) : 0,
                        MemoryBytes = p.WorkingSet64,
                        Status = status,
                        LastCoreIndex = core
                    });
                    seen[p.Id] = (cpuTime, now);
                }
                catch (Exception e) when (e is InvalidOperationException or System.ComponentModel.Win32Exception or NotSupportedException)
                {
                    // The process ended while being read, or its figures may not be read.
                }
            }
        }
        // Only processes still running are kept for the next deltas.
        _prevProcessCpu.Clear();
        foreach (var (pid, value) in seen) _prevProcessCpu[pid] = value;
        return list.ToArray();
    }

    /// <summary>
    /// The state letter and last CPU of /proc/[pid]/stat. A live process (running, sleeping or
    /// idle) is "Running"; without /proc every process is.
    /// </summary>
    private static (string Status, int? Core) ReadProcessState(int pid)
    {
        string text;
        try { text = File.ReadAllText($"/proc/{pid}/stat"); }
        catch (IOException) { return ("Running", null); }
        catch (UnauthorizedAccessException) { return ("Running", null); }

        // The name in field 2 is in parentheses and may hold spaces, so fields are counted from the
        // last ')': field 3 is the state, field 39 the processor.
        var fields = text[(text.LastIndexOf(')') + 2)..].Split(' ');
        var status = fields[0] switch
        {
            "R" or "S" or "I" => "Running",
            "D" => "Waiting",
            "T" or "t" => "Stopped",
            "Z" => "Zombie",
            "X" or "x" => "Dead",
            _ => fields[0]
        };
        return (status, fields.Length > 36 && int.TryParse(fields[36], out var core) ? core : null);
    }

    private static SystemInfoData CollectSystemInfo(Dictionary<string, string> memInfo)
    {
        var cpuInfo = ReadKeyValues("/proc/cpuinfo", ':');
        TryReadRam(memInfo, out var total, out var available);
        double? mhz = double.TryParse(cpuInfo.GetValueOrDefault("cpu MHz"), NumberStyles.Float, CultureInfo.InvariantCulture, out var m)
            ? m
            : ReadLong("/sys/devices/system/cpu/cpu0/cpufreq/scaling_cur_freq") / 1000.0;
        return new SystemInfoData
        {
            CpuModel = cpuInfo.GetValueOrDefault("model name") ?? cpuInfo.GetValueOrDefault("Hardware") ?? RuntimeInformation.ProcessArchitecture.ToString(),
            LogicalCores = Environment.ProcessorCount,
            CpuClockMhz = mhz,
            TotalRamBytes = total,
            UsedRamBytes = total - available,
            FreeRamBytes = available,
            OsVersion = RuntimeInformation.OSDescription,
            Disks = DriveInfo.GetDrives()
                .Where(d => d.DriveType == DriveType.Fixed && d.IsReady && d.TotalSize > 0)
                .Select(d => new DiskInfo
                {
                    Name = d.Name,
                    TotalBytes = d.TotalSize,
                    UsedBytes = d.TotalSize - d.TotalFreeSpace,
                    DriveFormat = d.DriveFormat
                })
                .ToArray()
        };
    }

    /// <summary>MemTotal and MemAvailable of /proc/meminfo, in bytes.</summary>
    private static bool TryReadRam(Dictionary<string, string> memInfo, out long total, out long available)
    {
        static long Bytes(string? kb) => long.Parse(kb!.Split(' ')[0], CultureInfo.InvariantCulture) * 1024;
        var found = memInfo.ContainsKey("MemTotal") && memInfo.ContainsKey("MemAvailable");
        total = found ? Bytes(memInfo["MemTotal"]) : 0;
        available = found ? Bytes(memInfo["MemAvailable"]) : 0;
        return found;
    }

    /// <summary>"key: value" lines of a file; the first occurrence of a key wins. A missing file is empty.</summary>
    private static Dictionary<string, string> ReadKeyValues(string path, char separator)
    {
        var result = new Dictionary<string, string>();
        if (!File.Exists(path)) return result;
        foreach (var line in File.ReadLines(path))
        {
            var at = line.IndexOf(separator);
            if (at > 0) result.TryAdd(line[..at].Trim(), line[(at + 1)..].Trim());
        }
        return result;
    }

    private static long? ReadLong(string path) =>
        File.Exists(path) && long.TryParse(File.ReadAllText(path).Trim(), CultureInfo.InvariantCulture, out var value) ? value : null;

    /// <summary>Drops the previous readings; the next call measures from boot again.</summary>
    public void Dispose()
    {
        _prevProcessCpu.Clear();
        _prevNet.Clear();
        _prevCpuAll = [];
        _prevCpuBusy = [];
    }
}
