namespace Evnobex.Components.Tools;

/// <summary>How the app shell places header and menu on desktop widths.</summary>
public enum EvnobexAppFrameworkDesktopLayout
{
    LeftMenu,
    TopMenu,
    HeaderWithLeftMenuBelow,
    HeaderWithTopMenu,
    NoMenu
}
