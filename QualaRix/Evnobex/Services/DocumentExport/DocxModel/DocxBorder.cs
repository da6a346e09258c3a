namespace Evnobex.Services.DocumentExport.DocxModel;

/// <summary>A single-line paragraph border: hex colour, width in eighths of a point, gap to the text in points.</summary>
public class DocxBorder
{
    public string Color { get; set; } = "000000";
    public int SizePt8 { get; set; }
    public int SpacePt { get; set; }
}
