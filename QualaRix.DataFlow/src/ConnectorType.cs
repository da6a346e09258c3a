namespace QualaRix.DataFlow;

/// <summary>The kind of connector used by a pipeline step.</summary>
public enum ConnectorType
{
    Email,
    File,
    FtpSftp,
    Database,
    Api,
    Filter,
    Router,
    Webhook,
    Kafka,
    AzureEventHub,
    AzureFunction
}
