/*
 * Renders each chart component, takes the render spec it passes to the chart module's initChart
 * call, and checks the chart type, scales, tick labels, elements and type-specific payload
 * entries. Most tests use SpecOf, which expects exactly one initChart call. A test that renders a
 * second chart reads Module.Invocations by index instead, because every render adds one more call
 * to the same recorded list. Payload entries are read as JSON by key, so the key casing in each
 * assertion follows what that chart writes.
 */
using Bunit;
using Evnobex.Components.Charts;

namespace QualaRix.Tests.Charts;

/// <summary>Each chart type hands evnobexChartCore.js its data, scales and labels in the spec.</summary>
public class ChartSpecTests : ChartTestBase
{
    [Fact]
    public void Bar_chart_sends_its_bars_on_a_zero_based_padded_scale_and_lists_them_for_screen_readers()
    {
        var spec = SpecOf<EvnobexChartBar>(p => p
            .Add(c => c.Data, [new("Q1", 120), new("Q2", 150), new("Q3", 90), new("Q4", 180)])
            .Add(c => c.SeriesName, "Revenue"));

        Assert.Equal("bar", spec.ChartType);
        Assert.Equal(["Q1", "Q2", "Q3", "Q4"], Strings(P(spec, "labels")));
        Assert.Equal([120, 150, 90, 180], spec.Elements.Select(e => e.Value));
        // The top, 198, is the tallest bar, 180, raised by a tenth. The domain still starts at 0
        // even though the smallest bar is 90.
        Assert.Equal((0, 198), (spec.YScale!.DomainMin, spec.YScale.DomainMax));
        // Ticks step by 50 and stop at 150, below the padded top of 198.
        Assert.Equal(["0", "50", "100", "150"], spec.YScale.TickLabels);
        // Bars below zero hang from the zero line, which the axis keeps in view.
        Render<EvnobexChartBar>(p => p.Add(c => c.Data, [new("A", -10), new("B", -50)]));
        // Last() picks the call from this second render; the first call came from SpecOf.
        var negative = (EvnobexChartRenderSpec)Module.Invocations["initChart"].Last().Arguments[1]!;
        Assert.True(negative.YScale!.DomainMin <= -50 && negative.YScale.DomainMax >= 0);
        // These are what the spec carries when no fit, render mode, tooltip mode or palette is
        // set.
        Assert.Equal(("Intrinsic", "Svg", "Hover", "Default"), (spec.Fit, spec.RenderMode, spec.TooltipMode, spec.Palette.Name));

        var chart = Render<EvnobexChartBar>(p => p.Add(c => c.Data, [new("Q1", 120)]).Add(c => c.Title, "Sales"));
        // A chart with no size set reserves a 600 by 400 aspect ratio.
        Assert.Contains("aspect-ratio:600/400", chart.Find(".evnobex-chart").GetAttribute("style"));
        // The hidden accessibility table gives one row per data point, label first and value
        // second.
        Assert.Equal(["Q1", "120"], chart.FindAll(".evnobex-chart-a11y tbody td").Select(td => td.TextContent));
    }

    [Fact]
    public void Range_bar_spans_low_to_high_and_reports_the_span_as_its_value()
    {
        var spec = SpecOf<EvnobexChartBar>(p => p
            .Add(c => c.RangeBar, true)
            .Add(c => c.Data, [new("Mon", 0, Low: 4, High: 11), new("Wed", 0, Low: -2, High: 7)]));

        Assert.Equal([4, -2], Doubles(P(spec, "lows")));
        Assert.Equal([11, 7], Doubles(P(spec, "highs")));
        // Each element's value is high minus low: 11 − 4 = 7 and 7 − (−2) = 9.
        Assert.Equal([7, 9], spec.Elements.Select(e => e.Value));
        // The span from the lowest low, −2, to the highest high, 11, is 13. A tenth of it, 1.3,
        // lifts the top to 12.3, while the bottom stays at −2. Rounding removes floating-point
        // noise before the comparison.
        Assert.Equal((-2, 12.3), (spec.YScale!.DomainMin, Math.Round(spec.YScale.DomainMax, 6)));
    }

