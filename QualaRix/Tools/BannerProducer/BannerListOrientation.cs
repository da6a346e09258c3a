namespace Evnobex.Components.Tools;

/// <summary>
/// Where the banner producer shows its list of banners.
/// </summary>
public enum BannerListOrientation
{
    Left,
    Bottom
}
