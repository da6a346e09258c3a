namespace Evnobex.Components.Tools;

/// <summary>Whether a page is a normal page or opens as a popup over another page.</summary>
public enum LandingPageBehavior
{
    Page,
    Popup,
}
