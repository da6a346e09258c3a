namespace Evnobex.Components.Tools;

/// <summary>An exported file (a page's HTML, a project ZIP or a consent module) handed to OnExport.</summary>
public class LandingPageExportResult
{
    public byte[] HtmlData { get; set; } = [];
    public string FileName { get; set; } = "";
}
