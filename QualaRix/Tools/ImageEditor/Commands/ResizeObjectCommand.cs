/*
 * Undoable command that writes an object's position and size together, so a single undo restores
 * the whole old box, including any shift in X or Y.
 */
namespace Evnobex.Components.Tools;

/// <summary>
/// Sets an object's box (position and size).
/// </summary>
public class ResizeObjectCommand(Guid objectId, double oldX, double oldY, double oldWidth, double oldHeight,
    double newX, double newY, double newWidth, double newHeight) : IEditorCommand
{
    public string Description => "Resize";

    public void Execute(EditorDocument doc) => Set(doc, newX, newY, newWidth, newHeight);
    public void Undo(EditorDocument doc) => Set(doc, oldX, oldY, oldWidth, oldHeight);

    private void Set(EditorDocument doc, double x, double y, double width, double height)
    {
        // The object is looked up by Id on every call; if it is missing, both execute and undo do
        // nothing.
        if (EditorCommandTarget.FindObject(doc, objectId) is not { } obj) return;
        obj.X = x;
        obj.Y = y;
        obj.Width = width;
        obj.Height = height;
    }
}
