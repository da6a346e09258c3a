namespace QualaRix.Example;

/// <summary>The log file the example writes to; the server monitor page tails it.</summary>
public static class ExampleLogFile
{
    public static string FilePath { get; } = Path.Combine(Path.GetTempPath(), "qualarix-example", "example.log");

    private static readonly Lock _lock = new();

    /// <summary>Appends one time-stamped line.</summary>
    public static void Append(string message)
    {
        lock (_lock)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            File.AppendAllText(FilePath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {message}{Environment.NewLine}");
        }
    }
}
