namespace QualaRix.DataFlow;

/// <summary>Captures the outcome of a single flow execution.</summary>
public record FlowExecutionSnapshot
{
    /// <summary>Flow definition that produced this execution.</summary>
    public string FlowId { get; init; } = "";

    /// <summary>Flow name at the time of execution (for display after the flow may have been renamed).</summary>
    public string FlowName { get; init; } = "";

    /// <summary>Unique execution identifier (first 12 hex characters of a new GUID).</summary>
    public string ExecutionId { get; init; } = Guid.NewGuid().ToString("N")[..12];

    /// <summary>Overall outcome of the flow execution.</summary>
    public FlowExecutionStatus Status { get; init; }

    /// <summary>Per-step results, ordered by step execution order.</summary>
    public List<StepExecutionResult> StepResults { get; init; } = [];

    /// <summary>UTC timestamp when execution began.</summary>
    public DateTime StartedUtc { get; init; } = DateTime.UtcNow;

    /// <summary>UTC timestamp when execution completed (null if still running).</summary>
    public DateTime? CompletedUtc { get; init; }

    /// <summary>Total wall-clock duration of the execution (up to now while still running).</summary>
    public TimeSpan Duration => (CompletedUtc ?? DateTime.UtcNow) - StartedUtc;

    /// <summary>Sum of items written across all steps.</summary>
    public int TotalItemsProcessed => StepResults.Sum(s => s.ItemsWritten);

    /// <summary>Process identifier for this execution (first 12 hex characters of a new GUID).</summary>
    public string ProcessId { get; init; } = Guid.NewGuid().ToString("N")[..12];
}
