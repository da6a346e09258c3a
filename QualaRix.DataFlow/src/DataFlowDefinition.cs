namespace QualaRix.DataFlow;

/// <summary>
/// Top-level definition of a data flow: one or more steps and the connections between them.
/// </summary>
public record DataFlowDefinition
{
    /// <summary>
    /// Flow Id keeps the full 32-character GUID, unlike step Ids, which are truncated.
    /// </summary>
    public string Id { get; init; } = Guid.NewGuid().ToString("N");
    public string Name { get; init; } = "New Flow";
    public string? Description { get; init; }

    public List<DataFlowStep> Steps { get; init; } = [];
    public List<DataFlowConnection> Connections { get; init; } = [];

    /// <summary>When true the scheduler may fire this flow automatically.</summary>
    public bool IsEnabled { get; init; } = true;

    /// <summary>Optional cron expression. Null means manual-only.</summary>
    public string? CronExpression { get; init; }

    /// <summary>
    /// Both stamps are set independently at construction, so they may differ by a few ticks;
    /// nothing here updates ModifiedUtc on edits.
    /// </summary>
    public DateTime CreatedUtc { get; init; } = DateTime.UtcNow;
    public DateTime ModifiedUtc { get; init; } = DateTime.UtcNow;
}
