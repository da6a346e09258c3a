/*
 * Drives the filter component through its dialogue: editing rows, applying, removing chips,
 * clearing and cancelling. Each callback is recorded as a string so the order of events can be
 * asserted. The column objects are passed by reference, so the tests also inspect their values
 * after the component changes them.
 */
using Bunit;
using Evnobex.Components.Common;
using Evnobex.Components.Controls;

namespace QualaRix.Tests.Controls;

public class FilterTests : BunitContext
{
    /// <summary>
    /// A fresh list for every test, since xUnit creates a new instance of the class for each test.
    /// </summary>
    readonly List<string> _events = [];

    public FilterTests() => JSInterop.Mode = JSRuntimeMode.Loose;

    /// <summary>
    /// CloseFilterOnApply makes Apply close the dialogue. The applied event lists the ids of the
    /// columns whose IsApplied is set, and the removed event gives the triggering column's id.
    /// </summary>
    IRenderedComponent<EvnobexRoot> RenderFilter(List<EvnobexFilterColumn> columns) =>
        Render<EvnobexRoot>(p => p.AddChildContent<EvnobexFilter>(f => f
            .Add(c => c.Columns, columns)
            .Add(c => c.CloseFilterOnApply, true)
            .Add(c => c.OnFilterApplied, a => _events.Add("applied:" + string.Join(",", a.Columns.Where(c => c.IsApplied).Select(c => c.Id))))
            .Add(c => c.OnFilterRemoved, a => _events.Add("removed:" + a.TriggeringColumn?.Id))
            .Add(c => c.OnFilterCleared, _ => _events.Add("cleared"))));

    /// <summary>
    /// Built anew on every call because the component writes filter values into these objects.
    /// </summary>
    static List<EvnobexFilterColumn> Columns() =>
    [
        new() { Id = "name", HeaderName = "Name", DataType = EvnobexFilterDataType.String },
        new() { Id = "remote", HeaderName = "Remote", DataType = EvnobexFilterDataType.Boolean },
    ];

    [Fact]
    public void Applied_values_show_as_chips_and_can_be_cleared_one_by_one_and_all_together()
    {
        var columns = Columns();
        var cut = RenderFilter(columns);

        cut.Find(".evnobex-filter-btn").Click();
        cut.Find("#evnobex-filter-row-name input").Input("ann");
        cut.Find("#evnobex-filter-row-remote .evnobex-checkbox-box").Click();
        cut.FindAll(".evnobex-button").Single(b => b.TextContent.Contains("Apply")).Click();

        // Each chip's text ends in a × close mark, which is trimmed off before comparing.
        Assert.Equal(["Name: ann", "Remote: True"], cut.FindAll(".evnobex-chip").Select(c => c.TextContent.Trim().TrimEnd('×').Trim()));
        Assert.Equal("2", cut.Find(".evnobex-filter-badge").TextContent);
        Assert.Empty(cut.FindAll(".evnobex-dialogue"));

        // Removing the name chip nulls that column's value and fires removed, followed by applied
        // with only remote.
        cut.FindAll(".evnobex-chip-close")[0].Click();
        Assert.Single(cut.FindAll(".evnobex-chip"));
        Assert.Null(columns[0].StringValue);

        cut.Find(".evnobex-filter-btn").Click();
        cut.FindAll(".evnobex-button").Single(b => b.TextContent.Contains("Clear")).Click();
        Assert.Empty(cut.FindAll(".evnobex-chip"));
        // Removing a chip also re-applies, so the host can re-query.
        Assert.Equal(["applied:name,remote", "removed:name", "applied:remote", "cleared"], _events);
    }

    [Fact]
    public void Cancel_and_the_close_button_undo_the_edits_made_since_opening()
    {
        var columns = Columns();
        var cut = RenderFilter(columns);

        cut.Find(".evnobex-filter-btn").Click();
        cut.Find("#evnobex-filter-row-name input").Input("bob");
        // Cancel restores the value held when the dialogue opened, so the typed text is dropped
        // and the column stays inactive.
        cut.FindAll(".evnobex-button").Single(b => b.TextContent.Contains("Cancel")).Click();
        Assert.Null(columns[0].StringValue);
        Assert.False(columns[0].IsActive);

        cut.Find(".evnobex-filter-btn").Click();
        cut.Find("#evnobex-filter-row-name input").Input("bob");
        cut.Find(".evnobex-dialogue-close").Click();
        Assert.Null(columns[0].StringValue);
        Assert.Empty(cut.FindAll(".evnobex-chip"));
        // Neither cancelling nor closing raises any filter event.
        Assert.Empty(_events);
    }
}
