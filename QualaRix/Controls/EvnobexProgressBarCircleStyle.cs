namespace Evnobex.Components.Controls
{
    /// <summary>
    /// Visual treatment applied to the progress circle's filled stroke. <c>FlatRing</c> is
    /// a solid-color circle.
    /// </summary>
    public enum EvnobexProgressBarCircleStyle
    {
        /// <summary>
        /// FlatRing is the zero value, so an unset style falls back to the solid ring.
        /// </summary>
        FlatRing,
        GradientRing,
        Neumorphic,
        GlowRing,
    }
}
