namespace QualaRix.DataFlow;

#region AzureFunctionConnectorConfig

/// <summary>Configuration for an AzureFunctionConnector instance.</summary>
public record AzureFunctionConnectorConfig : ConnectorConfig
{
    /// <summary>Azure Function URL.</summary>
    public string FunctionUrl  { get; init; } = "";

    /// <summary>Azure Function authentication key.</summary>
    public string AuthKey      { get; init; }

    /// <summary>HTTP method to use when calling the function endpoint.</summary>
    public string HttpMethod   { get; init; } = "POST";
}

#endregion
