namespace Evnobex.Components.Tools;

/// <summary>A consent-management platform that takes over the consent popup, or None for the built-in one.</summary>
public enum GdprExternalProvider
{
    None,
    OneTrust,
    CookieBot,
    CookieInformation,
    Ecomply,
    TrustArc,
    HubSpot,
}
