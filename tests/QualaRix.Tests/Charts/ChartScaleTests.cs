/*
 * Tests the calculations the charts make before drawing: rounded linear ticks, the unit of a date
 * scale, histogram bins and a least-squares trendline. Scales are built directly and their ticks
 * read back. Histograms and trendlines are checked through the payload of the spec each chart
 * sends to `initChart`, with later renders read by their index in those calls.
 */
using Evnobex.Components.Charts;

namespace QualaRix.Tests.Charts;

/// <summary>The scales, bins and fits the charts build before drawing.</summary>
public class ChartScaleTests : ChartTestBase
{
    [Fact]
    public void Linear_scale_steps_by_one_two_or_five_times_a_power_of_ten_inside_the_domain()
    {
        // The domain is 0 to 55 with a target of 6 ticks. The step comes out as 10, and ticks stop
        // at 50 because 60 lies outside the domain.
        var scale = new EvnobexChartLinearScale(0, 55, 0, 1, 6, "N0");
        Assert.Equal([0, 10, 20, 30, 40, 50], scale.Ticks);
        Assert.Equal("0", scale.FormatTick(scale.Ticks[0]));
        Assert.Equal("1,000", scale.FormatTick(1000));

        // A span of 30 with a target of 6 gives a step of 5; -10 and 25 fall outside -7.5 to 22.5,
        // so ticks run from -5 to 20.
        Assert.Equal([-5, 0, 5, 10, 15, 20], new EvnobexChartLinearScale(-7.5, 22.5, 0, 1, 6).Ticks);
        // Decimal steps land on the exact decimal, so 0.3 prints as "0.3".
        var small = new EvnobexChartLinearScale(0, 0.5, 0, 1, 5);
        // Each tick is computed as an exact decimal multiple of the step, so the fourth tick
        // prints as "0.3" rather than a long float.
        Assert.Equal(["0", "0.1", "0.2", "0.3", "0.4", "0.5"], small.Ticks.Select(small.FormatTick));
    }

    [Fact]
    public void Linear_scale_takes_a_tick_target_of_zero_a_reversed_domain_and_a_zero_span()
    {
        // A target of zero still gives ticks, here with a step of 0.5.
        Assert.Equal([0, 0.5, 1], new EvnobexChartLinearScale(0, 1, 0, 1, 0).Ticks);

        // A reversed domain is swapped so that `DomainMin` is the smaller value.
        var reversed = new EvnobexChartLinearScale(10, 0, 0, 1, 2);
        Assert.Equal((0, 10), (reversed.DomainMin, reversed.DomainMax));
        Assert.Equal([0, 5, 10], reversed.Ticks);

        // A zero span gives a single tick at that value.
        Assert.Equal([5], new EvnobexChartLinearScale(5, 5, 0, 1).Ticks);
    }

    [Fact]
    public void Date_scale_picks_its_unit_from_the_span()
    {
        var day = new DateTime(2024, 5, 2);
        // A nine-hour span uses hours with a two-hour step; 18:00 is past 17:00, so the last tick
        // is 16:00.
        var hours = new EvnobexChartDateScale(day.AddHours(8), day.AddHours(17), 0, 1);
        Assert.Equal(EvnobexChartDateTickUnit.Hour, hours.Unit);
        Assert.Equal(["08:00", "10:00", "12:00", "14:00", "16:00"], hours.Ticks.Select(hours.FormatTick));

        // About two months uses weeks, with ticks on Sundays; a whole year uses months.
        var quarter = new EvnobexChartDateScale(new DateTime(2024, 1, 1), new DateTime(2024, 3, 1), 0, 1);
        Assert.Equal(EvnobexChartDateTickUnit.Week, quarter.Unit);
        Assert.All(quarter.Ticks, t => Assert.Equal(DayOfWeek.Sunday, t.DayOfWeek));

        Assert.Equal(EvnobexChartDateTickUnit.Month, new EvnobexChartDateScale(new DateTime(2024, 1, 1), new DateTime(2024, 12, 31), 0, 1).Unit);
    }

    [Fact]
    public void Histogram_widens_a_single_value_to_one_unit_and_honours_a_set_bin_count()
    {
        // Identical values are widened to the range 5 to 6 and split into five bins, so all three
        // land in the first bin and `Max` is 6.
        var same = SpecOf<EvnobexChartHistogram>(p => p.Add(c => c.Values, [5, 5, 5]));
        Assert.Equal([3, 0, 0, 0, 0], Doubles(P(same, "Counts")));
        Assert.Equal(6, P(same, "Max").GetDouble());

        // Values 1 to 4 in two bins give two per bin; empty values give no elements and no bin
        // edges.
        Render<EvnobexChartHistogram>(p => p.Add(c => c.Values, [1, 2, 3, 4]).Add(c => c.BinCount, 2));
        Render<EvnobexChartHistogram>(p => p.Add(c => c.Values, Array.Empty<double>()));
        var specs = Module.Invocations["initChart"].Select(i => (EvnobexChartRenderSpec)i.Arguments[1]!).ToList();
        Assert.Equal([2, 2], Doubles(P(specs[1], "Counts")));
        Assert.Empty(specs[2].Elements);
        Assert.Equal(0, P(specs[2], "BinEdges").GetArrayLength());
    }

    [Fact]
    public void Trendline_fit_is_exact_on_a_straight_line_flat_without_x_spread_and_skipped_below_two_points()
    {
        // Points on y = 2x fit exactly: slope 2, intercept 0, r² 1 and standard error 0.
        var exact = SpecOf<EvnobexChartTrendline>(p => p.Add(c => c.Data, [new(1, 2), new(2, 4), new(3, 6)]));
        Assert.Equal((2, 0, 1, 0), (P(exact, "slope").GetDouble(), P(exact, "intercept").GetDouble(),
            P(exact, "rSquared").GetDouble(), P(exact, "stdErr").GetDouble()));

        // With both points at x = 3 there is no x spread, so the fit is flat at the mean y of 3
        // with r² 0.
        Render<EvnobexChartTrendline>(p => p.Add(c => c.Data, [new(3, 1), new(3, 5)]));
        // A single point skips the fit entirely: no x values are sent and there is no slope
        // property.
        Render<EvnobexChartTrendline>(p => p.Add(c => c.Data, [new(3, 1)]));
        var specs = Module.Invocations["initChart"].Select(i => (EvnobexChartRenderSpec)i.Arguments[1]!).ToList();
        Assert.Equal((0, 3, 0), (P(specs[1], "slope").GetDouble(), P(specs[1], "intercept").GetDouble(), P(specs[1], "rSquared").GetDouble()));
        Assert.Equal(0, P(specs[2], "xValues").GetArrayLength());
        Assert.False(specs[2].Payload!.Value.TryGetProperty("slope", out _));
    }
}
