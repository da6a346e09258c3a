// Stands in for a map tile server (such as OpenStreetMap's), which can't be reached here: it answers every
// z/x/y tile request with an SVG square drawn from those three numbers, so maps show tiles and offline
// downloads store real image bytes.
using System.Globalization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace QualaRix.Stubs;

public static class StubTileServer
{
    /// <summary>Maps <c>/stub-tiles/{z}/{x}/{y}.svg</c>; point an EvnobexTileProvider at that template.</summary>
    public static IEndpointRouteBuilder MapStubTiles(this IEndpointRouteBuilder endpoints)
    {
        endpoints.MapGet("/stub-tiles/{z:int}/{x:int}/{y:int}.svg", (int z, int x, int y) =>
            Results.Text(Tile(z, x, y), "image/svg+xml"));
        return endpoints;
    }

    /// <summary>A 256 px square whose tint follows x and y, with a border and its z/x/y written in the middle.</summary>
    private static string Tile(int z, int x, int y)
    {
        var hue = ((x * 47 + y * 89 + z * 31) % 360 + 360) % 360;
        var fill = $"hsl({hue.ToString(CultureInfo.InvariantCulture)},45%,86%)";
        return "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"256\" height=\"256\" viewBox=\"0 0 256 256\">" +
               $"<rect width=\"256\" height=\"256\" fill=\"{fill}\" stroke=\"#8a949e\" stroke-width=\"1\"/>" +
               "<text x=\"128\" y=\"136\" text-anchor=\"middle\" font-family=\"sans-serif\" font-size=\"24\" fill=\"#37414b\">" +
               $"{z}/{x}/{y}</text></svg>";
    }
}
