namespace QualaRix.DataFlow;

/// <summary>
/// Outcome of executing a single step within a flow run.
/// </summary>
public record StepExecutionResult
{
    public string StepId { get; init; } = "";
    public string StepName { get; init; } = "";
    public FlowExecutionStatus Status { get; init; }
    /// <summary>
    /// Counts are plain int; ItemsRead minus ItemsFiltered need not equal ItemsWritten when rows
    /// fail, e.g. 100 read, 10 filtered, 85 written leaves 5 unaccounted.
    /// </summary>
    public int ItemsRead { get; init; }
    public int ItemsFiltered { get; init; }
    public int ItemsWritten { get; init; }
    public string? ErrorMessage { get; init; }
    public DateTime StartedUtc { get; init; }
    public DateTime? CompletedUtc { get; init; }

    /// <summary>
    /// While CompletedUtc is null this reads the live clock, so an unfinished step reports elapsed
    /// time that grows on each read.
    /// </summary>
    public TimeSpan Duration =>
        (CompletedUtc ?? DateTime.UtcNow) - StartedUtc;

    /// <summary>
    /// The port ID of the out-port whose connections this result corresponds to.
    /// Null for source steps (which have no incoming connections). Used by RunFlowAsync to
    /// propagate data to each branch independently.
    /// </summary>
    public string? BranchId { get; init; }
}
