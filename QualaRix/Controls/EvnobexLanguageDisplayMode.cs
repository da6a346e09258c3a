namespace Evnobex.Components.Controls
{
    /// <summary>
    /// Display styles for the language switcher trigger.
    /// </summary>
    public enum EvnobexLanguageDisplayMode
    {
        /// <summary>
        /// Full is the zero value and so the default display style.
        /// </summary>
        Full,
        Compact,
    }
}
