namespace QualaRix.ServerMonitor;

/// <summary>CPU load in percent over the time since the previous sample.</summary>
public class CpuMetrics
{
    public double TotalPercent { get; set; }
    public double[] PerCorePercent { get; set; } = [];
}
