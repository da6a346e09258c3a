namespace Evnobex.Components.Tools;

/// <summary>
/// What Save does in a standalone editor: download the work file, or raise <c>OnSave</c> with it.
/// </summary>
public enum SaveBehaviour
{
    Download,
    ReturnAsCallbackEvent
}
