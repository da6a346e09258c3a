using System.Text.Json;
using Bunit;
using Evnobex.Components.Common;
using Evnobex.Components.Tools;
using QualaRix.DataFlow;
using QualaRix.Example.Components.Pages;

namespace QualaRix.Tests.DataFlow;

/// <summary>The designer's jobs, driven through the /dataflow example page in sandbox mode.</summary>
public class DataFlowDesignerTests : BunitContext
{
    const string Module = "./_content/QualaRix/js/evnobexDataFlow.js";
    readonly BunitJSModuleInterop _module;

    public DataFlowDesignerTests()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        _module = JSInterop.SetupModule(Module);
    }

    IRenderedComponent<EvnobexRoot> RenderPage() => Render<EvnobexRoot>(p => p.AddChildContent<DataFlowDesigner>());

    /// <summary>The last nodes or connections sent to the canvas, as the browser receives them.</summary>
    JsonElement Sent(string function) =>
        JsonSerializer.SerializeToElement(_module.Invocations[function].Last().Arguments[1], JsonSerializerOptions.Web);

    [Fact]
    public void Sandbox_lists_the_sample_flows_and_selecting_one_draws_its_steps_and_connections()
    {
        var cut = RenderPage();

        Assert.Equal(["Customer Data Sync", "Daily Invoice Import", "Report Generation", "File Migration Job",
            "Email Attachment Extractor", "API Data Collector", "Log Archive Pipeline"],
            cut.FindAll(".evnobex-df-flow-label").Select(e => e.TextContent));
        Assert.Contains("SANDBOX", cut.Find(".evnobex-df-statusbar").TextContent);

        cut.FindAll(".evnobex-df-flow-item")[2].Click();

        var nodes = Sent("setNodes");
        Assert.Equal(["Fetch from source", "Filter attachments", "Transform data", "Write to destination"],
            nodes.EnumerateArray().Select(n => n.GetProperty("name").GetString()));
        var first = nodes[0];
        Assert.Equal("kafka", first.GetProperty("stepType").GetString());
        Assert.Equal(100, first.GetProperty("canvasX").GetDouble());
        Assert.Equal(["in", "out", "error"], first.GetProperty("ports").EnumerateArray().Select(p => p.GetProperty("name").GetString()));
        Assert.Equal(StepPortEdge.Bottom, first.GetProperty("ports")[2].GetProperty("edge").GetInt32());
        var connections = Sent("setConnections");
        Assert.Equal(3, connections.GetArrayLength());
        Assert.Equal(first.GetProperty("id").GetString(), connections[0].GetProperty("sourceStepId").GetString());
        Assert.Contains("Report Generation", cut.Find(".evnobex-df-flow-name").TextContent);
    }
}
