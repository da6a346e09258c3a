/*
 * Tracks one element, given as ElementReference, for its size, its top-left position and whether
 * it is off screen, and reports each through its own callback. After the first render, each
 * enabled kind of detection reads its starting value through the injected JavaScript service,
 * starts the matching JavaScript listener and subscribes to the service's event. The off-screen
 * state is then checked once. Later size and position events act only when the value differs from
 * the stored one, and they recheck the off-screen state before raising their own callback. With
 * Debug set, values are pushed onto _feedbackData. Dispose removes both subscriptions.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Evnobex.Entities;
using Evnobex.Components.Common;
using Evnobex.Services.Interfaces;

namespace Evnobex.Components.Rendering;
public partial class EvnobexElementRenderInformation : IDisposable
{
    /// <summary>
    /// These three backing properties start true, so every kind of detection runs unless the parent
    /// passes false.
    /// </summary>
    private bool _enableElementOffscreenDetection { get; set; } = true;
    private bool _enableElementSizeChangedDetection { get; set; } = true;
    private bool _enableElementPositionDetection { get; set; } = true;
    /// <summary>
    /// Last known off-screen state. It starts false, so the first check raises its callback only if
    /// the element is already off screen.
    /// </summary>
    private bool IsOffScreen { get; set; }
    private EvnobexStack<EvnobexDebugInfo> _feedbackData = new();
    [Inject]
    IJavascriptService JavaScriptService { get; set; } = null!;
    EvnobexSize ElementSize { get; set; } = new EvnobexSize(0, 0);
    EvnobexPosition ElementPosition { get; set; } = new EvnobexPosition(0, 0);
    [Parameter]
    public EventCallback<bool> OnElementOffscreenDetectionChanged { get; set; }
    [Parameter]
    public EventCallback<EvnobexSize> OnElementSizeChanged { get; set; }
    [Parameter]
    public EventCallback<EvnobexPosition> OnElementPositionChanged { get; set; }
    [Parameter]
    public bool Debug { get; set; }
    [Parameter]
    public RenderFragment? ChildContent { get; set; }
    [Parameter]
    public ElementReference ElementReference { get; set; }
    [Parameter]
    public bool EnableElementOffscreenDetection { get { return _enableElementOffscreenDetection; } set { _enableElementOffscreenDetection = value; } }
    [Parameter]
    public bool EnableElementSizeChangedDetection { get { return _enableElementSizeChangedDetection; } set { _enableElementSizeChangedDetection = value; } }
    [Parameter]
    public bool EnableElementPositionDetection { get { return _enableElementPositionDetection; } set { _enableElementPositionDetection = value; } }
    /// <summary>
    /// Asks the service whether the element is off screen. Only when the answer differs from
    /// IsOffScreen does it store the new state, raise OnElementOffscreenDetectionChanged, log and
    /// re-render. It does nothing without ChildContent or when the reference has no Id.
    /// </summary>
    protected async Task ElementOffscreenChanged()
    {
        if (JavaScriptService != null)
        {
            if (ChildContent != null)
            {
                if (ElementReference.Id != null)
                {
                    var oldIsOffscreen = IsOffScreen;

                    IsOffScreen = await JavaScriptService.IsElementOffScreen(ElementReference);

                    if (IsOffScreen != oldIsOffscreen)
                    {
                        await OnElementOffscreenDetectionChanged.InvokeAsync(IsOffScreen);

                        if (Debug)
                        {
                            // A bool that changed must have flipped, so !IsOffScreen is the
                            // previous value.
                            _feedbackData.Push(new EvnobexDebugInfo($"Is off screen changed from ", $"{!IsOffScreen} to {IsOffScreen}"));
                        }

                        await InvokeAsync(StateHasChanged);
                    }
                }
            }
        }
    }
    /// <summary>
    /// ElementSizeChanged handler
    /// </summary>
    protected async void ElementSizeChanged(object sender, EvnobexSize evnobexSize)
    {
        // Both dimensions are compared. For example, stored 100 x 50 against an incoming 100 x 50
        // does nothing, while 120 x 50 proceeds.
        if (evnobexSize.Width != ElementSize.Width || evnobexSize.Height != ElementSize.Height)
        {
            ElementSize = evnobexSize;

            // A size change can push the element across the viewport edge. The off-screen callback
            // therefore fires before the size callback.
            if (EnableElementOffscreenDetection)
            {
                await ElementOffscreenChanged();
            }

            await OnElementSizeChanged.InvokeAsync(ElementSize);

            if (Debug)
            {
                _feedbackData.Push(new EvnobexDebugInfo("Element size", $"{ElementSize.Width} x {ElementSize.Height}"));
            }

            await InvokeAsync(StateHasChanged);
        }
    }
    /// <summary>
    /// ElementPositionChanged handler
    /// </summary>
    protected async void ElementPositionChanged(object sender, EvnobexPosition evnobexPos)
    {
        // Position changes are filtered the same way. For example, X 10, Y 20 received again is
        // ignored.
        if (evnobexPos.X != ElementPosition.X || evnobexPos.Y != ElementPosition.Y)
        {
            ElementPosition = evnobexPos;

            // A move can take the element on or off screen, so that state is rechecked first.
            if (EnableElementOffscreenDetection)
            {
                await ElementOffscreenChanged();
            }

            await OnElementPositionChanged.InvokeAsync(ElementPosition);

            if (Debug)
            {
                _feedbackData.Push(new EvnobexDebugInfo("Element position", $"Left: {ElementPosition.X}, Top: {ElementPosition.Y}"));
            }

            await InvokeAsync(StateHasChanged);
        }
    }
    protected override async Task OnInitializedAsync()
    {
        base.OnInitialized();
    }
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender && JavaScriptService != null)
        {
            // A default ElementReference has a null Id, so nothing is set up unless the parent
            // passes a captured element.
            if (ElementReference.Id != null)
            {
                if (EnableElementSizeChangedDetection)
                {
                    // Each starting value is read before its listener starts, so the stored value
                    // is current before any event arrives.
                    ElementSize = await JavaScriptService.GetElementDimensions(ElementReference);

                    await JavaScriptService.InitElementSizeChangedListener(ElementReference);

                    JavaScriptService.OnElementSizeChanged += ElementSizeChanged;

                    if (Debug)
                    {
                        _feedbackData.Push(new EvnobexDebugInfo("Element size", $"{ElementSize.Width} x {ElementSize.Height}"));
                    }
                }

                if (EnableElementPositionDetection)
                {
                    ElementPosition = await JavaScriptService.GetElementTopLeftPosition(ElementReference);

                    await JavaScriptService.InitElementPositionChangedListener(ElementReference);

                    JavaScriptService.OnElementPositionChanged += ElementPositionChanged;

                    if (Debug)
                    {
                        _feedbackData.Push(new EvnobexDebugInfo("Element position", $"Left: {ElementPosition.X}, Top: {ElementPosition.Y}"));
                    }
                }

                // Runs after the size and position setup, so the initial off-screen state is
                // reported once either way.
                if (EnableElementOffscreenDetection)
                {
                    await ElementOffscreenChanged();
                }

                await InvokeAsync(StateHasChanged);
            }
        }

        base.OnAfterRender(firstRender);
    }
    void IDisposable.Dispose()
    {
        if (JavaScriptService != null)
        {
            // Both handlers are removed even if only one was added, which is a no-op for
            // delegates.
            JavaScriptService.OnElementSizeChanged -= ElementSizeChanged;
            JavaScriptService.OnElementPositionChanged -= ElementPositionChanged;
        }
    }
}
