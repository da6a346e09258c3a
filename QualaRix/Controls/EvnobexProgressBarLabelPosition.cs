namespace Evnobex.Components.Controls
{
    /// <summary>
    /// Where the percentage label sits relative to the progress bar track.
    /// </summary>
    public enum EvnobexProgressBarLabelPosition
    {
        /// <summary>
        /// Above is the zero value and so the default label position.
        /// </summary>
        Above,
        Inside,
    }
}
