namespace Evnobex.Components.Tools;

/// <summary>
/// The images chosen in an image library.
/// </summary>
public class ImageLibrarySelection
{
    public List<ImageLibraryItem> SelectedItems { get; set; } = new();
}
