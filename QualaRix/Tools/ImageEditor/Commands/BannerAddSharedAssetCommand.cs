namespace Evnobex.Components.Tools;

/// <summary>
/// Adds a shared asset to a banner template and a reference to it, on top, in every banner; the active banner's document is then rebuilt.
/// </summary>
public class BannerAddSharedAssetCommand(BannerTemplate template, SharedAsset asset, string description, Action<BannerFormat> rebuild) : IEditorCommand
{
    public string Description { get; } = description;

    public void Execute(EditorDocument doc)
    {
        template.SharedAssets.Add(asset);
        foreach (var banner in template.Banners)
        {
            int z = banner.LayerRefs.Count == 0 ? 0 : banner.LayerRefs.Max(r => r.ZOrder) + 1;
            banner.LayerRefs.Add(new BannerLayerRef { SharedAssetId = asset.Id, ZOrder = z });
        }
        if (template.ActiveBanner is { } active) rebuild(active);
    }

    public void Undo(EditorDocument doc)
    {
        template.SharedAssets.Remove(asset);
        foreach (var banner in template.Banners)
            banner.LayerRefs.RemoveAll(r => r.SharedAssetId == asset.Id);
        if (template.ActiveBanner is { } active) rebuild(active);
    }
}
