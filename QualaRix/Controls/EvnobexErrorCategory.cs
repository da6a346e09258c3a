namespace Evnobex.Components.Controls
{
    /// <summary>
    /// Source category of a displayed error.
    /// </summary>
    public enum EvnobexErrorCategory
    {
        /// <summary>
        /// HttpError is the zero value and so the default category.
        /// </summary>
        HttpError,
        DotNetException,
        Custom,
    }
}
