namespace Evnobex.Components.Tools;

/// <summary>
/// Changes one property of an object through a setter, e.g. a text's content.
/// </summary>
public class ModifyPropertyCommand<T>(Guid objectId, string propertyName, T oldValue, T newValue, Action<EditorObject, T> apply) : IEditorCommand
{
    public string Description => "Change " + propertyName;

    public void Execute(EditorDocument doc)
    {
        if (EditorCommandTarget.FindObject(doc, objectId) is { } obj) apply(obj, newValue);
    }

    public void Undo(EditorDocument doc)
    {
        if (EditorCommandTarget.FindObject(doc, objectId) is { } obj) apply(obj, oldValue);
    }
}
