namespace Evnobex.Ai.Abstractions;

/// <summary>
/// Tells the host whether AI is reachable.
/// </summary>
public interface IAiAvailability
{
    /// <summary>
    /// True when at least one provider is reachable.
    /// </summary>
    bool IsAvailable { get; }

    /// <summary>
    /// True when the chosen provider is capable of the requested capability.
    /// </summary>
    bool Supports(AiCapability capability);

    /// <summary>
    /// Names the provider that would service a call of the given capability. The default
    /// implementation returns null.
    /// </summary>
    string? GetProviderFor(AiCapability capability) => null;
}
