namespace Evnobex.Components.Controls
{
    /// <summary>
    /// Direction in which the bar graph's bars extend.
    /// </summary>
    public enum EvnobexBarGraphOrientation
    {
        /// <summary>
        /// Horizontal is the zero value and so the default direction.
        /// </summary>
        Horizontal,
        Vertical,
    }
}
