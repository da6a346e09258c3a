namespace Evnobex.Components.Tools;

/// <summary>
/// Finds the objects and layers commands refer to by Id.
/// </summary>
internal static class EditorCommandTarget
{
    public static EditorObject? FindObject(EditorDocument doc, Guid id) =>
        doc.Layers.SelectMany(l => l.Objects).FirstOrDefault(o => o.Id == id);

    public static EditorLayer? FindLayer(EditorDocument doc, Guid id) =>
        doc.Layers.FirstOrDefault(l => l.Id == id);
}
