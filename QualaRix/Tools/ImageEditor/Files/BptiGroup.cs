namespace Evnobex.Components.Tools;

/// <summary>
/// A layer group in a .bpti or .bptt file; the id is a Guid in "N" format.
/// </summary>
public class BptiGroup
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public bool IsVisible { get; set; } = true;
    public bool IsExpanded { get; set; } = true;
}
