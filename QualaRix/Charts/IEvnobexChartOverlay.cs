namespace Evnobex.Components.Charts {
    /// <summary>
    /// An overlay that contributes to the render spec of a host chart.
    /// </summary>
    public interface IEvnobexChartOverlay {
        /// <summary>
        /// The chart this overlay draws on top of.
        /// </summary>
        EvnobexChartBase Host { get; }

        /// <summary>
        /// Receives the host's spec and returns the spec with this overlay applied.
        /// </summary>
        EvnobexChartRenderSpec BuildOverlaySpec(EvnobexChartRenderSpec hostSpec);
    }
}
