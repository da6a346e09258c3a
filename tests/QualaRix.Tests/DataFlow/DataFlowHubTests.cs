/*
 * Integration tests that start the example host through WebApplicationFactory and talk to its
 * data-flow SignalR hub as a designer, a monitor and a service worker. ConnectAsync routes the hub
 * client through the in-memory test server with long polling. It uses JSON settings that read
 * enums as strings and connector configs through ConnectorConfigConverter. Hub pushes are captured
 * with TaskCompletionSource or a semaphore and awaited with a ten-second limit, so a missing
 * message fails the test instead of hanging it. The last test calls DataFlowWorkerStub.TestAsync
 * directly against local TCP ports.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using QualaRix.DataFlow;
using QualaRix.Stubs;

namespace QualaRix.Tests.DataFlow;

/// <summary>The data-flow hub as the example host maps it, reached the way the live designer and a worker reach it.</summary>
public class DataFlowHubTests(WebApplicationFactory<Program> factory) : IClassFixture<WebApplicationFactory<Program>>
{
    /// <summary>
    /// Upper bound on each wait for a hub message.
    /// </summary>
    static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    async Task<HubConnection> ConnectAsync()
    {
        var connection = new HubConnectionBuilder()
            .WithUrl(new Uri(factory.Server.BaseAddress, "evnobex-dataflowhub"), o =>
            {
                // The test server's handler carries the requests in memory, so no network socket
                // is opened.
                o.HttpMessageHandlerFactory = _ => factory.Server.CreateHandler();
                // Long polling uses only HTTP requests, which the in-memory handler can carry.
                o.Transports = HttpTransportType.LongPolling;
            })
            .AddJsonProtocol(o =>
            {
                o.PayloadSerializerOptions.Converters.Add(new JsonStringEnumConverter());
                // The converter lets configs arrive as their concrete subtypes, which the
                // monitoring test asserts.
                o.PayloadSerializerOptions.Converters.Add(new ConnectorConfigConverter());
            })
            .Build();
        await connection.StartAsync();
        return connection;
    }

    static string TempDirWithCsv()
    {
        // Each call creates a new temp directory with one orders.csv holding a header and one data
        // row.
        var dir = Directory.CreateTempSubdirectory("dataflow-hub-").FullName;
        File.WriteAllLines(Path.Combine(dir, "orders.csv"), ["id,customer,total,ordered_at", "7,Ann,19.90,2025-01-05"]);
        return dir;
    }

    [Fact]
    public async Task Monitoring_sends_flows_with_their_connector_settings_then_status_snapshots()
    {
        await using var designer = await ConnectAsync();
        var flows = new TaskCompletionSource<List<DataFlowDefinition>>();
        var status = new TaskCompletionSource<FlowExecutionSnapshot>();
        // TrySetResult keeps only the first message, so later list or status pushes are ignored.
        designer.On<List<DataFlowDefinition>>("ReceiveFlowList", f => flows.TrySetResult(f));
        designer.On<FlowExecutionSnapshot>("ReceiveFlowStatus", s => status.TrySetResult(s));

        await designer.InvokeAsync("StartFlowMonitoring", 1000);

        var list = await flows.Task.WaitAsync(Wait);
        var configs = list.SelectMany(f => f.Steps).SelectMany(s => s.Ports).Select(p => p.Config).OfType<ConnectorConfig>().ToList();
        Assert.NotEmpty(configs);
        // Every config must deserialize to a concrete subtype, not to the base type.
        Assert.All(configs, c => Assert.NotEqual(typeof(ConnectorConfig), c.GetType()));
        var snapshot = await status.Task.WaitAsync(Wait);
        // The status snapshot must belong to one of the listed flows.
        Assert.Contains(list, f => f.Id == snapshot.FlowId);
        await designer.InvokeAsync("StopFlowMonitoring");
    }

    [Fact]
    public async Task A_saved_flow_is_echoed_and_its_file_source_fields_are_discovered()
    {
        await using var designer = await ConnectAsync();
        var saved = new TaskCompletionSource<DataFlowDefinition>();
        designer.On<DataFlowDefinition>("FlowSaved", f => saved.TrySetResult(f));
        // The default File ports are built, then the first port's config is swapped for one
        // pointing at the temp directory with a *.csv pattern.
        var ports = SyntheticFlowGenerator.CreateDefaultPorts(ConnectorType.File);
        ports[0] = ports[0] with { Config = new FileConnectorConfig { Type = ConnectorType.File, Path = TempDirWithCsv(), FilePattern = "*.csv" } };
        var flow = new DataFlowDefinition { Steps = [new DataFlowStep { Name = "orders", Ports = ports }] };

        await designer.InvokeAsync("SaveFlow", flow);

        // The echoed flow's step InConfig comes back as a FileConnectorConfig.
        Assert.IsType<FileConnectorConfig>((await saved.Task.WaitAsync(Wait)).Steps[0].InConfig);
        var schema = await designer.InvokeAsync<ConnectorSchema?>("DiscoverSchema", flow.Id, flow.Steps[0].Id);
        Assert.Equal("orders.csv", schema!.SourceName);
        // Types are inferred from the single data row: 7 is integer, Ann is varchar, 19.90 is
        // decimal and 2025-01-05 is timestamp.
        Assert.Equal(["id integer", "customer varchar", "total decimal", "ordered_at timestamp"], schema.Fields.Select(f => $"{f.Name} {f.DataType}"));
        // An unknown step id gives null rather than an error.
        Assert.Null(await designer.InvokeAsync<ConnectorSchema?>("DiscoverSchema", flow.Id, "no-such-step"));
    }

    [Fact]
    public async Task A_connection_test_goes_to_the_service_worker_and_its_answer_back_to_the_designer()
    {
        await using var worker = await ConnectAsync();
        // The worker answers each forwarded request by running the stub check and pushing the
        // result back with the caller id it received.
        worker.On<string, ConnectorConfig>("TestConnectionRequest", async (caller, config) =>
        {
            var (success, error) = await DataFlowWorkerStub.TestAsync(config, default);
            await worker.InvokeAsync("PushTestConnectionResult", caller, success, error);
        });
        // Registering under svc-test makes this connection the target of TestConnection requests
        // for that service.
        await worker.InvokeAsync("RegisterService", "svc-test");
        // A client that only monitors the service does not get the configs sent to it.
        await using var monitor = await ConnectAsync();
        var overheard = 0;
        // Counts any request that reaches the monitor; the test expects none.
        monitor.On<string, ConnectorConfig>("TestConnectionRequest", (_, _) => overheard++);
        await monitor.InvokeAsync("SubscribeToService", "svc-test");
        await using var designer = await ConnectAsync();
        var answers = new List<(bool, string?)>();
        // Released once per result, so each TestConnection waits for its own answer before the
        // next one is sent.
        var got = new SemaphoreSlim(0);
        designer.On<bool, string?>("ReceiveTestConnectionResult", (ok, error) => { answers.Add((ok, error)); got.Release(); });

        await designer.InvokeAsync("TestConnection", "svc-test", new FileConnectorConfig { Type = ConnectorType.File, Path = TempDirWithCsv() });
        await got.WaitAsync(Wait);
        await designer.InvokeAsync("TestConnection", "svc-test", new FileConnectorConfig { Type = ConnectorType.File, Path = "/no/such/dir" });
        await got.WaitAsync(Wait);

        // The existing directory succeeds with no error. The missing one fails with a
        // directory-not-found message naming the path.
        Assert.Equal([(true, null), (false, "Directory not found: /no/such/dir")], answers);
        Assert.Equal(0, overheard);
    }

    [Fact]
    public async Task The_stand_in_worker_reaches_for_what_each_config_names()
    {
        // Port 0 lets the operating system pick a free port, and this listener stays open to
        // accept connections.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var open = ((IPEndPoint)listener.LocalEndpoint).Port;
        // The second listener only reserves a free port and is stopped right after, so connections
        // to that port are expected to fail.
        var stopped = new TcpListener(IPAddress.Loopback, 0);
        stopped.Start();
        var closed = ((IPEndPoint)stopped.LocalEndpoint).Port;
        stopped.Stop();
        try
        {
            // FTP/SFTP, database and Kafka configs succeed when they name the open port. In the
            // connection string the port follows the comma in Server, and in the broker list the
            // open port is the first entry.
            Assert.Equal((true, null), await DataFlowWorkerStub.TestAsync(new FtpSftpConnectorConfig { Type = ConnectorType.FtpSftp, Host = "127.0.0.1", Port = open }, default));
            Assert.False((await DataFlowWorkerStub.TestAsync(new FtpSftpConnectorConfig { Type = ConnectorType.FtpSftp, Host = "127.0.0.1", Port = closed }, default)).Success);
            Assert.Equal((true, null), await DataFlowWorkerStub.TestAsync(new DatabaseConnectorConfig
                { Type = ConnectorType.Database, Provider = DatabaseProvider.SqlServer, ConnectionString = $"Server=127.0.0.1,{open};Database=x;" }, default));
            Assert.Equal((true, null), await DataFlowWorkerStub.TestAsync(new KafkaConnectorConfig { Type = ConnectorType.Kafka, BrokerList = $"127.0.0.1:{open},other:9092" }, default));
            // Configs with nothing usable fail with a message: an email config with no host, an
            // API endpoint that is not an http(s) URL, and any webhook config.
            Assert.Equal((false, "No host is set."), await DataFlowWorkerStub.TestAsync(new EmailConnectorConfig { Type = ConnectorType.Email }, default));
            Assert.Equal((false, "Not an http(s) URL: /items"), await DataFlowWorkerStub.TestAsync(new ApiConnectorConfig { Type = ConnectorType.Api, Endpoint = "/items" }, default));
            Assert.Equal((false, "A Webhook connector has no endpoint to reach."), await DataFlowWorkerStub.TestAsync(new WebhookConnectorConfig { Type = ConnectorType.Webhook }, default));
        }
        finally
        {
            // Only the open listener still needs stopping.
            listener.Stop();
        }
    }
}
