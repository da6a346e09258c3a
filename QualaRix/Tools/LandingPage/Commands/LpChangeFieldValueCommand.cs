/*
 * Undoable command that sets one keyed field on a section or sub-component to a new value, or back
 * to the old value. The field is found by entity Id and field key on every call.
 */
namespace Evnobex.Components.Tools;

/// <summary>Sets the value of a section's or sub-component's field.</summary>
public class LpChangeFieldValueCommand(string entityId, string fieldKey, string fieldLabel, string oldValue, string newValue) : ILandingPageCommand
{
    public string Description => $"Change {fieldLabel}";
    public string EntityId => entityId;
    public string FieldKey => fieldKey;
    public string OldValue => oldValue;
    public string? DescriptionKey => null;
    public string[]? DescriptionArgs => null;

    public void Execute(LandingPageDocument doc) => Set(doc, newValue);

    public void Undo(LandingPageDocument doc) => Set(doc, oldValue);

    private void Set(LandingPageDocument doc, string value)
    {
        // Only the first field with the key is changed; an unknown entity or key leaves the
        // document as it is.
        var field = LpCommandHelpers.FindFields(doc, entityId)?.FirstOrDefault(f => f.Key == fieldKey);
        if (field != null) field.Value = value;
    }
}
