namespace QualaRix.ServerMonitor;

/// <summary>One module's data from one sample of one server, as raised by OnMetricsReceived.</summary>
public class ServerMetricsCallbackData
{
    /// <summary>The server's configured domain.</summary>
    public string SourceIP { get; set; } = "";

    /// <summary>The server's friendly name.</summary>
    public string SourceDNS { get; set; } = "";

    /// <summary>"CPU", "GPU", "Memory", "Network", "Processes" or "SystemInfo".</summary>
    public string WidgetName { get; set; } = "";

    public object Data { get; set; } = default!;
}
