namespace Evnobex.Components.Tools;

/// <summary>A landing-page project: its pages, saved together as one .bptl file.</summary>
public class LandingPageProject
{
    public string Name { get; set; } = "";
    /// <summary>Prefix of page links, e.g. "/site"; empty gives relative links.</summary>
    public string BaseUrl { get; set; } = "";
    public List<LandingPageDocument> Pages { get; set; } = new();
}
