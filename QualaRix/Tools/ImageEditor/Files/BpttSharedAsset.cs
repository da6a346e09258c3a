namespace Evnobex.Components.Tools;

/// <summary>
/// A shared asset in a .bptt file.
/// </summary>
public class BpttSharedAsset
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public BptiLayer Layer { get; set; } = new();
}
