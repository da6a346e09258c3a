namespace QualaRix.DataFlow
{
    /// <summary>
    /// Maps a source field to a target column during data transfer.
    /// </summary>
    public record ColumnMapping
    {
        /// <summary>
        /// Field name from the reader (column name, property name, JSON key, etc.).
        /// </summary>
        public string SourceField { get; init; } = "";

        /// <summary>
        /// Target column name in the writer's destination.
        /// Leave empty for Stream writer (positional write).
        /// </summary>
        public string TargetColumn { get; init; } = "";

        /// <summary>
        /// If true, this column is part of the upsert key (used by ADO.NET writers).
        /// </summary>
        public bool IsKey { get; init; }
    }
}
