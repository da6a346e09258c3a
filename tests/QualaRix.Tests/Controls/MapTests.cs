/*
 * Drives EvnobexMap in bUnit, both through the example Map page and on its own, and checks what it
 * sends to the map module and what it raises back. Calls from the browser are simulated by
 * invoking the component's callback methods, such as OnViewChanged, OnMarkerDragEnd or
 * OnGeoJsonClick, inside cut.InvokeAsync. Calls to JavaScript are read back from bUnit's recorded
 * invocations and serialised with web defaults to show the JSON the module receives. The offline
 * module is set up as well because the demo page holds the offline panel, and its loadAreas
 * answers an empty list.
 */
using System.Text.Json;
using Bunit;
using Evnobex.Components.Common;
using Evnobex.Components.Controls;
using QualaRix.Example.Components.Pages;

namespace QualaRix.Tests.Controls;

public class MapTests : BunitContext
{
    private const string MapModule = "./_content/QualaRix/js/evnobexMap.js";
    private readonly BunitJSModuleInterop _mapJs;

    public MapTests()
    {
        // Loose mode makes unregistered calls return default values while still recording them.
        JSInterop.Mode = JSRuntimeMode.Loose;
        _mapJs = JSInterop.SetupModule(MapModule);
        _mapJs.Mode = JSRuntimeMode.Loose;
        var offlineJs = JSInterop.SetupModule(OfflineJs.Module);
        offlineJs.Mode = JSRuntimeMode.Loose;
        OfflineJs.Setup(offlineJs, "loadAreas", OfflineJs.Areas());
    }

    /// <summary>What the browser receives for a C# object passed to the module.</summary>
    private static JsonElement Sent(object? value) => JsonSerializer.SerializeToElement(value, new JsonSerializerOptions(JsonSerializerDefaults.Web));

    /// <summary>
    /// Reads the given argument of every recorded call to function, in call order; the list is
    /// empty if the function was never called.
    /// </summary>
    private IReadOnlyList<JsonElement> SentTo(string function, int argument) =>
        _mapJs.Invocations[function].Select(i => Sent(i.Arguments[argument])).ToList();

    /// <summary>
    /// Renders the demo page under EvnobexRoot and returns it together with the map inside it.
    /// </summary>
    private (IRenderedComponent<EvnobexRoot> Page, EvnobexMap Map) RenderDemo()
    {
        var cut = Render<EvnobexRoot>(p => p.AddChildContent<Map>());
        return (cut, cut.FindComponent<EvnobexMap>().Instance);
    }

    // ── View: centre, zoom, bounds, clicks ─────────────────────────────────────────────────────

    [Fact]
    public async Task Demo_starts_the_map_at_its_centre_and_shows_the_view_and_clicks_the_map_reports()
    {
        var (cut, map) = RenderDemo();

        // init's third argument carries the starting view, the tile provider and the markers.
        var init = Sent(_mapJs.VerifyInvoke("init").Arguments[2]);
        Assert.Equal(51.505, init.GetProperty("center").GetProperty("lat").GetDouble());
        Assert.Equal(13, init.GetProperty("zoom").GetInt32());
        Assert.Equal("/stub-tiles/{z}/{x}/{y}.svg", init.GetProperty("tileProvider").GetProperty("urlTemplate").GetString());

        // The arguments are centre latitude and longitude, zoom, then two corners; the page shows
        // each number with five decimals.
        await cut.InvokeAsync(() => map.OnViewChanged(51.51, -0.12, 15, 51.50, -0.14, 51.52, -0.10));
        await cut.InvokeAsync(() => map.OnMapClick(51.5123, -0.1234));

        Assert.Equal("15", cut.Find(".map-demo-zoom").TextContent);
        Assert.Equal("51.51000, -0.12000", cut.Find(".map-demo-center").TextContent);
        Assert.Equal("51.50000, -0.14000 / 51.52000, -0.10000", cut.Find(".map-demo-bounds").TextContent);
        Assert.Equal("51.51230, -0.12340", cut.Find(".map-demo-click").TextContent);
    }

