namespace Evnobex.Components.Controls
{
    /// <summary>
    /// Visual variant of a chip.
    /// </summary>
    public enum EvnobexChipVariant
    {
        /// <summary>
        /// Filled is the zero value and so the default chip variant.
        /// </summary>
        Filled,
        Outlined,
        Soft,
    }
}
