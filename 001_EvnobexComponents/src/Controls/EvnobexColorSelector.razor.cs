using System.Globalization;
using Evnobex.Components.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Evnobex.Components.Controls;

/// <summary>
/// A colour picker: the browser's colour input, with an opacity slider when <see cref="ShowAlpha"/> is set and a
/// button that picks a colour from the screen (the browser's EyeDropper) when <see cref="ShowEyeDropper"/> is set.
/// The value is "#rrggbb", or "#rrggbbaa" while the opacity is below full.
/// </summary>
public partial class EvnobexColorSelector : ComponentBase, IAsyncDisposable
{
    [Inject] private IJSRuntime JS { get; set; } = default!;
    private IJSObjectReference? _module;

    [CascadingParameter] public EvnobexRootComponentBase? EvnobexAppState { get; set; }
    [CascadingParameter] public EvnobexCultureState? CultureState { get; set; }

    private string L(string key, string fallback) => CultureState?.T(key) ?? EvnobexAppState?.T(key) ?? fallback;

    [Parameter] public string? Value { get; set; }
    [Parameter] public EventCallback<string> ValueChanged { get; set; }
    [Parameter] public EvnobexComponentSize Size { get; set; } = EvnobexComponentSize.Medium;
    [Parameter] public bool ShowAlpha { get; set; }
    [Parameter] public bool ShowEyeDropper { get; set; }
    [Parameter] public string CssClass { get; set; } = "";

    private int _alpha = 255;

    private string SizeCssClass => Size switch
    {
        EvnobexComponentSize.Small => "evnobex-color-selector-sm",
        EvnobexComponentSize.Large => "evnobex-color-selector-lg",
        _ => ""
    };

    /// <summary>The colour part of the value for the colour input, which takes only "#rrggbb".</summary>
    private string RgbHex => Value is { Length: >= 7 } v && v[0] == '#' ? v[..7].ToLowerInvariant() : "#000000";

    protected override void OnParametersSet()
    {
        if (Value is { Length: 9 } v && v[0] == '#' && int.TryParse(v[7..], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int a))
            _alpha = a;
    }

    private Task OnColorChanged(ChangeEventArgs e) => SetAsync(e.Value?.ToString() ?? RgbHex);

    private Task OnAlphaChanged(ChangeEventArgs e)
    {
        _alpha = int.TryParse(e.Value?.ToString(), out int a) ? Math.Clamp(a, 0, 255) : 255;
        return SetAsync(RgbHex);
    }

    private async Task PickFromScreen()
    {
        _module ??= await JS.InvokeAsync<IJSObjectReference>("import", "./_content/QualaRix/js/evnobexColorSelector.js");
        var picked = await _module.InvokeAsync<string?>("pickScreenColor");
        if (picked != null) await SetAsync(picked);
    }

    private async Task SetAsync(string rgbHex)
    {
        Value = _alpha < 255 ? rgbHex + _alpha.ToString("x2") : rgbHex;
        await ValueChanged.InvokeAsync(Value);
    }

    public async ValueTask DisposeAsync()
    {
        if (_module != null)
        {
            try { await _module.DisposeAsync(); } catch (JSDisconnectedException) { }
        }
    }
}
