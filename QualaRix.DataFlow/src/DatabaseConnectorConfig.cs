/*
 * Holds database connector settings as an immutable record derived from ConnectorConfig,
 * defaulting to PostgreSQL inserts into a table in the public schema, with batches of 1000 and a
 * command timeout of 30.
 */
using System.Collections.Generic;

namespace QualaRix.DataFlow;

public record DatabaseConnectorConfig : ConnectorConfig
{
    public DatabaseProvider Provider { get; init; } = DatabaseProvider.PostgreSql;
    public string ConnectionString { get; init; } = "";
    public DatabaseOperationMode OperationMode { get; init; } = DatabaseOperationMode.TableWrite;
    public string Query { get; init; } = "";
    public string Table { get; init; } = "";
    public string Schema { get; init; } = "public";
    public string StoredProcedure { get; init; } = "";
    public DatabaseWriteMode WriteMode { get; init; } = DatabaseWriteMode.Insert;
    /// <summary>
    /// A with-expression copy shares this list with its source.
    /// </summary>
    public List<ColumnMapping> ColumnMappings { get; init; } = new();
    public int BatchSize { get; init; } = 1000;
    public int CommandTimeout { get; init; } = 30;
}
