namespace Evnobex.Components.Tools;

/// <summary>
/// A named group of layers (layers point at it through <see cref="EditorLayer.GroupId"/>).
/// </summary>
public class EditorLayerGroup
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = "";
    public bool IsVisible { get; set; } = true;
    public bool IsExpanded { get; set; } = true;
}
