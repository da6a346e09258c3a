/*
 * Deletes an element together with every element whose parent id names it, such as the contents of
 * a grid's cells, and restores them all on undo. Execute records each removed item with its
 * original index, and Undo reinserts the items from that record.
 */
namespace Evnobex.Components.Tools;

/// <summary>Removes a sub-component, and for a grid the elements in its cells; undo puts them back at their positions.</summary>
public class LpRemoveSubComponentCommand(string sectionId, LandingPageSubComponent sub) : ILandingPageCommand
{
    private readonly List<(int Index, LandingPageSubComponent Item)> _removed = new();

    public string Description => $"Delete {sub.Label}";
    public string? DescriptionKey => null;
    public string[]? DescriptionArgs => null;

    public void Execute(LandingPageDocument doc)
    {
        // Cleared first so a redo records only what it removes this time.
        _removed.Clear();
        var section = LpCommandHelpers.FindSection(doc, sectionId);
        if (section == null) return;
        var list = section.SubComponents;
        for (var i = 0; i < list.Count; i++)
            if (list[i].Id == sub.Id || list[i].ParentSubComponentId == sub.Id)
                _removed.Add((i, list[i]));
        // Removing from the highest index down keeps the indices still waiting to be removed
        // valid.
        for (var i = _removed.Count - 1; i >= 0; i--)
            list.RemoveAt(_removed[i].Index);
    }

    public void Undo(LandingPageDocument doc)
    {
        var list = LpCommandHelpers.FindSection(doc, sectionId)?.SubComponents;
        if (list == null) return;
        // The indices were recorded in ascending order, so inserting in that order restores every
        // position. For example, items removed at 1 and 3 go back at 1, then at 3.
        foreach (var (index, item) in _removed)
            list.Insert(Math.Min(index, list.Count), item);
    }
}
