using System.Text.Json.Serialization;

namespace QualaRix.DataFlow;

/// <summary>
/// Base of every connector's settings. <see cref="Type"/> is written as "type", the discriminator that
/// <see cref="ConnectorConfigConverter"/> reads to pick the concrete record.
/// </summary>
public record ConnectorConfig
{
    /// <summary>Unique per instance, so a port can be found by the config it carries.</summary>
    public string Id { get; init; } = Guid.NewGuid().ToString("N")[..12];
    public string Name { get; init; } = "";
    [JsonPropertyName("type")]
    public ConnectorType Type { get; init; }
}
