namespace Evnobex.Components.Tools;

/// <summary>
/// A layer shared by the banners of a template.
/// </summary>
public class SharedAsset
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = "";
    public EditorLayer Layer { get; set; } = new();
}
