namespace Evnobex.Components.Theming;

/// <summary>A themable component: its CSS classes (the first is its root), overridable properties and presets.</summary>
public sealed record EvnobexThemeComponentInfo(string Name, string DisplayName, EvnobexComponentCategory Category,
    string[] CssClasses, EvnobexOverrideProperty[] OverridableProperties, EvnobexThemePreset[]? ThemePresets = null);
