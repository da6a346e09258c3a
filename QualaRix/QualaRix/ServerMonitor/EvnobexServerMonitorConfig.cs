namespace QualaRix.ServerMonitor;

/// <summary>One server the monitor watches. The domain doubles as the server id.</summary>
public class EvnobexServerMonitorConfig
{
    public string FriendlyName { get; set; } = "";

    /// <summary>"localhost" or "127.0.0.1" is the web host itself; any other value is a remote server.</summary>
    public string Domain { get; set; } = "";

    public bool IsEnabled { get; set; } = true;
}
