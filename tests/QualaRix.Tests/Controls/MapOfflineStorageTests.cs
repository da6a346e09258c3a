/*
 * Drives the map's offline-storage panel in bUnit, both through the example Map page and under a
 * bare EvnobexMap, with every JavaScript call answered by bUnit's interop instead of a browser.
 * OfflineJs builds the component's private result records by reflection and registers handlers for
 * module functions. It returns each handler so a test can answer a pending call later, such as a
 * download finishing. The test constructor puts both modules in loose mode and answers loadAreas
 * with an empty list. A test answers that handler again, before rendering or before a reload, to
 * change which areas the component lists. Calls from the browser are simulated by invoking the
 * component's callback methods inside cut.InvokeAsync.
 */
using System.Collections;
using System.Reflection;
using System.Text.Json;
using Bunit;
using Evnobex.Components.Common;
using Evnobex.Components.Controls;
using QualaRix.Example.Components.Pages;

namespace QualaRix.Tests.Controls;

/// <summary>
/// Answers of the offline module's functions, built as the component's own (private) result records so that
/// bUnit hands them back as the browser's JSON would be read.
/// </summary>
internal static class OfflineJs
{
    /// <summary>
    /// Must equal the path the component imports, since bUnit matches a module setup by that
    /// identifier.
    /// </summary>
    public const string Module = "./_content/QualaRix/js/evnobexMapOfflineStorage.js";

    /// <summary>
    /// Creates the named non-public nested type of EvnobexMapOfflineStorage from positional
    /// arguments. Activator picks the constructor by the arguments' run-time types, so each number
    /// must have the exact type, for example long for byte counts.
    /// </summary>
    private static object New(string record, params object[] args) =>
        Activator.CreateInstance(typeof(EvnobexMapOfflineStorage).GetNestedType(record, BindingFlags.NonPublic)!, args)!;

    public static object TileInfo(int count, long bytes) => New("TileInfo", count, bytes);
    public static object DownloadResult(int downloaded, long bytes, bool complete) => New("DownloadResult", downloaded, bytes, complete);

    /// <summary>
    /// Every area built here has the demo's drawn bounds, zoom 11 to 15, 31 tiles and a fixed long
    /// value in the slot before the completeness flag; only id, name, stored bytes and completeness
    /// vary.
    /// </summary>
    public static object Area(string id, string name, long bytes, bool complete) =>
        New("JsAreaData", id, name, "/stub-tiles/{z}/{x}/{y}.svg", New("JsBounds", 51.50, -0.11, 51.52, -0.08),
            11, 15, 31, bytes, 1_700_000_000_000L, complete);

    public static object Areas(params object[] areas)
    {
        // The list is built as a List of the private record type, not of object. Setup(module,
        // function, result) takes its generic type from result.GetType(), so the handler then
        // answers calls that ask for that list type.
        var type = typeof(EvnobexMapOfflineStorage).GetNestedType("JsAreaData", BindingFlags.NonPublic)!;
        var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type))!;
        foreach (var area in areas) list.Add(area);
        return list;
    }

    /// <summary>Sets up <paramref name="function"/> for any arguments; a non-null result answers it at once.</summary>
    public static object Setup(BunitJSModuleInterop module, string function, Type resultType, object? result = null)
    {
        // Finds the Setup overload taking (BunitJSInterop, string, InvocationMatcher) by its exact
        // parameter types, because the result type is only known at run time and other overloads
        // share the name. The module interop is passed where BunitJSInterop is expected.
        var setup = typeof(BunitJSInteropSetupExtensions).GetMethods().Single(m => m.Name == "Setup" &&
            m.GetParameters().Select(p => p.ParameterType).SequenceEqual([typeof(BunitJSInterop), typeof(string), typeof(InvocationMatcher)]));
        // The matcher accepts every invocation, so arguments never decide whether this handler
        // answers. The returned handler is what a test keeps in order to answer later.
        var handler = setup.MakeGenericMethod(resultType).Invoke(null, [module, function, (InvocationMatcher)(_ => true)])!;
        if (result is not null) Answer(handler, result);
        return handler;
    }

    public static object Setup(BunitJSModuleInterop module, string function, object result) =>
        Setup(module, function, result.GetType(), result);

    /// <summary>
    /// SetResult is found by name because the handler's generic type is only known at run time; it
    /// completes the calls waiting on this handler.
    /// </summary>
    public static void Answer(object handler, object result) => handler.GetType().GetMethod("SetResult")!.Invoke(handler, [result]);
}