    [Fact]
    public void Box_whisker_sends_the_five_numbers_and_its_scale_covers_the_outliers()
    {
        var spec = SpecOf<EvnobexChartBoxWhisker>(p => p.Add(c => c.Data,
            [new("API", 40, 55, 62, 75, 110, [150, 170]), new("Web", 80, 100, 120, 135, 160)]));

        // The medians are the third of the five numbers, and each element reports its median as
        // its value.
        Assert.Equal([62, 120], Doubles(P(spec, "Medians")));
        Assert.Equal([150, 170], Doubles(P(spec, "Outliers")[0]));
        Assert.Equal([62, 120], spec.Elements.Select(e => e.Value));
        // Outliers count toward the scale. The data runs from 40 to the outlier 170, a span of
        // 130, and a tenth of that, 13, pads each end to 27 and 183.
        Assert.Equal((27, 183), (spec.YScale!.DomainMin, spec.YScale.DomainMax));
    }

    [Fact]
    public void Bubble_chart_sends_sizes_against_the_largest_positive_size_and_keeps_zero_on_the_y_axis()
    {
        var spec = SpecOf<EvnobexChartBubble>(p => p.Add(c => c.Data,
            [new(105, 20.8, 2.1, "Paris"), new(1572, 5.7, 8.9, "London"), new(600, 10, -1, "Void")]));

        // maxSize is the largest positive size, 8.9. The element for "Void" still reports its −1
        // as its value.
        Assert.Equal(8.9, P(spec, "maxSize").GetDouble());
        Assert.Equal([2.1, 8.9, -1], spec.Elements.Select(e => e.Value));
        // The y values run from 5.7 to 20.8. The top becomes 22.612, which is 1.812 above the
        // highest value, and the bottom is held at 0.
        Assert.Equal((0, 22.612), (spec.YScale!.DomainMin, Math.Round(spec.YScale.DomainMax, 6)));
        // The x domain starts below zero even though every x value is positive.
        Assert.Equal(-12.36, Math.Round(spec.XScale!.DomainMin, 6));
    }

    [Fact]
    public void Bullet_chart_scales_actual_target_and_bands_together_with_five_percent_room()
    {
        var spec = SpecOf<EvnobexChartBullet>(p => p.Add(c => c.Data,
            [new("Revenue", 84, 100, [new("Poor", 60), new("Good", 200)]), new("Returns", 45, 30, [])]));

        var first = P(spec, "metrics")[0];
        // The second band's upper edge, 200, is the largest of the actual, target and band values.
        Assert.Equal((84, 100, 200), (first.GetProperty("actual").GetDouble(), first.GetProperty("target").GetDouble(),
            first.GetProperty("bands")[1].GetProperty("upper").GetDouble()));
        // Adding five percent to 200 gives 210. The bullet chart uses only an x scale.
        Assert.Equal((0, 210), (spec.XScale!.DomainMin, spec.XScale.DomainMax));
        Assert.Null(spec.YScale);
    }

    [Fact]
    public void Date_axis_from_january_to_march_ticks_every_other_week()
    {
        var start = new DateTime(2024, 1, 1);
        // Sixty-one days from 1 Jan 2024 reach 1 Mar, since February 2024 has 29 days.
        var spec = SpecOf<EvnobexChartDateAxis>(p => p.Add(c => c.Data,
            Enumerable.Range(0, 61).Select(d => new EvnobexChartDatePoint(start.AddDays(d), d)).ToList()));

        Assert.Equal("Week", P(spec, "XValueFormat").GetString());
        // Ticks fall every 14 days starting at 14 Jan, so the first tick does not sit at the
        // domain start of 1 Jan.
        Assert.Equal(["14 Jan", "28 Jan", "11 Feb", "25 Feb"], spec.XScale!.TickLabels);
        Assert.Equal(new DateTime(2024, 1, 14).Ticks, spec.XScale.Ticks[0]);
        // The domain ends hold DateTime ticks as doubles, so they are cast back to long for the
        // comparison.
        Assert.Equal((start.Ticks, start.AddDays(60).Ticks), ((long)spec.XScale.DomainMin, (long)spec.XScale.DomainMax));
        // Element labels use a day and short month, even though the axis ticks are weekly.
        Assert.Equal("01 Jan", spec.Elements[0].Label);
    }

