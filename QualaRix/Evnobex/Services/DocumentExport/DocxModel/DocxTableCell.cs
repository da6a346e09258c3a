namespace Evnobex.Services.DocumentExport.DocxModel;

/// <summary>A table cell: its paragraphs and its background (hex, or null).</summary>
public class DocxTableCell
{
    public List<DocxParagraph> Paragraphs { get; } = [];
    public string? ShadingColor { get; set; }

    public DocxParagraph AddParagraph()
    {
        var p = new DocxParagraph();
        Paragraphs.Add(p);
        return p;
    }
}