public class MapOfflineStorageTests : BunitContext
{
    private const string MapModule = "./_content/QualaRix/js/evnobexMap.js";
    private readonly BunitJSModuleInterop _mapJs;
    private readonly BunitJSModuleInterop _offlineJs;
    /// <summary>
    /// Handler for loadAreas; tests answer it again with saved areas before the component's next
    /// load.
    /// </summary>
    private readonly object _loadAreas;

    public MapOfflineStorageTests()
    {
        // Loose mode lets unregistered calls such as init, addShape or enterSelectionMode return
        // default values instead of throwing, while still recording them for VerifyInvoke. It is
        // set on the runtime and on each module separately.
        JSInterop.Mode = JSRuntimeMode.Loose;
        _mapJs = JSInterop.SetupModule(MapModule);
        _mapJs.Mode = JSRuntimeMode.Loose;
        _offlineJs = JSInterop.SetupModule(OfflineJs.Module);
        _offlineJs.Mode = JSRuntimeMode.Loose;
        // Registered for every test, so the area list starts empty until a test answers this
        // handler with areas.
        _loadAreas = OfflineJs.Setup(_offlineJs, "loadAreas", OfflineJs.Areas());
    }

    /// <summary>
    /// Serialises with web defaults (camelCase names) to mirror the JSON the browser receives, so
    /// tests can read properties such as "tileUrlTemplate" or "north".
    /// </summary>
    private static JsonElement Sent(object? value) => JsonSerializer.SerializeToElement(value, new JsonSerializerOptions(JsonSerializerDefaults.Web));

    /// <summary>
    /// The provider's MinZoom of 2 and its maxZoom bound the zoom range the panel may offer.
    /// </summary>
    private IRenderedComponent<EvnobexMap> RenderMap(int maxZoom = 19) =>
        Render<EvnobexMap>(p => p
            .Add(m => m.TileProvider, new EvnobexTileProvider { UrlTemplate = "/t/{z}/{x}/{y}.svg", MinZoom = 2, MaxZoom = maxZoom })
            .AddChildContent<EvnobexMapOfflineStorage>());

    // ── Jobs, through the example page ─────────────────────────────────────────────────────────

