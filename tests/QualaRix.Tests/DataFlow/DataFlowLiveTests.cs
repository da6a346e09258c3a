/*
 * Starts the example host on a real loopback port, renders the data-flow designer inside the root
 * component pointed at that host's hub, and checks one run from start to finish. The test checks
 * three things: flows and status arrive over the hub, Run and Stop come back as status callbacks,
 * and a port connection test succeeds. The designer's script module is recorded in loose mode, so
 * the node list it was sent can be read back to pick a node. The bUnit context is disposed before
 * the host.
 */
using Bunit;
using Evnobex.Components.Common;
using Evnobex.Components.Tools;
using Microsoft.AspNetCore.Mvc.Testing;
using QualaRix.DataFlow;

namespace QualaRix.Tests.DataFlow;

/// <summary>The designer connected to the example host's hub (on a loopback port), with the stand-in worker answering tests.</summary>
public class DataFlowLiveTests : BunitContext, IAsyncLifetime
{
    /// <summary>
    /// xUnit makes a new class instance for each test, so each test gets its own host.
    /// </summary>
    readonly WebApplicationFactory<Program> _host = new();
    readonly BunitJSModuleInterop _module;

    public DataFlowLiveTests()
    {
        // Loose mode answers JS calls the test never planned with default values instead of
        // failing the render.
        JSInterop.Mode = JSRuntimeMode.Loose;
        // The designer's calls into its script, such as setNodes, are recorded here and read back
        // later in the test.
        _module = JSInterop.SetupModule("./_content/QualaRix/js/evnobexDataFlow.js");
        // Port 0 lets the OS choose a free port, and Kestrel serves on a real socket so that a hub
        // client can connect.
        _host.UseKestrel(0);
        // The server is listening before the test renders the designer, which connects as soon as
        // it starts.
        _host.StartServer();
    }

    /// <summary>
    /// Nothing to prepare here, because the host is built and started in the constructor.
    /// </summary>
    public Task InitializeAsync() => Task.CompletedTask;

    /// <summary>Status messages re-render the designer every 2 s; an action that met a stale element is tried again.</summary>
    static void Act(Action action)
    {
        // At most three attempts are made. The filter swallows the event-handler error on attempts
        // 1 and 2 and lets the third one escape, and any other exception escapes at once.
        for (var attempt = 1; ; attempt++)
        {
            try { action(); return; }
            catch (Bunit.Rendering.UnknownEventHandlerIdException) when (attempt < 3) { }
        }
    }

    /// <summary>The designer (and its hub connection) goes first, so the host stops without waiting for it.</summary>
    async Task IAsyncLifetime.DisposeAsync()
    {
        // This is the BunitContext's own DisposeAsync, which disposes the rendered designer and so
        // closes its hub connection.
        await DisposeAsync();
        await _host.DisposeAsync();
    }

    [Fact]
    public async Task Live_the_hub_fills_the_flow_list_and_status_bar_and_answers_run_stop_and_a_port_test()
    {
        var received = new List<DataFlowCallbackData>();
        // The hub path is appended to the base address of the port that was actually bound.
        var hubUrl = new Uri(_host.ClientOptions.BaseAddress, "evnobex-dataflowhub").ToString();
        var cut = Render<EvnobexRoot>(p => p.AddChildContent<EvnobexDataFlow>(d => d
            .Add(x => x.HubUrl, hubUrl)
            .Add(x => x.Services, [new EvnobexDataFlowConfig()])
            .Add(x => x.OnFlowStatusReceived, data => received.Add(data))));
        var designer = cut.FindComponent<EvnobexDataFlow>().Instance;
        // Ten seconds leaves room for the hub to connect and for several status messages at the 2
        // s cadence.
        var wait = TimeSpan.FromSeconds(10);

        // The flow list is filled only from the hub's answer, so its items show that the
        // connection works.
        cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindAll(".evnobex-df-flow-item")), wait);
        cut.WaitForAssertion(() => Assert.Contains("items processed", cut.Find(".evnobex-df-statusbar").TextContent), wait);
        // The status bar must not show sandbox mode while the designer is connected to a live hub.
        Assert.DoesNotContain("SANDBOX", cut.Find(".evnobex-df-statusbar").TextContent);

        // The active flow's name is read before Run, so its callback can be told apart from other
        // status updates.
        var flowName = cut.Find(".evnobex-df-flow-item.active .evnobex-df-flow-label").TextContent;
        Act(() => cut.Find(".evnobex-df-btn-run").Click());
        // The first status after Run is Running with an empty StepResults list, because no step
        // has finished yet.
        cut.WaitForAssertion(() => Assert.Contains(received, r => r.Snapshot!.FlowName == flowName && r.Snapshot.Status == FlowExecutionStatus.Running && r.Snapshot.StepResults.Count == 0), wait);
        Act(() => cut.Find(".evnobex-df-btn-stop").Click());
        cut.WaitForAssertion(() => Assert.Contains(received, r => r.Snapshot!.Status == FlowExecutionStatus.Cancelled), wait);
        // Once the run is cancelled, the Run button is enabled again.
        Assert.False(cut.Find(".evnobex-df-btn-run").HasAttribute("disabled"));

        // The last step (never a filter) has a connected In port; point it at a directory the worker can look for.
        var nodes = System.Text.Json.JsonSerializer.SerializeToElement(_module.Invocations["setNodes"].Last().Arguments[1], System.Text.Json.JsonSerializerOptions.Web);
        await cut.InvokeAsync(() => designer.OnNodeSelected(nodes[nodes.GetArrayLength() - 1].GetProperty("id").GetString()!));
        // A real directory is created so that the File connector has an existing path to look for.
        var dir = Directory.CreateTempSubdirectory("dataflow-live-").FullName;
        Act(() => cut.FindAll(".evnobex-df-port-panel .evnobex-df-prop-group").First(g => g.QuerySelector("label")?.TextContent == "Connector")
            .QuerySelector("select")!.Change("File"));
        Act(() => cut.FindAll(".evnobex-df-port-panel .evnobex-df-prop-group").First(g => g.QuerySelector("label")?.TextContent == "Path")
            .QuerySelector("input")!.Change(dir));
        Act(() => cut.Find(".evnobex-df-btn-port-test").Click());
        cut.WaitForAssertion(() => Assert.Contains("✔ Success", cut.Find(".evnobex-df-test-result").TextContent), wait);
    }
}
