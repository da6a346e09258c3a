namespace Evnobex.Components.Charts {
    /// <summary>
    /// Axis along which the funnel shrinks. <c>Vertical</c> shrinks the width from the top
    /// band to the bottom band; <c>Horizontal</c> shrinks the height from the left band to
    /// the right band.
    /// </summary>
    public enum EvnobexChartFunnelOrientation {
        /// <summary>
        /// Vertical is the zero value and so the default funnel direction.
        /// </summary>
        Vertical,
        Horizontal,
    }
}
