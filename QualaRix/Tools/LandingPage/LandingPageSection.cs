namespace Evnobex.Components.Tools;

/// <summary>A section of a page: its own fields, its sub-components and its layout settings.</summary>
public class LandingPageSection
{
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public string Label { get; set; } = "";
    public LandingPageSectionType SectionType { get; set; }
    public int Order { get; set; }
    public bool IsVisible { get; set; } = true;
    /// <summary>Hidden in every mode, the editor included, but kept in the document.</summary>
    public bool IsEditorHidden { get; set; }
    public List<LandingPageField> Fields { get; set; } = new();
    public List<LandingPageSubComponent> SubComponents { get; set; } = new();
    public string CssClass { get; set; } = "";
    public string CustomCss { get; set; } = "";
    public string? BackgroundColor { get; set; }
    /// <summary>HTML that replaces the rendered section; null or blank means none.</summary>
    public string? HtmlOverride { get; set; }
    /// <summary>Minimum height in px, 0 for none.</summary>
    public int StandardHeight { get; set; }
    public int PaddingVertical { get; set; }
    public int PaddingHorizontal { get; set; }
    /// <summary>CSS display value, empty for the default.</summary>
    public string Display { get; set; } = "";
    public string JustifyContent { get; set; } = "";
    /// <summary>Anchor id of the section in the exported page.</summary>
    public string? TrackingId { get; set; }
    public LandingPageCarouselSettings? CarouselSettings { get; set; }
    /// <summary>Image settings per image field key.</summary>
    public Dictionary<string, LandingPageImageSettings>? ImageSettings { get; set; }
}
