namespace Evnobex.Components.Tools
{
    /// <summary>
    /// Colour theme of the terminal. MateDesktop is the default and gets the helper's fallback values.
    /// </summary>
    public enum EvnobexTerminalTheme
    {
        MateDesktop,
        Dark,
        Light,
        AmigaWorkbench13,
        AmigaWorkbench31,
        MsDos,
        Commodore64,
        Nord
    }
}
