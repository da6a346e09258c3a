namespace Evnobex.Components.Tools;

/// <summary>
/// A .bptt banner template file: the shared assets, the banners referring to them, and the images, masks and web fonts used.
/// </summary>
public class BpttDocument
{
    public string Version { get; set; } = "";
    public string? CreatedWithVersion { get; set; }
    public bool SyncEditing { get; set; } = true;
    public Dictionary<string, string> WebFonts { get; set; } = new();
    public List<BpttSharedAsset> SharedAssets { get; set; } = new();
    public List<BpttBanner> Banners { get; set; } = new();
    public Dictionary<string, string> Images { get; set; } = new();
    public Dictionary<string, string> Masks { get; set; } = new();
}
