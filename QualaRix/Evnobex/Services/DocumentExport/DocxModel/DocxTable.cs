namespace Evnobex.Services.DocumentExport.DocxModel;

/// <summary>A table of equal-width columns with single borders.</summary>
public class DocxTable
{
    public int Columns { get; set; }
    public List<DocxTableRow> Rows { get; } = [];

    /// <summary>Adds a row that already holds one empty cell per column.</summary>
    public DocxTableRow AddRow()
    {
        var row = new DocxTableRow();
        for (int i = 0; i < Columns; i++) row.Cells.Add(new DocxTableCell());
        Rows.Add(row);
        return row;
    }
}
