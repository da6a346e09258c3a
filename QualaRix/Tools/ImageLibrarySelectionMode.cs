namespace Evnobex.Components.Tools;

/// <summary>
/// Whether an image library picks one image or several.
/// </summary>
public enum ImageLibrarySelectionMode
{
    Single,
    Multiple
}
