namespace Evnobex.Components.Controls
{
    /// <summary>
    /// Time bucket size for the bar graph.
    /// </summary>
    public enum EvnobexBarGraphResolution
    {
        /// <summary>
        /// Buckets run from largest to smallest, the reverse of the chart date tick unit order.
        /// </summary>
        Year,
        Month,
        Week,
        Day,
        Hour,
    }
}
