/*
 * A Blazor component that picks a nullable DateTime with a popup calendar and hour/minute
 * spinners, two-way bound through Value and ValueChanged. Its private view state (shown month,
 * focused day, drill-down level, selected hour and minute, AM flag) is seeded in OnInitialized,
 * resynced from Value in OnParametersSet while the popup is closed, and reseeded when TogglePopup
 * opens it. Date picks, spinner steps, the AM/PM toggle and Now build a candidate value, run it
 * through ClampDateTime when it breaks MinDate/MaxDate or lands on a blocked hour, then raise
 * ValueChanged and OnDateTimeSelected in that order. Culture and text come from FormatCulture,
 * then the cascading culture and app states, then the current culture; the CultureChanged
 * subscription made at init is removed in Dispose.
 */
using Evnobex.Components.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Evnobex.Components.Controls;

public partial class EvnobexDateTimeSelector : ComponentBase, IDisposable
{
    /// <summary>
    /// Also works as a sentinel: EffectiveFormat uses the culture's short date and time patterns
    /// whenever Format equals this exact string, whether it was left at the default or passed in
    /// explicitly.
    /// </summary>
    private const string DefaultFormat = "yyyy-MM-dd HH:mm";
    /// <summary>
    /// Drill-down levels of the calendar: DrillUp goes Days to Months to Years, while
    /// SelectYearView and SelectMonthView step back down.
    /// </summary>
    private enum CalendarView { Days, Months, Years }

    private bool _isOpen;
    /// <summary>
    /// Always the first day of a month: every assignment builds day 1 or shifts a day-1 date with
    /// AddMonths/AddYears, and CalendarDays depends on that.
    /// </summary>
    private DateTime _displayMonth;
    private DateTime _focusedDate;
    private CalendarView _calendarView;
    /// <summary>
    /// Kept in 0–23 even when the 12-hour display is used; _isAM is recomputed from it after each
    /// change except in ToggleAmPm, which changes the flag first and then moves the hour to match.
    /// </summary>
    private int _selectedHour;
    private int _selectedMinute;
    private bool _isAM = true;

    [Parameter] public DateTime? Value { get; set; }
    [Parameter] public EventCallback<DateTime?> ValueChanged { get; set; }
    [Parameter] public EventCallback<DateTime?> OnDateTimeSelected { get; set; }
    [Parameter] public string? Placeholder { get; set; }
    [Parameter] public DateTime? MinDate { get; set; }
    [Parameter] public DateTime? MaxDate { get; set; }
    [Parameter] public int? MinHour { get; set; }
    [Parameter] public int? MaxHour { get; set; }
    [Parameter] public List<int>? HoursNotAvailable { get; set; }
    [Parameter] public bool Enabled { get; set; } = true;
    [Parameter] public bool Disabled { get; set; }
    /// <summary>
    /// When set, OnParametersSet reopens the popup, ClosePopup does nothing, and SetNow and
    /// ClearDateTime leave it open.
    /// </summary>
    [Parameter] public bool ForceOpen { get; set; }
    [Parameter] public string Format { get; set; } = DefaultFormat;
    /// <summary>
    /// Step used by FindNextAvailableHour for each spinner move and for hour snapping.
    /// </summary>
    [Parameter] public int HourStep { get; set; } = 1;
    [Parameter] public int MinuteStep { get; set; } = 1;
    [Parameter] public bool Use24HourFormat { get; set; } = true;
    [Parameter] public EvnobexDateRenderStyle RenderStyle { get; set; }
    [Parameter] public string CssClass { get; set; } = "";
    [Parameter] public string? IconCssClass { get; set; }
    [Parameter] public DayOfWeek FirstDayOfWeek { get; set; } = DayOfWeek.Monday;

    [Parameter] public CultureInfo? FormatCulture { get; set; }

    [CascadingParameter] public EvnobexRootComponentBase? EvnobexAppState { get; set; }
    [CascadingParameter] public EvnobexCultureState? CultureState { get; set; }

    /// <summary>
    /// The first non-null source wins, so an explicit FormatCulture overrides both cascading
    /// states.
    /// </summary>
    private CultureInfo EffectiveCulture =>
        FormatCulture ?? CultureState?.GetCultureInfo() ?? EvnobexAppState?.GetCultureInfo() ?? CultureInfo.CurrentCulture;

