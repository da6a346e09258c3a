namespace Evnobex.Components.Tools;

/// <summary>Where a page shows its menu.</summary>
public enum LandingPageLayout
{
    None,
    LeftMenu,
    TopMenu,
}
