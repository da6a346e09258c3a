/*
 * Maps a source field to a target field, with an optional transform.
 */
namespace QualaRix.DataFlow;

public record FieldMapping(string SourceField, string TargetField, string? Transform = null);
