namespace Evnobex.Components.Tools;

/// <summary>
/// The OpenAI-compatible chat-completions endpoint the rich-text editor translates with: its full URL, the
/// bearer key, the model and, optionally, a system prompt of the host's own.
/// </summary>
public class RteLlmConfig
{
    public string ApiKey { get; set; } = "";
    public string EndpointUrl { get; set; } = "";
    public string ModelName { get; set; } = "";
    public string? SystemPrompt { get; set; }
}
