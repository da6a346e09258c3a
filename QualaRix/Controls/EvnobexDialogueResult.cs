namespace Evnobex.Components.Controls;

/// <summary>
/// What an <see cref="EvnobexDialogue"/> passes to OnClose: why it was closed.
/// </summary>
public class EvnobexDialogueResult
{
    public EvnobexDialogueCloseReason Reason { get; set; }
}