    /// <summary>
    /// A null translation from one source falls through to the next, ending at the given English
    /// fallback.
    /// </summary>
    private string L(string key, string fallback)
        => CultureState?.T(key) ?? EvnobexAppState?.T(key) ?? fallback;

    private string EffectivePlaceholder => Placeholder ?? L("DateTimeSelector_Placeholder", "Select date and time...");

    protected override void OnInitialized()
    {
        if (Value.HasValue)
        {
            _displayMonth = new DateTime(Value.Value.Year, Value.Value.Month, 1);
            _focusedDate = Value.Value.Date;
            _selectedHour = Value.Value.Hour;
            _selectedMinute = Value.Value.Minute;
            _isAM = Value.Value.Hour < 12;
        }
        else
        {
            _displayMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            _focusedDate = DateTime.Today;
            _selectedHour = 0;
            _selectedMinute = 0;
            _isAM = true;
        }

        // The matching unsubscribe is in Dispose.
        if (EvnobexAppState != null)
            EvnobexAppState.CultureChanged += OnCultureChanged;
    }

    private void OnCultureChanged()
    {
        // InvokeAsync runs StateHasChanged on the renderer's dispatcher, so re-rendering works
        // whatever thread raises the event.
        InvokeAsync(StateHasChanged);
    }

    protected override void OnParametersSet()
    {
        if (ForceOpen)
        {
            _isOpen = true;
        }

        // Resyncs only while closed, so a parent re-render does not move the month or spinners the
        // user is working in; _focusedDate is not touched here.
        if (Value.HasValue && !_isOpen)
        {
            if (_displayMonth.Year != Value.Value.Year || _displayMonth.Month != Value.Value.Month)
            {
                _displayMonth = new DateTime(Value.Value.Year, Value.Value.Month, 1);
            }
            _selectedHour = Value.Value.Hour;
            _selectedMinute = Value.Value.Minute;
            _isAM = Value.Value.Hour < 12;
        }
    }

    private string EffectiveFormat
    {
        get
        {
            if (Format != DefaultFormat)
                return Format;
            return $"{EffectiveCulture.DateTimeFormat.ShortDatePattern} {EffectiveCulture.DateTimeFormat.ShortTimePattern}";
        }
    }

    /// <summary>
    /// A null Value renders as an empty string.
    /// </summary>
    private string DisplayText => Value?.ToString(EffectiveFormat, EffectiveCulture) ?? "";

    private string[] OrderedDayNames
    {
        get
        {
            var names = new string[7];
            for (var i = 0; i < 7; i++)
            {
                // Rotates the week to start at FirstDayOfWeek: with Monday (1), i = 0 gives Monday
                // and i = 6 gives (1 + 6) % 7 = 0, Sunday.
                var dow = (DayOfWeek)(((int)FirstDayOfWeek + i) % 7);
                names[i] = EffectiveCulture.DateTimeFormat.AbbreviatedDayNames[(int)dow];
            }
            return names;
        }
    }

    private string FormatMonthYear(DateTime month)
    {
        var name = EffectiveCulture.DateTimeFormat.MonthNames[month.Month - 1];
        // Upper-cases only the first character, so a culture that stores month names in lower case
        // still shows a capitalized header followed by the year.
        return $"{char.ToUpper(name[0])}{name[1..]} {month.Year}";
    }

    // --------------- Drill-down header ---------------
    private string HeaderTitle => _calendarView switch
    {
        CalendarView.Months => _displayMonth.Year.ToString(),
        CalendarView.Years => $"{(_displayMonth.Year / 10) * 10}\u2009–\u2009{(_displayMonth.Year / 10) * 10 + 9}",
        _ => FormatMonthYear(_displayMonth),
    };

    private string PreviousAriaLabel => _calendarView switch
    {
        CalendarView.Months => L("DateSelector_PreviousYear", "Previous year"),
        CalendarView.Years => L("DateSelector_PreviousDecade", "Previous decade"),
        _ => L("DateSelector_PreviousMonth", "Previous month"),
    };

    private string NextAriaLabel => _calendarView switch
    {
        CalendarView.Months => L("DateSelector_NextYear", "Next year"),
        CalendarView.Years => L("DateSelector_NextDecade", "Next decade"),
        _ => L("DateSelector_NextMonth", "Next month"),
    };

