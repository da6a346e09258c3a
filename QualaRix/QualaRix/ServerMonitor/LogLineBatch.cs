namespace QualaRix.ServerMonitor;

/// <summary>New log lines of one or more files.</summary>
public class LogLineBatch
{
    public LogFileLines[] Files { get; set; } = [];
}
