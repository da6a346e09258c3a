namespace Evnobex.Components.Controls
{
    /// <summary>
    /// General size option for components.
    /// </summary>
    public enum EvnobexComponentSize
    {
        /// <summary>
        /// Small is the zero value, so an unset size renders small, not medium.
        /// </summary>
        Small,
        Medium,
        Large,
    }
}
