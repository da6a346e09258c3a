/*
 * Sends the data-flow editor's requests to a SignalR hub: schema discovery for the selected
 * connection's source step, running and cancelling a flow, and connection or port tests. Each
 * request checks UseSandboxData first and, when it is set, fakes a result after a short delay
 * without calling the hub. Busy flags and result fields are set at the start and cleared on most
 * exit paths. Hub calls are made only while the connection state is Connected.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System.Linq;
using QualaRix.DataFlow;

namespace Evnobex.Components.Tools;

public partial class EvnobexDataFlow
{
    // ── Schema discovery ──

    private async Task DiscoverSchemaAsync()
    {
        // Nothing is reset when either is missing, so a schema from an earlier lookup stays in
        // place.
        if (_selectedConnection == null || _activeFlow == null) return;

        _isDiscoveringSchema = true;
        // Clearing the old schema first means a skipped or failed lookup ends with null, not with
        // the schema of another connection.
        _discoveredSchema = null;

        var sourceStep = _activeFlow.Steps.FirstOrDefault(s => s.Id == _selectedConnection.SourceStepId);
        // A connection whose source step id matches no step in the flow ends discovery with no
        // schema.
        if (sourceStep == null)
        {
            _isDiscoveringSchema = false;
            return;
        }

        if (UseSandboxData)
        {
            await Task.Delay(600);
            // The sandbox schema is a fixed five-field list named after the source step and
            // stamped with the current UTC time.
            _discoveredSchema = new ConnectorSchema(sourceStep.Name, new List<SchemaField>
            {
                new SchemaField("id", "integer", false, true),
                new SchemaField("name", "varchar", false, false),
                new SchemaField("email", "varchar", true, false),
                new SchemaField("amount", "decimal", true, false),
                new SchemaField("created_at", "timestamp", false, false)
            }, DateTime.UtcNow);
            _isDiscoveringSchema = false;
            return;
        }

        if (_hubConnection?.State == HubConnectionState.Connected)
        {
            try
            {
                // If this call throws, _discoveredSchema stays null and the flag is still cleared
                // below; a disconnected hub also leaves it null.
                _discoveredSchema = await _hubConnection.InvokeAsync<ConnectorSchema>("DiscoverSchema", _activeFlow.Id, sourceStep.Id);
            }
            catch
            {
            }
        }

        _isDiscoveringSchema = false;
    }

    // ── Flow execution ──

    private async Task ExecuteFlowAsync()
    {
        if (_activeFlow == null) return;

        // The flag is set before the sandbox check. In both modes it is cleared when a finished
        // status for the flow arrives (ApplySnapshot) or when the flow is cancelled.
        _isExecuting = true;

        if (UseSandboxData) return;

        if (_hubConnection?.State == HubConnectionState.Connected)
        {
            // Only the request is sent here; the hub's status messages end the run.
            await _hubConnection.InvokeAsync("ExecuteFlow", _activeFlow.Id);
        }
    }

    private async Task CancelFlowAsync()
    {
        // The flag is cleared before the hub call, so the run stops showing as active even when
        // the hub is unreachable or no flow is open.
        _isExecuting = false;

        if (_hubConnection?.State == HubConnectionState.Connected && _activeFlow != null)
        {
            await _hubConnection.InvokeAsync("CancelFlow", _activeFlow.Id);
        }
    }

    // ── Connection tests ──

    private async Task TestConnectionAsync()
    {
        if (_selectedStep == null) return;

        _isTestingConnection = true;
        _testConnectionResult = null;

        if (UseSandboxData)
        {
            await Task.Delay(800);
            _testConnectionSuccess = true;
            _testConnectionResult = "Connection successful (sandbox)";
            _isTestingConnection = false;
            return;
        }

        // The test uses the domain of the first enabled service, or an empty domain when none is
        // enabled.
        if (_hubConnection?.State == HubConnectionState.Connected && Services?.Count > 0)
        {
            var domain = Services.FirstOrDefault(s => s.IsEnabled)?.Domain ?? "";
            // The step's input config is used first; the output config is used only when there is
            // no input config.
            var connectorConfig = _selectedStep.InConfig ?? _selectedStep.OutConfig;
            if (connectorConfig != null)
            {
                await _hubConnection.InvokeAsync("TestConnection", domain, connectorConfig);
                // After this return, _isTestingConnection stays true and _testConnectionResult
                // stays null; this method sets neither after the hub call.
                return;
            }
        }

        // Reached when the hub is not connected, no services are listed, or the step has neither
        // config.
        _testConnectionSuccess = false;
        _testConnectionResult = "No hub connection or service available";
        _isTestingConnection = false;
    }

    private async Task TestPortAsync(StepPort port)
    {
        if (_selectedStep == null) return;

        _testingPortId = port.Id;
        // Removing the old result keeps a stale outcome from showing while the new test runs.
        _portTestResults.Remove(port.Id);

        if (UseSandboxData)
        {
            await Task.Delay(600);
            // In sandbox mode every port that is not an Error port passes with "{Direction} port
            // OK", and Error ports always fail.
            var success = port.Direction != PortDirection.Error;
            _portTestResults[port.Id] = (success, success ? $"{port.Direction} port OK" : "Error port (simulated failure)");
            _testingPortId = null;
            return;
        }

        var portConfig = port.Config;
        if (portConfig != null && _hubConnection?.State == HubConnectionState.Connected && Services?.Count > 0)
        {
            var domain = Services.FirstOrDefault(s => s.IsEnabled)?.Domain ?? "";

            IDisposable? subscription = null;
            // The subscription is declared before it is assigned so the handler can dispose it,
            // which makes the handler record one reply and then stop listening.
            subscription = _hubConnection.On<bool, string>("ReceiveTestConnectionResult", (success, message) =>
            {
                subscription?.Dispose();
                _portTestResults[port.Id] = (success, message);
                _testingPortId = null;
                InvokeAsync(StateHasChanged);
            });
            // The handler is registered first, so a quick reply is not missed.
            await _hubConnection.InvokeAsync("TestConnection", domain, portConfig);
            return;
        }

        // A port without config, a disconnected hub or an empty service list all give this same
        // failure.
        _portTestResults[port.Id] = (false, "No hub connection available");
        _testingPortId = null;
    }
}
