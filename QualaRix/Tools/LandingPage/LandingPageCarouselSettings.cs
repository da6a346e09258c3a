namespace Evnobex.Components.Tools;

/// <summary>Playback and look of a carousel section.</summary>
public class LandingPageCarouselSettings
{
    public bool AutoPlay { get; set; }
    /// <summary>Milliseconds between slides.</summary>
    public int AutoPlayInterval { get; set; } = 5000;
    public bool Loop { get; set; } = true;
    public bool ShowArrows { get; set; } = true;
    public bool ShowPagination { get; set; } = true;
    /// <summary>Seconds a slide change takes.</summary>
    public double TransitionSpeed { get; set; } = 0.5;
    public bool PauseOnHover { get; set; } = true;
    public bool ShowPlaybackControls { get; set; }
    public string CarouselHeight { get; set; } = "400px";
}
