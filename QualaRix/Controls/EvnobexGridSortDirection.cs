namespace Evnobex.Components.Controls
{
    /// <summary>
    /// Sort direction of a grid column.
    /// </summary>
    public enum EvnobexGridSortDirection
    {
        /// <summary>
        /// None is the zero value, so columns start unsorted.
        /// </summary>
        None,
        Ascending,
        Descending,
    }
}
