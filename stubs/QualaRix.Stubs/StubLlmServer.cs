// Stands in for an OpenAI-compatible chat-completions endpoint (an LLM vendor's API), which can't be reached
// here: it "translates" the HTML of the last user message by marking each of its text nodes with the target
// language code that the message's first line names ("Target language: de"), keeping every tag as it is.
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace QualaRix.Stubs;

public static partial class StubLlmServer
{
    /// <summary>Maps <c>POST /stub-llm/v1/chat/completions</c>; any non-empty bearer key is accepted.</summary>
    public static IEndpointRouteBuilder MapStubLlm(this IEndpointRouteBuilder endpoints)
    {
        endpoints.MapPost("/stub-llm/v1/chat/completions", async (HttpRequest request) =>
        {
            string auth = request.Headers.Authorization.ToString();
            if (!auth.StartsWith("Bearer ") || string.IsNullOrWhiteSpace(auth[7..]))
                return Results.Json(new { error = new { message = "Missing API key.", type = "invalid_request_error" } }, statusCode: 401);

            using var body = await JsonDocument.ParseAsync(request.Body);
            string model = body.RootElement.TryGetProperty("model", out var m) ? m.GetString() ?? "" : "";
            string user = body.RootElement.GetProperty("messages").EnumerateArray()
                .Last(x => x.GetProperty("role").GetString() == "user").GetProperty("content").GetString() ?? "";

            var header = TargetLine().Match(user);
            string language = header.Success ? header.Groups[1].Value : "??";
            string html = header.Success ? user[header.Length..] : user;

            // A remote model takes a moment per request; the pause lets a caller's progress be seen.
            await Task.Delay(250);
            return Results.Json(new
            {
                id = "chatcmpl-" + Guid.NewGuid().ToString("N"),
                @object = "chat.completion",
                created = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                model,
                choices = new[] { new { index = 0, message = new { role = "assistant", content = MarkText(html, language) }, finish_reason = "stop" } },
            });
        });
        return endpoints;
    }

    /// <summary>Puts "[code] " before the first non-blank character of each text node.</summary>
    static string MarkText(string html, string language) =>
        TextNode().Replace(html, t => t.Groups[1].Value + $"[{language}] " + t.Groups[2].Value);

    [GeneratedRegex(@"^Target language: *([A-Za-z-]+)\r?\n\r?\n")]
    private static partial Regex TargetLine();

    [GeneratedRegex(@"(?<=^|>)(\s*)([^<\s][^<]*)")]
    private static partial Regex TextNode();
}
