using System;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Evnobex.Components.Common;

/// <summary>
/// Provides a cascaded <see cref="EvnobexDeviceClass"/> value to all descendant components
/// based on the current viewport width. Place once near the root of the layout tree.
/// </summary>
public partial class EvnobexResponsiveLayout : ComponentBase, IAsyncDisposable
{
    [Inject] private IJSRuntime JSRuntime { get; set; }

    [Parameter] public RenderFragment ChildContent { get; set; }

    /// <summary>Viewport width (px) at or below which the mobile class is set. Default: 480.</summary>
    [Parameter] public int MobileBreakpointPx { get; set; } = 480;

    /// <summary>Viewport width (px) at or below which the tablet class is set. Default: 1024.</summary>
    [Parameter] public int TabletBreakpointPx { get; set; } = 1024;

    /// <summary>
    /// When set, overrides detection — the cascade uses this value unconditionally.
    /// Takes effect immediately on first parameter set without JS.
    /// </summary>
    [Parameter] public EvnobexDeviceClass? Override { get; set; }

    /// <summary>Fires whenever the device class changes as the viewport resizes.</summary>
    [Parameter] public EventCallback<EvnobexDeviceClass> OnDeviceClassChanged { get; set; }

    private readonly string _instanceId = Guid.NewGuid().ToString("N");
    private IJSObjectReference _module;
    private DotNetObjectReference<EvnobexResponsiveLayout> _dotNetRef;
    private EvnobexDeviceClass _deviceClass;
    private int _lastWidth = int.MaxValue;
    private EvnobexDeviceClass? _prevOverride;
    private int _prevTablet;
    private int _prevMobile;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<EvnobexDeviceClass>>(0);
        builder.AddComponentParameter(1, "Value", _deviceClass);
        builder.AddComponentParameter(2, "Name", "EvnobexDeviceClass");
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(inner => inner.AddContent(4, ChildContent)));
        builder.CloseComponent();
    }

    protected override void OnParametersSet()
    {
        // Only changes to Override or the breakpoints cause a reclassification, so re-renders from
        // the parent with the same values do no work.
        bool overrideChanged = Override != _prevOverride;
        bool tabletChanged   = TabletBreakpointPx != _prevTablet;
        bool mobileChanged   = MobileBreakpointPx != _prevMobile;

        if (!overrideChanged && !tabletChanged && !mobileChanged)
            return;

        _prevOverride = Override;
        _prevTablet   = TabletBreakpointPx;
        _prevMobile   = MobileBreakpointPx;

        // An override wins over the measured width and is applied with no JS, so it works during
        // prerendering too.
        if (Override.HasValue)
        {
            SetDeviceClass(Override.Value);
            return;
        }

        // int.MaxValue marks that no width has been measured yet; without a width there is nothing
        // to classify, so the class keeps its current value until the first render measures it.
        if (_lastWidth != int.MaxValue)
            SetDeviceClass(Classify(_lastWidth));
    }

    /// <summary>
    /// JS interop is only available after the first render, so the module is loaded, the width
    /// measured and the resize subscription made just once here.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender)
            return;

        try
        {
            _module = await JSRuntime.InvokeAsync<IJSObjectReference>(
                "import",
                "./_content/QualaRix/js/evnobexResponsive.js");

            _dotNetRef = DotNetObjectReference.Create(this);

            int width = await _module.InvokeAsync<int>("getViewportWidth");
            _lastWidth = width;

            if (!Override.HasValue)
            {
                SetDeviceClass(Classify(width));
                // Called explicitly because the cascade changed after rendering had already
                // finished.
                StateHasChanged();
            }

            // Registers this instance by its id with a 150 delay value, then calls back into
            // OnViewportWidthChanged.
            await _module.InvokeVoidAsync("subscribe", _instanceId, _dotNetRef, 150);
        }
        catch
        {
            // JS failed to load or unavailable (e.g. prerendering); the current device class is kept.
        }
    }

    [JSInvokable]
    public async Task OnViewportWidthChanged(int widthPx)
    {
        // The width is recorded even while overridden, so clearing the override can reclassify at
        // once.
        _lastWidth = widthPx;

        if (Override.HasValue)
            return;

        var cls = Classify(widthPx);
        if (cls == _deviceClass)
            return;

        SetDeviceClass(cls);
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Both bounds are inclusive: with defaults, 480 is mobile, 481 to 1024 tablet, 1025 desktop.
    /// </summary>
    private EvnobexDeviceClass Classify(int widthPx) =>
        widthPx <= MobileBreakpointPx ? EvnobexDeviceClass.Mobile :
        widthPx <= TabletBreakpointPx ? EvnobexDeviceClass.Tablet :
        EvnobexDeviceClass.Desktop;

    private void SetDeviceClass(EvnobexDeviceClass cls)
    {
        if (_deviceClass == cls)
            return;

        _deviceClass = cls;

        // The callback is started and not awaited, so a slow or failing handler does not block the
        // class change.
        if (OnDeviceClassChanged.HasDelegate)
            _ = OnDeviceClassChanged.InvokeAsync(cls);
    }

    public async ValueTask DisposeAsync()
    {
        try
        {
            if (_module is not null)
            {
                await _module.InvokeVoidAsync("unsubscribe", _instanceId);
                await _module.DisposeAsync();
            }
        }
        catch
        {
            // JSDisconnected is expected when the circuit is torn down first.
        }

        // Released after unsubscribing so JS holds no live reference to a disposed component.
        _dotNetRef?.Dispose();
    }
}
