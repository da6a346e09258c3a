/*
 * Spreads the given objects along one axis from their current extent, and restores the positions
 * recorded at construction on undo.
 */
namespace Evnobex.Components.Tools;

/// <summary>
/// Spaces objects evenly: the first and last along the axis stay, the others are moved so the gaps between them are equal.
/// </summary>
public class DistributeObjectsCommand(DistributionType distribution, List<EditorObject> objects) : IEditorCommand
{
    /// <summary>
    /// Positions are captured when the command is built, so it must be created before the objects
    /// move.
    /// </summary>
    private readonly List<(EditorObject Obj, double X, double Y)> _old = objects.Select(o => (o, o.X, o.Y)).ToList();

    public string Description => "Distribute " + distribution;

    public void Execute(EditorDocument doc)
    {
        // Fewer than three leaves no inner object to move, and one object would divide by zero.
        if (objects.Count < 3) return;
        bool horizontal = distribution == DistributionType.Horizontal;
        var sorted = objects.OrderBy(o => horizontal ? o.X : o.Y).ToList();
        double start = horizontal ? sorted[0].X : sorted[0].Y;
        double end = sorted.Max(o => horizontal ? o.X + o.Width : o.Y + o.Height);
        // E.g. x=0 w=10, x=30 w=10, x=80 w=20: gap = (100 - 0 - 40) / 2 = 30, placing them at 0,
        // 40 and 80.
        double gap = (end - start - sorted.Sum(o => horizontal ? o.Width : o.Height)) / (sorted.Count - 1);
        double pos = start;
        foreach (var o in sorted)
        {
            if (horizontal) { o.X = pos; pos += o.Width + gap; }
            else { o.Y = pos; pos += o.Height + gap; }
        }
    }

    public void Undo(EditorDocument doc)
    {
        foreach (var (obj, x, y) in _old)
        {
            obj.X = x;
            obj.Y = y;
        }
    }
}
