namespace Evnobex.Components.Tools;

/// <summary>
/// What a document is: a plain image, or one format of a banner template.
/// </summary>
public enum AppMode
{
    Image,
    DesktopBanner,
    SocialBanner
}
