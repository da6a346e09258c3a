namespace Evnobex.Components.Tools;

/// <summary>
/// Adds a layer on top of the document and makes it active.
/// </summary>
public class AddLayerCommand(EditorLayer layer) : IEditorCommand
{
    private int _previousActive;

    public string Description => "Add layer";

    public void Execute(EditorDocument doc)
    {
        _previousActive = doc.ActiveLayerIndex;
        doc.Layers.Add(layer);
        doc.ActiveLayerIndex = doc.Layers.Count - 1;
    }

    public void Undo(EditorDocument doc)
    {
        doc.Layers.Remove(layer);
        doc.ActiveLayerIndex = Math.Clamp(_previousActive, 0, Math.Max(doc.Layers.Count - 1, 0));
    }
}
