/*
 * A Blazor component that renders a relatively positioned div around its child content and drives
 * a JavaScript lightning animation tied to that div by a per-instance id. After the first render
 * it imports the JS module, calls initLightning with the current options and a .NET reference, and
 * fires any strikes already requested. After that, a change of Strikes to a new positive value
 * pushes fresh options and fires again. The JS side reports completion, sparks and renderer
 * changes through the JSInvokable methods, which forward to the matching callbacks. Disposal
 * destroys the JS instance, then releases the module, then the .NET reference.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Evnobex.Components.Animation;

public class EvnobexLightningEffect : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// The "N" format gives 32 hex digits with no hyphens, so each instance gets its own element
    /// id, which every JS call passes to pick its instance.
    /// </summary>
    private string _elementId = $"evnobex-lightning-{Guid.NewGuid():N}";
    private IJSObjectReference? _jsModule;
    private DotNetObjectReference<EvnobexLightningEffect>? _dotNetRef;
    /// <summary>
    /// Set only after initLightning succeeds; until then parameter-driven firing, renderer queries
    /// and destroyLightning are skipped.
    /// </summary>
    private bool _initialized;
    /// <summary>
    /// Last strike count sent to JS, so a re-render with an unchanged Strikes does not fire again.
    /// </summary>
    private int _previousStrikes;

    [Inject] private IJSRuntime JSRuntime { get; set; } = null!;

    [Parameter] public double Speed { get; set; } = 1.0;
    [Parameter] public int BranchDensity { get; set; } = 50;
    [Parameter] public int SparkCount { get; set; } = 30;
    [Parameter] public double FlashIntensity { get; set; } = 0.6;
    [Parameter] public string Color { get; set; } = "rgba(180, 200, 255, 1.0)";
    [Parameter] public int GlowSpread { get; set; } = 15;
    [Parameter] public double Jaggedness { get; set; } = 0.5;

    /// <summary>
    /// Rendering mode. "auto" picks WebGL when available, "canvas" forces Canvas 2D.
    /// </summary>
    [Parameter] public string Renderer { get; set; } = "auto";

    /// <summary>Total lightning strikes to generate. Triggers firing when value &gt; 0.</summary>
    [Parameter] public int Strikes { get; set; }

    /// <summary>Content displayed behind the lightning.</summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>Called when all lightning animations complete.</summary>
    [Parameter] public EventCallback OnComplete { get; set; }

    /// <summary>Called when sparks fire, with position and count.</summary>
    [Parameter] public EventCallback<EvnobexLightningSparkEventArgs> OnSparksFired { get; set; }

    /// <summary>Fires when the renderer falls back from WebGL to Canvas 2D (or loses WebGL context).</summary>
    [Parameter] public EventCallback<string> OnRendererChanged { get; set; }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "id", _elementId);
        __builder.AddAttribute(2, "style", "position: relative; display: inline-block;");
        __builder.AddContent(3, ChildContent);
        __builder.CloseElement();
    }

    /// <summary>
    /// Interop needs the div in the DOM, so setup waits for the first render.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await InitializeEffect();
        }
    }

    protected override async Task OnParametersSetAsync()
    {
        // Example: Strikes 0 to 3 fires 3 strikes, a later render still at 3 fires nothing, and 3
        // to 5 fires 5.
        if (_initialized && Strikes > 0 && Strikes != _previousStrikes && _jsModule != null)
        {
            // Update lightning options so the renderer picks up current
            // tunable values (Speed, BranchDensity, SparkCount, FlashIntensity,
            // Color, GlowSpread, Jaggedness) before the strikes fire.
            _previousStrikes = Strikes;
            var options = BuildOptions();
            try
            {
                // Options go first so the new strikes use the current tuning values.
                await _jsModule.InvokeVoidAsync("updateLightningOptions", _elementId, options);
                await _jsModule.InvokeVoidAsync("fireLightning", _elementId, Strikes);
            }
            catch { }
        }

        // Resetting here lets the same count fire again, e.g. 3, then 0, then 3 fires twice.
        if (Strikes == 0)
        {
            _previousStrikes = 0;
        }
    }

    [JSInvokable]
    public async Task NotifyComplete()
    {
        if (OnComplete.HasDelegate)
        {
            await OnComplete.InvokeAsync();
        }
    }

    [JSInvokable]
    public async Task NotifySparksFired(double x, double y, int sparkCount)
    {
        if (OnSparksFired.HasDelegate)
        {
            await OnSparksFired.InvokeAsync(new EvnobexLightningSparkEventArgs
            {
                X = x,
                Y = y,
                SparkCount = sparkCount
            });
        }
    }

    private async Task InitializeEffect()
    {
        try
        {
            // The ??= keeps a module that is already imported instead of importing it again.
            _jsModule ??= await JSRuntime.InvokeAsync<IJSObjectReference>(
                "import", "./_content/QualaRix/js/evnobexLightningEffect.js");

            // Handed to JS so it can call the JSInvokable methods; released in DisposeAsync.
            _dotNetRef ??= DotNetObjectReference.Create(this);

            var options = BuildOptions();
            await _jsModule.InvokeVoidAsync("initLightning", _elementId, options, _dotNetRef);
            _initialized = true;

            // Strikes set before the first render land here, because OnParametersSetAsync skipped
            // them while _initialized was false.
            if (Strikes > 0)
            {
                _previousStrikes = Strikes;
                await _jsModule.InvokeVoidAsync("fireLightning", _elementId, Strikes);
            }
        }
        catch (InvalidOperationException)
        {
        }
        catch (Exception ex)
        {
            // InvalidOperationException is ignored silently; other errors are only logged, and if
            // they occur before initLightning returns, _initialized stays false.
            Console.WriteLine($"EvnobexLightningEffect initialization error: {ex.Message}");
        }
    }

    /// <summary>
    /// Explicitly switch renderer mode. Returns the active renderer ("webgl" or "canvas")
    /// after applying the requested mode.
    /// </summary>
    public async Task<string?> SetRendererAsync(string mode)
    {
        // A null result means either that setup has not finished or that the JS call threw.
        if (!_initialized || _jsModule == null)
            return null;

        try
        {
            return await _jsModule.InvokeAsync<string>("setLightningRenderer", _elementId, mode);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>Returns the active renderer for this instance ("webgl" or "canvas").</summary>
    public async Task<string?> GetActiveRendererAsync()
    {
        if (!_initialized || _jsModule == null)
            return null;

        try
        {
            return await _jsModule.InvokeAsync<string>("getLightningRenderer", _elementId);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Probe whether the current browser/GPU supports WebGL successfully.
    /// </summary>
    public async Task<bool> CheckWebGLSupportAsync()
    {
        // Needs only the imported module, not a finished initLightning.
        if (_jsModule == null)
            return false;

        try
        {
            return await _jsModule.InvokeAsync<bool>("checkWebGLSupport");
        }
        catch
        {
            return false;
        }
    }

    [JSInvokable]
    public async Task NotifyRendererChanged(string activeRenderer)
    {
        if (OnRendererChanged.HasDelegate)
        {
            await OnRendererChanged.InvokeAsync(activeRenderer);
        }
    }

    /// <summary>
    /// The anonymous object is serialized to JSON with these lower-camel-case names for the JS
    /// functions.
    /// </summary>
    private object BuildOptions() => new
    {
        speed = Speed,
        branchDensity = BranchDensity,
        sparkCount = SparkCount,
        flashIntensity = FlashIntensity,
        color = Color,
        glowSpread = GlowSpread,
        jaggedness = Jaggedness,
        renderer = Renderer
    };

    public async ValueTask DisposeAsync()
    {
        // Each step swallows its own exceptions so the later releases still run.
        if (_initialized && _jsModule != null)
        {
            try
            {
                await _jsModule.InvokeVoidAsync("destroyLightning", _elementId);
            }
            catch { }
        }

        if (_jsModule != null)
        {
            try { await _jsModule.DisposeAsync(); } catch { }
        }

        // Released last, after the JS side has been told to destroy the instance.
        _dotNetRef?.Dispose();
    }
}
