/*
 * Checks where the designer's port editors write each value and what connection validation
 * reports, by reading the flow model directly after changes in the UI. Each test builds steps from
 * default ports with chosen connector configs, imports them into a sandbox designer and selects a
 * step. The assertions read _flow after editing, so the designer must change the very step objects
 * it was given. Field finds labelled inputs in the port panel, and Config casts a step's in-port
 * config back to its concrete type.
 */
using AngleSharp.Dom;
using Bunit;
using Evnobex.Components.Common;
using Evnobex.Components.Tools;
using QualaRix.DataFlow;

namespace QualaRix.Tests.DataFlow;

/// <summary>The rules behind the designer's editors: where each settings field is written, and what validation shows.</summary>
public class DataFlowEditorRulesTests : BunitContext
{
    /// <summary>
    /// The flow last opened; assertions read edits from it because the designer changes these step
    /// objects in place.
    /// </summary>
    DataFlowDefinition _flow = new();
    /// <summary>
    /// Assigned by Open; using it before Open fails.
    /// </summary>
    IRenderedComponent<EvnobexRoot> _cut = default!;

    /// <summary>
    /// Loose mode lets script calls without a setup return defaults; the validation test adds a
    /// module setup to record canvas calls.
    /// </summary>
    public DataFlowEditorRulesTests() => JSInterop.Mode = JSRuntimeMode.Loose;

    /// <summary>
    /// Starts from the default ports for the in config's type, replaces port 0's config and, if one
    /// is given, port 1's, and names the step after the in config.
    /// </summary>
    static DataFlowStep Step(ConnectorConfig inConfig, ConnectorConfig? outConfig = null)
    {
        var ports = SyntheticFlowGenerator.CreateDefaultPorts(inConfig.Type);
        // with makes a copy of the port that carries the new config and puts it into the array.
        ports[0] = ports[0] with { Config = inConfig };
        if (outConfig is not null) ports[1] = ports[1] with { Config = outConfig };
        return new DataFlowStep { Name = inConfig.Name, Ports = ports };
    }

    /// <summary>The designer in sandbox mode with this flow imported (so it is the active one), its first step selected.</summary>
    void Open(params DataFlowStep[] steps)
    {
        _flow = new DataFlowDefinition { Name = "Rules", Steps = [.. steps] };
        _cut = Render<EvnobexRoot>(p => p.AddChildContent<EvnobexDataFlow>(d => d
            .Add(x => x.UseSandboxData, true)
            .Add(x => x.ImportedFlow, _flow)));
        DataFlowDesignerTests.StopStatusLoop(_cut.FindComponent<EvnobexDataFlow>().Instance);
        Select(0);
    }

    /// <summary>
    /// Wait blocks until the selection has been applied on the renderer's dispatcher, so the next
    /// Field call sees that step's panel.
    /// </summary>
    void Select(int step) => _cut.InvokeAsync(() => _cut.FindComponent<EvnobexDataFlow>().Instance.OnNodeSelected(_flow.Steps[step].Id)).Wait();

    /// <summary>
    /// The cast through object compiles for any T; a wrong T throws InvalidCastException at run
    /// time.
    /// </summary>
    T Config<T>(int step = 0) => (T)(object)_flow.Steps[step].InConfig!;

    /// <summary>
    /// Takes the last match, so where two groups in the port panel share a label, the later one is
    /// edited.
    /// </summary>
    IElement Field(string label) =>
        _cut.FindAll(".evnobex-df-port-panel .evnobex-df-prop-group")
            .Last(g => g.QuerySelector("label")?.TextContent == label)
            .QuerySelector("input, select, textarea")!;

