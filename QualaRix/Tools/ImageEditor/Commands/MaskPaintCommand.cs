namespace Evnobex.Components.Tools;

/// <summary>
/// A change painted into a mask bitmap. The bitmap lives in the browser, so the editor restores
/// <see cref="BeforeBase64"/> on undo and <see cref="AfterBase64"/> on redo; the document itself is not changed.
/// </summary>
public class MaskPaintCommand(string description, string maskId, string beforeBase64) : IEditorCommand
{
    public string Description { get; } = description;
    public string MaskId { get; } = maskId;
    public string BeforeBase64 { get; } = beforeBase64;
    public string AfterBase64 { get; set; } = "";

    public void Execute(EditorDocument doc) { }
    public void Undo(EditorDocument doc) { }
}
