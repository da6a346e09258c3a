using AngleSharp.Dom;
using AngleSharp.Html.Parser;
using Evnobex.Components.Tools.Abstractions;
using Microsoft.AspNetCore.WebUtilities;

namespace QualaRix.Example;

/// <summary>
/// The landing-page builder's "Clone with AI" fetcher: GETs an http(s) page with the example's
/// <see cref="HttpClient"/> and reads its title, meta description, headings, paragraphs, images and
/// links with AngleSharp. Image and link addresses come back absolute; texts have their whitespace
/// collapsed. A failed request or an answer that is not HTML gives <see cref="LandingPageCloneFetchResult.Fail"/>.
/// </summary>
public sealed class LandingPageCloneFetcher(HttpClient http) : ILandingPageCloneFetcher
{
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);

    public async Task<LandingPageCloneFetchResult> FetchAsync(string url)
    {
        if (!Uri.TryCreate(url?.Trim(), UriKind.Absolute, out var uri) || uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
            return LandingPageCloneFetchResult.Fail("Enter an http(s) address.");

        using var cts = new CancellationTokenSource(Timeout);
        try
        {
            using var response = await http.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, cts.Token);
            if (!response.IsSuccessStatusCode)
            {
                int code = (int)response.StatusCode;
                var phrase = ReasonPhrases.GetReasonPhrase(code) is { Length: > 0 } p ? p : response.ReasonPhrase;
                return LandingPageCloneFetchResult.Fail($"The page answered {code} {phrase}".TrimEnd() + ".");
            }

            var mediaType = response.Content.Headers.ContentType?.MediaType;
            if (mediaType is not ("text/html" or "application/xhtml+xml"))
                return LandingPageCloneFetchResult.Fail($"The address answered {mediaType ?? "without a content type"}, not an HTML page.");

            var html = await response.Content.ReadAsStringAsync(cts.Token);
            // After redirects, relative addresses belong to the page that finally answered.
            return Extract(html, response.RequestMessage?.RequestUri ?? uri);
        }
        catch (OperationCanceledException)
        {
            return LandingPageCloneFetchResult.Fail($"The page did not answer within {Timeout.TotalSeconds:0} seconds.");
        }
        catch (HttpRequestException ex)
        {
            return LandingPageCloneFetchResult.Fail($"The page could not be reached ({ex.Message}).");
        }
    }

    private static LandingPageCloneFetchResult Extract(string html, Uri pageUri)
    {
        using var document = new HtmlParser().ParseDocument(html);
        var baseUri = Resolve(pageUri, document.QuerySelector("base[href]")?.GetAttribute("href")) ?? pageUri;

        var description = document.QuerySelectorAll("meta[name][content]")
            .FirstOrDefault(m => string.Equals(m.GetAttribute("name")?.Trim(), "description", StringComparison.OrdinalIgnoreCase))
            ?.GetAttribute("content");

        var headings = document.QuerySelectorAll("h1, h2, h3, h4, h5, h6")
            .Select(h => new HeadingItem(h.LocalName[1] - '0', TextOf(h)))
            .Where(h => h.Text.Length > 0)
            .ToList();

        var paragraphs = document.QuerySelectorAll("p")
            .Select(TextOf)
            .Where(t => t.Length > 0)
            .ToList();

        // Only web addresses: a data: picture would carry its whole file into the AI prompt.
        var images = document.QuerySelectorAll("img[src]")
            .Select(i => (Src: Resolve(baseUri, i.GetAttribute("src")), Alt: Collapse(i.GetAttribute("alt"))))
            .Where(i => i.Src is { Scheme: "http" or "https" })
            .Select(i => new ImageItem(i.Src!.AbsoluteUri, i.Alt))
            .ToList();

        var links = document.QuerySelectorAll("a[href]")
            .Select(a => (Href: Resolve(baseUri, a.GetAttribute("href")), Text: TextOf(a)))
            .Where(a => a.Href is not null && a.Href.Scheme != "javascript")
            .Select(a => new LinkItem(a.Href!.AbsoluteUri, a.Text))
            .ToList();

        var title = Collapse(document.Title);
        var meta = Collapse(description);
        return new LandingPageCloneFetchResult(
            Ok: true,
            Title: title.Length > 0 ? title : null,
            MetaDescription: meta.Length > 0 ? meta : null,
            Headings: headings,
            Paragraphs: paragraphs,
            Images: images,
            Links: links,
            ErrorMessage: null);
    }

    /// <summary>The element's text, with a line break read as a space and scripts and styles left out.</summary>
    private static string TextOf(IElement element) => Collapse(string.Concat(element.Descendants().Select(n => n switch
    {
        IText t when t.ParentElement?.LocalName is not ("script" or "style") => t.Data,
        IElement { LocalName: "br" } => " ",
        _ => "",
    })));

    private static Uri? Resolve(Uri baseUri, string? reference) =>
        !string.IsNullOrWhiteSpace(reference) && Uri.TryCreate(baseUri, reference.Trim(), out var absolute) ? absolute : null;

    private static string Collapse(string? text) =>
        string.Join(' ', (text ?? "").Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));
}
