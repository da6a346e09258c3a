/*
 * Undoable command that sets a layer's mask offset to stored new coordinates on execute and to
 * stored old coordinates on undo.
 */
namespace Evnobex.Components.Tools;

/// <summary>
/// Moves a layer's mask.
/// </summary>
public class MaskOffsetCommand(Guid layerId, double oldX, double oldY, double newX, double newY) : IEditorCommand
{
    public string Description => "Move mask";

    public void Execute(EditorDocument doc) => Set(doc, newX, newY);
    public void Undo(EditorDocument doc) => Set(doc, oldX, oldY);

    private void Set(EditorDocument doc, double x, double y)
    {
        // If no layer has the Id, the document is left untouched.
        if (EditorCommandTarget.FindLayer(doc, layerId) is not { } layer) return;
        layer.MaskOffsetX = x;
        layer.MaskOffsetY = y;
    }
}
