namespace Evnobex.Services.DocumentExport.DocxModel;

/// <summary>A Word document being built: its body (paragraphs and tables), lists, images and title.</summary>
public class DocxDocument
{
    public string Title { get; set; } = "";

    /// <summary>The body in order: <see cref="DocxParagraph"/> and <see cref="DocxTable"/> items.</summary>
    public List<object> Body { get; } = [];

    /// <summary>One entry per numbering definition (numId = index + 1): true for a numbered list, false for bullets.</summary>
    public List<bool> NumberingDefinitions { get; } = [];

    /// <summary>The embedded images by relationship id.</summary>
    public List<(string RelationshipId, byte[] Bytes, string MimeType)> Images { get; } = [];

    public DocxParagraph AddParagraph(string? styleId = null)
    {
        var p = new DocxParagraph { StyleId = styleId };
        Body.Add(p);
        return p;
    }

    public DocxTable AddTable(int cols)
    {
        var t = new DocxTable { Columns = cols };
        Body.Add(t);
        return t;
    }

    /// <summary>Adds a list definition and returns its numId (1 or more).</summary>
    public int CreateNumberingDefinition(bool ordered)
    {
        NumberingDefinitions.Add(ordered);
        return NumberingDefinitions.Count;
    }

    /// <summary>Adds an image to embed and returns the relationship id that runs refer to it by.</summary>
    public string RegisterImage(byte[] bytes, string mime, int widthEmu, int heightEmu)
    {
        string id = $"rIdImg{Images.Count + 1}";
        Images.Add((id, bytes, mime));
        return id;
    }
}
