/*
 * Reports which tab became active, by its index and text, with the text defaulting to empty.
 */
namespace Evnobex.Components.Controls;

public class EvnobexTabChangedEventArgs
{
    public int TabIndex { get; set; }
    public string Text { get; set; } = string.Empty;
}
