namespace Evnobex.Entities;

/// <summary>One line of a debug feedback window.</summary>
public record EvnobexDebugInfo(string Key, string Value);
