// Stands in for an AI vendor's answers to the landing-page builder's "Clone with AI" prompts: the
// analysis (which template fits the source page, why, and one clarifying question) and the generation
// (the chosen template with its copy replaced by the source page's headings and paragraphs), both
// computed from the JSON the prompt carries.
using System.Net;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Evnobex.Components.Tools;
using Evnobex.Components.Tools.Abstractions;

namespace QualaRix.Stubs.Ai;

/// <summary>Answers the landing-page builder's clone analysis and generation prompts; null for any other prompt.</summary>
internal static partial class StandInCloneAnswers
{
    private const string CatalogueMark = "--- Templates available (catalogue):";
    private const string SourceMark = "--- Source page (extracted from URL):";
    private const string SchemaMark = "--- Template schema (";
    private const string AnswersMark = "--- User's answers to the clarifying questions:";

    // The one clarifying question; picking ShortOptionId makes the generation keep only the first
    // sentence of each paragraph.
    private const string QuestionId = "copy_length", KeepOptionId = "keep_wording", ShortOptionId = "first_sentence";

    /// <summary>Keys of fields that carry visible copy in the templates; css_class, icon, link_*, column_widths and the like are machine values.</summary>
    private static readonly HashSet<string> CopyKeys = new(StringComparer.OrdinalIgnoreCase)
        { "heading", "title", "subtitle", "subheading", "content", "body", "description", "text", "quote", "author", "name", "caption", "alt", "altText" };
    private static readonly HashSet<string> HeadingKeys = new(StringComparer.OrdinalIgnoreCase) { "heading", "title", "name" };
    private static readonly string[] PictureWords = ["image", "carousel", "gallery"];

    private static readonly JsonSerializerOptions ReadOptions = new() { PropertyNameCaseInsensitive = true };
    private static readonly JsonNodeOptions NodeOptions = new() { PropertyNameCaseInsensitive = true };
    private static readonly JsonSerializerOptions WriteOptions = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public static string? TryAnswer(string prompt)
    {
        try
        {
            if (Block(prompt, CatalogueMark) is { } catalogue && Block(prompt, SourceMark) is { } page)
                return Analyse(Read<List<CloneTemplateCatalogEntry>>(catalogue), Read<LandingPageCloneFetchResult>(page));
            if (Block(prompt, SchemaMark) is { } schema && Block(prompt, SourceMark) is { } source && Block(prompt, AnswersMark) is { } answers)
                return Generate(schema, Read<LandingPageCloneFetchResult>(source), answers);
        }
        catch (JsonException) { }
        return null;
    }

    private static string Analyse(List<CloneTemplateCatalogEntry> catalogue, LandingPageCloneFetchResult page)
    {
        var headings = Texts(page.Headings?.Select(h => h.Text));
        var pictures = page.Images?.Count ?? 0;
        var pageWords = Words(string.Join(' ', [page.Title, page.MetaDescription, .. headings, .. Texts(page.Paragraphs)])).ToHashSet();

        // Score of a template = the page's headings that get a section of their own (the smaller of the
        // two counts) + its sections whose label shares a word with the page's title, headings or text
        // + 1 when the page has pictures and the template a picture section (label Image…, Carousel or
        // Gallery). Highest score wins; a tie goes to the template with fewer sections, then to the
        // catalogue's order.
        var best = catalogue.Select((t, index) =>
            {
                var labels = t.SectionTypes ?? [];
                var named = labels.Where(l => Words(l).Any(pageWords.Contains)).Distinct().ToList();
                var pictureSection = pictures > 0 ? labels.FirstOrDefault(l => Words(l).Any(PictureWords.Contains)) : null;
                var score = Math.Min(headings.Count, labels.Count) + named.Count + (pictureSection is null ? 0 : 1);
                return (Template: t, Index: index, Labels: labels, Named: named, PictureSection: pictureSection, Score: score);
            })
            .OrderByDescending(c => c.Score).ThenBy(c => c.Labels.Count).ThenBy(c => c.Index)
            .FirstOrDefault();

        var title = !string.IsNullOrWhiteSpace(page.Title) ? page.Title.Trim() : headings.FirstOrDefault() ?? "The page";
        var rationale = $"“{title}” has {Count(headings.Count, "heading")} and {Count(pictures, "picture")}";
        if (best.Template is not null)
        {
            rationale += $"; the {best.Template.Name} template has {Count(best.Labels.Count, "section")} for them";
            if (best.Named.Count > 0) rationale += $", {best.Named.Count} of them ({string.Join(", ", best.Named)}) named in the page";
            if (best.PictureSection is not null) rationale += $", and a {best.PictureSection} section for its pictures";
        }
        rationale += ".";

        var answer = new
        {
            suggestedTemplateId = best.Template?.Id ?? "",
            rationale,
            clarifyingQuestions = new[]
            {
                new
                {
                    id = QuestionId,
                    text = "How long should the copy be?",
                    options = new[]
                    {
                        new { id = KeepOptionId, text = "Keep the source page's wording" },
                        new { id = ShortOptionId, text = "Shorten each paragraph to its first sentence" },
                    },
                },
            },
        };
        return JsonSerializer.Serialize(answer, WriteOptions);
    }

