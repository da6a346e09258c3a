namespace Evnobex.Components.Tools;

/// <summary>
/// A banner in a .bptt file; the category is written by name.
/// </summary>
public class BpttBanner
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public int Width { get; set; }
    public int Height { get; set; }
    public string Category { get; set; } = "Custom";
    public string BackgroundColor { get; set; } = "#ffffff";
    public bool IsLocked { get; set; }
    public List<BpttLayerRef> LayerRefs { get; set; } = new();
}
