using Evnobex.Entities;
using Microsoft.AspNetCore.Components;

namespace Evnobex.Components.Image;

/// <summary>
/// Shows one <see cref="EvnobexCarouselItem"/> at a time, with arrows, pagination dots and an
/// optional autoplay timer. Slides enter and leave with CSS animations.
/// </summary>
public partial class EvnobexCarousel : ComponentBase, IDisposable
{
    /// <summary>The EvnobexCarouselItem slides.</summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public string Width { get; set; } = "100%";

    [Parameter]
    public string Height { get; set; } = "400px";

    /// <summary>Advance to the next slide every AutoPlayInterval milliseconds.</summary>
    [Parameter]
    public bool AutoPlay { get; set; }

    [Parameter]
    public int AutoPlayInterval { get; set; } = 5000;

    /// <summary>Next on the last slide goes to the first, Previous on the first to the last.</summary>
    [Parameter]
    public bool Loop { get; set; } = true;

    [Parameter]
    public bool ShowArrows { get; set; } = true;

    [Parameter]
    public bool ShowPagination { get; set; } = true;

    /// <summary>Length of the slide animations in seconds.</summary>
    [Parameter]
    public double TransitionSpeed { get; set; } = 0.6;

    /// <summary>Autoplay waits while the pointer is over the carousel.</summary>
    [Parameter]
    public bool PauseOnHover { get; set; } = true;

    /// <summary>No border and no rounded corners.</summary>
    [Parameter]
    public bool Frameless { get; set; }

    /// <summary>Index of the shown slide; use with @bind-SelectedIndex.</summary>
    [Parameter]
    public int SelectedIndex { get; set; }

    [Parameter]
    public EventCallback<int> SelectedIndexChanged { get; set; }

    private readonly List<EvnobexCarouselItem> _items = new();
    private int _index;
    private int _selectedIndexParameter;
    private int _previous = -1;
    private bool _forward = true;
    private bool _hovering;
    private System.Threading.Timer? _timer;
    private bool _timerRunning;

    internal void AddItem(EvnobexCarouselItem item)
    {
        _items.Add(item);
        StateHasChanged();
    }

    /// <summary>
    /// A new SelectedIndex from the parent moves to that slide; the same value passed again (a
    /// parent that does not bind it) leaves the shown slide alone. AutoPlay starts or stops the
    /// timer.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (SelectedIndex != _selectedIndexParameter)
        {
            _selectedIndexParameter = SelectedIndex;
            if (SelectedIndex != _index)
                Move(SelectedIndex, SelectedIndex > _index);
        }

        if (AutoPlay && !_timerRunning)
        {
            var interval = Math.Max(1, AutoPlayInterval);
            _timer ??= new System.Threading.Timer(_ => InvokeAsync(OnTimerTick));
            _timer.Change(interval, interval);
            _timerRunning = true;
        }
        else if (!AutoPlay && _timerRunning)
        {
            _timer?.Change(Timeout.Infinite, Timeout.Infinite);
            _timerRunning = false;
        }
    }

    /// <summary>
    /// The timer skips its turn while hovered, when the shown slide (or else the carousel)
    /// pauses on hover.
    /// </summary>
    private async Task OnTimerTick()
    {
        if (_hovering && _index < _items.Count && (_items[_index].PauseOnHover ?? PauseOnHover))
            return;
        if (!Loop && _index >= _items.Count - 1)
            return;
        await GoTo(_index + 1);
        StateHasChanged();
    }

    private bool CanGoPrevious => Loop || _index > 0;
    private bool CanGoNext => Loop || _index < _items.Count - 1;

    private Task Previous() => GoTo(_index - 1);
    private Task Next() => GoTo(_index + 1);

    /// <summary>
    /// Moves to a slide by user action or timer and reports it through SelectedIndexChanged.
    /// Past either end it wraps when Loop is on and otherwise stays at the end.
    /// </summary>
    private async Task GoTo(int index)
    {
        if (_items.Count == 0)
            return;

        var target = Loop
            ? ((index % _items.Count) + _items.Count) % _items.Count
            : Math.Clamp(index, 0, _items.Count - 1);
        if (target == _index)
            return;

        // Going forward past the end wraps to 0 but still plays as forward.
        Move(target, index > _index);
        SelectedIndex = target;
        // A move restarts the autoplay wait, so the new slide gets its full interval.
        if (_timerRunning)
            _timer?.Change(Math.Max(1, AutoPlayInterval), Math.Max(1, AutoPlayInterval));
        await SelectedIndexChanged.InvokeAsync(target);
    }

    private void Move(int index, bool forward)
    {
        _forward = forward;
        _previous = _index;
        _index = index;
    }

    private Task SelectDot(int index) => GoTo(index);

    // ============================================================
    // Slide animations
    // ============================================================

    /// <summary>
    /// CSS class and inline style of a slide: the shown one plays its enter animation, the one
    /// just left its exit animation, the others stay hidden.
    /// </summary>
    private (string CssClass, string? Style) SlideState(int i)
    {
        var item = _items[i];
        if (i == _index && _previous >= 0)
            return ("active", Animation(EnterAnimation(item), item));
        if (i == _index)
            return ("active", null);
        if (i == _previous)
            return ("leaving", Animation(ExitAnimation(item), item));
        return ("", null);
    }

    /// <summary>
    /// Duration (ms) wins, then the slide's TransitionSpeed when it has its own effects, then the
    /// carousel's TransitionSpeed.
    /// </summary>
    private string Animation(string name, EvnobexCarouselItem item)
    {
        var seconds = item.Duration.HasValue ? item.Duration.Value / 1000.0
            : item.HasCustomEffects ? item.TransitionSpeed
            : TransitionSpeed;
        return FormattableString.Invariant($"animation: {name} {seconds}s ease both;");
    }

    /// <summary>
    /// The slide's first enter effect; without one it slides in from the side of travel. Effects
    /// with no plain CSS form fade.
    /// </summary>
    private string EnterAnimation(EvnobexCarouselItem item)
    {
        var effect = item.OnEnterEffects is { Count: > 0 } effects ? effects[0]
            : _forward ? EvnobexEffect.SlideInRight : EvnobexEffect.SlideInLeft;
        return effect switch
        {
            EvnobexEffect.SlideInLeft or EvnobexEffect.SlideInRight or EvnobexEffect.SlideInTop
                or EvnobexEffect.SlideInBottom or EvnobexEffect.ZoomIn or EvnobexEffect.ZoomOut
                => "evnobex-carousel-in-" + effect.ToString().ToLowerInvariant(),
            _ => "evnobex-carousel-in-fade"
        };
    }

    /// <summary>
    /// The slide's first exit effect; without one it slides out to the side it came from.
    /// Effects with no plain CSS form fade.
    /// </summary>
    private string ExitAnimation(EvnobexCarouselItem item)
    {
        var effect = item.OnExitEffects is { Count: > 0 } effects ? effects[0]
            : _forward ? EvnobexEffect.SlideOutLeft : EvnobexEffect.SlideOutRight;
        return effect switch
        {
            EvnobexEffect.SlideOutLeft or EvnobexEffect.SlideOutRight or EvnobexEffect.SlideOutTop
                or EvnobexEffect.SlideOutBottom or EvnobexEffect.ZoomIn or EvnobexEffect.ZoomOut
                => "evnobex-carousel-out-" + effect.ToString().ToLowerInvariant(),
            _ => "evnobex-carousel-out-fade"
        };
    }

    public void Dispose()
    {
        _timer?.Dispose();
    }
}
