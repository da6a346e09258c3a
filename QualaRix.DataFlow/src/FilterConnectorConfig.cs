namespace QualaRix.DataFlow;

#region FilterConnectorConfig

/// <summary>Configuration for a FilterConnector instance.</summary>
public record FilterConnectorConfig : ConnectorConfig
{
    /// <summary>How the pattern is matched.</summary>
    public FilterType FilterMatchType { get; init; }

    /// <summary>The pattern string (glob or regex).</summary>
    public string Pattern { get; init; } = "*";

    /// <summary>If true, events matching the pattern are dropped.</summary>
    public bool IsExclude { get; init; }
}

#endregion
