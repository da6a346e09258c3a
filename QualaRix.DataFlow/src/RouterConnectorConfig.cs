using System.Collections.Generic;

namespace QualaRix.DataFlow;

#region RouterConnectorConfig

/// <summary>Configuration for a RouterConnector instance.</summary>
public record RouterConnectorConfig : ConnectorConfig
{
    /// <summary>Routing mode.</summary>
    public RouterMode Mode { get; init; }

    /// <summary>Ordered list of routes evaluated on each input event/record.</summary>
    public List<RouterRoute> Routes { get; init; } = new();
}

#endregion
