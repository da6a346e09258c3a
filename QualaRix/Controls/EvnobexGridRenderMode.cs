namespace Evnobex.Components.Controls
{
    /// <summary>
    /// How a grid lays out its items.
    /// </summary>
    public enum EvnobexGridRenderMode
    {
        /// <summary>
        /// Table is the zero value and so the default layout.
        /// </summary>
        Table,
        Tiles,
    }
}
