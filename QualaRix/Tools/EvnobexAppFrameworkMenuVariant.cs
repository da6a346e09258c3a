namespace Evnobex.Components.Tools;

/// <summary>The form the app shell's menu currently takes.</summary>
public enum EvnobexAppFrameworkMenuVariant
{
    Sidebar,
    TopStrip,
    Drawer,
    BottomBar,
    None
}
