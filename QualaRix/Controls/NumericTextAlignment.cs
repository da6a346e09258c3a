namespace Evnobex.Components.Controls
{
    /// <summary>
    /// Text alignment of a numeric input.
    /// </summary>
    public enum NumericTextAlignment
    {
        /// <summary>
        /// Left is the zero value and so the default alignment.
        /// </summary>
        Left,
        Right,
    }
}
