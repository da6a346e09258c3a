namespace QualaRix.ServerMonitor;

/// <summary>
/// Generates web-server style log lines for a server that is not measured. The first batch is a
/// backfill of earlier lines; each later batch holds the few lines "written" since.
/// </summary>
public sealed class SyntheticLogGenerator
{
    private const int BackfillLines = 20;

    private static readonly string[] Paths = ["/api/orders", "/api/customers", "/api/health", "/login", "/", "/api/reports/daily", "/static/app.js"];
    private static readonly string[] Methods = ["GET", "GET", "GET", "POST", "PUT", "DELETE"];
    private static readonly int[] StatusCodes = [200, 200, 200, 200, 201, 204, 304, 400, 401, 404, 500];

    private readonly Random _rng = new();
    private readonly string _friendlyName;
    private bool _backfilled;

    public SyntheticLogGenerator(string friendlyName)
    {
        _friendlyName = friendlyName;
    }

    public LogLineBatch NextBatch()
    {
        var backfill = !_backfilled;
        _backfilled = true;
        var count = backfill ? BackfillLines : _rng.Next(0, 4);
        // Backfilled lines are spread over the last minute, oldest first.
        var lines = Enumerable.Range(0, count)
            .Select(i => NextLine(backfill ? DateTime.Now.AddSeconds((i - count) * 3) : DateTime.Now))
            .ToArray();
        return new LogLineBatch
        {
            Files = [new LogFileLines { Label = "access.log", IsBackfill = backfill, Lines = lines }]
        };
    }

    private string NextLine(DateTime at)
    {
        var status = StatusCodes[_rng.Next(StatusCodes.Length)];
        var level = status >= 500 ? "ERROR" : status >= 400 ? "WARN " : "INFO ";
        return $"{at:yyyy-MM-dd HH:mm:ss} {level} [{_friendlyName}] {Methods[_rng.Next(Methods.Length)]} {Paths[_rng.Next(Paths.Length)]} {status} in {_rng.Next(2, 400)} ms";
    }
}
