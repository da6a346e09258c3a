namespace Evnobex.Components.Tools;

/// <summary>How the app shell places header and menu on tablet widths.</summary>
public enum EvnobexAppFrameworkTabletLayout
{
    LeftMenu,
    TopMenu,
    Hamburger,
    NoMenu
}
