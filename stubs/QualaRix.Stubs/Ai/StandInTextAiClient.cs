// Stands in for an AI vendor's text (chat) endpoint: the reply restates the last request with its word
// and character counts and tells how much of the conversation came with it. The landing-page builder's
// "Clone with AI" prompts (template analysis and page generation) get JSON computed from the template
// catalogue or schema, source page and answers they carry instead (see StandInCloneAnswers), and the
// theme builder's "AI theme" prompt gets a theme JSON object of the sections its scope rule asks for,
// computed from the description (see StandInThemeAnswers).
using Evnobex.Ai.Abstractions;

namespace QualaRix.Stubs.Ai;

/// <summary>Stand-in text client.</summary>
public sealed class StandInTextAiClient(string apiKey) : StandInAiClient(apiKey), ITextAiClient
{
    public Task<AiResult<string>> GenerateAsync(string prompt, AiCallOptions? options = null, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        if (RefuseKey<string>() is { } refused) return Task.FromResult(refused);
        if (StandInCloneAnswers.TryAnswer(prompt) is { } json) return Task.FromResult(AiResult<string>.Success(json));
        if (StandInThemeAnswers.TryAnswer(prompt) is { } theme) return Task.FromResult(AiResult<string>.Success(theme));

        var (userTurns, assistantTurns, request) = ReadPrompt(prompt);
        var reply = $"[{ModelName(options)}] You asked: \"{request}\" ({CountWords(request)} words, {request.Length} characters). "
            + (userTurns + assistantTurns == 0
                ? "This is the first message of the conversation."
                : $"This is message {userTurns + 1} of the conversation; {userTurns} earlier prompts and {assistantTurns} replies came with it.");
        return Task.FromResult(AiResult<string>.Success(reply));
    }
}
