namespace Evnobex.Components.Charts {
    /// <summary>
    /// Rendering dimension of a chart.
    /// </summary>
    public enum EvnobexChartRenderMode {
        /// <summary>
        /// Svg is the zero value and so the default render mode.
        /// </summary>
        Svg,
        D2,
        D3,
    }
}
