namespace QualaRix.ServerMonitor;

/// <summary>Physical memory in use, and the working set of the process that measured it.</summary>
public class MemoryMetrics
{
    public double UsedPercent { get; set; }
    public long TotalBytes { get; set; }
    public long UsedBytes { get; set; }
    public long ProcessWorkingSetBytes { get; set; }
}
