namespace Evnobex.Components.Tools.Abstractions;

/// <summary>
/// Fetches a web page for the landing-page builder's Clone-with-AI and extracts its title,
/// description, headings, paragraphs, images and links. The host registers an implementation.
/// </summary>
public interface ILandingPageCloneFetcher
{
    Task<LandingPageCloneFetchResult> FetchAsync(string url);
}
