namespace QualaRix.DataFlow;

#region WebhookConnectorConfig

/// <summary>Configuration for a WebhookConnector instance.</summary>
public record WebhookConnectorConfig : ConnectorConfig
{
    /// <summary>API path where this connector listens for incoming webhook POSTs.</summary>
    public string ListenPath { get; init; } = "/webhooks/data";

    /// <summary>Optional secret for incoming webhooks.</summary>
    public string Secret     { get; init; }

    /// <summary>Expected Content-Type for incoming webhook payloads.</summary>
    public string ContentType { get; init; } = "application/json";
}

#endregion
