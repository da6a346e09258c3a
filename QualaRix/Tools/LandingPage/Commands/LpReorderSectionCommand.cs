/*
 * Moves one section within the document's section list as an undoable step, and afterwards resets
 * each section's Order to its list index.
 */
namespace Evnobex.Components.Tools;

/// <summary>Moves a section between list positions and renumbers every section's Order to its position.</summary>
public class LpReorderSectionCommand(int fromIndex, int toIndex, string label) : ILandingPageCommand
{
    public string Description => $"Move section {label}";
    public string? DescriptionKey => null;
    public string[]? DescriptionArgs => null;

    public void Execute(LandingPageDocument doc) => Move(doc, fromIndex, toIndex);

    /// <summary>
    /// Swapping the indices reverses the move: moving index 1 to 3 and then 3 back to 1 restores
    /// the original order.
    /// </summary>
    public void Undo(LandingPageDocument doc) => Move(doc, toIndex, fromIndex);

    private static void Move(LandingPageDocument doc, int from, int to)
    {
        LpCommandHelpers.Move(doc.Sections, from, to);
        for (var i = 0; i < doc.Sections.Count; i++) doc.Sections[i].Order = i;
    }
}
