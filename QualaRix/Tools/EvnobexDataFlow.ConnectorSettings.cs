/*
 * Builds the settings-panel markup for the connector held in config by writing Blazor render-tree
 * frames directly. RenderSelectionContent checks the runtime type of config and emits that
 * connector's labels, selects and fields. Small helpers append to the same RenderScope, which is
 * passed by ref, so every frame takes the next sequence number from one shared counter. Select
 * changes become EventCallbacks with component as receiver; they go either to handler methods on
 * this renderer or to a ConnectorChangeHandlers instance that carries the email or API config. A
 * database connector whose operation mode doesn't fit the port direction is corrected through
 * component.UpdateConnectorConfig while rendering.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Linq;
using DataFlow = QualaRix.DataFlow;

namespace Evnobex.Components.Tools;

public partial class EvnobexDataFlow : ComponentBase
{
    private sealed partial class SelectionContentRenderer
    {
        /// <summary>
        /// Renders the Name field and then the rest of the panel in one pass. Exactly one branch of
        /// the if/else chain runs, chosen by the first type test that matches config. A config type
        /// that matches none of them gets only the Name field. The email test comes first and goes
        /// through handlers.EmailConfig rather than a pattern on config.
        /// </summary>
        internal void RenderSelectionContent(RenderTreeBuilder builder)
        {
            // RenderScope bundles the builder with a running sequence number. Starting at 0 and
            // passing scope by ref to every helper keeps the numbers strictly increasing across
            // this method and the helpers. If a helper took it by value, its increments would be
            // lost and later frames would reuse numbers.
            RenderScope scope;
            scope.builder = builder;
            scope.seq = 0;

            AddField(nameof(config.Name), config.Name, ref scope);

            // handlers holds the renderer and the typed config its callbacks need. EmailConfig is
            // null unless config is an email connector. ApiConfig is filled only inside the API
            // branch, before any callback that reads it is created.
            ConnectorChangeHandlers handlers = new ConnectorChangeHandlers();
            handlers.Renderer = this;
            handlers.EmailConfig = config as DataFlow.EmailConnectorConfig;

            if (handlers.EmailConfig is { } emailCfg)
            {
                // The provider control is built by hand as a prop-group div holding a label and a
                // select. Option values are enum names, so the select marks the current provider
                // by comparing Provider.ToString() with them. Blazor leaves out a "disabled"
                // attribute whose value is false, so the select stays editable unless
                // component.ReadOnly is true.
                scope.builder.OpenElement(scope.seq++, "div");
                scope.builder.AddAttribute(scope.seq++, "class", "evnobex-df-prop-group");
                scope.builder.OpenElement(scope.seq++, "label");
                scope.builder.AddContent(scope.seq++, "Provider");
                scope.builder.CloseElement();
                scope.builder.OpenElement(scope.seq++, "select");
                scope.builder.AddAttribute(scope.seq++, "disabled", component.ReadOnly);
                scope.builder.AddAttribute(scope.seq++, "value", emailCfg.Provider.ToString());
                // Passing component as the receiver makes Blazor route the change event through
                // that component. The handler method itself lives on handlers, which carries the
                // email config.
                scope.builder.AddAttribute(scope.seq++, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(component, handlers.OnEmailProviderChanged));
                scope.builder.OpenElement(scope.seq++, "option");
                scope.builder.AddAttribute(scope.seq++, "value", "Custom");
                scope.builder.AddContent(scope.seq++, "Custom (manual)");
                scope.builder.CloseElement();

                scope.builder.OpenElement(scope.seq++, "optgroup");
                scope.builder.AddAttribute(scope.seq++, "label", "Consumer / Small Business");
                // Each group array decides which providers appear under that heading and in what
                // order. The visible text comes from each preset's DisplayName, and the option
                // value is the enum name.
                var providerGroup = new[]
                {
                    DataFlow.EmailProvider.GmailAppPassword, DataFlow.EmailProvider.OutlookAppPassword, DataFlow.EmailProvider.ProtonMailBridge
                    , DataFlow.EmailProvider.YahooAppPassword, DataFlow.EmailProvider.ICloudAppPassword, DataFlow.EmailProvider.FastMail
                    , DataFlow.EmailProvider.GMX, DataFlow.EmailProvider.ZohoMail, DataFlow.EmailProvider.MailDe
                };

                foreach (DataFlow.EmailProvider p in providerGroup)
                {
                    DataFlow.EmailProviderPreset? preset = DataFlow.EmailProviderPresets.Get(p);
                    scope.builder.OpenElement(scope.seq++, "option");
                    scope.builder.AddAttribute(scope.seq++, "value", p.ToString());
                    scope.builder.AddContent(scope.seq++, preset.DisplayName);
                    scope.builder.CloseElement();
                }

                scope.builder.CloseElement();

                scope.builder.OpenElement(scope.seq++, "optgroup");
                scope.builder.AddAttribute(scope.seq++, "label", "Microsoft 365 / Azure");
                // The Azure group has a single provider, so it is written inline. Its option value
                // is a literal that has to equal EmailProvider.AzureEntraId.ToString() for the
                // select to show it as selected.
                DataFlow.EmailProviderPreset? azurePreset = DataFlow.EmailProviderPresets.Get(DataFlow.EmailProvider.AzureEntraId);
                scope.builder.OpenElement(scope.seq++, "option");
                scope.builder.AddAttribute(scope.seq++, "value", "AzureEntraId");
                scope.builder.AddContent(scope.seq++, azurePreset.DisplayName);
                scope.builder.CloseElement();
                scope.builder.CloseElement();

                scope.builder.OpenElement(scope.seq++, "optgroup");
                scope.builder.AddAttribute(scope.seq++, "label", "Self-hosted / On-premise");
                providerGroup = new[]
                {
                    DataFlow.EmailProvider.ExchangeOnPremise, DataFlow.EmailProvider.Zimbra, DataFlow.EmailProvider.MDaemon
                    , DataFlow.EmailProvider.MailEnable, DataFlow.EmailProvider.Kerio, DataFlow.EmailProvider.HMailServer
                    , DataFlow.EmailProvider.Postfix, DataFlow.EmailProvider.Dovecot, DataFlow.EmailProvider.IceWarp
                };

                foreach (DataFlow.EmailProvider p in providerGroup)
                {
                    DataFlow.EmailProviderPreset? preset = DataFlow.EmailProviderPresets.Get(p);
                    scope.builder.OpenElement(scope.seq++, "option");
                    scope.builder.AddAttribute(scope.seq++, "value", p.ToString());
                    scope.builder.AddContent(scope.seq++, preset.DisplayName);
                    scope.builder.CloseElement();
                }

                scope.builder.CloseElement();

                scope.builder.OpenElement(scope.seq++, "optgroup");
                scope.builder.AddAttribute(scope.seq++, "label", "Transactional / Cloud SMTP");
                providerGroup = new[]
                {
                    DataFlow.EmailProvider.Mailgun, DataFlow.EmailProvider.Mandrill, DataFlow.EmailProvider.SendGrid
                    , DataFlow.EmailProvider.Postmark, DataFlow.EmailProvider.MailjetSMTP, DataFlow.EmailProvider.Brevo
                    , DataFlow.EmailProvider.SparkPost, DataFlow.EmailProvider.ElasticEmail, DataFlow.EmailProvider.SocketLabs
                    , DataFlow.EmailProvider.AmazonWorkMail, DataFlow.EmailProvider.AmazonSES
                };

                foreach (DataFlow.EmailProvider p in providerGroup)
                {
                    DataFlow.EmailProviderPreset? preset = DataFlow.EmailProviderPresets.Get(p);
                    scope.builder.OpenElement(scope.seq++, "option");
                    scope.builder.AddAttribute(scope.seq++, "value", p.ToString());
                    scope.builder.AddContent(scope.seq++, preset.DisplayName);
                    scope.builder.CloseElement();
                }

                scope.builder.CloseElement();

                scope.builder.OpenElement(scope.seq++, "optgroup");
                scope.builder.AddAttribute(scope.seq++, "label", "Nordic Providers");
                providerGroup = new[]
                {
                    DataFlow.EmailProvider.DomeneshopNo, DataFlow.EmailProvider.OneComMail
                };

                foreach (DataFlow.EmailProvider p in providerGroup)
                {
                    DataFlow.EmailProviderPreset? preset = DataFlow.EmailProviderPresets.Get(p);
                    scope.builder.OpenElement(scope.seq++, "option");
                    scope.builder.AddAttribute(scope.seq++, "value", p.ToString());
                    scope.builder.AddContent(scope.seq++, preset.DisplayName);
                    scope.builder.CloseElement();
                }

                // These three closes end the last optgroup, then the select, then the prop-group
                // div, in that order. Dropping one would nest every later field inside the select.
                scope.builder.CloseElement();
                scope.builder.CloseElement();
                scope.builder.CloseElement();

                // The note comes from the preset of the provider currently stored on the config.
                // The ?. means that a provider with no preset, or a preset with a null AuthNote,
                // renders no info box.
                DataFlow.EmailProviderPreset? notePreset = DataFlow.EmailProviderPresets.Get(emailCfg.Provider);
                if (notePreset?.AuthNote != null)
                {
                    scope.builder.OpenElement(scope.seq++, "div");
                    scope.builder.AddAttribute(scope.seq++, "class", "evnobex-df-info-box");
                    scope.builder.AddContent(scope.seq++, notePreset.AuthNote);
                    scope.builder.CloseElement();
                }

                // OAuth2 client credentials shows tenant, client, secret and mailbox, with null
                // values shown as empty text. Every other auth method falls back to username and
                // password.
                if (emailCfg.AuthMethod == DataFlow.EmailAuthMethod.OAuth2ClientCredentials)
                {
                    AddField("Tenant ID", emailCfg.OAuth2TenantId ?? "", ref scope);

                    AddField("Client ID", emailCfg.OAuth2ClientId ?? "", ref scope);

                    AddSecretField("Client Secret", emailCfg.OAuth2ClientSecret ?? "", ref scope);

                    AddField("Mailbox (UPN)", emailCfg.OAuth2Mailbox ?? "", ref scope);
                }
                else
                {
                    AddField("Username", emailCfg.Username, ref scope);
                    AddSecretField("Password", emailCfg.Password, ref scope);
                }

                // IMAP host and port are both shown when the provider is Custom or its preset
                // leaves ImapHost empty. Otherwise only a Host already stored on the config is
                // shown, with no port. Example: a preset with a filled ImapHost and an empty
                // emailCfg.Host renders no IMAP fields. A non-Custom provider with no preset at
                // all takes the else-if path.
                DataFlow.EmailProviderPreset? p2 = DataFlow.EmailProviderPresets.Get(emailCfg.Provider);

                if (emailCfg.Provider == DataFlow.EmailProvider.Custom
                    || (p2 != null && string.IsNullOrEmpty(p2.ImapHost)))
                {
                    AddField("IMAP Host", emailCfg.Host, ref scope); AddField("IMAP Port", emailCfg.Port.ToString(), ref scope);
                }

                else if (!string.IsNullOrEmpty(emailCfg.Host))
                    AddField("IMAP Host", emailCfg.Host, ref scope);
                // Folder is shown for every email provider. The subject and sender filters get a
                // field only when they already hold text.
                AddField("Folder", emailCfg.Folder, ref scope);

                if (!string.IsNullOrEmpty(emailCfg.SubjectFilter))
                    AddField("Subject Filter", emailCfg.SubjectFilter, ref scope);

                if (!string.IsNullOrEmpty(emailCfg.SenderFilter))
                    AddField("Sender Filter", emailCfg.SenderFilter, ref scope);

                // The sending part (SMTP host, From, To, Subject, Body Template) appears only when
                // an SMTP host is stored or the provider is Custom. A preset provider with no
                // stored SmtpHost gets no sending fields.
                if (!string.IsNullOrEmpty(emailCfg.SmtpHost)
                    || emailCfg.Provider == DataFlow.EmailProvider.Custom)
                {
                    DataFlow.EmailProviderPreset? p3 = DataFlow.EmailProviderPresets.Get(emailCfg.Provider);

                    // Same rule as for IMAP, and the enclosing condition narrows it. For a
                    // non-Custom provider SmtpHost is already non-empty here, so the host is
                    // always shown. The port appears only when that provider's preset has no
                    // SmtpHost of its own.
                    if (emailCfg.Provider == DataFlow.EmailProvider.Custom
                        || (p3 != null && string.IsNullOrEmpty(p3.SmtpHost)))
                    {
                        AddField("SMTP Host", emailCfg.SmtpHost ?? "", ref scope); AddField("SMTP Port", emailCfg.SmtpPort.ToString(), ref scope);
                    }

                    else if (!string.IsNullOrEmpty(emailCfg.SmtpHost))
                        AddField("SMTP Host", emailCfg.SmtpHost, ref scope);

                    AddField("From", emailCfg.FromAddress ?? "", ref scope); AddField("To", emailCfg.ToAddress ?? "", ref scope);

                    // Body Template uses the text-area helper for multi-line text; the other
                    // sending values use single-line fields.
                    AddField("Subject", emailCfg.Subject ?? "", ref scope); AddTextAreaField("Body Template", emailCfg.BodyTemplate ?? "", ref scope);
                }
            }

            else if (config is DataFlow.FileConnectorConfig fileCfg)
            {
                // The access-type select offers Local, NetworkShare and Ssh as literal values.
                // They are compared with fileCfg.AccessType.ToString(), so they have to match the
                // enum names. Changes go to OnAccessTypeChanged on this renderer rather than
                // through handlers.
                scope.builder.OpenElement(scope.seq++, "div");
                scope.builder.AddAttribute(scope.seq++, "class", "evnobex-df-prop-group");
                scope.builder.OpenElement(scope.seq++, "label");
                scope.builder.AddContent(scope.seq++, "Access Type");
                scope.builder.CloseElement();
                scope.builder.OpenElement(scope.seq++, "select");
                scope.builder.AddAttribute(scope.seq++, "disabled", component.ReadOnly);
                scope.builder.AddAttribute(scope.seq++, "value", fileCfg.AccessType.ToString());
                scope.builder.AddAttribute(scope.seq++, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(component, OnAccessTypeChanged));
                scope.builder.OpenElement(scope.seq++, "option");
                scope.builder.AddAttribute(scope.seq++, "value", "Local");
                scope.builder.AddContent(scope.seq++, "Local (service host)");
                scope.builder.CloseElement();
                scope.builder.OpenElement(scope.seq++, "option");
                scope.builder.AddAttribute(scope.seq++, "value", "NetworkShare");
                scope.builder.AddContent(scope.seq++, "Network Share (SMB/UNC)");
                scope.builder.CloseElement();
                scope.builder.OpenElement(scope.seq++, "option");
                scope.builder.AddAttribute(scope.seq++, "value", "Ssh");
                scope.builder.AddContent(scope.seq++, "SSH (user@host:/path)");
                scope.builder.CloseElement();
                scope.builder.CloseElement();
                scope.builder.CloseElement();

                // A network share labels fileCfg.Path as "Sub-path". SSH labels the same property
                // "Remote Path", and every other access type labels it "Path", so all three share
                // one stored path.
                if (fileCfg.AccessType == DataFlow.FileAccessType.NetworkShare)
                {
                    AddField("Host / IP", fileCfg.NetworkHost ?? "", ref scope); AddField("Share Name", fileCfg.ShareName ?? "", ref scope);

                    AddField("Domain", fileCfg.NetworkDomain ?? "", ref scope); AddField("Username", fileCfg.NetworkUsername ?? "", ref scope);

                    AddSecretField("Password", fileCfg.NetworkPassword ?? "", ref scope); AddField("Sub-path", fileCfg.Path, ref scope);
                }

                else if (fileCfg.AccessType == DataFlow.FileAccessType.Ssh)
                {
                    AddField("Host / IP", fileCfg.SshHost ?? "", ref scope); AddField("Port", fileCfg.SshPort.ToString(), ref scope);

                    AddField("Username", fileCfg.SshUsername ?? "", ref scope);

                    // The SSH authentication select uses the same div, label and select layout.
                    // Its literal values must match SshAuthMethod names. DefaultKey has no case in
                    // the switch below, so it adds no extra field.
                    scope.builder.OpenElement(scope.seq++, "div");
                    scope.builder.AddAttribute(scope.seq++, "class", "evnobex-df-prop-group");
                    scope.builder.OpenElement(scope.seq++, "label");
                    scope.builder.AddContent(scope.seq++, "Authentication");
                    scope.builder.CloseElement();
                    scope.builder.OpenElement(scope.seq++, "select");
                    scope.builder.AddAttribute(scope.seq++, "disabled", component.ReadOnly);
                    scope.builder.AddAttribute(scope.seq++, "value", fileCfg.SshAuth.ToString());
                    scope.builder.AddAttribute(scope.seq++, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(component, OnSshAuthChanged));
                    scope.builder.OpenElement(scope.seq++, "option");
                    scope.builder.AddAttribute(scope.seq++, "value", "DefaultKey");
                    scope.builder.AddContent(scope.seq++, "Default Key (~/.ssh/id_*)");
                    scope.builder.CloseElement();
                    scope.builder.OpenElement(scope.seq++, "option");
                    scope.builder.AddAttribute(scope.seq++, "value", "PrivateKey");
                    scope.builder.AddContent(scope.seq++, "Private Key File");
                    scope.builder.CloseElement();
                    scope.builder.OpenElement(scope.seq++, "option");
                    scope.builder.AddAttribute(scope.seq++, "value", "Password");
                    scope.builder.AddContent(scope.seq++, "Password");
                    scope.builder.CloseElement();
                    scope.builder.CloseElement();
                    scope.builder.CloseElement();

                    switch (fileCfg.SshAuth)
                    {
                        case DataFlow.SshAuthMethod.PrivateKey:
                            AddField("Private Key Path", fileCfg.SshPrivateKeyPath ?? "", ref scope);
                            break;
                        case DataFlow.SshAuthMethod.Password:
                            AddSecretField("Password", fileCfg.SshPassword ?? "", ref scope);
                            break;
                    }

                    AddField("Remote Path", fileCfg.Path, ref scope);
                }

                else AddField("Path", fileCfg.Path, ref scope);

                // Pattern is shown for every access type, after the type-specific fields.
                AddField("Pattern", fileCfg.FilePattern, ref scope);
            }

            else if (config is DataFlow.FtpSftpConnectorConfig ftpCfg)
            {
                // FTP/SFTP values all go through AddField, with enums turned into text by
                // ToString. Protocol is derived from the UseSftp flag: true shows "SFTP", false
                // shows "FTP".
                AddField("Host", ftpCfg.Host, ref scope); AddField("Port", ftpCfg.Port.ToString(), ref scope);
                AddField("Protocol", ftpCfg.UseSftp ? "SFTP" : "FTP", ref scope);

                AddField("Encryption", ftpCfg.Encryption.ToString(), ref scope);

                AddField("Logon Type", ftpCfg.LogonType.ToString(), ref scope);

                // Username and password appear only for the Normal logon type. Any other LogonType
                // shows no credentials.
                if (ftpCfg.LogonType == DataFlow.FtpLogonType.Normal)
                {
                    AddField("Username", ftpCfg.Username, ref scope);
                    AddSecretField("Password", ftpCfg.Password, ref scope);
                }

                AddField("Remote Path", ftpCfg.RemotePath, ref scope);
            }

            else if (config is DataFlow.DatabaseConnectorConfig dbCfg)
            {
                // The database provider select takes its options from
                // DatabaseProviderInfo.GetGrouped(). It emits one optgroup per group and, inside
                // it, one option per provider, with the enum name as the value.
                scope.builder.OpenElement(scope.seq++, "div");
                scope.builder.AddAttribute(scope.seq++, "class", "evnobex-df-prop-group");
                scope.builder.OpenElement(scope.seq++, "label");
                scope.builder.AddContent(scope.seq++, "Provider");
                scope.builder.CloseElement();
                scope.builder.OpenElement(scope.seq++, "select");
                scope.builder.AddAttribute(scope.seq++, "disabled", component.ReadOnly);
                scope.builder.AddAttribute(scope.seq++, "value", dbCfg.Provider.ToString());
                scope.builder.AddAttribute(scope.seq++, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(component, OnDatabaseProviderChanged));

                foreach (var (group, dbProviders) in DataFlow.DatabaseProviderInfo.GetGrouped())
                {
                    scope.builder.OpenElement(scope.seq++, "optgroup");
                    scope.builder.AddAttribute(scope.seq++, "label", group);

                    foreach (var (provider, meta) in dbProviders)
                    {
                        scope.builder.OpenElement(scope.seq++, "option");
                        scope.builder.AddAttribute(scope.seq++, "value", provider.ToString());
                        // The label gets the default port appended when the provider metadata has
                        // one. Example: DisplayName "X" with DefaultPort 1433 shows "X (:1433)"; a
                        // null port adds nothing.
                        string showPort = meta.DefaultPort.HasValue ? $" (:{meta.DefaultPort})" : "";
                        scope.builder.AddContent(scope.seq++, meta.DisplayName + showPort);
                        scope.builder.CloseElement();
                    }

                    scope.builder.CloseElement();
                }

                scope.builder.CloseElement();
                scope.builder.CloseElement();

                // Schema shows "public" when dbCfg.Schema is null. That is only the displayed text
                // and is not written back to the config here.
                AddField("Connection String", dbCfg.ConnectionString, ref scope); AddField("Schema", dbCfg.Schema ?? "public", ref scope);
                DataFlow.DatabaseOperationMode[] operations;

                // The allowed operations depend on portDirection. In gives the read-style modes,
                // Out gives the write-style modes, and StoredProcedure is in both. Any other
                // direction offers every DatabaseOperationMode value. The array order sets the
                // option order and decides which mode the correction below picks.
                switch (portDirection)
                {
                    case DataFlow.PortDirection.In:
                        operations = [DataFlow.DatabaseOperationMode.Query, DataFlow.DatabaseOperationMode.TableRead, DataFlow.DatabaseOperationMode.StoredProcedure];

                        break;
                    case DataFlow.PortDirection.Out:
                        operations = [DataFlow.DatabaseOperationMode.TableWrite, DataFlow.DatabaseOperationMode.ExecuteCommand, DataFlow.DatabaseOperationMode.StoredProcedure];

                        break;
                    default:
                        operations = Enum.GetValues<DataFlow.DatabaseOperationMode>();

                        break;
                }

                // If the stored operation mode is not allowed for this port direction, it is
                // replaced with the first allowed one. This keeps the select's value among the
                // rendered options. Example: an input-side connector saved with TableWrite becomes
                // Query. The update is requested during rendering, so the fields below still
                // read the old dbCfg for this pass.
                if (!operations.Contains(dbCfg.OperationMode))
                    component.UpdateConnectorConfig(dbCfg with { OperationMode = operations[0] });

                scope.builder.OpenElement(scope.seq++, "div");
                scope.builder.AddAttribute(scope.seq++, "class", "evnobex-df-prop-group");
                scope.builder.OpenElement(scope.seq++, "label");
                scope.builder.AddContent(scope.seq++, "Operation Mode");
                scope.builder.CloseElement();
                scope.builder.OpenElement(scope.seq++, "select");
                scope.builder.AddAttribute(scope.seq++, "disabled", component.ReadOnly);
                scope.builder.AddAttribute(scope.seq++, "value", dbCfg.OperationMode.ToString());
                scope.builder.AddAttribute(scope.seq++, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(component, OnOperationModeChanged));

                foreach (DataFlow.DatabaseOperationMode mode in operations)
                {
                    scope.builder.OpenElement(scope.seq++, "option");
                    scope.builder.AddAttribute(scope.seq++, "value", mode.ToString());
                    // The label's sequence number is reserved before the switch computes the text.
                    // This keeps the option's frames numbered in emit order: element, value
                    // attribute, content.
                    int labelSeq = scope.seq++;
                    // Known modes get readable labels. Any mode not listed falls back to its enum
                    // name.
                    string modeLabel = mode switch
                    {
                        DataFlow.DatabaseOperationMode.Query => "Custom SQL Query",
                        DataFlow.DatabaseOperationMode.TableRead => "Read from Table",
                        DataFlow.DatabaseOperationMode.TableWrite => "Write to Table",
                        DataFlow.DatabaseOperationMode.StoredProcedure => "Stored Procedure",
                        DataFlow.DatabaseOperationMode.ExecuteCommand => "Execute SQL Command",
                        _ => mode.ToString()
                    };
                    scope.builder.AddContent(labelSeq, modeLabel);
                    scope.builder.CloseElement();
                }

                scope.builder.CloseElement();
                scope.builder.CloseElement();

                // Extra fields follow the stored mode. Query and ExecuteCommand both edit
                // dbCfg.Query, and TableRead and TableWrite both edit Table. Only TableWrite adds
                // the write-mode select and the batch size.
                switch (dbCfg.OperationMode)
                {
                    case DataFlow.DatabaseOperationMode.Query: AddTextAreaField("Query", dbCfg.Query ?? "", ref scope); break;
                    case DataFlow.DatabaseOperationMode.TableRead:   AddField("Table", dbCfg.Table ?? "", ref scope); break;
                    case DataFlow.DatabaseOperationMode.TableWrite:
                        AddField("Table", dbCfg.Table ?? "", ref scope);
                        scope.builder.OpenElement(scope.seq++, "div");
                        scope.builder.AddAttribute(scope.seq++, "class", "evnobex-df-prop-group");
                        scope.builder.OpenElement(scope.seq++, "label");
                        scope.builder.AddContent(scope.seq++, "Write Mode");
                        scope.builder.CloseElement();
                        scope.builder.OpenElement(scope.seq++, "select");
                        scope.builder.AddAttribute(scope.seq++, "disabled", component.ReadOnly);
                        scope.builder.AddAttribute(scope.seq++, "value", dbCfg.WriteMode.ToString());
                        scope.builder.AddAttribute(scope.seq++, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(component, OnWriteModeChanged));

                        // The write-mode select lists every DatabaseWriteMode value, using the
                        // enum name as both option value and label.
                        foreach (DataFlow.DatabaseWriteMode wm in Enum.GetValues<DataFlow.DatabaseWriteMode>())
                        {
                            scope.builder.OpenElement(scope.seq++, "option");
                            scope.builder.AddAttribute(scope.seq++, "value", wm.ToString());
                            scope.builder.AddContent(scope.seq++, wm.ToString());
                            scope.builder.CloseElement();
                        }

                        scope.builder.CloseElement();
                        scope.builder.CloseElement();
                        AddField("Batch Size", dbCfg.BatchSize.ToString(), ref scope); break;
                    case DataFlow.DatabaseOperationMode.StoredProcedure: AddField("Stored Procedure", dbCfg.StoredProcedure ?? "", ref scope); break;
                    case DataFlow.DatabaseOperationMode.ExecuteCommand:  AddTextAreaField("SQL Command", dbCfg.Query ?? "", ref scope); break;
                }

                // The command timeout is shown for every operation mode, after the mode-specific
                // fields.
                AddField("Timeout (sec)", dbCfg.CommandTimeout.ToString(), ref scope);
            }

            else if (config is DataFlow.ApiConnectorConfig apiCfg)
            {
                // ApiConfig is set here, before the callbacks at the method, authentication and
                // grant-type selects are created. Handler methods that read it therefore see this
                // branch's config.
                handlers.ApiConfig = apiCfg;

                AddField("Base URL", apiCfg.BaseUrl, ref scope);

                AddField("Endpoint", apiCfg.Endpoint, ref scope);

                scope.builder.OpenElement(scope.seq++, "div");
                scope.builder.AddAttribute(scope.seq++, "class", "evnobex-df-prop-group");
                scope.builder.OpenElement(scope.seq++, "label");
                scope.builder.AddContent(scope.seq++, "Method");
                scope.builder.CloseElement();
                scope.builder.OpenElement(scope.seq++, "select");
                scope.builder.AddAttribute(scope.seq++, "disabled", component.ReadOnly);
                // The stored HttpMethod string is compared directly with the five uppercase
                // values. A stored value that differs, for example in letter case, matches no
                // option.
                scope.builder.AddAttribute(scope.seq++, "value", apiCfg.HttpMethod);
                scope.builder.AddAttribute(scope.seq++, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(component, handlers.OnHttpMethodChanged));

                foreach (string m in new[] { "GET", "POST", "PUT", "PATCH", "DELETE" })
                {
                    scope.builder.OpenElement(scope.seq++, "option");
                    scope.builder.AddAttribute(scope.seq++, "value", m);
                    scope.builder.AddContent(scope.seq++, m);
                    scope.builder.CloseElement();
                }

                scope.builder.CloseElement();
                scope.builder.CloseElement();

                scope.builder.OpenElement(scope.seq++, "div");
                scope.builder.AddAttribute(scope.seq++, "class", "evnobex-df-prop-group");
                scope.builder.OpenElement(scope.seq++, "label");
                scope.builder.AddContent(scope.seq++, "Authentication");
                scope.builder.CloseElement();
                scope.builder.OpenElement(scope.seq++, "select");
                scope.builder.AddAttribute(scope.seq++, "disabled", component.ReadOnly);
                // These option values are literal strings that have to match ApiAuthType names for
                // apiCfg.AuthType.ToString() to select one.
                scope.builder.AddAttribute(scope.seq++, "value", apiCfg.AuthType.ToString());
                scope.builder.AddAttribute(scope.seq++, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(component, handlers.OnAuthTypeChanged));
                scope.builder.OpenElement(scope.seq++, "option");
                scope.builder.AddAttribute(scope.seq++, "value", "None");
                scope.builder.AddContent(scope.seq++, "None");
                scope.builder.CloseElement();
                scope.builder.OpenElement(scope.seq++, "option");
                scope.builder.AddAttribute(scope.seq++, "value", "ApiKey");
                scope.builder.AddContent(scope.seq++, "API Key (header)");
                scope.builder.CloseElement();
                scope.builder.OpenElement(scope.seq++, "option");
                scope.builder.AddAttribute(scope.seq++, "value", "BearerToken");
                scope.builder.AddContent(scope.seq++, "Bearer Token (fixed)");
                scope.builder.CloseElement();
                scope.builder.OpenElement(scope.seq++, "option");
                scope.builder.AddAttribute(scope.seq++, "value", "BearerTokenEndpoint");
                scope.builder.AddContent(scope.seq++, "Bearer Token (auth endpoint)");
                scope.builder.CloseElement();
                scope.builder.OpenElement(scope.seq++, "option");
                scope.builder.AddAttribute(scope.seq++, "value", "BasicAuth");
                scope.builder.AddContent(scope.seq++, "Basic Auth");
                scope.builder.CloseElement();
                scope.builder.OpenElement(scope.seq++, "option");
                scope.builder.AddAttribute(scope.seq++, "value", "OAuth2ClientCredentials");
                scope.builder.AddContent(scope.seq++, "OAuth2 Client Credentials");
                scope.builder.CloseElement();
                scope.builder.OpenElement(scope.seq++, "option");
                scope.builder.AddAttribute(scope.seq++, "value", "OAuth2RefreshToken");
                scope.builder.AddContent(scope.seq++, "OAuth2 Refresh Token");
                scope.builder.CloseElement();
                scope.builder.CloseElement();
                scope.builder.CloseElement();

                // Each auth type adds its own fields. None and any unlisted value fall to default
                // and add nothing. Null values show fallback text, such as "X-API-Key" for the
                // header name. These fallbacks only fill the displayed field and are not written
                // back here.
                switch (apiCfg.AuthType)
                {
                    case DataFlow.ApiAuthType.ApiKey:
                        AddField("Header Name", apiCfg.ApiKeyHeader ?? "X-API-Key", ref scope); AddSecretField("API Key", apiCfg.ApiKeyValue ?? "", ref scope);
                        break;
                    case DataFlow.ApiAuthType.BearerToken:
                        AddSecretField("Token", apiCfg.BearerToken ?? "", ref scope);
                        AddInfoBox("A static token such as a personal access token, service account key, or long-lived API token.", ref scope);
                        break;
                    case DataFlow.ApiAuthType.BearerTokenEndpoint:
                        // The endpoint-based token flow is laid out in three sections: endpoint
                        // and credentials, token parsing, and optional refresh. The grant-type
                        // select shows "password" when none is stored. The JSON path fields show
                        // access_token, expires_in and refresh_token when unset.
                        AddSection("Auth Endpoint", ref scope); AddField("Endpoint URL", apiCfg.AuthEndpointUrl ?? "", ref scope);

                        AddField("Username", apiCfg.AuthUsername ?? "", ref scope); AddSecretField("Password", apiCfg.AuthPassword ?? "", ref scope);

                        scope.builder.OpenElement(scope.seq++, "div");
                        scope.builder.AddAttribute(scope.seq++, "class", "evnobex-df-prop-group");
                        scope.builder.OpenElement(scope.seq++, "label");
                        scope.builder.AddContent(scope.seq++, "Grant Type");
                        scope.builder.CloseElement();
                        scope.builder.OpenElement(scope.seq++, "select");
                        scope.builder.AddAttribute(scope.seq++, "disabled", component.ReadOnly);
                        scope.builder.AddAttribute(scope.seq++, "value", apiCfg.AuthGrantType ?? "password");
                        scope.builder.AddAttribute(scope.seq++, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(component, handlers.OnGrantTypeChanged));
                        scope.builder.OpenElement(scope.seq++, "option");
                        scope.builder.AddAttribute(scope.seq++, "value", "password");
                        scope.builder.AddContent(scope.seq++, "password");
                        scope.builder.CloseElement();
                        scope.builder.OpenElement(scope.seq++, "option");
                        scope.builder.AddAttribute(scope.seq++, "value", "client_credentials");
                        scope.builder.AddContent(scope.seq++, "client_credentials");
                        scope.builder.CloseElement();
                        scope.builder.CloseElement();
                        scope.builder.CloseElement();

                        AddSection("Token Parsing", ref scope); AddField("Token JSON path", apiCfg.AuthTokenJsonPath ?? "access_token", ref scope);

                        AddField("Expires-in JSON path", apiCfg.AuthExpiresInJsonPath ?? "expires_in", ref scope);
                        AddSection("Refresh Token (optional)", ref scope); AddField("Refresh token JSON path", apiCfg.AuthRefreshTokenJsonPath ?? "refresh_token", ref scope);

                        AddField("Refresh endpoint URL", apiCfg.RefreshEndpointUrl ?? "", ref scope); AddSecretField("Stored refresh token", apiCfg.RefreshToken ?? "", ref scope);
                        AddInfoBox("Authenticates via username/password, then uses refresh tokens for subsequent calls. If a refresh token is stored, it will be tried first before falling back to credentials.", ref scope);
                        break;
                    case DataFlow.ApiAuthType.BasicAuth:
                        AddField("Username", apiCfg.BasicUsername ?? "", ref scope); AddSecretField("Password", apiCfg.BasicPassword ?? "", ref scope);
                        break;
                    case DataFlow.ApiAuthType.OAuth2ClientCredentials:
                        AddField("Token URL", apiCfg.OAuth2TokenUrl ?? "", ref scope); AddField("Client ID", apiCfg.OAuth2ClientId ?? "", ref scope);

                        AddSecretField("Client Secret", apiCfg.OAuth2ClientSecret ?? "", ref scope); AddField("Scope", apiCfg.OAuth2Scope ?? "", ref scope);
                        AddInfoBox("Service-to-service auth with no user context. The client exchanges its credentials for an access token at the token endpoint.", ref scope);
                        break;
                    case DataFlow.ApiAuthType.OAuth2RefreshToken:
                        // The refresh-token fields fall back to the client-credentials values.
                        // Example: with OAuth2RefreshClientId null and OAuth2ClientId "abc",
                        // Client ID shows "abc"; with both null it shows empty text. The refresh
                        // token itself has no fallback.
                        AddField("Token URL", apiCfg.OAuth2RefreshTokenUrl ?? apiCfg.OAuth2TokenUrl ?? "", ref scope);

                        AddField("Client ID", apiCfg.OAuth2RefreshClientId ?? apiCfg.OAuth2ClientId ?? "", ref scope);

                        AddSecretField("Client Secret", apiCfg.OAuth2RefreshClientSecret ?? apiCfg.OAuth2ClientSecret ?? "", ref scope);

                        AddField("Scope", apiCfg.OAuth2RefreshScope ?? apiCfg.OAuth2Scope ?? "", ref scope); AddSecretField("Refresh Token", apiCfg.OAuth2RefreshToken ?? "", ref scope);
                        AddInfoBox("Uses a stored refresh token to obtain new access tokens. Obtain the initial refresh token by authorizing through the provider's consent flow, then paste it here.", ref scope);
                        break;
                    default: break;
                }
            }

            else if (config is DataFlow.FilterConnectorConfig filterCfg)
            {
                // Filter settings are all plain fields. IsExclude shows as "True" or "False"
                // through bool.ToString.
                AddField("Match Type", filterCfg.FilterMatchType.ToString(), ref scope); AddField("Pattern", filterCfg.Pattern, ref scope);

                AddField("Exclude", filterCfg.IsExclude.ToString(), ref scope);
            }

            else if (config is DataFlow.RouterConnectorConfig routerCfg)
            {
                // The router-mode select lists every RouterMode value, with the enum name as both
                // value and label. Changes go to OnRouterModeChanged on this renderer.
                scope.builder.OpenElement(scope.seq++, "div");
                scope.builder.AddAttribute(scope.seq++, "class", "evnobex-df-prop-group");
                scope.builder.OpenElement(scope.seq++, "label");
                scope.builder.AddContent(scope.seq++, "Mode");
                scope.builder.CloseElement();
                scope.builder.OpenElement(scope.seq++, "select");
                scope.builder.AddAttribute(scope.seq++, "disabled", component.ReadOnly);
                scope.builder.AddAttribute(scope.seq++, "value", routerCfg.Mode.ToString());
                scope.builder.AddAttribute(scope.seq++, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(component, OnRouterModeChanged));

                foreach (DataFlow.RouterMode rm in Enum.GetValues<DataFlow.RouterMode>())
                {
                    scope.builder.OpenElement(scope.seq++, "option");
                    scope.builder.AddAttribute(scope.seq++, "value", rm.ToString());
                    scope.builder.AddContent(scope.seq++, rm.ToString());
                    scope.builder.CloseElement();
                }

                scope.builder.CloseElement();
                scope.builder.CloseElement();

                // Each route becomes one field labelled with its name, whose value joins the
                // route's filters as Type:Pattern, with " (exclude)" on excluded ones. Example:
                // filters {A, "x", not excluded} and {B, "y", excluded} give "A:x, B:y (exclude)".
                // No routes means no fields, and a route without filters shows an empty value.
                foreach (DataFlow.RouterRoute route in routerCfg.Routes)
                    AddField($"Route: {route.Name}", string.Join(", ", route.Filters.Select(f => $"{f.Type}:{f.Pattern}{(f.IsExclude ? " (exclude)" : "")}")), ref scope);
            }

            else if (config is DataFlow.WebhookConnectorConfig whCfg)
            {
                AddField("Listen Path", whCfg.ListenPath, ref scope);

                // The webhook secret uses the secret field helper, and a null secret shows as
                // empty text.
                AddSecretField("Secret", whCfg.Secret ?? "", ref scope);

                AddField("Content Type", whCfg.ContentType, ref scope);
            }

            else if (config is DataFlow.KafkaConnectorConfig kafkaCfg)
            {
                AddField("Broker List", kafkaCfg.BrokerList, ref scope);

                AddField("Topic", kafkaCfg.Topic, ref scope);

                AddField("Group ID", kafkaCfg.GroupId, ref scope);

                // The offset-reset setting is shown as its enum name.
                AddField("Offset Reset", kafkaCfg.AutoOffsetReset.ToString(), ref scope);
            }

            else if (config is DataFlow.AzureEventHubConnectorConfig ehCfg)
            {
                // The Event Hub connection string goes through AddSecretField, unlike the database
                // connection string, which uses AddField.
                AddSecretField("Connection String", ehCfg.ConnectionString, ref scope);

                AddField("Hub Name", ehCfg.HubName, ref scope);

                AddField("Consumer Group", ehCfg.ConsumerGroup, ref scope);
            }

            else if (config is DataFlow.AzureFunctionConnectorConfig afCfg)
            {
                AddField("Function URL", afCfg.FunctionUrl, ref scope);

                // The function auth key uses the secret field helper, with null shown as empty
                // text. The URL and HTTP method are plain fields.
                AddSecretField("Auth Key", afCfg.AuthKey ?? "", ref scope);

                AddField("HTTP Method", afCfg.HttpMethod, ref scope);
            }
        }

        /// <summary>
        /// Writes a heading div with the prop-section class that splits a long field list into
        /// titled parts. It consumes three sequence numbers from scope, and callers continue
        /// numbering after them.
        /// </summary>
        private static void AddSection(string title, ref RenderScope scope)
        {
            scope.builder.OpenElement(scope.seq++, "div");
            scope.builder.AddAttribute(scope.seq++, "class", "evnobex-df-prop-section");
            scope.builder.AddContent(scope.seq++, title);
            scope.builder.CloseElement();
        }

        /// <summary>
        /// Writes a div with the info-box class holding explanatory text, in the same shape as the
        /// email provider note. It consumes three sequence numbers from the shared scope.
        /// </summary>
        private static void AddInfoBox(string text, ref RenderScope scope)
        {
            scope.builder.OpenElement(scope.seq++, "div");
            scope.builder.AddAttribute(scope.seq++, "class", "evnobex-df-info-box");
            scope.builder.AddContent(scope.seq++, text);
            scope.builder.CloseElement();
        }
    }
}
