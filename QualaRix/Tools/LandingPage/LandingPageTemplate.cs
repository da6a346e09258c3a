namespace Evnobex.Components.Tools;

/// <summary>
/// A starting point for a page: its sections, or for a multi-page template its pages. Document,
/// when set, is a ready-made page (e.g. a consent popup) used as it is.
/// </summary>
public class LandingPageTemplate
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public string? Description { get; set; }
    public LandingPageBehavior Behavior { get; set; } = LandingPageBehavior.Page;
    public List<LandingPageSection> Sections { get; set; } = new();
    public bool IsMultiPage { get; set; }
    public List<LandingPageDocument> Pages { get; set; } = new();
    public LandingPageDocument? Document { get; set; }
}
