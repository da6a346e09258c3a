/*
 * Keeps one seeded Random and a set of current readings, and each NextSnapshot call moves every
 * reading by a bounded random step and builds a complete ServerMetricsSnapshot from them. The seed
 * comes from the server name, so the constructor's draws give each name the same cores, RAM,
 * clock, disks, process ids and starting values on every run. NextSnapshot draws from the same
 * Random, so the sequence of snapshots for a name depends on the number of calls made so far.
 */
namespace QualaRix.ServerMonitor;

/// <summary>
/// Generates believable metrics for a server that is not measured: sandbox mode, and the hub's
/// stand-in for agents on remote machines. Every value walks randomly from its previous one. The
/// server's shape (cores, RAM, disks, processes) is derived from its name, so each name keeps its
/// own machine.
/// </summary>
public sealed class SyntheticMetricsGenerator
{
    /// <summary>
    /// Each name becomes one process, in this order. Index 1 also supplies the process working set
    /// reported under Memory.
    /// </summary>
    private static readonly string[] ProcessNames =
    [
        "nginx", "dotnet", "postgres", "redis-server", "node", "sshd", "systemd", "cron",
        "containerd", "rsyslogd", "python3", "java", "memcached", "haproxy", "journald"
    ];

    /// <summary>
    /// Declared as a long so that products such as 256 * GiB are computed in 64 bits instead of
    /// overflowing int.
    /// </summary>
    private const long GiB = 1024L * 1024 * 1024;

    private readonly Random _rng;
    private readonly string _friendlyName;
    private readonly int _cores;
    private readonly long _ramBytes;
    private readonly double _clockMhz;
    private readonly (string Name, long Total, string Format)[] _disks;
    private readonly (int Pid, string Name)[] _processes;

    private double _cpu;
    private double _gpu;
    private double _mem;
    private double _send;
    private double _recv;
    private readonly double[] _processCpu;
    private readonly long[] _processMem;
    private readonly double[] _diskUse;

    public SyntheticMetricsGenerator(string friendlyName)
    {
        _friendlyName = friendlyName;
        // A hand-written hash is used because string.GetHashCode is randomised per process, and
        // this hash gives the same seed in every run. For example, "ab" gives 17*31+97 = 624, then
        // 624*31+98 = 19442; unchecked lets long names wrap instead of throwing.
        _rng = new Random(friendlyName.Aggregate(17, (hash, c) => unchecked(hash * 31 + c)));
        // Next(3) returns 0 to 2, so the server has 4, 8 or 16 cores.
        _cores = 4 << _rng.Next(3);
        // Gives 16, 32 or 64 GiB of RAM.
        _ramBytes = (16L << _rng.Next(3)) * GiB;
        // Gives a clock between 2400 and 3600 MHz in steps of 100.
        _clockMhz = 2400 + 100 * _rng.Next(13);
        // The root disk is always 256 GiB. /data is 1024, 2048 or 4096 GiB.
        _disks = [("/", 256 * GiB, "ext4"), ("/data", (1L << _rng.Next(3)) * 1024 * GiB, "xfs")];
        // Process ids are drawn between 300 and 39999 independently of each other, so two
        // processes can share an id.
        _processes = ProcessNames.Select(name => (_rng.Next(300, 40000), name)).ToArray();

        // The order of these draws fixes every later value, so inserting or reordering a draw
        // changes the machine generated for every name.
        _cpu = _rng.Next(10, 40);
        _gpu = _rng.Next(0, 30);
        _mem = _rng.Next(30, 60);
        _send = _rng.Next(10_000, 200_000);
        _recv = _rng.Next(50_000, 800_000);
        _processCpu = _processes.Select(_ => _rng.NextDouble() * 5).ToArray();
        _processMem = _processes.Select(_ => (long)_rng.Next(20, 900) * 1024 * 1024).ToArray();
        // Disk usage is drawn once at 20 to 80 percent and never walked, so disk fill stays
        // constant across snapshots.
        _diskUse = _disks.Select(_ => 0.2 + _rng.NextDouble() * 0.6).ToArray();
    }

