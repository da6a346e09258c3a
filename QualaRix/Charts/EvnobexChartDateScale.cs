/*
 * Maps a DateTime domain linearly onto a numeric range and builds tick instants snapped to
 * calendar boundaries. The constructor puts the domain in ascending order, picks a tick unit and
 * step from the span length through SuggestUnit and NiceStep, then sets the label format and walks
 * forward from a floored start to fill the tick list. Map and Invert convert in both directions
 * using the domain's total seconds, and FormatTick renders labels with the invariant culture. All
 * state is set once in the constructor and has no setters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
namespace Evnobex.Components.Charts;
/// <summary>
/// Time-aware continuous scale (<see cref="DateTime"/> domain → linear range). Useful for sparklines,
/// CPU/memory charts, and any plot whose X axis is a wall-clock instant rather than a number.
/// </summary>
public sealed class EvnobexChartDateScale
{
    /// <summary>The earliest instant the scale must cover.</summary>
    public DateTime DomainMin { get; }
    /// <summary>The latest instant the scale must cover.</summary>
    public DateTime DomainMax { get; }
    /// <summary>Lower pixel value (typically <c>0</c>).</summary>
    public double RangeMin { get; }
    /// <summary>Upper pixel value.</summary>
    public double RangeMax { get; }
    /// <summary>The computed tick instants — pre-snapped to a human rhythm (every 15 minutes, every Sunday, etc.).</summary>
    public IReadOnlyList<DateTime> Ticks { get; }
    /// <summary>Default format string per the unit chosen for this range (e.g. <c>"yyyy"</c> for years, <c>"HH:mm"</c> for minutes).</summary>
    public string TickFormat { get; }
    /// <summary>The granularity selected to satisfy the requested tick count.</summary>
    public EvnobexChartDateTickUnit Unit { get; }

    public EvnobexChartDateScale(
        DateTime domainMin,
        DateTime domainMax,
        double rangeMin,
        double rangeMax,
        int targetTickCount = 6,
        string? tickFormat = null)
    {
        // Reversed bounds are swapped so the domain is ascending, which Map, Invert and
        // ComputeTicks all rely on.
        if (domainMin > domainMax) (domainMin, domainMax) = (domainMax, domainMin);

        DomainMin = domainMin;
        DomainMax = domainMax;
        RangeMin  = rangeMin;
        RangeMax  = rangeMax;

        (EvnobexChartDateTickUnit unit, int step) = SuggestUnit(domainMin, domainMax, Math.Max(2, targetTickCount));
        Unit = unit;
        // An explicit format wins over the unit default.
        TickFormat = tickFormat ?? DefaultFormatFor(unit);
        Ticks = ComputeTicks(domainMin, domainMax, unit, step);
    }

    /// <summary>Map a <see cref="DateTime"/> instant onto the range.</summary>
    public double Map(DateTime value)
    {
        // A zero-length domain would divide by zero here, so every value lands at the middle of
        // the range instead.
        if (DomainMax == DomainMin) return (RangeMin + RangeMax) / 2d;
        // Example: a domain of 00:00 to 01:00 and a value of 00:15 give t = 900 / 3600 = 0.25,
        // which maps to 100 on a 0 to 400 range. Values outside the domain give t outside 0..1 and
        // are not clamped.
        double t = (value - DomainMin).TotalSeconds / (DomainMax - DomainMin).TotalSeconds;
        return RangeMin + t * (RangeMax - RangeMin);
    }

    /// <summary>Inverse map — used for hover hit-testing.</summary>
    public DateTime Invert(double rangeValue)
    {
        // A zero-width range cannot be inverted, so the start of the domain is returned.
        if (RangeMax == RangeMin) return DomainMin;
        double t = (rangeValue - RangeMin) / (RangeMax - RangeMin);
        return DomainMin.AddSeconds(t * (DomainMax - DomainMin).TotalSeconds);
    }

    public string FormatTick(DateTime value) => value.ToString(TickFormat, CultureInfo.InvariantCulture);

    // --- internals ---------------------------------------------------------

    private static (EvnobexChartDateTickUnit Unit, int Step) SuggestUnit(DateTime min, DateTime max, int targetTicks)
    {
        TimeSpan span = max - min;
        double totalDays = span.TotalDays;

        // Thresholds are tested from coarsest to finest and the first match wins. Example: a
        // 30-day span fails the year test (1825 days) and the month test (90 days) but passes the
        // two-week test, so the unit is Week with a raw step of 30 / 7 / 6 ≈ 0.71, which NiceStep
        // turns into 1.
        if (totalDays >= 365 * 5)
        {
            double years = totalDays / 365.25;
            return (EvnobexChartDateTickUnit.Year, NiceStep(years / targetTicks));
        }
        if (totalDays >= 30 * 3)
        {
            double months = totalDays / 30.4375;
            return (EvnobexChartDateTickUnit.Month, NiceStep(months / targetTicks));
        }
        if (totalDays >= 7 * 2)
        {
            return (EvnobexChartDateTickUnit.Week, NiceStep(totalDays / 7 / targetTicks));
        }
        if (totalDays >= 2)
        {
            return (EvnobexChartDateTickUnit.Day, NiceStep(totalDays / targetTicks));
        }
        double hours = span.TotalHours;
        if (hours >= 2)
        {
            return (EvnobexChartDateTickUnit.Hour, NiceStep(hours / targetTicks));
        }
        double minutes = span.TotalMinutes;
        if (minutes >= 2)
        {
            return (EvnobexChartDateTickUnit.Minute, NiceStep(minutes / targetTicks));
        }
        return (EvnobexChartDateTickUnit.Second, NiceStep(span.TotalSeconds / targetTicks));
    }

    private static int NiceStep(double raw)
    {
        // Raw steps up to 30 round up to the next of 1, 2, 5, 10, 15 or 30. Above 30 the result is
        // the power of ten at or below the raw value, so 45 gives 10 and 250 gives 100.
        if (raw <= 1) return 1;
        if (raw <= 2) return 2;
        if (raw <= 5) return 5;
        if (raw <= 10) return 10;
        if (raw <= 15) return 15;
        if (raw <= 30) return 30;
        int exp = (int)Math.Floor(Math.Log10(raw));
        return (int)Math.Round(Math.Pow(10, exp));
    }

    private static List<DateTime> ComputeTicks(DateTime min, DateTime max, EvnobexChartDateTickUnit unit, int step)
    {
        var ticks = new List<DateTime>();
        // Starting from a floored instant aligns ticks to the calendar rhythm; any tick earlier
        // than min is skipped by the check below.
        DateTime cursor = FloorTo(min, unit, step);
        // The 200-tick cap bounds the loop when the step is small relative to the span.
        while (cursor <= max && ticks.Count < 200)
        {
            if (cursor >= min) ticks.Add(cursor);
            cursor = Add(cursor, unit, step);
        }
        return ticks;
    }

    private static DateTime FloorTo(DateTime v, EvnobexChartDateTickUnit unit, int step)
    {
        switch (unit)
        {
            case EvnobexChartDateTickUnit.Year:
                // Years snap down to a multiple of step, e.g. 2023 with step 5 gives 2020, with
                // year 1 as the floor because DateTime has no year 0.
                return new DateTime(Math.Max(1, (v.Year / step) * step), 1, 1, 0, 0, 0, v.Kind);
            case EvnobexChartDateTickUnit.Month:
                // Counting months from year zero lets the snap cross year boundaries. Example:
                // August 2024 with step 3 gives 24295, snapped to 24294, which decodes to July
                // 2024.
                int totalMonths = v.Year * 12 + (v.Month - 1);
                int snapped = (totalMonths / step) * step;
                return new DateTime(snapped / 12, (snapped % 12) + 1, 1, 0, 0, 0, v.Kind);
            case EvnobexChartDateTickUnit.Week:
                // Week and Day ignore step; Week backs up to the Sunday on or before the date,
                // since Sunday is DayOfWeek zero.
                int dow = (int)v.DayOfWeek;
                return new DateTime(v.Year, v.Month, v.Day, 0, 0, 0, v.Kind).AddDays(-dow);
            case EvnobexChartDateTickUnit.Day:
                return new DateTime(v.Year, v.Month, v.Day, 0, 0, 0, v.Kind);
            case EvnobexChartDateTickUnit.Hour:
                // Hours snap within the same day, e.g. 13:40 with step 5 gives 10:00. Every branch
                // keeps the input's Kind.
                return new DateTime(v.Year, v.Month, v.Day, (v.Hour / step) * step, 0, 0, v.Kind);
            case EvnobexChartDateTickUnit.Minute:
                return new DateTime(v.Year, v.Month, v.Day, v.Hour, (v.Minute / step) * step, 0, v.Kind);
            case EvnobexChartDateTickUnit.Second:
                return new DateTime(v.Year, v.Month, v.Day, v.Hour, v.Minute, (v.Second / step) * step, v.Kind);
            default:
                return v;
        }
    }

    private static DateTime Add(DateTime v, EvnobexChartDateTickUnit unit, int step) => unit switch
    {
        EvnobexChartDateTickUnit.Year  => v.AddYears(step),
        EvnobexChartDateTickUnit.Month => v.AddMonths(step),
        EvnobexChartDateTickUnit.Week  => v.AddDays(7 * step),
        EvnobexChartDateTickUnit.Day   => v.AddDays(step),
        EvnobexChartDateTickUnit.Hour  => v.AddHours(step),
        EvnobexChartDateTickUnit.Minute => v.AddMinutes(step),
        _ => v.AddSeconds(step),
    };

    private static string DefaultFormatFor(EvnobexChartDateTickUnit unit) => unit switch
    {
        EvnobexChartDateTickUnit.Year   => "yyyy",
        EvnobexChartDateTickUnit.Month  => "MMM yyyy",
        EvnobexChartDateTickUnit.Week   => "dd MMM",
        EvnobexChartDateTickUnit.Day    => "dd MMM",
        EvnobexChartDateTickUnit.Hour   => "HH:00",
        EvnobexChartDateTickUnit.Minute => "HH:mm",
        _ => "HH:mm:ss",
    };
}
