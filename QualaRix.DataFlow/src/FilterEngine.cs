using System.Text.RegularExpressions;
using QualaRix.DataFlow.Connectors;

namespace QualaRix.DataFlow;

/// <summary>Filters DataFlowItem arrays using glob or regex matchers.</summary>
public static class FilterEngine
{
    /// <summary>Applies the collected inclusion/exclusion filters to the source item list.</summary>
    public static DataFlowItem[] Apply(DataFlowItem[] items, IReadOnlyList<DataFlowFilter> filters)
    {
        // An empty filter list returns the same array instance, not a copy, so callers must not
        // assume they own the result.
        if (filters.Count == 0)
            return items;

        // Filters chain as successive Where clauses, so an item survives only if it passes every
        // include and no exclude; evaluation is deferred until ToArray.
        var result = items.AsEnumerable();
        foreach (var filter in filters)
            result = filter.IsExclude
                ? result.Where(item => !Matches(item.Name, filter))
                : result.Where(item => Matches(item.Name, filter));
        return result.ToArray();
    }

    /// <summary>Returns true if a name matches the given filter.</summary>
    public static bool Matches(string name, DataFlowFilter filter) =>
        filter.Type switch
        {
            FilterType.Glob => GlobMatch(name, filter.Pattern),
            FilterType.Regex => RegexMatch(name, filter.Pattern),
            _ => true,
        };

    /// <summary>Returns true if the item's name or any of its metadata values matches the filter's pattern.</summary>
    public static bool MatchesAny(DataFlowItem item, DataFlowFilter filter)
    {
        // The name is checked before metadata, so a name match returns without touching the
        // metadata values.
        if (Matches(item.Name, filter)) return true;
        foreach (var v in item.Metadata.Values)
            if (Matches(v, filter)) return true;
        return false;
    }

    private static bool GlobMatch(string name, string pattern)
    {
        var regexPattern = "^" + Regex.Escape(pattern)
            .Replace("\\*\\*", ".*")
            .Replace("\\*", "[^/]*")
            .Replace("\\?", ".") + "$";
        return Regex.IsMatch(name, regexPattern, RegexOptions.IgnoreCase);
    }

    private static bool RegexMatch(string name, string pattern)
    {
        // An invalid user pattern counts as no match instead of throwing, so one bad regex filter
        // yields no items for an include and keeps all for an exclude.
        try { return Regex.IsMatch(name, pattern, RegexOptions.IgnoreCase); }
        catch (RegexParseException) { return false; }
    }
}
