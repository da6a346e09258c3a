namespace Evnobex.Components.Controls
{
    /// <summary>
    /// Layout of a date control.
    /// </summary>
    public enum EvnobexDateRenderStyle
    {
        /// <summary>
        /// FullWidth is the zero value and so the default layout.
        /// </summary>
        FullWidth,
        Collapsed,
    }
}
