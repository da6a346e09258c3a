using Microsoft.AspNetCore.Components.Forms;

namespace Evnobex.Components.Controls;

/// <summary>
/// A file picked in an <see cref="EvnobexUpload"/>, with the results of its checks.
/// </summary>
public class EvnobexUploadFile
{
    public Guid Id { get; } = Guid.NewGuid();
    public IBrowserFile BrowserFile { get; set; } = null!;
    public string OriginalName { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Extension { get; set; } = string.Empty;
    /// <summary>The type the browser claims.</summary>
    public string ContentType { get; set; } = string.Empty;
    /// <summary>The type found from the file header, or null when it is unknown.</summary>
    public string? VerifiedContentType { get; set; }
    public long Size { get; set; }
    public int Progress { get; set; }
    public bool IsValid { get; set; } = true;
    public string? ValidationError { get; set; }
    public bool IsImage { get; set; }
    public string? ImagePreviewUrl { get; set; }
    public bool IsAccepted { get; set; }
}
