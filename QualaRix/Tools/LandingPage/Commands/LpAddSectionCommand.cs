/*
 * Undoable command that inserts a section into the page's section list and removes it again by Id.
 */
namespace Evnobex.Components.Tools;

/// <summary>Inserts a section at a list position.</summary>
public class LpAddSectionCommand(LandingPageSection section, int index) : ILandingPageCommand
{
    public string Description => $"Add section {section.Label}";
    public string? DescriptionKey => null;
    public string[]? DescriptionArgs => null;

    /// <summary>
    /// The index is clamped to 0..Count, so -3 inserts first, and 99 in a list of 4 sections
    /// appends at index 4.
    /// </summary>
    public void Execute(LandingPageDocument doc) =>
        doc.Sections.Insert(Math.Clamp(index, 0, doc.Sections.Count), section);

    /// <summary>
    /// Removal goes by Id, so any other section sharing that Id is removed as well.
    /// </summary>
    public void Undo(LandingPageDocument doc) => doc.Sections.RemoveAll(s => s.Id == section.Id);
}
