namespace QualaRix.DataFlow.Connectors;

/// <summary>
/// A record representing a single piece of data flowing through a pipeline.
/// </summary>
/// <param name="Name">The filename or identifier of the item.</param>
/// <param name="Content">The raw binary or textual content of the item.</param>
/// <param name="ContentType">The MIME type (e.g. application/json, text/csv).</param>
/// <param name="SizeBytes">Size of the content in bytes.</param>
/// <param name="SourceTimestamp">Original timestamp of the item.</param>
/// <param name="Metadata">Optional key-value properties.</param>
public record DataFlowItem
{
    /// <summary>
    /// Defaults to empty rather than null.
    /// </summary>
    public string Name { get; init; } = "";
    /// <summary>
    /// May be null; SizeBytes is set on its own and is not derived from it.
    /// </summary>
    public byte[]? Content { get; init; }
    public string? ContentType { get; init; }
    public long SizeBytes { get; init; }
    public DateTime? SourceTimestamp { get; init; }
    /// <summary>
    /// Starts as an empty dictionary, so callers can add entries without checking for null.
    /// </summary>
    public Dictionary<string, string> Metadata { get; init; } = new();
}

/// <summary>
/// Common interface for all target and source connectors in the DataFlow engine.
/// </summary>
public interface IDataFlowConnector : IAsyncDisposable
{
    /// <summary>The type of connector.</summary>
    ConnectorType Type { get; }

    /// <summary>Tests the configuration and connection to the source/target.</summary>
    Task<(bool Success, string? ErrorMessage)> TestConnectionAsync(CancellationToken ct = default);

    /// <summary>
    /// Reads new, unprocessed items from the source.
    /// Used if the connector is the ACTUAL SOURCE of the pipeline (e.g. Email, File, Api).
    /// For targets, returns an empty array.
    /// </summary>
    Task<DataFlowItem[]> ReadAsync(CancellationToken ct = default);

    /// <summary>
    /// Writes processed items to the target.
    /// Used if the connector is a TARGET or a FILTER.
    /// Returns the number of items successfully written.
    /// </summary>
    Task<int> WriteAsync(DataFlowItem[] items, CancellationToken ct = default);

    /// <summary>Discovers the available source files, tables, fields, etc. for the given config.</summary>
    Task<ConnectorSchema?> DiscoverSchemaAsync(CancellationToken ct = default) => Task.FromResult<ConnectorSchema?>(null);
}
