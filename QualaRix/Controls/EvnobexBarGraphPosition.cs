namespace Evnobex.Components.Controls
{
    /// <summary>
    /// Corner position used by the bar graph.
    /// </summary>
    public enum EvnobexBarGraphPosition
    {
        /// <summary>
        /// TopLeft is the zero value and so the default corner.
        /// </summary>
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
    }
}
