using System.Globalization;
using System.Reflection;
using Microsoft.AspNetCore.Components;

namespace Evnobex.Components.Controls;

/// <summary>
/// Table of Items with one column per EvnobexGridColumn placed in ColumnGrid. Sortable headers
/// sort on click, rows select on click per SelectionMode, and a double-clicked editable cell
/// opens its editor.
/// </summary>
/// <typeparam name="T">The type of data in the grid.</typeparam>
public partial class EvnobexGrid<T> : ComponentBase
{
    /// <summary>
    /// The rows to show.
    /// </summary>
    [Parameter]
    public IEnumerable<T>? Items { get; set; }

    /// <summary>
    /// The EvnobexGridColumn definitions.
    /// </summary>
    [Parameter]
    public RenderFragment? ColumnGrid { get; set; }

    [Parameter]
    public EvnobexGridSelectionMode SelectionMode { get; set; }

    /// <summary>
    /// The selected rows; use with @bind-SelectedItems.
    /// </summary>
    [Parameter]
    public List<T> SelectedItems { get; set; } = new();

    [Parameter]
    public EventCallback<List<T>> SelectedItemsChanged { get; set; }

    private readonly List<EvnobexGridColumn<T>> _columns = new();
    private EvnobexGridColumn<T>? _sortColumn;
    private EvnobexGridSortDirection _sortDirection;
    private (T Item, EvnobexGridColumn<T> Column)? _editing;
    private ElementReference _editorRef;
    private bool _focusEditor;

    internal void AddColumn(EvnobexGridColumn<T> column)
    {
        _columns.Add(column);
        StateHasChanged();
    }

    internal void RemoveColumn(EvnobexGridColumn<T> column)
    {
        _columns.Remove(column);
        if (_sortColumn == column)
            _sortColumn = null;
        StateHasChanged();
    }

    /// <summary>
    /// A column sorts only when it allows it and names a property (see PropertyName).
    /// </summary>
    private static bool IsSortable(EvnobexGridColumn<T> column) =>
        column.Sortable && column.PropertyName != "";

    /// <summary>
    /// Items in the current sort order; the sort is stable, so equal values keep their order.
    /// </summary>
    private IEnumerable<T> SortedItems
    {
        get
        {
            var items = Items ?? Enumerable.Empty<T>();
            if (_sortColumn == null)
                return items;
            return _sortDirection == EvnobexGridSortDirection.Descending
                ? items.OrderByDescending(_sortColumn.CompiledProperty)
                : items.OrderBy(_sortColumn.CompiledProperty);
        }
    }

    /// <summary>
    /// The first click on a header sorts ascending, each further click on it flips the direction.
    /// </summary>
    private void HandleHeaderClick(EvnobexGridColumn<T> column)
    {
        if (!IsSortable(column))
            return;

        _sortDirection = _sortColumn == column && _sortDirection == EvnobexGridSortDirection.Ascending
            ? EvnobexGridSortDirection.Descending
            : EvnobexGridSortDirection.Ascending;
        _sortColumn = column;
    }

    private bool IsSelected(T item) => SelectedItems.Contains(item);

    /// <summary>
    /// Single selects the clicked row only; Multi adds or removes it.
    /// </summary>
    private async Task HandleRowClick(T item)
    {
        if (SelectionMode == EvnobexGridSelectionMode.None)
            return;

        List<T> selected;
        if (SelectionMode == EvnobexGridSelectionMode.Single)
        {
            selected = new List<T> { item };
        }
        else
        {
            selected = new List<T>(SelectedItems);
            if (!selected.Remove(item))
                selected.Add(item);
        }

        SelectedItems = selected;
        await SelectedItemsChanged.InvokeAsync(selected);
    }

    // ============================================================
    // Cell editing
    // ============================================================

    /// <summary>
    /// The writable property of T that PropertyName names, or null.
    /// </summary>
    private static PropertyInfo? EditProperty(EvnobexGridColumn<T> column)
    {
        var property = column.PropertyName == "" ? null : typeof(T).GetProperty(column.PropertyName);
        return property is { CanWrite: true } ? property : null;
    }

    /// <summary>
    /// Property type without Nullable, which picks the default editor.
    /// </summary>
    private static Type EditType(EvnobexGridColumn<T> column)
    {
        var type = column.GetPropertyType();
        return Nullable.GetUnderlyingType(type) ?? type;
    }

    /// <summary>
    /// An editable column edits with its EditTemplate, or else with a default input when it names
    /// a writable property of a simple type (text, number, bool, date).
    /// </summary>
    private static bool CanEdit(EvnobexGridColumn<T> column) =>
        column.Editable && (column.EditTemplate != null
            || (EditProperty(column) != null && typeof(IConvertible).IsAssignableFrom(EditType(column)) && !EditType(column).IsEnum));

    private bool IsEditing(T item, EvnobexGridColumn<T> column) =>
        _editing is { } e && e.Column == column && EqualityComparer<T>.Default.Equals(e.Item, item);

    private void StartEdit(T item, EvnobexGridColumn<T> column)
    {
        if (!CanEdit(column))
            return;
        _editing = (item, column);
        _focusEditor = column.EditTemplate == null;
    }

    private void EndEdit() => _editing = null;

    private static string InputType(Type type) => type == typeof(DateTime) ? "date"
        : type == typeof(string) || type == typeof(char) ? "text"
        : "number";

    /// <summary>
    /// Current value as the default input expects it: invariant numbers, yyyy-MM-dd dates.
    /// </summary>
    private static string? EditValue(T item, EvnobexGridColumn<T> column) => column.CompiledProperty(item) switch
    {
        DateTime date => date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
        IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
        var value => value?.ToString()
    };

    /// <summary>
    /// Writes the input's value to the item's property, converted to the property type; an empty
    /// input stores null (the type's default for a value type).
    /// </summary>
    private void CommitEdit(T item, EvnobexGridColumn<T> column, object? raw)
    {
        var type = EditType(column);
        var value = raw is string text && type != typeof(string)
            ? (text == "" ? null : Convert.ChangeType(text, type, CultureInfo.InvariantCulture))
            : raw;
        EditProperty(column)?.SetValue(item, value);
        _editing = null;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_focusEditor)
        {
            _focusEditor = false;
            await _editorRef.FocusAsync();
        }
    }
}