    /// <summary>
    /// No-op at Years, the top level.
    /// </summary>
    private void DrillUp()
    {
        if (_calendarView == CalendarView.Days)
            _calendarView = CalendarView.Months;
        else if (_calendarView == CalendarView.Months)
            _calendarView = CalendarView.Years;
    }

    private void SelectMonthView(int month)
    {
        _displayMonth = new DateTime(_displayMonth.Year, month, 1);
        _calendarView = CalendarView.Days;
    }

    private void SelectYearView(int year)
    {
        // Keeps the shown month; the day is 1, so the new date is valid in any year.
        _displayMonth = new DateTime(year, _displayMonth.Month, 1);
        _calendarView = CalendarView.Months;
    }

    private void NavigatePrevious()
    {
        switch (_calendarView)
        {
            case CalendarView.Days:
                PreviousMonth();
                break;
            case CalendarView.Months:
                _displayMonth = _displayMonth.AddYears(-1);
                break;
            case CalendarView.Years:
                // One page of the Years view is a decade, matching the header's range, for example
                // 2024 shows 2020–2029.
                _displayMonth = _displayMonth.AddYears(-10);
                break;
        }
    }

    private void NavigateNext()
    {
        switch (_calendarView)
        {
            case CalendarView.Days:
                NextMonth();
                break;
            case CalendarView.Months:
                _displayMonth = _displayMonth.AddYears(1);
                break;
            case CalendarView.Years:
                _displayMonth = _displayMonth.AddYears(10);
                break;
        }
    }

    private string ShortMonthName(int month)
    {
        var name = EffectiveCulture.DateTimeFormat.AbbreviatedMonthNames[month - 1];
        return $"{char.ToUpper(name[0])}{name[1..]}";
    }

    private List<DateTime> CalendarDays
    {
        get
        {
            var days = new List<DateTime>();
            var firstOfMonth = _displayMonth;
            // Count of leading days from the previous month. Example: the month starts on
            // Wednesday (3) with FirstDayOfWeek Monday (1): (3 − 1 + 7) % 7 = 2, so the grid
            // starts two days earlier. The +7 keeps the result non-negative when the month starts
            // on Sunday (0 − 1 + 7 = 6).
            var startDay = ((int)firstOfMonth.DayOfWeek - (int)FirstDayOfWeek + 7) % 7;
            var calendarStart = firstOfMonth.AddDays(-startDay);

            // 42 cells are six full weeks, enough for any month with its leading days; trailing
            // cells belong to the next month.
            for (var i = 0; i < 42; i++)
                days.Add(calendarStart.AddDays(i));

            return days;
        }
    }

    private string HourDisplayText
    {
        get
        {
            // In 12-hour mode 0 shows as 12 and 13 as 01.
            if (Use24HourFormat) return _selectedHour.ToString("D2");
            var h = _selectedHour % 12;
            if (h == 0) h = 12;
            return h.ToString("D2");
        }
    }

    private string MinuteDisplayText => _selectedMinute.ToString("D2");

    private string PrevHourDisplayText
    {
        get
        {
            // Shows the hour a decrement would move to, or "--" when the 24-step search finds no
            // available hour.
            var available = FindNextAvailableHour(_selectedHour, -1);
            if (available == null) return "--";
            var h = available.Value;
            if (!Use24HourFormat)
            {
                var display = h % 12;
                if (display == 0) display = 12;
                return display.ToString("D2");
            }
            return h.ToString("D2");
        }
    }

    private string NextHourDisplayText
    {
        get
        {
            var available = FindNextAvailableHour(_selectedHour, 1);
            if (available == null) return "--";
            var h = available.Value;
            if (!Use24HourFormat)
            {
                var display = h % 12;
                if (display == 0) display = 12;
                return display.ToString("D2");
            }
            return h.ToString("D2");
        }
    }

    /// <summary>
    /// Wraps below zero: minute 5 with step 15 gives (5 − 15 + 60) % 60 = 50.
    /// </summary>
    private string PrevMinuteDisplayText => ((_selectedMinute - MinuteStep + 60) % 60).ToString("D2");

    private string NextMinuteDisplayText => ((_selectedMinute + MinuteStep) % 60).ToString("D2");

    // --------------- Popup controls ---------------

