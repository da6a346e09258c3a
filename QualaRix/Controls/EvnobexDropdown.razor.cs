using Evnobex.Components.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Evnobex.Components.Controls
{
    /// <summary>
    /// A lightweight dropdown replacement for Kendo UI DropDownList.
    /// Renders a div + input based dropdown with keyboard navigation
    /// and optional type-ahead filtering.
    ///
    /// Usage: <code>&lt;EvnobexDropdown @bind-Value="selectedItem" Items="dataSource" Enabled="!IsReadOnly" /&gt;</code>
    /// With formatting: <code>&lt;EvnobexDropdown @bind-Value="selection" Items="items"&gt;&lt;ItemTemplate&gt;&lt;span&gt;@context&lt;/span&gt;&lt;/ItemTemplate&gt;&lt;/EvnobexDropdown&gt;</code>
    /// </summary>
    public partial class EvnobexDropdown : ComponentBase, System.IDisposable
    {
        /// <summary>
        /// Whether the control is shown. When false, the control is not rendered.
        /// </summary>
        [Parameter]
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// The currently selected value. Supports two-way binding via @bind-Value.
        /// </summary>
        [Parameter]
        public string Value { get; set; } = "";

        /// <summary>
        /// Callback invoked when the selected value changes. Used with @bind-Value for two-way binding.
        /// </summary>
        [Parameter]
        public EventCallback<string> ValueChanged { get; set; }

        /// <summary>
        /// The list of items to display in the dropdown list.
        /// </summary>
        [Parameter]
        public List<string> Items { get; set; } = new();

        /// <summary>
        /// Callback invoked when the user selects an item from the list.
        /// </summary>
        [Parameter]
        public EventCallback<string> OnSelectionChanged { get; set; }

        /// <summary>
        /// Placeholder text shown when no value is selected.
        /// </summary>
        [Parameter]
        public string Placeholder { get; set; }

        private string EffectivePlaceholder => Placeholder ?? L("Dropdown_Placeholder", "Select an item...");
        /// <summary>
        /// Whether the dropdown supports type-ahead filtering of items.
        /// </summary>
        [Parameter]
        public bool Filterable { get; set; } = false;

        /// <summary>
        /// Minimum number of characters required before filtering begins.
        /// </summary>
        [Parameter]
        public int MinFilterLength { get; set; } = 1;

        /// <summary>
        /// Whether the control is disabled (not interactive). Shows a visual
        /// indication that the control is grayed out. Different from <see cref="Enabled"/>
        /// which hides the control entirely.
        /// </summary>
        [Parameter]
        public bool Disabled { get; set; } = false;

        /// <summary>
        /// Optional template for rendering individual items in the dropdown list.
        /// Content renders at item level (real DOM nodes). Each item gets minimal
        /// spacing padding. Falls back to plain string display when null.
        /// Usage: <c>&lt;ItemTemplate&gt;&lt;span&gt;@context&lt;/span&gt;&lt;/ItemTemplate&gt;</c>
        /// </summary>
        [Parameter]
        public RenderFragment<string> ItemTemplate { get; set; }

        /// <summary>
        /// When true, keeps the dropdown popup permanently open with no backdrop and no click-to-close.
        /// Ideal for inline usage within tables or containers.
        /// </summary>
        [Parameter]
        public bool ForceOpen { get; set; } = false;

        /// <summary>
        /// Sets the CSS width of the dropdown control.
        /// Examples: "100%", "200px", "250px", "auto"
        /// </summary>
        [Parameter]
        public string Width { get; set; }

        /// <summary>
        /// The width of the dropdown list popup. (Matches KendoDropDownList DropdownListWidth)
        /// Left empty by default.
        /// </summary>
        [Parameter]
        public string DropdownListWidth { get; set; }

        /// <summary>
        /// Per-item horizontal padding (left/right).
        /// Common values: "12px", "1rem", "20px"
        /// </summary>
        [Parameter]
        public string DropdownListItemWidthPadding { get; set; }

        /// <summary>
        /// Per-item vertical padding (top/bottom).
        /// Common values: "4px", "0.5rem", "10px"
        /// </summary>
        [Parameter]
        public string DropdownListItemHeightPadding { get; set; }

        /// <summary>
        /// Whether the popup scrollbar is hidden (default: true).
        /// </summary>
        [Parameter]
        public bool HideScrollbar { get; set; } = true;

        /// <summary>
        /// Additional CSS class for the root container.
        /// </summary>
        [Parameter]
        public string CssClass { get; set; } = "";

        // ---- Internal state ----
        private bool _isOpen;
        private int _focusedIndex = -1;
        private string _filterText = "";

        /// <summary>
        /// An empty Width writes no style, so the CSS inline-block sizing applies.
        /// </summary>
        private string RootStyle => string.IsNullOrEmpty(Width) ? "" : $"width: {Width};";

        private string PopupStyle
        {
            get
            {
                if (string.IsNullOrEmpty(DropdownListWidth)) return "";
                // A width of "100%" becomes max-content, so the popup sizes to its widest item.
                // The popup CSS already stretches it to the input's width through left: 0 and
                // right: 0.
                var cssWidth = DropdownListWidth == "100%" ? "max-content" : DropdownListWidth;
                return $"width: {cssWidth};";
            }
        }

        private string ItemPaddingStyle
        {
            get
            {
                var wPad = DropdownListItemWidthPadding;
                var hPad = DropdownListItemHeightPadding;
                // With neither padding set, no inline style is written and the CSS class padding
                // applies, including the smaller template padding.
                if (string.IsNullOrEmpty(wPad) && string.IsNullOrEmpty(hPad))
                    return "";
                // These defaults match the item padding in the CSS, so setting only one side
                // leaves the other unchanged. For example, a width padding of "20px" alone gives
                // "padding: 8px 20px;".
                var vert = hPad ?? "8px";
                var horiz = wPad ?? "12px";
                return $"padding: {vert} {horiz};";
            }
        }

        protected override void OnParametersSet()
        {
            // The popup is forced open on every parameter update. Switching ForceOpen back to
            // false does not close it here.
            if (ForceOpen)
            {
                _isOpen = true;
            }
        }

        // ---- Localization ----
        [CascadingParameter] public EvnobexRootComponentBase EvnobexAppState { get; set; } = null!;
        [CascadingParameter] public Evnobex.Components.Common.EvnobexCultureState? CultureState { get; set; }

        /// <summary>
        /// Lookup order is the cascaded culture state, then the app state, then the built-in
        /// fallback text.
        /// </summary>
        private string L(string key, string fallback) => CultureState?.T(key) ?? EvnobexAppState?.T(key) ?? fallback;

        protected override void OnInitialized()
        {
            // This subscription is removed in Dispose. Without that, the app state would keep
            // calling a disposed component.
            if (EvnobexAppState != null) EvnobexAppState.CultureChanged += OnCultureChanged;
        }

        private void OnCultureChanged()
        {
            // InvokeAsync is used because the culture event may be raised outside the renderer's
            // synchronization context.
            InvokeAsync(StateHasChanged);
        }

        private string InputDisplayText
        {
            get
            {
                // While a filterable popup is open, the input shows the typed filter instead of
                // Value. It shows Value again once the popup closes.
                if (!Filterable || !_isOpen) return Value;
                return _filterText;
            }
        }

        private List<string> FilteredItems
        {
            get
            {
                // Filtering starts only once the typed text reaches MinFilterLength. Below that
                // the full Items list is shown. With the default of 1, a single character already
                // filters.
                if (!Filterable || string.IsNullOrEmpty(_filterText) || _filterText.Length < MinFilterLength)
                    return Items;

                // The match is a case-insensitive substring, so "an" matches "Banana".
                return Items.Where(item =>
                    item.Contains(_filterText, System.StringComparison.OrdinalIgnoreCase)).ToList();
            }
        }

        private void HandleInputClick()
        {
            if (Disabled) return;
            // In filterable mode a click only opens the popup, so clicking into the text to place
            // the caret does not close it.
            if (!Filterable)
            {
                TogglePopup();
            }
            else if (!_isOpen)
            {
                OpenPopup();
            }
        }

        private void HandleInput(ChangeEventArgs e)
        {
            if (Disabled || !Filterable) return;
            if (!_isOpen) OpenPopup();
            _filterText = e.Value?.ToString() ?? "";
            // Each keystroke focuses the first match, so Enter picks it right away. With no
            // matches the index is -1 and Enter does nothing.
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

            if (Filterable)
            {
                // The filter is cleared before Value is looked up, so the index refers to the
                // unfiltered list that is about to be shown.
                _filterText = "";
            }

            if (!string.IsNullOrEmpty(Value))
            {
                // IndexOf is an exact, case-sensitive match. A Value that is not in Items leaves
                // nothing focused.
                var idx = FilteredItems.IndexOf(Value);
                if (idx >= 0) _focusedIndex = idx;
            }
        }

        private void ClosePopup()
        {
            // With ForceOpen the popup stays open, but a selection is still committed and
            // reported.
            if (ForceOpen) return;
            _isOpen = false;
            _filterText = "";
            _focusedIndex = -1;
        }

        private async Task SelectItem(string item)
        {
            // Value is set locally before the callbacks, so this component shows the new item even
            // if the parent does not bind it back.
            Value = item;
            ClosePopup();
            await ValueChanged.InvokeAsync(Value);
            await OnSelectionChanged.InvokeAsync(Value);
        }

        private async Task ClearSelection()
        {
            // Clearing does not open or close the popup. It only resets the value, the filter and
            // the focus.
            Value = "";
            _filterText = "";
            _focusedIndex = -1;
            await ValueChanged.InvokeAsync(Value);
            await OnSelectionChanged.InvokeAsync(Value);
        }

        private void HandleInputKeyDown(KeyboardEventArgs e)
        {
            if (Disabled) return;
            switch (e.Key)
            {
                case "ArrowDown":
                    // The first ArrowDown only opens the popup and focuses the current value.
                    // Later presses move the focus.
                    if (!_isOpen) OpenPopup();
                    else MoveFocus(1);
                    break;

                case "ArrowUp":
                    if (_isOpen) MoveFocus(-1);
                    break;

                case "Enter":
                    // The bounds check guards an index that no longer fits after the list shrinks.
                    if (_isOpen && _focusedIndex >= 0 && _focusedIndex < FilteredItems.Count)
                        SelectItem(FilteredItems[_focusedIndex]);
                    else if (!_isOpen)
                        OpenPopup();
                    break;

                case "Escape":
                    if (_isOpen) ClosePopup();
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
                        await SelectItem(FilteredItems[_focusedIndex]);
                    break;

                case "Escape":
                    ClosePopup();
                    break;
            }
        }

        private void MoveFocus(int direction)
        {
            var items = FilteredItems;
            if (items.Count == 0) return;

            _focusedIndex += direction;
            // Focus wraps at both ends. ArrowUp from the first item, or from no focus at -1, lands
            // on the last item. ArrowDown past the last item goes back to 0.
            if (_focusedIndex < 0) _focusedIndex = items.Count - 1;
            else if (_focusedIndex >= items.Count) _focusedIndex = 0;
        }

        public void Dispose()
        {
            if (EvnobexAppState != null) EvnobexAppState.CultureChanged -= OnCultureChanged;
        }
    }
}
