namespace Evnobex.Components.Tools;

/// <summary>
/// A saved work file (.bpti project or .bptt banner template) handed to <c>OnSave</c>.
/// </summary>
public class ImageEditorSaveResult
{
    public byte[] Data { get; set; } = Array.Empty<byte>();
    public string FileName { get; set; } = "";
    /// <summary>The id the host tracks this file by; a new one on Save As.</summary>
    public string FileId { get; set; } = "";
    /// <summary>".bpti" or ".bptt".</summary>
    public string FileExtension { get; set; } = "";
    /// <summary>True when Save As gave the file a new identity.</summary>
    public bool IsNew { get; set; }
}
