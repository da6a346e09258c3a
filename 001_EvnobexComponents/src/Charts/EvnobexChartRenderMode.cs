namespace Evnobex.Components.Charts {
    /// <summary>
    /// Rendering dimension of a chart.
    /// </summary>
    public enum EvnobexChartRenderMode {
        /// <summary>
        /// Auto is the zero value and so the default render mode.
        /// </summary>
        Auto,
        D2,
        D3,
    }
}
