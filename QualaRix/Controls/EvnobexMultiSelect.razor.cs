/*
 * Code-behind for a Blazor multi-select that keeps the chosen strings in Value and shows a popup
 * of Items, narrowed by the typed filter text; items are toggled by click or keyboard. Each
 * accepted change copies Value into a new list, assigns it, then awaits ValueChanged followed by
 * OnSelectionChanged. With AllowCustom, typed text that matches no item and no selection can be
 * added, and it is remembered in _customItems so FilteredItems keeps listing it while selected.
 * Keyboard focus is an index over FilteredItems plus an optional trailing add-custom slot. A
 * culture-change subscription made in OnInitialized is removed in Dispose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Evnobex.Components.Common;

namespace Evnobex.Components.Controls;

public partial class EvnobexMultiSelect : IDisposable
{
    [Parameter] public bool Enabled { get; set; } = true;
    [Parameter] public List<string> Value { get; set; } = new();
    [Parameter] public List<string> Items { get; set; } = new();
    [Parameter] public EventCallback<List<string>> ValueChanged { get; set; }
    [Parameter] public EventCallback<List<string>> OnSelectionChanged { get; set; }
    [Parameter] public bool Filterable { get; set; } = true;
    [Parameter] public int MinFilterLength { get; set; } = 1;
    [Parameter] public string? Placeholder { get; set; }
    /// <summary>
    /// A supplied Placeholder wins; otherwise the text comes from L, falling back to the English
    /// default.
    /// </summary>
    private string EffectivePlaceholder => Placeholder ?? L("MultiSelect_Placeholder", "Select items...");
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public RenderFragment<string>? ItemTemplate { get; set; }
    [Parameter] public bool ForceOpen { get; set; }
    [Parameter] public bool HideScrollbar { get; set; }
    [Parameter] public string? Width { get; set; }
    [Parameter] public string? DropdownListWidth { get; set; }
    [Parameter] public string? DropdownListItemWidthPadding { get; set; }
    [Parameter] public string? DropdownListItemHeightPadding { get; set; }
    [Parameter] public string CssClass { get; set; } = "";
    [Parameter] public int? MaxSelections { get; set; }
    [Parameter] public bool AllowCustom { get; set; } = false;

    private string RootStyle => string.IsNullOrEmpty(Width) ? "" : $"width: {Width};";

    /// <summary>
    /// A DropdownListWidth of exactly "100%" is replaced by max-content; any other non-empty value
    /// is used as given.
    /// </summary>
    private string PopupStyle => string.IsNullOrEmpty(DropdownListWidth) ? "" :
        $"width: {(DropdownListWidth == "100%" ? "max-content" : DropdownListWidth)};";

    private string ItemPaddingStyle
    {
        get
        {
            var w = DropdownListItemWidthPadding;
            var h = DropdownListItemHeightPadding;
            // When only one padding is supplied the other gets a default, e.g. width padding "4px"
            // with no height padding yields "padding: 8px 4px;".
            if (string.IsNullOrEmpty(w) && string.IsNullOrEmpty(h)) return "";
            var vert = h ?? "8px";
            var horiz = w ?? "12px";
            return $"padding: {vert} {horiz};";
        }
    }

    [CascadingParameter] public EvnobexRootComponentBase? EvnobexAppState { get; set; }
    [CascadingParameter] public EvnobexCultureState? CultureState { get; set; }

    protected override void OnInitialized()
    {
        // The handler is attached only when the cascading state exists, and Dispose detaches it
        // under the same check.
        if (EvnobexAppState != null) EvnobexAppState.CultureChanged += OnCultureChanged;
    }

    /// <summary>
    /// InvokeAsync runs the re-render through the component's dispatcher, since the event may be
    /// raised outside a render cycle.
    /// </summary>
    private void OnCultureChanged() => InvokeAsync(StateHasChanged);

    public void Dispose()
    {
        if (EvnobexAppState != null) EvnobexAppState.CultureChanged -= OnCultureChanged;
    }

    /// <summary>
    /// Lookup order is CultureState, then EvnobexAppState, then the fallback.
    /// </summary>
    private string L(string key, string fallback) =>
        CultureState?.T(key) ?? EvnobexAppState?.T(key) ?? fallback;

    // Internal state
    private int _focusedIndex = -1;
    private string _filterText = "";
    /// <summary>
    /// Case-insensitive store of entered custom values; only ClearAll empties it, so a removed
    /// custom value stays here but is listed only while Value still contains it.
    /// </summary>
    private HashSet<string> _customItems = new(StringComparer.OrdinalIgnoreCase);

    protected override void OnParametersSet()
    {
        // ForceOpen reopens the popup on every parameter update, and ClosePopup refuses to close
        // while it is set.
        if (ForceOpen) _isOpen = true;
    }

    // ── Popup helpers ──

    private bool _isOpen;

    private List<string> FilteredItems
    {
        get
        {
            // Copying lets custom entries be appended without altering the Items parameter.
            var items = Items.ToList();

            // Include custom items that are selected
            if (AllowCustom)
            {
                foreach (var ci in _customItems)
                {
                    // The Value lookup uses the list's default comparison, while the duplicate
                    // check against items ignores case.
                    if (Value.Contains(ci) && !items.Contains(ci, StringComparer.OrdinalIgnoreCase))
                        items.Add(ci);
                }
            }

            // Text shorter than MinFilterLength shows everything, e.g. with a minimum of 3, typing
            // "ab" leaves the list unfiltered.
            if (!Filterable || string.IsNullOrEmpty(_filterText) || _filterText.Length < MinFilterLength)
                return items;

            return items.Where(item =>
                item.Contains(_filterText, StringComparison.OrdinalIgnoreCase)).ToList();
        }
    }

    /// <summary>
    /// The add option appears only when the trimmed text equals no item and no selected value,
    /// ignoring case.
    /// </summary>
    private bool ShowAddCustomOption =>
        AllowCustom && !string.IsNullOrEmpty(_filterText) &&
        !Items.Any(i => i.Equals(_filterText.Trim(), StringComparison.OrdinalIgnoreCase)) &&
        !Value.Any(v => v.Equals(_filterText.Trim(), StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// When the add option is shown, focus index FilteredItems.Count refers to it.
    /// </summary>
    private int TotalFocusableCount => FilteredItems.Count + (ShowAddCustomOption ? 1 : 0);

    // ── Event handlers ──

    private void HandleWrapperClick()
    {
        if (Disabled) return;
        if (!_isOpen) OpenPopup();
    }

    private void HandleInput(ChangeEventArgs e)
    {
        if (Disabled || !Filterable) return;
        if (!_isOpen) OpenPopup();
        _filterText = e.Value?.ToString() ?? "";
        // Focusing the first match lets Enter pick it immediately; -1 means nothing matches.
        _focusedIndex = FilteredItems.Count > 0 ? 0 : -1;
    }

    private void TogglePopup()
    {
        if (Disabled) return;
        if (_isOpen) ClosePopup();
        else OpenPopup();
    }

    private void OpenPopup()
    {
        _isOpen = true;
        _focusedIndex = -1;
        if (Filterable) _filterText = "";
    }

    private void ClosePopup()
    {
        if (ForceOpen) return;
        _isOpen = false;
        _filterText = "";
        _focusedIndex = -1;
    }

    private async Task ToggleItem(string item)
    {
        if (Value.Contains(item))
        {
            var updated = new List<string>(Value);
            updated.Remove(item);
            Value = updated;
        }
        else
        {
            // With MaxSelections 3 and three selected, adding is ignored and no callback fires,
            // while removing still works.
            if (MaxSelections.HasValue && Value.Count >= MaxSelections.Value) return;
            var updated = new List<string>(Value) { item };
            Value = updated;
        }
        // ValueChanged goes first so a two-way binding sees the new list before OnSelectionChanged
        // runs.
        await ValueChanged.InvokeAsync(Value);
        await OnSelectionChanged.InvokeAsync(Value);
    }

    private async Task RemoveItem(string item)
    {
        var updated = new List<string>(Value);
        updated.Remove(item);
        Value = updated;
        await ValueChanged.InvokeAsync(Value);
        await OnSelectionChanged.InvokeAsync(Value);
    }

    private async Task ClearAll()
    {
        Value = new List<string>();
        _filterText = "";
        _focusedIndex = -1;
        // Clearing custom entries too means they drop out of the popup list along with the
        // selection.
        _customItems.Clear();
        await ValueChanged.InvokeAsync(Value);
        await OnSelectionChanged.InvokeAsync(Value);
    }

    private async Task AddCustomFromFilter()
    {
        if (string.IsNullOrWhiteSpace(_filterText)) return;
        if (MaxSelections.HasValue && Value.Count >= MaxSelections.Value) return;

        var newItem = _filterText.Trim();
        // Recording the value before it joins Value keeps it visible in FilteredItems once the
        // filter is cleared.
        _customItems.Add(newItem);

        var updated = new List<string>(Value) { newItem };
        Value = updated;
        // Emptying the filter restores the full list and hides the add option.
        _filterText = "";
        _focusedIndex = -1;

        await ValueChanged.InvokeAsync(Value);
        await OnSelectionChanged.InvokeAsync(Value);
    }

    // ── Keyboard handlers ──

    private void HandleInputKeyDown(KeyboardEventArgs e)
    {
        if (Disabled) return;
        switch (e.Key)
        {
            case "ArrowDown":
                if (!_isOpen) OpenPopup();
                else MoveFocus(1);
                break;
            case "ArrowUp":
                if (_isOpen) MoveFocus(-1);
                break;
            case "Enter":
                // Enter toggles the focused item; if focus is on the add slot or unset while the
                // add option shows, the typed text is added instead.
                if (_isOpen && _focusedIndex >= 0 && _focusedIndex < FilteredItems.Count)
                {
                    // The task is discarded because this handler is synchronous.
                    _ = ToggleItem(FilteredItems[_focusedIndex]);
                }
                else if (_isOpen && ShowAddCustomOption && (_focusedIndex == FilteredItems.Count || _focusedIndex == -1))
                {
                    _ = AddCustomFromFilter();
                }
                else if (!_isOpen) OpenPopup();
                break;
            case "Escape":
                if (_isOpen) ClosePopup();
                break;
            case "Backspace":
                // Backspace with an empty filter removes the most recently added selection.
                if (string.IsNullOrEmpty(_filterText) && Value.Count > 0)
                {
                    var last = Value[^1];
                    _ = RemoveItem(last);
                }
                break;
        }
    }

    private async Task HandlePopupKeyDown(KeyboardEventArgs e)
    {
        switch (e.Key)
        {
            case "ArrowDown":
                MoveFocus(1);
                break;
            case "ArrowUp":
                MoveFocus(-1);
                break;
            case "Enter":
                if (_focusedIndex >= 0 && _focusedIndex < FilteredItems.Count)
                    await ToggleItem(FilteredItems[_focusedIndex]);
                else if (ShowAddCustomOption && _focusedIndex == FilteredItems.Count)
                    await AddCustomFromFilter();
                break;
            case "Escape":
                ClosePopup();
                break;
        }
    }

    private void MoveFocus(int direction)
    {
        var total = TotalFocusableCount;
        if (total == 0) return;
        _focusedIndex += direction;
        // Focus wraps: with 4 slots, moving up from 0 gives 3 and moving down from 3 gives 0;
        // moving down from the unset -1 gives 0.
        if (_focusedIndex < 0) _focusedIndex = total - 1;
        else if (_focusedIndex >= total) _focusedIndex = 0;
    }
}
