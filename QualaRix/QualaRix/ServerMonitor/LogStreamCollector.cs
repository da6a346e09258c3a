using System.Text;

namespace QualaRix.ServerMonitor;

/// <summary>
/// Tails log files. The first call for a file returns its last lines as a backfill; later calls
/// return only the complete lines written since. Each file is labelled by its file name.
/// </summary>
public sealed class LogStreamCollector : IDisposable
{
    private const int BackfillLines = 500;

    /// <summary>The backfill reads no further back than this from the end of a file.</summary>
    private const int BackfillBytes = 512 * 1024;

    private readonly string[] _paths;

    /// <summary>Byte offset after the last line returned; null until the file has been backfilled.</summary>
    private readonly long?[] _positions;

    /// <summary>Set once a file's error has been reported, so it is reported once, not on every call.</summary>
    private readonly bool[] _errorReported;

    public LogStreamCollector(string[] paths)
    {
        _paths = paths;
        _positions = new long?[paths.Length];
        _errorReported = new bool[paths.Length];
    }

    /// <summary>The new lines per file, or null when no file has anything new.</summary>
    public LogLineBatch? CollectNewLines()
    {
        var files = new List<LogFileLines>();
        for (var i = 0; i < _paths.Length; i++)
        {
            var label = Path.GetFileName(_paths[i]);
            try
            {
                using var stream = new FileStream(_paths[i], FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                var backfill = _positions[i] is null;
                var start = backfill ? Math.Max(0, stream.Length - BackfillBytes) : _positions[i]!.Value;
                // A file shorter than what was read has been truncated or replaced: read it from the top.
                if (start > stream.Length) start = 0;
                stream.Position = start;
                var bytes = new byte[stream.Length - start];
                stream.ReadExactly(bytes);

                // Only complete lines are taken; a line still being written waits for its newline.
                var end = Array.LastIndexOf(bytes, (byte)'\n') + 1;
                // A backfill that starts inside the file skips the cut first line.
                var begin = backfill && start > 0 ? Array.IndexOf(bytes, (byte)'\n', 0, end) + 1 : 0;
                var lines = end > begin
                    ? Encoding.UTF8.GetString(bytes, begin, end - begin - 1).Split('\n').Select(l => l.TrimEnd('\r')).ToArray()
                    : [];
                _positions[i] = start + end;
                _errorReported[i] = false;

                if (backfill || lines.Length > 0)
                    files.Add(new LogFileLines { Label = label, IsBackfill = backfill, Lines = backfill ? lines.TakeLast(BackfillLines).ToArray() : lines });
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                // The file is backfilled again once it can be read.
                _positions[i] = null;
                if (!_errorReported[i])
                {
                    files.Add(new LogFileLines { Label = label, IsBackfill = true, HasError = true, ErrorMessage = e.Message });
                    _errorReported[i] = true;
                }
            }
        }
        return files.Count > 0 ? new LogLineBatch { Files = files.ToArray() } : null;
    }

    /// <summary>Files are opened per call, so there is nothing held open to release.</summary>
    public void Dispose()
    {
    }
}