    [Fact]
    public void Fields_sharing_a_label_go_to_the_property_of_the_chosen_sign_in_or_access_mode()
    {
        Open(Step(new ApiConnectorConfig { Name = "api", Type = ConnectorType.Api }),
             Step(new FileConnectorConfig { Name = "file", Type = ConnectorType.File }));

        // Each Authentication choice shows its own fields. Username and Client ID each appear
        // under two modes, yet must land in different properties.
        Field("Authentication").Change("BasicAuth");
        Field("Username").Change("basic-user");
        Field("Authentication").Change("BearerTokenEndpoint");
        Field("Username").Change("endpoint-user");
        Field("Authentication").Change("OAuth2ClientCredentials");
        Field("Client ID").Change("cc-client");
        Field("Authentication").Change("OAuth2RefreshToken");
        Field("Client ID").Change("refresh-client");
        var api = Config<ApiConnectorConfig>();
        Assert.Equal(("basic-user", "endpoint-user", "cc-client", "refresh-client"),
            (api.BasicUsername, api.AuthUsername, api.OAuth2ClientId, api.OAuth2RefreshClientId));

        Select(1);
        // On the file step, Host / IP feeds SshHost under Ssh and NetworkHost under NetworkShare,
        // Sub-path is stored in Path, and the last access type chosen is the one kept.
        Field("Access Type").Change("Ssh");
        Field("Host / IP").Change("ssh.local");
        Field("Username").Change("ssh-user");
        Field("Access Type").Change("NetworkShare");
        Field("Host / IP").Change("nas.local");
        Field("Sub-path").Change("exports");
        var file = Config<FileConnectorConfig>(1);
        Assert.Equal(("ssh.local", "ssh-user", "nas.local", "exports", FileAccessType.NetworkShare),
            (file.SshHost, file.SshUsername, file.NetworkHost, file.Path, file.AccessType));
    }

    [Fact]
    public void Number_and_choice_fields_are_parsed_and_text_that_does_not_parse_is_ignored()
    {
        Open(Step(new FtpSftpConnectorConfig { Name = "ftp", Type = ConnectorType.FtpSftp }),
             Step(new KafkaConnectorConfig { Name = "kafka", Type = ConnectorType.Kafka }),
             Step(new DatabaseConnectorConfig { Name = "db", Type = ConnectorType.Database, OperationMode = DatabaseOperationMode.Query }));

        // "twenty" does not parse, so Port keeps 2121. "ftp" sets UseSftp to false, "implicittls"
        // matches ImplicitTls despite its case, and "nobody" is no logon type, so Normal stays.
        Field("Port").Change("2121");
        Field("Port").Change("twenty");
        Field("Protocol").Change("ftp");
        Field("Encryption").Change("implicittls");
        Field("Logon Type").Change("nobody");
        var ftp = Config<FtpSftpConnectorConfig>();
        Assert.Equal((2121, false, FtpEncryptionMode.ImplicitTls, FtpLogonType.Normal), (ftp.Port, ftp.UseSftp, ftp.Encryption, ftp.LogonType));

        Select(1);
        Field("Offset Reset").Change("Earliest");
        Assert.Equal(KafkaOffsetReset.Earliest, Config<KafkaConnectorConfig>(1).AutoOffsetReset);

        Select(2);
        Field("Timeout (sec)").Change("90");
        // On an in port, Operation Mode offers no TableWrite option.
        Field("Operation Mode").Change("TableRead");
        Field("Table").Change("orders");
        Field("Provider").Change("MySql");
        var db = Config<DatabaseConnectorConfig>(2);
        Assert.Equal((90, DatabaseOperationMode.TableRead, "orders", DatabaseProvider.MySql), (db.CommandTimeout, db.OperationMode, db.Table, db.Provider));
        Assert.DoesNotContain("TableWrite", Field("Operation Mode").QuerySelectorAll("option").Select(o => o.GetAttribute("value")));
    }

