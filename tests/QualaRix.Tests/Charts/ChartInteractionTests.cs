/*
 * Tests how charts turn calls from their script into .NET events and what render spec they send.
 * Clicks and hovers carry an element index that is mapped back to the original `DataItem`.
 * Tooltips are built per element from the label and value, from `TooltipContent` or from an item
 * template. The tests also cover the timeline playback fields and the `updateChart` and
 * `destroyChart` calls. Specs are read from the `initChart` calls recorded on the inherited
 * `Module`, one per rendered chart, in render order.
 */
using Bunit;
using Evnobex.Components.Charts;

namespace QualaRix.Tests.Charts;

/// <summary>Clicks and hovers coming back from the script, tooltips, timeline playback, updates.</summary>
public class ChartInteractionTests : ChartTestBase
{
    /// <summary>
    /// The record is attached as each point's `DataItem`, so the tests can check that the same
    /// instance comes back in events.
    /// </summary>
    private sealed record Sale(string Quarter, string Region);

    private static readonly Sale Q1 = new("Q1", "North"), Q2 = new("Q2", "South");
    private static readonly EvnobexChartBarPoint[] Sales = [new("Q1", 120, DataItem: Q1), new("Q2", 150, DataItem: Q2)];

    [Fact]
    public async Task Clicking_an_element_raises_OnElementClick_with_its_label_value_and_original_data_item()
    {
        var clicks = new List<EvnobexChartElementEvent>();
        var cut = Render<EvnobexChartBar>(p => p.Add(c => c.Data, Sales).Add(c => c.OnElementClick, e => clicks.Add(e)));

        // The third `initChart` argument is a `DotNetObjectReference` to the component itself,
        // which is how script callbacks reach this instance.
        Assert.Same(cut.Instance, ((Microsoft.JSInterop.DotNetObjectReference<EvnobexChartBase>)Module.Invocations["initChart"][0].Arguments[2]!).Value);
        // Index 1 points to the second point, so the event carries `Q2` as its data item.
        await cut.InvokeAsync(() => cut.Instance.NotifyElementClick(1, "Series 1", "Q2", 150));
        // An index past the data still raises the event, but with a null `DataItem`.
        await cut.InvokeAsync(() => cut.Instance.NotifyElementClick(7, "Series 1", "Q9", 0));

        Assert.Equal(("Q2", 150.0), (clicks[0].Label, clicks[0].Value));
        Assert.Same(Q2, clicks[0].DataItem);
        Assert.Null(clicks[1].DataItem);
    }

    [Fact]
    public async Task Hover_reports_the_element_and_then_null_when_the_pointer_leaves()
    {
        var hovers = new List<EvnobexChartElementEvent?>();
        var cut = Render<EvnobexChartPie>(p => p
            .Add(c => c.Data, [new("Chrome", 64, "c"), new("Safari", 19, "s")])
            .Add(c => c.OnElementHover, e => hovers.Add(e)));

        await cut.InvokeAsync(() => cut.Instance.NotifyElementHover(0, "Series 1", "Chrome", 64));
        // Hover end raises `OnElementHover` with null rather than a separate event.
        await cut.InvokeAsync(() => cut.Instance.NotifyHoverEnd());

        Assert.Equal("c", hovers[0]!.DataItem);
        Assert.Null(hovers[1]);
    }

