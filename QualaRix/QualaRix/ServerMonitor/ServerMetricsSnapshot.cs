namespace QualaRix.ServerMonitor;

/// <summary>One sample of a server. Modules that were not asked for are null.</summary>
public class ServerMetricsSnapshot
{
    public DateTime Timestamp { get; set; }
    public CpuMetrics? Cpu { get; set; }
    public GpuMetrics? Gpu { get; set; }
    public MemoryMetrics? Memory { get; set; }
    public NetworkMetrics? Network { get; set; }
    public ProcessInfo[]? Processes { get; set; }
    public SystemInfoData? SystemInfo { get; set; }
}
