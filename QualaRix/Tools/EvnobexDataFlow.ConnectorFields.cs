/*
 * Builds the editable connector settings form for one port and turns each edit into a new config
 * record. RenderConnectorProps makes a fresh SelectionContentRenderer holding the component, the
 * config as rendered and the port direction. Its field helpers emit labelled inputs whose change
 * handlers pass the label and the typed text to WithField, which maps the label onto a property of
 * the concrete config type. Select-style settings go through small handlers that parse the posted
 * value as an enum. Every path builds a copy with a with-expression and hands it to the
 * component's UpdateConnectorConfig, and the captured config itself is never changed.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using DataFlow = QualaRix.DataFlow;

namespace Evnobex.Components.Tools;

public partial class EvnobexDataFlow : ComponentBase
{
    /// <summary>
    /// Connector settings editor for one port config; every edit goes back through
    /// <see cref="UpdateConnectorConfig"/>.
    /// </summary>
    private RenderFragment RenderConnectorProps(DataFlow.ConnectorConfig config, DataFlow.PortDirection portDirection = DataFlow.PortDirection.In) =>
        builder => new SelectionContentRenderer(this, config, portDirection).RenderSelectionContent(builder);

    private sealed partial class SelectionContentRenderer
    {
        /// <summary>
        /// The owning component; it receives the event callbacks and every UpdateConnectorConfig
        /// call.
        /// </summary>
        private readonly EvnobexDataFlow component;
        /// <summary>
        /// The config as it was when this renderer was built; each edit starts from this value and
        /// replaces one property on a copy.
        /// </summary>
        private readonly DataFlow.ConnectorConfig config;
        /// <summary>
        /// Which side of the step the port is on; RenderConnectorProps passes In unless it is told
        /// otherwise.
        /// </summary>
        private readonly DataFlow.PortDirection portDirection;

        internal SelectionContentRenderer(EvnobexDataFlow component, DataFlow.ConnectorConfig config, DataFlow.PortDirection portDirection)
        {
            this.component = component;
            this.config = config;
            this.portDirection = portDirection;
        }

        /// <summary>The builder and the running sequence number shared by the field helpers.</summary>
        private struct RenderScope
        {
            /// <summary>
            /// The scope is a struct passed by ref, so every helper writes to the same builder and
            /// its seq increments are seen by the caller; passed by value, the next helper would
            /// reuse the same sequence numbers.
            /// </summary>
            public RenderTreeBuilder builder;
            public int seq;
        }

        private void AddField(string label, string value, ref RenderScope scope) =>
            AddInput(label, value, "input", "text", ref scope);

        /// <summary>
        /// Same as AddField but with type password, so the browser masks the characters; the value
        /// is still placed in the value attribute.
        /// </summary>
        private void AddSecretField(string label, string value, ref RenderScope scope) =>
            AddInput(label, value, "input", "password", ref scope);

        /// <summary>
        /// Passes no type, so AddInput skips the type attribute, which a textarea does not take.
        /// </summary>
        private void AddTextAreaField(string label, string value, ref RenderScope scope) =>
            AddInput(label, value, "textarea", null, ref scope);

        /// <summary>A labelled input whose change writes the value to the config property named by the label.</summary>
        private void AddInput(string label, string value, string element, string? type, ref RenderScope scope)
        {
            // The label text is also the key WithField matches on, so a label shown here must be
            // spelt exactly as in WithField or its edits are dropped. Each field uses eight
            // sequence numbers, or nine when a type is added.
            scope.builder.OpenElement(scope.seq++, "div");
            scope.builder.AddAttribute(scope.seq++, "class", "evnobex-df-prop-group");
            scope.builder.OpenElement(scope.seq++, "label");
            scope.builder.AddContent(scope.seq++, label);
            scope.builder.CloseElement();
            scope.builder.OpenElement(scope.seq++, element);
            if (type is not null) scope.builder.AddAttribute(scope.seq++, "type", type);
            scope.builder.AddAttribute(scope.seq++, "value", value);
            // Bound as a bool; Blazor leaves the attribute out when ReadOnly is false.
            scope.builder.AddAttribute(scope.seq++, "readonly", component.ReadOnly);
            // The change event fires when an edited field is committed (typically on losing
            // focus), not on every keystroke.
            scope.builder.AddAttribute(scope.seq++, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(component, e =>
            {
                // A null posted value becomes the empty string. When WithField returns null, for
                // example for an unknown label or "12a" typed into a port field, the edit is
                // ignored and the old value stays.
                if (WithField(label, e.Value?.ToString() ?? "") is { } updated)
                    component.UpdateConnectorConfig(updated);
            }));
            // Closes the input or textarea, then the outer div opened at the top.
            scope.builder.CloseElement();
            scope.builder.CloseElement();
        }

        /// <summary>
        /// The config with the field shown under <paramref name="label"/> set to <paramref name="v"/>;
        /// null when the label names no editable field or the text does not parse.
        /// </summary>
        internal DataFlow.ConnectorConfig? WithField(string label, string v)
        {
            // Name is checked before the type switch, so it can be edited on every config type,
            // including types the switch does not list.
            if (label == nameof(config.Name)) return config with { Name = v };
            // Parsed once up front; numeric arms are guarded with when n is { }, so unparsable
            // text fails the guard, falls to the discard arm and yields null. For example "993"
            // under "IMAP Port" sets Port to 993, while "99x" leaves the config unchanged.
            int? n = int.TryParse(v, out var parsed) ? parsed : null;
            // File and API configs switch on the label together with a mode: for a File config
            // "Host / IP", "Username" and "Password" write the Ssh fields when AccessType is Ssh
            // and the network fields otherwise, while "Port" always writes SshPort; for an API
            // config BasicAuth and OAuth2RefreshToken send shared labels to their own fields. Enum
            // labels parse ignoring case, "Protocol" accepts only SFTP or FTP after trimming, in
            // any case, and "Exclude" needs a bool.
            return config switch
            {
                DataFlow.EmailConnectorConfig c => label switch
                {
                    "Tenant ID" => c with { OAuth2TenantId = v },
                    "Client ID" => c with { OAuth2ClientId = v },
                    "Client Secret" => c with { OAuth2ClientSecret = v },
                    "Mailbox (UPN)" => c with { OAuth2Mailbox = v },
                    "Username" => c with { Username = v },
                    "Password" => c with { Password = v },
                    "IMAP Host" => c with { Host = v },
                    "IMAP Port" when n is { } p => c with { Port = p },
                    "Folder" => c with { Folder = v },
                    "Subject Filter" => c with { SubjectFilter = v },
                    "Sender Filter" => c with { SenderFilter = v },
                    "SMTP Host" => c with { SmtpHost = v },
                    "SMTP Port" when n is { } p => c with { SmtpPort = p },
                    "From" => c with { FromAddress = v },
                    "To" => c with { ToAddress = v },
                    "Subject" => c with { Subject = v },
                    "Body Template" => c with { BodyTemplate = v },
                    _ => null
                },
                DataFlow.FileConnectorConfig c => (label, c.AccessType) switch
                {
                    ("Host / IP", DataFlow.FileAccessType.Ssh) => c with { SshHost = v },
                    ("Host / IP", _) => c with { NetworkHost = v },
                    ("Username", DataFlow.FileAccessType.Ssh) => c with { SshUsername = v },
                    ("Username", _) => c with { NetworkUsername = v },
                    ("Password", DataFlow.FileAccessType.Ssh) => c with { SshPassword = v },
                    ("Password", _) => c with { NetworkPassword = v },
                    ("Share Name", _) => c with { ShareName = v },
                    ("Domain", _) => c with { NetworkDomain = v },
                    ("Port", _) when n is { } p => c with { SshPort = p },
                    ("Private Key Path", _) => c with { SshPrivateKeyPath = v },
                    ("Path" or "Sub-path" or "Remote Path", _) => c with { Path = v },
                    ("Pattern", _) => c with { FilePattern = v },
                    _ => null
                },
                DataFlow.FtpSftpConnectorConfig c => label switch
                {
                    "Host" => c with { Host = v },
                    "Port" when n is { } p => c with { Port = p },
                    "Protocol" when v.Trim().ToUpperInvariant() is "SFTP" or "FTP" => c with { UseSftp = v.Trim().ToUpperInvariant() == "SFTP" },
                    "Encryption" when Enum.TryParse<DataFlow.FtpEncryptionMode>(v, true, out var m) => c with { Encryption = m },
                    "Logon Type" when Enum.TryParse<DataFlow.FtpLogonType>(v, true, out var t) => c with { LogonType = t },
                    "Username" => c with { Username = v },
                    "Password" => c with { Password = v },
                    "Remote Path" => c with { RemotePath = v },
                    _ => null
                },
                DataFlow.DatabaseConnectorConfig c => label switch
                {
                    "Connection String" => c with { ConnectionString = v },
                    "Schema" => c with { Schema = v },
                    "Query" or "SQL Command" => c with { Query = v },
                    "Table" => c with { Table = v },
                    "Stored Procedure" => c with { StoredProcedure = v },
                    "Batch Size" when n is { } p => c with { BatchSize = p },
                    "Timeout (sec)" when n is { } p => c with { CommandTimeout = p },
                    _ => null
                },
                DataFlow.ApiConnectorConfig c => (label, c.AuthType) switch
                {
                    ("Base URL", _) => c with { BaseUrl = v },
                    ("Endpoint", _) => c with { Endpoint = v },
                    ("Header Name", _) => c with { ApiKeyHeader = v },
                    ("API Key", _) => c with { ApiKeyValue = v },
                    ("Token", _) => c with { BearerToken = v },
                    ("Endpoint URL", _) => c with { AuthEndpointUrl = v },
                    ("Username", DataFlow.ApiAuthType.BasicAuth) => c with { BasicUsername = v },
                    ("Username", _) => c with { AuthUsername = v },
                    ("Password", DataFlow.ApiAuthType.BasicAuth) => c with { BasicPassword = v },
                    ("Password", _) => c with { AuthPassword = v },
                    ("Token JSON path", _) => c with { AuthTokenJsonPath = v },
                    ("Expires-in JSON path", _) => c with { AuthExpiresInJsonPath = v },
                    ("Refresh token JSON path", _) => c with { AuthRefreshTokenJsonPath = v },
                    ("Refresh endpoint URL", _) => c with { RefreshEndpointUrl = v },
                    ("Stored refresh token", _) => c with { RefreshToken = v },
                    ("Token URL", DataFlow.ApiAuthType.OAuth2RefreshToken) => c with { OAuth2RefreshTokenUrl = v },
                    ("Token URL", _) => c with { OAuth2TokenUrl = v },
                    ("Client ID", DataFlow.ApiAuthType.OAuth2RefreshToken) => c with { OAuth2RefreshClientId = v },
                    ("Client ID", _) => c with { OAuth2ClientId = v },
                    ("Client Secret", DataFlow.ApiAuthType.OAuth2RefreshToken) => c with { OAuth2RefreshClientSecret = v },
                    ("Client Secret", _) => c with { OAuth2ClientSecret = v },
                    ("Scope", DataFlow.ApiAuthType.OAuth2RefreshToken) => c with { OAuth2RefreshScope = v },
                    ("Scope", _) => c with { OAuth2Scope = v },
                    ("Refresh Token", _) => c with { OAuth2RefreshToken = v },
                    _ => null
                },
                DataFlow.FilterConnectorConfig c => label switch
                {
                    "Match Type" when Enum.TryParse<DataFlow.FilterType>(v, true, out var t) => c with { FilterMatchType = t },
                    "Pattern" => c with { Pattern = v },
                    "Exclude" when bool.TryParse(v, out var b) => c with { IsExclude = b },
                    _ => null
                },
                DataFlow.WebhookConnectorConfig c => label switch
                {
                    "Listen Path" => c with { ListenPath = v },
                    "Secret" => c with { Secret = v },
                    "Content Type" => c with { ContentType = v },
                    _ => null
                },
                DataFlow.KafkaConnectorConfig c => label switch
                {
                    "Broker List" => c with { BrokerList = v },
                    "Topic" => c with { Topic = v },
                    "Group ID" => c with { GroupId = v },
                    "Offset Reset" when Enum.TryParse<DataFlow.KafkaOffsetReset>(v, true, out var o) => c with { AutoOffsetReset = o },
                    _ => null
                },
                DataFlow.AzureEventHubConnectorConfig c => label switch
                {
                    "Connection String" => c with { ConnectionString = v },
                    "Hub Name" => c with { HubName = v },
                    "Consumer Group" => c with { ConsumerGroup = v },
                    _ => null
                },
                DataFlow.AzureFunctionConnectorConfig c => label switch
                {
                    "Function URL" => c with { FunctionUrl = v },
                    "Auth Key" => c with { AuthKey = v },
                    "HTTP Method" => c with { HttpMethod = v },
                    _ => null
                },
                _ => null
            };
        }

        /// <summary>
        /// Ignores the event unless the config is a File config and the value parses as a
        /// FileAccessType. This parse is case-sensitive, unlike the enum parses in WithField, and
        /// like any Enum.TryParse it also accepts a number string. The new access type changes
        /// which fields the File labels in WithField write.
        /// </summary>
        private void OnAccessTypeChanged(ChangeEventArgs e)
        {
            if (config is DataFlow.FileConnectorConfig c && Enum.TryParse<DataFlow.FileAccessType>(e.Value?.ToString(), out var v))
                component.UpdateConnectorConfig(c with { AccessType = v });
        }

        /// <summary>
        /// Same parse-or-ignore pattern for the SSH sign-in method.
        /// </summary>
        private void OnSshAuthChanged(ChangeEventArgs e)
        {
            if (config is DataFlow.FileConnectorConfig c && Enum.TryParse<DataFlow.SshAuthMethod>(e.Value?.ToString(), out var v))
                component.UpdateConnectorConfig(c with { SshAuth = v });
        }

        /// <summary>
        /// Database provider select; a value naming no DatabaseProvider member leaves the config as
        /// it is.
        /// </summary>
        private void OnDatabaseProviderChanged(ChangeEventArgs e)
        {
            if (config is DataFlow.DatabaseConnectorConfig c && Enum.TryParse<DataFlow.DatabaseProvider>(e.Value?.ToString(), out var v))
                component.UpdateConnectorConfig(c with { Provider = v });
        }

        /// <summary>
        /// Operation mode select for Database configs, with the same parse-or-ignore rule.
        /// </summary>
        private void OnOperationModeChanged(ChangeEventArgs e)
        {
            if (config is DataFlow.DatabaseConnectorConfig c && Enum.TryParse<DataFlow.DatabaseOperationMode>(e.Value?.ToString(), out var v))
                component.UpdateConnectorConfig(c with { OperationMode = v });
        }

        /// <summary>
        /// Write mode select for Database configs, with the same parse-or-ignore rule.
        /// </summary>
        private void OnWriteModeChanged(ChangeEventArgs e)
        {
            if (config is DataFlow.DatabaseConnectorConfig c && Enum.TryParse<DataFlow.DatabaseWriteMode>(e.Value?.ToString(), out var v))
                component.UpdateConnectorConfig(c with { WriteMode = v });
        }

        /// <summary>Switching the router mode rebuilds the step's ports (see the component's OnRouterModeChanged).</summary>
        private Task OnRouterModeChanged(ChangeEventArgs e) =>
            Enum.TryParse<DataFlow.RouterMode>(e.Value?.ToString(), out var mode)
                ? component.OnRouterModeChanged(mode)
                : Task.CompletedTask;

        /// <summary>Change handlers of the email provider and API selects, bound to the config they were rendered with.</summary>
        private sealed class ConnectorChangeHandlers
        {
            /// <summary>
            /// Must be set before any handler fires; the handlers reach the component through it.
            /// </summary>
            public SelectionContentRenderer Renderer = default!;
            /// <summary>
            /// When null, OnEmailProviderChanged does nothing.
            /// </summary>
            public DataFlow.EmailConnectorConfig? EmailConfig;
            /// <summary>
            /// The three API handlers do nothing while this is null.
            /// </summary>
            public DataFlow.ApiConnectorConfig? ApiConfig;

            /// <summary>Takes the chosen provider's hosts, ports, TLS and sign-in method from its preset.</summary>
            public void OnEmailProviderChanged(ChangeEventArgs e)
            {
                // Stops when no email config is bound or the value is not an EmailProvider name.
                if (EmailConfig is null || !Enum.TryParse<DataFlow.EmailProvider>(e.Value?.ToString(), out var provider)) return;
                // The provider is always recorded, even when no preset exists for it.
                var updated = EmailConfig with { Provider = provider };
                // With no preset the current host, port, TLS and sign-in values are kept; with one
                // they are all overwritten together, replacing anything the user typed.
                if (DataFlow.EmailProviderPresets.Get(provider) is { } preset)
                    updated = updated with
                    {
                        Host = preset.ImapHost, Port = preset.ImapPort, UseSsl = preset.ImapUseSsl,
                        SmtpHost = preset.SmtpHost, SmtpPort = preset.SmtpPort, UseTls = preset.SmtpUseTls,
                        AuthMethod = preset.DefaultAuth,
                    };
                // EmailConfig itself is not changed; the handler keeps the config it was created
                // with.
                Renderer.component.UpdateConnectorConfig(updated);
            }

            /// <summary>
            /// A null posted value falls back to GET; any other string is stored as given.
            /// </summary>
            public void OnHttpMethodChanged(ChangeEventArgs e)
            {
                if (ApiConfig is not null)
                    Renderer.component.UpdateConnectorConfig(ApiConfig with { HttpMethod = e.Value?.ToString() ?? "GET" });
            }

            /// <summary>
            /// AuthType decides which fields the shared Username, Password, Token URL, Client ID,
            /// Client Secret and Scope labels write in WithField.
            /// </summary>
            public void OnAuthTypeChanged(ChangeEventArgs e)
            {
                if (ApiConfig is not null && Enum.TryParse<DataFlow.ApiAuthType>(e.Value?.ToString(), out var v))
                    Renderer.component.UpdateConnectorConfig(ApiConfig with { AuthType = v });
            }

            /// <summary>
            /// Stored as free text; a null value becomes the empty string.
            /// </summary>
            public void OnGrantTypeChanged(ChangeEventArgs e)
            {
                if (ApiConfig is not null)
                    Renderer.component.UpdateConnectorConfig(ApiConfig with { AuthGrantType = e.Value?.ToString() ?? "" });
            }
        }
    }
}
