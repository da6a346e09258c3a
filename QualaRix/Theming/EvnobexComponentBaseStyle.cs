namespace Evnobex.Components.Theming;

/// <summary>Spacing preset for components; Default means none is set.</summary>
public enum EvnobexComponentBaseStyle
{
    Default,
    Compact,
    Comfortable,
    Spacious
}
