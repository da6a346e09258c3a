/*
 * Undoable command that sets an object's rotation to a stored new angle, or back to the stored old
 * angle on undo.
 */
namespace Evnobex.Components.Tools;

/// <summary>
/// Sets an object's rotation in degrees.
/// </summary>
public class RotateObjectCommand(Guid objectId, double oldRotation, double newRotation) : IEditorCommand
{
    public string Description => "Rotate";

    public void Execute(EditorDocument doc) => Set(doc, newRotation);
    public void Undo(EditorDocument doc) => Set(doc, oldRotation);

    private void Set(EditorDocument doc, double rotation)
    {
        // Absolute angles are stored rather than a change in angle, so a repeated execute always
        // gives the same rotation.
        if (EditorCommandTarget.FindObject(doc, objectId) is { } obj) obj.Rotation = rotation;
    }
}
