namespace Evnobex.Components.Controls
{
    /// <summary>
    /// Element used to render a text area.
    /// </summary>
    public enum TextAreaRenderMode
    {
        /// <summary>
        /// Textarea is the zero value and so the default element.
        /// </summary>
        Textarea,
        Div,
    }
}
