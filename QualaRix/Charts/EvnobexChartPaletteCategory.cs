namespace Evnobex.Components.Charts {
    /// <summary>
    /// Kind of color palette used by a chart.
    /// </summary>
    public enum EvnobexChartPaletteCategory {
        /// <summary>
        /// Categorical is the zero value and so the default palette kind.
        /// </summary>
        Categorical,
        Sequential,
        Diverging,
    }
}
