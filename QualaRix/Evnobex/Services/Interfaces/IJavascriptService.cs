using Evnobex.Entities;
using Microsoft.AspNetCore.Components;

namespace Evnobex.Services.Interfaces;

/// <summary>Browser measurements and helpers used by the Evnobex components (one per circuit).</summary>
public interface IJavascriptService
{
    event EventHandler<EvnobexSize>? OnWindowSizeChanged;
    event EventHandler<EvnobexSize>? OnElementSizeChanged;
    event EventHandler<EvnobexPosition>? OnElementPositionChanged;

    Task<EvnobexSize> GetBrowserDimensions();
    Task InitWindowSizeChangedListener();

    Task<bool> IsElementOffScreen(ElementReference element);
    Task<EvnobexSize> GetElementDimensions(ElementReference element);
    Task InitElementSizeChangedListener(ElementReference element);
    Task<EvnobexPosition> GetElementTopLeftPosition(ElementReference element);
    Task InitElementPositionChangedListener(ElementReference element);

    /// <summary>Loads a .wasm file and calls one of its exports with the given arguments.</summary>
    Task<object?> RunWasmFunction(string wasmFile, string functionName, List<string> args);

    /// <summary>Grows the font until the text would overflow or reaches the maximum; returns the new px size, or 0 when unchanged.</summary>
    Task<int> TextAutoScaleUp(ElementReference element, string? selector, int maxFontSize, bool waitForOverflowChange);

    /// <summary>Shrinks the font until the text fits or reaches the minimum; returns the new px size, or 0 when unchanged.</summary>
    Task<int> TextAutoScaleDown(ElementReference element, string? selector, int minFontSize, bool waitForTextChange);
}
