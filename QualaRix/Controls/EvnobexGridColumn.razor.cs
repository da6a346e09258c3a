using System;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;

namespace Evnobex.Components.Controls;

/// <summary>
/// Defines a column in a EvnobexGrid component.
/// Use within EvnobexGrid's ColumnGrid RenderFragment.
/// </summary>
/// <typeparam name="T">The type of data in the grid.</typeparam>
public class EvnobexGridColumn<T> : ComponentBase, IDisposable
{
    /// <summary>
    /// Reference to the parent EvnobexGrid component.
    /// </summary>
    [CascadingParameter]
    public EvnobexGrid<T>? ParentGrid { get; set; }

    /// <summary>
    /// Expression defining which property to display/edit.
    /// </summary>
    [Parameter] 
    public Expression<Func<T, object>>? Property { get; set; }

    /// <summary>
    /// Display title for the column header.
    /// </summary>
    [Parameter] 
    public string? Title { get; set; }

    /// <summary>
    /// Whether this column is sortable.
    /// </summary>
    [Parameter] 
    public bool Sortable { get; set; } = true;

    /// <summary>
    /// Whether this column is editable.
    /// </summary>
    [Parameter] 
    public bool Editable { get; set; } = true;

    /// <summary>
    /// Format string for displaying values (e.g., "C2" for currency).
    /// </summary>
    [Parameter] 
    public string? Format { get; set; }

    /// <summary>
    /// Width of the column (e.g., "100px", "20%").
    /// </summary>
    [Parameter] 
    public string? Width { get; set; }

    /// <summary>
    /// Custom CSS class for cells in this column.
    /// </summary>
    [Parameter] 
    public string CssClass { get; set; } = "";

    /// <summary>
    /// Custom RenderFragment for displaying values.
    /// If not provided, uses Format or ToString().
    /// </summary>
    [Parameter] 
    public RenderFragment<T>? DisplayTemplate { get; set; }

    /// <summary>
    /// Custom RenderFragment for edit mode.
    /// If not provided, uses a default input.
    /// </summary>
    [Parameter] 
    public RenderFragment<T>? EditTemplate { get; set; }

    /// <summary>
    /// Custom RenderFragment for the header cell.
    /// If not provided, uses Title.
    /// </summary>
    [Parameter] 
    public RenderFragment? HeaderTemplate { get; set; }

    // Internal compiled property getter for performance
    private Func<T, object?>? _compiledProperty;
    /// <summary>
    /// The compiled getter is cached on first use, so a later change to Property is never picked
    /// up. With no Property, every value reads as null.
    /// </summary>
    internal Func<T, object?> CompiledProperty => 
        _compiledProperty ??= Property?.Compile() ?? (_ => null);

    // Get property name for sorting/binding
    private string _propertyName = "";
    /// <summary>
    /// This stays empty when Property is null or is not a plain member access, for example x =&gt;
    /// x.A.B works but x =&gt; x.Name.Length + 1 does not.
    /// </summary>
    internal string PropertyName => _propertyName;

    // Get resolved title
    internal string ResolvedTitle => Title ?? _propertyName;

    /// <summary>
    /// The name must be resolved before registering with the grid, because the grid may read
    /// PropertyName or ResolvedTitle right away.
    /// </summary>
    protected override void OnInitialized()
    {
        if (Property != null)
        {
            _propertyName = GetPropertyName(Property);
        }
        
        ParentGrid?.AddColumn(this);
    }

    /// <summary>
    /// This unregisters from the grid, so a column removed from markup no longer renders.
    /// </summary>
    void IDisposable.Dispose()
    {
        ParentGrid?.RemoveColumn(this);
    }

    /// <summary>
    /// Extracts property name from expression like x => x.PropertyName
    /// </summary>
    private static string GetPropertyName(Expression<Func<T, object>> expression)
    {
        Expression body = expression.Body;
        
        // Handle conversion (for value types)
        if (body is UnaryExpression unary)
        {
            // A value type property arrives boxed as Convert(x.Age), so the cast is stripped to
            // reach the member.
            body = unary.Operand;
        }
        
        if (body is MemberExpression member)
        {
            return member.Member.Name;
        }
        
        // Anything other than a member access gives an empty name, so the column has no name to
        // sort or bind by.
        return "";
    }

    /// <summary>
    /// Gets the formatted value for display.
    /// </summary>
    internal string GetFormattedValue(T item)
    {
        var value = CompiledProperty(item);
        
        if (value == null)
            return "";
            
        if (!string.IsNullOrEmpty(Format) && value is IFormattable formattable)
        {
            // A null provider uses the current culture, so with Format "C2" the value 5 shows as
            // that culture's currency with two decimals.
            return formattable.ToString(Format, null);
        }
        
        return value.ToString() ?? "";
    }

    /// <summary>
    /// Gets the type of the property for edit template selection.
    /// </summary>
    internal Type GetPropertyType()
    {
        if (Property == null)
            return typeof(string);
            
        Expression body = Property.Body;
        
        if (body is UnaryExpression unary)
        {
            body = unary.Operand;
        }
        
        // This gives the real property type, such as int rather than object, because of the cast
        // stripped above.
        return body.Type;
    }
}
