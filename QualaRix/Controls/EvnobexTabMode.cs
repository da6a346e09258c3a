namespace Evnobex.Components.Controls
{
    /// <summary>
    /// Visual rendering style of the tab header. <c>Contained</c> keeps the pill rail
    /// layout; <c>Bar</c> renders a full-width bar.
    /// </summary>
    public enum EvnobexTabMode
    {
        /// <summary>
        /// Contained is the zero value and so the default mode.
        /// </summary>
        Contained,
        Bar
    }
}
