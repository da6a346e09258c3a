using Evnobex.Entities;
using Microsoft.AspNetCore.Components;

namespace Evnobex.Components.Image;

/// <summary>
/// Child slide inside a <see cref="EvnobexCarousel"/>.
/// Registers with the parent carousel when initialized.
/// </summary>
public class EvnobexCarouselItem : ComponentBase
{
    /// <summary>Parent carousel, resolved via cascading value.</summary>
    [CascadingParameter]
    public EvnobexCarousel Parent { get; set; } = default!;

    /// <summary>The slide content (typically an <c>&lt;img&gt;</c> element).</summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>Effects applied when this slide enters.</summary>
    [Parameter]
    public List<EvnobexEffect>? OnEnterEffects { get; set; }

    /// <summary>Effects applied when this slide exits.</summary>
    [Parameter]
    public List<EvnobexEffect>? OnExitEffects { get; set; }

    /// <summary>Override the transition duration for this slide.</summary>
    [Parameter]
    public int? Duration { get; set; }

    /// <summary>Override pause-on-hover for this slide.</summary>
    [Parameter]
    public bool? PauseOnHover { get; set; }

    /// <summary>True when this slide defines any per-slide effects.</summary>
    internal bool HasCustomEffects =>
        (OnEnterEffects is { Count: > 0 }) || (OnExitEffects is { Count: > 0 });

    /// <summary>
    /// Runs once per component instance, so each slide registers a single time; later parameter
    /// updates do not re-register it. Slides are added in the order their components are
    /// initialized.
    /// </summary>
    protected override void OnInitialized()
    {
        // Without an enclosing carousel the cascading value stays null, so registration is skipped
        // instead of throwing.
        Parent?.AddItem(this);
    }

    /// <summary>Transition speed for this slide.</summary>
    [Parameter]
    public double TransitionSpeed { get; set; } = 0.6;
}
