namespace Evnobex.Components.Controls
{
    /// <summary>
    /// Row selection behaviour of a grid.
    /// </summary>
    public enum EvnobexGridSelectionMode
    {
        /// <summary>
        /// None is the zero value, so grids start with selection off.
        /// </summary>
        None,
        Single,
        Multi,
    }
}