    private void TogglePopup()
    {
        if (Disabled) return;

        // On opening, the view resets to Days; with no Value the spinners keep their previous hour
        // and minute.
        _isOpen = !_isOpen;
        if (_isOpen)
        {
            _calendarView = CalendarView.Days;

            if (Value.HasValue)
            {
                _focusedDate = Value.Value.Date;
                _displayMonth = new DateTime(Value.Value.Year, Value.Value.Month, 1);
                _selectedHour = Value.Value.Hour;
                _selectedMinute = Value.Value.Minute;
                _isAM = Value.Value.Hour < 12;
            }
            else
            {
                _focusedDate = DateTime.Today;
                _displayMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            }
        }
    }

    private void ClosePopup()
    {
        if (ForceOpen) return;
        _isOpen = false;
    }

    // --------------- Date selection ---------------

    private async Task SelectDate(DateTime date)
    {
        // Also guards the keyboard path, where the focused date can sit outside MinDate..MaxDate.
        if (IsDateDisabled(date)) return;

        _focusedDate = date.Date;
        // Combines the clicked day with the spinner time, so picking a new day keeps the chosen
        // hour and minute.
        var newValue = date.Date.AddHours(_selectedHour).AddMinutes(_selectedMinute);
        // On the MinDate or MaxDate day, the kept time of day can fall outside the full date-time
        // limit, and the kept hour can be a blocked one. When it does, the value is clamped and the
        // spinners are updated to match the stored time.
        if (IsDateTimeOutOfRange(newValue) || !IsHourAvailable(newValue.Hour))
        {
            newValue = ClampDateTime(newValue);
            _selectedHour = newValue.Hour;
            _selectedMinute = newValue.Minute;
            _isAM = newValue.Hour < 12;
        }

        // Set locally before the callbacks so the component shows the new value even before the
        // parent passes it back.
        Value = newValue;
        await ValueChanged.InvokeAsync(Value);
        await OnDateTimeSelected.InvokeAsync(Value);
    }

    // --------------- Time selection ---------------

    private async Task UpdateTimeAndNotify()
    {
        // Without a date, spinner moves change only the spinner state and raise no callbacks.
        if (!Value.HasValue) return;
        var newValue = Value.Value.Date.AddHours(_selectedHour).AddMinutes(_selectedMinute);
        // A blocked hour, such as one that AM/PM moved past MaxHour, is snapped as in SelectDate.
        if (IsDateTimeOutOfRange(newValue) || !IsHourAvailable(newValue.Hour))
        {
            newValue = ClampDateTime(newValue);
            _selectedHour = newValue.Hour;
            _selectedMinute = newValue.Minute;
            _isAM = newValue.Hour < 12;
        }
        Value = newValue;
        await ValueChanged.InvokeAsync(Value);
        await OnDateTimeSelected.InvokeAsync(Value);
    }

    // --------------- Month navigation ---------------

    private void PreviousMonth()
    {
        _displayMonth = _displayMonth.AddMonths(-1);
        // Clamps the focused day to the new month's length, so the 31st moving into a 30-day month
        // becomes the 30th.
        _focusedDate = new DateTime(_displayMonth.Year, _displayMonth.Month,
            Math.Min(_focusedDate.Day, DateTime.DaysInMonth(_displayMonth.Year, _displayMonth.Month)));
    }

    private void NextMonth()
    {
        _displayMonth = _displayMonth.AddMonths(1);
        _focusedDate = new DateTime(_displayMonth.Year, _displayMonth.Month,
            Math.Min(_focusedDate.Day, DateTime.DaysInMonth(_displayMonth.Year, _displayMonth.Month)));
    }

    // --------------- Date range validation ---------------

    private bool IsDateDisabled(DateTime date)
    {
        // Compares dates only, so the MinDate and MaxDate days stay selectable whatever their
        // time; the exact time is enforced by IsDateTimeOutOfRange and ClampDateTime.
        if (MinDate.HasValue && date.Date < MinDate.Value.Date) return true;
        if (MaxDate.HasValue && date.Date > MaxDate.Value.Date) return true;
        return false;
    }

    private bool IsDateTimeOutOfRange(DateTime dateTime)
    {
        if (MinDate.HasValue && dateTime < MinDate.Value) return true;
        if (MaxDate.HasValue && dateTime > MaxDate.Value) return true;
        return false;
    }

