/*
 * Undoable command that lines up a fixed list of objects on one side or centre line of their
 * shared bounding box. Undo puts each object back at the position recorded when the command was
 * built.
 */
namespace Evnobex.Components.Tools;

/// <summary>
/// Aligns objects on an edge or centre line of their common bounding box.
/// </summary>
public class AlignObjectsCommand(AlignmentType alignment, List<EditorObject> objects) : IEditorCommand
{
    /// <summary>
    /// Positions are captured at construction, so the command must be built before any object
    /// moves; Undo writes back exactly these values.
    /// </summary>
    private readonly List<(EditorObject Obj, double X, double Y)> _old = objects.Select(o => (o, o.X, o.Y)).ToList();

    public string Description => "Align " + alignment;

    public void Execute(EditorDocument doc)
    {
        if (objects.Count == 0) return;
        // The bounds use unrotated boxes: left is the smallest X, and right is the largest X +
        // Width.
        double left = objects.Min(o => o.X), right = objects.Max(o => o.X + o.Width);
        double top = objects.Min(o => o.Y), bottom = objects.Max(o => o.Y + o.Height);
        foreach (var o in objects)
        {
            switch (alignment)
            {
                case AlignmentType.Left: o.X = left; break;
                // For example, if the boxes span 0 to 200, an object 50 wide gets X = 100 - 25 =
                // 75.
                case AlignmentType.CenterH: o.X = (left + right) / 2 - o.Width / 2; break;
                case AlignmentType.Right: o.X = right - o.Width; break;
                case AlignmentType.Top: o.Y = top; break;
                case AlignmentType.CenterV: o.Y = (top + bottom) / 2 - o.Height / 2; break;
                case AlignmentType.Bottom: o.Y = bottom - o.Height; break;
            }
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
