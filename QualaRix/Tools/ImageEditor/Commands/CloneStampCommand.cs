namespace Evnobex.Components.Tools;

/// <summary>
/// Pixels painted into a layer's image (clone stamp, fill). The bitmap lives in the browser; the command carries the layer's image before and after.
/// </summary>
public class CloneStampCommand(Guid layerId, string beforeBase64, string afterBase64) : IEditorCommand
{
    public string Description => "Clone stamp";
    public Guid LayerId { get; } = layerId;
    public string BeforeBase64 { get; } = beforeBase64;
    public string AfterBase64 { get; } = afterBase64;

    public void Execute(EditorDocument doc) { }
    public void Undo(EditorDocument doc) { }
}
