/*
 * Settings for how one connection maps data: a mapping mode plus field mappings, template, export
 * format and attachment filename.
 */
using System.Collections.Generic;

namespace QualaRix.DataFlow;

public record ConnectionMappingConfig
{
    /// <summary>
    /// New instances start in PassThrough mode.
    /// </summary>
    public MappingMode Mode { get; init; } = MappingMode.PassThrough;
    public List<FieldMapping> FieldMappings { get; init; } = new();
    public string? Template { get; init; }
    public DataExportFormat? Format { get; init; }
    public string? AttachmentFilename { get; init; }
}
