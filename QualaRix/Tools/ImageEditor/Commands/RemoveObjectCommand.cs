namespace Evnobex.Components.Tools;

/// <summary>
/// Removes an object from a layer; undo puts it back at its place in the list.
/// </summary>
public class RemoveObjectCommand(EditorObject obj, Guid layerId) : IEditorCommand
{
    private int _index = -1;

    public string Description => "Delete " + obj.ObjectType;

    public void Execute(EditorDocument doc)
    {
        var layer = doc.Layers.FirstOrDefault(l => l.Id == layerId);
        if (layer == null) return;
        _index = layer.Objects.IndexOf(obj);
        if (_index >= 0) layer.Objects.RemoveAt(_index);
        obj.IsSelected = false;
    }

    public void Undo(EditorDocument doc)
    {
        var layer = doc.Layers.FirstOrDefault(l => l.Id == layerId);
        if (layer == null || _index < 0) return;
        layer.Objects.Insert(Math.Min(_index, layer.Objects.Count), obj);
    }
}
