namespace Evnobex.Components.Controls
{
    /// <summary>
    /// The visual shape of the loading indicator. Circles is the default.
    /// </summary>
    public enum EvnobexLoaderShape
    {
        /// <summary>
        /// Circles is the zero value, which is why it is the default shape.
        /// </summary>
        Circles,
        PulsingRing,
        BouncingDots,
        DnaHelix,
        BreathingCube,
    }
}
