namespace Evnobex.Components.Tools;

/// <summary>
/// Moves a layer from one index to another.
/// </summary>
public class ReorderLayerCommand(int from, int to) : IEditorCommand
{
    public string Description => "Reorder layers";
    public void Execute(EditorDocument doc) => doc.MoveLayer(from, to);
    public void Undo(EditorDocument doc) => doc.MoveLayer(to, from);
}
