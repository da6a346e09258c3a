namespace Evnobex.Components.Tools;

/// <summary>How the app shell places the menu on mobile widths.</summary>
public enum EvnobexAppFrameworkMobileLayout
{
    Hamburger,
    BottomIcons,
    NoMenu
}
