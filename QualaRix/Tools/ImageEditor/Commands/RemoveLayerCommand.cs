namespace Evnobex.Components.Tools;

/// <summary>
/// Removes a layer; undo puts it back at its index.
/// </summary>
public class RemoveLayerCommand(Guid layerId) : IEditorCommand
{
    private EditorLayer? _layer;
    private int _index = -1;
    private int _previousActive;

    public string Description => "Delete layer";

    public void Execute(EditorDocument doc)
    {
        _index = doc.Layers.FindIndex(l => l.Id == layerId);
        if (_index < 0) return;
        _layer = doc.Layers[_index];
        _previousActive = doc.ActiveLayerIndex;
        doc.Layers.RemoveAt(_index);
        // The active layer stays the same layer when it was above the removed one.
        if (doc.ActiveLayerIndex > _index) doc.ActiveLayerIndex--;
        doc.ActiveLayerIndex = Math.Clamp(doc.ActiveLayerIndex, 0, Math.Max(doc.Layers.Count - 1, 0));
    }

    public void Undo(EditorDocument doc)
    {
        if (_layer == null || _index < 0) return;
        doc.Layers.Insert(Math.Min(_index, doc.Layers.Count), _layer);
        doc.ActiveLayerIndex = _previousActive;
    }
}
