/*
 * Removes a section by id and remembers its index, so undo can put the same section object back at
 * that position.
 */
namespace Evnobex.Components.Tools;

/// <summary>Removes a section; undo puts it back at its position.</summary>
public class LpRemoveSectionCommand(LandingPageSection section) : ILandingPageCommand
{
    private int _index = -1;

    public string Description => $"Delete section {section.Label}";
    public string? DescriptionKey => null;
    public string[]? DescriptionArgs => null;

    public void Execute(LandingPageDocument doc)
    {
        // The section is looked up again on every Execute, so a redo finds it. The index is -1
        // when the section is absent, and Undo then does nothing.
        _index = doc.Sections.FindIndex(s => s.Id == section.Id);
        if (_index >= 0) doc.Sections.RemoveAt(_index);
    }

    public void Undo(LandingPageDocument doc)
    {
        // The index is clamped so the insert cannot go past the end if the list has shrunk since.
        if (_index >= 0) doc.Sections.Insert(Math.Min(_index, doc.Sections.Count), section);
    }
}
