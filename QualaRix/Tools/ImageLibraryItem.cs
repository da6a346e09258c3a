namespace Evnobex.Components.Tools;

/// <summary>
/// An image offered by an image library.
/// </summary>
public class ImageLibraryItem
{
    public string? Name { get; set; }
    public string Url { get; set; } = "";
    public string? ThumbnailUrl { get; set; }
    public int? Width { get; set; }
    public int? Height { get; set; }
}
