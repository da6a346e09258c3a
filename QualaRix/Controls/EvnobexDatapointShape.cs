namespace Evnobex.Components.Controls
{
    /// <summary>
    /// Marker shape for a data point.
    /// </summary>
    public enum EvnobexDatapointShape
    {
        /// <summary>
        /// Circle is the zero value and so the default marker.
        /// </summary>
        Circle,
        Square,
        Triangle,
        Diamond,
    }
}