    [Fact]
    public void Default_tooltip_is_encoded_label_and_value_and_custom_content_or_an_item_template_replaces_it()
    {
        // The default tooltip HTML-encodes the label ("&" becomes "&amp;") and formats the value
        // with `DataLabelFormat`, so N1 turns 1234.5 into "1,234.5".
        var plain = SpecOf<EvnobexChartBar>(p => p.Add(c => c.Data, [new("R&D", 1234.5)]).Add(c => c.DataLabelFormat, "N1"));
        Assert.Equal("R&amp;D: 1,234.5", plain.Tooltips![0]);

        // Custom tooltip markup is sent as written, without encoding.
        Render<EvnobexChartBar>(p => p.Add(c => c.Data, Sales)
            .Add(c => c.TooltipContent, e => $"<b>{e.Label}</b> {((Sale)e.DataItem!).Region}"));
        // The item template's render fragment is turned into a markup string for each element.
        Render<EvnobexChartLine>(p => p.Add(c => c.Data, [new("May", 1900)])
            .AddChildContent<EvnobexGraphItemTemplate>(t => t.Add(x => x.ChildContent, e => b =>
            {
                b.OpenElement(0, "strong");
                b.AddContent(1, e.Label);
                b.CloseElement();
                b.AddContent(2, $" {e.Value} visitors");
            })));
        // Tooltip mode Off sends no tooltips at all.
        Render<EvnobexChartBar>(p => p.Add(c => c.Data, Sales).Add(c => c.TooltipMode, EvnobexChartTooltipMode.Off));

        // Index 0 is the chart that `SpecOf` rendered first, so the three later renders sit at 1
        // to 3.
        var specs = Module.Invocations["initChart"].Select(i => (EvnobexChartRenderSpec)i.Arguments[1]!).ToList();
        Assert.Equal("<b>Q2</b> South", specs[1].Tooltips![1]);
        Assert.Equal("<strong>May</strong> 1900 visitors", specs[2].Tooltips![0]);
        Assert.Null(specs[3].Tooltips);
    }

    [Fact]
    public void Timeline_playback_spans_the_timestamps_and_keeps_one_slot_per_element()
    {
        var jan = new DateTime(2024, 1, 1);
        var spec = SpecOf<EvnobexChartLine>(p => p
            .Add(c => c.DatetimePlaybackEnable, true)
            .Add(c => c.PlaybackSpeed, 2)
            .Add(c => c.Data, [new("a", 1, jan.AddDays(3)), new("b", 2), new("c", 3, jan)]));

        Assert.True(spec.TimelineEnabled);
        // The span runs from the earliest to the latest timestamp, whatever their order in the
        // data: Jan 1 to Jan 4.
        Assert.Equal((jan.Ticks, jan.AddDays(3).Ticks, 2.0), (spec.TimelineStartUtcTicks, spec.TimelineEndUtcTicks, spec.PlaybackSpeed));
        // Each element keeps its slot in data order, with null where it has no timestamp.
        Assert.Equal([jan.AddDays(3).Ticks, null, jan.Ticks], spec.ElementTimestampTicks!);

        // One timestamp gives no span to play; without DatetimePlaybackEnable nothing is sent either.
        Render<EvnobexChartScatter>(p => p.Add(c => c.DatetimePlaybackEnable, true).Add(c => c.Data, [new(1, 1, null, jan), new(2, 2)]));
        Render<EvnobexChartScatter>(p => p.Add(c => c.Data, [new(1, 1, null, jan), new(2, 2, null, jan.AddDays(1))]));
        // Skips the line chart above, which is the only one with playback on.
        Assert.All(Module.Invocations["initChart"].Skip(1), i => Assert.False(((EvnobexChartRenderSpec)i.Arguments[1]!).TimelineEnabled));
    }

    [Fact]
    public async Task New_data_is_sent_with_updateChart_and_disposing_the_chart_destroys_it()
    {
        var cut = Render<EvnobexChartBar>(p => p.Add(c => c.Data, Sales));

        // New data on a rendered chart goes through `updateChart`, not a second `initChart`.
        cut.Render(p => p.Add(c => c.Data, [new("Q3", 90)]));
        var updated = (EvnobexChartRenderSpec)Module.Invocations["updateChart"].Single().Arguments[1]!;
        Assert.Equal(["Q3"], Strings(P(updated, "labels")));

        var id = cut.Find("div.evnobex-chart").Id;
        await DisposeComponentsAsync();
        // Disposing calls `destroyChart` with the chart div's id.
        Assert.Equal(id, Module.Invocations["destroyChart"].Single().Arguments[0]);
    }
}
