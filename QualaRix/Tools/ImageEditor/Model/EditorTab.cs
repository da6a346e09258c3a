/*
 * State for one open tab: its document, its own undo history, the current selection and mode, and
 * its grid and view settings. Each tab keeps separate history and view values.
 */
namespace Evnobex.Components.Tools;

/// <summary>
/// An open document tab with its own history, selection and view.
/// </summary>
public class EditorTab
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = "";
    public EditorDocument Document { get; set; } = new();
    public UndoRedoStack UndoRedo { get; set; } = new();
    public EditorObject? SelectedObject { get; set; }
    /// <summary>
    /// The tab starts in "move" mode.
    /// </summary>
    public string SelectionMode { get; set; } = "move";
    public List<PathPoint>? ActiveSelectionPolygon { get; set; }
    public bool ShowGrid { get; set; }
    public bool SnapToGrid { get; set; }
    public bool ShowHistory { get; set; }
    /// <summary>
    /// Grid spacing, defaulting to 20; both ShowGrid and SnapToGrid start off.
    /// </summary>
    public int GridSize { get; set; } = 20;
    /// <summary>
    /// Zoom factor, where 1 is the unscaled view; pan starts at 0, 0.
    /// </summary>
    public double Zoom { get; set; } = 1;
    public double PanX { get; set; }
    public double PanY { get; set; }
}
