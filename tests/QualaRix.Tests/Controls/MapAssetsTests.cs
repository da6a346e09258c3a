/*
 * Checks over HTTP, through an in-memory host built from the app's Program, that the map's static
 * assets and its tile route are served. The first test fetches the Leaflet ESM build, its
 * stylesheet and a marker image. It then pulls the exported function names out of both map modules
 * and checks that they cover every name the components invoke. The second test requests two
 * neighbouring tiles and compares their SVG.
 */
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc.Testing;

namespace QualaRix.Tests.Controls;

public class MapAssetsTests(WebApplicationFactory<Program> factory) : IClassFixture<WebApplicationFactory<Program>>
{
    [Fact]
    public async Task Leaflet_from_npm_and_both_map_modules_with_every_function_the_components_call_are_served()
    {
        var client = factory.CreateClient();

        Assert.Contains("export {", await client.GetStringAsync("/_content/QualaRix/lib/leaflet/leaflet-src.esm.js"));
        Assert.Contains(".leaflet-default-icon-path", await client.GetStringAsync("/_content/QualaRix/lib/leaflet/leaflet.css"));
        Assert.NotEmpty(await client.GetByteArrayAsync("/_content/QualaRix/lib/leaflet/images/marker-icon.png"));

        // Matches both "export function x" and "export async function x" and keeps only the name,
        // so exports written any other way, such as "export const", are not counted.
        static HashSet<string> Exports(string js) => Regex.Matches(js, @"export (?:async )?function (\w+)").Select(m => m.Groups[1].Value).ToHashSet();
        var map = Exports(await client.GetStringAsync("/_content/QualaRix/js/evnobexMap.js"));
        var offline = Exports(await client.GetStringAsync("/_content/QualaRix/js/evnobexMapOfflineStorage.js"));
        // Superset passes when the served exports include every listed name; the module may export
        // more.
        Assert.Superset(new HashSet<string> { "init", "setTileProvider", "addMarker", "updateMarker", "removeMarker", "addShape", "removeShape", "loadGeoJson",
            "loadGeoJsonFromUrl", "removeGeoJsonLayer", "setView", "panTo", "setZoom", "fitBounds", "invalidateSize", "dispose" }, map);
        Assert.Superset(new HashSet<string> { "init", "enterSelectionMode", "exitSelectionMode", "clearSelectionOverlay", "calculateTileInfo", "saveAreaMetadata",
            "startDownload", "loadAreas", "removeArea", "getStorageUsed", "dispose" }, offline);
    }

    [Fact]
    public async Task Stand_in_tile_server_answers_each_tile_with_an_svg_drawn_from_its_numbers()
    {
        var client = factory.CreateClient();

        // The path is zoom/x/y, and the SVG's text echoes it back as "13/4093/2723".
        var response = await client.GetAsync("/stub-tiles/13/4093/2723.svg");
        var tile = await response.Content.ReadAsStringAsync();
        var other = await client.GetStringAsync("/stub-tiles/13/4094/2723.svg");

        Assert.Equal("image/svg+xml", response.Content.Headers.ContentType?.MediaType);
        Assert.StartsWith("<svg", tile);
        Assert.Contains(">13/4093/2723</text>", tile);
        // The two tiles differ only in x, so different first fill attributes show that the colour
        // follows the tile numbers and not just the zoom.
        Assert.NotEqual(Regex.Match(tile, "fill=\"([^\"]+)\"").Value, Regex.Match(other, "fill=\"([^\"]+)\"").Value);
    }
}
