/*
 * Tests for the date-time, date, date-range and time selectors, which are driven by clicks on day
 * buttons, the header title, grid cells and spinner buttons. The helpers find those elements by
 * CSS class. Each test records ValueChanged into a local variable and checks the bound value after
 * every step. Limits such as MinHour, MaxHour, Min, Max, MinDate and MaxDate are tested together
 * with HoursNotAvailable. A value that lands on a blocked hour moves to an allowed one, forward or
 * back as the traces show. Tests that depend on today or the current hour build their expectations
 * from DateTime.Today and DateTime.Now.
 */
using AngleSharp.Dom;
using Bunit;
using Evnobex.Components.Common;
using Evnobex.Components.Controls;
using Microsoft.AspNetCore.Components;

namespace QualaRix.Tests.Controls;

public class DatesTests : BunitContext
{
    /// <summary>
    /// Hours 12 and 13 are blocked in several tests.
    /// </summary>
    private static readonly List<int> NoonBlocked = [12, 13];

    /// <summary>The day button <paramref name="day"/> of the shown month (in the first calendar).</summary>
    private static IElement Day<T>(IRenderedComponent<T> cut, int day, int calendar = 0) where T : IComponent
        => cut.FindAll(".evnobex-datetime-selector-popup")[calendar]
            .QuerySelectorAll(".evnobex-datetime-selector-day:not(.other-month)")
            .Single(b => b.TextContent.Trim() == day.ToString());

    /// <summary>
    /// Single throws when no cell or more than one cell has the text, so a missing or duplicated
    /// cell fails the test.
    /// </summary>
    private static IElement Cell<T>(IRenderedComponent<T> cut, string text) where T : IComponent
        => cut.FindAll(".evnobex-datetime-selector-cell").Single(c => c.TextContent.Trim() == text);

    private static string Title<T>(IRenderedComponent<T> cut) where T : IComponent
        => cut.Find(".evnobex-datetime-selector-header-title").TextContent.Trim();

    [Fact]
    public void DateTimeSelector_picks_a_day_then_a_time_that_skips_blocked_hours()
    {
        DateTime? value = null;
        // Trace with MinHour 8, MaxHour 18 and hours 12 and 13 blocked. Picking day 1 gives 08:00
        // on the first of the current month. Use24HourFormat false adds the AM/PM button used
        // below.
        var cut = Render<EvnobexRoot>(p => p.AddChildContent<EvnobexDateTimeSelector>(c => c
            .Add(x => x.MinHour, 8).Add(x => x.MaxHour, 18).Add(x => x.HoursNotAvailable, NoonBlocked)
            .Add(x => x.Use24HourFormat, false).Add(x => x.ValueChanged, v => value = v)));
        Assert.Contains("Select date and time...", cut.Markup);

        cut.Find(".evnobex-datetime-selector-input").Click();
        Day(cut, 1).Click();
        var first = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        Assert.Equal(first.AddHours(8), value);

        // Four hour-up clicks go 9, 10, 11, then past the blocked 12 and 13 to 14.
        for (var i = 0; i < 4; i++)
            cut.FindAll(".evnobex-datetime-selector-spin-btn")[0].Click();
        Assert.Equal(first.AddHours(14), value);
        // AM moves 14 to 2, below MinHour, so the hour snaps forward to 8.
        cut.Find(".evnobex-datetime-selector-ampm-btn").Click();
        Assert.Equal(first.AddHours(8), value);
    }

    [Fact]
    public void DateTimeSelector_days_outside_MinDate_MaxDate_are_disabled_and_a_kept_time_is_clamped()
    {
        DateTime? value = null;
        // Value 15 May 09:00 sits between MinDate 10 May 14:30 and MaxDate 20 May 12:00, with hour
        // 12 blocked.
        var cut = Render<EvnobexRoot>(p => p.AddChildContent<EvnobexDateTimeSelector>(c => c
            .Add(x => x.Value, new DateTime(2030, 5, 15, 9, 0, 0))
            .Add(x => x.MinDate, new DateTime(2030, 5, 10, 14, 30, 0))
            .Add(x => x.MaxDate, new DateTime(2030, 5, 20, 12, 0, 0)).Add(x => x.HoursNotAvailable, [12])
            .Add(x => x.ValueChanged, v => value = v)));
        cut.Find(".evnobex-datetime-selector-input").Click();

        // Days 9 and 21 fall outside the date limits and are disabled. Day 20, the MaxDate day,
        // can still be chosen.
        Assert.True(Day(cut, 9).HasAttribute("disabled"));
        Assert.True(Day(cut, 21).HasAttribute("disabled"));
        Assert.False(Day(cut, 20).HasAttribute("disabled"));

        // Day 10 with the kept 09:00 would fall before MinDate's 14:30, so the value is raised to
        // exactly MinDate.
        Day(cut, 10).Click();
        Assert.Equal(new DateTime(2030, 5, 10, 14, 30, 0), value);
        // Clamped to 12:00, a blocked hour: the snap goes back to 11, not on past MaxDate.
        Day(cut, 20).Click();
        Assert.Equal(new DateTime(2030, 5, 20, 11, 0, 0), value);
    }

