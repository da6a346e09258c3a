/*
 * Wraps child content in a div with a per-instance id and runs a background effect on it through a
 * JavaScript module. On the first render it imports the module, sends the options from
 * BuildOptions together with a .NET reference to initBackground, and then applies Config if one
 * was given. After that, every parameter set resends the full options. The public methods forward
 * to script functions keyed by the element id. They return null or false, or do nothing, before
 * init or when a call throws. DisposeAsync tears the script side down and releases both
 * references.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Evnobex.Components.Animation;

public class EvnobexBackground : ComponentBase, IAsyncDisposable
{
    private IJSObjectReference? _jsModule;
    /// <summary>
    /// Created at init and passed to initBackground so the script can call NotifyRendererChanged.
    /// </summary>
    private DotNetObjectReference<EvnobexBackground>? _dotNetRef;
    /// <summary>
    /// Unique per instance. Every JS call passes it so the script addresses this component's div.
    /// </summary>
    private string _elementId = $"evnobex-bg-{Guid.NewGuid():N}";
    /// <summary>
    /// Set once initBackground returns without error. It gates updates, most public methods and
    /// destroyBackground.
    /// </summary>
    private bool _initialized;

    [Parameter] public RenderFragment? ChildContent { get; set; }

    // --- Visual parameters ---
    [Parameter] public EvnobexBackgroundStyle Style { get; set; }
    [Parameter] public bool Animated { get; set; } = true;
    [Parameter] public double Speed { get; set; } = 1.0;
    [Parameter] public double Scale { get; set; } = 1.0;
    [Parameter] public double Intensity { get; set; } = 0.7;
    [Parameter] public int Seed { get; set; } = 0;
    [Parameter] public string? BackgroundColor { get; set; } = "rgba(15, 15, 35, 1.0)";
    /// <summary>
    /// Sent unchanged, so null reaches the script when no colors are given.
    /// </summary>
    [Parameter] public List<string>? Colors { get; set; }

    // --- Renderer ---
    /// <summary>
    /// Renderer mode, "auto" by default.
    /// </summary>
    [Parameter] public string Renderer { get; set; } = "auto";

    // --- Target ---
    /// <summary>
    /// CSS selector for an element outside this component.
    /// Example: Target="body" or Target="#my-panel"
    /// </summary>
    [Parameter] public string? Target { get; set; }

    // --- Image mode ---
    [Parameter] public string? ImageSrc { get; set; }
    [Parameter] public EvnobexBackgroundImageBehavior ImageBehavior { get; set; }
    [Parameter] public double ParallaxSpeed { get; set; } = 0.5;

    // --- Follow mode ---
    [Parameter] public string? FollowSelector { get; set; }

    // --- Config persistence ---
    [Parameter] public string? Config { get; set; }

    // --- Callbacks ---
    [Parameter] public EventCallback<string> OnRendererChanged { get; set; }
    [Parameter] public EventCallback<string> OnConfigChanged { get; set; }

    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "id", _elementId);
        // The wrapper always has this fixed style. Unlike the animation component, there is no
        // class or extra style parameter.
        __builder.AddAttribute(2, "style", "position: relative; display: inline-block; width: 100%; height: 100%;");
        __builder.AddContent(3, ChildContent);
        __builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Initialization is attempted only on the first render and is not retried later.
        if (firstRender)
        {
            await InitializeEffect();
        }
    }

    protected override async Task OnParametersSetAsync()
    {
        // Skipped on the initial parameter set because init has not run yet. After init, every
        // parameter set resends all options, even when nothing changed.
        if (_initialized && _jsModule != null)
        {
            try
            {
                var options = BuildOptions();
                await _jsModule.InvokeVoidAsync("updateBackgroundOptions", _elementId, options);
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Loads the module once, creates the reference, sends the options and marks the component
    /// initialized, then applies Config if it is non-empty. InvalidOperationException is swallowed
    /// silently and other exceptions go to the console. Because _initialized is set first, a
    /// failing Config call still leaves the background initialized.
    /// </summary>
    private async Task InitializeEffect()
    {
        try
        {
            if (_jsModule == null)
            {
                _jsModule = await JSRuntime.InvokeAsync<IJSObjectReference>("import", "./_content/QualaRix/js/evnobexBackground.js");
            }

            _dotNetRef ??= DotNetObjectReference.Create(this);

            var options = BuildOptions();
            await _jsModule.InvokeVoidAsync("initBackground", _elementId, options, _dotNetRef);
            _initialized = true;

            if (!string.IsNullOrEmpty(Config))
            {
                await _jsModule.InvokeVoidAsync("setBackgroundConfig", _elementId, Config);
            }
        }
        catch (InvalidOperationException)
        {
        }
        catch (Exception ex)
        {
            Console.WriteLine($"EvnobexBackground init error: {ex.Message}");
        }
    }

    /// <summary>
    /// Builds a new anonymous object with camelCase keys on every call. Both enums are sent as
    /// their member names in lower case. Config is not included, so it reaches the script only at
    /// init or through SetConfigAsync.
    /// </summary>
    private object BuildOptions()
    {
        return new
        {
            style = Style.ToString().ToLowerInvariant(),
            animated = Animated,
            speed = Speed,
            scale = Scale,
            intensity = Intensity,
            seed = Seed,
            backgroundColor = BackgroundColor,
            colors = Colors,
            renderer = Renderer,
            target = Target,
            imageSrc = ImageSrc,
            imageBehavior = ImageBehavior.ToString().ToLowerInvariant(),
            parallaxSpeed = ParallaxSpeed,
            followSelector = FollowSelector,
        };
    }

    /// <summary>
    /// Called by JavaScript when the renderer changes at runtime.
    /// Fires OnRendererChanged so the parent can react.
    /// </summary>
    [JSInvokable]
    public async Task NotifyRendererChanged(string activeRenderer)
    {
        // Raised only when a handler is attached; otherwise the script's notice is dropped.
        if (OnRendererChanged.HasDelegate)
        {
            await OnRendererChanged.InvokeAsync(activeRenderer);
        }
    }

    /// <summary>
    /// Gets the currently active renderer mode.
    /// </summary>
    public async Task<string?> GetActiveRendererAsync()
    {
        if (!_initialized || _jsModule == null) return null;
        try
        {
            return await _jsModule.InvokeAsync<string>("getBackgroundRenderer", _elementId);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Gets the current background configuration as a JSON string.
    /// </summary>
    public async Task<string?> GetConfigAsync()
    {
        if (!_initialized || _jsModule == null) return null;
        try
        {
            return await _jsModule.InvokeAsync<string>("getBackgroundConfig", _elementId);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Sets the background configuration from a JSON string.
    /// </summary>
    public async Task SetConfigAsync(string configJson)
    {
        // Does nothing before init. OnConfigChanged fires only after the script call returns
        // without error.
        if (!_initialized || _jsModule == null) return;
        try
        {
            await _jsModule.InvokeVoidAsync("setBackgroundConfig", _elementId, configJson);
            if (OnConfigChanged.HasDelegate)
            {
                await OnConfigChanged.InvokeAsync(configJson);
            }
        }
        catch
        {
            // Ignore
        }
    }

    /// <summary>
    /// Generates a random background configuration and returns the JSON string.
    /// Fires OnConfigChanged if configured.
    /// </summary>
    public async Task<string?> GenerateRandomAsync()
    {
        if (!_initialized || _jsModule == null) return null;
        try
        {
            var json = await _jsModule.InvokeAsync<string>("generateRandomBackground", _elementId);
            // OnConfigChanged fires only for a non-null result, while a null result is still
            // returned to the caller.
            if (OnConfigChanged.HasDelegate && json != null)
            {
                await OnConfigChanged.InvokeAsync(json);
            }
            return json;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Checks if the browser supports WebGL.
    /// </summary>
    public async Task<bool> CheckWebGLSupportAsync()
    {
        // Needs only the loaded module, not a finished init. Returns false before the import or on
        // any error.
        if (_jsModule == null) return false;
        try
        {
            return await _jsModule.InvokeAsync<bool>("checkWebGLSupport");
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Switches the background renderer at runtime.
    /// </summary>
    public async Task<string?> SetRendererAsync(string mode)
    {
        // Returns whatever the script reports, or null before init or when the call throws.
        if (!_initialized || _jsModule == null) return null;
        try
        {
            return await _jsModule.InvokeAsync<string>("setBackgroundRenderer", _elementId, mode);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Calls destroyBackground only after a successful init, disposes the module whenever it was
    /// loaded, and releases the .NET reference last, ignoring errors from the JS calls.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_initialized && _jsModule != null)
        {
            try
            {
                await _jsModule.InvokeVoidAsync("destroyBackground", _elementId);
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
