/*
 * Init-only record holding what a connector needs to reach one Event Hub.
 */
namespace QualaRix.DataFlow;

#region AzureEventHubConnectorConfig

public record AzureEventHubConnectorConfig : ConnectorConfig
{
    public string ConnectionString  { get; init; } = "";
    public string HubName           { get; init; } = "";
    /// <summary>
    /// Falls back to the default consumer group that Event Hubs provides.
    /// </summary>
    public string ConsumerGroup     { get; init; } = "$Default";
}

#endregion
