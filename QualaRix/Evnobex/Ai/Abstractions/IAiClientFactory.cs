using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Evnobex.Ai.Abstractions;

/// <summary>
/// One factory per cloud provider. Holds the provider's static capability declaration
/// (<see cref="SupportsText"/> / <see cref="SupportsVision"/> / <see cref="SupportsImageGen"/>)
/// + the per-key client constructors.
/// </summary>
public interface IAiClientFactory
{
    /// <summary>Stable lowercase tag — "claude" / "openai" / "gemini".</summary>
    string ProviderName { get; }

    /// <summary>Human-readable provider name.</summary>
    string DisplayName { get; }

    /// <summary>True when this provider can serve plain-text generation.</summary>
    bool SupportsText { get; }

    /// <summary>True when this provider can serve image-description (Vision-in) requests.</summary>
    bool SupportsVision { get; }

    /// <summary>True when this provider can serve image-generation requests.</summary>
    bool SupportsImageGen { get; }

    /// <summary>Construct a text-capable client bound to the supplied API key.</summary>
    ITextAiClient? CreateTextClient(string apiKey);

    /// <summary>Construct a vision-capable client bound to the supplied API key.</summary>
    IVisionAiClient CreateVisionClient(string apiKey);

    /// <summary>Construct an image-generation client bound to the supplied API key.</summary>
    IImageGenAiClient CreateImageGenClient(string apiKey);

    /// <summary>
    /// List the model IDs this provider exposes. The default implementation returns an
    /// empty list.
    /// </summary>
    Task<IReadOnlyList<string>> ListModelsAsync(
        string apiKey,
        AiCapability capability,
        CancellationToken ct = default)
        => Task.FromResult<IReadOnlyList<string>>(Array.Empty<string>());
}
