namespace Evnobex.Components.Controls
{
    /// <summary>
    /// How a button is rendered.
    /// </summary>
    public enum EvnobexButtonMode
    {
        /// <summary>
        /// Button is the zero value and so the default rendering.
        /// </summary>
        Button,
        TextOnly,
        HttpLink,
    }
}
