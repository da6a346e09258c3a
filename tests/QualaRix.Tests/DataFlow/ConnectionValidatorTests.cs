/*
 * Checks ConnectionValidator.Validate on minimal flows. Link joins one step's out port to another
 * step's in port with the given configs, and Codes reduces the results to their codes in order.
 * Each case sets up configs that break one rule, several rules at once or none, and the last case
 * validates a lone filter step with no connections.
 */
using QualaRix.DataFlow;

namespace QualaRix.Tests.DataFlow;

public class ConnectionValidatorTests
{
    static DataFlowDefinition Link(ConnectorConfig? source, ConnectorConfig? target)
    {
        var from = new DataFlowStep { Ports = [new StepPort { Direction = PortDirection.Out, Config = source }] };
        var to = new DataFlowStep { Ports = [new StepPort { Direction = PortDirection.In, Config = target }] };
        return new DataFlowDefinition
        {
            Steps = [from, to],
            Connections = [new DataFlowConnection { SourceStepId = from.Id, SourcePortId = from.Ports[0].Id, TargetStepId = to.Id, TargetPortId = to.Ports[0].Id }],
        };
    }

    static string[] Codes(DataFlowDefinition flow) => ConnectionValidator.Validate(flow).Select(v => v.Code).ToArray();

    /// <summary>
    /// A Database config with only its mode and connection string set; the connection string is
    /// empty unless given.
    /// </summary>
    static DatabaseConnectorConfig Db(DatabaseOperationMode mode, string cs = "") => new() { Type = ConnectorType.Database, OperationMode = mode, ConnectionString = cs };

    [Fact]
    public void Each_broken_rule_gives_its_code()
    {
        // A file source feeding an API target yields an error code followed by an info code.
        Assert.Equal(["FILE_REQUIRES_FILE", "API_INFO"], Codes(Link(new FileConnectorConfig(), new ApiConnectorConfig())));
        Assert.Equal(["DB_OUT_MUST_WRITE"], Codes(Link(Db(DatabaseOperationMode.Query), new FileConnectorConfig())));
        // Both ends are in write mode on different hosts, so the target must read and the servers
        // differ.
        Assert.Equal(["DB_IN_MUST_READ", "DB_SERVER_MISMATCH"], Codes(Link(Db(DatabaseOperationMode.TableWrite, "Host=a"), Db(DatabaseOperationMode.TableWrite, "Host=b"))));
        Assert.Equal(["EMAIL_OUT_TERMINAL"], Codes(Link(new EmailConnectorConfig { SmtpHost = "smtp.x" }, new FileConnectorConfig())));
        // A null target config still lets the source's own rule be reported.
        Assert.Equal(["WEBHOOK_READ_ONLY"], Codes(Link(new WebhookConnectorConfig(), null)));
        Assert.Equal(["KAFKA_READ_ONLY"], Codes(Link(new KafkaConnectorConfig(), null)));
    }

    [Fact]
    public void Valid_links_give_no_result()
    {
        Assert.Empty(Codes(Link(new FileConnectorConfig(), new FileConnectorConfig())));
        // Writing then querying on the same host is valid.
        Assert.Empty(Codes(Link(Db(DatabaseOperationMode.TableWrite, "Host=a"), Db(DatabaseOperationMode.Query, "Host=a"))));
        // Email sent to the same account it reads from is traceable, so not terminal.
        Assert.Empty(Codes(Link(new EmailConnectorConfig { SmtpHost = "m", Username = "u" }, new EmailConnectorConfig { Host = "m", Username = "u" })));
    }

    [Fact]
    public void A_filter_at_the_edge_of_a_flow_or_with_a_foreign_config_is_reported()
    {
        var filter = new DataFlowStep
        {
            Name = "F",
            Ports = [new StepPort { Direction = PortDirection.In, Config = new FilterConnectorConfig { Type = ConnectorType.Filter } },
                     new StepPort { Direction = PortDirection.Out, Config = new FileConnectorConfig() }],
        };
        var results = ConnectionValidator.Validate(new DataFlowDefinition { Steps = [filter] });

        // The lone filter sits at the flow's edge, and its out port carries a file config. Both
        // results name the step's id as ConnectionId, and the second is only Info.
        Assert.Equal(["FILTER_POSITION", "FILTER_NO_CONFIG"], results.Select(r => r.Code));
        Assert.All(results, r => Assert.Equal(filter.Id, r.ConnectionId));
        Assert.Equal(ValidationSeverity.Info, results[1].Severity);
    }
}
