namespace Evnobex.Components.Tools;

/// <summary>
/// The chrome drawn around a banner in the social-media preview.
/// </summary>
public enum BannerFrameLayout
{
    None,
    Feed,
    Story,
    Cover,
    Thumbnail,
    Pin
}
