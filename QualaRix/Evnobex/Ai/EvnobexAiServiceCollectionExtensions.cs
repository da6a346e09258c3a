/*
 * Builds a map from AI capability to provider name through a configure callback, then registers a
 * singleton IAiAvailability that answers every availability query from that map.
 */
using Evnobex.Ai.Abstractions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Evnobex.Ai;

public sealed class EvnobexAiOptions
{
    public EvnobexAiOptions(IServiceCollection services)
    {
        Services = services;
    }

    public IServiceCollection Services { get; }

    /// <summary>
    /// Holds one provider per capability, and UseProviderFor overwrites. For example,
    /// UseProviderFor("a", x) followed by UseProviderFor("b", x) leaves x mapped to "b" and Count
    /// at 1.
    /// </summary>
    public IDictionary<AiCapability, string> CapabilityProviders { get; } = new Dictionary<AiCapability, string>();

    public EvnobexAiOptions UseProviderFor(string providerName, AiCapability capability)
    {
        CapabilityProviders[capability] = providerName;
        return this;
    }
}

public static class EvnobexAiServiceCollectionExtensions
{
    /// <summary>
    /// Registers AI availability based on which capabilities the host opted
    /// into via <paramref name="configure"/>.
    /// </summary>
    public static IServiceCollection AddEvnobexAi(
        this IServiceCollection services,
        Action<EvnobexAiOptions> configure)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configure);

        var options = new EvnobexAiOptions(services);
        configure(options);

        // Removes any earlier registration, so calling AddEvnobexAi twice leaves only the last
        // configuration active.
        services.RemoveAll<IAiAvailability>();
        // The factory closes over this same options instance, so queries read whatever the map
        // holds at that time.
        services.AddSingleton<IAiAvailability>(_ => new DefaultAiAvailability(options));

        return services;
    }
}

internal sealed class DefaultAiAvailability : IAiAvailability
{
    private readonly EvnobexAiOptions? _options;

    public DefaultAiAvailability()
    {
        _options = null;
    }

    public DefaultAiAvailability(EvnobexAiOptions options)
    {
        _options = options;
    }

    /// <summary>
    /// True once at least one capability is mapped. The parameterless constructor makes every query
    /// return false or null.
    /// </summary>
    public bool IsAvailable => _options is not null && _options.CapabilityProviders.Count > 0;

    public bool Supports(AiCapability capability)
        => _options is not null && _options.CapabilityProviders.ContainsKey(capability);

    /// <summary>
    /// Returns null both for an unmapped capability and when no options were given.
    /// </summary>
    public string? GetProviderFor(AiCapability capability)
        => _options?.CapabilityProviders.TryGetValue(capability, out var p) == true ? p : null;
}