    [Fact]
    public async Task Demo_drawn_area_shows_zoom_range_and_estimate_and_downloads_with_progress()
    {
        // 31 tiles and 476,160 bytes give the estimate checked below: 476160 / 1024 = 465.0 KB.
        OfflineJs.Setup(_offlineJs, "calculateTileInfo", OfflineJs.TileInfo(31, 476_160));
        // No result is given yet, so the download stays pending until the test answers this
        // handler; this lets progress be checked mid-download.
        var download = OfflineJs.Setup(_offlineJs, "startDownload", OfflineJs.DownloadResult(0, 0, false).GetType());
        var cut = Render<EvnobexRoot>(p => p.AddChildContent<Map>());
        var offline = cut.FindComponent<EvnobexMapOfflineStorage>().Instance;
        var init = _offlineJs.VerifyInvoke("init");
        // init's fourth argument is the options object, and its tile template comes from the demo
        // page's provider.
        Assert.Equal("/stub-tiles/{z}/{x}/{y}.svg", Sent(init.Arguments[3]).GetProperty("tileUrlTemplate").GetString());

        cut.Find(".evnobex-offline-panel-toggle").Click();
        cut.Find(".evnobex-offline-btn-primary").Click();
        _offlineJs.VerifyInvoke("enterSelectionMode");
        Assert.Contains("Draw a rectangle", cut.Find(".evnobex-offline-selection-hint").TextContent);

        // Simulates the drawn rectangle with bounds 51.50, -0.11, 51.52, -0.08 at zoom 13,
        // followed by four further numbers. With an offset of 2 the range is 13 − 2 to 13 + 2,
        // which is 11 – 15.
        await cut.InvokeAsync(() => offline.OnSelectionCompleteJs(51.50, -0.11, 51.52, -0.08, 13, 100, 50, 250, 150));
        Assert.Equal("11 – 15", cut.Find(".evnobex-offline-zoom-controls span").TextContent);
        Assert.Equal("31", cut.Find(".evnobex-offline-estimate strong").TextContent);
        Assert.Contains("~465.0 KB", cut.Find(".evnobex-offline-estimate").TextContent);
        // The first argument is skipped; the rest are the zoom range the estimate was asked for.
        Assert.Equal([11, 15], _offlineJs.VerifyInvoke("calculateTileInfo").Arguments.Skip(1).Select(a => (int)a!));

        cut.Find(".evnobex-offline-input").Change("City");
        // Confirming saves the metadata first and then starts the download with that metadata's
        // id; the checks below rely on the two ids matching.
        cut.Find(".evnobex-offline-btn-confirm").Click();
        var saved = Sent(_offlineJs.VerifyInvoke("saveAreaMetadata").Arguments[0]);
        var id = saved.GetProperty("id").GetString()!;
        Assert.Equal("City", saved.GetProperty("name").GetString());
        var start = _offlineJs.VerifyInvoke("startDownload");
        Assert.Equal(id, start.Arguments[1]);
        Assert.Equal(51.52, Sent(start.Arguments[2]).GetProperty("north").GetDouble());
        // After the id and the bounds come the zoom range's ends.
        Assert.Equal([11, 15], start.Arguments.Skip(3).Select(a => (int)a!));

        // Partial progress appears both in the panel and on the demo page, through the page's
        // progress callback.
        await cut.InvokeAsync(() => offline.OnDownloadProgressJs(id, 10, 31, false, null));
        Assert.Equal("10 / 31", cut.Find(".evnobex-offline-progress-text").TextContent);
        Assert.Equal("10 / 31", cut.Find(".map-demo-progress").TextContent);

        // The new list is put in place before the download finishes, so the component's next
        // loadAreas call returns the saved area.
        OfflineJs.Answer(_loadAreas, OfflineJs.Areas(OfflineJs.Area(id, "City", 9_300, true)));
        await cut.InvokeAsync(() => offline.OnDownloadProgressJs(id, 31, 31, true, null));
        // Answering the pending startDownload lets the component finish the download. The final
        // saveAreaMetadata call then carries downloadComplete as true.
        await cut.InvokeAsync(() => OfflineJs.Answer(download, OfflineJs.DownloadResult(31, 9_300, true)));

        // WaitForAssertion is needed because the rest of the completion runs asynchronously after
        // the answer.
        cut.WaitForAssertion(() => Assert.Equal("City: 31 tiles, 9300 bytes, zoom 11–15", cut.Find(".map-demo-saved").TextContent));
        Assert.Equal("31 / 31, complete", cut.Find(".map-demo-progress").TextContent);
        Assert.Empty(cut.FindAll(".evnobex-offline-progress-bar"));
        Assert.True(Sent(_offlineJs.Invocations["saveAreaMetadata"][^1].Arguments[0]).GetProperty("downloadComplete").GetBoolean());
    }

