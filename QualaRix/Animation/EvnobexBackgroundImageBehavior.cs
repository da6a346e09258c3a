namespace Evnobex.Components.Animation
{
    /// <summary>
    /// Controls how the container-level background image responds to mouse movement.
    /// </summary>
    public enum EvnobexBackgroundImageBehavior
    {
        /// <summary>Image stays fixed.</summary>
        Still,

        /// <summary>Image translates slowly with mouse movement.</summary>
        Parallax,

        /// <summary>Image follows the mouse position.</summary>
        Follow,
    }
}