    private DateTime ClampDateTime(DateTime dateTime)
    {
        // Clamping to a limit takes its full time, including any seconds, which SelectDate and
        // UpdateTimeAndNotify keep in the stored value.
        if (MinDate.HasValue && dateTime < MinDate.Value) dateTime = MinDate.Value;
        if (MaxDate.HasValue && dateTime > MaxDate.Value) dateTime = MaxDate.Value;
        // Hour snapping runs after the range clamp and searches forward, or backward where forward
        // leaves MinDate..MaxDate (past MaxDate, or round midnight below MinDate). The minutes are
        // kept, and if no hour in range is available the time is left unchanged.
        if (!IsHourAvailable(dateTime.Hour))
        {
            var day = dateTime;
            // A candidate hour counts only if that hour, with the current minute, on the same
            // calendar day stays inside MinDate..MaxDate.
            bool InRange(int? hour) => hour != null && !IsDateTimeOutOfRange(day.Date.AddHours(hour.Value).AddMinutes(day.Minute));
            // Forward search can wrap past midnight onto the same day's earlier hours: with
            // MinHour 8, MaxHour 17, step 1 and no date limits, 18:30 searches 19, …, 23, 0, …, 8
            // and becomes 08:30 of the same day.
            var snapped = FindNextAvailableHour(dateTime.Hour, 1);
            if (!InRange(snapped)) snapped = FindNextAvailableHour(dateTime.Hour, -1);
            if (InRange(snapped))
                dateTime = dateTime.Date.AddHours(snapped!.Value).AddMinutes(dateTime.Minute);
        }
        return dateTime;
    }

    // --------------- Hour / minute availability ---------------

    private bool IsHourAvailable(int hour)
    {
        // MinHour and MaxHour are both inclusive bounds.
        if (MinHour.HasValue && hour < MinHour.Value) return false;
        if (MaxHour.HasValue && hour > MaxHour.Value) return false;
        if (HoursNotAvailable != null && HoursNotAvailable.Contains(hour)) return false;
        return true;
    }

    private int? FindNextAvailableHour(int current, int direction)
    {
        var h = current;
        for (var i = 0; i < 24; i++)
        {
            // The double modulo keeps negative sums in 0–23: hour 0 moving back by 1 gives (−1 %
            // 24 + 24) % 24 = 23. With step 1 the 24th step returns the starting hour itself, so a
            // lone available current hour is still found.
            h = ((h + direction * HourStep) % 24 + 24) % 24;
            if (IsHourAvailable(h)) return h;
        }
        return null;
    }

    /// <summary>
    /// Drives whether the increment button is usable: false only when no hour in the 24-step search
    /// is available.
    /// </summary>
    private bool CanIncrementHour => FindNextAvailableHour(_selectedHour, 1) != null;

    private bool CanDecrementHour => FindNextAvailableHour(_selectedHour, -1) != null;

    // --------------- Time spinner buttons ---------------

    private async Task IncrementHour()
    {
        var next = FindNextAvailableHour(_selectedHour, 1);
        if (next == null) return;
        _selectedHour = next.Value;
        // Keeps the AM flag consistent with the new 24-hour value before notifying.
        _isAM = _selectedHour < 12;
        await UpdateTimeAndNotify();
    }

    private async Task DecrementHour()
    {
        var next = FindNextAvailableHour(_selectedHour, -1);
        if (next == null) return;
        _selectedHour = next.Value;
        _isAM = _selectedHour < 12;
        await UpdateTimeAndNotify();
    }

    private async Task IncrementMinute()
    {
        // Minutes wrap without carrying into the hour: 55 plus a step of 10 gives 5 in the same
        // hour.
        _selectedMinute = (_selectedMinute + MinuteStep) % 60;
        await UpdateTimeAndNotify();
    }

    private async Task DecrementMinute()
    {
        _selectedMinute = (_selectedMinute - MinuteStep + 60) % 60;
        await UpdateTimeAndNotify();
    }

    private async Task ToggleAmPm()
    {
        _isAM = !_isAM;
        // Moves the hour across noon: 09 becomes 21 when switching to PM, and 21 becomes 09 when
        // switching to AM; UpdateTimeAndNotify then snaps it if that hour is blocked.
        if (_isAM && _selectedHour >= 12)
            _selectedHour -= 12;
        else if (!_isAM && _selectedHour < 12)
            _selectedHour += 12;
        await UpdateTimeAndNotify();
    }

