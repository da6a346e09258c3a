using Evnobex.Components.Common;
using Microsoft.AspNetCore.Components;
using System;
using System.Threading.Tasks;

namespace Evnobex.Components.Controls;

/// <summary>
/// Date-only picker: the calendar of <see cref="EvnobexDateTimeSelector"/> without its time part.
/// Value always holds midnight of the chosen day.
/// </summary>
public partial class EvnobexDateSelector : ComponentBase, IDisposable
{
    [Parameter] public DateTime? Value { get; set; }
    [Parameter] public EventCallback<DateTime?> ValueChanged { get; set; }
    [Parameter] public DateTime? Min { get; set; }
    [Parameter] public DateTime? Max { get; set; }
    [Parameter] public string? Placeholder { get; set; }

    [CascadingParameter] public EvnobexRootComponentBase? EvnobexAppState { get; set; }
    [CascadingParameter] public EvnobexCultureState? CultureState { get; set; }

    private string L(string key, string fallback)
        => CultureState?.T(key) ?? EvnobexAppState?.T(key) ?? fallback;

    private string EffectivePlaceholder => Placeholder ?? L("DateSelector_Placeholder", "Select a date...");

    protected override void OnInitialized()
    {
        // Removed in Dispose.
        if (EvnobexAppState != null)
            EvnobexAppState.CultureChanged += OnCultureChanged;
    }

    private void OnCultureChanged() => InvokeAsync(StateHasChanged);

    private async Task OnValueChanged(DateTime? value)
    {
        // The calendar adds its time of day ("Now" adds the clock's); only the day is kept.
        Value = value?.Date;
        await ValueChanged.InvokeAsync(Value);
    }

    public void Dispose()
    {
        if (EvnobexAppState != null)
            EvnobexAppState.CultureChanged -= OnCultureChanged;
    }
}
