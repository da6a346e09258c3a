using Microsoft.AspNetCore.Components;
using QualaRix.ServerMonitor;

namespace Evnobex.Components.Tools;

/// <summary>
/// Parameters and the section, dialog and preview state of the theme builder.
/// </summary>
public partial class EvnobexThemeBuilder
{
    /// <summary>Base theme ("Light", "Dark" or "Nord") applied on start and whenever it changes; ignored with <see cref="InitialTheme"/>.</summary>
    [Parameter] public string? DefaultTheme { get; set; }
    /// <summary>Puts the theme variables on the whole builder (sidebar included), not only on the preview.</summary>
    [Parameter] public bool ThemeSidebar { get; set; }
    /// <summary>CSS height of the builder.</summary>
    [Parameter] public string Height { get; set; } = "100%";
    /// <summary>CSS width of the builder.</summary>
    [Parameter] public string Width { get; set; } = "100%";
    [Parameter] public string? ToolbarBackground { get; set; }
    [Parameter] public string? ToolbarTextColor { get; set; }
    [Parameter] public string? ToolbarAccentColor { get; set; }

    /// <summary>Keys of the collapsed editor sections; sections not listed are expanded.</summary>
    private readonly HashSet<string> _collapsedSections = [];
    /// <summary>Id of the element behind the CSS textarea that shows the highlighted CSS.</summary>
    private readonly string _cssHighlightId = $"evnobex-tb-css-hl-{Guid.NewGuid():N}";

    private string _aiPrompt = "";
    /// <summary>"Colors", "Typography", "Metrics" or "Everything".</summary>
    private string _aiScope = "Everything";

    private ServerMonitorTheme _previewMonitorTheme;
    private string _previewTerminalThemeClass = "";
    private string _previewImageEditorStyle = "";

    /// <summary>"css", "scss" or "json": the export the component selection dialog leads to.</summary>
    private string _pendingExportFormat = "css";
    private HashSet<string> _selectedExportComponents = [];
}
