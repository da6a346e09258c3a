namespace Evnobex.Components.Controls
{
    /// <summary>
    /// The zero value Page is the default when nothing is set.
    /// </summary>
    public enum EvnobexLoaderAnimationType
    {
        Page, //shows a full-screen, translucent background with a spinning animation (logo)
        Inline, //shows an inline spinning animation
        Small //shows a small spinning animation
    }
}
