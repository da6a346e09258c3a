using System.Text.Json;
using System.Text.Json.Serialization;

namespace Evnobex.Components.Charts;

/// <summary>
/// A named list of series colours. Charts cycle through <see cref="Colors"/> by element or series index.
/// </summary>
public class EvnobexChartPalette
{
    /// <summary>Display name, e.g. "Default".</summary>
    public string Name { get; set; } = "";

    /// <summary>Categorical, sequential or diverging.</summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public EvnobexChartPaletteCategory Category { get; set; }

    /// <summary>The colours in the order charts use them.</summary>
    public List<EvnobexChartPaletteColor> Colors { get; set; } = new();

    /// <summary>The palette charts use when none is set.</summary>
    public static EvnobexChartPalette Default => Create("Default", EvnobexChartPaletteCategory.Categorical,
        "#2E7D32", "#1565C0", "#EF6C00", "#6A1B9A", "#C62828", "#00838F", "#F9A825", "#5D4037");

    /// <summary>The palettes offered as starting points.</summary>
    public static IEnumerable<EvnobexChartPalette> BuiltIns =>
    [
        Default,
        Create("Ocean", EvnobexChartPaletteCategory.Sequential,
            "#E3F2FD", "#BBDEFB", "#90CAF9", "#64B5F6", "#42A5F5", "#1E88E5", "#1565C0", "#0D47A1"),
        Create("Red-Blue", EvnobexChartPaletteCategory.Diverging,
            "#B2182B", "#D6604D", "#F4A582", "#FDDBC7", "#D1E5F0", "#92C5DE", "#4393C3", "#2166AC"),
    ];

    /// <summary>Indented JSON of this palette (name, category, colours).</summary>
    public string ToJson() => JsonSerializer.Serialize(this, JsonOptions);

    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web) { WriteIndented = true };

    private static EvnobexChartPalette Create(string name, EvnobexChartPaletteCategory category, params string[] hexes) => new()
    {
        Name = name,
        Category = category,
        Colors = hexes.Select(h => new EvnobexChartPaletteColor(h, null)).ToList(),
    };
}
