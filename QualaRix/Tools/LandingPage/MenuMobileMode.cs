namespace Evnobex.Components.Tools;

/// <summary>How the menu shows below its breakpoint.</summary>
public enum MenuMobileMode
{
    Hamburger,
    BottomBar,
}
