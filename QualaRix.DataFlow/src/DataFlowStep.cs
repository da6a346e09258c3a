using System.Text.Json.Serialization;

namespace QualaRix.DataFlow;

/// <summary>
/// A single step in a data flow. Most steps have one input (In port) and one output (Out port).
/// Steps that read or write flat files also carry an Error port. Path and format live on the
/// port's <see cref="ConnectorConfig"/> — steps no longer hold their own endpoint.
/// Branching = more than one connection attached to the same port.
/// </summary>
public record DataFlowStep
{
    /// <summary>
    /// Default Id is the first 12 hex characters of a GUID with hyphens stripped ("N" format gives
    /// 32), so uniqueness across steps is likely but not guaranteed.
    /// </summary>
    public string Id { get; init; } = Guid.NewGuid().ToString("N")[..12];
    /// <summary>
    /// Display default only; several steps may share this name, so lookups should use Id.
    /// </summary>
    public string Name { get; init; } = "New Step";

    // Execution order (approximate topological position after canvas wiring)
    public int Order { get; init; }

    // Filters applied to rows passing through this step
    public List<DataFlowFilter> Filters { get; init; } = [];

    /// <summary>
    /// Steps start enabled; a freshly added step takes part in a run unless switched off.
    /// </summary>
    public bool IsEnabled { get; init; } = true;

    /// <summary>
    /// Connector ports owned by this step. Source steps (file/database/api reader) have an Out
    /// port; writer steps have an In port; flat-file read/write steps add an Error port for
    /// rejected rows.
    /// </summary>
    public List<StepPort> Ports { get; init; } = [];

    /// <summary>Canvas position for the designer (pixels).</summary>
    public double CanvasX { get; init; }

    /// <summary>Canvas position for the designer (pixels).</summary>
    public double CanvasY { get; init; }

    /// <summary>The step's input connector — used by the engine and to compute a label. Null on source steps.</summary>
    [JsonIgnore]
    public ConnectorConfig? InConfig =>
        Ports.FirstOrDefault(p => p.Direction == PortDirection.In)?.Config;

    /// <summary>The step's output connector.</summary>
    [JsonIgnore]
    public ConnectorConfig? OutConfig =>
        Ports.FirstOrDefault(p => p.Direction == PortDirection.Out)?.Config;

    /// <summary>The step's optional error-output connector.</summary>
    [JsonIgnore]
    public ConnectorConfig? ErrorConfig =>
        Ports.FirstOrDefault(p => p.Direction == PortDirection.Error)?.Config;

    /// <summary>Returns the kind of step for display purposes. Driven by input; falls back to output.</summary>
    [JsonIgnore]
    public ConnectorType StepType => InConfig?.Type ?? OutConfig?.Type ?? ConnectorType.File;
}
