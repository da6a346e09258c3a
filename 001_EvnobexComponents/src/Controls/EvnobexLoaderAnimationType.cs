namespace Evnobex.Components.Controls
{
    /// <summary>
    /// The zero value FullScreen is the default when nothing is set.
    /// </summary>
    public enum EvnobexLoaderAnimationType
    {
        FullScreen, //shows a full-screen, translucent background with a spinning animation (logo)
        Inline, //shows an inline spinning animation
        Small //shows a small spinning animation
    }
}
