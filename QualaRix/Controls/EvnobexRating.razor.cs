/*
 * Code-behind for a star-rating Blazor component. Parameters set the value, star count, whole or
 * half precision, size, label and fill colour. Helper members turn a display value into per-star
 * CSS classes and fill colours. Clicks compute a whole or half value, store it in Value, then
 * raise ValueChanged and OnRatingChanged in that order. Mouse enter and leave track hover state,
 * and Disabled or ReadOnly blocks both clicks and hover tracking.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System.Drawing;
using System.Threading.Tasks;

namespace Evnobex.Components.Controls;

public partial class EvnobexRating : ComponentBase
{
    [Parameter]
    public bool Enabled { get; set; } = true;

    [Parameter]
    public double Value { get; set; } = 0;

    [Parameter]
    public EventCallback<double> ValueChanged { get; set; }

    /// <summary>
    /// Maximum numbers of stars to show. Default is 5.
    /// </summary>
    [Parameter]
    public int MaxValue { get; set; } = 5;

    [Parameter]
    public EventCallback<double> OnRatingChanged { get; set; }

    [Parameter]
    public EvnobexRatingPrecision Precision { get; set; } = EvnobexRatingPrecision.Full;

    /// <summary>
    /// Visual disabled state (locked pattern): the user can't interact with the widget
    /// (clicks, hover feedback) but the form value can still be updated programmatically.
    /// </summary>
    [Parameter]
    public bool Disabled { get; set; }

    /// <summary>
    /// Read-only state: the user can't modify the value through clicks or hover.
    /// </summary>
    [Parameter]
    public bool ReadOnly { get; set; }

    [Parameter]
    public bool ShowLabel { get; set; } = true;

    [Parameter]
    public string Label { get; set; } = string.Empty;

    [Parameter]
    public EvnobexComponentSize Size { get; set; } = EvnobexComponentSize.Medium;

    /// <summary>
    /// Custom color for filled stars.
    /// </summary>
    [Parameter]
    public KnownColor? Color { get; set; } = null;

    [Parameter]
    public string CssClass { get; set; } = string.Empty;

    /// <summary>
    /// Disabled and ReadOnly block interaction the same way; they differ only in the CSS class each
    /// adds.
    /// </summary>
    private bool IsInteractionDisabled => Disabled || ReadOnly;

    /// <summary>
    /// Any size other than Small or Large, including an undefined enum value, falls back to the
    /// medium class.
    /// </summary>
    private string SizeCssClass => Size switch
    {
        EvnobexComponentSize.Small => "evnobex-rating-sm",
        EvnobexComponentSize.Large => "evnobex-rating-lg",
        _ => "evnobex-rating-md"
    };

    private string LabelSizeCssClass => Size switch
    {
        EvnobexComponentSize.Small => "evnobex-rating-label-sm",
        EvnobexComponentSize.Large => "evnobex-rating-label-lg",
        _ => "evnobex-rating-label-md"
    };

    private string DisabledCssClass => Disabled ? "disabled" : "";

    private string ReadOnlyCssClass => ReadOnly ? "readonly" : "";

    /// <summary>
    /// With no Label the text is built from the current numbers, for example "3.5 / 5".
    /// </summary>
    private string DisplayLabel
    {
        get
        {
            if (string.IsNullOrEmpty(Label))
            {
                return $"{Value} / {MaxValue}";
            }
            return Label;
        }
    }

    /// <summary>
    /// Hover state is set by HandleMouseEnter and reset to 0 and false by HandleMouseLeave.
    /// </summary>
    private double _hoverValue = 0;
    private bool _isHovering = false;

    /// <summary>
    /// Without Color a fixed hex default is used. A KnownColor is resolved through System.Drawing
    /// into an rgb() string, and its alpha is dropped.
    /// </summary>
    private string FilledColor
    {
        get
        {
            if (Color == null)
            {
                return "#ffc107";
            }
            var color = System.Drawing.Color.FromKnownColor(Color.Value);
            return $"rgb({color.R},{color.G},{color.B})";
        }
    }

    /// <summary>
    /// Used by the fill helpers for any star portion the display value has not reached.
    /// </summary>
    private const string EmptyColor = "#e0e0e0";

    /// <summary>
    /// Star indexes are compared as 1-based. With displayValue 2.5 and Half precision, star 2 is
    /// filled, star 3 is half-filled and star 4 is empty. Under Full precision star 3 is empty.
    /// </summary>
    private string GetStarCssClass(int starIndex, double displayValue)
    {
        if (displayValue >= starIndex)
        {
            return "filled";
        }

        if (displayValue >= starIndex - 0.5 && Precision == EvnobexRatingPrecision.Half)
        {
            return "half-filled";
        }

        return "empty";
    }

    /// <summary>
    /// Only whole coverage counts here, so a value of 2.5 leaves star 3 empty.
    /// </summary>
    private string GetFullStarFill(int starIndex, double displayValue)
    {
        if (displayValue >= starIndex)
        {
            return FilledColor;
        }
        return EmptyColor;
    }

    /// <summary>
    /// The left half of star n fills at n - 0.5 and the right half at n, whatever the Precision.
    /// With 3.5, star 4 gets only its left half.
    /// </summary>
    private string GetStarFill(int starIndex, bool isLeftHalf, double displayValue)
    {
        if (isLeftHalf)
        {
            if (displayValue >= starIndex - 0.5)
            {
                return FilledColor;
            }
            return EmptyColor;
        }
        else // Right half
        {
            if (displayValue >= starIndex)
            {
                return FilledColor;
            }
            return EmptyColor;
        }
    }

    private string StarColorStyle(int starIndex, double displayValue)
    {
        if (_isHovering && !IsInteractionDisabled)
        {
            if (displayValue >= starIndex - (Precision == EvnobexRatingPrecision.Half ? 0.5 : 0))
            {
                return "";
            }
        }
        return "";
    }

    /// <summary>
    /// A half click counts only under Half precision, so clicking the left half of star 4 gives
    /// 3.5; otherwise the value is 4. Value is assigned before both callbacks, so each receives the
    /// same number.
    /// </summary>
    private async Task HandleClick(int starIndex, bool isHalf)
    {
        if (IsInteractionDisabled)
        {
            return;
        }

        double newValue;
        if (Precision == EvnobexRatingPrecision.Half && isHalf)
        {
            newValue = starIndex - 0.5;
        }
        else
        {
            newValue = starIndex;
        }

        Value = newValue;

        await ValueChanged.InvokeAsync(Value);
        await OnRatingChanged.InvokeAsync(Value);
    }

    /// <summary>
    /// Uses the same value rule as HandleClick but stores the result only as hover state, never in
    /// Value.
    /// </summary>
    private void HandleMouseEnter(int starIndex, bool isHalf)
    {
        if (IsInteractionDisabled)
        {
            return;
        }

        _isHovering = true;

        if (Precision == EvnobexRatingPrecision.Half && isHalf)
        {
            _hoverValue = starIndex - 0.5;
        }
        else
        {
            _hoverValue = starIndex;
        }
    }

    /// <summary>
    /// Hover is cleared even when interaction is disabled.
    /// </summary>
    private void HandleMouseLeave()
    {
        _isHovering = false;
        _hoverValue = 0;
    }
}
