namespace Evnobex.Components.Controls
{
    /// <summary>
    /// Rating value precision. <c>Full</c> allows only whole-star values; <c>Half</c> also
    /// allows half-star values.
    /// </summary>
    public enum EvnobexRatingPrecision
    {
        /// <summary>
        /// Full is the zero value, so ratings default to whole stars.
        /// </summary>
        Full,
        Half,
    }
}
