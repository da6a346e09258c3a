namespace Evnobex.Components.Tools;

/// <summary>
/// An undoable change to a document. Bitmap changes (masks, painted pixels) live in the browser; their commands only carry the before and after images.
/// </summary>
public interface IEditorCommand
{
    /// <summary>The text shown in the history panel.</summary>
    string Description { get; }
    void Execute(EditorDocument doc);
    void Undo(EditorDocument doc);
}
