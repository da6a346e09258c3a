namespace Evnobex.Components.Charts {
    /// <summary>
    /// Controls the chart's hover card / click popover.
    /// </summary>
    public enum EvnobexChartTooltipMode {
        /// <summary>Tooltip suppressed entirely.</summary>
        Off,
        /// <summary>
        /// Tooltip shown on hover.
        /// </summary>
        Hover,
        /// <summary>
        /// Tap / click reveals a popover near the element.
        /// </summary>
        Click
    }
}
