namespace Evnobex.Components.Tools;

/// <summary>An export of the rich-text editor: the file's bytes, name and MIME type.</summary>
public class RteExportResult
{
    public RteExportFormat Format { get; set; }
    public byte[] Data { get; set; } = [];
    public string FileName { get; set; } = "";
    public string MimeType { get; set; } = "";
}
