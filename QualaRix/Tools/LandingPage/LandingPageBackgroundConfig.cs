/*
 * Holds the settings for a page background: either an animation with style, speed, scale,
 * intensity and colours, or an image with CSS placement values and its own fill colour. Clone
 * gives a separate copy that can be edited without changing the original.
 */
namespace Evnobex.Components.Tools;

/// <summary>The page background: an animated EvnobexBackground or an image.</summary>
public class LandingPageBackgroundConfig
{
    public bool Enabled { get; set; }
    public LandingPageBackgroundMode Mode { get; set; } = LandingPageBackgroundMode.Animation;
    /// <summary>Name of an EvnobexBackgroundStyle.</summary>
    public string AnimationStyle { get; set; } = "Circles";
    public double Speed { get; set; } = 1;
    public double Scale { get; set; } = 1;
    public double Intensity { get; set; } = 0.7;
    public bool Animated { get; set; } = true;
    public string? BackgroundColor { get; set; }
    public List<string> Colors { get; set; } = new();
    public string? ImageUrl { get; set; }
    /// <summary>CSS background-size, -position, -repeat and -attachment values.</summary>
    public string BackgroundSize { get; set; } = "cover";
    public string BackgroundPosition { get; set; } = "center";
    public string BackgroundRepeat { get; set; } = "no-repeat";
    public string BackgroundAttachment { get; set; } = "scroll";
    public string? ImageBackgroundColor { get; set; }

    public LandingPageBackgroundConfig Clone()
    {
        // MemberwiseClone copies every property, and strings are immutable. Only the Colors list
        // needs its own copy, otherwise a change to the clone's colours would also change the
        // original's.
        var copy = (LandingPageBackgroundConfig)MemberwiseClone();
        copy.Colors = new List<string>(Colors);
        return copy;
    }
}
