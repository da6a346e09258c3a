/*
 * Renders a time picker that shows the bound TimeSpan in a read-only text box, or as a single icon
 * button in collapsed style, and opens a popup with hour and minute spinners, an optional AM/PM
 * toggle and Now/Clear buttons. Every spinner, wheel, toggle and footer action changes the private
 * hour and minute fields. Spinner, wheel and toggle actions then pass through UpdateTimeAndNotify,
 * which applies ClampTime, writes Value and raises ValueChanged and then OnTimeSelected. Now and
 * Clear set Value and raise the same two callbacks themselves, and they also close the popup.
 * Labels come from L, which asks the cascading culture state first, then the root component state,
 * and then falls back to English text. The CultureChanged subscription made in OnInitialized is
 * removed in Dispose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Evnobex.Components.Common;

namespace Evnobex.Components.Controls;

/// <summary>
/// Implements IDisposable so that the handler attached to the root state's CultureChanged event can
/// be detached when the component is removed.
/// </summary>
public class EvnobexTimeSelector : ComponentBase, IDisposable
{
    /// <summary>
    /// Two-way bound time of day. Null means no time is chosen; the text box then shows the
    /// placeholder.
    /// </summary>
    [Parameter] public TimeSpan? Value { get; set; }
    [Parameter] public EventCallback<TimeSpan?> ValueChanged { get; set; }
    /// <summary>
    /// Raised after ValueChanged each time a spinner, wheel, AM/PM, Now or Clear action changes the
    /// value, including Clear with null.
    /// </summary>
    [Parameter] public EventCallback<TimeSpan?> OnTimeSelected { get; set; }
    /// <summary>
    /// Second source for localized text and the only source of CultureChanged notifications. It may
    /// be null, in which case L skips it.
    /// </summary>
    [CascadingParameter] public EvnobexRootComponentBase? EvnobexAppState { get; set; }
    [CascadingParameter] public EvnobexCultureState? CultureState { get; set; }
    [Parameter] public string? Placeholder { get; set; }
    /// <summary>
    /// Custom DateTime format string used by DisplayText. The default 24-hour pattern ignores
    /// Use24HourFormat, which only affects the spinner.
    /// </summary>
    [Parameter] public string Format { get; set; } = "HH:mm";
    /// <summary>
    /// Inclusive lower bound enforced by ClampTime. A null bound does not constrain.
    /// </summary>
    [Parameter] public TimeSpan? Min { get; set; }
    /// <summary>
    /// Inclusive upper bound enforced by ClampTime. A null bound does not constrain.
    /// </summary>
    [Parameter] public TimeSpan? Max { get; set; }
    /// <summary>
    /// When true, TogglePopup and HandleInputKeyDown return at once, and the text box and buttons
    /// get the disabled attribute and class.
    /// </summary>
    [Parameter] public bool Disabled { get; set; }
    /// <summary>
    /// Hours moved per spinner step in FindNextAvailableHour. With a step of 2, going up from 22
    /// tries 0, then 2, and so on.
    /// </summary>
    [Parameter] public int HourStep { get; set; } = 1;
    /// <summary>
    /// Minutes moved per spinner step. The result wraps inside 0..59 and never carries into the
    /// hour.
    /// </summary>
    [Parameter] public int MinuteStep { get; set; } = 1;
    /// <summary>
    /// Chooses 00-23 spinner labels or 12-hour labels with an AM/PM button. The stored Value is
    /// always a 0-23 hour.
    /// </summary>
    [Parameter] public bool Use24HourFormat { get; set; } = true;
    /// <summary>
    /// Lowest hour, inclusive, that IsHourAvailable accepts. It is separate from Min, which bounds
    /// the full time.
    /// </summary>
    [Parameter] public int? MinHour { get; set; }
    /// <summary>
    /// Highest hour, inclusive, that IsHourAvailable accepts.
    /// </summary>
    [Parameter] public int? MaxHour { get; set; }
    /// <summary>
    /// Specific hours, 0-23, that the spinner skips and that ClampTime moves away from.
    /// </summary>
    [Parameter] public List<int>? HoursNotAvailable { get; set; }
    /// <summary>
    /// When false, BuildRenderTree emits only the style block, with no input, button or popup.
    /// </summary>
    [Parameter] public bool Enabled { get; set; } = true;
    /// <summary>
    /// Collapsed renders an icon-only button. Any other value renders the text box with a clock
    /// button.
    /// </summary>
    [Parameter] public EvnobexDateRenderStyle RenderStyle { get; set; }
    [Parameter] public string? IconCssClass { get; set; }
    [Parameter] public string CssClass { get; set; } = "";

    /// <summary>
    /// True while the popup is shown. It stops OnParametersSet from overwriting the spinner fields
    /// during editing.
    /// </summary>
    private bool _isOpen;

    /// <summary>
    /// Looks up a localized string by key. A null result from CultureState, or a missing
    /// CultureState, falls through to EvnobexAppState, and then to the fallback.
    /// </summary>
    private string L(string key, string fallback)
    {
        return CultureState?.T(key)
            ?? EvnobexAppState?.T(key)
            ?? fallback;
    }

    /// <summary>
    /// Explicit Placeholder wins; otherwise the localized default text is used.
    /// </summary>
    private string EffectivePlaceholder
    {
        get
        {
            return Placeholder ?? L("TimeSelector_Placeholder", "Select a time...");
        }
    }

    /// <summary>
    /// Text shown in the input and in the collapsed button's title; empty when Value is null.
    /// </summary>
    private string DisplayText
    {
        get
        {
            if (!Value.HasValue)
                return "";

            // The TimeSpan is added to today's date so that it can be formatted with DateTime
            // format strings. For example, 14:05 with "HH:mm" gives "14:05".
            var dt = DateTime.Today.Add(Value.Value);
            return dt.ToString(Format);
        }
    }

    // ===== Spinner selected values =====
    private bool _isAM = true;
    /// <summary>
    /// Spinner hour, always in 24-hour form 0..23, also when Use24HourFormat is false.
    /// </summary>
    private int _selectedHour;
    /// <summary>
    /// Spinner minute, 0..59.
    /// </summary>
    private int _selectedMinute;

    /// <summary>
    /// Hour label in the spinner's centre. In 12-hour mode the hour is taken modulo 12 and 0 is
    /// shown as 12, so 0 shows "12", 13 shows "01" and 12 shows "12".
    /// </summary>
    private string HourDisplayText
    {
        get
        {
            if (Use24HourFormat)
            {
                return _selectedHour.ToString("D2");
            }
            else
            {
                int h = _selectedHour % 12;
                if (h == 0) h = 12;
                return h.ToString("D2");
            }
        }
    }

    private string MinuteDisplayText => _selectedMinute.ToString("D2");

    /// <summary>
    /// Faint label above the hour value. It previews the hour DecrementHour would pick, before the
    /// Min/Max clamp, or shows "--" when no hour is available.
    /// </summary>
    private string PrevHourDisplayText
    {
        get
        {
            int? prev = FindNextAvailableHour(_selectedHour, -1);
            if (!prev.HasValue) return "--";
            int h = prev.Value;
            if (!Use24HourFormat)
            {
                h = h % 12;
                if (h == 0) h = 12;
                return h.ToString("D2");
            }
            return h.ToString("D2");
        }
    }

    /// <summary>
    /// Faint label below the hour value. It previews the hour IncrementHour would pick, with the
    /// same 12-hour conversion as HourDisplayText.
    /// </summary>
    private string NextHourDisplayText
    {
        get
        {
            int? next = FindNextAvailableHour(_selectedHour, 1);
            if (!next.HasValue) return "--";
            int h = next.Value;
            if (!Use24HourFormat)
            {
                h = h % 12;
                if (h == 0) h = 12;
                return h.ToString("D2");
            }
            return h.ToString("D2");
        }
    }

    /// <summary>
    /// Preview of DecrementMinute's result. Adding 60 before the modulo keeps it non-negative; from
    /// 00 with step 15 it shows 45.
    /// </summary>
    private string PrevMinuteDisplayText => ((_selectedMinute - MinuteStep + 60) % 60).ToString("D2");

    /// <summary>
    /// Preview of IncrementMinute's result, wrapping past 59. From 50 with step 15 it shows 05.
    /// </summary>
    private string NextMinuteDisplayText => ((_selectedMinute + MinuteStep) % 60).ToString("D2");

    // ===== Lifecycle =====

    protected override void OnInitialized()
    {
        // Seeds the spinner from the incoming Value. With no value, the popup opens at 00:00 in
        // AM.
        if (Value.HasValue)
        {
            _selectedHour = Value.Value.Hours;
            _selectedMinute = Value.Value.Minutes;
            _isAM = Value.Value.Hours < 12;
        }
        else
        {
            _selectedHour = 0;
            _selectedMinute = 0;
            _isAM = true;
        }

        // The handler is detached in Dispose. The null check matters because the component can be
        // used without the root state.
        if (EvnobexAppState != null)
        {
            EvnobexAppState.CultureChanged += OnCultureChanged;
        }
    }

    /// <summary>
    /// InvokeAsync moves the re-render onto the component's dispatcher, so re-rendering works
    /// whichever thread raises the event.
    /// </summary>
    private void OnCultureChanged()
    {
        InvokeAsync(StateHasChanged);
    }

    protected override void OnParametersSet()
    {
        // Re-syncs from the parent only while the popup is closed, so a parent re-render cannot
        // move the spinner in mid-edit. A null Value leaves the spinner fields as they were.
        if (Value.HasValue && !_isOpen)
        {
            _selectedHour = Value.Value.Hours;
            _selectedMinute = Value.Value.Minutes;
            _isAM = Value.Value.Hours < 12;
        }
    }

    /// <summary>
    /// Shared by the input click, the icon button, the collapsed button and the Enter/Space keys.
    /// </summary>
    private void TogglePopup()
    {
        if (Disabled) return;
        _isOpen = !_isOpen;

        if (_isOpen)
        {
            // On opening, the spinner is reset to the current Value. If Value is null, the spinner
            // keeps its last positions, which are 00:00 after a Clear.
            if (Value.HasValue)
            {
                _selectedHour = Value.Value.Hours;
                _selectedMinute = Value.Value.Minutes;
                _isAM = Value.Value.Hours < 12;
            }
        }
    }

    private void ClosePopup()
    {
        _isOpen = false;
    }

    /// <summary>
    /// Keeps a candidate time within Min..Max and off unavailable hours. For example, with Min
    /// 08:00, Max 18:00 and hour 12 blocked, 12:30 becomes 13:30.
    /// </summary>
    private TimeSpan ClampTime(TimeSpan time)
    {
        if (Min.HasValue && time < Min.Value)
            time = Min.Value;

        if (Max.HasValue && time > Max.Value)
            time = Max.Value;

        // The blocked-hour shift runs after the Min/Max clamp and searches forward, or backward
        // where forward leaves Min..Max (past Max, or round midnight below Min). It keeps the
        // minutes and drops any seconds. If no hour in range is available, the time is returned
        // unchanged.
        if (!IsHourAvailable(time.Hours))
        {
            var minutes = time.Minutes;
            // Lifted comparisons with a null Min or Max are false, so a missing bound never
            // rejects a candidate. With Max 12:45 and 12:30 in a blocked hour 12, forward gives
            // 13:30, which is past Max, so backward gives 11:30.
            bool InRange(int? hour) => hour.HasValue && new TimeSpan(hour.Value, minutes, 0) is var t && !(t < Min) && !(t > Max);
            int? nextAvailable = FindNextAvailableHour(time.Hours, 1);
            if (!InRange(nextAvailable)) nextAvailable = FindNextAvailableHour(time.Hours, -1);
            if (InRange(nextAvailable))
                time = new TimeSpan(nextAvailable!.Value, time.Minutes, 0);
        }

        return time;
    }

    /// <summary>
    /// Hour-level availability check used by the spinner and by ClampTime. A blocked hour is
    /// rejected by MinHour, MaxHour or the HoursNotAvailable list, whichever applies.
    /// </summary>
    private bool IsHourAvailable(int hour)
    {
        if (MinHour.HasValue && hour < MinHour.Value)
            return false;

        if (MaxHour.HasValue && hour > MaxHour.Value)
            return false;

        if (HoursNotAvailable is not null && HoursNotAvailable.Contains(hour))
            return false;

        return true;
    }

    /// <summary>
    /// Steps from current by HourStep in the given direction (+1 or -1), wrapping around 24. It
    /// checks at most 24 candidates and returns null if none is available. The starting hour is
    /// only reached again after a full wrap.
    /// </summary>
    private int? FindNextAvailableHour(int current, int direction)
    {
        int candidate = current;
        for (int i = 0; i < 24; i++)
        {
            // C# % keeps the sign of the dividend, so the extra +24 and second modulo map -1 to
            // 23. Going up from 23 gives 0, and going down from 0 gives 23.
            candidate = ((candidate + direction * HourStep) % 24 + 24) % 24;
            if (IsHourAvailable(candidate))
                return candidate;
        }
        return null;
    }

    /// <summary>
    /// Used to disable the up arrow when no hour in that direction is available.
    /// </summary>
    private bool CanIncrementHour => FindNextAvailableHour(_selectedHour, 1).HasValue;
    /// <summary>
    /// Used to disable the down arrow.
    /// </summary>
    private bool CanDecrementHour => FindNextAvailableHour(_selectedHour, -1).HasValue;

    // ===== Time update =====

    private async Task UpdateTimeAndNotify()
    {
        // Seconds are always zero. The clamp result is written back into the spinner fields so
        // that the popup shows the value that was actually stored.
        var newTime = new TimeSpan(_selectedHour, _selectedMinute, 0);
        newTime = ClampTime(newTime);
        _selectedHour = newTime.Hours;
        _selectedMinute = newTime.Minutes;
        _isAM = _selectedHour < 12;

        // Value is set locally before the callbacks so that this component renders the new time
        // even if the parent does not rebind it.
        Value = newTime;
        await ValueChanged.InvokeAsync(Value);
        await OnTimeSelected.InvokeAsync(Value);
    }

    // ===== Spinner actions =====

    private async Task IncrementHour()
    {
        var next = FindNextAvailableHour(_selectedHour, 1);
        if (!next.HasValue) return;
        _selectedHour = next.Value;
        _isAM = _selectedHour < 12;
        await UpdateTimeAndNotify();
    }

    private async Task DecrementHour()
    {
        var prev = FindNextAvailableHour(_selectedHour, -1);
        if (!prev.HasValue) return;
        _selectedHour = prev.Value;
        _isAM = _selectedHour < 12;
        await UpdateTimeAndNotify();
    }

    /// <summary>
    /// Wraps 59 plus 1 to 00 without changing the hour. The up and down minute buttons are never
    /// disabled, unlike the hour buttons.
    /// </summary>
    private async Task IncrementMinute()
    {
        _selectedMinute = (_selectedMinute + MinuteStep) % 60;
        await UpdateTimeAndNotify();
    }

    private async Task DecrementMinute()
    {
        _selectedMinute = (_selectedMinute - MinuteStep + 60) % 60;
        await UpdateTimeAndNotify();
    }

    /// <summary>
    /// Flips AM/PM by moving the 24-hour value 12 hours: 15 becomes 3 when switching to AM, and 3
    /// becomes 15 when switching to PM. UpdateTimeAndNotify then clamps and recomputes _isAM, so
    /// the label follows any hour the clamp chooses.
    /// </summary>
    private async Task ToggleAmPm()
    {
        _isAM = !_isAM;
        if (_isAM && _selectedHour >= 12)
        {
            _selectedHour -= 12;
        }
        else if (!_isAM && _selectedHour < 12)
        {
            _selectedHour += 12;
        }
        await UpdateTimeAndNotify();
    }

    // ===== Footer actions =====

    private async Task SetNow()
    {
        var now = DateTime.Now;
        var time = new TimeSpan(now.Hour, now.Minute, 0);
        time = ClampTime(time);
        _selectedHour = time.Hours;
        _selectedMinute = time.Minutes;
        _isAM = _selectedHour < 12;

        Value = time;
        _isOpen = false;
        await ValueChanged.InvokeAsync(Value);
        await OnTimeSelected.InvokeAsync(Value);
    }

    /// <summary>
    /// Sets Value to null, resets the spinner to 00:00 AM and closes the popup. Both callbacks
    /// receive null.
    /// </summary>
    private async Task ClearTime()
    {
        Value = null;
        _selectedHour = 0;
        _selectedMinute = 0;
        _isAM = true;
        _isOpen = false;
        await ValueChanged.InvokeAsync(Value);
        await OnTimeSelected.InvokeAsync(Value);
    }

    // ===== Wheel events =====

    private async Task HandleHourWheel(WheelEventArgs e)
    {
        if (e.DeltaY > 0)
        {
            await DecrementHour();
        }
        else if (e.DeltaY < 0)
        {
            await IncrementHour();
        }
    }

    /// <summary>
    /// Same wheel mapping as the hour spinner, in MinuteStep increments.
    /// </summary>
    private async Task HandleMinuteWheel(WheelEventArgs e)
    {
        if (e.DeltaY > 0)
        {
            await DecrementMinute();
        }
        else if (e.DeltaY < 0)
        {
            await IncrementMinute();
        }
    }

    // ===== Keyboard events =====

    private void HandleInputKeyDown(KeyboardEventArgs e)
    {
        if (Disabled) return;

        switch (e.Key)
        {
            case "Enter":
            case " ":
                TogglePopup();
                break;
            case "Escape":
                if (_isOpen) ClosePopup();
                break;
        }
    }

    /// <summary>
    /// Lets Escape close the popup while focus is inside it; the popup's tabindex makes it
    /// focusable.
    /// </summary>
    private void HandlePopupKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Escape") ClosePopup();
    }

    /// <summary>
    /// Detaches the handler attached in OnInitialized, so the root state no longer calls into this
    /// removed component.
    /// </summary>
    public void Dispose()
    {
        if (EvnobexAppState != null)
        {
            EvnobexAppState.CultureChanged -= OnCultureChanged;
        }
    }

    // ===== Rendering =====

    private string DisabledClass => Disabled ? "disabled" : "";

    /// <summary>
    /// Sequence numbers are fixed literals, so the diff can match elements across renders; the gaps
    /// between them are harmless.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Enabled)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "evnobex-time-selector " + CssClass);

            // Icon-only button whose tooltip shows the chosen time, or the placeholder when none
            // is set.
            if (RenderStyle == EvnobexDateRenderStyle.Collapsed)
            {
                builder.OpenElement(2, "button");
                builder.AddAttribute(3, "class", "evnobex-time-selector-collapsed-btn " + DisabledClass);
                builder.AddAttribute(4, "type", "button");
                // A false bool value makes Blazor leave out the disabled attribute.
                builder.AddAttribute(5, "disabled", Disabled);
                builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TogglePopup));
                builder.AddAttribute(7, "title", string.IsNullOrEmpty(DisplayText) ? EffectivePlaceholder : DisplayText);
                if (!string.IsNullOrEmpty(IconCssClass))
                {
                    builder.OpenElement(8, "i");
                    builder.AddAttribute(9, "class", IconCssClass);
                    builder.CloseElement();
                }
                else
                {
                    builder.AddMarkupContent(10, ClockIconMarkup);
                }
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "evnobex-time-selector-input-wrapper");

                builder.OpenElement(13, "input");
                builder.AddAttribute(14, "type", "text");
                builder.AddAttribute(15, "class", "evnobex-time-selector-input " + DisabledClass);
                // The box is read-only, so a time can only be entered through the popup.
                builder.AddAttribute(16, "readonly");
                builder.AddAttribute(17, "value", DisplayText);
                builder.AddAttribute(18, "placeholder", EffectivePlaceholder);
                builder.AddAttribute(19, "disabled", Disabled);
                builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TogglePopup));
                builder.AddAttribute(21, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleInputKeyDown));
                builder.CloseElement();

                builder.OpenElement(23, "button");
                builder.AddAttribute(24, "class", "evnobex-time-selector-icon-btn " + DisabledClass);
                builder.AddAttribute(25, "type", "button");
                builder.AddAttribute(26, "disabled", Disabled);
                builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TogglePopup));
                // Kept out of the tab order because the text box already handles keyboard opening.
                builder.AddAttribute(28, "tabindex", "-1");
                builder.AddAttribute(29, "aria-label", L("TimeSelector_OpenTimePicker", "Open time picker"));
                if (!string.IsNullOrEmpty(IconCssClass))
                {
                    builder.OpenElement(30, "i");
                    builder.AddAttribute(31, "class", IconCssClass);
                    builder.CloseElement();
                }
                else
                {
                    builder.AddMarkupContent(32, ClockIconMarkup);
                }
                builder.CloseElement();

                builder.CloseElement();
            }

            // The popup and its backdrop exist in the DOM only while the popup is open.
            if (_isOpen)
            {
                // A fixed, full-viewport layer below the popup (z-index 1000 against 1001), so a
                // click anywhere outside the popup closes it.
                builder.OpenElement(33, "div");
                builder.AddAttribute(34, "class", "evnobex-time-selector-backdrop");
                builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePopup));
                builder.CloseElement();

                builder.OpenElement(37, "div");
                builder.AddAttribute(38, "class", "evnobex-time-selector-popup");
                // Clicks inside the popup do not bubble up to ancestor handlers.
                builder.AddEventStopPropagationAttribute(39, "onclick", true);
                builder.AddAttribute(40, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandlePopupKeyDown));
                builder.AddAttribute(41, "tabindex", "0");

                builder.OpenElement(42, "div");
                builder.AddAttribute(43, "class", "evnobex-time-selector-spinners");

                // Hour spinner
                builder.OpenElement(44, "div");
                builder.AddAttribute(45, "class", "evnobex-time-selector-spinner");
                builder.AddAttribute(46, "onwheel", EventCallback.Factory.Create<WheelEventArgs>(this, HandleHourWheel));
                // Stops the wheel from scrolling the page while it is turning the hour spinner.
                builder.AddEventPreventDefaultAttribute(47, "onwheel", true);

                builder.OpenElement(48, "button");
                builder.AddAttribute(49, "type", "button");
                builder.AddAttribute(50, "class", "evnobex-time-selector-spin-btn");
                builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, IncrementHour));
                // Disabled when FindNextAvailableHour finds no hour in that direction, for example
                // when every hour is blocked.
                builder.AddAttribute(52, "disabled", !CanIncrementHour);
                builder.AddAttribute(53, "aria-label", L("TimeSelector_IncreaseHour", "Increase hour"));
                builder.AddMarkupContent(54, ChevronUpMarkup);
                builder.CloseElement();

                builder.OpenElement(56, "div");
                builder.AddAttribute(57, "class", "evnobex-time-selector-spin-value-wrapper");
                builder.OpenElement(58, "span");
                builder.AddAttribute(59, "class", "evnobex-time-selector-spin-ghost evnobex-time-selector-spin-ghost-prev");
                builder.AddContent(60, PrevHourDisplayText);
                builder.CloseElement();
                builder.OpenElement(62, "span");
                builder.AddAttribute(63, "class", "evnobex-time-selector-spin-value");
                builder.AddContent(64, HourDisplayText);
                builder.CloseElement();
                builder.OpenElement(66, "span");
                builder.AddAttribute(67, "class", "evnobex-time-selector-spin-ghost evnobex-time-selector-spin-ghost-next");
                builder.AddContent(68, NextHourDisplayText);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(70, "button");
                builder.AddAttribute(71, "type", "button");
                builder.AddAttribute(72, "class", "evnobex-time-selector-spin-btn");
                builder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DecrementHour));
                builder.AddAttribute(74, "disabled", !CanDecrementHour);
                builder.AddAttribute(75, "aria-label", L("TimeSelector_DecreaseHour", "Decrease hour"));
                builder.AddMarkupContent(76, ChevronDownMarkup);
                builder.CloseElement();

                builder.CloseElement();

                // Static colon between the two spinners.
                builder.AddMarkupContent(78, "<span class=\"evnobex-time-selector-time-separator\">:</span>");

                // Minute spinner
                builder.OpenElement(79, "div");
                builder.AddAttribute(80, "class", "evnobex-time-selector-spinner");
                builder.AddAttribute(81, "onwheel", EventCallback.Factory.Create<WheelEventArgs>(this, HandleMinuteWheel));
                // Prevents page scroll while the wheel turns the minute spinner.
                builder.AddEventPreventDefaultAttribute(82, "onwheel", true);

                builder.OpenElement(83, "button");
                builder.AddAttribute(84, "type", "button");
                builder.AddAttribute(85, "class", "evnobex-time-selector-spin-btn");
                builder.AddAttribute(86, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, IncrementMinute));
                builder.AddAttribute(87, "aria-label", L("TimeSelector_IncreaseMinute", "Increase minute"));
                builder.AddMarkupContent(88, ChevronUpMarkup);
                builder.CloseElement();

                builder.OpenElement(90, "div");
                builder.AddAttribute(91, "class", "evnobex-time-selector-spin-value-wrapper");
                builder.OpenElement(92, "span");
                builder.AddAttribute(93, "class", "evnobex-time-selector-spin-ghost evnobex-time-selector-spin-ghost-prev");
                builder.AddContent(94, PrevMinuteDisplayText);
                builder.CloseElement();
                builder.OpenElement(96, "span");
                builder.AddAttribute(97, "class", "evnobex-time-selector-spin-value");
                builder.AddContent(98, MinuteDisplayText);
                builder.CloseElement();
                builder.OpenElement(100, "span");
                builder.AddAttribute(101, "class", "evnobex-time-selector-spin-ghost evnobex-time-selector-spin-ghost-next");
                builder.AddContent(102, NextMinuteDisplayText);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(104, "button");
                builder.AddAttribute(105, "type", "button");
                builder.AddAttribute(106, "class", "evnobex-time-selector-spin-btn");
                builder.AddAttribute(107, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DecrementMinute));
                builder.AddAttribute(108, "aria-label", L("TimeSelector_DecreaseMinute", "Decrease minute"));
                builder.AddMarkupContent(109, ChevronDownMarkup);
                builder.CloseElement();

                builder.CloseElement();

                // The AM/PM button appears only in 12-hour mode, and its label comes from _isAM.
                if (!Use24HourFormat)
                {
                    builder.OpenElement(110, "button");
                    builder.AddAttribute(111, "type", "button");
                    builder.AddAttribute(112, "class", "evnobex-time-selector-ampm-btn");
                    builder.AddAttribute(113, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleAmPm));
                    builder.AddContent(114, _isAM ? L("TimeSelector_AM", "AM") : L("TimeSelector_PM", "PM"));
                    builder.CloseElement();
                }

                builder.CloseElement();

                // Footer
                builder.OpenElement(116, "div");
                builder.AddAttribute(117, "class", "evnobex-time-selector-footer");

                builder.OpenElement(118, "button");
                builder.AddAttribute(119, "type", "button");
                builder.AddAttribute(120, "class", "evnobex-time-selector-now-btn");
                builder.AddAttribute(121, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SetNow));
                builder.AddContent(122, L("Now", "Now"));
                builder.CloseElement();

                builder.OpenElement(124, "button");
                builder.AddAttribute(125, "type", "button");
                builder.AddAttribute(126, "class", "evnobex-time-selector-clear-btn");
                builder.AddAttribute(127, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearTime));
                builder.AddContent(128, L("Clear", "Clear"));
                builder.CloseElement();

                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        // The style block is emitted by every instance and even when Enabled is false, so the
        // classes remain defined on the page.
        builder.AddMarkupContent(129, StyleMarkup);
    }

    /// <summary>
    /// Inline clock icon used when IconCssClass is empty.
    /// </summary>
    private const string ClockIconMarkup =
        "<svg class=\"evnobex-time-selector-icon\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\">" +
        "<circle cx=\"12\" cy=\"12\" r=\"10\"></circle>\n<polyline points=\"12 6 12 12 16 14\"></polyline></svg>";

    private const string ChevronUpMarkup =
        "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" width=\"12\" height=\"12\">" +
        "<polyline points=\"17 14 12 9 7 14\"></polyline></svg>";

    private const string ChevronDownMarkup =
        "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" width=\"12\" height=\"12\">" +
        "<polyline points=\"7 10 12 15 17 10\"></polyline></svg>";

    /// <summary>
    /// Component styles. Colors, radii and speeds read --evnobex-* custom properties with built-in
    /// fallbacks, and the ghost previews appear only while a spinner is hovered.
    /// </summary>
    private const string StyleMarkup = """
        <style>
            /* ===== Root container ===== */
            .evnobex-time-selector {
                position: relative;
                display: inline-block;
                font-family: inherit;
                font-size: var(--evnobex-font-size-md, 0.9rem);
            }

            /* ===== Input wrapper ===== */
            .evnobex-time-selector-input-wrapper {
                display: flex;
                align-items: center;
                border: 1px solid var(--evnobex-color-border, #ced4da);
                border-radius: var(--evnobex-border-radius, 6px);
                background-color: var(--evnobex-color-bg, #fff);
                transition: border-color var(--evnobex-transition-speed, 0.15s) ease-in-out, box-shadow var(--evnobex-transition-speed, 0.15s) ease-in-out;
                overflow: hidden;
            }

            .evnobex-time-selector-input-wrapper:focus-within {
                border-color: var(--evnobex-color-border-focus, #86b7fe);
                box-shadow: 0 0 0 0.2rem var(--evnobex-focus-shadow, rgba(0, 123, 255, 0.25));
            }

            .evnobex-time-selector-input {
                flex: 1;
                border: none;
                outline: none;
                padding: var(--evnobex-padding-y, 0.5rem) var(--evnobex-padding-x, 0.75rem);
                font-size: inherit;
                font-family: inherit;
                background: transparent;
                color: var(--evnobex-color-text, #212529);
                cursor: pointer;
                min-width: 7ch;
            }

            .evnobex-time-selector-input::placeholder {
                color: var(--evnobex-color-text-muted, #6c757d);
            }

            .evnobex-time-selector-input.disabled {
                cursor: not-allowed;
                opacity: 0.65;
                background-color: var(--evnobex-color-disabled-bg, #e9ecef);
            }

            /* ===== Clock icon button ===== */
            .evnobex-time-selector-icon-btn {
                display: flex;
                align-items: center;
                justify-content: center;
                border: none;
                background: transparent;
                padding: var(--evnobex-padding-y, 0.5rem) 0.6rem;
                cursor: pointer;
                color: var(--evnobex-color-text-muted, #6c757d);
                transition: color var(--evnobex-transition-speed, 0.15s) ease-in-out;
            }

            .evnobex-time-selector-icon-btn:hover:not(.disabled) {
                color: var(--evnobex-color-primary, #0d6efd);
            }

            .evnobex-time-selector-icon-btn.disabled {
                cursor: not-allowed;
                opacity: 0.65;
            }

            .evnobex-time-selector-icon {
                width: 18px;
                height: 18px;
            }

            /* ===== Backdrop (click-outside-to-close) ===== */
            .evnobex-time-selector-backdrop {
                position: fixed;
                top: 0;
                left: 0;
                right: 0;
                bottom: 0;
                z-index: 1000;
            }

            /* ===== Popup ===== */
            .evnobex-time-selector-popup {
                position: absolute;
                top: calc(100% + 4px);
                left: 0;
                z-index: 1001;
                background-color: var(--evnobex-color-bg, #fff);
                border: 1px solid var(--evnobex-color-border, #dee2e6);
                border-radius: var(--evnobex-border-radius, 8px);
                box-shadow: var(--evnobex-shadow-popup, 0 4px 16px rgba(0, 0, 0, 0.12), 0 2px 4px rgba(0, 0, 0, 0.08));
                padding: 0.75rem;
                min-width: 160px;
                animation: evnobex-time-selector-fade-in var(--evnobex-transition-speed, 0.15s) ease-out;
                outline: none;
            }

            @keyframes evnobex-time-selector-fade-in {
                from {
                    opacity: 0;
                    transform: translateY(-4px);
                }
                to {
                    opacity: 1;
                    transform: translateY(0);
                }
            }

            /* ===== Spinners container ===== */
            .evnobex-time-selector-spinners {
                display: flex;
                align-items: center;
                justify-content: center;
                gap: 0.25rem;
            }

            .evnobex-time-selector-spinner {
                display: flex;
                flex-direction: column;
                align-items: center;
                gap: 2px;
            }

            .evnobex-time-selector-spin-btn {
                display: flex;
                align-items: center;
                justify-content: center;
                width: 28px;
                height: 28px;
                border: none;
                border-radius: 50%;
                background-color: transparent;
                color: var(--evnobex-color-text-muted, #adb5bd);
                cursor: pointer;
                transition: all 0.2s cubic-bezier(0.4, 0, 0.2, 1);
                padding: 0;
            }

            .evnobex-time-selector-spin-btn:hover {
                background-color: var(--evnobex-color-primary, #0d6efd);
                color: #fff;
                transform: scale(1.15);
                box-shadow: 0 2px 8px rgba(13, 110, 253, 0.35);
            }

            .evnobex-time-selector-spin-btn:active {
                transform: scale(0.92);
                box-shadow: none;
            }

            .evnobex-time-selector-spin-value-wrapper {
                position: relative;
                display: flex;
                align-items: center;
                justify-content: center;
            }

            .evnobex-time-selector-spin-value {
                display: flex;
                align-items: center;
                justify-content: center;
                width: 32px;
                height: 32px;
                font-size: 1rem;
                font-weight: 600;
                color: var(--evnobex-color-text, #212529);
                user-select: none;
                background-color: var(--evnobex-color-bg, #fff);
                border: 1px solid var(--evnobex-color-border, #dee2e6);
                border-radius: var(--evnobex-border-radius, 4px);
            }

            .evnobex-time-selector-spin-ghost {
                position: absolute;
                left: 0;
                right: 0;
                text-align: center;
                font-size: 0.7rem;
                font-weight: 500;
                color: var(--evnobex-color-text-muted, #495057);
                opacity: 0;
                transition: opacity var(--evnobex-transition-speed, 0.15s) ease-in-out;
                pointer-events: none;
                user-select: none;
            }

            .evnobex-time-selector-spin-ghost-prev {
                bottom: 100%;
                padding-bottom: 1px;
            }

            .evnobex-time-selector-spin-ghost-next {
                top: 100%;
                padding-top: 1px;
            }

            .evnobex-time-selector-spinner:hover .evnobex-time-selector-spin-ghost {
                opacity: 0.4;
            }

            .evnobex-time-selector-time-separator {
                font-size: 1.1rem;
                font-weight: 700;
                color: var(--evnobex-color-text-muted, #495057);
                user-select: none;
                padding: 0 0.1rem;
                align-self: center;
            }

            .evnobex-time-selector-ampm-btn {
                display: flex;
                align-items: center;
                justify-content: center;
                min-width: 40px;
                height: 32px;
                border: 1px solid var(--evnobex-color-border, #dee2e6);
                border-radius: var(--evnobex-border-radius, 4px);
                background-color: var(--evnobex-color-bg-light, #f8f9fa);
                color: var(--evnobex-color-text-muted, #495057);
                font-size: var(--evnobex-font-size-sm, 0.8rem);
                font-weight: 600;
                cursor: pointer;
                transition: background-color 0.1s ease-in-out, color 0.1s ease-in-out, border-color 0.1s ease-in-out;
                margin-left: 0.25rem;
                align-self: center;
            }

            .evnobex-time-selector-ampm-btn:hover {
                background-color: var(--evnobex-color-disabled-bg, #e9ecef);
                color: var(--evnobex-color-primary, #0d6efd);
                border-color: var(--evnobex-color-border-focus, #86b7fe);
            }

            /* ===== Footer ===== */
            .evnobex-time-selector-footer {
                display: flex;
                align-items: center;
                justify-content: center;
                gap: 0.5rem;
                margin-top: 0.5rem;
                padding-top: 0.5rem;
                border-top: 1px solid var(--evnobex-color-border, #eee);
            }

            .evnobex-time-selector-now-btn,
            .evnobex-time-selector-clear-btn {
                border: none;
                background: transparent;
                font-size: var(--evnobex-font-size-sm, 0.8rem);
                font-weight: 500;
                cursor: pointer;
                padding: 0.25rem 0.75rem;
                border-radius: var(--evnobex-border-radius, 4px);
                transition: background-color 0.1s ease-in-out, color 0.1s ease-in-out;
            }

            .evnobex-time-selector-now-btn {
                color: var(--evnobex-color-primary, #0d6efd);
            }

            .evnobex-time-selector-now-btn:hover {
                background-color: var(--evnobex-color-selected-bg, #e7f1ff);
            }

            .evnobex-time-selector-clear-btn {
                color: var(--evnobex-color-danger, #dc3545);
            }

            .evnobex-time-selector-clear-btn:hover {
                background-color: var(--evnobex-color-danger-bg, #fde8ea);
            }

            /* ===== Collapsed mode (icon-only button) ===== */
            .evnobex-time-selector-collapsed-btn {
                display: inline-flex;
                align-items: center;
                justify-content: center;
                width: 38px;
                height: 38px;
                border: 1px solid var(--evnobex-color-border, #ced4da);
                border-radius: var(--evnobex-border-radius, 6px);
                background-color: var(--evnobex-color-bg, #fff);
                cursor: pointer;
                color: var(--evnobex-color-text-muted, #6c757d);
                transition: border-color var(--evnobex-transition-speed, 0.15s) ease-in-out,
                            color var(--evnobex-transition-speed, 0.15s) ease-in-out,
                            box-shadow var(--evnobex-transition-speed, 0.15s) ease-in-out;
                padding: 0;
            }

            .evnobex-time-selector-collapsed-btn:hover:not(.disabled) {
                border-color: var(--evnobex-color-border-focus, #86b7fe);
                color: var(--evnobex-color-primary, #0d6efd);
                box-shadow: 0 0 0 0.2rem var(--evnobex-focus-shadow, rgba(0, 123, 255, 0.25));
            }

            .evnobex-time-selector-collapsed-btn.disabled {
                opacity: 0.65;
                cursor: not-allowed;
            }

            .evnobex-time-selector-collapsed-btn i {
                font-size: 1rem;
            }
        </style>
        """;
}
