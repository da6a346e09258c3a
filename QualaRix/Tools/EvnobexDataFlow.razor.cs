/*
 * Holds the state fields of a Blazor component for editing data flows. The fields cover JavaScript
 * interop handles for a canvas and a minimap, a SignalR hub connection, the active flow and its
 * selected step or connection, the latest execution snapshot, and flags for connection tests,
 * panels, dialogs, renaming, toolbox dragging, resizing, log paging and schema discovery.
 */
using QualaRix.DataFlow;


using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.SignalR.Client;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;

namespace Evnobex.Components.Tools
{
    public partial class EvnobexDataFlow : ComponentBase
    {
        // ── JS interop ──
        private ElementReference _canvasRef;
        private ElementReference _minimapRef;
        private IJSObjectReference? _jsModule;
        /// <summary>
        /// Wraps this component instance so JavaScript code can invoke its methods; the wrapper is
        /// disposable.
        /// </summary>
        private DotNetObjectReference<EvnobexDataFlow>? _dotNetRef;

        // ── State ──

        private HubConnection? _hubConnection;
        private DataFlowDefinition? _activeFlow;
        private DataFlowStep? _selectedStep;
        private DataFlowConnection? _selectedConnection;
        private FlowExecutionSnapshot? _latestSnapshot;
        private bool _isExecuting;
        /// <summary>
        /// Constructed at field initialization, unlike the nullable fields around it, so it is
        /// never null after construction.
        /// </summary>
        private SyntheticFlowGenerator _syntheticGen = new();
        private CancellationTokenSource? _sandboxCts;

        // ── Connection test state ──
        private bool _isTestingConnection;
        private string? _testConnectionResult;
        /// <summary>
        /// Kept apart from the result text, so a message and its outcome are stored as two fields.
        /// </summary>
        private bool _testConnectionSuccess;
        private string? _testingPortId;

        // ── UI Panel State ──
        private string? _activePortTab;
        private bool _fileMenuOpen;
        private bool _isFullscreen;
        private bool _showFilterHelp;
        private bool _showLogPanel;

        // ── Confirm dialog ──
        /// <summary>
        /// Holds the title, message and confirm action together, so a single assignment replaces
        /// any pending confirmation.
        /// </summary>
        private ConfirmDialogState? _confirmDialog;

        // ── Unsaved flow tracking ──
        private bool _hasUnsavedChanges;
        /// <summary>
        /// Holds DateTime.MinValue until something assigns it.
        /// </summary>
        private DateTime _lastSavedUtc;

        // ── Inline rename ──
        private bool _isRenamingFlow;

        // ── Dialog-triggered rename ──
        private bool _isRenamingFlowDialog;
        /// <summary>
        /// Names the flow the rename dialog targets, which is a separate field from _activeFlow.
        /// </summary>
        private DataFlowDefinition? _renamingFlowTarget;

        // ── Toolbox drag state ──
        private ConnectorType? _draggingConnectorType;
        private RouterMode? _draggingRouterMode;

        // ── Resizable panels ──
        private bool _isResizingLeft;
        private bool _isResizingRight;

        // ── Log Paging ──
        private int _logCurrentPage = 0;


        // ── Discovered schema ──
        private ConnectorSchema? _discoveredSchema;
        private bool _isDiscoveringSchema;
    }
}
