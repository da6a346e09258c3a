namespace Evnobex.Components.Tools;

/// <summary>
/// Moves a sub-component between positions of its section's Order ranking, then renumbers Order and
/// the list to that ranking.
/// </summary>
public class LpReorderSubComponentCommand(string sectionId, int fromIndex, int toIndex, string label) : ILandingPageCommand
{
    public string Description => $"Move {label}";
    public string? DescriptionKey => null;
    public string[]? DescriptionArgs => null;

    public void Execute(LandingPageDocument doc) => Move(doc, fromIndex, toIndex);

    public void Undo(LandingPageDocument doc) => Move(doc, toIndex, fromIndex);

    private void Move(LandingPageDocument doc, int from, int to)
    {
        var section = LpCommandHelpers.FindSection(doc, sectionId);
        if (section == null) return;
        var ordered = section.SubComponents.OrderBy(c => c.Order).ToList();
        LpCommandHelpers.Move(ordered, from, to);
        for (var i = 0; i < ordered.Count; i++) ordered[i].Order = i;
        section.SubComponents.Clear();
        section.SubComponents.AddRange(ordered);
    }
}
