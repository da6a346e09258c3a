namespace Evnobex.Components.Controls;

/// <summary>
/// Value of a date range filter; either end may be left open.
/// </summary>
public class EvnobexFilterDateRange
{
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
}
