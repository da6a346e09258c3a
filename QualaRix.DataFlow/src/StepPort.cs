/*
 * Describes a named, directed port on a step, with an optional connector config.
 */
using System;

namespace QualaRix.DataFlow;

public record StepPort
{
    /// <summary>
    /// Takes the first 12 of the 32 hex digits in a new GUID's "N" form, so each new port gets its
    /// own short Id.
    /// </summary>
    public string Id { get; init; } = Guid.NewGuid().ToString("N")[..12];
    public string Name { get; init; } = "";
    public PortDirection Direction { get; init; }
    public int Edge { get; init; }
    public double Offset { get; init; } = 0.5;
    public bool IsEnabled { get; init; } = true;
    public ConnectorConfig? Config { get; init; }
}
