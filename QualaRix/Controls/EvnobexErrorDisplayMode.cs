namespace Evnobex.Components.Controls
{
    /// <summary>
    /// How much error detail is shown.
    /// </summary>
    public enum EvnobexErrorDisplayMode
    {
        /// <summary>
        /// Development is the zero value, so an unset mode shows the detailed view.
        /// </summary>
        Development,
        Production,
    }
}
