namespace Evnobex.Components.Charts {
    /// <summary>
    /// Fit type for an overlay trendline.
    /// </summary>
    public enum EvnobexChartTrendlineModel {
        /// <summary>
        /// The only fit type, and the zero value, so every trendline is linear.
        /// </summary>
        Linear
    }
}
