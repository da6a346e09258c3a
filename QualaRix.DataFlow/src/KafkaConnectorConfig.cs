/*
 * Init-only record holding the brokers, topic, consumer group and offset-reset choice for a Kafka
 * connector.
 */
namespace QualaRix.DataFlow;

#region KafkaConnectorConfig

public record KafkaConnectorConfig : ConnectorConfig
{
    public string          BrokerList      { get; init; } = "";
    public string          Topic           { get; init; } = "";
    public string          GroupId         { get; init; } = "";
    public KafkaOffsetReset AutoOffsetReset{ get; init; }
    /// <summary>
    /// Stays null when unset, unlike the other string properties here.
    /// </summary>
    public string          SecurityProtocol { get; init; }
}

#endregion