    [Fact]
    public void DateTimeSelector_header_switches_between_day_month_and_decade_views()
    {
        // The header title cycles from the day view (May 2030) to the month view (2030) to the
        // decade view (2030 – 2039, with thin spaces around the en dash).
        var cut = Render<EvnobexRoot>(p => p.AddChildContent<EvnobexDateTimeSelector>(c => c
            .Add(x => x.Value, new DateTime(2030, 5, 15))));
        cut.Find(".evnobex-datetime-selector-input").Click();
        Assert.Equal("May 2030", Title(cut));

        cut.Find(".evnobex-datetime-selector-header-title").Click();
        Assert.Equal("2030", Title(cut));
        cut.Find(".evnobex-datetime-selector-header-title").Click();
        Assert.Equal("2030\u2009–\u20092039", Title(cut));

        // A year cell leads back to that year's month view, and a month cell to its day view. The
        // day view has 42 day buttons, six rows of seven including days from the neighbouring
        // months.
        Cell(cut, "2034").Click();
        Assert.Equal("2034", Title(cut));
        Cell(cut, "Aug").Click();
        Assert.Equal("August 2034", Title(cut));
        Assert.Equal(42, cut.FindAll(".evnobex-datetime-selector-day").Count);
    }

    [Fact]
    public void DateTimeSelector_Now_moves_a_blocked_hour_forward_and_Clear_empties()
    {
        // Only the hour two after now is allowed, so Now must move off the current hour. The % 24
        // wraps the hour, so at 23:00 it gives 1.
        var onlyHour = (DateTime.Now.Hour + 2) % 24;
        DateTime? value = null;
        var cut = Render<EvnobexRoot>(p => p.AddChildContent<EvnobexDateTimeSelector>(c => c
            .Add(x => x.MinHour, onlyHour).Add(x => x.MaxHour, onlyHour)
            .Add(x => x.ValueChanged, v => value = v)));

        cut.Find(".evnobex-datetime-selector-input").Click();
        // Now gives today's date at that hour and closes the popup.
        cut.Find(".evnobex-datetime-selector-now-btn").Click();
        Assert.Equal((DateTime.Today, onlyHour), (value!.Value.Date, value.Value.Hour));
        Assert.Empty(cut.FindAll(".evnobex-datetime-selector-popup"));

        cut.Find(".evnobex-datetime-selector-input").Click();
        // Clear sets the value to null.
        cut.Find(".evnobex-datetime-selector-clear-btn").Click();
        Assert.Null(value);
    }

    [Fact]
    public void DateSelector_picks_a_whole_day_within_Min_and_Max()
    {
        // The value carries 15:30, but the date selector keeps only the day, so choosing day 12
        // yields midnight.
        DateTime? value = new DateTime(2030, 5, 15, 15, 30, 0);
        var cut = Render<EvnobexRoot>(p => p.AddChildContent<EvnobexDateSelector>(c => c
            .Add(x => x.Value, value)
            .Add(x => x.Min, new DateTime(2030, 5, 8)).Add(x => x.Max, new DateTime(2030, 5, 25))
            .Add(x => x.ValueChanged, v => value = v)));

        var input = cut.Find(".evnobex-date-selector .evnobex-datetime-selector-input");
        // The input text is 5/15/2030, with no time part.
        Assert.Equal("5/15/2030", input.GetAttribute("value"));
        input.Click();
        // Days 7 and 26 lie just outside Min 8 May and Max 25 May.
        Assert.True(Day(cut, 7).HasAttribute("disabled"));
        Assert.True(Day(cut, 26).HasAttribute("disabled"));

        Day(cut, 12).Click();
        Assert.Equal(new DateTime(2030, 5, 12), value);
        Assert.Equal("5/12/2030", cut.Find(".evnobex-datetime-selector-input").GetAttribute("value"));
    }

    [Fact]
    public void DateSelector_shows_its_placeholder_Now_gives_today_and_Clear_empties()
    {
        DateTime? value = null;
        var cut = Render<EvnobexRoot>(p => p.AddChildContent<EvnobexDateSelector>(c => c
            .Add(x => x.ValueChanged, v => value = v)));
        Assert.Equal("Select a date...", cut.Find("input").GetAttribute("placeholder"));

        cut.Find("input").Click();
        cut.Find(".evnobex-datetime-selector-now-btn").Click();
        // Now gives today at midnight, with no time part.
        Assert.Equal(DateTime.Today, value);

        cut.Find("input").Click();
        cut.Find(".evnobex-datetime-selector-clear-btn").Click();
        Assert.Null(value);
    }

