/*
 * Drives the data-flow designer end to end under bUnit. Each test renders the example page, stops
 * the sandbox status loop, then acts through rendered controls or by calling the designer's public
 * canvas callbacks (OnNodeSelected, OnConnectionCreated and the like) inside InvokeAsync. No real
 * browser is involved: the canvas script module is a loose bUnit mock. What the designer would
 * draw is read back from its recorded setNodes and setConnections calls, serialized with web JSON
 * options so property names are camel-cased as the browser gets them. Elements are found again
 * after each change because every event re-renders the markup.
 */
using System.Text;
using System.Text.Json;
using AngleSharp.Dom;
using Bunit;
using Evnobex.Components.Common;
using Evnobex.Components.Tools;
using Microsoft.AspNetCore.Components.Web;
using QualaRix.DataFlow;
using QualaRix.Example.Components.Pages;

namespace QualaRix.Tests.DataFlow;

/// <summary>The designer's jobs, driven through the /dataflow example page in sandbox mode.</summary>
public class DataFlowDesignerTests : BunitContext
{
    /// <summary>
    /// Path of the canvas script module the designer imports; it must match exactly, or the calls
    /// would not be recorded on _module.
    /// </summary>
    const string Module = "./_content/QualaRix/js/evnobexDataFlow.js";
    /// <summary>
    /// Mocked module whose Invocations, keyed by script function name, give the tests every call
    /// the designer made to the canvas.
    /// </summary>
    readonly BunitJSModuleInterop _module;

    public DataFlowDesignerTests()
    {
        // Loose mode makes every call without a setup return its default value instead of failing,
        // so the tests set up only the calls whose result matters, such as clientToCanvas,
        // pickTextFile and confirm.
        JSInterop.Mode = JSRuntimeMode.Loose;
        _module = JSInterop.SetupModule(Module);
    }

    IRenderedComponent<EvnobexRoot> RenderPage()
    {
        // The page renders as child content of EvnobexRoot; FindComponent later digs the
        // EvnobexDataFlow out of that tree.
        var cut = Render<EvnobexRoot>(p => p.AddChildContent<DataFlowDesigner>());
        // Stopped straight after the first render, before any test looks up an element.
        StopStatusLoop(Designer(cut));
        return cut;
    }

