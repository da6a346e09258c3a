namespace Evnobex.Components.Tools;

/// <summary>The kind of page background.</summary>
public enum LandingPageBackgroundMode
{
    Animation,
    Image,
}
