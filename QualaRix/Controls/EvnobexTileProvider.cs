namespace Evnobex.Components.Controls;

/// <summary>
/// Where the map loads its tiles from: a URL template with {s}, {z}, {x} and {y}, and the zoom levels it serves.
/// </summary>
public class EvnobexTileProvider
{
    /// <summary>The OpenStreetMap standard tiles; one shared instance, since the map compares providers by reference.</summary>
    public static EvnobexTileProvider OpenStreetMap { get; } = new()
    {
        UrlTemplate = "https://tile.openstreetmap.org/{z}/{x}/{y}.png",
        Attribution = "&copy; <a href=\"https://www.openstreetmap.org/copyright\">OpenStreetMap</a> contributors",
        MaxZoom = 19
    };

    public string UrlTemplate { get; set; } = "";
    public string[] Subdomains { get; set; } = Array.Empty<string>();
    public int TileSize { get; set; } = 256;
    /// <summary>HTML shown in the map's attribution corner.</summary>
    public string? Attribution { get; set; }
    public int MinZoom { get; set; }
    public int MaxZoom { get; set; } = 19;
}
