namespace QualaRix.ServerMonitor;

/// <summary>Size and use of one mounted disk.</summary>
public class DiskInfo
{
    public string Name { get; set; } = "";
    public long UsedBytes { get; set; }
    public long TotalBytes { get; set; }
    public string DriveFormat { get; set; } = "";
}
