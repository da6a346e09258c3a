namespace Evnobex.Components.Controls
{
    /// <summary>
    /// When map labels are shown.
    /// </summary>
    public enum EvnobexMapLabelShowMode
    {
        /// <summary>
        /// Always is the zero value and so the default.
        /// </summary>
        Always,
        Hover,
    }
}
