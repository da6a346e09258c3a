namespace Evnobex.Components.Tools;

/// <summary>
/// The group a banner size belongs to.
/// </summary>
public enum BannerCategory
{
    Custom,
    Display,
    Social
}