    /// <summary>
    /// Ends the sandbox status loop, which re-renders every 2 s from another thread and would make an
    /// element found by a test stale before its event fires.
    /// </summary>
    internal static void StopStatusLoop(EvnobexDataFlow designer) =>
        ((CancellationTokenSource)typeof(EvnobexDataFlow).GetField("_sandboxCts", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!
            .GetValue(designer)!).Cancel();

    /// <summary>
    /// Returns the live component instance, so calls on it change the same state the rendered
    /// markup shows.
    /// </summary>
    static EvnobexDataFlow Designer(IRenderedComponent<EvnobexRoot> cut) => cut.FindComponent<EvnobexDataFlow>().Instance;

    /// <summary>The last nodes or connections sent to the canvas, as the browser receives them.</summary>
    JsonElement Sent(string function) =>
        JsonSerializer.SerializeToElement(_module.Invocations[function].Last().Arguments[1], JsonSerializerOptions.Web);

    /// <summary>
    /// Reads the id of a serialized step, port or connection; GetProperty throws if it is absent,
    /// failing the test.
    /// </summary>
    static string Id(JsonElement e) => e.GetProperty("id").GetString()!;

    /// <summary>
    /// Finds the id of the port with this name on a serialized step; First throws when no port has
    /// that name.
    /// </summary>
    static string PortId(JsonElement node, string name) =>
        Id(node.GetProperty("ports").EnumerateArray().First(p => p.GetProperty("name").GetString() == name));

    /// <summary>The input under the first label with this text, in the properties panel or only in its port panel.</summary>
    static IElement Field(IRenderedComponent<EvnobexRoot> cut, string label, bool portPanel = false) =>
        cut.FindAll($"{(portPanel ? ".evnobex-df-port-panel" : ".evnobex-df-properties")} .evnobex-df-prop-group")
            .First(g => g.QuerySelector("label")?.TextContent == label)
            .QuerySelector("input, select, textarea")!;

    /// <summary>
    /// Opens the main menu and clicks its first item, New; the tests use item 1 as Save, 2 as
    /// Export and 3 as Import.
    /// </summary>
    static void NewFlow(IRenderedComponent<EvnobexRoot> cut)
    {
        cut.Find(".evnobex-df-btn-menu").Click();
        cut.FindAll(".evnobex-df-menu-item")[0].Click();
    }

    /// <summary>
    /// Clicks the palette entry whose icon canvas carries this data-icon; a click adds a step of
    /// that kind to the active flow without any drop position.
    /// </summary>
    void AddFromPalette(IRenderedComponent<EvnobexRoot> cut, string icon) =>
        cut.Find($".evnobex-df-palette-item:has(canvas[data-icon={icon}])").Click();

    [Fact]
    public void Sandbox_lists_the_sample_flows_and_selecting_one_draws_its_steps_and_connections()
    {
        var cut = RenderPage();

        // The seven sandbox samples appear in this order, and the index clicked below relies on
        // it.
        Assert.Equal(["Customer Data Sync", "Daily Invoice Import", "Report Generation", "File Migration Job",
            "Email Attachment Extractor", "API Data Collector", "Log Archive Pipeline"],
            cut.FindAll(".evnobex-df-flow-label").Select(e => e.TextContent));
        Assert.Contains("SANDBOX", cut.Find(".evnobex-df-statusbar").TextContent);

        // Index 2 is Report Generation; selecting it sends that flow's steps and connections to
        // the canvas, which Sent reads from the last calls.
        cut.FindAll(".evnobex-df-flow-item")[2].Click();

        var nodes = Sent("setNodes");
        Assert.Equal(["Fetch from source", "Filter attachments", "Transform data", "Write to destination"],
            nodes.EnumerateArray().Select(n => n.GetProperty("name").GetString()));
        // The first step is a source with in, out and error ports, and its error port is expected
        // on the bottom edge.
        var first = nodes[0];
        Assert.Equal("kafka", first.GetProperty("stepType").GetString());
        Assert.Equal(100, first.GetProperty("canvasX").GetDouble());
        Assert.Equal(["in", "out", "error"], first.GetProperty("ports").EnumerateArray().Select(p => p.GetProperty("name").GetString()));
        Assert.Equal(StepPortEdge.Bottom, first.GetProperty("ports")[2].GetProperty("edge").GetInt32());
        var connections = Sent("setConnections");
        Assert.Equal(3, connections.GetArrayLength());
        // Connections refer to steps by id, so the first connection starting at the first step
        // ties the two payloads together.
        Assert.Equal(Id(first), connections[0].GetProperty("sourceStepId").GetString());
        Assert.Contains("Report Generation", cut.Find(".evnobex-df-flow-name").TextContent);
    }

    [Fact]
    public async Task New_flow_gets_steps_by_click_and_drop_a_connection_by_port_drag_and_loses_both_again()
    {
        // The canvas coordinate conversion is mocked to return [420, 300], so a drop lands there
        // whatever client coordinates the event carries.
        _module.Setup<double[]?>("clientToCanvas", _ => true).SetResult([420, 300]);
        var cut = RenderPage();
        var designer = Designer(cut);

        NewFlow(cut);
        // New makes the fresh flow the active list item; beside the seven samples it is expected
        // as Flow 8.
        Assert.Equal("Flow 8", cut.Find(".evnobex-df-flow-item.active .evnobex-df-flow-label").TextContent);
        AddFromPalette(cut, "database");
        AddFromPalette(cut, "file");
        var email = cut.Find(".evnobex-df-palette-item:has(canvas[data-icon=email])");
        // DragStart on the palette entry marks what is carried, and Drop on the canvas container
        // adds it as a third step.
        email.DragStart();
        cut.Find(".evnobex-df-canvas-container").Drop(new DragEventArgs { ClientX = 500, ClientY = 400 });

        var nodes = Sent("setNodes");
        Assert.Equal(["Database Step", "File Step", "Email Step"], nodes.EnumerateArray().Select(n => n.GetProperty("name").GetString()));
        // The two clicked steps get x 100 and 380, while the dropped one takes the mocked point
        // (420, 300), not the event's (500, 400).
        Assert.Equal([100d, 380d, 420d], nodes.EnumerateArray().Select(n => n.GetProperty("canvasX").GetDouble()));
        Assert.Equal(300, nodes[2].GetProperty("canvasY").GetDouble());

        // Run on the renderer's dispatcher as a canvas callback; the first step's out port feeds
        // the second step's in port.
        await cut.InvokeAsync(() => designer.OnConnectionCreated(Id(nodes[0]), PortId(nodes[0], "out"), Id(nodes[1]), PortId(nodes[1], "in")));
        // WaitForAssertion retries because the redraw can follow the awaited call; a new
        // connection is expected to start in formatexport mode.
        cut.WaitForAssertion(() => Assert.Equal("formatexport", Sent("setConnections")[0].GetProperty("mode").GetString()));
        Assert.Contains("Connections: 1", cut.Find(".evnobex-df-status-meta").TextContent);

        // Deleting by the id read back from the canvas payload empties the connection list again.
        await cut.InvokeAsync(() => designer.OnConnectionDeleted(Id(Sent("setConnections")[0])));
        cut.WaitForAssertion(() => Assert.Equal(0, Sent("setConnections").GetArrayLength()));

        // The selected step is dragged before it is deleted.
        await cut.InvokeAsync(() => designer.OnNodeSelected(Id(nodes[1])));
        await cut.InvokeAsync(() => designer.OnNodeMoved(Id(nodes[1]), 400, 320));
        // The danger button does not delete at once: it opens a confirmation dialog, and only its
        // primary button removes the step.
        cut.Find(".evnobex-df-btn-danger").Click();
        Assert.Equal("Delete Step", cut.Find(".evnobex-df-dialog-title").TextContent);
        cut.Find(".evnobex-df-dialog .evnobex-df-btn-primary").Click();
        // Only the middle step is gone, and the dialog has closed.
        Assert.Equal(["Database Step", "Email Step"], Sent("setNodes").EnumerateArray().Select(n => n.GetProperty("name").GetString()));
        Assert.Empty(cut.FindAll(".evnobex-df-dialog"));
    }

    [Fact]
    public async Task A_step_is_edited_in_the_properties_panel()
    {
        var cut = RenderPage();
        var designer = Designer(cut);
        // Without any click, the canvas already holds the active sample flow; its first step is
        // taken.
        var ftp = Sent("setNodes")[0];
        await cut.InvokeAsync(() => designer.OnNodeSelected(Id(ftp)));

        // Name in the properties panel renames the step, and unticking Enabled changes both the
        // badge and the status sent to the canvas.
        Field(cut, "Name").Change("Fetch orders");
        cut.Find(".evnobex-df-enabled-row input").Change(false);
        Assert.Equal("Disabled", cut.Find(".evnobex-df-enabled-badge").TextContent);
        Assert.Equal("disabled", Sent("setNodes")[0].GetProperty("status").GetString());
        Assert.Equal("Fetch orders", Sent("setNodes")[0].GetProperty("name").GetString());

        // The port panel has a Name field of its own, separate from the step's; portPanel picks
        // the one there.
        Field(cut, "Name", portPanel: true).Change("SFTP inbox");
        Field(cut, "Host").Change("files.local");
        // GetAttribute reads the re-rendered value attribute, showing that the change was stored
        // and rendered back, not merely typed.
        Assert.Equal("SFTP inbox", Field(cut, "Name", portPanel: true).GetAttribute("value"));
        Assert.Equal("files.local", Field(cut, "Host").GetAttribute("value"));

        // Tab 1 is the out port: its status row names the step it feeds, and unticking it sends
        // isEnabled false for that port.
        cut.FindAll(".evnobex-df-port-tab")[1].Click();
        Assert.Contains("→ Filter attachments", cut.Find(".evnobex-df-port-status-row").TextContent);
        cut.Find(".evnobex-df-port-status-row input[type=checkbox]").Change(false);
        Assert.False(Sent("setNodes")[0].GetProperty("ports")[1].GetProperty("isEnabled").GetBoolean());

        cut.FindAll(".evnobex-df-port-tab")[0].Click();
        // Changing the in port's connector swaps the whole field set; the list holds the new
        // connector's labels in order.
        Field(cut, "Connector").Change("Kafka");
        Assert.Equal(["Connector", "Name", "Broker List", "Topic", "Group ID", "Offset Reset"],
            cut.FindAll(".evnobex-df-port-panel .evnobex-df-prop-group > label").Select(l => l.TextContent));

        // The selector skips the port test button to reach the add-filter button; the new filter
        // is the second row, index 1.
        cut.Find("button.evnobex-df-btn-sm:not(.evnobex-df-btn-port-test)").Click(); // + Add Filter
        var row = cut.FindAll(".evnobex-df-filter-row")[1];
        // Rows are looked up again after each Change because each change re-renders the list and
        // can replace the earlier element.
        row.QuerySelector("select")!.Change("Regex");
        cut.FindAll(".evnobex-df-filter-row")[1].QuerySelector("input[type=text]")!.Change("^report_\\d+");
        cut.FindAll(".evnobex-df-filter-row")[1].QuerySelector("input[type=checkbox]")!.Change(true);
        // The info button explains the match type chosen in the row, here Regex.
        cut.Find(".evnobex-df-btn-info").Click();
        Assert.Contains("Regular expression matching", cut.Find(".evnobex-df-info-box").TextContent);

        // Leaving the step and coming back shows what was stored.
        await cut.InvokeAsync(designer.OnCanvasClicked);
        await cut.InvokeAsync(() => designer.OnNodeSelected(Id(ftp)));
        Assert.Equal("Fetch orders", Field(cut, "Name").GetAttribute("value"));
        var filter = cut.FindAll(".evnobex-df-filter-row")[1];
        // HasAttribute("checked") tells whether the rendered checkbox is ticked; the tuple checks
        // the match type, pattern and flag together.
        Assert.Equal(("Regex", "^report_\\d+", true), (filter.QuerySelector("select")!.GetAttribute("value"),
            filter.QuerySelector("input[type=text]")!.GetAttribute("value"), filter.QuerySelector("input[type=checkbox]")!.HasAttribute("checked")));
    }

    [Fact]
    public async Task A_connection_mapping_is_edited_and_its_validation_messages_are_shown()
    {
        var cut = RenderPage();
        var designer = Designer(cut);
        // Connections of the initially active sample flow, as last sent to the canvas.
        var connections = Sent("setConnections");

        // The first connection carries one info-level validation message, shown with its code in
        // brackets.
        await cut.InvokeAsync(() => designer.OnConnectionSelected(Id(connections[0])));
        Assert.Equal("ℹ [API_INFO] Consider using Webhook or Kafka for better real-time data ingestion.",
            cut.Find(".evnobex-df-validation-msg.evnobex-df-validation-info").TextContent);

        await cut.InvokeAsync(() => designer.OnConnectionSelected(Id(connections[1])));
        // The second connection starts with three mappings.
        Assert.Equal(3, cut.FindAll(".evnobex-df-mapping-row").Count);
        // Discover is the small button that is not a field chip; the field list fills in
        // asynchronously, so up to 3 s are allowed for five fields.
        cut.Find(".evnobex-df-properties button.evnobex-df-btn-sm:not(.evnobex-df-btn-field)").Click(); // Discover
        cut.WaitForAssertion(() => Assert.Equal(5, cut.FindAll(".evnobex-df-field-row").Count), TimeSpan.FromSeconds(3));
        cut.FindAll(".evnobex-df-properties button").First(b => b.TextContent == "+ Add Mapping").Click();
        // Adding a mapping re-renders asynchronously, so the test waits for the fourth row.
        cut.WaitForAssertion(() => Assert.Equal(4, cut.FindAll(".evnobex-df-mapping-row").Count));
        cut.FindAll(".evnobex-df-mapping-row")[3].QuerySelectorAll("input")[0].Change("email");
        cut.FindAll(".evnobex-df-mapping-row")[3].QuerySelectorAll("input")[1].Change("contact_email");
        // Removing the first row moves the others up, leaving the original second and third
        // mappings followed by the new one.
        cut.FindAll(".evnobex-df-mapping-row")[0].QuerySelector("button")!.Click();
        Assert.Equal(["name→name", "value→amount", "email→contact_email"],
            cut.FindAll(".evnobex-df-mapping-row").Select(r => r.QuerySelectorAll("input")[0].GetAttribute("value") + "→" + r.QuerySelectorAll("input")[1].GetAttribute("value")));

        // In Template mode a field chip appends its placeholder to the text: "Hello " plus
        // {{name}} gives "Hello {{name}}".
        Field(cut, "Mapping Mode").Change("Template");
        Field(cut, "Template").Change("Hello ");
        cut.FindAll(".evnobex-df-btn-field").First(b => b.TextContent == "{{name}}").Click();
        Assert.Equal("Hello {{name}}", Field(cut, "Template").GetAttribute("value"));

        // Each mapping mode brings its own fields; the last mode and its filename are read back
        // after re-selecting.
        Field(cut, "Mapping Mode").Change("FormatExport");
        Field(cut, "Export Format").Change("Xml");
        Assert.Equal("Xml", Field(cut, "Export Format").GetAttribute("value"));
        Field(cut, "Mapping Mode").Change("Attachment");
        Field(cut, "Filename").Change("report.csv");

        // Re-selecting the same connection rebuilds the panel from the stored connection.
        await cut.InvokeAsync(() => designer.OnConnectionSelected(Id(connections[1])));
        Assert.Equal("Attachment", Field(cut, "Mapping Mode").GetAttribute("value"));
        Assert.Equal("report.csv", Field(cut, "Filename").GetAttribute("value"));
    }

    [Fact]
    public async Task A_split_router_gets_route_names_and_filters_and_switching_to_merge_rebuilds_its_ports()
    {
        var cut = RenderPage();
        var designer = Designer(cut);
        // Added in this order, so nodes[1] is the split router between a file step and a database
        // step.
        NewFlow(cut);
        AddFromPalette(cut, "file");
        AddFromPalette(cut, "router");
        AddFromPalette(cut, "database");
        var nodes = Sent("setNodes");
        // A split router starts with an in port, two route ports and an error port.
        Assert.Equal(["in", "route-1", "route-2", "error"], nodes[1].GetProperty("ports").EnumerateArray().Select(p => p.GetProperty("name").GetString()));
        await cut.InvokeAsync(() => designer.OnConnectionCreated(Id(nodes[0]), PortId(nodes[0], "out"), Id(nodes[1]), PortId(nodes[1], "in")));
        await cut.InvokeAsync(() => designer.OnConnectionCreated(Id(nodes[1]), PortId(nodes[1], "route-1"), Id(nodes[2]), PortId(nodes[2], "in")));
        // Two connections: file out into router in, and route-1 into the database step's in port.
        cut.WaitForAssertion(() => Assert.Equal(2, Sent("setConnections").GetArrayLength()));

        await cut.InvokeAsync(() => designer.OnNodeSelected(Id(nodes[1])));
        // Tab 1 is route-1; its panel holds the route name and its filters.
        cut.FindAll(".evnobex-df-port-tab")[1].Click(); // route-1
        Field(cut, "Route Name").Change("CSV files");
        // After one add there are two rows, so the route already carried a filter; the header
        // counts both.
        cut.FindAll(".evnobex-df-port-panel button").First(b => b.TextContent == "+ Add Filter").Click();
        cut.FindAll(".evnobex-df-port-panel .evnobex-df-filter-row")[0].QuerySelector("input[type=text]")!.Change("*.csv");
        cut.FindAll(".evnobex-df-port-panel .evnobex-df-filter-row")[1].QuerySelector("select")!.Change("Regex");
        Assert.Contains("Filters — route-1 (2)", cut.Find(".evnobex-df-port-panel").TextContent);
        // The icon button in the second row removes that filter, leaving one.
        cut.FindAll(".evnobex-df-port-panel .evnobex-df-filter-row")[1].QuerySelector(".evnobex-df-btn-icon")!.Click();
        Assert.Single(cut.FindAll(".evnobex-df-port-panel .evnobex-df-filter-row"));

        cut.FindAll(".evnobex-df-port-tab")[0].Click();
        // The in tab lists each route under "Route: " plus its name, with the match type and
        // pattern as value, here Glob:*.csv.
        Assert.Equal("Glob:*.csv", Field(cut, "Route: CSV files", portPanel: true).GetAttribute("value"));
        // Switching Mode to Merge rebuilds the ports as two sources, out and error, and changes
        // the step type to routermerge. No connection remains, since both used ports that no
        // longer exist.
        Field(cut, "Mode", portPanel: true).Change("Merge");

        Assert.Equal(["source-1", "source-2", "out", "error"], Sent("setNodes")[1].GetProperty("ports").EnumerateArray().Select(p => p.GetProperty("name").GetString()));
        Assert.Equal("routermerge", Sent("setNodes")[1].GetProperty("stepType").GetString());
        Assert.Equal(0, Sent("setConnections").GetArrayLength());
    }

    [Fact]
    public async Task Each_route_tab_of_a_split_router_edits_its_own_route_and_the_export_holds_both()
    {
        var cut = RenderPage();
        var designer = Designer(cut);
        NewFlow(cut);
        AddFromPalette(cut, "file");
        AddFromPalette(cut, "router");
        var nodes = Sent("setNodes");
        await cut.InvokeAsync(() => designer.OnNodeSelected(Id(nodes[1])));
        // Reads the text input of the first filter row in the port panel.
        IElement Pattern() => cut.Find(".evnobex-df-port-panel .evnobex-df-filter-row input[type=text]");
        (string?, string?) Tab(int tab)
        {
            // Switches to the tab, then returns the route name and pattern it shows, so each call
            // both switches and reads.
            cut.FindAll(".evnobex-df-port-tab")[tab].Click();
            return (Field(cut, "Route Name").GetAttribute("value"), Pattern().GetAttribute("value"));
        }

        // Tabs 1 and 2 are route-1 and route-2, and each must keep its own name and pattern.
        Tab(1);
        Field(cut, "Route Name").Change("CSV files");
        Pattern().Change("*.csv");
        Tab(2);
        Field(cut, "Route Name").Change("XML files");
        Pattern().Change("*.xml");
        // Exactly one tab is active after switching.
        Assert.Single(cut.FindAll(".evnobex-df-port-tab.active"));
        Assert.Equal(("CSV files", "*.csv"), Tab(1));
        // Selecting another step and coming back rebuilds the panel from the stored model.
        await cut.InvokeAsync(() => designer.OnNodeSelected(Id(nodes[0])));
        await cut.InvokeAsync(() => designer.OnNodeSelected(Id(nodes[1])));
        Assert.Equal(("XML files", "*.xml"), Tab(2));
        Assert.Equal(("CSV files", "*.csv"), Tab(1));

        cut.Find(".evnobex-df-btn-menu").Click();
        // Export hands the flow as bytes to downloadFile; the routes sit in the config of the
        // router's first port.
        cut.FindAll(".evnobex-df-menu-item")[2].Click(); // Export
        var routes = JsonDocument.Parse((byte[])_module.Invocations["downloadFile"].Single().Arguments[1]!)
            .RootElement.GetProperty("steps")[1].GetProperty("ports")[0].GetProperty("config").GetProperty("routes");
        // Each route is read as its name, a colon and the pattern of its first filter.
        Assert.Equal(["CSV files:*.csv", "XML files:*.xml"], routes.EnumerateArray().Select(r =>
            r.GetProperty("name").GetString() + ":" + r.GetProperty("filters")[0].GetProperty("pattern").GetString()));
    }

    [Fact]
    public async Task Each_IN_tab_of_a_merge_router_shows_its_own_port()
    {
        var cut = RenderPage();
        var designer = Designer(cut);
        NewFlow(cut);
        AddFromPalette(cut, "file");
        AddFromPalette(cut, "routermerge");
        var nodes = Sent("setNodes");
        // The file step feeds source-2, the second input, so source-1 stays unconnected.
        await cut.InvokeAsync(() => designer.OnConnectionCreated(Id(nodes[0]), PortId(nodes[0], "out"), Id(nodes[1]), PortId(nodes[1], "source-2")));
        cut.WaitForAssertion(() => Assert.Equal(1, Sent("setConnections").GetArrayLength()));
        await cut.InvokeAsync(() => designer.OnNodeSelected(Id(nodes[1])));

        // The panel opens on tab 0, source-1, which is shown as not connected.
        Assert.Contains("not connected", cut.Find(".evnobex-df-port-status-row").TextContent);
        cut.FindAll(".evnobex-df-port-tab")[1].Click(); // source-2
        Assert.Contains("→ File Step", cut.Find(".evnobex-df-port-status-row").TextContent);
        // Only the clicked tab carries the active class among the four tabs: source-1, source-2,
        // out and error.
        Assert.Equal([false, true, false, false], cut.FindAll(".evnobex-df-port-tab").Select(t => t.ClassList.Contains("active")));
        cut.FindAll(".evnobex-df-port-tab")[0].Click(); // source-1
        Assert.Contains("not connected", cut.Find(".evnobex-df-port-status-row").TextContent);
    }

    [Fact]
    public void A_flow_is_renamed_inline_and_New_asks_to_save_unsaved_changes_first()
    {
        var cut = RenderPage();
        void Rename(string text, string key)
        {
            // Double-click opens an inline input rather than a dialog; Input sets its text, and
            // the key decides whether it is committed.
            cut.Find(".evnobex-df-flow-name").DoubleClick();
            Assert.Empty(cut.FindAll(".evnobex-df-dialog"));
            cut.Find(".evnobex-df-rename-input").Input(text);
            cut.Find(".evnobex-df-rename-input").KeyDown(new KeyboardEventArgs { Key = key });
        }

        // Enter commits the name with the surrounding spaces trimmed.
        Rename("  Orders sync  ", "Enter");
        Assert.Equal("Orders sync", cut.Find(".evnobex-df-flow-item.active .evnobex-df-flow-label").TextContent);
        // Escape abandons the edit, and whitespace-only text with Enter leaves the name unchanged,
        // so the header still ends in Orders sync and no input stays open.
        Rename("Something else", "Escape");
        Rename("   ", "Enter");
        Assert.Contains("— Orders sync", cut.Find(".evnobex-df-flow-name").TextContent);
        Assert.Empty(cut.FindAll(".evnobex-df-rename-input"));

        // The rename left the flow unsaved, so New asks first; its primary button saves, which the
        // demo page reports, and then creates the new flow.
        NewFlow(cut);
        Assert.Equal("Unsaved Changes", cut.Find(".evnobex-df-dialog-title").TextContent);
        Assert.Contains("\"Orders sync\" has unsaved changes", cut.Find(".evnobex-df-dialog-message").TextContent);
        cut.Find(".evnobex-df-dialog .evnobex-df-btn-primary").Click();

        Assert.Equal("Orders sync (4 steps, 3 connections)", cut.Find(".dataflow-demo-saved").TextContent);
        Assert.Equal("Flow 8", cut.Find(".evnobex-df-flow-item.active .evnobex-df-flow-label").TextContent);
        NewFlow(cut); // nothing unsaved now
        Assert.Empty(cut.FindAll(".evnobex-df-dialog"));
        Assert.Equal("Flow 9", cut.Find(".evnobex-df-flow-item.active .evnobex-df-flow-label").TextContent);
    }

    [Fact]
    public async Task Save_raises_OnFlowSaved_Export_downloads_the_json_without_credentials_and_Import_brings_the_flow_back()
    {
        JSInterop.Setup<bool>("confirm", _ => true).SetResult(true);
        var cut = RenderPage();
        var designer = Designer(cut);
        cut.FindAll(".evnobex-df-flow-item")[3].Click(); // File Migration Job: Kafka > File > Email > Event Hub
        // Opens the main menu and clicks the item at this index: 1 Save, 2 Export, 3 Import.
        void Menu(int item)
        {
            cut.Find(".evnobex-df-btn-menu").Click();
            cut.FindAll(".evnobex-df-menu-item")[item].Click();
        }

        // Save raises the flow-saved callback, which the demo page shows as the name with step and
        // connection counts.
        Menu(1);
        Assert.Equal("File Migration Job (4 steps, 3 connections)", cut.Find(".dataflow-demo-saved").TextContent);

        Menu(2);
        // downloadFile gets the file name first and the JSON bytes second; the page reports their
        // length.
        var download = _module.Invocations["downloadFile"].Single();
        Assert.Equal("File Migration Job.json", download.Arguments[0]);
        var bytes = (byte[])download.Arguments[1]!;
        Assert.Equal($"{bytes.Length} bytes", cut.Find(".dataflow-demo-exported").TextContent);
        var json = Encoding.UTF8.GetString(bytes);
        // The connection string is written masked as ***, and the connector type by its
        // camel-cased name.
        Assert.Contains("\"connectionString\": \"***\"", json);
        Assert.Contains("\"type\": \"azureEventHub\"", json);

        var steps = Sent("setNodes");
        // steps[3] is the last of the four; deleting it leaves three.
        await cut.InvokeAsync(() => designer.OnNodeSelected(Id(steps[3])));
        cut.Find(".evnobex-df-btn-danger").Click();
        cut.Find(".evnobex-df-dialog .evnobex-df-btn-primary").Click();
        Assert.Equal(3, Sent("setNodes").GetArrayLength());

        // pickTextFile is mocked to return the exported text; import finishes asynchronously,
        // hence the wait for four steps.
        _module.Setup<string?>("pickTextFile", _ => true).SetResult(json);
        Menu(3);
        cut.WaitForAssertion(() => Assert.Equal(4, Sent("setNodes").GetArrayLength()));
        // The list still has seven flows, and the imported one is active under its exported name.
        Assert.Equal(7, cut.FindAll(".evnobex-df-flow-item").Count);
        Assert.Equal("File Migration Job", cut.Find(".evnobex-df-flow-item.active .evnobex-df-flow-label").TextContent);
    }

    [Fact]
    public async Task In_the_sandbox_Run_and_Stop_toggle_a_run_and_port_tests_and_field_discovery_give_simulated_results()
    {
        var cut = RenderPage();
        var designer = Designer(cut);

        // Run disables itself while running; Stop ends the run and then disappears.
        cut.Find(".evnobex-df-btn-run").Click();
        Assert.True(cut.Find(".evnobex-df-btn-run").HasAttribute("disabled"));
        cut.Find(".evnobex-df-btn-stop").Click();
        Assert.Empty(cut.FindAll(".evnobex-df-btn-stop"));

        // Step 1 has a port that can be tested: the button shows a spinner, then a simulated
        // success within 3 s.
        await cut.InvokeAsync(() => designer.OnNodeSelected(Id(Sent("setNodes")[1])));
        cut.Find(".evnobex-df-btn-port-test").Click();
        Assert.NotEmpty(cut.FindAll(".evnobex-df-btn-port-test .evnobex-df-spinner"));
        cut.WaitForAssertion(() => Assert.Equal("✔ Success", cut.Find(".evnobex-df-test-result").TextContent), TimeSpan.FromSeconds(3));

        await cut.InvokeAsync(() => designer.OnConnectionSelected(Id(Sent("setConnections")[0])));
        // Discover Fields on the first connection yields simulated fields; each row's text runs
        // name, type and any PK mark together, as in idintegerPK.
        cut.FindAll(".evnobex-df-properties button").First(b => b.TextContent.Contains("Discover Fields")).Click();
        cut.WaitForAssertion(() => Assert.Equal(["idintegerPK", "namevarchar", "emailvarchar", "amountdecimal", "created_attimestamp"],
            cut.FindAll(".evnobex-df-field-row").Select(r => r.TextContent)), TimeSpan.FromSeconds(3));
    }

    [Fact]
    public void The_log_panel_shows_setup_code_per_language_and_provider_and_pages_the_log()
    {
        var cut = RenderPage();
        // The first toolbar button opens the log panel on its setup code.
        cut.Find(".evnobex-df-toolbar .evnobex-df-btn").Click();
        string Code() => cut.Find(".evnobex-df-code-block").TextContent;

        // The default provider's table script uses an identity key; choosing Sqlite switches it to
        // autoincrement.
        Assert.Contains("BIGINT IDENTITY(1,1) PRIMARY KEY", Code());
        cut.Find(".evnobex-df-log-select").Change("Sqlite");
        Assert.Contains("INTEGER PRIMARY KEY AUTOINCREMENT", Code());
        // The Python snippet for Sqlite writes rows with six question-mark placeholders.
        cut.FindAll(".evnobex-df-log-format-tabs button").First(b => b.TextContent == "Python").Click();
        Assert.Contains("import sqlite3", Code());
        Assert.Contains("VALUES (?, ?, ?, ?, ?, ?)", Code());
        // A connection string typed in the setup input is carried into the EF Core snippet.
        cut.Find(".evnobex-df-log-setup input").Change("Data Source=flows.db");
        cut.FindAll(".evnobex-df-log-format-tabs button").First(b => b.TextContent == "EF Core").Click();
        Assert.Contains("options.UseSqlite(\"Data Source=flows.db\")", Code());
        // For Snowflake the EF Core tab shows a note that no provider exists instead of code.
        cut.Find(".evnobex-df-log-select").Change("Snowflake");
        Assert.Contains("No EF Core provider ships for Snowflake", Code());

        // Tab 1 pages the log: 400 rows on page 1 of 3 and 200 on the last, 1000 entries in all;
        // [..10] cuts the text to "Page 1 / 3".
        cut.FindAll(".evnobex-df-log-tabs button")[1].Click();
        Assert.Equal(400, cut.FindAll(".evnobex-df-log-table tbody tr").Count);
        Assert.Equal("Page 1 / 3", cut.Find(".evnobex-df-log-paging").TextContent[..10]);
        var paging = cut.FindAll(".evnobex-df-log-paging button");
        // Previous is disabled on page 1; after two Next clicks page 3 is reached and Next is
        // disabled.
        Assert.True(paging[0].HasAttribute("disabled"));
        paging[1].Click();
        // The buttons are looked up again after each click because paging re-renders them.
        cut.FindAll(".evnobex-df-log-paging button")[1].Click();
        Assert.Equal(200, cut.FindAll(".evnobex-df-log-table tbody tr").Count);
        Assert.True(cut.FindAll(".evnobex-df-log-paging button")[1].HasAttribute("disabled"));
        // The page size of 100 takes effect on Refresh: 1000 / 100 gives 10 pages.
        cut.Find(".evnobex-df-log-controls select").Change("100");
        cut.FindAll(".evnobex-df-log-controls button").First(b => b.TextContent == "Refresh").Click();
        Assert.Equal("Page 1 / 10", cut.Find(".evnobex-df-log-paging").TextContent[..11]);
        Assert.Equal(100, cut.FindAll(".evnobex-df-log-table tbody tr").Count);
    }

    [Fact]
    public async Task Fit_fullscreen_minimap_and_theme_reach_the_canvas_and_ReadOnly_hides_the_editing_controls()
    {
        var cut = RenderPage();
        var designer = Designer(cut);
        // The minimap is set up once at render, and the canvas starts with the light theme as its
        // fourth argument.
        Assert.Single(_module.Invocations["initMinimap"]);
        Assert.Equal("light", _module.Invocations["initCanvas"].Single().Arguments[3]);

        // Fit calls are counted from here: the last canvas toolbar button fits once and entering
        // fullscreen fits again, so two more calls are expected.
        var fits = _module.Invocations["fitToView"].Count;
        cut.FindAll(".evnobex-df-canvas-toolbar button").Last().Click();
        cut.FindAll(".evnobex-df-toolbar .evnobex-df-btn")[1].Click();
        Assert.Contains("evnobex-df-fullscreen", cut.Find(".evnobex-df").ClassName);
        cut.WaitForAssertion(() => Assert.Equal(fits + 2, _module.Invocations["fitToView"].Count));
        cut.FindAll(".evnobex-df-toolbar .evnobex-df-btn")[1].Click();
        Assert.DoesNotContain("evnobex-df-fullscreen", cut.Find(".evnobex-df").ClassName);

        // The demo page's theme select reaches the canvas through setTheme and the root element's
        // class.
        cut.Find(".dataflow-demo-controls select").Change("Nord");
        cut.WaitForAssertion(() => Assert.Equal("nord", _module.Invocations["setTheme"].Last().Arguments[1]));
        Assert.Contains("evnobex-df-nord", cut.Find(".evnobex-df").ClassName);

        // The demo checkbox turns on read-only: the palette, Run, the delete button and the
        // connector choice disappear, and port fields become readonly.
        cut.Find(".dataflow-demo-controls input[type=checkbox]").Change(true);
        Assert.Empty(cut.FindAll(".evnobex-df-connector-palette"));
        Assert.Empty(cut.FindAll(".evnobex-df-btn-run"));
        var nodes = Sent("setNodes");
        await cut.InvokeAsync(() => designer.OnNodeSelected(Id(nodes[0])));
        Assert.Empty(cut.FindAll(".evnobex-df-btn-danger"));
        Assert.DoesNotContain(cut.FindAll(".evnobex-df-port-panel label"), l => l.TextContent == "Connector");
        Assert.True(Field(cut, "Host").HasAttribute("readonly"));
        // Canvas callbacks still arrive, but in read-only mode they change nothing, so the flow
        // keeps its three connections.
        await cut.InvokeAsync(() => designer.OnConnectionCreated(Id(nodes[0]), PortId(nodes[0], "out"), Id(nodes[2]), PortId(nodes[2], "in")));
        await cut.InvokeAsync(() => designer.OnConnectionDeleted(Id(Sent("setConnections")[0])));
        Assert.Contains("Connections: 3", cut.Find(".evnobex-df-status-meta").TextContent);
    }
}
