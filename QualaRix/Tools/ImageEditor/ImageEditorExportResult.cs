/*
 * Immutable carrier for one exported image: its encoded bytes, MIME type, format, pixel size and
 * file name.
 */
namespace Evnobex.Components.Tools;

/// <summary>
/// An exported image handed to <c>OnExport</c>.
/// </summary>
public class ImageEditorExportResult(byte[] data, string mimeType, ExportFormat format, int width, int height, string fileName)
{
    /// <summary>
    /// The array is stored as given and is not copied, so later changes the caller makes to it show
    /// through here.
    /// </summary>
    public byte[] Data { get; } = data;
    public string MimeType { get; } = mimeType;
    public ExportFormat Format { get; } = format;
    public int Width { get; } = width;
    public int Height { get; } = height;
    public string FileName { get; } = fileName;
}
