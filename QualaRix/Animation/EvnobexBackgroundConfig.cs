/*
 * Holds background settings under lowercase JSON names for System.Text.Json. The defaults for
 * animation, speed, scale, intensity, seed and background color match those of EvnobexBackground,
 * and Colors starts as an empty list rather than null.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Evnobex.Components.Animation;

/// <summary>
/// Serializable configuration for a background effect instance.
/// </summary>
public class EvnobexBackgroundConfig
{
    [JsonPropertyName("style")]
    public string Style { get; set; } = "circles";

    [JsonPropertyName("animated")]
    public bool Animated { get; set; } = true;

    [JsonPropertyName("seed")]
    public int Seed { get; set; }

    [JsonPropertyName("speed")]
    public double Speed { get; set; } = 1.0;

    [JsonPropertyName("scale")]
    public double Scale { get; set; } = 1.0;

    [JsonPropertyName("intensity")]
    public double Intensity { get; set; } = 0.7;

    [JsonPropertyName("backgroundColor")]
    public string BackgroundColor { get; set; } = "rgba(15, 15, 35, 1.0)";

    [JsonPropertyName("colors")]
    public List<string> Colors { get; set; } = new();
}
