namespace Evnobex.Components.Controls
{
    /// <summary>
    /// Animation effect played by a button.
    /// </summary>
    public enum EvnobexButtonAnimationMode
    {
        /// <summary>
        /// Circle is the zero value and so the default animation.
        /// </summary>
        Circle,
        DiagonalSwipe,
        CircleOnHover,
        DiagonalSwipeOnHover,
    }
}
