namespace Evnobex.Components.Controls
{
    /// <summary>
    /// Side of the button text on which the icon is placed.
    /// </summary>
    public enum EvnobexButtonIconPosition
    {
        /// <summary>
        /// Left is the zero value and so the default icon side.
        /// </summary>
        Left,
        Right,
    }
}
