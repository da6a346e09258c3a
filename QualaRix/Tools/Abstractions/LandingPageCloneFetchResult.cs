/*
 * Records hold the outcome of fetching a landing page: page title, meta description, extracted
 * headings, paragraphs, images and links, or an error message when Ok is false.
 */
namespace Evnobex.Components.Tools.Abstractions;

public sealed record LandingPageCloneFetchResult(
    bool Ok,
    string? Title,
    string? MetaDescription,
    IReadOnlyList<HeadingItem> Headings,
    IReadOnlyList<string> Paragraphs,
    IReadOnlyList<ImageItem> Images,
    IReadOnlyList<LinkItem> Links,
    string? ErrorMessage)
{
    /// <summary>
    /// Builds a failed result with empty arrays instead of null lists, so callers can enumerate
    /// them without null checks.
    /// </summary>
    public static LandingPageCloneFetchResult Fail(string message) => new(
        Ok: false,
        Title: null,
        MetaDescription: null,
        Headings: Array.Empty<HeadingItem>(),
        Paragraphs: Array.Empty<string>(),
        Images: Array.Empty<ImageItem>(),
        Links: Array.Empty<LinkItem>(),
        ErrorMessage: message);
}

public sealed record HeadingItem(int Level, string Text);

public sealed record ImageItem(string Src, string Alt);

public sealed record LinkItem(string Href, string Text);
