namespace Evnobex.Components.Tools;

/// <summary>
/// One banner size of a template with the layers it uses.
/// </summary>
public class BannerFormat
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = "";
    public int Width { get; set; }
    public int Height { get; set; }
    public BannerCategory Category { get; set; }
    public string BackgroundColor { get; set; } = "#ffffff";
    /// <summary>A locked banner only allows selecting.</summary>
    public bool IsLocked { get; set; }
    public List<BannerLayerRef> LayerRefs { get; set; } = new();
    public string? ThumbnailDataUrl { get; set; }
}
