namespace QualaRix.ServerMonitor;

/// <summary>
/// Lines of one log file. A backfill replaces what was shown before; an error carries its message
/// instead of lines.
/// </summary>
public class LogFileLines
{
    public string Label { get; set; } = "";
    public bool IsBackfill { get; set; }
    public bool HasError { get; set; }
    public string? ErrorMessage { get; set; }
    public string[] Lines { get; set; } = [];
}
