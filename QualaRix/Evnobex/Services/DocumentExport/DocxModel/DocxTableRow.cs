/*
 * Holds one table row's cells in order, for the document writer to emit.
 */
namespace Evnobex.Services.DocumentExport.DocxModel;

/// <summary>A table row.</summary>
public class DocxTableRow
{
    public List<DocxTableCell> Cells { get; } = [];
}
