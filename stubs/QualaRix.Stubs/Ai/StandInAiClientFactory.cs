// Stands in for an AI vendor's client package (here the "openai" slot of the connect card): no network,
// every reply is computed on this machine from what the call receives. Register it with
// services.AddEvnobexAi(o => o.Services.AddSingleton<IAiClientFactory, StandInAiClientFactory>()).
using Evnobex.Ai.Abstractions;

namespace QualaRix.Stubs.Ai;

/// <summary>
/// Stand-in vendor factory: builds text, vision and image-generation clients bound to a pasted key.
/// </summary>
public sealed class StandInAiClientFactory : IAiClientFactory
{
    public string ProviderName => "openai";
    public string DisplayName => "OpenAI (stand-in)";
    public bool SupportsText => true;
    public bool SupportsVision => true;
    public bool SupportsImageGen => true;

    public ITextAiClient? CreateTextClient(string apiKey) => new StandInTextAiClient(apiKey);
    public IVisionAiClient CreateVisionClient(string apiKey) => new StandInVisionAiClient(apiKey);
    public IImageGenAiClient CreateImageGenClient(string apiKey) => new StandInImageGenAiClient(apiKey);
}
