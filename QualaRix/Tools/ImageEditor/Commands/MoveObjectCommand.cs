/*
 * Undoable command that sets an object's X and Y to new values, or back to the old values, and
 * looks the object up by Id each time.
 */
namespace Evnobex.Components.Tools;

/// <summary>
/// Moves an object's box.
/// </summary>
public class MoveObjectCommand(Guid objectId, double oldX, double oldY, double newX, double newY) : IEditorCommand
{
    public string Description => "Move";

    public void Execute(EditorDocument doc) => Set(doc, newX, newY);
    public void Undo(EditorDocument doc) => Set(doc, oldX, oldY);

    private void Set(EditorDocument doc, double x, double y)
    {
        // If no object has the Id, nothing changes; Width and Height are never touched.
        if (EditorCommandTarget.FindObject(doc, objectId) is not { } obj) return;
        obj.X = x;
        obj.Y = y;
    }
}
