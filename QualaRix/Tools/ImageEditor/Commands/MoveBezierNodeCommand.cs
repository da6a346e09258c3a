/*
 * Undoable command that swaps a pen path's node list and bounding box between a before snapshot
 * and an after snapshot. Both snapshots are supplied at construction.
 */
namespace Evnobex.Components.Tools;

/// <summary>
/// Sets a pen path's nodes and box; each side keeps its own copy of the nodes.
/// </summary>
public class MoveBezierNodeCommand(Guid objectId,
    List<BezierNode> beforeNodes, double beforeX, double beforeY, double beforeWidth, double beforeHeight,
    List<BezierNode> afterNodes, double afterX, double afterY, double afterWidth, double afterHeight) : IEditorCommand
{
    /// <summary>
    /// The copies are taken here, so later edits to the caller's lists cannot change what undo or
    /// redo restores.
    /// </summary>
    private readonly List<BezierNode> _before = Copy(beforeNodes);
    private readonly List<BezierNode> _after = Copy(afterNodes);

    public string Description => "Edit path";

    public void Execute(EditorDocument doc) => Set(doc, _after, afterX, afterY, afterWidth, afterHeight);
    public void Undo(EditorDocument doc) => Set(doc, _before, beforeX, beforeY, beforeWidth, beforeHeight);

    private void Set(EditorDocument doc, List<BezierNode> nodes, double x, double y, double width, double height)
    {
        if (EditorCommandTarget.FindObject(doc, objectId) is not PathObject path) return;
        // A fresh copy is assigned each time, so later edits to the path's nodes cannot alter the
        // stored snapshot that a later undo or redo writes back.
        path.BezierNodes = Copy(nodes);
        path.X = x;
        path.Y = y;
        path.Width = width;
        path.Height = height;
    }

    /// <summary>
    /// Builds a new BezierNode for each input node, copying its position, both control points and
    /// the smooth flag.
    /// </summary>
    private static List<BezierNode> Copy(List<BezierNode> nodes) => nodes.Select(n => new BezierNode
    {
        X = n.X, Y = n.Y, Cp1X = n.Cp1X, Cp1Y = n.Cp1Y, Cp2X = n.Cp2X, Cp2Y = n.Cp2Y, IsSmooth = n.IsSmooth
    }).ToList();
}