    [Fact]
    public async Task Zoom_and_centre_are_raised_only_on_change_bounds_on_every_report_and_the_buttons_step_from_the_reported_zoom()
    {
        var zooms = new List<int>();
        var centres = new List<EvnobexLatLng>();
        var bounds = new List<EvnobexLatLngBounds>();
        var cut = Render<EvnobexMap>(p => p
            .Add(m => m.Center, new EvnobexLatLng(10, 20))
            .Add(m => m.Zoom, 5)
            .Add(m => m.OnZoomChanged, z => zooms.Add(z))
            .Add(m => m.OnCenterChanged, c => centres.Add(c))
            .Add(m => m.OnBoundsChanged, b => bounds.Add(b)));

        // The first report repeats the bound zoom 5 and centre (10, 20), so only bounds are
        // raised.
        await cut.InvokeAsync(() => cut.Instance.OnViewChanged(10, 20, 5, 9, 19, 11, 21));
        // Zoom changes to 6 while the centre stays the same, which raises one zoom event.
        await cut.InvokeAsync(() => cut.Instance.OnViewChanged(10, 20, 6, 9.5, 19.5, 10.5, 20.5));
        // Only the centre latitude moves, to 10.25, which raises one centre event; bounds were
        // raised on all three reports.
        await cut.InvokeAsync(() => cut.Instance.OnViewChanged(10.25, 20, 6, 9.75, 19.5, 10.75, 20.5));

        Assert.Equal([6], zooms);
        Assert.Equal([new EvnobexLatLng(10.25, 20)], centres);
        Assert.Equal(3, bounds.Count);
        // GetBounds returns the bounds from the most recent report.
        Assert.Equal(new EvnobexLatLngBounds(new(9.75, 19.5), new(10.75, 20.5)), cut.Instance.GetBounds());
        Assert.Equal(9.75, bounds[^1].South);

        // The buttons step from the reported zoom, not the Zoom parameter. Zoom in sends 6 + 1 =
        // 7, and because the reported zoom is still 6, zoom out then sends 5.
        cut.FindAll(".evnobex-map-zoom-btn")[0].Click();
        cut.FindAll(".evnobex-map-zoom-btn")[1].Click();
        Assert.Equal([7, 5], _mapJs.Invocations["setZoom"].Select(i => (int)i.Arguments[1]!));
    }

    [Fact]
    public void A_new_tile_provider_is_sent_once_and_the_same_one_again_is_not()
    {
        // No provider is given, so init uses the default provider's template, checked at the end.
        var cut = Render<EvnobexMap>();
        var other = new EvnobexTileProvider { UrlTemplate = "/tiles/{z}/{x}/{y}.png", Subdomains = ["a"], TileSize = 512 };

        cut.Render(p => p.Add(m => m.TileProvider, other));
        // The second render passes the same provider object, and it is not sent again.
        cut.Render(p => p.Add(m => m.TileProvider, other));

        var sent = Assert.Single(SentTo("setTileProvider", 1));
        Assert.Equal("/tiles/{z}/{x}/{y}.png", sent.GetProperty("urlTemplate").GetString());
        Assert.Equal(512, sent.GetProperty("tileSize").GetInt32());
        Assert.Equal("https://tile.openstreetmap.org/{z}/{x}/{y}.png",
            Sent(_mapJs.VerifyInvoke("init").Arguments[2]).GetProperty("tileProvider").GetProperty("urlTemplate").GetString());
    }

    // ── Markers ────────────────────────────────────────────────────────────────────────────────

    [Fact]
    public async Task Demo_markers_have_icon_and_popup_and_dragging_the_pin_moves_its_bound_position()
    {
        var (cut, map) = RenderDemo();
        // Markers reach the module inside init's options, each with a generated id.
        var markers = Sent(_mapJs.VerifyInvoke("init").Arguments[2]).GetProperty("markers").EnumerateArray().ToList();
        var pin = markers.Single(m => m.GetProperty("title").GetString() == "Drag me");
        var cathedral = markers.Single(m => m.GetProperty("title").GetString() == "St Paul's Cathedral");
        Assert.True(pin.GetProperty("draggable").GetBoolean());
        Assert.StartsWith("data:image/svg+xml,", pin.GetProperty("iconUrl").GetString());
        // iconSize is sent as a two-number array.
        Assert.Equal("[30,40]", pin.GetProperty("iconSize").GetRawText());
        Assert.Contains("<b>St Paul's Cathedral</b>", cathedral.GetProperty("popupHtml").GetString());

        var pinId = pin.GetProperty("id").GetString()!;
        // Drag end reports the new position. The page's bound pin position and its released
        // handler both show it, and the map receives an updateMarker with the new latitude.
        await cut.InvokeAsync(() => map.OnMarkerDragEnd(pinId, 51.49, -0.11));
        await cut.InvokeAsync(() => map.OnMarkerClick(cathedral.GetProperty("id").GetString()!));

        Assert.Equal("51.49000, -0.11000", cut.Find(".map-demo-pin").TextContent);
        Assert.Equal("51.49000, -0.11000", cut.Find(".map-demo-released").TextContent);
        Assert.Equal("St Paul's Cathedral", cut.Find(".map-demo-marker-click").TextContent);
        var lastPinUpdate = _mapJs.Invocations["updateMarker"].Last(i => (string)i.Arguments[1]! == pinId);
        Assert.Equal(51.49, Sent(lastPinUpdate.Arguments[2]).GetProperty("lat").GetDouble());
    }

