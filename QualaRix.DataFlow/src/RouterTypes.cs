using System.Collections.Generic;

namespace QualaRix.DataFlow;

#region RouterRoute

/// <summary>
/// Defines one routing rule for RouterConnector.
/// </summary>
public record RouterRoute
{
    /// <summary>Human-readable name for this route.</summary>
    public string Name { get; init; } = "";

    /// <summary>Destination port ID of the routed event.</summary>
    public string PortId   { get; init; } = "";

    /// <summary>Filter(s) evaluated against the incoming event payload.</summary>
    public List<DataFlowFilter> Filters { get; init; } = new() { new DataFlowFilter() };
}

#endregion

#region DataFlowFilter

/// <summary>
/// A single routing/filtering rule associated with RouterRoute.
/// </summary>
public record DataFlowFilter
{
    /// <summary>Unique identifier for this filter rule, auto-generated on creation.</summary>
    public string Id { get; init; } = Guid.NewGuid().ToString("N")[..12];

    /// <summary>Evaluation mode.</summary>
    public FilterType Type { get; init; }

    /// <summary>The match expression.</summary>
    public string Pattern { get; init; } = "*";

    /// <summary>If true, invert the result of this filter.</summary>
    public bool IsExclude { get; init; }
}

#endregion
