namespace QualaRix.ServerMonitor;

/// <summary>Colour theme of the server monitor; Dark is the default.</summary>
public enum ServerMonitorTheme
{
    Dark,
    Light,
    Nvidia,
    AsusRog,
    Nord
}