    [Fact]
    public async Task A_dragged_place_holds_until_the_parent_gives_a_new_position_and_later_or_removed_markers_are_sent()
    {
        var clicked = new List<EvnobexLatLng>();
        var cut = Render<EvnobexMap>(p => p.AddChildContent<EvnobexMapMarker>(m => m
            .Add(x => x.Position, new EvnobexLatLng(1, 2))
            .Add(x => x.OnClick, c => clicked.Add(c))));
        // The marker's id is generated, so it is read from init in order to name the marker in
        // later callbacks.
        var id = Sent(_mapJs.VerifyInvoke("init").Arguments[2]).GetProperty("markers")[0].GetProperty("id").GetString()!;
        double LastLat() => Sent(_mapJs.Invocations["updateMarker"][^1].Arguments[2]).GetProperty("lat").GetDouble();

        await cut.InvokeAsync(() => cut.Instance.OnMarkerDragEnd(id, 3, 4));
        // The parent still passes the old position (1, 2), so the dragged place (3, 4) holds and
        // the last update carries latitude 3.
        cut.Render(p => p.AddChildContent<EvnobexMapMarker>(m => m.Add(x => x.Position, new EvnobexLatLng(1, 2))));
        Assert.Equal(3, LastLat());
        // A different position from the parent replaces the dragged one.
        cut.Render(p => p.AddChildContent<EvnobexMapMarker>(m => m.Add(x => x.Position, new EvnobexLatLng(5, 6))));
        Assert.Equal(5, LastLat());

        // An unknown id raises no click.
        await cut.InvokeAsync(() => cut.Instance.OnMarkerClick("no-such-marker"));
        Assert.Empty(clicked);

        // Removing the child content removes the marker by its id; a marker added after init is
        // sent through addMarker.
        cut.Render(p => p.AddChildContent(builder => { }));
        Assert.Equal(id, _mapJs.VerifyInvoke("removeMarker").Arguments[1]);
        cut.Render(p => p.AddChildContent<EvnobexMapMarker>(m => m.Add(x => x.Title, "Late")));
        Assert.Equal("Late", Sent(_mapJs.VerifyInvoke("addMarker").Arguments[1]).GetProperty("title").GetString());
    }

    // ── Shapes, GeoJSON, SetView ───────────────────────────────────────────────────────────────

    [Fact]
    public async Task Demo_adds_and_removes_shapes_loads_clicks_and_removes_GeoJSON_and_sets_the_view()
    {
        var (cut, map) = RenderDemo();

        var shapes = SentTo("addShape", 1);
        // Shapes are sent in the order the page adds them.
        Assert.Equal(["polyline", "circle"], shapes.Select(s => s.GetProperty("type").GetString()));
        Assert.Equal(4, shapes[0].GetProperty("points").GetArrayLength());
        Assert.Equal("10 6", shapes[0].GetProperty("dashArray").GetString());
        Assert.Equal(250, shapes[1].GetProperty("radiusMeters").GetDouble());
        Assert.Equal("hover", shapes[1].GetProperty("labelShowMode").GetString());

        cut.Find(".map-demo-shapes").Click();
        // The shapes button removes both shapes by id.
        Assert.Equal(["river-walk", "trafalgar"], _mapJs.Invocations["removeShape"].Select(i => (string)i.Arguments[1]!));

        // The same button toggles: the first click loads the "parks" layer and the second removes
        // it.
        cut.Find(".map-demo-geojson").Click();
        var load = _mapJs.VerifyInvoke("loadGeoJson");
        Assert.Contains("\"hyde-park\"", (string)load.Arguments[1]!);
        var options = Sent(load.Arguments[2]);
        Assert.Equal("parks", options.GetProperty("layerId").GetString());
        Assert.Equal("name", options.GetProperty("labelProperty").GetString());
        Assert.True(options.GetProperty("fitBounds").GetBoolean());

        // Feature properties arrive as a JSON string, and the page shows the name taken from them.
        await cut.InvokeAsync(() => map.OnGeoJsonClick("parks", "hyde-park", 51.507, -0.17, """{"name":"Hyde Park","kind":"park"}"""));
        Assert.Equal("parks / hyde-park: Hyde Park at 51.50700, -0.17000", cut.Find(".map-demo-feature").TextContent);

        cut.Find(".map-demo-geojson").Click();
        Assert.Equal("parks", _mapJs.VerifyInvoke("removeGeoJsonLayer").Arguments[1]);

        cut.Find(".map-demo-setview").Click();
        Assert.Equal([51.5055, -0.0754, 16], _mapJs.VerifyInvoke("setView").Arguments.Skip(1).Select(Convert.ToDouble));
    }

