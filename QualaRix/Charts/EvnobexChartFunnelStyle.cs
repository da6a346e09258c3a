namespace Evnobex.Components.Charts {
    /// <summary>
    /// Shape of each funnel band. <c>Trapezoid</c> uses straight edges; <c>Curved</c> bows
    /// the edges.
    /// </summary>
    public enum EvnobexChartFunnelStyle {
        /// <summary>
        /// Trapezoid is the zero value and so the default band shape.
        /// </summary>
        Trapezoid,
        Curved,
    }
}
