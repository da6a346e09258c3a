namespace Evnobex.Components.Charts {
    /// <summary>
    /// Stroke treatment for a guide line.
    /// </summary>
    public enum EvnobexChartGuideLineStyle {
        /// <summary>No guide stroke.</summary>
        None,
        /// <summary>Solid stroke, no motion.</summary>
        Solid,
        /// <summary>Dashed stroke, no motion.</summary>
        Dashed,
        /// <summary>Animated "marching ants" dash.</summary>
        Ants,
    }
}
