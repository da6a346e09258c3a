/*
 * Holds the start and end of a date range for two-way binding and re-renders when the app culture
 * changes. Each change handler stores the new value locally before raising its callback, so the
 * component shows the change even when no parent binds it. The culture subscription made in
 * OnInitialized is removed in Dispose.
 */
using Evnobex.Components.Common;
using Microsoft.AspNetCore.Components;
using System;
using System.Threading.Tasks;

namespace Evnobex.Components.Controls;

/// <summary>
/// Two date selectors for a start and an end day. The start cannot be picked after the end, nor
/// the end before the start.
/// </summary>
public partial class EvnobexDateRangeSelector : ComponentBase, IDisposable
{
    [Parameter] public DateTime? StartDate { get; set; }
    [Parameter] public DateTime? EndDate { get; set; }
    [Parameter] public EventCallback<DateTime?> StartDateChanged { get; set; }
    [Parameter] public EventCallback<DateTime?> EndDateChanged { get; set; }
    [Parameter] public DateTime? Min { get; set; }
    [Parameter] public DateTime? Max { get; set; }

    [CascadingParameter] public EvnobexRootComponentBase? EvnobexAppState { get; set; }
    [CascadingParameter] public EvnobexCultureState? CultureState { get; set; }

    private string L(string key, string fallback)
        => CultureState?.T(key) ?? EvnobexAppState?.T(key) ?? fallback;

    protected override void OnInitialized()
    {
        // Removed in Dispose.
        if (EvnobexAppState != null)
            EvnobexAppState.CultureChanged += OnCultureChanged;
    }

    /// <summary>
    /// InvokeAsync dispatches the re-render onto the renderer's synchronization context, whichever
    /// thread raised CultureChanged.
    /// </summary>
    private void OnCultureChanged() => InvokeAsync(StateHasChanged);

    /// <summary>
    /// The local update comes first so the bound value is current before the parent's callback
    /// runs.
    /// </summary>
    private async Task OnStartDateChanged(DateTime? value)
    {
        StartDate = value;
        await StartDateChanged.InvokeAsync(value);
    }

    private async Task OnEndDateChanged(DateTime? value)
    {
        EndDate = value;
        await EndDateChanged.InvokeAsync(value);
    }

    public void Dispose()
    {
        if (EvnobexAppState != null)
            EvnobexAppState.CultureChanged -= OnCultureChanged;
    }
}