    [Fact]
    public void Donut_is_a_pie_with_a_hollow_centre_and_negative_slices_are_drawn_empty()
    {
        var donut = SpecOf<EvnobexChartDonut>(p => p.Add(c => c.Data, [new("Staff", 420), new("Refund", -20)]));
        // A donut reuses the pie chart type and differs only by its innerRadius.
        Assert.Equal("pie", donut.ChartType);
        Assert.Equal(0.6, P(donut, "innerRadius").GetDouble());
        // The drawn values clamp −20 to 0, while the element keeps −20 as its value.
        Assert.Equal([420, 0], Doubles(P(donut, "values")));
        Assert.Equal([420, -20], donut.Elements.Select(e => e.Value));

        Render<EvnobexChartPie>(p => p.Add(c => c.Data, [new("A", 1)]));
        Render<EvnobexChartDonut>(p => p.Add(c => c.Data, [new("A", 1)]).Add(c => c.InnerRadius, 0.3));
        // Skip(1) drops the call from the first donut, leaving the pie first. The pie sends 0 and
        // the donut sends its InnerRadius of 0.3.
        var specs = Module.Invocations["initChart"].Skip(1).Select(i => (EvnobexChartRenderSpec)i.Arguments[1]!).ToList();
        Assert.Equal([0, 0.3], specs.Select(s => P(s, "innerRadius").GetDouble()));
    }

    [Fact]
    public void Stacked_funnel_sends_a_stage_by_series_matrix_with_one_element_per_segment()
    {
        var spec = SpecOf<EvnobexChartFunnel>(p => p
            .Add(c => c.SeriesNames, ["Web"])
            .Add(c => c.Data, [new("Visit", 0, [60, 40]), new("Cart", 0, [30, -5]), new("Buy", 20)]));

        // Each stage is padded to two series. "Buy" gives a single value, so its second entry is
        // 0, and Cart's −5 clamps to 0.
        Assert.Equal([[60, 40], [30, 0], [20, 0]], P(spec, "Groups").EnumerateArray().Select(Doubles));
        // Level widths are the stage sums after clamping: 60 + 40, 30 + 0 and 20 + 0.
        Assert.Equal([100, 30, 20], Doubles(P(spec, "LevelWidths")));
        // Only one series name is given, so the second series falls back to "Series 2".
        Assert.Equal(["Web", "Series 2"], Strings(P(spec, "SeriesNames")));
        // There are six elements, three stages times two series, numbered stage by stage. That
        // makes id 3 Cart's second series.
        Assert.Equal([0, 1, 2, 3, 4, 5], spec.Elements.Select(e => e.Id));
        Assert.Equal("Cart — Series 2", spec.Elements[3].Label);
    }

    [Fact]
    public void Histogram_bins_raw_values_by_sturges_rule_and_puts_the_maximum_in_the_last_bin()
    {
        var spec = SpecOf<EvnobexChartHistogram>(p => p.Add(c => c.Values, [1, 2, 2, 3, 3, 3, 4, 4, 5, 10]));

        // Sturges gives ceil(log2 10 + 1) = 5 bins over 1..10, each 9/5 = 1.8 wide. [1, 2.8) holds
        // 1, 2, 2; [2.8, 4.6) holds 3, 3, 3, 4, 4; [4.6, 6.4) holds 5; [6.4, 8.2) is empty; the
        // last bin takes 10 at its upper end.
        Assert.Equal([3, 5, 1, 0, 1], Doubles(P(spec, "Counts")));
        Assert.Equal(1.8, P(spec, "BinWidth").GetDouble(), 9);
        Assert.Equal("[1, 2.8)", spec.Elements[0].Label);
        // With the tallest count at 5, the axis top lands on 6 and the ticks are whole numbers.
        Assert.Equal((0, 6), (spec.YScale!.DomainMin, spec.YScale.DomainMax));
        Assert.Equal(["0", "1", "2", "3", "4", "5", "6"], spec.YScale.TickLabels);
    }

