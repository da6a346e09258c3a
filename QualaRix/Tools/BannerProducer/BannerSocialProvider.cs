namespace Evnobex.Components.Tools;

/// <summary>
/// The social network a banner is made for.
/// </summary>
public enum BannerSocialProvider
{
    None,
    Facebook,
    Instagram,
    LinkedIn,
    Twitter,
    TikTok,
    Snapchat,
    YouTube,
    Pinterest
}
