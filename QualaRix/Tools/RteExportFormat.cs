namespace Evnobex.Components.Tools;

/// <summary>The formats the rich-text editor exports to.</summary>
public enum RteExportFormat
{
    /// <summary>The editor's HTML fragment.</summary>
    HtmlBlob,

    /// <summary>A complete HTML page around the content.</summary>
    HtmlPage,
    Pdf,
    Docx,
}
