/*
 * Checks FilterEngine over four fixed item names: glob patterns where * stops at a folder slash
 * and ** crosses it, regex filters, exclusion, filters chained in order, an invalid regex that
 * matches nothing, and matching on metadata values as well as the name.
 */
using QualaRix.DataFlow;
using QualaRix.DataFlow.Connectors;

namespace QualaRix.Tests.DataFlow;

public class FilterEngineTests
{
    /// <summary>
    /// Names at the root and in a folder, plus one non-CSV file, so each pattern both keeps and
    /// drops something.
    /// </summary>
    static readonly DataFlowItem[] Files =
        new[] { "a.csv", "b.xml", "dir/c.csv", "report_2024.csv" }.Select(n => new DataFlowItem { Name = n }).ToArray();

    static string[] Apply(params DataFlowFilter[] filters) => FilterEngine.Apply(Files, filters).Select(i => i.Name).ToArray();

    [Fact]
    public void Single_star_stays_within_a_folder_and_double_star_crosses_folders()
    {
        // dir/c.csv is dropped because * does not match its slash.
        Assert.Equal(["a.csv", "report_2024.csv"], Apply(new DataFlowFilter { Pattern = "*.csv" }));
        Assert.Equal(["a.csv", "dir/c.csv", "report_2024.csv"], Apply(new DataFlowFilter { Pattern = "**.csv" }));
    }

    [Fact]
    public void Regex_exclude_removes_matches_and_filters_chain()
    {
        var excludeReports = new DataFlowFilter { Type = FilterType.Regex, Pattern = "^report", IsExclude = true };
        Assert.Equal(["a.csv", "b.xml", "dir/c.csv"], Apply(excludeReports));
        // Filters apply in sequence: *.csv keeps three names, then excluding ^report leaves only
        // a.csv.
        Assert.Equal(["a.csv"], Apply(new DataFlowFilter { Pattern = "*.csv" }, excludeReports));
    }

    [Fact]
    public void An_invalid_regex_matches_nothing()
    {
        // "([" does not compile, so as an include it keeps nothing and as an exclude it removes
        // nothing, leaving all four.
        Assert.Empty(Apply(new DataFlowFilter { Type = FilterType.Regex, Pattern = "([" }));
        Assert.Equal(4, Apply(new DataFlowFilter { Type = FilterType.Regex, Pattern = "([", IsExclude = true }).Length);
    }

    [Fact]
    public void MatchesAny_also_looks_at_metadata_values()
    {
        // The name matches neither pattern, so the true result can only come from the metadata
        // value.
        var item = new DataFlowItem { Name = "mail-1", Metadata = new() { ["attachment"] = "invoice.pdf" } };
        Assert.True(FilterEngine.MatchesAny(item, new DataFlowFilter { Pattern = "*.pdf" }));
        Assert.False(FilterEngine.MatchesAny(item, new DataFlowFilter { Pattern = "*.csv" }));
    }
}
