namespace QualaRix.DataFlow;

/// <summary>A link from one step's port to another step's port, with an optional mapping.</summary>
public record DataFlowConnection
{
    public string Id { get; init; } = Guid.NewGuid().ToString("N")[..12];
    public string SourceStepId { get; init; } = "";
    public string SourcePortId { get; init; } = "";
    public string TargetStepId { get; init; } = "";
    public string TargetPortId { get; init; } = "";
    /// <summary>Null means pass-through.</summary>
    public ConnectionMappingConfig? Mapping { get; init; }
}