    /// <summary>
    /// The schema with its copy fields filled in order: heading-like fields and h1–h6 elements take the
    /// next heading, the others the next paragraph; a field or element keeps its seed when the list is used up.
    /// </summary>
    private static string Generate(string schemaJson, LandingPageCloneFetchResult page, string answersJson)
    {
        var sections = JsonNode.Parse(schemaJson, NodeOptions) as JsonArray ?? throw new JsonException("The template schema is no array.");
        var answers = JsonNode.Parse(answersJson, NodeOptions) as JsonArray ?? [];
        var shorten = answers.Any(a => Str(a?["answerId"]) == ShortOptionId);

        var headings = new Queue<string>(Texts(page.Headings?.Select(h => h.Text)));
        var paragraphs = new Queue<string>(Texts(page.Paragraphs).Select(p => shorten ? FirstSentence(p) : p));

        foreach (var section in sections.OfType<JsonObject>())
        {
            Fill(section["Fields"] as JsonArray, headings, paragraphs);
            foreach (var sub in (section["SubComponents"] as JsonArray ?? []).OfType<JsonObject>())
                Fill(sub["Fields"] as JsonArray, headings, paragraphs);
        }
        return sections.ToJsonString(WriteOptions);
    }

    private static void Fill(JsonArray? fields, Queue<string> headings, Queue<string> paragraphs)
    {
        foreach (var field in (fields ?? []).OfType<JsonObject>())
        {
            var key = Str(field["Key"]) ?? "";
            var type = FieldType(field["FieldType"]);
            if (!CopyKeys.Contains(key) || type is not (LandingPageFieldType.PlainText or LandingPageFieldType.Text
                    or LandingPageFieldType.RichText or LandingPageFieldType.TextArea))
                continue;

            var value = Str(field["Value"]) ?? "";
            if (type == LandingPageFieldType.RichText && value.Contains('<'))
            {
                // Each h1–h6 or p element holding plain text keeps its tag and attributes; elements with
                // markup inside (links, a mailto) are left as they are.
                value = TextElement().Replace(value, m =>
                {
                    var list = m.Groups["tag"].Value[0] is 'h' or 'H' ? headings : paragraphs;
                    return list.TryDequeue(out var text)
                        ? $"{m.Groups["open"].Value}{WebUtility.HtmlEncode(text)}{m.Groups["close"].Value}"
                        : m.Value;
                });
            }
            else if ((HeadingKeys.Contains(key) ? headings : paragraphs).TryDequeue(out var text))
                value = type == LandingPageFieldType.RichText ? WebUtility.HtmlEncode(text) : text;
            field["Value"] = value;
        }
    }

    /// <summary>The text after the marker line up to the next "--- " line, or null when the prompt has no such line.</summary>
    private static string? Block(string prompt, string mark)
    {
        var at = prompt.StartsWith(mark, StringComparison.Ordinal) ? 0 : prompt.IndexOf("\n" + mark, StringComparison.Ordinal);
        if (at < 0) return null;
        var start = prompt.IndexOf('\n', at + 1);
        if (start < 0) return null;
        var end = prompt.IndexOf("\n--- ", start, StringComparison.Ordinal);
        return (end < 0 ? prompt[start..] : prompt[start..end]).Trim();
    }

    private static T Read<T>(string json) =>
        JsonSerializer.Deserialize<T>(json, ReadOptions) ?? throw new JsonException($"No {typeof(T).Name} in the prompt.");

    private static List<string> Texts(IEnumerable<string?>? texts) =>
        (texts ?? []).Where(t => !string.IsNullOrWhiteSpace(t)).Select(t => t!.Trim()).ToList();

    /// <summary>Lower-case words, camel case split ("ImageText" gives image, text) and a plural s dropped.</summary>
    private static IEnumerable<string> Words(string? text) =>
        WordPattern().Matches(text ?? "").Select(m => m.Value.ToLowerInvariant())
            .Select(w => w.Length > 3 && w.EndsWith('s') ? w[..^1] : w);

    private static string FirstSentence(string paragraph) =>
        SentencePattern().Match(paragraph) is { Success: true } m ? m.Value : paragraph;

    private static string Count(int n, string noun) => $"{n} {noun}{(n == 1 ? "" : "s")}";

    private static string? Str(JsonNode? node) =>
        node is JsonValue v && v.TryGetValue<string>(out var s) ? s : null;

    /// <summary>The field type as the library serializes it (a number), or by name.</summary>
    private static LandingPageFieldType? FieldType(JsonNode? node) => node switch
    {
        JsonValue v when v.TryGetValue<int>(out var n) => (LandingPageFieldType)n,
        JsonValue v when v.TryGetValue<string>(out var s) && Enum.TryParse<LandingPageFieldType>(s, true, out var t) => t,
        _ => null,
    };

    [GeneratedRegex(@"(?<open><(?<tag>h[1-6]|p)(\s[^>]*)?>)[^<]*(?<close></\k<tag>>)", RegexOptions.IgnoreCase)]
    private static partial Regex TextElement();

    [GeneratedRegex(@"\p{Lu}?\p{Ll}+|\p{Lu}+(?!\p{Ll})|\d+")]
    private static partial Regex WordPattern();

    [GeneratedRegex(@"^.+?[.!?](?=\s|$)", RegexOptions.Singleline)]
    private static partial Regex SentencePattern();
}
