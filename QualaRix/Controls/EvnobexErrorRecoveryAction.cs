namespace Evnobex.Components.Controls
{
    /// <summary>
    /// Action offered to the user to recover from an error.
    /// </summary>
    public enum EvnobexErrorRecoveryAction
    {
        /// <summary>
        /// Retry is the zero value and so the default action.
        /// </summary>
        Retry,
        GoBack,
        GoHome,
        Login,
        Reload,
        CopyDetails,
    }
}
