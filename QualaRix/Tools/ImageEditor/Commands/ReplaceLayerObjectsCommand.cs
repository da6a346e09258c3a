namespace Evnobex.Components.Tools;

/// <summary>
/// Replaces all objects of the layer at an index with new ones.
/// </summary>
public class ReplaceLayerObjectsCommand(int layerIndex, List<EditorObject> newObjects, string description) : IEditorCommand
{
    private EditorLayer? _layer;
    private List<EditorObject>? _oldObjects;

    public string Description { get; } = description;

    public void Execute(EditorDocument doc)
    {
        // The layer is remembered, so undo and redo find it even after layers are reordered.
        _layer ??= layerIndex >= 0 && layerIndex < doc.Layers.Count ? doc.Layers[layerIndex] : null;
        if (_layer == null) return;
        _oldObjects = _layer.Objects.ToList();
        _layer.Objects.Clear();
        _layer.Objects.AddRange(newObjects);
    }

    public void Undo(EditorDocument doc)
    {
        if (_layer == null || _oldObjects == null) return;
        _layer.Objects.Clear();
        _layer.Objects.AddRange(_oldObjects);
    }
}
