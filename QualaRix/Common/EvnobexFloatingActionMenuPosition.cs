namespace Evnobex.Components.Common
{
    /// <summary>
    /// Screen corner where the floating action menu is anchored.
    /// </summary>
    public enum EvnobexFloatingActionMenuPosition
    {
        /// <summary>
        /// BottomRight is the zero value and so the default anchor corner.
        /// </summary>
        BottomRight,
        BottomLeft,
        TopRight,
        TopLeft,
    }
}