    [Fact]
    public void DateRangeSelector_start_and_end_limit_each_other()
    {
        DateTime? start = null, end = null;
        var cut = Render<EvnobexRoot>(p => p.AddChildContent<EvnobexDateRangeSelector>(c => c
            .Add(x => x.StartDateChanged, v => start = v)
            .Add(x => x.EndDateChanged, v => end = v)));
        // There are two inputs, start first, and each opens its own calendar.
        var inputs = cut.FindAll("input");
        Assert.Equal(("Start date", "End date"), (inputs[0].GetAttribute("placeholder"), inputs[1].GetAttribute("placeholder")));

        // The end is picked first, as day 20 of the current month, which is month.AddDays(19).
        inputs[1].Click();
        Day(cut, 20).Click();
        var month = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        Assert.Equal(month.AddDays(19), end);

        cut.FindAll("input")[0].Click();
        // With the end on the 20th, the start calendar disables the 21st.
        Assert.True(Day(cut, 21).HasAttribute("disabled"));
        Day(cut, 5).Click();
        Assert.Equal(month.AddDays(4), start);

        // Both popups are open now; the end calendar is the second one.
        Assert.True(Day(cut, 4, calendar: 1).HasAttribute("disabled"));
        // The start day itself, the 5th, stays selectable in the end calendar.
        Assert.False(Day(cut, 5, calendar: 1).HasAttribute("disabled"));
    }

    [Fact]
    public void TimeSelector_spinners_skip_blocked_hours_and_Clear_empties()
    {
        TimeSpan? value = null;
        // Trace with range 8 to 18 and hours 12 and 13 blocked. The first hour-up on an empty
        // value starts at 08:00.
        var cut = Render<EvnobexRoot>(p => p.AddChildContent<EvnobexTimeSelector>(c => c
            .Add(x => x.MinHour, 8).Add(x => x.MaxHour, 18).Add(x => x.HoursNotAvailable, NoonBlocked)
            .Add(x => x.ValueChanged, v => value = v)));
        Assert.Contains("Select a time...", cut.Markup);
        cut.Find(".evnobex-time-selector-input").Click();
        IElement HourUp() => cut.FindAll(".evnobex-time-selector-spin-btn")[0];

        HourUp().Click();
        Assert.Equal(new TimeSpan(8, 0, 0), value);
        // The second spin button moves from 08:00 to 18:00, the top of the range.
        cut.FindAll(".evnobex-time-selector-spin-btn")[1].Click();
        Assert.Equal(new TimeSpan(18, 0, 0), value);
        // Five hour-ups from 18 wrap to 8, then go 9, 10, 11, and skip 12 and 13 to reach 14.
        for (var i = 0; i < 5; i++)
            HourUp().Click();
        Assert.Equal(new TimeSpan(14, 0, 0), value);
        // The input shows the time as HH:mm in 24-hour form.
        Assert.Equal("14:00", cut.Find(".evnobex-time-selector-input").GetAttribute("value"));

        cut.Find(".evnobex-time-selector-clear-btn").Click();
        Assert.Null(value);
        // Clear also closes the popup.
        Assert.Empty(cut.FindAll(".evnobex-time-selector-popup"));
    }

    [Fact]
    public void TimeSelector_clamps_to_Min_and_Max_and_Now_moves_off_a_blocked_hour()
    {
        TimeSpan? value = new TimeSpan(17, 0, 0);
        var cut = Render<EvnobexTimeSelector>(c => c
            .Add(x => x.Value, value)
            .Add(x => x.Min, new TimeSpan(8, 30, 0)).Add(x => x.Max, new TimeSpan(17, 15, 0))
            .Add(x => x.ValueChanged, v => value = v));
        cut.Find(".evnobex-time-selector-input").Click();

        // An hour-up from 17:00 gives 18:00, which is clamped to Max 17:15.
        cut.FindAll(".evnobex-time-selector-spin-btn")[0].Click();
        Assert.Equal(new TimeSpan(17, 15, 0), value);
        // With 17 blocked, 18:15 clamps to 17:15 and moves back to 16:15, not on past Max.
        cut.Render(p => p.Add(x => x.HoursNotAvailable, [17]));
        cut.FindAll(".evnobex-time-selector-spin-btn")[0].Click();
        Assert.Equal(new TimeSpan(16, 15, 0), value);
        // Starting from 03:00, which is below Min, an hour-up is clamped up to Min, 08:30.
        cut.Render(p => p.Add(x => x.Value, new TimeSpan(3, 0, 0)));
        cut.Find(".evnobex-time-selector-input").Click();
        cut.Find(".evnobex-time-selector-input").Click();
        cut.FindAll(".evnobex-time-selector-spin-btn")[0].Click();
        Assert.Equal(new TimeSpan(8, 30, 0), value);

        var onlyHour = (DateTime.Now.Hour + 2) % 24;
        // Min, Max and the blocked hours are cleared, and MinHour = MaxHour = two hours after now.
        // Now then has to move to that single allowed hour.
        cut.Render(p => p.Add(x => x.Min, (TimeSpan?)null).Add(x => x.Max, (TimeSpan?)null).Add(x => x.HoursNotAvailable, null)
            .Add(x => x.MinHour, onlyHour).Add(x => x.MaxHour, onlyHour));
        cut.Find(".evnobex-time-selector-now-btn").Click();
        Assert.Equal(onlyHour, value!.Value.Hours);
    }
}
