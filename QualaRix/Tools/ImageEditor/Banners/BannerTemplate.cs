namespace Evnobex.Components.Tools;

/// <summary>
/// A set of banner formats sharing layers. Each banner refers to shared assets; a detached reference holds the banner's own copy of the layer.
/// </summary>
public class BannerTemplate
{
    /// <summary>When on, edits to an attached layer show in every banner that uses it.</summary>
    public bool SyncEditing { get; set; } = true;
    public List<SharedAsset> SharedAssets { get; set; } = new();
    public List<BannerFormat> Banners { get; set; } = new();
    public int ActiveBannerIndex { get; set; }
    public BannerFormat? ActiveBanner =>
        ActiveBannerIndex >= 0 && ActiveBannerIndex < Banners.Count ? Banners[ActiveBannerIndex] : null;

    /// <summary>
    /// The document of one banner: its size and background, and its layers in ZOrder. An attached reference
    /// brings the shared asset's own layer (so edits reach the asset), a detached one its detached copy;
    /// references to a missing asset are left out.
    /// </summary>
    public EditorDocument BuildDocumentForBanner(BannerFormat banner)
    {
        var doc = new EditorDocument
        {
            CanvasWidth = banner.Width,
            CanvasHeight = banner.Height,
            BackgroundColor = banner.BackgroundColor,
            AppMode = banner.Category == BannerCategory.Social ? AppMode.SocialBanner : AppMode.DesktopBanner
        };
        foreach (var layerRef in banner.LayerRefs.OrderBy(r => r.ZOrder))
        {
            var layer = layerRef.IsDetached && layerRef.DetachedLayer != null
                ? layerRef.DetachedLayer
                : SharedAssets.FirstOrDefault(a => a.Id == layerRef.SharedAssetId)?.Layer;
            if (layer != null) doc.Layers.Add(layer);
        }
        doc.ActiveLayerIndex = Math.Max(doc.Layers.Count - 1, 0);
        return doc;
    }
}
