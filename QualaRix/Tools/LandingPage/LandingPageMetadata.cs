namespace Evnobex.Components.Tools;

/// <summary>A page's title, slug and SEO tags.</summary>
public class LandingPageMetadata
{
    public string? Title { get; set; }
    /// <summary>File and link name of the page, e.g. "pricing" for pricing.html.</summary>
    public string? Slug { get; set; }
    public string? Description { get; set; }
    public string? Author { get; set; }
    public string? OgTitle { get; set; }
    public string? OgDescription { get; set; }
    public string? OgImageUrl { get; set; }
    public string? MetaRobots { get; set; }
    public string? CanonicalUrl { get; set; }
}
