using System.Globalization;
using Evnobex.Ai.Abstractions;
using Microsoft.AspNetCore.Components;

namespace Evnobex.Components.Common;

/// <summary>
/// The application state that a root component cascades to every Evnobex component (received as
/// <c>EvnobexAppState</c>): translations, the culture and the AI vendor keys.
/// </summary>
public abstract class EvnobexRootComponentBase : ComponentBase, IDisposable
{
    protected EvnobexRootComponentBase() => CultureState.CultureChanged += RaiseCultureChanged;

    /// <summary>The culture and translation state cascaded beside this root.</summary>
    public EvnobexCultureState CultureState { get; } = new();

    [Parameter] public EvnobexAiVendorKeys? AiVendorKeys { get; set; }

    public event Action? CultureChanged;

    /// <summary>The translation for <paramref name="key"/>, or null when there is none.</summary>
    public string? T(string key)
    {
        var text = CultureState.T(key);
        return text == key ? null : text;
    }

    public string? T(string key, params object[] args)
    {
        var text = CultureState.T(key, args);
        return text == key ? null : text;
    }

    public CultureInfo GetCultureInfo() => CultureState.GetCultureInfo();

    void RaiseCultureChanged() => CultureChanged?.Invoke();

    public virtual void Dispose() => CultureState.CultureChanged -= RaiseCultureChanged;
}