    // --------------- Footer actions ---------------

    private async Task SetNow()
    {
        // Local time; the stored value drops seconds and sub-seconds in the constructor below,
        // including any that a clamp to MinDate or MaxDate brought in.
        var now = DateTime.Now;
        if (IsDateTimeOutOfRange(now) || !IsHourAvailable(now.Hour))
        {
            now = ClampDateTime(now);
        }
        _selectedHour = now.Hour;
        _selectedMinute = now.Minute;
        _isAM = now.Hour < 12;
        _focusedDate = now.Date;
        _displayMonth = new DateTime(now.Year, now.Month, 1);
        Value = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);
        if (!ForceOpen) _isOpen = false;
        await ValueChanged.InvokeAsync(Value);
        await OnDateTimeSelected.InvokeAsync(Value);
    }

    private async Task ClearDateTime()
    {
        // Only the value and spinners are reset; the shown month and focused day stay where they
        // were.
        Value = null;
        _selectedHour = 0;
        _selectedMinute = 0;
        _isAM = true;
        if (!ForceOpen) _isOpen = false;
        await ValueChanged.InvokeAsync(Value);
        await OnDateTimeSelected.InvokeAsync(Value);
    }

    // --------------- Scroll wheel ---------------

    private void HandleWheel(WheelEventArgs e)
    {
        // Scrolling down moves the calendar forward one month, year or decade depending on the
        // current view.
        if (e.DeltaY > 0) NavigateNext();
        else if (e.DeltaY < 0) NavigatePrevious();
    }

    private async Task HandleHourWheel(WheelEventArgs e)
    {
        // Here scrolling down lowers the hour, the opposite sense to the calendar wheel.
        if (e.DeltaY > 0) await DecrementHour();
        else if (e.DeltaY < 0) await IncrementHour();
    }

    private async Task HandleMinuteWheel(WheelEventArgs e)
    {
        if (e.DeltaY > 0) await DecrementMinute();
        else if (e.DeltaY < 0) await IncrementMinute();
    }

    // --------------- Keyboard navigation ---------------

    private void HandleInputKeyDown(KeyboardEventArgs e)
    {
        if (Disabled) return;
        switch (e.Key)
        {
            // Enter and Space both toggle, so they close an open popup as well as opening it.
            case "Enter":
            case " ":
                TogglePopup();
                break;
            case "Escape":
                if (_isOpen) ClosePopup();
                break;
        }
    }

    private async Task HandlePopupKeyDown(KeyboardEventArgs e)
    {
        switch (e.Key)
        {
            case "Escape":
                ClosePopup();
                break;
            // Arrow keys, Enter and Space work only in the Days view; other views ignore them.
            case "ArrowLeft" when _calendarView == CalendarView.Days:
                MoveFocusedDate(-1);
                break;
            case "ArrowRight" when _calendarView == CalendarView.Days:
                MoveFocusedDate(1);
                break;
            case "ArrowUp" when _calendarView == CalendarView.Days:
                MoveFocusedDate(-7);
                break;
            case "ArrowDown" when _calendarView == CalendarView.Days:
                MoveFocusedDate(7);
                break;
            case "Enter" when _calendarView == CalendarView.Days:
            case " " when _calendarView == CalendarView.Days:
                if (!IsDateDisabled(_focusedDate))
                    await SelectDate(_focusedDate);
                break;
        }
    }

    private void MoveFocusedDate(int days)
    {
        var newDate = _focusedDate.AddDays(days);
        // Keeps the grid on the month that holds the moved focus; focus may land outside
        // MinDate..MaxDate, where Enter is then ignored.
        if (newDate.Month != _displayMonth.Month || newDate.Year != _displayMonth.Year)
            _displayMonth = new DateTime(newDate.Year, newDate.Month, 1);
        _focusedDate = newDate;
    }

    public void Dispose()
    {
        // Removes the handler added in OnInitialized so the app state no longer refers to this
        // component.
        if (EvnobexAppState != null)
            EvnobexAppState.CultureChanged -= OnCultureChanged;
    }
}
