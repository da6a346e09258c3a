namespace Evnobex.Components.Tools;

/// <summary>
/// What an embedded editor hands its host on Save: the work file and a PNG snapshot of the canvas.
/// </summary>
public class ImageEditorHostSaveResult(byte[] workFileData, byte[] pngSnapshotData, string pngMimeType, int width, int height, string? fileName, string fileId)
{
    /// <summary>The .bpti (or .bptt) work file.</summary>
    public byte[] BptiData { get; } = workFileData;
    public byte[] RasterData { get; } = pngSnapshotData;
    public string RasterMimeType { get; } = pngMimeType;
    public int Width { get; } = width;
    public int Height { get; } = height;
    public string? FileName { get; } = fileName;
    public string FileId { get; } = fileId;
}
