/*
 * Undoable command that stores image settings under a field key on an entity found by Id. Sections
 * are searched first, then sub-components.
 */
namespace Evnobex.Components.Tools;

/// <summary>Sets the image settings of a section's or sub-component's image field.</summary>
public class LpChangeImageSettingsCommand(string entityId, string fieldKey, LandingPageImageSettings old, LandingPageImageSettings @new) : ILandingPageCommand
{
    public string Description => "Change image settings";
    public string? DescriptionKey => null;
    public string[]? DescriptionArgs => null;

    public void Execute(LandingPageDocument doc) => Set(doc, @new);

    public void Undo(LandingPageDocument doc) => Set(doc, old);

    private void Set(LandingPageDocument doc, LandingPageImageSettings settings)
    {
        // A matching section returns early, so a sub-component with the same Id is never touched.
        // The settings dictionary is created on first use.
        var section = LpCommandHelpers.FindSection(doc, entityId);
        if (section != null)
        {
            (section.ImageSettings ??= new())[fieldKey] = settings.Clone();
            return;
        }
        // Searches the sub-components of every section. A clone is stored, so the command's own
        // settings objects are never shared with the document.
        var sub = doc.Sections.SelectMany(s => s.SubComponents).FirstOrDefault(c => c.Id == entityId);
        if (sub != null) (sub.ImageSettings ??= new())[fieldKey] = settings.Clone();
    }
}
