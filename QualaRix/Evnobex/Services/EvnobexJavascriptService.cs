/*
 * Wraps a browser script module that is imported on the first call and cached, and forwards every
 * call to the module export of the same name. The listener set-up methods all pass one shared
 * DotNetObjectReference, so the script can call back the JSInvokable Notify methods, which raise
 * the matching C# events. Disposal asks the module to dispose, releases the module, then releases
 * the .NET reference.
 */
using Evnobex.Entities;
using Evnobex.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Evnobex.Services;

/// <summary>
/// <see cref="IJavascriptService"/> over the module <c>evnobexJavascriptService.js</c>; register it scoped.
/// </summary>
public sealed class EvnobexJavascriptService(IJSRuntime js) : IJavascriptService, IAsyncDisposable
{
    /// <summary>
    /// Stays null until the first call that needs the script, which lets DisposeAsync skip the
    /// script side when nothing was ever loaded.
    /// </summary>
    private IJSObjectReference? _module;
    private DotNetObjectReference<EvnobexJavascriptService>? _dotNetRef;

    public event EventHandler<EvnobexSize>? OnWindowSizeChanged;
    public event EventHandler<EvnobexSize>? OnElementSizeChanged;
    public event EventHandler<EvnobexPosition>? OnElementPositionChanged;

    /// <summary>
    /// The path is the static web asset of the QualaRix package. Once the import resolves, later
    /// calls reuse the cached module instead of importing again.
    /// </summary>
    private async Task<IJSObjectReference> Module() =>
        _module ??= await js.InvokeAsync<IJSObjectReference>("import", "./_content/QualaRix/js/evnobexJavascriptService.js");

    /// <summary>
    /// A single reference serves all three listener kinds, so every callback from the script
    /// reaches this instance. It is created on the first listener registration.
    /// </summary>
    private DotNetObjectReference<EvnobexJavascriptService> DotNetRef => _dotNetRef ??= DotNetObjectReference.Create(this);

    public async Task<EvnobexSize> GetBrowserDimensions() =>
        await (await Module()).InvokeAsync<EvnobexSize>("getBrowserDimensions");

    public async Task InitWindowSizeChangedListener() =>
        await (await Module()).InvokeVoidAsync("initWindowSizeChangedListener", DotNetRef);

    public async Task<bool> IsElementOffScreen(ElementReference element) =>
        await (await Module()).InvokeAsync<bool>("isElementOffScreen", element);

    public async Task<EvnobexSize> GetElementDimensions(ElementReference element) =>
        await (await Module()).InvokeAsync<EvnobexSize>("getElementDimensions", element);

    public async Task InitElementSizeChangedListener(ElementReference element) =>
        await (await Module()).InvokeVoidAsync("initElementSizeChangedListener", element, DotNetRef);

    public async Task<EvnobexPosition> GetElementTopLeftPosition(ElementReference element) =>
        await (await Module()).InvokeAsync<EvnobexPosition>("getElementTopLeftPosition", element);

    public async Task InitElementPositionChangedListener(ElementReference element) =>
        await (await Module()).InvokeVoidAsync("initElementPositionChangedListener", element, DotNetRef);

    public async Task<object?> RunWasmFunction(string wasmFile, string functionName, List<string> args) =>
        await (await Module()).InvokeAsync<object?>("runWasmFunction", wasmFile, functionName, args);

    public async Task<int> TextAutoScaleUp(ElementReference element, string? selector, int maxFontSize, bool waitForOverflowChange) =>
        await (await Module()).InvokeAsync<int>("textAutoScaleUp", element, selector, maxFontSize, waitForOverflowChange);

    public async Task<int> TextAutoScaleDown(ElementReference element, string? selector, int minFontSize, bool waitForTextChange) =>
        await (await Module()).InvokeAsync<int>("textAutoScaleDown", element, selector, minFontSize, waitForTextChange);

    /// <summary>
    /// Turns the two integers from the script into an EvnobexSize. When no handler is subscribed,
    /// the callback does nothing.
    /// </summary>
    [JSInvokable]
    public void NotifyWindowSizeChanged(int width, int height) => OnWindowSizeChanged?.Invoke(this, new EvnobexSize(width, height));

    [JSInvokable]
    public void NotifyElementSizeChanged(int width, int height) => OnElementSizeChanged?.Invoke(this, new EvnobexSize(width, height));

    [JSInvokable]
    public void NotifyElementPositionChanged(int x, int y) => OnElementPositionChanged?.Invoke(this, new EvnobexPosition(x, y));

    public async ValueTask DisposeAsync()
    {
        // If the module was never imported, there is no script state to release.
        if (_module is not null)
        {
            // A JSDisconnectedException, raised when the browser connection is already gone, is
            // swallowed so that disposal still completes.
            try
            {
                // The module's own dispose export runs while the reference is still valid, because
                // after DisposeAsync the reference can no longer be invoked.
                await _module.InvokeVoidAsync("dispose");
                await _module.DisposeAsync();
            }
            catch (JSDisconnectedException) { }
        }
        // Released even when the module never loaded or the script side was unreachable.
        _dotNetRef?.Dispose();
    }
}
