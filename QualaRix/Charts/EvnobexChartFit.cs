namespace Evnobex.Components.Charts {
    /// <summary>
    /// How a chart resolves its canvas dimensions.
    /// </summary>
    public enum EvnobexChartFit {
        /// <summary>
        /// Renders at the chart's fixed width and height.
        /// </summary>
        Fixed,
        /// <summary>
        /// Fills the parent container's width and height.
        /// </summary>
        Container,
        /// <summary>
        /// Fills the parent container's width.
        /// </summary>
        ContainerWidth,
        /// <summary>
        /// Responsive up to the chart's width, keeping the width / height aspect ratio.
        /// </summary>
        Intrinsic
    }
}
