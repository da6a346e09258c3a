namespace Evnobex.Components.Theming;

/// <summary>A named set of override values for one component (override key → value).</summary>
public sealed record EvnobexThemePreset(string Name, string DisplayName, Dictionary<string, string> Values);
