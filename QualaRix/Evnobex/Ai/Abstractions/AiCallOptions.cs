namespace Evnobex.Ai.Abstractions;

/// <summary>
/// Per-call options for an AI client. A null <see cref="AiModel"/> means the provider's default model.
/// </summary>
public sealed record AiCallOptions(string? AiModel = null, int? MaxTokens = null);
