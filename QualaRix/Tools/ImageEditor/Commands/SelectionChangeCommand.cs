namespace Evnobex.Components.Tools;

/// <summary>
/// A change of the selection outline; the editor shows <see cref="OldPolygon"/> on undo and <see cref="NewPolygon"/> on redo.
/// </summary>
public class SelectionChangeCommand(string description, List<PathPoint>? oldPolygon, List<PathPoint>? newPolygon) : IEditorCommand
{
    public string Description { get; } = description;
    public List<PathPoint>? OldPolygon { get; } = oldPolygon;
    public List<PathPoint>? NewPolygon { get; } = newPolygon;

    public void Execute(EditorDocument doc) { }
    public void Undo(EditorDocument doc) { }
}
