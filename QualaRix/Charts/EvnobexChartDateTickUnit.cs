namespace Evnobex.Components.Charts {
    /// <summary>
    /// Unit used to space date ticks on a chart axis.
    /// </summary>
    public enum EvnobexChartDateTickUnit {
        /// <summary>
        /// Members run from the smallest unit to the largest, so their numbers grow with the span.
        /// </summary>
        Second,
        Minute,
        Hour,
        Day,
        Week,
        Month,
        Year,
    }
}
