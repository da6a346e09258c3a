/*
 * A Blazor component that edits data flows on a canvas drawn by a JavaScript module. It keeps the
 * list of flows in _flows and the one being edited in _activeFlow. Edits change that flow in
 * place, replacing step records with copies made by `with`, then call MarkUnsaved and redraw the
 * whole flow through PushFlowToCanvas. The canvas reports clicks, drags and new or deleted
 * connections back through the JSInvokable methods, using step and connection ids. OnInitialized
 * builds the flow list first, and the JS module is loaded only on first render, so any push made
 * before that does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using QualaRix.DataFlow;
using Evnobex.Components.Common;

namespace Evnobex.Components.Tools
{
    public partial class EvnobexDataFlow : ComponentBase
    {
        // ========== Services ==========
        [CascadingParameter]
        public EvnobexRootComponentBase? EvnobexAppState { get; set; }

        /// <summary>
        /// Returns the translation from the cascading app state, or the fallback when there is no
        /// app state or T returns null for the key.
        /// </summary>
        private string L(string key, string fallback) => EvnobexAppState?.T(key) ?? fallback;

        /// <summary>
        /// Subscribed in OnInitialized. InvokeAsync runs the re-render through the component's
        /// dispatcher, whichever context raises the culture event.
        /// </summary>
        private void OnCultureChanged() => InvokeAsync(StateHasChanged);

        // ========== Parameters ==========
        [Parameter] public DataFlowTheme Theme { get; set; } = DataFlowTheme.Light;
        /// <summary>
        /// The lifecycle code here reads this only in OnInitialized and on first render, so it
        /// chooses once between generated sandbox flows with a sandbox loop and a hub connection.
        /// </summary>
        [Parameter] public bool UseSandboxData { get; set; } = false;
        /// <summary>
        /// Blocks connection creation and deletion, adding and deleting steps, and router mode
        /// changes. Each of those methods returns early when it is set.
        /// </summary>
        [Parameter] public bool ReadOnly { get; set; } = false;
        /// <summary>
        /// Added only when no loaded flow has the same Id, and it then becomes the active flow.
        /// </summary>
        [Parameter] public DataFlowDefinition? ImportedFlow { get; set; }
        [Parameter] public List<EvnobexDataFlowConfig>? Services { get; set; }
        [Parameter] public EventCallback<DataFlowCallbackData> OnFlowStatusReceived { get; set; }
        [Parameter] public EventCallback<DataFlowDefinition> OnFlowSaved { get; set; }
        [Parameter] public EventCallback<byte[]> OnFlowExported { get; set; }

        /// <summary>
        /// Collects any attributes set on the component that match none of the declared parameters.
        /// </summary>
        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object>? _extraAttributes { get; set; }

        /// <summary>
        /// Trim removes the trailing space when CssClass is empty, for example "evnobex-df-light".
        /// </summary>
        private string _themeClass => $"evnobex-df-{Theme.ToString().ToLower()} {CssClass}".Trim();

        // ========== Lifecycle ==========

        protected override void OnInitialized()
        {
            // Sandbox mode replaces _flows with generated flows and makes the first one active. If
            // nothing is generated, the active flow is left unchanged.
            if (UseSandboxData)
            {
                _syntheticGen = new SyntheticFlowGenerator(seed: 42);
                _flows = _syntheticGen.GetFlows();
                if (_flows.Count > 0) _activeFlow = _flows[0];
                GenerateSandboxLogEntries();
            }

            // This runs after the sandbox block, so an imported flow is appended after any
            // generated flows and takes over as the active one. If a flow with its Id already
            // exists, the import is skipped and the active flow stays as it was.
            if (ImportedFlow is not null && !_flows.Any(f => f.Id == ImportedFlow.Id))
            {
                _flows.Add(ImportedFlow);
                _activeFlow = ImportedFlow;
            }

            // The first active flow is validated like a selected one.
            RunValidation();
            // Counts the flow as saved at load time.
            _lastSavedUtc = DateTime.UtcNow;
            if (EvnobexAppState is not null) EvnobexAppState.CultureChanged += OnCultureChanged;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Setup runs once, on first render, because the element references passed to
            // initCanvas and initMinimap are bound only after the component has rendered.
            if (firstRender)
            {
                _dotNetRef = DotNetObjectReference.Create(this);
                _jsModule = await JS.InvokeAsync<IJSObjectReference>("import",
                    "./_content/QualaRix/js/evnobexDataFlow.js");
                await _jsModule.InvokeVoidAsync("initCanvas",
                    _componentId, _canvasRef, _dotNetRef, Theme.ToString().ToLower());
                await _jsModule.InvokeVoidAsync("initMinimap", _componentId, _minimapRef);
                await _jsModule.InvokeVoidAsync("initPaletteIcons", _componentId);

                // OnInitialized ran before the module existed, so the active flow is first drawn
                // here.
                if (_activeFlow is not null)
                    await PushFlowToCanvas(_activeFlow);

                if (UseSandboxData)
                    StartSandboxLoop();

                // The hub connection is opened only outside sandbox mode, so the two data sources
                // never run together.
                if (!UseSandboxData)
                    await InitHubConnection();
            }
        }

        /// <summary>
        /// This also runs before the first render, while _jsModule is still null, so the theme is
        /// sent only once the module has loaded. It is sent again on every parameter update, even
        /// when the theme has not changed.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            if (_jsModule is not null)
                await _jsModule.InvokeVoidAsync("setTheme", _componentId, Theme.ToString().ToLower());
        }

        /// <summary>
        /// Replaces every node and connection on the canvas with the flow's current state and then
        /// refits the view, so each edit redraws the whole flow rather than a patch.
        /// </summary>
        private async Task PushFlowToCanvas(DataFlowDefinition flow)
        {
            // Does nothing until OnAfterRenderAsync has loaded the module. Router steps whose
            // InConfig is a RouterConnectorConfig in Merge mode are sent as "routermerge"; every
            // other step sends its lower-cased type name, for example FtpSftp becomes "ftpsftp".
            // Disabled steps are sent as "disabled", all others as "pending", and port directions
            // are sent as their integer values.
            if (_jsModule is null) return;
            // Anonymous objects, not value tuples: tuple elements are fields, which JS interop
            // serializes as {}.
            var nodes = flow.Steps.Select(s => new
            {
                s.Id,
                s.Name,
                ConnectorConfig = s.InConfig?.Name ?? s.OutConfig?.Name ?? "",
                StepType = s.StepType == ConnectorType.Router
                          && s.InConfig is RouterConnectorConfig { Mode: RouterMode.Merge }
                    ? "routermerge"
                    : s.StepType.ToString().ToLower(),
                s.CanvasX,
                s.CanvasY,
                Status = s.IsEnabled ? "pending" : "disabled",
                Ports = s.Ports.Select(p => new
                {
                    p.Id,
                    p.Name,
                    Direction = (int)p.Direction,
                    p.Edge,
                    p.Offset,
                    p.IsEnabled
                }).ToArray()
            }).ToArray();

            var connections = flow.Connections.Select(MapConnToConn).ToArray();

            await _jsModule.InvokeVoidAsync("setNodes", _componentId, nodes);
            await _jsModule.InvokeVoidAsync("setConnections", _componentId, connections);
            // Because every push ends with fitToView, each structural edit also resets the canvas
            // zoom and position.
            await _jsModule.InvokeVoidAsync("fitToView", _componentId);
        }

        private async Task FitCanvasToView()
        {
            if (_jsModule is not null)
                await _jsModule.InvokeVoidAsync("fitToView", _componentId);
        }

        // ========== JS interop callbacks ==========

        [JSInvokable]
        public void OnNodeSelected(string nodeId)
        {
            // A node id that is unknown, or no active flow, leaves no step selected. Selecting a
            // node also clears the connection selection and all port-test state from the previous
            // step.
            _selectedStep = _activeFlow?.Steps.FirstOrDefault(s => s.Id == nodeId);
            _selectedConnection = null;
            _activePortTab = null;
            _testConnectionResult = null;
            _portTestResults.Clear();
            _testingPortId = null;
            // The render is queued through the dispatcher and the returned task is not awaited.
            InvokeAsync(StateHasChanged);
        }

        [JSInvokable]
        public void OnCanvasClicked()
        {
            // A click on empty canvas clears both selections and closes the file menu.
            _selectedStep = null;
            _selectedConnection = null;
            _fileMenuOpen = false;
            InvokeAsync(StateHasChanged);
        }

        [JSInvokable]
        public void OnNodeMoved(string nodeId, double x, double y)
        {
            if (_activeFlow is null) return;
            // An unknown node id is ignored. Steps are immutable records, so the moved step is
            // replaced by a copy. The selection is then pointed at that copy so it does not keep
            // the old coordinates. There is no redraw because the canvas already shows the new
            // position.
            var idx = _activeFlow.Steps.FindIndex(s => s.Id == nodeId);
            if (idx >= 0)
            {
                _activeFlow.Steps[idx] = _activeFlow.Steps[idx] with { CanvasX = x, CanvasY = y };
                if (_selectedStep?.Id == nodeId) _selectedStep = _activeFlow.Steps[idx];
                MarkUnsaved();
            }
        }

        [JSInvokable]
        public void OnConnectionCreated(string sourceNodeId, string sourcePortId,
            string targetNodeId, string targetPortId)
        {
            if (_activeFlow is null || ReadOnly) return;

            // A duplicate is ignored only when all four ids match. The same two ports linked in
            // the opposite direction count as a new connection.
            var exists = _activeFlow.Connections.Any(c =>
                c.SourceStepId == sourceNodeId && c.SourcePortId == sourcePortId &&
                c.TargetStepId == targetNodeId && c.TargetPortId == targetPortId);
            if (exists) return;

            // Determine default mapping mode from source/target step types
            var sourceStep = _activeFlow.Steps.FirstOrDefault(s => s.Id == sourceNodeId);
            var targetStep = _activeFlow.Steps.FirstOrDefault(s => s.Id == targetNodeId);

            // If either step cannot be found, the connection is created with no mapping.
            ConnectionMappingConfig? mapping = null;
            if (sourceStep is not null && targetStep is not null)
            {
                // The default mapping depends on the source and target step types.
                // MappingMode.PassThrough leaves Mapping null, meaning the connection carries no
                // mapping config.
                var defaultMode = MappingEngine.GetDefaultMode(sourceStep.StepType, targetStep.StepType);
                if (defaultMode != MappingMode.PassThrough)
                    mapping = new ConnectionMappingConfig { Mode = defaultMode };
            }

            var conn = new DataFlowConnection
            {
                SourceStepId = sourceNodeId,
                SourcePortId = sourcePortId,
                TargetStepId = targetNodeId,
                TargetPortId = targetPortId,
                Mapping = mapping,
            };
            _activeFlow.Connections.Add(conn);
            MarkUnsaved();
            // The whole flow is pushed back so the canvas shows the connection as it is now
            // stored, including its default mapping.
            InvokeAsync(async () =>
            {
                await PushFlowToCanvas(_activeFlow);
                StateHasChanged();
            });
        }

        [JSInvokable]
        public void OnConnectionSelected(string connectionId)
        {
            _selectedStep = null;
            // An id with no match leaves nothing selected.
            _selectedConnection = _activeFlow?.Connections.FirstOrDefault(c => c.Id == connectionId);
            InvokeAsync(StateHasChanged);
        }

        [JSInvokable]
        public void OnConnectionDeleted(string connectionId)
        {
            if (_activeFlow is null || ReadOnly) return;
            // An id with no match removes nothing, but the flow is still marked unsaved and
            // redrawn.
            _activeFlow.Connections.RemoveAll(c => c.Id == connectionId);
            MarkUnsaved();
            InvokeAsync(async () =>
            {
                await PushFlowToCanvas(_activeFlow);
                StateHasChanged();
            });
        }

        // ========== Flow management ==========

        private async Task SelectFlow(DataFlowDefinition flow)
        {
            // Switching flows drops both selections and any discovered schema from the previous
            // flow, then validates the new flow before it is drawn.
            _activeFlow = flow;
            _selectedStep = null;
            _selectedConnection = null; _discoveredSchema = null;
            RunValidation();
            if (_jsModule is not null)
                await PushFlowToCanvas(flow);
        }

        private async Task NewFlowWithConfirm()
        {
            _fileMenuOpen = false;

            // The dialog appears only when there are unsaved changes and a flow is open. Its
            // action saves first and then creates the new flow. Otherwise the new flow is created
            // at once and the changes are not kept.
            if (_hasUnsavedChanges && _activeFlow is not null)
            {
                _confirmDialog = new ConfirmDialogState(
                    "Unsaved Changes",
                    $"Flow \"{_activeFlow.Name}\" has unsaved changes. Save before creating a new flow?",
                    "Save & Continue",
                    async () =>
                    {
                        await SaveCurrentFlow();
                        await NewFlow();
                    });
            }
            else
            {
                await NewFlow();
            }
        }

        private async Task NewFlow()
        {
            // The name comes from the current count: with three flows loaded, the new one is
            // called "Flow 4".
            var flow = new DataFlowDefinition
            {
                Name = $"Flow {_flows.Count + 1}",
                Steps = new List<DataFlowStep>(),
                Connections = new List<DataFlowConnection>(),
            };
            _flows.Add(flow);
            // The new empty flow counts as saved.
            _hasUnsavedChanges = false;
            await SelectFlow(flow);
        }

        private async Task AddStep(ConnectorType connectorType)
        {
            if (_activeFlow is null || ReadOnly) return;
            var order = _activeFlow.Steps.Count;
            // Default ports are built in Split mode. A Router added here gets one route per Out
            // port, each sharing that port's name and id.
            var ports = SyntheticFlowGenerator.CreateDefaultPorts(connectorType, RouterMode.Split);
            ConnectorConfig connector = connectorType switch
            {
                ConnectorType.Filter => new FilterConnectorConfig { Name = "Filter", Type = ConnectorType.Filter },
                ConnectorType.Router => new RouterConnectorConfig
                {
                    Name = "Router", Type = ConnectorType.Router,
                    Mode = RouterMode.Split,
                    Routes = ports.Where(p => p.Direction == PortDirection.Out)
                                  .Select(p => new RouterRoute { Name = p.Name, PortId = p.Id })
                                  .ToList()
                },
                _ => CreateDefaultConnector(connectorType, isSource: true),
            };
            // The connector config is attached to the first In port. If the port list has no In
            // port, the config is not stored anywhere.
            var inIdx = ports.FindIndex(p => p.Direction == PortDirection.In);
            if (inIdx >= 0) ports[inIdx] = ports[inIdx] with { Config = connector };

            // Steps are placed in a row by their count: the third step (order 2) goes at x = 100 +
            // 2 × 280 = 660, y = 120.
            var step = new DataFlowStep
            {
                Name = GetConnectorLabel(connectorType) + " Step",
                Order = order,
                Ports = ports,
                CanvasX = 100 + order * 280,
                CanvasY = 120,
            };
            _activeFlow.Steps.Add(step);
            MarkUnsaved();
            await PushFlowToCanvas(_activeFlow);
        }

        private async Task AddRouterStep(RouterMode mode)
        {
            if (_activeFlow is null || ReadOnly) return;
            var order = _activeFlow.Steps.Count;
            var ports = SyntheticFlowGenerator.CreateDefaultPorts(ConnectorType.Router, mode);
            var outputPorts = ports.Where(p => p.Direction == PortDirection.Out).ToList();
            // Split routers get one route per output port. Merge routers start with no routes.
            var routes = mode == RouterMode.Split
                ? outputPorts.Select((p, i) => new RouterRoute { Name = p.Name, PortId = p.Id }).ToList()
                : new List<RouterRoute>();
            var config = new RouterConnectorConfig
            {
                Name = mode == RouterMode.Split ? "Split Router" : "Merge Router",
                Type = ConnectorType.Router,
                Mode = mode,
                Routes = routes,
            };
            var inIdx = ports.FindIndex(p => p.Direction == PortDirection.In);
            if (inIdx >= 0) ports[inIdx] = ports[inIdx] with { Config = config };

            var step = new DataFlowStep
            {
                Name = mode == RouterMode.Split ? "Split Router" : "Merge Router",
                Order = order,
                Ports = ports,
                CanvasX = 100 + order * 280,
                CanvasY = 120,
            };
            _activeFlow.Steps.Add(step);
            MarkUnsaved();
            await PushFlowToCanvas(_activeFlow);
        }

        /// <summary>
        /// isSource chooses between source and target names, and for databases between Query and
        /// TableWrite. Webhook and Kafka ignore it, and unlisted types fall back to a file
        /// connector named "Connector".
        /// </summary>
        private ConnectorConfig CreateDefaultConnector(ConnectorType type, bool isSource)
        {
            return type switch
            {
                ConnectorType.Email => new EmailConnectorConfig { Name = isSource ? "Email Source" : "Email Target", Type = ConnectorType.Email },
                ConnectorType.File => new FileConnectorConfig { Name = isSource ? "File Source" : "File Target", Type = ConnectorType.File },
                ConnectorType.FtpSftp => new FtpSftpConnectorConfig { Name = isSource ? "FTP/SFTP Source" : "FTP/SFTP Target", Type = ConnectorType.FtpSftp },
                ConnectorType.Database => new DatabaseConnectorConfig { Name = isSource ? "DB Source" : "DB Target", Type = ConnectorType.Database,
                    OperationMode = isSource ? DatabaseOperationMode.Query : DatabaseOperationMode.TableWrite },
                ConnectorType.Api => new ApiConnectorConfig { Name = isSource ? "API Source" : "API Target", Type = ConnectorType.Api },
                ConnectorType.Webhook => new WebhookConnectorConfig { Name = "Webhook", Type = ConnectorType.Webhook },
                ConnectorType.Kafka => new KafkaConnectorConfig { Name = "Kafka Consumer", Type = ConnectorType.Kafka },
                ConnectorType.AzureEventHub => new AzureEventHubConnectorConfig { Name = isSource ? "EventHub Source" : "EventHub Target", Type = ConnectorType.AzureEventHub },
                ConnectorType.AzureFunction => new AzureFunctionConnectorConfig { Name = isSource ? "Function Trigger" : "Function Output", Type = ConnectorType.AzureFunction },
                _ => new FileConnectorConfig { Name = "Connector", Type = ConnectorType.File },
            };
        }

        /// <summary>
        /// Rebuilds the selected router's ports and config for the new mode. The step keeps its
        /// name, but the config name is reset to "Router".
        /// </summary>
        private async Task OnRouterModeChanged(RouterMode newMode)
        {
            if (_selectedStep is null || _activeFlow is null || ReadOnly) return;
            var stepIdx = _activeFlow.Steps.FindIndex(s => s.Id == _selectedStep.Id);
            if (stepIdx < 0) return;

            var ports = SyntheticFlowGenerator.CreateDefaultPorts(ConnectorType.Router, newMode);
            var outputPorts = ports.Where(p => p.Direction == PortDirection.Out).ToList();
            var routes = newMode == RouterMode.Split
                ? outputPorts.Select((p, i) => new RouterRoute { Name = p.Name, PortId = p.Id }).ToList()
                : new List<RouterRoute>();
            var config = new RouterConnectorConfig
            {
                Name = "Router",
                Type = ConnectorType.Router,
                Mode = newMode,
                Routes = routes,
            };
            var inIdx = ports.FindIndex(p => p.Direction == PortDirection.In);
            if (inIdx >= 0) ports[inIdx] = ports[inIdx] with { Config = config };

            // Every connection that uses any of the step's old port ids, at either end, is removed
            // before the ports are replaced. Changing the mode therefore always clears the step's
            // wiring.
            var oldPortIds = _selectedStep.Ports.Select(p => p.Id).ToHashSet();
            _activeFlow.Connections.RemoveAll(c =>
                oldPortIds.Contains(c.SourcePortId) || oldPortIds.Contains(c.TargetPortId));

            _activeFlow.Steps[stepIdx] = _activeFlow.Steps[stepIdx] with { Ports = ports };
            // The selection is pointed at the replacement record so the panel shows the new ports.
            _selectedStep = _activeFlow.Steps[stepIdx];
            MarkUnsaved();
            await PushFlowToCanvas(_activeFlow);
        }

        private void ConfirmDeleteSelectedStep()
        {
            if (_activeFlow is null || _selectedStep is null || ReadOnly) return;
            // Nothing is deleted here; deletion happens only if the dialog's action runs.
            _confirmDialog = new ConfirmDialogState(
                "Delete Step",
                $"Are you sure you want to delete \"{_selectedStep.Name}\"? This will also remove all connections to this step.",
                "Delete",
                async () => await DeleteSelectedStep());
        }

        private async Task DeleteSelectedStep()
        {
            // The guards are checked again because the dialog's action runs later, when the flow,
            // the selection or ReadOnly may have changed. Connections at either end of the step
            // are removed before the step itself.
            if (_activeFlow is null || _selectedStep is null || ReadOnly) return;
            _activeFlow.Connections.RemoveAll(c =>
                c.SourceStepId == _selectedStep.Id || c.TargetStepId == _selectedStep.Id);
            _activeFlow.Steps.Remove(_selectedStep);
            _selectedStep = null;
            MarkUnsaved();
            await PushFlowToCanvas(_activeFlow);
        }

        /// <summary>
        /// Unlike OnNodeSelected, this leaves the port-test state as it is and triggers no render.
        /// </summary>
        private void DeselectStep()
        {
            _selectedStep = null;
            _selectedConnection = null;
        }
    }
}
