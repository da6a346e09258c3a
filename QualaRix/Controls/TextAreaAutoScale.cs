namespace Evnobex.Components.Controls
{
    /// <summary>
    /// Direction in which a text area grows with its content.
    /// </summary>
    public enum TextAreaAutoScale
    {
        /// <summary>
        /// None is the zero value, so text areas keep a fixed size unless set.
        /// </summary>
        None,
        Vertical,
        Horizontal,
        Both,
    }
}