    [Fact]
    public void Demo_lists_saved_areas_with_dashed_outlines_fits_the_map_to_one_and_deletes_one()
    {
        // The area is listed before the first render, so the component draws its outline on the
        // map from the start.
        OfflineJs.Answer(_loadAreas, OfflineJs.Areas(OfflineJs.Area("a1", "Docks", 9_300, true)));
        var cut = Render<EvnobexRoot>(p => p.AddChildContent<Map>());

        // An outline is a shape whose id is "offline-area-" plus the area id; Single also fails if
        // the area were outlined twice.
        var outline = _mapJs.Invocations["addShape"].Select(i => Sent(i.Arguments[1]))
            .Single(s => s.GetProperty("id").GetString() == "offline-area-a1");
        Assert.Equal("polygon", outline.GetProperty("type").GetString());
        Assert.Equal("8 4", outline.GetProperty("dashArray").GetString());
        Assert.Equal("Docks", outline.GetProperty("label").GetString());

        cut.Find(".evnobex-offline-panel-toggle").Click();
        Assert.Equal("Docks", cut.Find(".evnobex-offline-area-name").TextContent);
        Assert.Contains("31 tiles", cut.Find(".evnobex-offline-area-meta").TextContent);
        // 9,300 bytes / 1024 = 9.08, shown as 9.1 KB in the footer.
        Assert.Contains("9.1 KB", cut.Find(".evnobex-offline-panel-footer").TextContent);

        cut.Find(".evnobex-offline-area-info").Click();
        // Clicking the area fits the map to its stored bounds, in the same order as they were
        // recorded.
        Assert.Equal([51.50, -0.11, 51.52, -0.08], _mapJs.VerifyInvoke("fitBounds").Arguments.Skip(1).Select(a => (double)a!));

        cut.Find(".evnobex-offline-delete-btn").Click();
        // Delete first asks for confirmation. Only the danger button removes the area from storage
        // and its outline from the map.
        cut.Find(".evnobex-offline-btn-danger").Click();
        Assert.Equal("a1", _offlineJs.VerifyInvoke("removeArea").Arguments[0]);
        Assert.Contains(_mapJs.Invocations["removeShape"], i => (string)i.Arguments[1]! == "offline-area-a1");
        Assert.Equal("Docks", cut.Find(".map-demo-removed").TextContent);
        Assert.Equal("No saved areas", cut.Find(".evnobex-offline-empty").TextContent);
    }

    // ── Rules the jobs rest on ─────────────────────────────────────────────────────────────────

