namespace Evnobex.Components.Tools;

/// <summary>An open page in the builder: its document, its undo history and the editor state kept while another tab is shown.</summary>
public class LandingPageTab
{
    public Guid Id { get; } = Guid.NewGuid();
    public LandingPageDocument Document { get; set; } = new();
    public LpUndoRedoStack UndoRedo { get; } = new();
    public string? SelectedSectionId { get; set; }
    public string? SelectedComponentId { get; set; }
    public string PropsTab { get; set; } = "components";
    public bool LeftPanelCollapsed { get; set; }
    public bool ShowHistory { get; set; }
    public string? ActiveContentTheme { get; set; }
    public string? ContentThemeCss { get; set; }
    public HashSet<string> ExpandedSections { get; set; } = new();
    public LpChangeFieldValueCommand? PendingFieldCommand { get; set; }
}
