/*
 * Handles the editor's file menu, view layout, palette drag and drop, status snapshots and the run
 * log. Save, export and import work on _activeFlow and _flows and reach the browser through
 * _jsModule, with the hub connection used for saving when it is up. Status snapshots pass through
 * ApplySnapshot, which also puts finished runs at the front of _logSource; the log panel shows one
 * page of that list at a time in _logEntries. GetLogSetupCode picks one of six LogDialect rows by
 * database provider and fills it into a code template for the chosen language tab.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.JSInterop;
using QualaRix.DataFlow;

namespace Evnobex.Components.Tools;

public partial class EvnobexDataFlow : ComponentBase
{
    /// <summary>Milliseconds between status snapshots, from the sandbox loop or the hub.</summary>
    private const int StatusIntervalMs = 2000;

    /// <summary>Every known log row, newest first; <see cref="_logEntries"/> holds the page on show.</summary>
    private readonly List<LogEntry> _logSource = new();

    // ── File menu ──

    private void ToggleFileMenu() => _fileMenuOpen = !_fileMenuOpen;

    /// <summary>
    /// Marks the flow saved and notifies the host through OnFlowSaved, then also sends it to the
    /// hub when a connection is up.
    /// </summary>
    private async Task SaveCurrentFlow()
    {
        if (_activeFlow is null) return;
        _hasUnsavedChanges = false;
        _lastSavedUtc = DateTime.UtcNow;
        await OnFlowSaved.InvokeAsync(_activeFlow);
        // A null connection gives null here, which is not Connected, so the hub call is skipped
        // without error.
        if (_hubConnection?.State == HubConnectionState.Connected)
            await _hubConnection.InvokeAsync("SaveFlow", _activeFlow);
    }

    /// <summary>Downloads the active flow as JSON, asking first whether credentials are stripped.</summary>
    private async Task ExportCurrentFlow()
    {
        if (_activeFlow is null || _jsModule is null) return;
        // No timeout on the two prompts below: they wait for the user.
        var strip = await JS.InvokeAsync<bool>("confirm", CancellationToken.None,
            [L("DataFlow_StripCredentialsPrompt", "Remove passwords, secrets and keys from the exported file? OK removes them, Cancel keeps them.")]);
        // confirm returns true for OK, so OK strips credentials and Cancel exports them unchanged;
        // the same bytes go to the download and to OnFlowExported.
        var bytes = FlowSerializer.ExportToBytes(_activeFlow, strip);
        await _jsModule.InvokeVoidAsync("downloadFile", $"{_activeFlow.Name}.json", bytes);
        await OnFlowExported.InvokeAsync(bytes);
    }

    /// <summary>Reads a flow (or a list of flows) from a JSON file; a flow with a known Id replaces the loaded one.</summary>
    private async Task ImportFlow()
    {
        if (_jsModule is null) return;
        var json = await _jsModule.InvokeAsync<string?>("pickTextFile", CancellationToken.None, [".json,application/json"]);
        // An empty or whitespace result ends the import with no change.
        if (string.IsNullOrWhiteSpace(json)) return;
        List<DataFlowDefinition> imported;
        // Malformed JSON ends the import silently; other exception types still propagate.
        try { imported = FlowSerializer.DeserializeList(json); }
        catch (JsonException) { return; }
        // Flows are merged by Id: a match replaces the loaded flow at its list position and a new
        // Id is appended. If a file holds two flows with the same Id, the later one wins, because
        // the first is already in _flows when the second is looked up.
        foreach (var flow in imported)
        {
            var idx = _flows.FindIndex(f => f.Id == flow.Id);
            if (idx >= 0) _flows[idx] = flow; else _flows.Add(flow);
        }
        // The last flow in the file becomes the selected one; an empty list selects nothing.
        if (imported.Count > 0) await SelectFlow(imported[^1]);
    }

    // ── View ──

    private async Task ToggleFullscreen()
    {
        _isFullscreen = !_isFullscreen;
        // The canvas is refitted once the new layout has rendered.
        StateHasChanged();
        // Yielding lets the render queued just above run first; fitting straight away would
        // measure the previous layout.
        await Task.Yield();
        await FitCanvasToView();
    }

    /// <summary>
    /// Sets the flag and lets the canvas script follow the mouse from e.ClientX; the end arrives
    /// through OnPanelResized. Without the module only the flag is set.
    /// </summary>
    private async Task OnLeftResizeStart(MouseEventArgs e)
    {
        _isResizingLeft = true;
        if (_jsModule is not null) await _jsModule.InvokeVoidAsync("startResize", _componentId, "left", e.ClientX);
    }

    private async Task OnRightResizeStart(MouseEventArgs e)
    {
        _isResizingRight = true;
        if (_jsModule is not null) await _jsModule.InvokeVoidAsync("startResize", _componentId, "right", e.ClientX);
    }

    /// <summary>Called by the canvas script when a side panel drag ends.</summary>
    [JSInvokable]
    public void OnPanelResized(string side, int width)
    {
        // Any side other than "left" is taken as the properties panel.
        if (side == "left") _sidebarWidth = width; else _propsWidth = width;
        _isResizingLeft = _isResizingRight = false;
        // The call comes from script, outside Blazor's event handling, so the re-render has to be
        // scheduled through InvokeAsync.
        InvokeAsync(StateHasChanged);
    }

    // ── Palette drag and drop ──

    private void OnPaletteDragStart(ConnectorType type)
    {
        _draggingConnectorType = type;
        // A router dragged from the palette starts in Split mode; other types carry no mode.
        _draggingRouterMode = type == ConnectorType.Router ? RouterMode.Split : null;
    }

    private void OnPaletteDragEnd()
    {
        // Runs when the drag ends anywhere, also after a drop, which is why OnCanvasDrop copies
        // these fields before awaiting.
        _draggingConnectorType = null;
        _draggingRouterMode = null;
    }

    private void OnCanvasDragOver(DragEventArgs e) { }

    /// <summary>Adds the dragged palette item as a step placed at the drop point.</summary>
    private async Task OnCanvasDrop(DragEventArgs e)
    {
        // Read before any await: the palette's dragend clears these fields.
        var type = _draggingConnectorType;
        var mode = _draggingRouterMode;
        // Nothing happens unless a palette drag is active.
        if (type is null || _activeFlow is null || _jsModule is null) return;
        // The script converts client coordinates to canvas coordinates; null, or an array not of
        // length two, leaves the step where the add method put it.
        var point = await _jsModule.InvokeAsync<double[]?>("clientToCanvas", _componentId, e.ClientX, e.ClientY);
        // Step count before adding, used below to tell whether a step really was added.
        var count = _activeFlow.Steps.Count;
        if (type == ConnectorType.Router) await AddRouterStep(mode ?? RouterMode.Split);
        else await AddStep(type.Value);
        if (point is { Length: 2 } && _activeFlow.Steps.Count > count)
        {
            // Takes the new step to be the last in the list; steps are records, so the position is
            // set by replacing the element with a copy.
            _activeFlow.Steps[^1] = _activeFlow.Steps[^1] with { CanvasX = point[0], CanvasY = point[1] };
            await PushFlowToCanvas(_activeFlow);
        }
    }

    // ── Labels and small helpers ──

    private string GetConnectorLabel(ConnectorType type) => type switch
    {
        ConnectorType.Email => L("DataFlow_ConnEmail", "Email"),
        ConnectorType.File => L("DataFlow_ConnFile", "File"),
        ConnectorType.FtpSftp => L("DataFlow_ConnFtpSftp", "FTP/SFTP"),
        ConnectorType.Database => L("DataFlow_ConnDatabase", "Database"),
        ConnectorType.Api => L("DataFlow_ConnApi", "API"),
        ConnectorType.Filter => L("DataFlow_ConnFilter", "Filter"),
        ConnectorType.Router => L("DataFlow_ConnRouter", "Router"),
        ConnectorType.Webhook => L("DataFlow_ConnWebhook", "Webhook"),
        ConnectorType.Kafka => L("DataFlow_ConnKafka", "Kafka"),
        ConnectorType.AzureEventHub => L("DataFlow_ConnAzureEventHub", "Azure Event Hub"),
        ConnectorType.AzureFunction => L("DataFlow_ConnAzureFunction", "Azure Function"),
        _ => type.ToString(),
    };

    /// <summary>Names of the steps at the other end of the port's connections, or null when it has none.</summary>
    private string? GetPortConnectionInfo(string stepId, StepPort port)
    {
        if (_activeFlow is null) return null;
        // A connection matches when either end is this step and port, and the peer is the opposite
        // end; a peer id with no matching step shows as "?". For example a port wired to steps
        // named A and B gives "A, B".
        var peers = _activeFlow.Connections
            .Where(c => (c.SourceStepId == stepId && c.SourcePortId == port.Id) || (c.TargetStepId == stepId && c.TargetPortId == port.Id))
            .Select(c => c.SourceStepId == stepId && c.SourcePortId == port.Id ? c.TargetStepId : c.SourceStepId)
            .Select(id => _activeFlow.Steps.FirstOrDefault(s => s.Id == id)?.Name ?? "?")
            .ToList();
        return peers.Count == 0 ? null : string.Join(", ", peers);
    }

    /// <summary>A step is testable when one of its ports holds an endpoint config (not Filter or Router).</summary>
    private static bool HasTestableConnection(DataFlowStep step) =>
        step.Ports.Any(p => p.Config is not null and not FilterConnectorConfig and not RouterConnectorConfig);

    private void ToggleFilterHelp() => _showFilterHelp = !_showFilterHelp;

    /// <summary>
    /// Parses case-sensitively and falls back to Glob for null or unknown text, unlike WithField's
    /// ignore-case parse of the match type.
    /// </summary>
    private static FilterType ParseFilterType(string? value) =>
        Enum.TryParse<FilterType>(value, out var type) ? type : FilterType.Glob;

    /// <summary>
    /// Maps a run status to a CSS color value; unlisted statuses use the --df-muted variable.
    /// </summary>
    private static string GetStatusColor(FlowExecutionStatus status) => status switch
    {
        FlowExecutionStatus.Completed => "#66bb6a",
        FlowExecutionStatus.Failed => "#ef5350",
        FlowExecutionStatus.Running => "#42a5f5",
        FlowExecutionStatus.Cancelled => "#ffb74d",
        _ => "var(--df-muted)",
    };

    private void MarkUnsaved()
    {
        _hasUnsavedChanges = true;
        // Every edit re-runs validation, so _validationResults follows the latest change.
        RunValidation();
    }

    /// <summary>Validation results of the active flow, grouped by connection id.</summary>
    private void RunValidation()
    {
        // A connection that Validate reports nothing for gets no key; with no active flow the
        // dictionary is empty.
        _validationResults = _activeFlow is null
            ? new()
            : ConnectionValidator.Validate(_activeFlow).GroupBy(v => v.ConnectionId).ToDictionary(g => g.Key, g => g.ToList());
    }

    // ── Status snapshots ──

    /// <summary>Shows a snapshot in the status bar, ends a run of the active flow when it has finished, logs finished runs and raises OnFlowStatusReceived.</summary>
    private async Task ApplySnapshot(FlowExecutionSnapshot snapshot, string source)
    {
        _latestSnapshot = snapshot;
        // Only terminal states are logged; other states update the status bar alone.
        if (snapshot.Status is FlowExecutionStatus.Completed or FlowExecutionStatus.Failed or FlowExecutionStatus.Cancelled)
        {
            // A finished run of another flow leaves the active flow's executing flag alone.
            if (snapshot.FlowId == _activeFlow?.Id) _isExecuting = false;
            // Inserted at index 0 so _logSource stays newest first; _logEntries is not rebuilt
            // here, so the row appears on the next ShowLogPage.
            _logSource.Insert(0, ToLogEntry(snapshot));
        }
        await OnFlowStatusReceived.InvokeAsync(new DataFlowCallbackData { Snapshot = snapshot, FlowId = snapshot.FlowId, SourceDNS = source });
        // Needed because snapshots do not come from a UI event; the sandbox loop arrives here
        // through InvokeAsync.
        StateHasChanged();
    }

    /// <summary>Feeds the sandbox generator's snapshots to the status bar until the component is disposed.</summary>
    private void StartSandboxLoop()
    {
        _sandboxCts = new CancellationTokenSource();
        var ct = _sandboxCts.Token;
        _ = Task.Run(async () =>
        {
            try
            {
                while (!ct.IsCancellationRequested)
                {
                    // Waiting first means the first snapshot comes one interval (2000 ms) after
                    // start; cancelling during the wait throws OperationCanceledException, which
                    // the catch below ends quietly.
                    await Task.Delay(StatusIntervalMs, ct);
                    var snapshot = _syntheticGen.NextSnapshot();
                    // The loop runs on the thread pool, so ApplySnapshot is marshalled onto the
                    // renderer's context.
                    await InvokeAsync(() => ApplySnapshot(snapshot, ""));
                }
            }
            catch (OperationCanceledException) { }
        });
    }

    // ── Log panel ──

    private static LogEntry ToLogEntry(FlowExecutionSnapshot s) =>
        new(s.CompletedUtc ?? DateTime.UtcNow, s.FlowName, s.Status, s.TotalItemsProcessed, s.Duration,
            s.StepResults.FirstOrDefault(r => r.ErrorMessage is not null)?.ErrorMessage);

    /// <summary>Fills the sandbox log with 1000 finished runs from the generator, one every 15 minutes back from now.</summary>
    private void GenerateSandboxLogEntries()
    {
        var now = DateTime.UtcNow;
        // Does nothing when the log already holds 1000 rows; otherwise keeps drawing snapshots
        // until 1000 are kept.
        while (_logSource.Count < 1000)
        {
            var s = _syntheticGen.NextSnapshot();
            // Only Completed and Failed runs are kept. The offset uses the row count before
            // adding, so from an empty log the rows get now, now minus 15 minutes, now minus 30,
            // and the 1000th lands 14985 minutes back.
            if (s.Status is FlowExecutionStatus.Completed or FlowExecutionStatus.Failed)
                _logSource.Add(ToLogEntry(s) with { Timestamp = now.AddMinutes(-15 * _logSource.Count) });
        }
    }

    private void ToggleLogPanel()
    {
        _showLogPanel = !_showLogPanel;
        // Opening the panel rebuilds the visible page, picking up rows added while it was closed.
        if (_showLogPanel) ShowLogPage();
    }

    /// <summary>Reloads the log with the chosen page size, from its first (newest) page.</summary>
    private Task RefreshLogInsights()
    {
        _logCurrentPage = 0;
        ShowLogPage();
        return Task.CompletedTask;
    }

    private void ShowLogPage()
    {
        // Ceiling division with a floor of one page: 1000 rows at 50 per page give (1000 + 49) /
        // 50 = 20 pages, and an empty log still has one empty page. _logPageSize must be positive.
        _logTotalPages = Math.Max(1, (_logSource.Count + _logPageSize - 1) / _logPageSize);
        // The clamp lets LogPrevPage and LogNextPage step without checks: moving below page 0 or
        // past the last page is pulled back here.
        _logCurrentPage = Math.Clamp(_logCurrentPage, 0, _logTotalPages - 1);
        // Page 2 at 50 per page skips 100 rows and shows rows 100 to 149; the last page may be
        // shorter.
        _logEntries = _logSource.Skip(_logCurrentPage * _logPageSize).Take(_logPageSize).ToList();
    }

    private void LogPrevPage()
    {
        _logCurrentPage--;
        ShowLogPage();
    }

    private void LogNextPage()
    {
        _logCurrentPage++;
        ShowLogPage();
    }

    /// <summary>
    /// Code that creates the log table and writes one <see cref="LogEntry"/> to it, for the chosen
    /// language tab and database provider; the connection string (or the provider's template) is filled in.
    /// </summary>
    private string GetLogSetupCode()
    {
        var meta = DatabaseProviderInfo.GetMeta(_logDbProvider);
        // Double quotes are escaped so the string can sit inside the generated double-quoted
        // literals.
        var cs = (string.IsNullOrWhiteSpace(_logConnectionString) ? meta.ConnectionTemplate : _logConnectionString).Replace("\"", "\\\"");
        // Providers map by position onto the six LogDialects rows; any provider not listed falls
        // back to the last, ODBC-based row.
        var d = _logDbProvider switch
        {
            DatabaseProvider.SqlServer or DatabaseProvider.AzureSql or DatabaseProvider.AzureSynapse => LogDialects[0],
            DatabaseProvider.PostgreSql or DatabaseProvider.AzurePostgreSql or DatabaseProvider.AwsRdsPostgreSql
                or DatabaseProvider.AwsAuroraPostgreSql or DatabaseProvider.GoogleCloudSqlPostgreSql => LogDialects[1],
            DatabaseProvider.MySql or DatabaseProvider.MariaDb or DatabaseProvider.AzureMySql or DatabaseProvider.AwsRdsMySql
                or DatabaseProvider.AwsAuroraMySql or DatabaseProvider.GoogleCloudSqlMySql => LogDialects[2],
            DatabaseProvider.Sqlite => LogDialects[3],
            DatabaseProvider.Oracle => LogDialects[4],
            _ => LogDialects[5],
        };
        // Only dialects with @ markers put the prefix on the C# parameter names; the others add
        // bare names t, f, s and so on.
        var pfx = d.AdoMarker == "@" ? "@" : "";
        // The columns, the markers and the value lists in each snippet follow the same order,
        // since some drivers bind by position.
        const string cols = "LoggedUtc, FlowName, Status, ItemsProcessed, DurationMs, ErrorMessage";
        string[] names = ["t", "f", "s", "i", "d", "e"];
        // Turns a marker style into six placeholders: "?" and "%s" repeat as they are, "$" numbers
        // $1 to $6, ":1" gives :1 to :6, and any other style prefixes the names, so "@" gives @t,
        // @f, @s, @i, @d, @e.
        string Markers(string style) => string.Join(", ", names.Select((n, i) => style switch
        {
            "?" or "%s" => style,
            "$" => "$" + (i + 1),
            ":1" => ":" + (i + 1),
            _ => style + n,
        }));

        // Any tab other than csharp, ef, python or js yields the CREATE TABLE script. In ef and js
        // every CS in EfUse or JsConnect becomes the quoted connection string, so UseMySql(CS,
        // ServerVersion.AutoDetect(CS)) gets it twice. The ODBC row has no EF provider and no Id
        // column, so it yields a note instead of EF code and a table without Id.
        return _logFormatTab switch
        {
            "csharp" => $$"""
                // NuGet: {{d.AdoPackage}}
                using var connection = new {{d.AdoClass}}("{{cs}}");
                await connection.OpenAsync();
                using var command = connection.CreateCommand();
                command.CommandText = "INSERT INTO DataFlowLog ({{cols}}) VALUES ({{Markers(d.AdoMarker)}})";
                void Add(string name, object? value)
                {
                    var p = command.CreateParameter();
                    p.ParameterName = name;
                    p.Value = value ?? DBNull.Value;
                    command.Parameters.Add(p);
                }
                Add("{{pfx}}t", entry.Timestamp);
                Add("{{pfx}}f", entry.FlowName);
                Add("{{pfx}}s", entry.Status.ToString());
                Add("{{pfx}}i", entry.ItemsProcessed);
                Add("{{pfx}}d", (long)entry.Duration.TotalMilliseconds);
                Add("{{pfx}}e", entry.ErrorMessage);
                await command.ExecuteNonQueryAsync();
                """,
            "ef" => d.EfUse is null
                ? $"// No EF Core provider ships for {meta.DisplayName}; use the C# (ADO.NET) snippet."
                : $$"""
                // NuGet: {{d.EfPackage}}
                public class DataFlowLog
                {
                    public long Id { get; set; }
                    public DateTime LoggedUtc { get; set; }
                    public string FlowName { get; set; } = "";
                    public string Status { get; set; } = "";
                    public int ItemsProcessed { get; set; }
                    public long DurationMs { get; set; }
                    public string? ErrorMessage { get; set; }
                }

                public class DataFlowLogContext : DbContext
                {
                    public DbSet<DataFlowLog> DataFlowLog => Set<DataFlowLog>();
                    protected override void OnConfiguring(DbContextOptionsBuilder options) =>
                        options.{{d.EfUse.Replace("CS", $"\"{cs}\"")}};
                }

                // dotnet ef migrations add DataFlowLog && dotnet ef database update
                """,
            "python" => $$"""
                # {{d.PyInstall}}
                import {{d.PyModule}}

                connection = {{d.PyModule}}.connect("{{cs}}")  # in the driver's own connection format
                cursor = connection.cursor()
                cursor.execute(
                    "INSERT INTO DataFlowLog ({{cols}}) VALUES ({{Markers(d.PyMarker)}})",
                    (entry.timestamp, entry.flow_name, entry.status, entry.items_processed,
                     int(entry.duration.total_seconds() * 1000), entry.error_message))
                connection.commit()
                """,
            "js" => $$"""
                // npm install {{d.JsPackage}}
                {{d.JsConnect.Replace("CS", $"\"{cs}\"")}}
                const sql = "INSERT INTO DataFlowLog ({{cols}}) VALUES ({{Markers(d.JsMarker)}})";
                const values = [entry.timestamp, entry.flowName, entry.status, entry.itemsProcessed,
                  entry.durationMs, entry.errorMessage ?? null];
                {{d.JsRun}}
                """,
            _ => $$"""
                -- {{meta.DisplayName}}
                CREATE TABLE DataFlowLog (
                {{(d.IdColumn is null ? "" : $"    Id             {d.IdColumn},\n")}}    LoggedUtc      {{d.TimeType}} NOT NULL,
                    FlowName       {{d.TextType}} NOT NULL,
                    Status         {{d.ShortTextType}} NOT NULL,
                    ItemsProcessed {{d.IntType}} NOT NULL,
                    DurationMs     {{d.BigIntType}} NOT NULL,
                    ErrorMessage   {{d.LongTextType}} NULL
                );
                CREATE INDEX IX_DataFlowLog_LoggedUtc ON DataFlowLog (LoggedUtc);
                """,
        };
    }

    /// <summary>SQL types and client libraries of one family of log databases.</summary>
    private sealed record LogDialect(
        string? IdColumn, string TimeType, string TextType, string ShortTextType, string IntType, string BigIntType, string LongTextType,
        string AdoPackage, string AdoClass, string AdoMarker, string? EfPackage, string? EfUse,
        string PyInstall, string PyModule, string PyMarker, string JsPackage, string JsConnect, string JsRun, string JsMarker);

    /// <summary>SQL Server, PostgreSQL, MySQL, SQLite, Oracle, then the ODBC fallback for the other providers.</summary>
    private static readonly LogDialect[] LogDialects =
    [
        new("BIGINT IDENTITY(1,1) PRIMARY KEY", "DATETIME2", "NVARCHAR(200)", "NVARCHAR(20)", "INT", "BIGINT", "NVARCHAR(MAX)",
            "Microsoft.Data.SqlClient", "SqlConnection", "@", "Microsoft.EntityFrameworkCore.SqlServer", "UseSqlServer(CS)",
            "pip install pyodbc", "pyodbc", "?", "mssql", "const mssql = require(\"mssql\");\nconst pool = await mssql.connect(CS);",
            "const request = pool.request();\n[\"t\", \"f\", \"s\", \"i\", \"d\", \"e\"].forEach((name, i) => request.input(name, values[i]));\nawait request.query(sql);", "@"),
        new("BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY", "TIMESTAMPTZ", "VARCHAR(200)", "VARCHAR(20)", "INTEGER", "BIGINT", "TEXT",
            "Npgsql", "NpgsqlConnection", "@", "Npgsql.EntityFrameworkCore.PostgreSQL", "UseNpgsql(CS)",
            "pip install psycopg", "psycopg", "%s", "pg", "const { Client } = require(\"pg\");\nconst client = new Client({ connectionString: CS });\nawait client.connect();",
            "await client.query(sql, values);", "$"),
        new("BIGINT AUTO_INCREMENT PRIMARY KEY", "DATETIME(3)", "VARCHAR(200)", "VARCHAR(20)", "INT", "BIGINT", "TEXT",
            "MySqlConnector", "MySqlConnection", "@", "Pomelo.EntityFrameworkCore.MySql", "UseMySql(CS, ServerVersion.AutoDetect(CS))",
            "pip install mysql-connector-python", "mysql.connector", "%s", "mysql2", "const mysql = require(\"mysql2/promise\");\nconst connection = await mysql.createConnection(CS);",
            "await connection.execute(sql, values);", "?"),
        new("INTEGER PRIMARY KEY AUTOINCREMENT", "TEXT", "TEXT", "TEXT", "INTEGER", "INTEGER", "TEXT",
            "Microsoft.Data.Sqlite", "SqliteConnection", "@", "Microsoft.EntityFrameworkCore.Sqlite", "UseSqlite(CS)",
            "sqlite3 ships with Python", "sqlite3", "?", "better-sqlite3", "const Database = require(\"better-sqlite3\");\nconst db = new Database(CS);",
            "db.prepare(sql).run(values);", "?"),
        new("NUMBER GENERATED ALWAYS AS IDENTITY PRIMARY KEY", "TIMESTAMP", "VARCHAR2(200)", "VARCHAR2(20)", "NUMBER(10)", "NUMBER(19)", "CLOB",
            "Oracle.ManagedDataAccess.Core", "OracleConnection", ":", "Oracle.EntityFrameworkCore", "UseOracle(CS)",
            "pip install oracledb", "oracledb", ":1", "oracledb", "const oracledb = require(\"oracledb\");\nconst connection = await oracledb.getConnection({ connectString: CS });",
            "await connection.execute(sql, values, { autoCommit: true });", ":1"),
        new(null, "TIMESTAMP", "VARCHAR(200)", "VARCHAR(20)", "INTEGER", "BIGINT", "VARCHAR(4000)",
            "System.Data.Odbc", "OdbcConnection", "?", null, null,
            "pip install pyodbc", "pyodbc", "?", "odbc", "const odbc = require(\"odbc\");\nconst connection = await odbc.connect(CS);",
            "await connection.query(sql, values);", "?"),
    ];
}
