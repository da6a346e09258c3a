/*
 * Undoable command that places a given object on the layer with a given Id. On undo it removes the
 * object and clears its selection flag.
 */
namespace Evnobex.Components.Tools;

/// <summary>
/// Adds an object to a layer.
/// </summary>
public class AddObjectCommand(EditorObject obj, Guid layerId) : IEditorCommand
{
    public string Description => "Add " + obj.ObjectType;

    public void Execute(EditorDocument doc)
    {
        var layer = doc.Layers.FirstOrDefault(l => l.Id == layerId);
        // The Contains check stops a repeated execute from adding the same instance twice, and an
        // unknown layer Id does nothing.
        if (layer != null && !layer.Objects.Contains(obj)) layer.Objects.Add(obj);
    }

    public void Undo(EditorDocument doc)
    {
        doc.Layers.FirstOrDefault(l => l.Id == layerId)?.Objects.Remove(obj);
        obj.IsSelected = false;
    }
}
