namespace Evnobex.Components.Controls
{
    /// <summary>
    /// Visual variant of a button.
    /// </summary>
    public enum EvnobexButtonVariant
    {
        /// <summary>
        /// Filled is the zero value and so the default variant.
        /// </summary>
        Filled,
        Outlined,
        Soft,
    }
}