    [Fact]
    public async Task Zoom_range_is_the_drawn_zoom_plus_minus_the_offset_within_the_provider_and_widening_asks_a_new_estimate()
    {
        OfflineJs.Setup(_offlineJs, "calculateTileInfo", OfflineJs.TileInfo(40, 1_000));
        var cut = RenderMap(maxZoom: 19);
        var offline = cut.FindComponent<EvnobexMapOfflineStorage>().Instance;
        string Range() => cut.Find(".evnobex-offline-zoom-controls span").TextContent;
        var buttons = () => cut.FindAll(".evnobex-offline-zoom-controls button");

        // Zoom 18 ± 2 gives 16 – 20, capped at the provider's maxZoom of 19. This leaves 16 – 19
        // with the second button, which raises the maximum, disabled.
        await cut.InvokeAsync(() => offline.OnSelectionCompleteJs(1, 2, 3, 4, 18, 0, 0, 10, 10));
        cut.WaitForAssertion(() => Assert.Equal("16 – 19", Range()));
        Assert.True(buttons()[1].HasAttribute("disabled"));
        // The first button lowers the minimum by one: 16 becomes 15.
        buttons()[0].Click();
        cut.WaitForAssertion(() => Assert.Equal("15 – 19", Range()));
        // Each widening asks calculateTileInfo again, and the newest call carries the new range.
        cut.WaitForAssertion(() => Assert.Equal([15, 19],
            _offlineJs.Invocations["calculateTileInfo"][^1].Arguments.Skip(1).Select(a => (int)a!)));

        // A new selection replaces the old one: 3 − 2 = 1 is raised to the provider's MinZoom of
        // 2, giving 2 – 5, so the lower-minimum button is disabled.
        await cut.InvokeAsync(() => offline.OnSelectionCompleteJs(1, 2, 3, 4, 3, 0, 0, 10, 10));
        cut.WaitForAssertion(() => Assert.Equal("2 – 5", Range()));
        Assert.True(buttons()[0].HasAttribute("disabled"));

        // Cancel closes the confirm panel and leaves selection mode in the module.
        cut.Find(".evnobex-offline-btn-cancel").Click();
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".evnobex-offline-confirm-panel")));
        _offlineJs.VerifyInvoke("exitSelectionMode");
    }

    [Fact]
    public async Task More_tiles_than_the_limit_warn_and_disable_Download()
    {
        // 5,001 tiles is over the limit the component enforces, so Download is refused.
        OfflineJs.Setup(_offlineJs, "calculateTileInfo", OfflineJs.TileInfo(5_001, 75_000_000));
        var cut = RenderMap();

        await cut.InvokeAsync(() => cut.FindComponent<EvnobexMapOfflineStorage>().Instance.OnSelectionCompleteJs(1, 2, 3, 4, 12, 0, 0, 10, 10));

        Assert.Equal("Too many tiles. Reduce zoom range.", cut.Find(".evnobex-offline-warning").TextContent);
        Assert.True(cut.Find(".evnobex-offline-btn-confirm").HasAttribute("disabled"));
    }

    [Fact]
    public async Task A_failed_download_ends_the_progress_and_leaves_the_area_marked_incomplete()
    {
        OfflineJs.Setup(_offlineJs, "calculateTileInfo", OfflineJs.TileInfo(31, 1_000));
        var download = OfflineJs.Setup(_offlineJs, "startDownload", OfflineJs.DownloadResult(0, 0, false).GetType());
        var progress = new List<EvnobexOfflineDownloadProgress>();
        // A bare map with only a progress callback, so every progress event the component raises
        // is captured.
        var cut = Render<EvnobexMap>(p => p.AddChildContent<EvnobexMapOfflineStorage>(o => o.Add(x => x.OnDownloadProgress, e => progress.Add(e))));
        var offline = cut.FindComponent<EvnobexMapOfflineStorage>().Instance;

        await cut.InvokeAsync(() => offline.OnSelectionCompleteJs(1, 2, 3, 4, 12, 0, 0, 10, 10));
        cut.Find(".evnobex-offline-btn-confirm").Click();
        var id = Sent(_offlineJs.VerifyInvoke("saveAreaMetadata").Arguments[0]).GetProperty("id").GetString()!;
        // With no name typed, the area is named "Area 1".
        Assert.Equal("Area 1", Sent(_offlineJs.VerifyInvoke("saveAreaMetadata").Arguments[0]).GetProperty("name").GetString());

        // A progress report carrying an error ends the progress display at once, although only 20
        // of 31 tiles are done, and the error reaches the callback.
        await cut.InvokeAsync(() => offline.OnDownloadProgressJs(id, 20, 31, false, "11 of 31 tiles could not be downloaded"));
        Assert.Empty(cut.FindAll(".evnobex-offline-progress-bar"));
        Assert.Equal("11 of 31 tiles could not be downloaded", Assert.Single(progress).Error);

        // As in the first test, the list is answered before the download result so the reload
        // finds the area.
        OfflineJs.Answer(_loadAreas, OfflineJs.Areas(OfflineJs.Area(id, "Area 1", 600, false)));
        await cut.InvokeAsync(() => OfflineJs.Answer(download, OfflineJs.DownloadResult(20, 600, false)));
        // The second saveAreaMetadata call records the final state: incomplete, with the 600 bytes
        // that were stored.
        cut.WaitForAssertion(() => Assert.Equal(2, _offlineJs.Invocations["saveAreaMetadata"].Count));
        var final = Sent(_offlineJs.Invocations["saveAreaMetadata"][1].Arguments[0]);
        Assert.False(final.GetProperty("downloadComplete").GetBoolean());
        Assert.Equal(600, final.GetProperty("bytesStored").GetInt64());

        cut.Find(".evnobex-offline-panel-toggle").Click();
        Assert.Equal("(incomplete)", cut.Find(".evnobex-offline-incomplete").TextContent);
    }
}