    /// <summary>The next sample, with every module filled.</summary>
    public ServerMetricsSnapshot NextSnapshot()
    {
        // Each step moves a reading by at most its step size and then clamps it: CPU at 50 moves
        // to somewhere between 42 and 58, always within 2 to 95.
        _cpu = Walk(_cpu, 8, 2, 95);
        _gpu = Walk(_gpu, 10, 0, 100);
        _mem = Walk(_mem, 2, 15, 92);
        _send = Walk(_send, 40_000, 1_000, 2_000_000);
        _recv = Walk(_recv, 120_000, 5_000, 6_000_000);
        for (var i = 0; i < _processes.Length; i++)
        {
            _processCpu[i] = Walk(_processCpu[i], 2, 0, 60);
            // Memory changes by a whole number of MiB between -8 and +8, with a floor of 4 MiB.
            _processMem[i] = Math.Max(4 * 1024 * 1024, _processMem[i] + _rng.Next(-8, 9) * 1024 * 1024);
        }

        // For example, 16 GiB at 50 percent reports 8 GiB used, and the free figure below is the
        // remainder.
        var usedRam = (long)(_ramBytes * _mem / 100);
        // Per-core values are the total plus or minus 20, clamped to 0 to 100, so their average
        // need not equal the total. GPU memory runs from 10 percent of 8 GiB at idle to 90 percent
        // at full use, and temperature runs from 38 to 78 degrees. About one process in 40 reports
        // "Waiting".
        return new ServerMetricsSnapshot
        {
            Timestamp = DateTime.UtcNow,
            Cpu = new CpuMetrics
            {
                TotalPercent = _cpu,
                PerCorePercent = Enumerable.Range(0, _cores).Select(_ => Math.Clamp(_cpu + _rng.Next(-20, 21), 0, 100)).ToArray()
            },
            Gpu = new GpuMetrics
            {
                Available = true,
                Name = "Simulated GPU",
                UtilizationPercent = _gpu,
                MemoryTotalBytes = 8 * GiB,
                MemoryUsedBytes = (long)(8 * GiB * (0.1 + _gpu / 125)),
                TemperatureCelsius = 38 + _gpu * 0.4
            },
            Memory = new MemoryMetrics
            {
                UsedPercent = _mem,
                TotalBytes = _ramBytes,
                UsedBytes = usedRam,
                ProcessWorkingSetBytes = _processMem[1]
            },
            Network = new NetworkMetrics
            {
                Interfaces = [new NetworkInterfaceMetrics { Name = "eth0", SendBytesPerSec = _send, ReceiveBytesPerSec = _recv }]
            },
            Processes = _processes.Select((p, i) => new ProcessInfo
            {
                Pid = p.Pid,
                Name = p.Name,
                CpuPercent = _processCpu[i],
                MemoryBytes = _processMem[i],
                // Now and then a process is caught waiting on the disk.
                Status = _rng.Next(40) == 0 ? "Waiting" : "Running",
                LastCoreIndex = _rng.Next(_cores)
            }).ToArray(),
            SystemInfo = new SystemInfoData
            {
                CpuModel = $"Simulated {_cores}-core CPU ({_friendlyName})",
                LogicalCores = _cores,
                CpuClockMhz = _clockMhz,
                TotalRamBytes = _ramBytes,
                UsedRamBytes = usedRam,
                FreeRamBytes = _ramBytes - usedRam,
                OsVersion = "Linux (simulated)",
                Disks = _disks.Select((d, i) => new DiskInfo
                {
                    Name = d.Name,
                    TotalBytes = d.Total,
                    UsedBytes = (long)(d.Total * _diskUse[i]),
                    DriveFormat = d.Format
                }).ToArray()
            }
        };
    }

    /// <summary>One random step of at most <paramref name="step"/> either way, kept within min..max.</summary>
    private double Walk(double value, double step, double min, double max) =>
        Math.Clamp(value + (_rng.NextDouble() * 2 - 1) * step, min, max);
}
