/*
 * Wraps child content in a div with a per-instance id and runs a browser animation on that div
 * through a JavaScript module. On the first render, InitializeEffect loads the module, picks one
 * init function according to Effect, and sends it an options object built from the parameters.
 * Every later JS call passes the same element id so the script can find this instance. After a
 * successful init, OnParametersSetAsync forwards two kinds of change: a false-to-true edge of
 * AnimationStart for zoom and slide effects, and Angle, Strength, Zoom or Depth changes for
 * Perspective and Refraction. DisposeAsync tears down the script side, then releases the module
 * and the .NET reference.
 */
using System.Threading.Tasks;
using Evnobex.Entities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evnobex.Components.Animation;

public class EvnobexAnimationEffect : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Null until InitializeEffect imports the script. After that it is reused through ??= and
    /// checked before every later JS call.
    /// </summary>
    private IJSObjectReference? _jsModule;
    /// <summary>
    /// Created only for the zoom and slide effects. Their init functions receive it so the script
    /// can call back into NotifyAnimationEnd.
    /// </summary>
    private DotNetObjectReference<EvnobexAnimationEffect>? _dotNetRef;
    /// <summary>
    /// Set only after an init call returns without error. It gates startAnimation, updateOptions,
    /// renderer queries and destroyEffect, so a failed init leaves the component making no further
    /// effect calls.
    /// </summary>
    private bool _effectInitialized;
    /// <summary>
    /// Null until probed. The result is cached for the instance, so the WebGL check and
    /// OnWebGLNotSupported run at most once.
    /// </summary>
    private bool? _webGLSupported;
    /// <summary>
    /// Last AnimationStart value seen, used to detect a change from false to true.
    /// </summary>
    private bool _previousAnimationStart;
    /// <summary>
    /// Baselines for Perspective and Refraction. They are compared unclamped against the current
    /// parameters to decide whether updateOptions must be sent.
    /// </summary>
    private int _prevAngle;
    private int _prevStrength;
    private int _prevZoom;
    private int _prevDepth;

    /// <summary>
    /// The Guid "N" format gives 32 hex digits with no hyphens, so each instance gets a distinct id
    /// that the JS functions use to locate the div.
    /// </summary>
    private string _elementId = $"evnobex-animation-{Guid.NewGuid():N}";

    /// <summary>
    /// Emits a single div carrying the id, the CssClass, the style from GetContainerStyle and the
    /// child content. Sequence numbers are fixed so the diff stays stable across renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", _elementId);
        builder.AddAttribute(2, "class", CssClass);
        builder.AddAttribute(3, "style", GetContainerStyle());
        builder.AddContent(4, ChildContent);
        builder.CloseElement();
    }

    [Parameter] public EvnobexEffect Effect { get; set; }

    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string? CssClass { get; set; }
    [Parameter] public string? Width { get; set; } = "100%";
    [Parameter] public string? Height { get; set; } = "100%";

    // Drop settings
    [Parameter] public string? Color { get; set; } = "rgba(255, 255, 255, 0.3)";
    [Parameter] public double Speed { get; set; } = 3;
    [Parameter] public double FadeSpeed { get; set; } = 0.03;
    [Parameter] public double MinSpeedThreshold { get; set; } = 1;

    // Water Ripple
    [Parameter] public int Spread { get; set; } = 120;
    /// <summary>
    /// Sent to initRain as its Angle option. It is separate from Angle, which only Perspective and
    /// Refraction use.
    /// </summary>
    [Parameter] public int RainAngle { get; set; } = 0;

    // SeaWater-specific
    [Parameter] public int WaterLine { get; set; } = 30;
    [Parameter] public bool HorizonFade { get; set; } = true;

    // Distortion
    [Parameter] public int Angle { get; set; } = 0;

    // Perspective / Refraction
    [Parameter] public int Strength { get; set; } = 50;
    /// <summary>
    /// Clamped to 10..100 before every send, so 150 goes out as 100 and 5 goes out as 10.
    /// </summary>
    [Parameter] public int Zoom { get; set; } = 100;
    /// <summary>
    /// Used only by Refraction and clamped to 0..100 before sending.
    /// </summary>
    [Parameter] public int Depth { get; set; } = 50;

    // Quality
    [Parameter] public int Quality { get; set; } = 70;
    /// <summary>
    /// Sent inverted (1 - Transparency) to the water and rain effects but unchanged to zoom and
    /// slide effects. For example, 0.3 reaches the water scripts as 0.7.
    /// </summary>
    [Parameter] public double Transparency { get; set; }
    [Parameter] public bool Collision { get; set; } = true;
    /// <summary>
    /// Passed only to the WaterRipple, SeaWater and Rain init functions.
    /// </summary>
    [Parameter] public string Renderer { get; set; } = "auto";

    // Zoom / Slide effects
    [Parameter] public double BlurLevel { get; set; } = 10;
    [Parameter] public int BounceCount { get; set; }
    [Parameter] public int? ZIndex { get; set; }
    [Parameter] public int ZoomFactor { get; set; } = 80;
    [Parameter] public double BounceStrength { get; set; } = 5;
    /// <summary>
    /// Included in the zoom and slide init options. A later change from false to true, after init,
    /// triggers startAnimation.
    /// </summary>
    [Parameter] public bool AnimationStart { get; set; }
    [Parameter] public EventCallback OnAnimationEnd { get; set; }

    // Style parameter for external CSS
    [Parameter] public string? Style { get; set; }

    // Callbacks
    [Parameter] public EventCallback<string> OnRendererChanged { get; set; }
    /// <summary>
    /// Raised when the first WebGL probe reports no support. Initialization still continues
    /// afterwards.
    /// </summary>
    [Parameter] public EventCallback OnWebGLNotSupported { get; set; }

    /// <summary>
    /// Asks the script which renderer is active. Returns null before a successful init or when the
    /// call throws.
    /// </summary>
    public async Task<string?> GetActiveRendererAsync()
    {
        if (!_effectInitialized || _jsModule == null) return null;
        try
        {
            return await _jsModule.InvokeAsync<string>("getAnimationRenderer", _elementId);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// True for the zoom and slide effects, the only ones whose AnimationStart changes are
    /// forwarded to the script.
    /// </summary>
    private bool _isFadeEffect => Effect is EvnobexEffect.ZoomIn or EvnobexEffect.ZoomOut
        or EvnobexEffect.SlideInTop or EvnobexEffect.SlideInBottom or EvnobexEffect.SlideInLeft or EvnobexEffect.SlideInRight
        or EvnobexEffect.SlideOutTop or EvnobexEffect.SlideOutBottom or EvnobexEffect.SlideOutLeft or EvnobexEffect.SlideOutRight;

    [Inject] private IJSRuntime JSRuntime { get; set; } = null!;

    /// <summary>
    /// Runs once per instance and dispatches on Effect to exactly one init function. An Effect that
    /// matches no branch loads the module but stays uninitialized. InvalidOperationException is
    /// swallowed silently, and any other exception is written to the console, leaving
    /// _effectInitialized false.
    /// </summary>
    private async Task InitializeEffect()
    {
        if (_effectInitialized) return;
        try
        {
            _jsModule ??= await JSRuntime.InvokeAsync<IJSObjectReference>("import", "./_content/QualaRix/js/evnobexAnimationEffect.js");

            // Only these three effects probe WebGL. The probe happens before their init call.
            if (Effect is EvnobexEffect.WaterRipple or EvnobexEffect.SeaWater or EvnobexEffect.Rain)
            {
                if (!_webGLSupported.HasValue)
                {
                    _webGLSupported = await _jsModule.InvokeAsync<bool>("checkWebGLSupport");
                    if (!_webGLSupported.Value && OnWebGLNotSupported.HasDelegate)
                        await OnWebGLNotSupported.InvokeAsync();
                }
            }

            if (Effect == EvnobexEffect.WaterRipple)
            {
                var options = new
                {
                    Color,
                    Speed,
                    FadeSpeed,
                    MinSpeedThreshold,
                    Spread,
                    Transparency = 1 - Transparency,
                    Collision,
                    Quality = Quality,
                    Renderer = Renderer
                };
                await _jsModule.InvokeVoidAsync("initWaterRipple", _elementId, options);
                _effectInitialized = true;
                // Reports the active renderer to OnRendererChanged. Only the WaterRipple, SeaWater
                // and Rain branches do this.
                await NotifyActiveRenderer();
            }
            else if (Effect == EvnobexEffect.SeaWater)
            {
                var options = new
                {
                    Color,
                    Speed,
                    FadeSpeed,
                    MinSpeedThreshold,
                    Spread,
                    WaterLine,
                    HorizonFade,
                    Transparency = 1 - Transparency,
                    Renderer = Renderer
                };
                await _jsModule.InvokeVoidAsync("initSeaWater", _elementId, options);
                _effectInitialized = true;
                await NotifyActiveRenderer();
            }
            else if (Effect == EvnobexEffect.Rain)
            {
                var options = new
                {
                    Color,
                    Speed,
                    Spread,
                    Transparency = 1 - Transparency,
                    Angle = RainAngle,
                    Renderer = Renderer
                };
                await _jsModule.InvokeVoidAsync("initRain", _elementId, options);
                _effectInitialized = true;
                await NotifyActiveRenderer();
            }
            else if (Effect == EvnobexEffect.ZoomIn)
            {
                // Created once and reused, then handed to the script so it can call
                // NotifyAnimationEnd.
                _dotNetRef ??= DotNetObjectReference.Create(this);
                var options = new
                {
                    Speed,
                    BlurLevel,
                    FadeSpeed,
                    Transparency,
                    ZoomFactor,
                    BounceCount,
                    BounceStrength,
                    AnimationStart
                };
                await _jsModule.InvokeVoidAsync("initZoomIn", _elementId, options, _dotNetRef);
                _effectInitialized = true;
                // Recording AnimationStart here means a value that is already true at init is not
                // sent again as startAnimation.
                _previousAnimationStart = AnimationStart;
            }
            else if (Effect is EvnobexEffect.SlideInTop or EvnobexEffect.SlideInBottom or EvnobexEffect.SlideInLeft or EvnobexEffect.SlideInRight)
            {
                _dotNetRef ??= DotNetObjectReference.Create(this);
                var options = new
                {
                    Speed,
                    BlurLevel,
                    FadeSpeed,
                    Transparency,
                    BounceCount,
                    BounceStrength,
                    AnimationStart
                };
                // Maps the slide direction to the name of its script function.
                var funcName = Effect switch
                {
                    EvnobexEffect.SlideInTop => "initSlideInTop",
                    EvnobexEffect.SlideInBottom => "initSlideInBottom",
                    EvnobexEffect.SlideInLeft => "initSlideInLeft",
                    EvnobexEffect.SlideInRight => "initSlideInRight",
                    _ => throw new InvalidOperationException()
                };
                await _jsModule.InvokeVoidAsync(funcName, _elementId, options, _dotNetRef);
                _effectInitialized = true;
                _previousAnimationStart = AnimationStart;
            }
            else if (Effect == EvnobexEffect.ZoomOut)
            {
                _dotNetRef ??= DotNetObjectReference.Create(this);
                var options = new
                {
                    Speed,
                    BlurLevel,
                    FadeSpeed,
                    Transparency,
                    ZoomFactor,
                    BounceCount,
                    BounceStrength,
                    AnimationStart
                };
                await _jsModule.InvokeVoidAsync("initZoomOut", _elementId, options, _dotNetRef);
                _effectInitialized = true;
                _previousAnimationStart = AnimationStart;
            }
            else if (Effect is EvnobexEffect.SlideOutTop or EvnobexEffect.SlideOutBottom or EvnobexEffect.SlideOutLeft or EvnobexEffect.SlideOutRight)
            {
                _dotNetRef ??= DotNetObjectReference.Create(this);
                var options = new
                {
                    Speed,
                    BlurLevel,
                    FadeSpeed,
                    Transparency,
                    BounceCount,
                    BounceStrength,
                    AnimationStart
                };
                var funcName = Effect switch
                {
                    EvnobexEffect.SlideOutTop => "initSlideOutTop",
                    EvnobexEffect.SlideOutBottom => "initSlideOutBottom",
                    EvnobexEffect.SlideOutLeft => "initSlideOutLeft",
                    EvnobexEffect.SlideOutRight => "initSlideOutRight",
                    _ => throw new InvalidOperationException()
                };
                await _jsModule.InvokeVoidAsync(funcName, _elementId, options, _dotNetRef);
                _effectInitialized = true;
                _previousAnimationStart = AnimationStart;
            }
            else if (Effect == EvnobexEffect.Perspective)
            {
                // Angle and Strength go out unchanged; only Zoom is clamped.
                var options = new { Angle, Strength, Zoom = Math.Clamp(Zoom, 10, 100) };
                await _jsModule.InvokeVoidAsync("initPerspective", _elementId, options);
                _effectInitialized = true;
            }
            else if (Effect == EvnobexEffect.Refraction)
            {
                var options = new { Angle, Strength, Zoom = Math.Clamp(Zoom, 10, 100), Depth = Math.Clamp(Depth, 0, 100) };
                await _jsModule.InvokeVoidAsync("initRefraction", _elementId, options);
                _effectInitialized = true;
            }
        }
        catch (InvalidOperationException)
        {
        }
        catch (Exception ex)
        {
            Console.WriteLine($"EvnobexAnimationEffect initialization error: {ex.Message}");
        }
    }

    /// <summary>
    /// Calls the script only when a handler is attached. A null renderer or a failed call raises
    /// nothing.
    /// </summary>
    private async Task NotifyActiveRenderer()
    {
        if (OnRendererChanged.HasDelegate && _jsModule != null)
        {
            try
            {
                var renderer = await _jsModule.InvokeAsync<string>("getAnimationRenderer", _elementId);
                if (renderer != null)
                    await OnRendererChanged.InvokeAsync(renderer);
            }
            catch { }
        }
    }

    /// <summary>
    /// Builds the inline style. With Width "100%", Height "300px", Effect WaterRipple and ZIndex 5,
    /// the result is "width: 100%; height: 300px; position: relative; overflow: hidden; z-index:
    /// 5".
    /// </summary>
    private string GetContainerStyle()
    {
        var style = new List<string>
        {
            $"width: {Width}",
            $"height: {Height}",
            "position: relative"
        };
        // Slide effects and Refraction leave overflow visible. Every other effect clips content to
        // the container.
        if (Effect is not EvnobexEffect.SlideInTop and not EvnobexEffect.SlideInBottom and not EvnobexEffect.SlideInLeft
            and not EvnobexEffect.SlideInRight and not EvnobexEffect.SlideOutTop and not EvnobexEffect.SlideOutBottom
            and not EvnobexEffect.SlideOutLeft and not EvnobexEffect.SlideOutRight and not EvnobexEffect.Refraction)
        {
            style.Add("overflow: hidden");
        }
        if (ZIndex.HasValue)
            style.Add($"z-index: {ZIndex.Value}");
        // Style is appended last, so its declarations come after the generated ones and override
        // them within the same inline style.
        if (!string.IsNullOrEmpty(Style))
            style.Add(Style);

        return string.Join("; ", style);
    }

    /// <summary>
    /// Init runs after the first render, once the div with _elementId has been emitted. It is not
    /// retried on later renders, and Effect None skips it entirely.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender && Effect != EvnobexEffect.None)
        {
            await InitializeEffect();

            // Records the baselines for change detection. Updates remain gated on
            // _effectInitialized even though the baselines are recorded after a failed init.
            if (Effect is EvnobexEffect.Perspective or EvnobexEffect.Refraction)
            {
                _prevAngle = Angle;
                _prevStrength = Strength;
                _prevZoom = Zoom;
                _prevDepth = Depth;
            }
        }
    }

    /// <summary>
    /// On the initial parameter set this runs before the first OnAfterRenderAsync, so
    /// _effectInitialized is still false and neither block calls the script.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // Fires only on an edge: false to true calls startAnimation once, true to true does
        // nothing, and true to false re-arms the next edge.
        if (AnimationStart && !_previousAnimationStart && _effectInitialized && _isFadeEffect && _jsModule != null)
        {
            _previousAnimationStart = true;
            try
            {
                await _jsModule.InvokeVoidAsync("startAnimation", _elementId);
            }
            catch
            {
                // Ignore
            }
        }
        // Always tracks the current value, even when the block above was skipped, so the edge
        // detection stays in step.
        _previousAnimationStart = AnimationStart;

        // The "is … or …" pattern applies to Effect alone, so this block runs for Perspective or
        // Refraction after a successful init.
        if (_effectInitialized && _jsModule != null && Effect is EvnobexEffect.Perspective or EvnobexEffect.Refraction)
        {
            // A difference in any one value resends all four. Baselines are updated before the
            // call, so a failing call is not repeated on the next parameter set.
            if (Angle != _prevAngle || Strength != _prevStrength || Zoom != _prevZoom || Depth != _prevDepth)
            {
                _prevAngle = Angle;
                _prevStrength = Strength;
                _prevZoom = Zoom;
                _prevDepth = Depth;
                try
                {
                    await _jsModule.InvokeVoidAsync("updateOptions", _elementId, new
                    {
                        Angle,
                        Strength,
                        Zoom = Math.Clamp(Zoom, 10, 100),
                        Depth = Math.Clamp(Depth, 0, 100)
                    });
                }
                catch
                {
                }
            }
        }
    }

    /// <summary>
    /// Invoked by the script through _dotNetRef. It forwards to OnAnimationEnd when a handler is
    /// attached.
    /// </summary>
    [JSInvokable]
    public async Task NotifyAnimationEnd()
    {
        if (OnAnimationEnd.HasDelegate)
        {
            await OnAnimationEnd.InvokeAsync();
        }
    }

    /// <summary>
    /// Calls destroyEffect only if init succeeded, disposes the module whenever it was loaded, and
    /// releases the .NET reference last. Errors from the JS calls are ignored.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_effectInitialized && _jsModule != null)
        {
            try
            {
                await _jsModule.InvokeVoidAsync("destroyEffect", _elementId);
            }
            catch { }
        }

        if (_jsModule != null)
        {
            try
            {
                await _jsModule.DisposeAsync();
            }
            catch { }
        }

        _dotNetRef?.Dispose();
    }
}
