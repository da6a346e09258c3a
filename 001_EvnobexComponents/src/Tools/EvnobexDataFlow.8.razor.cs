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
    // ── Connector property editors ──

    private RenderFragment RenderConnectorProperties(ConnectorConfig config) => builder =>
    {
        // One counter is shared by every element and helper below, so sequence numbers follow the
        // order of calls; adding, removing or reordering a field changes the numbers of every
        // element after it, which Blazor's diff then treats as different nodes.
        int seq = 0;

        // ── Property field helpers ──

        void RenderPropTextField(string label, string value)
        {
            // Local helpers write into the outer builder and advance the same seq counter, so they
            // must be called inside this fragment and in a fixed order relative to the inline
            // selects.
            builder.OpenElement(seq++, "div");
            builder.AddAttribute(seq++, "class", "evnobex-df-prop-group");
            builder.OpenElement(seq++, "label"); builder.AddContent(seq++, label); builder.CloseElement();
            builder.OpenElement(seq++, "input");
            builder.AddAttribute(seq++, "type", "text");
            builder.AddAttribute(seq++, "value", value);
            // ReadOnly only sets the attribute on the input; no change handler is attached, so
            // edits typed here are not written back to the config.
            builder.AddAttribute(seq++, "readonly", ReadOnly);
            builder.CloseElement();
            builder.CloseElement();
        }

        // Same markup as the text field but with type "password"; the value is still placed in the
        // rendered attribute.
        void RenderPropPasswordField(string label, string value)
        {
            builder.OpenElement(seq++, "div");
            builder.AddAttribute(seq++, "class", "evnobex-df-prop-group");
            builder.OpenElement(seq++, "label"); builder.AddContent(seq++, label); builder.CloseElement();
            builder.OpenElement(seq++, "input");
            builder.AddAttribute(seq++, "type", "password");
            builder.AddAttribute(seq++, "value", value);
            builder.AddAttribute(seq++, "readonly", ReadOnly);
            builder.CloseElement();
            builder.CloseElement();
        }

        // Renders the value as textarea content rather than a value attribute, so multi-line text
        // keeps its line breaks.
        void RenderPropDisplayField(string label, string value)
        {
            builder.OpenElement(seq++, "div");
            builder.AddAttribute(seq++, "class", "evnobex-df-prop-group");
            builder.OpenElement(seq++, "label"); builder.AddContent(seq++, label); builder.CloseElement();
            builder.OpenElement(seq++, "textarea");
            builder.AddAttribute(seq++, "readonly", ReadOnly);
            builder.AddContent(seq++, value);
            builder.CloseElement();
            builder.CloseElement();
        }

        // The type tests decide which editor is shown; a config type not matched here, other than
        // null, renders nothing.
        if (config is FileConnectorConfig fileConfig)
        {
            RenderPropTextField("Path", fileConfig.Path);

            // Pattern is optional, so its row is left out when it is null or empty.
            if (!string.IsNullOrEmpty(fileConfig.Pattern))
            {
                RenderPropTextField("Pattern", fileConfig.Pattern);
            }

            builder.OpenElement(seq++, "div");
            builder.AddAttribute(seq++, "class", "evnobex-df-prop-group");
            builder.OpenElement(seq++, "label"); builder.AddContent(seq++, "Access Type"); builder.CloseElement();
            builder.OpenElement(seq++, "select");
            // Selects use "disabled" because the readonly attribute has no effect on a select
            // element.
            builder.AddAttribute(seq++, "disabled", ReadOnly);
            builder.AddAttribute(seq++, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => {
                // Options carry the enum member name as their value, so parsing it back by name
                // always succeeds for a listed option; anything else is ignored and the config
                // stays unchanged.
                if (Enum.TryParse<QualaRix.DataFlow.FileAccessType>(e.Value?.ToString(), out var accessType)) {
                    // The handler re-checks the captured config's type before the "with" copy; if
                    // the pattern fails, the same config is passed on unchanged.
                    var cfg = config is FileConnectorConfig current ? current with { AccessType = accessType } : config;
                    UpdateConnectorConfig(cfg);
                }
            }));
            foreach (QualaRix.DataFlow.FileAccessType v in Enum.GetValues<QualaRix.DataFlow.FileAccessType>())
            {
                builder.OpenElement(seq++, "option");
                builder.AddAttribute(seq++, "value", v.ToString());
                // The selected flag is recomputed on each render from the current config, so the
                // shown option follows the stored value rather than the last click.
                builder.AddAttribute(seq++, "selected", fileConfig.AccessType == v);
                builder.AddContent(seq++, v.ToString());
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            if (fileConfig.Path.Contains("sftp://") || fileConfig.Path.Contains("ssh://") || fileConfig.Path.Contains("ftp://"))
            {
                builder.OpenElement(seq++, "div");
                builder.AddAttribute(seq++, "class", "evnobex-df-prop-group");
                builder.OpenElement(seq++, "label"); builder.AddContent(seq++, "SSH Auth"); builder.CloseElement();
                builder.OpenElement(seq++, "select");
                builder.AddAttribute(seq++, "disabled", ReadOnly);
                builder.AddAttribute(seq++, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => {
                    if (Enum.TryParse<QualaRix.DataFlow.SshAuthMethod>(e.Value?.ToString(), out var auth)) {
                        var cfg = config is FileConnectorConfig current ? current with { SshAuth = auth } : config;
                        UpdateConnectorConfig(cfg);
                    }
                }));
                foreach (QualaRix.DataFlow.SshAuthMethod v in Enum.GetValues<QualaRix.DataFlow.SshAuthMethod>())
                {
                    builder.OpenElement(seq++, "option");
                    builder.AddAttribute(seq++, "value", v.ToString());
                    builder.AddAttribute(seq++, "selected", fileConfig.SshAuth == v);
                    builder.AddContent(seq++, v.ToString());
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        else if (config is DatabaseConnectorConfig dbConfig)
        {
            // Provider
            builder.OpenElement(seq++, "div");
            builder.AddAttribute(seq++, "class", "evnobex-df-prop-group");
            builder.OpenElement(seq++, "label"); builder.AddContent(seq++, "Provider"); builder.CloseElement();
            builder.OpenElement(seq++, "select");
            builder.AddAttribute(seq++, "disabled", ReadOnly);
            builder.AddAttribute(seq++, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => {
                // Changing the provider also replaces the connection string with that provider's
                // template, discarding whatever string was entered before.
                if (Enum.TryParse<DatabaseProvider>(e.Value?.ToString(), out var provider)) {
                    var cfg = config is DatabaseConnectorConfig current
                        ? current with { Provider = provider, ConnectionString = DatabaseProviderInfo.GetMeta(provider).ConnectionTemplate }
                        : config;
                    UpdateConnectorConfig(cfg);
                }
            }));
            foreach (DatabaseProvider v in Enum.GetValues<DatabaseProvider>())
            {
                builder.OpenElement(seq++, "option");
                builder.AddAttribute(seq++, "value", v.ToString());
                builder.AddAttribute(seq++, "selected", dbConfig.Provider == v);
                // Options show the provider's label but still post the enum name as value, which
                // is what TryParse expects.
                builder.AddContent(seq++, DatabaseProviderInfo.GetMeta(v).Label);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // Connection String (always shown — it's the database address)
            RenderPropTextField("Connection String", dbConfig.ConnectionString);

            // Operation Mode
            builder.OpenElement(seq++, "div");
            builder.AddAttribute(seq++, "class", "evnobex-df-prop-group");
            builder.OpenElement(seq++, "label"); builder.AddContent(seq++, "Operation"); builder.CloseElement();
            builder.OpenElement(seq++, "select");
            builder.AddAttribute(seq++, "disabled", ReadOnly);
            builder.AddAttribute(seq++, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => {
                if (Enum.TryParse<DatabaseOperationMode>(e.Value?.ToString(), out var mode)) {
                    var cfg = config is DatabaseConnectorConfig current ? current with { OperationMode = mode } : config;
                    UpdateConnectorConfig(cfg);
                }
            }));
            foreach (DatabaseOperationMode v in Enum.GetValues<DatabaseOperationMode>())
            {
                builder.OpenElement(seq++, "option");
                builder.AddAttribute(seq++, "value", v.ToString());
                builder.AddAttribute(seq++, "selected", dbConfig.OperationMode == v);
                builder.AddContent(seq++, v.ToString());
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // Write Mode
            builder.OpenElement(seq++, "div");
            builder.AddAttribute(seq++, "class", "evnobex-df-prop-group");
            builder.OpenElement(seq++, "label"); builder.AddContent(seq++, "Write Mode"); builder.CloseElement();
            builder.OpenElement(seq++, "select");
            builder.AddAttribute(seq++, "disabled", ReadOnly);
            builder.AddAttribute(seq++, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => {
                if (Enum.TryParse<DatabaseWriteMode>(e.Value?.ToString(), out var mode)) {
                    var cfg = config is DatabaseConnectorConfig current ? current with { WriteMode = mode } : config;
                    UpdateConnectorConfig(cfg);
                }
            }));
            foreach (DatabaseWriteMode v in Enum.GetValues<DatabaseWriteMode>())
            {
                builder.OpenElement(seq++, "option");
                builder.AddAttribute(seq++, "value", v.ToString());
                builder.AddAttribute(seq++, "selected", dbConfig.WriteMode == v);
                builder.AddContent(seq++, v.ToString());
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (config is EmailConnectorConfig emailConfig)
        {
            // Email provider selection
            builder.OpenElement(seq++, "div");
            builder.AddAttribute(seq++, "class", "evnobex-df-prop-group");
            builder.OpenElement(seq++, "label"); builder.AddContent(seq++, "Email Provider"); builder.CloseElement();
            builder.OpenElement(seq++, "select");
            builder.AddAttribute(seq++, "disabled", ReadOnly);
            builder.AddAttribute(seq++, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs ev) => {
                // An unparseable value leaves the config untouched.
                if (!Enum.TryParse<EmailProvider>(ev.Value?.ToString(), out var provider)) return;

                var preset = EmailProviderPresets.Get(provider);

                // A known provider with a preset overwrites auth, IMAP and SMTP host, port and
                // security settings in one step; Unknown or a null preset keeps the current hosts
                // and ports.
                if (preset != null && provider != EmailProvider.Unknown)
                {
                    var cfg = emailConfig with
                    {
                        Provider = provider,
                        AuthMethod = preset.DefaultAuth,
                        Host = preset.ImapHost,
                        Port = preset.ImapPort,
                        UseSsl = preset.ImapUseSsl,
                        SmtpHost = preset.SmtpHost,
                        SmtpPort = preset.SmtpPort,
                        UseTls = preset.SmtpUseTls
                    };
                    UpdateConnectorConfig(cfg);
                    return;
                }

                // Without a preset only the provider is changed, and auth is reset to Password.
                var fallback = emailConfig with { Provider = provider, AuthMethod = EmailAuthMethod.Password };
                UpdateConnectorConfig(fallback);
            }));
            foreach (EmailProvider v in Enum.GetValues<EmailProvider>())
            {
                builder.OpenElement(seq++, "option");
                builder.AddAttribute(seq++, "value", v.ToString());
                builder.AddAttribute(seq++, "selected", emailConfig.Provider == v);
                // Get is dereferenced without a null check here, so every EmailProvider value must
                // have a preset for the list to render.
                builder.AddContent(seq++, EmailProviderPresets.Get(v).Name);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // Auth Method
            builder.OpenElement(seq++, "div");
            builder.AddAttribute(seq++, "class", "evnobex-df-prop-group");
            builder.OpenElement(seq++, "label"); builder.AddContent(seq++, "Auth Method"); builder.CloseElement();
            builder.OpenElement(seq++, "select");
            builder.AddAttribute(seq++, "disabled", ReadOnly);
            builder.AddAttribute(seq++, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => {
                if (Enum.TryParse<EmailAuthMethod>(e.Value?.ToString(), out var auth)) {
                    var cfg = emailConfig with { AuthMethod = auth };
                    UpdateConnectorConfig(cfg);
                }
            }));
            foreach (EmailAuthMethod v in Enum.GetValues<EmailAuthMethod>())
            {
                builder.OpenElement(seq++, "option");
                builder.AddAttribute(seq++, "value", v.ToString());
                builder.AddAttribute(seq++, "selected", emailConfig.AuthMethod == v);
                builder.AddContent(seq++, v.ToString());
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // IMAP Host
            RenderPropTextField("IMAP Host", emailConfig.Host);
            // IMAP Port
            RenderPropTextField("IMAP Port", emailConfig.Port.ToString());
            // SMTP Host
            RenderPropTextField("SMTP Host", emailConfig.SmtpHost ?? "");
            // SMTP Port
            RenderPropTextField("SMTP Port", emailConfig.SmtpPort?.ToString() ?? "");
            // Username
            RenderPropTextField("Username", emailConfig.Username ?? "");
            // Password
            if (!string.IsNullOrEmpty(emailConfig.Password))
                RenderPropPasswordField("Password", emailConfig.Password);
        }
        else if (config is ApiConnectorConfig apiConfig)
        {
            // HTTP Method
            builder.OpenElement(seq++, "div");
            builder.AddAttribute(seq++, "class", "evnobex-df-prop-group");
            builder.OpenElement(seq++, "label"); builder.AddContent(seq++, "HTTP Method"); builder.CloseElement();
            builder.OpenElement(seq++, "select");
            builder.AddAttribute(seq++, "disabled", ReadOnly);
            builder.AddAttribute(seq++, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs ev) => {
                // A null value falls back to "GET"; the string is stored as given, without
                // checking it against the listed methods.
                var cfg = apiConfig with { HttpMethod = ev.Value?.ToString() ?? "GET" };
                UpdateConnectorConfig(cfg);
            }));
            foreach (var m in new[] { "GET", "POST", "PUT", "PATCH", "DELETE", "HEAD", "OPTIONS" })
            {
                builder.OpenElement(seq++, "option");
                builder.AddAttribute(seq++, "value", m);
                builder.AddAttribute(seq++, "selected", apiConfig.HttpMethod == m);
                builder.AddContent(seq++, m);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // Auth Type
            builder.OpenElement(seq++, "div");
            builder.AddAttribute(seq++, "class", "evnobex-df-prop-group");
            builder.OpenElement(seq++, "label"); builder.AddContent(seq++, "Auth Type"); builder.CloseElement();
            builder.OpenElement(seq++, "select");
            builder.AddAttribute(seq++, "disabled", ReadOnly);
            builder.AddAttribute(seq++, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs ev) => {
                if (Enum.TryParse<ApiAuthType>(ev.Value?.ToString(), out var auth)) {
                    var cfg = apiConfig with { AuthType = auth };
                    UpdateConnectorConfig(cfg);
                }
            }));
            foreach (ApiAuthType v in Enum.GetValues<ApiAuthType>())
            {
                builder.OpenElement(seq++, "option");
                builder.AddAttribute(seq++, "value", v.ToString());
                builder.AddAttribute(seq++, "selected", apiConfig.AuthType == v);
                builder.AddContent(seq++, v.ToString());
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // OAuth Grant Type (only for OAuth2)
            if (apiConfig.AuthType == ApiAuthType.OAuth2)
            {
                builder.OpenElement(seq++, "div");
                builder.AddAttribute(seq++, "class", "evnobex-df-prop-group");
                builder.OpenElement(seq++, "label"); builder.AddContent(seq++, "Grant Type"); builder.CloseElement();
                builder.OpenElement(seq++, "select");
                builder.AddAttribute(seq++, "disabled", ReadOnly);
                builder.AddAttribute(seq++, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs ev) => {
                    var cfg = apiConfig with { AuthGrantType = ev.Value?.ToString() };
                    UpdateConnectorConfig(cfg);
                }));
                // An unset grant type is shown as client_credentials, but nothing is written to
                // the config until the user changes the selection.
                foreach (var g in new[] { "client_credentials", "authorization_code", "password" })
                {
                    builder.OpenElement(seq++, "option");
                    builder.AddAttribute(seq++, "value", g);
                    builder.AddAttribute(seq++, "selected", (apiConfig.AuthGrantType ?? "client_credentials") == g);
                    builder.AddContent(seq++, g);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            // Token URL (for OAuth2)
            if (apiConfig.AuthType == ApiAuthType.OAuth2 && !string.IsNullOrEmpty(apiConfig.TokenUrl))
            {
                RenderPropTextField("Token URL", apiConfig.TokenUrl);
            }

            // WebSocket Subscriptions
            if (apiConfig.WebSocketSubscriptions?.Any() == true)
            {
                builder.OpenElement(seq++, "div");
                builder.AddAttribute(seq++, "class", "evnobex-df-prop-group");
                builder.OpenElement(seq++, "label"); builder.AddContent(seq++, $"Subscriptions ({apiConfig.WebSocketSubscriptions.Count})"); builder.CloseElement();
                builder.OpenElement(seq++, "textarea");
                builder.AddAttribute(seq++, "readonly", ReadOnly);
                builder.AddAttribute(seq++, "rows", "3");
                // One line per subscription, as "EventName: DataPath".
                builder.AddContent(seq++, string.Join("\n", apiConfig.WebSocketSubscriptions.Select(s => $"{s.EventName}: {s.DataPath}")));
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        else if (config is null)
        {
            // Router Mode
            builder.OpenElement(seq++, "div");
            builder.AddAttribute(seq++, "class", "evnobex-df-prop-group");
            builder.OpenElement(seq++, "label"); builder.AddContent(seq++, "Router Mode"); builder.CloseElement();
            builder.OpenElement(seq++, "select");
            builder.AddAttribute(seq++, "disabled", ReadOnly);
            builder.AddAttribute(seq++, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => {
                if (Enum.TryParse<RouterMode>(e.Value?.ToString(), out var mode)) {
                    // Router mode changes go through OnRouterModeChanged instead of
                    // UpdateConnectorConfig, since there is no connector config to copy.
                    OnRouterModeChanged(mode);
                }
            }));
            foreach (RouterMode v in Enum.GetValues<RouterMode>())
            {
                builder.OpenElement(seq++, "option");
                builder.AddAttribute(seq++, "value", v.ToString());
                builder.AddAttribute(seq++, "selected", _selectedStep?.RouterMode == v);
                builder.AddContent(seq++, v.ToString());
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // Mode description
            RenderPropDisplayField("Description", _selectedStep?.ModeDescription ?? "");
        }
    };

    // ── Schema discovery ──

    private async Task DiscoverSchemaAsync()
    {
        // Discovery needs both a selected connection and an active flow; without them the busy
        // flag is never set.
        if (_selectedConnection == null || _activeFlow == null) return;

        _isDiscoveringSchema = true;
        // Any earlier schema is cleared first, so a failed discovery leaves nothing rather than a
        // stale result.
        _discoveredSchema = null;

        var sourceStep = _activeFlow.Steps.FirstOrDefault(s => s.Id == _selectedConnection.SourceStepId);
        // The busy flag must be reset on this early return or the UI would stay in the discovering
        // state.
        if (sourceStep == null)
        {
            _isDiscoveringSchema = false;
            return;
        }

        if (UseSandboxData)
        {
            // Sandbox mode fakes latency and returns a fixed five-field schema named after the
            // source step.
            await Task.Delay(600);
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

        // When disconnected, discovery ends quietly with no schema and no message.
        if (_hubConnection?.State == HubConnectionState.Connected)
        {
            try
            {
                // Any hub error is swallowed, leaving the schema null; the flag is still reset
                // below.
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

        // The flag is set before the sandbox check, so sandbox mode leaves the flow marked as
        // executing until it is cancelled.
        _isExecuting = true;

        if (UseSandboxData) return;

        if (_hubConnection?.State == HubConnectionState.Connected)
        {
            // Only the request is sent here; nothing in this method clears _isExecuting after it
            // completes.
            await _hubConnection.InvokeAsync("ExecuteFlow", _activeFlow.Id);
        }
    }

    private async Task CancelFlowAsync()
    {
        // The flag is cleared before the hub call, so the UI stops showing execution even if the
        // cancel request fails or there is no connection.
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
        // Clearing the previous result lets the view tell a test in progress from a finished one.
        _testConnectionResult = null;

        if (UseSandboxData)
        {
            await Task.Delay(800);
            _testConnectionSuccess = true;
            _testConnectionResult = "Connection successful (sandbox)";
            _isTestingConnection = false;
            return;
        }

        if (_hubConnection?.State == HubConnectionState.Connected && Services?.Count > 0)
        {
            // The first enabled service's domain is used; if none is enabled the domain is an
            // empty string.
            var domain = Services.FirstOrDefault(s => s.IsEnabled)?.Domain ?? "";
            // The inbound config is preferred, with the outbound one as fallback.
            var connectorConfig = _selectedStep.InConfig ?? _selectedStep.OutConfig;
            if (connectorConfig != null)
            {
                await _hubConnection.InvokeAsync("TestConnection", domain, connectorConfig);
                // Returns with _isTestingConnection still true; the result must arrive by another
                // path to end the test.
                return;
            }
        }

        _testConnectionSuccess = false;
        _testConnectionResult = "No hub connection or service available";
        _isTestingConnection = false;
    }

    private async Task TestPortAsync(StepPort port)
    {
        if (_selectedStep == null) return;

        _testingPortId = port.Id;
        // Dropping the old result for this port lets the view show it as pending while
        // _testingPortId is set.
        _portTestResults.Remove(port.Id);

        if (UseSandboxData)
        {
            await Task.Delay(600);
            // In sandbox mode every port passes except error-direction ports, which report a
            // simulated failure.
            var success = port.Direction != PortDirection.Error;
            _portTestResults[port.Id] = (success, success ? $"{port.Direction} port OK" : "Error port (simulated failure)");
            _testingPortId = null;
            return;
        }

        var portConfig = port.Config;
        if (portConfig != null && _hubConnection?.State == HubConnectionState.Connected && Services?.Count > 0)
        {
            var domain = Services.FirstOrDefault(s => s.IsEnabled)?.Domain ?? "";
            // The test request is sent before the result handler is registered below, so a reply
            // that arrives in between is not seen by that handler.
            await _hubConnection.InvokeAsync("TestConnection", domain, portConfig);

            IDisposable? subscription = null;
            subscription = _hubConnection.On<bool, string>("ReceiveTestConnectionResult", (success, message) =>
            {
                // The handler removes itself after the first reply so each test consumes a single
                // result; the variable is assigned before any reply can run it, hence the
                // null-conditional call.
                subscription?.Dispose();
                _portTestResults[port.Id] = (success, message);
                _testingPortId = null;
                // The hub callback does not run on the renderer's context, so the re-render is
                // marshalled through InvokeAsync.
                InvokeAsync(StateHasChanged);
            });
            return;
        }

        // Reached when the port has no config, the hub is not connected, or there are no services.
        _portTestResults[port.Id] = (false, "No hub connection available");
        _testingPortId = null;
    }
}
