namespace Evnobex.Components.Controls
{
    /// <summary>
    /// Font style of the button text.
    /// </summary>
    public enum EvnobexButtonTextStyle
    {
        /// <summary>
        /// Normal is the zero value and so the default text style.
        /// </summary>
        Normal,
        Bold,
        Italic,
        BoldAndItalic,
    }
}
