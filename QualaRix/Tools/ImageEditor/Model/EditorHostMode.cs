namespace Evnobex.Components.Tools;

/// <summary>
/// Whether the editor saves by itself (downloads, file handles) or hands the saved file to its host.
/// </summary>
public enum EditorHostMode
{
    Standalone,
    EmbeddedHost
}
