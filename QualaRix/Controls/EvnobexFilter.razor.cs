using Evnobex.Components.Common;
using Evnobex.Entities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Evnobex.Components.Controls
{
    public partial class EvnobexFilter : ComponentBase, IDisposable
    {
        // Cascaded <see cref="EvnobexRootComponentBase"/> (nullable — falls back to English defaults).
        // Supplies the T() resource lookup.
        [CascadingParameter]
        public EvnobexRootComponentBase? EvnobexAppState { get; set; }

        // Cascaded EvnobexCultureState.
        // Falls back to EvnobexAppState when absent.
        [CascadingParameter]
        public EvnobexCultureState? CultureState { get; set; }

        /// <summary>
        /// Returns the translation for <paramref name="key"/> from the culture state,
        /// then from the app state, and otherwise <paramref name="fallback"/>.
        /// </summary>
        private string L(string key, string fallback)
        {
            return CultureState?.T(key)
                ?? EvnobexAppState?.T(key)
                ?? fallback;
        }

        /// <summary>
        /// Subscribes to culture changes raised by EvnobexRootComponentBase so the
        /// filter re-renders and labels refresh in the active language.
        /// </summary>
        protected override void OnInitialized()
        {
            // Only the cascaded app state's event is hooked. With no app state nothing is
            // subscribed, and Dispose checks the same way.
            if (EvnobexAppState != null)
                EvnobexAppState.CultureChanged += OnCultureChanged;
        }

        /// <summary>
        /// Culture events may be raised outside the renderer's synchronization context, so the
        /// re-render is marshalled through InvokeAsync. The returned task is not awaited.
        /// </summary>
        private void OnCultureChanged() => InvokeAsync(StateHasChanged);

        /// <summary>
        /// Unsubscribes from culture changes to avoid memory leaks.
        /// </summary>
        public void Dispose()
        {
            if (EvnobexAppState != null)
                EvnobexAppState.CultureChanged -= OnCultureChanged;
        }
        // ============================================================
        // Parameters
        // ============================================================

        /// <summary>
        /// Collection of filter columns, each representing a filterable field.
        /// </summary>
        [Parameter]
        public List<EvnobexFilterColumn> Columns { get; set; } = new();

        /// <summary>
        /// Whether the entire filter component is disabled. When true, the filter button is non-clickable.
        /// </summary>
        [Parameter]
        public bool Disabled { get; set; }

        /// <summary>
        /// Whether the filter container is visible. When false, nothing is rendered.
        /// </summary>
        [Parameter]
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// Size variant: 28px (Small), 36px (Medium, default), or 44px (Large).
        /// </summary>
        [Parameter]
        public EvnobexComponentSize Size { get; set; } = EvnobexComponentSize.Medium;

        /// <summary>
        /// Additional CSS class(es) for the root element.
        /// </summary>
        [Parameter]
        public string CssClass { get; set; } = "";

        /// <summary>
        /// Optional color for the badge background. Defaults to theme primary.
        /// </summary>
        [Parameter]
        public string? Color { get; set; }

        /// <summary>
        /// Custom icon content for the filter button trigger. When null, uses a default filter/funnel SVG icon.
        /// </summary>
        [Parameter]
        public RenderFragment? Icon { get; set; }

        /// <summary>
        /// Dimension of the filter popup. Passed directly to EvnobexDialogue Width.
        /// </summary>
        [Parameter]
        public string PopupWidth { get; set; } = "450px";

        // ============================================================
        // Localization Parameters
        // ============================================================

        /// <summary>
        /// Title displayed in the popup header. Overrides the localized text.
        /// </summary>
        [Parameter]
        public string? PopupTitle { get; set; }

        /// <summary>
        /// Text displayed on the Apply button. Overrides the localized text.
        /// </summary>
        [Parameter]
        public string? ApplyButtonText { get; set; }

        /// <summary>
        /// Text displayed on the Cancel button. Overrides the localized text.
        /// </summary>
        [Parameter]
        public string? CancelButtonText { get; set; }

        /// <summary>
        /// Text displayed on the Clear All button. Overrides the localized text.
        /// </summary>
        [Parameter]
        public string? ClearAllButtonText { get; set; }

        /// <summary>
        /// Variant for filter chips.
        /// </summary>
        [Parameter]
        public EvnobexChipVariant ChipVariant { get; set; } = EvnobexChipVariant.Soft;

        /// <summary>
        /// Whether to close the filter popup when the Apply button is clicked.
        /// </summary>
        [Parameter]
        public bool CloseFilterOnApply { get; set; }

        // ============================================================
        // Events
        // ============================================================

        /// <summary>
        /// Raised with all columns when the user clicks Apply.
        /// </summary>
        [Parameter]
        public EventCallback<EvnobexFilterEventArgs> OnFilterApplied { get; set; }

        /// <summary>
        /// Raised live as the user modifies values within the popup, before applying.
        /// </summary>
        [Parameter]
        public EventCallback<EvnobexFilterEventArgs> OnFilterChanged { get; set; }

        /// <summary>
        /// Raised with all columns when the user clicks Clear All.
        /// </summary>
        [Parameter]
        public EventCallback<EvnobexFilterEventArgs> OnFilterCleared { get; set; }

        /// <summary>
        /// Raised when the user removes a specific filter via its chip close button.
        /// </summary>
        [Parameter]
        public EventCallback<EvnobexFilterEventArgs> OnFilterRemoved { get; set; }

        // ============================================================
        // Internal State
        // ============================================================

        private bool _isPopupOpen;
        /// <summary>
        /// Keyed by column Id, so columns that share an Id share one entry and the last one written
        /// wins.
        /// </summary>
        private Dictionary<string, (object? Value, bool IsActive)> _snapshot = new();
        private string? _focusColumnId;

        // ============================================================
        // Computed Properties
        // ============================================================

        private string EffectivePopupTitle => PopupTitle ?? L("Filters", "Filters");
        private string EffectiveApplyText => ApplyButtonText ?? L("Apply", "Apply");
        private string EffectiveCancelText => CancelButtonText ?? L("Cancel", "Cancel");
        private string EffectiveClearAllText => ClearAllButtonText ?? L("ClearAll", "Clear All");

        /// <summary>
        /// Evaluated at render time against live values. A column applied earlier but emptied in
        /// the popup loses its chip and badge count before Apply is clicked.
        /// </summary>
        private IEnumerable<EvnobexFilterColumn> AppliedColumns => Columns.Where(c => c.IsApplied && c.HasValue());

        /// <summary>
        /// Re-enumerates the filter on every access.
        /// </summary>
        private int AppliedCount => AppliedColumns.Count();

        /// <summary>
        /// Medium and any other value fall through to the medium class.
        /// </summary>
        private string SizeCssClass => Size switch
        {
            EvnobexComponentSize.Small => "evnobex-filter-sm",
            EvnobexComponentSize.Large => "evnobex-filter-lg",
            _ => "evnobex-filter-md"
        };

        /// <summary>
        /// Chips are one step smaller than the control: Large gives Medium chips, while Small and
        /// Medium give Small chips.
        /// </summary>
        private EvnobexComponentSize ChipSize => Size switch
        {
            EvnobexComponentSize.Large => EvnobexComponentSize.Medium,
            _ => EvnobexComponentSize.Small
        };

        /// <summary>
        /// Null or empty yields no inline style, so the CSS primary colour variable applies.
        /// </summary>
        private string BadgeColorStyle => string.IsNullOrEmpty(Color)
            ? ""
            : $"background: {Color};";

        // ============================================================
        // Popup Logic
        // ============================================================

        private void OpenPopup(string? focusColumnId = null)
        {
            // Chip clicks also come through here, so this check covers them too.
            if (Disabled) return;
            // Taken on every open, so Cancel reverts to the state at the moment the popup opened.
            TakeSnapshot();
            _focusColumnId = focusColumnId;
            _isPopupOpen = true;
        }

        private async Task HandleApply()
        {
            // Mark active state — promote committed values to IsApplied
            foreach (var col in Columns)
            {
                // A column switched on but empty is never applied.
                col.IsApplied = col.IsActive && col.HasValue();
            }

            // When the popup stays open, re-snapshot so a later Cancel reverts only to this Apply,
            // not to the state before it.
            if (CloseFilterOnApply)
                _isPopupOpen = false;
            else
                TakeSnapshot();

            // Raised after IsApplied is updated, so the handler sees the committed flags.
            if (OnFilterApplied.HasDelegate)
                await OnFilterApplied.InvokeAsync(CreateEventArgs());
        }

        private void HandleCancel()
        {
            // Restores FilterValue and IsActive only. IsApplied keeps the result of the last
            // Apply.
            RestoreSnapshot();
            _isPopupOpen = false;
        }

        private async Task HandleClearAll()
        {
            // No snapshot or restore is involved, so the cleared state persists even though the
            // popup closes.
            foreach (var col in Columns)
                col.Clear();

            _isPopupOpen = false;

            if (OnFilterCleared.HasDelegate)
                await OnFilterCleared.InvokeAsync(CreateEventArgs());
        }

        /// <summary>
        /// Backdrop is handled although CloseOnBackdropClick is false. Any other close reason keeps
        /// the edits.
        /// </summary>
        private void HandleDialogueClose(EvnobexDialogueResult result)
        {
            // On Close (X), Backdrop, or Escape — revert uncommitted changes
            if (result.Reason is EvnobexDialogueCloseReason.Close
                              or EvnobexDialogueCloseReason.Backdrop
                              or EvnobexDialogueCloseReason.Escape)
            {
                RestoreSnapshot();
            }
        }

        private void HandleChipClick(EvnobexFilterColumn column)
        {
            OpenPopup(column.Id);
        }

        private async Task HandleChipClose(EvnobexFilterColumn column)
        {
            // The popup is not open here, so no snapshot is taken.
            column.Clear();

            // Removed fires first with the triggering column. Applied then fires with all columns
            // so the host can re-query.
            if (OnFilterRemoved.HasDelegate)
                await OnFilterRemoved.InvokeAsync(CreateEventArgs(column));

            // Also fire OnFilterApplied so host pages re-query — treating remove as applied
            if (OnFilterApplied.HasDelegate)
                await OnFilterApplied.InvokeAsync(CreateEventArgs());
        }

        private void HandleSwitchToggle(EvnobexFilterColumn column, bool value)
        {
            // Unlike value edits, a switch toggle does not raise OnFilterChanged.
            column.IsActive = value;
        }

        // ============================================================
        // Value Change Handlers (per data type)
        //
        // Convention: writes the live value, and flips IsActive only when
        // HasValue() crosses the empty boundary (false→true = activate,
        // true→false = deactivate). Never fights the switch along the way.
        // ============================================================

        /// <summary>
        /// Flips IsActive in lockstep with HasValue() when — and only when —
        /// the column crosses the empty ↔ has-value boundary. Never fights an
        /// explicit switch toggle.
        /// </summary>
        private void SyncActiveOnBoundary(EvnobexFilterColumn col, bool hadValueBefore)
        {
            var hasValueNow = col.HasValue();
            // Example: typing "ab" then "abc" does not cross the boundary, so a switch the user
            // turned off stays off.
            if (hadValueBefore == hasValueNow) return;

            // "" to "a" turns the switch on, and "a" to "" turns it off.
            col.IsActive = hasValueNow; // empty → filled = activate, filled → empty = deactivate
        }

        private async Task HandleStringChanged(EvnobexFilterColumn col, string? value)
        {
            var had = col.HasValue();
            col.StringValue = value;
            SyncActiveOnBoundary(col, had);
            await NotifyChanged(col);
        }

        /// <summary>
        /// The input shows 0 for a null value, and any change stores a non-null decimal.
        /// </summary>
        private async Task HandleNumericChanged(EvnobexFilterColumn col, decimal value)
        {
            var had = col.HasValue();
            col.NumericValue = value;
            SyncActiveOnBoundary(col, had);
            await NotifyChanged(col);
        }

        private async Task HandleDateChanged(EvnobexFilterColumn col, DateTime? value)
        {
            var had = col.HasValue();
            col.DateValue = value;
            SyncActiveOnBoundary(col, had);
            await NotifyChanged(col);
        }

        /// <summary>
        /// The checkbox shows false for a null value, and any change stores a non-null bool.
        /// </summary>
        private async Task HandleBoolChanged(EvnobexFilterColumn col, bool value)
        {
            var had = col.HasValue();
            col.BooleanValue = value;
            SyncActiveOnBoundary(col, had);
            await NotifyChanged(col);
        }

        private async Task HandleDropdownChanged(EvnobexFilterColumn col, string? value)
        {
            var had = col.HasValue();
            col.StringValue = value;
            SyncActiveOnBoundary(col, had);
            await NotifyChanged(col);
        }

        private async Task HandleMultiSelectChanged(EvnobexFilterColumn col, List<string> value)
        {
            var had = col.HasValue();
            col.MultiSelectValue = value;
            SyncActiveOnBoundary(col, had);
            await NotifyChanged(col);
        }

        private async Task HandleDateRangeStartChanged(EvnobexFilterColumn col, DateTime? value)
        {
            var had = col.HasValue();
            // Created on the first edit so start and end can be set independently. Rendering uses
            // a throwaway range while this is null.
            col.DateRangeValue ??= new EvnobexFilterDateRange();
            col.DateRangeValue.StartDate = value;
            SyncActiveOnBoundary(col, had);
            await NotifyChanged(col);
        }

        private async Task HandleDateRangeEndChanged(EvnobexFilterColumn col, DateTime? value)
        {
            var had = col.HasValue();
            col.DateRangeValue ??= new EvnobexFilterDateRange();
            col.DateRangeValue.EndDate = value;
            SyncActiveOnBoundary(col, had);
            await NotifyChanged(col);
        }

        private async Task NotifyChanged(EvnobexFilterColumn col)
        {
            if (OnFilterChanged.HasDelegate)
                await OnFilterChanged.InvokeAsync(CreateEventArgs(col));
        }

        // ============================================================
        // Snapshot / Restore
        //
        // Captures each column's FilterValue (copying date ranges and
        // multi-select lists) plus IsActive, so Cancel can revert edits.
        // ============================================================

        private void TakeSnapshot()
        {
            _snapshot.Clear();
            foreach (var col in Columns)
            {
                object? value;
                switch (col.DataType)
                {
                    // The range is edited in place by its start and end handlers. Without a copy,
                    // the snapshot would change along with the live value and Cancel could not
                    // revert it.
                    case EvnobexFilterDataType.DateRange when col.DateRangeValue is not null:
                        value = new EvnobexFilterDateRange
                        {
                            StartDate = col.DateRangeValue.StartDate,
                            EndDate = col.DateRangeValue.EndDate
                        };
                        break;
                    // A copy keeps the snapshot separate from the list instance held by the
                    // column.
                    case EvnobexFilterDataType.MultiSelect when col.MultiSelectValue is not null:
                        value = new List<string>(col.MultiSelectValue);
                        break;
                    // Covers the other data types and a null range or list.
                    default:
                        value = col.FilterValue;
                        break;
                }

                _snapshot[col.Id] = (value, col.IsActive);
            }
        }

        private void RestoreSnapshot()
        {
            foreach (var col in Columns)
            {
                // Columns added after the snapshot was taken have no entry and keep their current
                // values.
                if (_snapshot.TryGetValue(col.Id, out var snap))
                {
                    // A copy is made again so the column never shares an instance with the
                    // snapshot. A second restore therefore still sees the original values.
                    object? value = snap.Value switch
                    {
                        List<string> list => new List<string>(list),
                        EvnobexFilterDateRange range => new EvnobexFilterDateRange
                        {
                            StartDate = range.StartDate,
                            EndDate = range.EndDate
                        },
                        _ => snap.Value
                    };

                    col.FilterValue = value;
                    col.IsActive = snap.IsActive;
                }
            }
        }

        // ============================================================
        // Event Args Helper
        // ============================================================

        private EvnobexFilterEventArgs CreateEventArgs(EvnobexFilterColumn? triggering = null) => new()
        {
            Columns = Columns,
            TriggeringColumn = triggering
        };
    }
}
