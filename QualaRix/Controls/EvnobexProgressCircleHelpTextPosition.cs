namespace Evnobex.Components.Controls
{
    /// <summary>
    /// Where the optional help text sits relative to the progress circle.
    /// </summary>
    public enum EvnobexProgressCircleHelpTextPosition
    {
        /// <summary>
        /// Above is the zero value and so the default help text position.
        /// </summary>
        Above,
        Below,
    }
}
