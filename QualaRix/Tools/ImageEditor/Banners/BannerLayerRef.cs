namespace Evnobex.Components.Tools;

/// <summary>
/// A banner's use of a shared asset, or, once detached, its own copy of the layer. The override values are kept in the file as they are.
/// </summary>
public class BannerLayerRef
{
    public Guid SharedAssetId { get; set; }
    public int ZOrder { get; set; }
    public bool IsDetached { get; set; }
    public double? OverrideX { get; set; }
    public double? OverrideY { get; set; }
    public double? OverrideWidth { get; set; }
    public double? OverrideHeight { get; set; }
    public double? OverrideOpacity { get; set; }
    public bool? OverrideVisible { get; set; }
    public EditorLayer? DetachedLayer { get; set; }
}
