namespace Evnobex.Components.Controls
{
    /// <summary>
    /// Animation effect applied to the progress bar's filled track. <c>None</c> renders a
    /// static fill.
    /// </summary>
    public enum EvnobexProgressBarAnimation
    {
        /// <summary>
        /// None is the zero value and therefore the default when nothing is set.
        /// </summary>
        None,
        Striped,
        ECGTrace,
        Segmented,
    }
}
