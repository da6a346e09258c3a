/*
 * Per-banner link in a .bptt file to a shared layer asset. It holds optional per-banner overrides,
 * or a complete detached copy of the layer.
 */
namespace Evnobex.Components.Tools;

/// <summary>
/// A banner's layer reference in a .bptt file.
/// </summary>
public class BpttLayerRef
{
    public string SharedAssetId { get; set; } = "";
    public int ZOrder { get; set; }
    public bool IsDetached { get; set; }
    /// <summary>
    /// The override fields are nullable, so an override that was not set can be told apart from a
    /// zero or false value.
    /// </summary>
    public double? OverrideX { get; set; }
    public double? OverrideY { get; set; }
    public double? OverrideWidth { get; set; }
    public double? OverrideHeight { get; set; }
    public double? OverrideOpacity { get; set; }
    public bool? OverrideVisible { get; set; }
    public BptiLayer? DetachedLayer { get; set; }
}
