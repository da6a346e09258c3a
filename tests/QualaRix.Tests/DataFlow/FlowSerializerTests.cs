/*
 * Round-trips a three-step flow through FlowSerializer's byte export and import. It checks that
 * each concrete connector config type and its values survive, that stripCredentials masks or
 * clears each kind of secret in the exported copy while the flow passed in keeps its own, and that
 * DeserializeList accepts an array, a single object or JSON null.
 */
using QualaRix.DataFlow;

namespace QualaRix.Tests.DataFlow;

public class FlowSerializerTests
{
    /// <summary>
    /// Builds a new flow on every call, so no test sees another's changes; each step has one port
    /// with a different config type carrying secrets.
    /// </summary>
    static DataFlowDefinition Flow() => new()
    {
        Name = "Sync",
        Steps =
        [
            new DataFlowStep { Name = "Read", Ports = [new StepPort { Direction = PortDirection.Out, Config = new DatabaseConnectorConfig { Name = "db", Type = ConnectorType.Database, ConnectionString = "Host=a;Password=x" } }] },
            new DataFlowStep { Name = "Mail", Ports = [new StepPort { Direction = PortDirection.In, Config = new EmailConnectorConfig { Name = "mail", Type = ConnectorType.Email, Password = "pw", SmtpPassword = "spw", OAuth2ClientSecret = "sec" } }] },
            new DataFlowStep { Name = "Files", Ports = [new StepPort { Direction = PortDirection.In, Config = new FtpSftpConnectorConfig { Name = "ftp", Type = ConnectorType.FtpSftp, Host = "h", Password = "fpw" } }] },
        ],
    };

    [Fact]
    public void Export_and_import_keep_each_concrete_config_type()
    {
        var back = FlowSerializer.ImportFromBytes(FlowSerializer.ExportToBytes(Flow()))!;

        Assert.Equal("Sync", back.Name);
        var configs = back.Steps.Select(s => s.Ports[0].Config).ToList();
        Assert.Equal("Host=a;Password=x", Assert.IsType<DatabaseConnectorConfig>(configs[0]).ConnectionString);
        Assert.Equal("pw", Assert.IsType<EmailConnectorConfig>(configs[1]).Password);
        Assert.Equal("h", Assert.IsType<FtpSftpConnectorConfig>(configs[2]).Host);
        // The type is written as a camel-case enum name, and the space after the colon shows
        // Serialize indents its output.
        Assert.Contains("\"type\": \"ftpSftp\"", FlowSerializer.Serialize(Flow()));
    }

    [Fact]
    public void Export_with_credentials_stripped_masks_and_clears_secrets_but_not_the_source()
    {
        var flow = Flow();
        var back = FlowSerializer.ImportFromBytes(FlowSerializer.ExportToBytes(flow, stripCredentials: true))!;

        // A database connection string is replaced by "***" rather than emptied.
        Assert.Equal("***", ((DatabaseConnectorConfig)back.Steps[0].Ports[0].Config!).ConnectionString);
        var mail = (EmailConnectorConfig)back.Steps[1].Ports[0].Config!;
        // The email password becomes an empty string, while the SMTP password and OAuth2 client
        // secret become null.
        Assert.Equal(("", null, null), (mail.Password, mail.SmtpPassword, mail.OAuth2ClientSecret));
        Assert.Equal("", ((FtpSftpConnectorConfig)back.Steps[2].Ports[0].Config!).Password);
        // The flow that was exported still holds its password, so stripping works on a copy.
        Assert.Equal("pw", ((EmailConnectorConfig)flow.Steps[1].Ports[0].Config!).Password);
    }

    [Fact]
    public void DeserializeList_reads_an_array_or_a_single_flow()
    {
        var one = FlowSerializer.Serialize(Flow());
        Assert.Single(FlowSerializer.DeserializeList(one));
        Assert.Equal(2, FlowSerializer.DeserializeList($"[{one},{one}]").Count);
        // JSON null yields an empty list, not null.
        Assert.Empty(FlowSerializer.DeserializeList("null"));
    }
}
