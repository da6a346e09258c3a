namespace QualaRix.ServerMonitor;

/// <summary>One running process. CPU percent is of the whole machine since the previous sample.</summary>
public class ProcessInfo
{
    public int Pid { get; set; }
    public string Name { get; set; } = "";
    public double CpuPercent { get; set; }
    public long MemoryBytes { get; set; }

    /// <summary>"Running" for a normal process; anything else is shown as a warning.</summary>
    public string Status { get; set; } = "";

    /// <summary>The core the process last ran on, where the system tells it.</summary>
    public int? LastCoreIndex { get; set; }
}
