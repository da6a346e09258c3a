namespace QualaRix.ServerMonitor;

/// <summary>Hardware and OS facts of a server, with its disks.</summary>
public class SystemInfoData
{
    public string CpuModel { get; set; } = "";
    public int LogicalCores { get; set; }
    public double? CpuClockMhz { get; set; }
    public long TotalRamBytes { get; set; }
    public long UsedRamBytes { get; set; }
    public long FreeRamBytes { get; set; }
    public string OsVersion { get; set; } = "";
    public DiskInfo[] Disks { get; set; } = [];
}
