// Stands in for an AI vendor's client package: the parts its text, vision and image clients share
// (the key check a vendor makes on every call, the model name, reading the prompt the panel composes).
using Evnobex.Ai.Abstractions;

namespace QualaRix.Stubs.Ai;

/// <summary>
/// Base of the stand-in clients. Like a vendor answering 401, a call with a key shorter than
/// <see cref="MinKeyLength"/> characters (an empty key included) fails with <see cref="AiErrorKind.Unauthorized"/>.
/// </summary>
public abstract class StandInAiClient(string apiKey)
{
    public const int MinKeyLength = 8;

    protected string ApiKey { get; } = apiKey ?? "";

    /// <summary>The failure for a refused key, or null when the key is taken.</summary>
    protected AiResult<T>? RefuseKey<T>() => ApiKey.Trim().Length >= MinKeyLength
        ? null
        : AiResult<T>.Failure(AiErrorKind.Unauthorized,
            $"The stand-in vendor refused the API key: {ApiKey.Trim().Length} characters, at least {MinKeyLength} expected.");

    protected static string ModelName(AiCallOptions? options) => options?.AiModel ?? "default model";

    /// <summary>
    /// Reads a prompt as the chat panel composes it ("[system]\n\nConversation so far:\nUser: …\nAssistant: …
    /// \n\nUser request: …"): the counts of earlier turns and the last request.
    /// </summary>
    protected static (int UserTurns, int AssistantTurns, string Request) ReadPrompt(string prompt)
    {
        const string requestMark = "User request: ", conversationMark = "Conversation so far:\n";
        var at = prompt.LastIndexOf(requestMark, StringComparison.Ordinal);
        if (at < 0) return (0, 0, prompt.Trim());
        var before = prompt[..at];
        var conversation = before.IndexOf(conversationMark, StringComparison.Ordinal);
        var lines = conversation < 0 ? [] : before[(conversation + conversationMark.Length)..].Split('\n');
        return (lines.Count(l => l.StartsWith("User: ", StringComparison.Ordinal)),
            lines.Count(l => l.StartsWith("Assistant: ", StringComparison.Ordinal)),
            prompt[(at + requestMark.Length)..].Trim());
    }

    protected static int CountWords(string text) =>
        text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries).Length;
}
