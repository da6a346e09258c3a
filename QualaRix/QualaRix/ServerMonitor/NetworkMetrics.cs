namespace QualaRix.ServerMonitor;

/// <summary>Byte rates of the network interfaces that are up.</summary>
public class NetworkMetrics
{
    public NetworkInterfaceMetrics[] Interfaces { get; set; } = [];
}
