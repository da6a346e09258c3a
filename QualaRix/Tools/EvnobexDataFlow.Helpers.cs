/*
 * Helper members for the data-flow Blazor component: one-line setters for tab, panel, menu, rename
 * and log-store fields, records for confirm-dialog state and log entries, small predicates and
 * formatters, and a projection of a connection into an anonymous object carrying its mapping mode
 * and validation results.
 */
using QualaRix.DataFlow;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Evnobex.Components.Tools;

public partial class EvnobexDataFlow : ComponentBase
{
    private void SetLogTab(string tab) => _logTab = tab;
    private void CloseLogPanel() => _showLogPanel = false;

    private void SetFormatTab(string tab) => _logFormatTab = tab;

    // ── Confirm dialog ─────────────────────────────────────────────────

    private record ConfirmDialogState(string Title, string Message, string ConfirmText, Func<Task> OnConfirm);
    /// <summary>
    /// Cancel and dismiss both just null the dialog state; neither runs OnConfirm.
    /// </summary>
    private void CancelConfirmDialog() => _confirmDialog = null;
    private void DismissConfirmDialog() => _confirmDialog = null;

    // ── Log (Store) state ──────────────────────────────────────────────

    private void SetLogDbProvider(DatabaseProvider value) => _logDbProvider = value;
    private void SetLogConnectionString(string value) => _logConnectionString = value;
    private void SetLogPageSize(int value) => _logPageSize = value;

    private record LogEntry(
        DateTime Timestamp,
        string FlowName,
        FlowExecutionStatus Status,
        int ItemsProcessed,
        TimeSpan Duration,
        string? ErrorMessage);

    /// <summary>
    /// Router is the only connector type rejected here; every other type passes.
    /// </summary>
    private static bool IsValidSourceTarget(ConnectorType c) =>
        c != ConnectorType.Router;

    /// <summary>
    /// A filter with Pattern "*.csv" and IsExclude true renders as "&lt;Type&gt;:*.csv (exclude)";
    /// without exclusion the suffix is omitted.
    /// </summary>
    private static string DescribeFilter(DataFlowFilter f) =>
        $"{f.Type}:{f.Pattern}{(f.IsExclude ? " (exclude)" : "")}";

    private bool IsSelectedConnectionSource(DataFlowStep s) =>
        s.Id == _selectedConnection.SourceStepId;

    // ── Rename inline ────────────────────────────────────────────────────

    private void OnRenameInput(string value) => _renameValue = value;
    private void CloseFileMenu() => _fileMenuOpen = false;

    /// <summary>
    /// Mode is null when the connection has no mapping. Validation is null if there are no
    /// validation results at all or none for this connection id; otherwise it lists each error with
    /// its severity lowercased.
    /// </summary>
    private object MapConnToConn(DataFlowConnection c) =>
        new
        {
            c.Id, c.SourceStepId, c.SourcePortId, c.TargetStepId, c.TargetPortId,
            Mode = c.Mapping?.Mode.ToString()?.ToLower(),
            Validation = _validationResults?.TryGetValue(c.Id, out var vr) == true
                ? vr.Select(e => new { Severity = e.Severity.ToString().ToLower(), e.Code, e.Message }).ToArray()
                : null
        };
}
