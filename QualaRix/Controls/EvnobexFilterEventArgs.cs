namespace Evnobex.Components.Controls;

/// <summary>
/// Raised by EvnobexFilter with all its columns and, where one column caused it, that column.
/// </summary>
public class EvnobexFilterEventArgs
{
    public List<EvnobexFilterColumn> Columns { get; set; } = new();
    public EvnobexFilterColumn? TriggeringColumn { get; set; }
}
