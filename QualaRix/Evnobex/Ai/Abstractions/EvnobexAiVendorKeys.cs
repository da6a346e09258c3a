namespace Evnobex.Ai.Abstractions;

/// <summary>
/// API-key surface — one slot per supported cloud vendor.
/// </summary>
public sealed class EvnobexAiVendorKeys
{
    /// <summary>Anthropic API key.</summary>
    public string? Claude { get; set; }

    /// <summary>OpenAI API key.</summary>
    public string? OpenAI { get; set; }

    /// <summary>Google Generative Language API key.</summary>
    public string? Gemini { get; set; }

    /// <summary>
    /// Provider-specific lookup by canonical name. Returns null when no key has been
    /// supplied for that provider (or the name is unknown).
    /// </summary>
    public string? GetKey(string providerName)
    {
        // Matching ignores case, so "Claude" and "CLAUDE" both hit; a null name falls through to
        // the discard arm and yields null. A key that is present but blank is still returned,
        // unlike HasAny, which ignores blank keys.
        return providerName?.ToLowerInvariant() switch
        {
            "claude" => Claude,
            "openai" => OpenAI,
            "gemini" => Gemini,
            _ => null,
        };
    }

    /// <summary>True when at least one key is present. Useful for "AI enabled" capability flags.</summary>
    public bool HasAny => !string.IsNullOrWhiteSpace(Claude)
                       || !string.IsNullOrWhiteSpace(OpenAI)
                       || !string.IsNullOrWhiteSpace(Gemini);
}
