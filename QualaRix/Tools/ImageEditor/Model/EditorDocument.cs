namespace Evnobex.Components.Tools;

/// <summary>
/// The image being edited: canvas size and background, and its layers from bottom (index 0) to top.
/// </summary>
public class EditorDocument
{
    public double CanvasWidth { get; set; } = 800;
    public double CanvasHeight { get; set; } = 600;
    /// <summary>A CSS colour or "transparent".</summary>
    public string BackgroundColor { get; set; } = "#ffffff";
    public List<EditorLayer> Layers { get; set; } = new();
    public List<EditorLayerGroup> Groups { get; set; } = new();
    public int ActiveLayerIndex { get; set; }
    public EditorLayer ActiveLayer => Layers[ActiveLayerIndex];
    public AppMode AppMode { get; set; }

    /// <summary>Adds a layer on top and makes it the active one.</summary>
    public EditorLayer AddLayer(string name)
    {
        var layer = new EditorLayer { Name = name };
        Layers.Add(layer);
        ActiveLayerIndex = Layers.Count - 1;
        return layer;
    }

    public void ClearSelection()
    {
        foreach (var layer in Layers)
            foreach (var obj in layer.Objects)
                obj.IsSelected = false;
    }

    /// <summary>The selected objects of all layers, bottom layer first and in list order within a layer.</summary>
    public List<EditorObject> AllSelectedObjects() =>
        Layers.SelectMany(l => l.Objects).Where(o => o.IsSelected).ToList();

    /// <summary>
    /// The topmost object under the point: visible ordinary layers from the top down, objects from the highest ZOrder.
    /// The point is turned back by each object's rotation; lines and arrows are hit within half their stroke (at least 4) of the segment.
    /// </summary>
    public EditorObject? HitTest(double x, double y)
    {
        for (int i = Layers.Count - 1; i >= 0; i--)
        {
            var layer = Layers[i];
            if (!layer.IsVisible || layer.IsPreset) continue;
            // Reverse keeps a later list entry above an earlier one with the same ZOrder.
            foreach (var obj in Enumerable.Reverse(layer.Objects).OrderByDescending(o => o.ZOrder))
            {
                if (Contains(obj, x, y)) return obj;
            }
        }
        return null;
    }

    private static bool Contains(EditorObject obj, double x, double y)
    {
        double cx = obj.X + obj.Width / 2, cy = obj.Y + obj.Height / 2;
        double px = x, py = y;
        if (Math.Abs(obj.Rotation) > 0.01)
        {
            double rad = -obj.Rotation * Math.PI / 180.0;
            double dx = x - cx, dy = y - cy;
            px = cx + dx * Math.Cos(rad) - dy * Math.Sin(rad);
            py = cy + dx * Math.Sin(rad) + dy * Math.Cos(rad);
        }

        if (obj is ShapeObject { ShapeType: ShapeType.Line or ShapeType.Arrow } line)
        {
            double x1 = line.X, y1 = line.Y, x2 = line.X + line.Width, y2 = line.Y + line.Height;
            double len2 = (x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1);
            double t = len2 == 0 ? 0 : Math.Clamp(((px - x1) * (x2 - x1) + (py - y1) * (y2 - y1)) / len2, 0, 1);
            double qx = x1 + t * (x2 - x1) - px, qy = y1 + t * (y2 - y1) - py;
            return Math.Sqrt(qx * qx + qy * qy) <= Math.Max(line.StrokeWidth / 2, 4);
        }

        double left = Math.Min(obj.X, obj.X + obj.Width), right = Math.Max(obj.X, obj.X + obj.Width);
        double top = Math.Min(obj.Y, obj.Y + obj.Height), bottom = Math.Max(obj.Y, obj.Y + obj.Height);
        return px >= left && px <= right && py >= top && py <= bottom;
    }

    /// <summary>Moves a layer to another index; the active layer stays the same layer.</summary>
    public void MoveLayer(int from, int to)
    {
        if (from < 0 || from >= Layers.Count || to < 0 || to >= Layers.Count || from == to) return;
        var active = ActiveLayerIndex >= 0 && ActiveLayerIndex < Layers.Count ? Layers[ActiveLayerIndex] : null;
        var layer = Layers[from];
        Layers.RemoveAt(from);
        Layers.Insert(to, layer);
        if (active != null) ActiveLayerIndex = Layers.IndexOf(active);
    }
}