    [Fact]
    public void An_email_provider_brings_its_preset_and_a_sign_in_by_OAuth2_asks_for_tenant_and_client()
    {
        Open(Step(new EmailConnectorConfig { Name = "mail", Type = ConnectorType.Email }));

        // A provider preset fills both mail server hosts and ports and shows a note for that
        // provider.
        Field("Provider").Change("GmailAppPassword");
        var gmail = Config<EmailConnectorConfig>();
        Assert.Equal(("imap.gmail.com", 993, "smtp.gmail.com", 587), (gmail.Host, gmail.Port, gmail.SmtpHost, gmail.SmtpPort));
        Assert.Contains("Google App Password", _cut.Find(".evnobex-df-port-panel .evnobex-df-info-box").TextContent);

        // AzureEntraId switches sign-in to OAuth2 client credentials, asks for tenant and client,
        // and drops the Password field.
        Field("Provider").Change("AzureEntraId");
        Field("Tenant ID").Change("contoso");
        Field("Client ID").Change("app-1");
        var entra = Config<EmailConnectorConfig>();
        Assert.Equal((EmailAuthMethod.OAuth2ClientCredentials, "contoso", "app-1"), (entra.AuthMethod, entra.OAuth2TenantId, entra.OAuth2ClientId));
        Assert.DoesNotContain(_cut.FindAll(".evnobex-df-port-panel label"), l => l.TextContent == "Password");
    }

    [Fact]
    public void Choosing_no_connector_clears_the_port_and_another_type_starts_from_its_defaults()
    {
        Open(Step(new WebhookConnectorConfig { Name = "hook", Type = ConnectorType.Webhook }));

        // An empty connector choice sets InConfig to null, and the panel offers to add a
        // configuration.
        Field("Connector").Change("");
        Assert.Null(_flow.Steps[0].InConfig);
        Assert.Contains("No configuration for In port", _cut.Find(".evnobex-df-port-add-config").TextContent);

        // A new type starts from that type's defaults, not from the webhook's values.
        Field("Connector").Change("AzureFunction");
        Assert.Equal(("Function Output", "POST"), (Config<AzureFunctionConnectorConfig>().Name, Config<AzureFunctionConnectorConfig>().HttpMethod));
    }

    [Fact]
    public async Task A_connection_lists_its_validation_errors_and_warnings_and_the_canvas_gets_their_severities()
    {
        // Set up so that the canvas calls are recorded for the severity check at the end.
        var module = JSInterop.SetupModule("./_content/QualaRix/js/evnobexDataFlow.js");
        // The reader's out port is in Query mode on Server=a; the writer's in port is in
        // TableWrite mode on Server=b.
        var reader = Step(new DatabaseConnectorConfig { Name = "src", Type = ConnectorType.Database },
            new DatabaseConnectorConfig { Name = "src out", Type = ConnectorType.Database, OperationMode = DatabaseOperationMode.Query, ConnectionString = "Server=a" });
        var writer = Step(new DatabaseConnectorConfig { Name = "dst", Type = ConnectorType.Database, OperationMode = DatabaseOperationMode.TableWrite, ConnectionString = "Server=b" });
        Open(reader, writer);
        var connection = new DataFlowConnection { SourceStepId = reader.Id, SourcePortId = reader.Ports[1].Id, TargetStepId = writer.Id, TargetPortId = writer.Ports[0].Id };
        // Added to the model directly, past the designer, so it is not yet validated or drawn
        // until the flow item is clicked.
        _flow.Connections.Add(connection);
        var designer = _cut.FindComponent<EvnobexDataFlow>().Instance;
        _cut.FindAll(".evnobex-df-flow-item").Last().Click(); // re-select: validates and redraws

        await _cut.InvokeAsync(() => designer.OnConnectionSelected(connection.Id));

        // Each message is cut to its first two words, icon and code: two errors, and a warning for
        // the differing servers.
        Assert.Equal(["✘ [DB_OUT_MUST_WRITE]", "✘ [DB_IN_MUST_READ]", "⚠ [DB_SERVER_MISMATCH]"],
            _cut.FindAll(".evnobex-df-validation-msg").Select(m => string.Join(' ', m.TextContent.Split(' ')[..2])));
        Assert.Equal(2, _cut.FindAll(".evnobex-df-validation-error").Count);
        var sent = System.Text.Json.JsonSerializer.SerializeToElement(module.Invocations["setConnections"].Last().Arguments[1], System.Text.Json.JsonSerializerOptions.Web);
        // The canvas payload carries the same three severities in the same order.
        Assert.Equal(["error", "error", "warning"], sent[0].GetProperty("validation").EnumerateArray().Select(v => v.GetProperty("severity").GetString()));
    }
}