    /// <summary>
    /// A shape type the map does not handle; AddShape refuses it with an ArgumentException.
    /// </summary>
    private sealed class Star : EvnobexMapShape
    {
        public override string ShapeType => "star";
    }

    [Fact]
    public async Task Shapes_wait_for_the_map_GeoJSON_and_view_calls_before_it_do_nothing_and_unknown_shapes_are_refused()
    {
        // init is registered without a result, so the map stays uninitialised until the test
        // completes it.
        var init = _mapJs.SetupVoid("init", _ => true);
        var cut = Render<EvnobexMap>();
        var polygon = new EvnobexMapPolygon
        {
            Id = "p", Points = [new(0, 0), new(0, 1), new(1, 1)], FillColor = "#ff0000", FillOpacity = 0.5,
            LabelHtml = "<b>P</b>", LabelShowMode = EvnobexMapLabelShowMode.Hover
        };

        // Before init completes, the shape is held back, while the GeoJSON and view calls are
        // dropped.
        await cut.InvokeAsync(() => cut.Instance.AddShape(polygon));
        await cut.InvokeAsync(() => cut.Instance.LoadGeoJson("{}"));
        await cut.InvokeAsync(() => cut.Instance.SetView(new EvnobexLatLng(1, 1), 3));
        Assert.Empty(_mapJs.Invocations["addShape"]);

        await cut.InvokeAsync(init.SetVoidResult);
        // Completing init sends the held shape; WaitForState is used because this happens
        // asynchronously.
        cut.WaitForState(() => SentTo("addShape", 1).Count == 1);
        var sent = SentTo("addShape", 1)[0];
        Assert.Equal("polygon", sent.GetProperty("type").GetString());
        Assert.Equal("#ff0000", sent.GetProperty("fillColor").GetString());
        Assert.Equal(0.5, sent.GetProperty("fillOpacity").GetDouble());
        // Fill and label settings are carried over, and the label mode is sent in lower case.
        Assert.Equal("hover", sent.GetProperty("labelShowMode").GetString());
        Assert.Empty(_mapJs.Invocations["loadGeoJson"]);
        Assert.Empty(_mapJs.Invocations["setView"]);

        // The exception surfaces through InvokeAsync.
        await Assert.ThrowsAsync<ArgumentException>(() => cut.InvokeAsync(() => cut.Instance.AddShape(new Star())));
    }

    [Fact]
    public async Task A_feature_click_with_unreadable_properties_is_still_raised_without_them()
    {
        var clicks = new List<EvnobexGeoJsonFeatureClickEventArgs>();
        var cut = Render<EvnobexMap>(p => p.Add(m => m.OnGeoJsonFeatureClick, e => clicks.Add(e)));

        // Unparseable properties still raise the click, with its position and null Properties; the
        // feature id may also be null.
        await cut.InvokeAsync(() => cut.Instance.OnGeoJsonClick("layer", null, 1, 2, "{not json"));
        await cut.InvokeAsync(() => cut.Instance.OnGeoJsonClick("layer", "f", 1, 2, """{"height":12}"""));

        Assert.Null(clicks[0].Properties);
        Assert.Equal(new EvnobexLatLng(1, 2), clicks[0].LatLng);
        // Parsed property values arrive as JsonElement.
        Assert.Equal(12, ((JsonElement)clicks[1].Properties!["height"]).GetInt32());
    }
}
