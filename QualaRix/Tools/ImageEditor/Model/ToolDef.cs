namespace Evnobex.Components.Tools;

/// <summary>
/// A toolbar entry: the tool, its label with shortcut, and its icon as SVG markup.
/// </summary>
public record ToolDef(EditorTool Tool, string Name, string Icon);
