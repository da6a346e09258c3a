namespace Evnobex.Components.Theming;

/// <summary>
/// One property of a component that a theme can override. The value is written to
/// <see cref="DesignCssAttr"/> (or <see cref="CssProperty"/>) on <see cref="DesignCssClass"/>
/// (or the component's root class).
/// </summary>
public sealed class EvnobexOverrideProperty(string cssProperty, string displayLabel, EvnobexOverridePropertyType type,
    string defaultValue, string? designCssClass = null, string? designCssAttr = null)
{
    /// <summary>The key the override is stored under.</summary>
    public string CssProperty { get; } = cssProperty;
    public string DisplayLabel { get; } = displayLabel;
    public EvnobexOverridePropertyType Type { get; } = type;
    public string DefaultValue { get; } = defaultValue;
    /// <summary>The selector of the element styled, below the component; null for its root class.</summary>
    public string? DesignCssClass { get; } = designCssClass;
    /// <summary>The CSS property written; null for <see cref="CssProperty"/>.</summary>
    public string? DesignCssAttr { get; } = designCssAttr;
}
