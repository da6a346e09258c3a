namespace Evnobex.Components.Tools;

/// <summary>Lookups the landing-page commands share.</summary>
internal static class LpCommandHelpers
{
    public static LandingPageSection? FindSection(LandingPageDocument doc, string sectionId) =>
        doc.Sections.FirstOrDefault(s => s.Id == sectionId);

    /// <summary>The fields of the section or sub-component with the id; sections are searched first.</summary>
    public static List<LandingPageField>? FindFields(LandingPageDocument doc, string entityId) =>
        FindSection(doc, entityId)?.Fields
        ?? doc.Sections.SelectMany(s => s.SubComponents).FirstOrDefault(c => c.Id == entityId)?.Fields;

    /// <summary>Moves the item at <paramref name="from"/> to <paramref name="to"/> (both clamped).</summary>
    public static void Move<T>(List<T> list, int from, int to)
    {
        if (list.Count == 0) return;
        from = Math.Clamp(from, 0, list.Count - 1);
        to = Math.Clamp(to, 0, list.Count - 1);
        var item = list[from];
        list.RemoveAt(from);
        list.Insert(to, item);
    }
}
