namespace Evnobex.Components.Controls
{
    /// <summary>
    /// Horizontal distribution of tab titles in the tab header row.
    /// </summary>
    public enum EvnobexTabAlignment
    {
        /// <summary>
        /// Start is the zero value and so the default alignment.
        /// </summary>
        Start,
        End,
        Center,
        Justify,
        Stretched
    }
}