    [Fact]
    public void Line_chart_plots_by_index_and_pads_below_zero_only_for_negative_values()
    {
        var spec = SpecOf<EvnobexChartLine>(p => p.Add(c => c.Data, [new("Jan", -5), new("Feb", 20), new("Mar", 10)]));

        Assert.Equal(["Jan", "Feb", "Mar"], Strings(P(spec, "Labels")));
        // The values span −5 to 20, which is 25 units. A tenth, 2.5, pads the top to 22.5, and
        // because −5 is negative it also pads the bottom to −7.5.
        Assert.Equal((-7.5, 22.5), (spec.YScale!.DomainMin, spec.YScale.DomainMax));
        // X is the point index 0..2, not a time.
        Assert.Equal((0, 2), (spec.XScale!.DomainMin, spec.XScale.DomainMax));
        // Timestamps is a JSON null when no point carries a date.
        Assert.Equal(System.Text.Json.JsonValueKind.Null, P(spec, "Timestamps").ValueKind);
    }

    [Fact]
    public void Radar_outer_ring_is_ten_percent_above_the_peak_unless_a_maximum_is_given()
    {
        var spec = SpecOf<EvnobexChartRadar>(p => p.Add(c => c.Data, [new("C#", 50), new("SQL", 20), new("CSS", 35)]));
        // The outer ring is 50 plus ten percent.
        Assert.Equal(55, P(spec, "maxValue").GetDouble(), 9);
        Assert.Equal(["C#", "SQL", "CSS"], Strings(P(spec, "labels")));

        Render<EvnobexChartRadar>(p => p.Add(c => c.Data, [new("C#", 50)]).Add(c => c.MaxValue, 100).Add(c => c.GridRings, 4));
        // Index 1 is the call from the second render.
        var fixedMax = (EvnobexChartRenderSpec)Module.Invocations["initChart"][1].Arguments[1]!;
        Assert.Equal((0, 100), (fixedMax.YScale!.DomainMin, fixedMax.YScale.DomainMax));
        // A given MaxValue of 100 fixes the domain at 0..100, with a tick every 20.
        Assert.Equal(["0", "20", "40", "60", "80", "100"], fixedMax.YScale.TickLabels);
    }

    [Fact]
    public void Scatter_chart_keeps_zero_on_the_y_axis_and_sends_timestamps_per_point()
    {
        var spec = SpecOf<EvnobexChartScatter>(p => p.Add(c => c.Data,
            [new(1, 2, "A", new DateTime(2024, 1, 1)), new(5, 10, "B")]));

        // Y runs from 2 to 10, a span of 8. A tenth, 0.8, lifts the top to 10.8, and the bottom,
        // which would be 1.2, is pulled down to 0.
        Assert.Equal((0, 10.8), (spec.YScale!.DomainMin, spec.YScale.DomainMax));
        // X runs from 1 to 5, a span of 4, and is padded by a twentieth of that, 0.2, at each end.
        Assert.Equal((0.8, 5.2), (Math.Round(spec.XScale!.DomainMin, 6), Math.Round(spec.XScale.DomainMax, 6)));
        Assert.Equal(new DateTime(2024, 1, 1).Ticks, P(spec, "timestampsTicks")[0].GetInt64());
        // A point without a date sends null in its slot, which keeps the array aligned with the
        // points.
        Assert.Equal(System.Text.Json.JsonValueKind.Null, P(spec, "timestampsTicks")[1].ValueKind);
    }

    [Fact]
    public void Treemap_sends_nodes_without_scales_and_clamps_negative_values_for_the_layout_only()
    {
        var spec = SpecOf<EvnobexChartTreeMap>(p => p.Add(c => c.Data, [new("Videos", 210), new("Lost", -5)]));

        // The layout sees −5 as 0, while the element keeps −5.
        Assert.Equal([210, 0], P(spec, "nodes").EnumerateArray().Select(n => n.GetProperty("value").GetDouble()));
        Assert.Equal([210, -5], spec.Elements.Select(e => e.Value));
        Assert.Null(spec.XScale);
        Assert.Null(spec.YScale);
    }

