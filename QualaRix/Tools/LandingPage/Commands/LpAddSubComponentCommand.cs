/*
 * Undoable command that appends a sub-component to the section with a given Id and removes it by
 * Id on undo.
 */
namespace Evnobex.Components.Tools;

/// <summary>Appends a sub-component to a section.</summary>
public class LpAddSubComponentCommand(string sectionId, LandingPageSubComponent sub) : ILandingPageCommand
{
    public string Description => $"Add {sub.Label}";
    public string? DescriptionKey => null;
    public string[]? DescriptionArgs => null;

    /// <summary>
    /// If the section is missing, the null-conditional makes this do nothing.
    /// </summary>
    public void Execute(LandingPageDocument doc) => LpCommandHelpers.FindSection(doc, sectionId)?.SubComponents.Add(sub);

    /// <summary>
    /// Undo removes every sub-component in that section that shares the Id.
    /// </summary>
    public void Undo(LandingPageDocument doc) => LpCommandHelpers.FindSection(doc, sectionId)?.SubComponents.RemoveAll(c => c.Id == sub.Id);
}
