namespace Evnobex.Components.Controls
{
    /// <summary>
    /// Why a dialogue was closed.
    /// </summary>
    public enum EvnobexDialogueCloseReason
    {
        /// <summary>
        /// Yes is the zero value, so an unset reason reads as Yes.
        /// </summary>
        Yes,
        No,
        Cancel,
        Close,
        Escape,
        Backdrop,
        Ok,
        Custom,
    }
}
