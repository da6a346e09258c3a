/*
 * Checks the static lookup tables for database providers and email presets, and
 * SyntheticFlowGenerator: seeded flows that repeat for the same seed, snapshots that move each
 * flow through a fixed status cycle, and the default ports a step gets for its connector type and
 * router mode.
 */
using QualaRix.DataFlow;

namespace QualaRix.Tests.DataFlow;

public class PresetsAndSyntheticTests
{
    [Fact]
    public void Database_providers_are_grouped_with_their_templates()
    {
        // Maps each category name to its provider count; Item2 is the provider sequence of a
        // group.
        var groups = DatabaseProviderInfo.GetGrouped().ToDictionary(g => g.Category, g => g.Item2.Count());
        // 22 providers across three categories; adding or moving a provider changes these counts.
        Assert.Equal(new Dictionary<string, int> { ["RDBMS"] = 8, ["Cloud SQL"] = 9, ["Data Warehouse"] = 5 }, groups);
        Assert.Equal(5432, DatabaseProviderInfo.GetMeta(DatabaseProvider.PostgreSql).DefaultPort);
        Assert.Contains("{host}", DatabaseProviderInfo.GetMeta(DatabaseProvider.SqlServer).ConnectionTemplate);
    }

    [Fact]
    public void Email_presets_give_hosts_and_ports_and_none_for_custom()
    {
        // Get returns null for Custom, hence the null-forgiving operator here and the Null
        // assertion below.
        var gmail = EmailProviderPresets.Get(EmailProvider.GmailAppPassword)!;
        Assert.Equal(("imap.gmail.com", "smtp.gmail.com", 587), (gmail.ImapHost, gmail.SmtpHost, gmail.SmtpPort));
        Assert.Null(EmailProviderPresets.Get(EmailProvider.Custom));
    }

    [Fact]
    public void Synthetic_generator_gives_repeatable_flows_and_a_status_cycle()
    {
        var flows = new SyntheticFlowGenerator(42).GetFlows();
        Assert.Equal(flows.Select(f => f.Name), new SyntheticFlowGenerator(42).GetFlows().Select(f => f.Name));
        Assert.All(flows, f =>
        {
            Assert.InRange(f.Steps.Count, 2, 4);
            // Each flow is a chain: n steps joined by n-1 connections.
            Assert.Equal(f.Steps.Count - 1, f.Connections.Count);
        });

        var gen = new SyntheticFlowGenerator(7);
        var last = new Dictionary<string, FlowExecutionStatus>();
        // 60 snapshots from seed 7; a flow seen for the first time counts as Pending, and each
        // snapshot must be the next allowed status for its flow.
        for (var i = 0; i < 60; i++)
        {
            var snap = gen.NextSnapshot();
            var expected = last.GetValueOrDefault(snap.FlowId, FlowExecutionStatus.Pending) switch
            {
                FlowExecutionStatus.Pending => [FlowExecutionStatus.Running],
                FlowExecutionStatus.Running => new[] { FlowExecutionStatus.Completed, FlowExecutionStatus.Failed },
                _ => [FlowExecutionStatus.Pending],
            };
            Assert.Contains(snap.Status, expected);
            last[snap.FlowId] = snap.Status;
        }
    }

    [Fact]
    public void Default_ports_depend_on_the_step_type_and_router_mode()
    {
        Assert.Equal(["in", "out", "error"], SyntheticFlowGenerator.CreateDefaultPorts(ConnectorType.File).Select(p => p.Name));
        // A Router splits by default into two route ports; Merge mode instead takes two source
        // ports.
        Assert.Equal(["in", "route-1", "route-2", "error"], SyntheticFlowGenerator.CreateDefaultPorts(ConnectorType.Router).Select(p => p.Name));
        Assert.Equal(["source-1", "source-2", "out", "error"], SyntheticFlowGenerator.CreateDefaultPorts(ConnectorType.Router, RouterMode.Merge).Select(p => p.Name));
    }
}
