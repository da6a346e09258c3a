namespace Evnobex.Components.Controls
{
    /// <summary>
    /// Axis along which the progress bar's fill grows.
    /// </summary>
    public enum EvnobexProgressBarOrientation
    {
        /// <summary>
        /// Horizontal is the zero value and so the default axis.
        /// </summary>
        Horizontal,
        Vertical,
    }
}
