namespace Evnobex.Components.Controls
{
    /// <summary>
    /// Where a label is placed relative to its control.
    /// </summary>
    public enum EvnobexLabelPlacement
    {
        /// <summary>
        /// Right is the zero value, so an unset placement puts the label on the right.
        /// </summary>
        Right,
        Left,
        Above,
        Below,
        Inside,
    }
}
