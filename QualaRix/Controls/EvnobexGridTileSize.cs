namespace Evnobex.Components.Controls
{
    /// <summary>
    /// Tile size used when a grid renders tiles.
    /// </summary>
    public enum EvnobexGridTileSize
    {
        /// <summary>
        /// Small is the zero value and so the default tile size.
        /// </summary>
        Small,
        Medium,
        Big,
    }
}