    [Fact]
    public void Trendline_fits_a_least_squares_line_with_its_equation_and_r_squared()
    {
        var spec = SpecOf<EvnobexChartTrendline>(p => p.Add(c => c.Data, [new(1, 2), new(2, 4.1), new(3, 5.9), new(4, 8.2)]));

        // Least squares on x = 1..4: mean x is 2.5, mean y is 5.05, Sxy is 10.2 and Sxx is 5. So
        // the slope is 10.2/5 = 2.04 and the intercept is 5.05 − 2.04·2.5 = −0.05.
        Assert.Equal(2.04, P(spec, "slope").GetDouble(), 9);
        Assert.Equal(-0.05, P(spec, "intercept").GetDouble(), 9);
        Assert.Equal(0.1449, P(spec, "stdErr").GetDouble(), 4);
        // R squared is sent as text rounded to three places.
        Assert.Equal("0.998", P(spec, "rSquaredText").GetString());
        Assert.StartsWith("y = 2.04x + ", P(spec, "equationText").GetString());
        // Eight percent of the x span of 3, which is 0.24, pads each side of 1..4.
        Assert.Equal((0.76, 4.24), (Math.Round(spec.XScale!.DomainMin, 6), Math.Round(spec.XScale.DomainMax, 6)));
        Assert.Equal("(1, 2)", spec.Elements[0].Label);
    }

    [Fact]
    public void D3_mode_sends_lighting_light_vector_and_item_rotation()
    {
        var spec = SpecOf<EvnobexChartPie>(p => p.Add(c => c.Data, [new("A", 1)]).Add(c => c.RenderMode, EvnobexChartRenderMode.D3)
            .Add(c => c.EnableLighting, false).Add(c => c.LightDirectionX, -2).Add(c => c.LightSpread, 8).Add(c => c.Item3DRotationX, 55).Add(c => c.Item3DRotationZ, 10));

        // The light settings are still sent when EnableLighting is false.
        Assert.Equal(("D3", false), (spec.RenderMode, spec.EnableLighting));
        // Only X and spread were set. Y of 1, Z of 0.7, diffuse of 1 and distance of 1 are what
        // the spec carries otherwise.
        Assert.Equal((-2, 1, 0.7, 8, 1, 1), (spec.LightDirectionX, spec.LightDirectionY, spec.LightDirectionZ, spec.LightSpread, spec.LightDiffuse, spec.LightDistance));
        // Y rotation comes out as −30 when only X and Z are given.
        Assert.Equal((55, -30, 10), (spec.Item3DRotationX, spec.Item3DRotationY, spec.Item3DRotationZ));
    }

    [Fact]
    public void Drag_rotate_is_on_unless_switched_off()
    {
        Assert.True(SpecOf<EvnobexChartBar>(p => p.Add(c => c.Data, [new("Q1", 1)])).EnableDragRotate);
        Render<EvnobexChartBar>(p => p.Add(c => c.Data, [new("Q1", 1)]).Add(c => c.EnableDragRotate, false));
        // Index 1 is the call made by the second render.
        Assert.False(((EvnobexChartRenderSpec)Module.Invocations["initChart"][1].Arguments[1]!).EnableDragRotate);
    }

    [Fact]
    public void Zoom_is_on_unless_switched_off()
    {
        Assert.True(SpecOf<EvnobexChartLine>(p => p.Add(c => c.Data, [new("Jan", 1)])).EnableZoom);
        Render<EvnobexChartScatter>(p => p.Add(c => c.Data, [new(1, 2)]).Add(c => c.EnableZoom, false));
        // Index 1 is the call made by the scatter render, after the line chart's.
        Assert.False(((EvnobexChartRenderSpec)Module.Invocations["initChart"][1].Arguments[1]!).EnableZoom);
    }
}
