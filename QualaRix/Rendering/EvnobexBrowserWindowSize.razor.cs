/*
 * Reports the browser window size to the parent through OnWindowSizeChanged. After the first
 * render, it reads the current dimensions through the injected JavaScript service, raises the
 * callback and starts the JavaScript resize listener. It then subscribes WindowSizeChanged to the
 * service's event, and each later event updates WindowSize, raises the callback again and
 * re-renders. With Debug set, each size is also pushed onto _feedbackData. Dispose removes the
 * subscription.
 */
using Evnobex.Components.Common;
using Evnobex.Entities;
using Evnobex.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using System;
using System.Threading.Tasks;

namespace Evnobex.Components.Rendering;
public partial class EvnobexBrowserWindowSize : IDisposable
{
    /// <summary>
    /// Backs EnableWindowSizeDetection and starts true, so detection runs unless the parent passes
    /// false.
    /// </summary>
    public bool _enableWindowSizeDetection { get; set; } = true;
    private EvnobexStack<EvnobexDebugInfo> _feedbackData = new();
    [Inject]
    IJavascriptService JavaScriptService { get; set; } = null!;
    EvnobexSize WindowSize { get; set; } = new EvnobexSize(0, 0);
    [Parameter]
    public EventCallback<EvnobexSize> OnWindowSizeChanged { get; set; }
    [Parameter]
    public bool Debug { get; set; }
    [Parameter]
    public bool EnableWindowSizeDetection { get { return _enableWindowSizeDetection; } set { _enableWindowSizeDetection = value; } }
    /// <summary>
    /// WindowSizeChanged handler
    /// </summary>
    protected async void WindowSizeChanged(object sender, EvnobexSize evnobexSize)
    {
        WindowSize = evnobexSize;

        await OnWindowSizeChanged.InvokeAsync(WindowSize);

        if (Debug)
        {
            _feedbackData.Push(new EvnobexDebugInfo("Window size", $"{WindowSize.Width} x {WindowSize.Height}"));
        }

        // The event comes from the JavaScript service rather than a Blazor UI event, so the
        // re-render is sent through InvokeAsync onto the renderer's context.
        await InvokeAsync(StateHasChanged);
    }
    protected override async Task OnInitializedAsync()
    {
        base.OnInitialized();
    }
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // JS interop is used only after rendering, and only once. If detection is disabled,
        // WindowSize stays 0 x 0 and no listener is attached.
        if (firstRender && JavaScriptService != null && EnableWindowSizeDetection)
        {
            WindowSize = await JavaScriptService.GetBrowserDimensions();

            if (Debug)
            {
                _feedbackData.Push(new EvnobexDebugInfo("Window size", $"{WindowSize.Width} x {WindowSize.Height}"));
            }

            await OnWindowSizeChanged.InvokeAsync(WindowSize);
            // The starting size is read and reported before the listener starts, so the parent
            // gets a value even if the window is never resized.
            await JavaScriptService.InitWindowSizeChangedListener();

            JavaScriptService.OnWindowSizeChanged += WindowSizeChanged;

            await InvokeAsync(StateHasChanged);
        }

        base.OnAfterRender(firstRender);
    }
    void IDisposable.Dispose()
    {
        // Removing a handler that was never added is a no-op for delegates, so this is also fine
        // when detection was disabled.
        if (JavaScriptService != null)
        {
            JavaScriptService.OnWindowSizeChanged -= WindowSizeChanged;
        }
    }
}
