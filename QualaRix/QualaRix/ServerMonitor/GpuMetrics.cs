namespace QualaRix.ServerMonitor;

/// <summary>GPU load; <see cref="Available"/> is false where the machine has no readable GPU.</summary>
public class GpuMetrics
{
    public bool Available { get; set; }
    public double UtilizationPercent { get; set; }
    public string? Name { get; set; }
    public long MemoryUsedBytes { get; set; }
    public long MemoryTotalBytes { get; set; }
    public double? TemperatureCelsius { get; set; }
}
