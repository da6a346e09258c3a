using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;

namespace Evnobex.Components.Tools;

/// <summary>
/// Translates HTML with an OpenAI-compatible chat-completions endpoint. The HTML is cut between its top-level
/// elements into chunks of about <see cref="MaxChunkChars"/> characters; each chunk is one request, and progress is
/// reported before the first and after each one. The user message names the target language on its first line,
/// then a blank line, then the chunk.
/// </summary>
public class EvnobexLlmTranslator
{
    public const int MaxChunkChars = 1000;

    const string DefaultSystemPrompt =
        "You translate HTML. Translate the text of the HTML in the user's message into the target language it names " +
        "(an ISO 639-1 code). Keep every tag and attribute as it is. Reply with the translated HTML only.";

    static readonly HttpClient _http = new();

    public async Task<string> TranslateHtmlAsync(string html, string targetLang, string apiKey, string endpointUrl,
        string modelName, string? systemPrompt, IProgress<LlmTranslationProgress> progress)
    {
        var chunks = SplitIntoChunks(html);
        progress.Report(new LlmTranslationProgress { TotalChunks = chunks.Count });
        var result = new StringBuilder();
        for (int i = 0; i < chunks.Count; i++)
        {
            result.Append(await TranslateChunkAsync(chunks[i], targetLang, apiKey, endpointUrl, modelName, systemPrompt ?? DefaultSystemPrompt));
            progress.Report(new LlmTranslationProgress { TotalChunks = chunks.Count, CompletedChunks = i + 1, PercentComplete = (i + 1) * 100f / chunks.Count });
        }
        return result.ToString();
    }

    static async Task<string> TranslateChunkAsync(string chunk, string targetLang, string apiKey, string endpointUrl, string modelName, string systemPrompt)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, endpointUrl)
        {
            Content = JsonContent.Create(new
            {
                model = modelName,
                messages = new[]
                {
                    new { role = "system", content = systemPrompt },
                    new { role = "user", content = $"Target language: {targetLang}\n\n{chunk}" },
                },
            }),
        };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", apiKey);
        using var response = await _http.SendAsync(request);
        response.EnsureSuccessStatusCode();
        using var json = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
        return json.RootElement.GetProperty("choices")[0].GetProperty("message").GetProperty("content").GetString() ?? "";
    }

    /// <summary>
    /// Cuts the HTML after each element that closes at the top level (or each top-level text run) and joins the
    /// pieces into chunks of at most <see cref="MaxChunkChars"/> characters; a longer piece is a chunk by itself.
    /// Empty HTML gives no chunks.
    /// </summary>
    static List<string> SplitIntoChunks(string html)
    {
        var pieces = new List<string>();
        int depth = 0, start = 0, i = 0;
        while (i < html.Length)
        {
            if (html[i] != '<')
            {
                int next = html.IndexOf('<', i);
                i = next < 0 ? html.Length : next;
                if (depth == 0) { pieces.Add(html[start..i]); start = i; }
                continue;
            }
            int end = html.IndexOf('>', i);
            if (end < 0) end = html.Length - 1;
            string tag = html[(i + 1)..end];
            string name = tag.TrimStart('/').Split(' ', '/', '\t', '\n')[0].ToLowerInvariant();
            if (tag.StartsWith('/')) depth--;
            else if (!tag.EndsWith('/') && !tag.StartsWith('!') && !_voidElements.Contains(name)) depth++;
            i = end + 1;
            if (depth <= 0) { depth = 0; pieces.Add(html[start..i]); start = i; }
        }

        var chunks = new List<string>();
        var current = new StringBuilder();
        foreach (var piece in pieces.Where(p => p.Length > 0))
        {
            if (current.Length > 0 && current.Length + piece.Length > MaxChunkChars)
            {
                chunks.Add(current.ToString());
                current.Clear();
            }
            current.Append(piece);
        }
        if (current.Length > 0) chunks.Add(current.ToString());
        return chunks;
    }

    static readonly HashSet<string> _voidElements = ["br", "hr", "img", "input", "meta", "link", "col", "area", "base", "embed", "source", "track", "wbr"];
}
