using System.Globalization;

namespace Evnobex.Components.Controls;

/// <summary>
/// One filterable field of an EvnobexFilter. The value lives in the slot that matches DataType.
/// </summary>
public class EvnobexFilterColumn
{
    public string Id { get; set; } = "";
    public string HeaderName { get; set; } = "";
    public EvnobexFilterDataType DataType { get; set; }

    /// <summary>Switched on in the popup.</summary>
    public bool IsActive { get; set; }

    /// <summary>Committed by Apply; only applied columns show a chip.</summary>
    public bool IsApplied { get; set; }

    public string? Placeholder { get; set; }

    /// <summary>Value of String and Dropdown columns.</summary>
    public string? StringValue { get; set; }

    /// <summary>Value of Integer and Decimal columns.</summary>
    public decimal? NumericValue { get; set; }

    public DateTime? DateValue { get; set; }
    public bool? BooleanValue { get; set; }
    public List<string>? MultiSelectValue { get; set; }
    public EvnobexFilterDateRange? DateRangeValue { get; set; }

    /// <summary>Choices of Dropdown and MultiSelect columns.</summary>
    public List<string> Items { get; set; } = new();

    /// <summary>Lower limit: a decimal for numeric columns, a DateTime for date columns.</summary>
    public object? MinValue { get; set; }

    /// <summary>Upper limit: a decimal for numeric columns, a DateTime for date columns.</summary>
    public object? MaxValue { get; set; }

    public decimal? Step { get; set; }
    public int? Decimals { get; set; }
    public CultureInfo? Culture { get; set; }
    public NumericValidation NumericFormat { get; set; } = NumericValidation.Generic;

    /// <summary>
    /// The value slot picked by DataType. Setting a value of another type stores null.
    /// </summary>
    public object? FilterValue
    {
        get => DataType switch
        {
            EvnobexFilterDataType.Integer or EvnobexFilterDataType.Decimal => NumericValue,
            EvnobexFilterDataType.Date => DateValue,
            EvnobexFilterDataType.DateRange => DateRangeValue,
            EvnobexFilterDataType.Boolean => BooleanValue,
            EvnobexFilterDataType.MultiSelect => MultiSelectValue,
            _ => StringValue
        };
        set
        {
            switch (DataType)
            {
                case EvnobexFilterDataType.Integer:
                case EvnobexFilterDataType.Decimal:
                    NumericValue = value as decimal?;
                    break;
                case EvnobexFilterDataType.Date:
                    DateValue = value as DateTime?;
                    break;
                case EvnobexFilterDataType.DateRange:
                    DateRangeValue = value as EvnobexFilterDateRange;
                    break;
                case EvnobexFilterDataType.Boolean:
                    BooleanValue = value as bool?;
                    break;
                case EvnobexFilterDataType.MultiSelect:
                    MultiSelectValue = value as List<string>;
                    break;
                default:
                    StringValue = value as string;
                    break;
            }
        }
    }

    /// <summary>
    /// True when the slot of DataType holds something to filter by: text that is not empty, a
    /// range with at least one end, a list with at least one entry, or any other non-null value.
    /// </summary>
    public bool HasValue() => DataType switch
    {
        EvnobexFilterDataType.String or EvnobexFilterDataType.Dropdown => !string.IsNullOrEmpty(StringValue),
        EvnobexFilterDataType.DateRange => DateRangeValue is { StartDate: not null } or { EndDate: not null },
        EvnobexFilterDataType.MultiSelect => MultiSelectValue is { Count: > 0 },
        _ => FilterValue != null
    };

    /// <summary>
    /// Empties the value and switches the column off and unapplied.
    /// </summary>
    public void Clear()
    {
        FilterValue = null;
        IsActive = false;
        IsApplied = false;
    }

    /// <summary>
    /// Chip text of the value, formatted with Culture (or the current culture): whole numbers
    /// as N0, decimals with Decimals places (N2 when unset), dates short, a range as
    /// "start – end" with an open end left blank, lists comma separated.
    /// </summary>
    public string GetDisplayValue()
    {
        var culture = Culture ?? CultureInfo.CurrentCulture;
        return DataType switch
        {
            EvnobexFilterDataType.Integer => NumericValue?.ToString("N0", culture) ?? "",
            EvnobexFilterDataType.Decimal => NumericValue?.ToString("N" + (Decimals ?? 2), culture) ?? "",
            EvnobexFilterDataType.Date => DateValue?.ToString("d", culture) ?? "",
            EvnobexFilterDataType.DateRange => DateRangeValue == null ? "" :
                $"{DateRangeValue.StartDate?.ToString("d", culture)} – {DateRangeValue.EndDate?.ToString("d", culture)}",
            EvnobexFilterDataType.Boolean => BooleanValue?.ToString(culture) ?? "",
            EvnobexFilterDataType.MultiSelect => string.Join(", ", MultiSelectValue ?? new List<string>()),
            _ => StringValue ?? ""
        };
    }
}
