namespace Evnobex.Components.Theming;

/// <summary>The kind of value a component override property takes, which picks its editor.</summary>
public enum EvnobexOverridePropertyType
{
    Color,
    ColorAlpha,
    Size,
    Text
}
