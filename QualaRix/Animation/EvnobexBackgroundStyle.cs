namespace Evnobex.Components.Animation
{
    /// <summary>Identifies which background animation should run on the background element.</summary>
    public enum EvnobexBackgroundStyle
    {
        /// <summary>
        /// The member order sets the underlying numbers, so reordering changes stored or serialized
        /// values.
        /// </summary>
        Circles,
        Boxes,
        Waves,
        Stripes,
        Bubbles,
        Mesh,
        Noise,
        Aurora,
        Plasma,
        Hexagons,
    }
}
