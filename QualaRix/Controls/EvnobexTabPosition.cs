namespace Evnobex.Components.Controls
{
    /// <summary>
    /// Tab header rail position relative to the body. Top/Bottom render horizontal rails;
    /// Left/Right render vertical rails.
    /// </summary>
    public enum EvnobexTabPosition
    {
        /// <summary>
        /// Top is the zero value, so tabs default to a horizontal rail above the body.
        /// </summary>
        Top,
        Bottom,
        Left,
        Right
    }
}
