namespace QualaRix.ServerMonitor;

/// <summary>Send and receive rate of one network interface.</summary>
public class NetworkInterfaceMetrics
{
    public string Name { get; set; } = "";
    public double SendBytesPerSec { get; set; }
    public double ReceiveBytesPerSec { get; set; }
}
