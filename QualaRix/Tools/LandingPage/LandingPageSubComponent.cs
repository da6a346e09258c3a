namespace Evnobex.Components.Tools;

/// <summary>
/// An element of a section: "Text", "Grid", "Image", "Button", or a card ("FeatureCard",
/// "TestimonialCard", "PricingTier", "CarouselItem"). An element in a grid cell names the grid in
/// ParentSubComponentId and the cell in CellIndex.
/// </summary>
public class LandingPageSubComponent
{
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public string Label { get; set; } = "";
    public string SubComponentType { get; set; } = "Text";
    public int Order { get; set; }
    public bool IsVisible { get; set; } = true;
    public bool IsEditorHidden { get; set; }
    public List<LandingPageField> Fields { get; set; } = new();
    public string? ParentSubComponentId { get; set; }
    public int CellIndex { get; set; }
    /// <summary>Per-cell settings of a grid, keyed by cell index.</summary>
    public Dictionary<int, LandingPageCellSettings>? CellSettings { get; set; }
    public Dictionary<string, LandingPageImageSettings>? ImageSettings { get; set; }
    /// <summary>Image size in px; 0 means auto.</summary>
    public int ImageWidthPx { get; set; }
    public int ImageHeightPx { get; set; }
    public bool ImageLockScale { get; set; }
    public int MarginVertical { get; set; }
    public int MarginHorizontal { get; set; }
    public int PaddingVertical { get; set; }
    public int PaddingHorizontal { get; set; }
    public string? TrackingId { get; set; }
}
