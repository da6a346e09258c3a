namespace Evnobex.Components.Theming;

/// <summary>The CSS framework a theme is styled for; Bootstrap5 is the default.</summary>
public enum EvnobexCssFramework
{
    Bootstrap5,
    Bootstrap,
    Tailwind
}
