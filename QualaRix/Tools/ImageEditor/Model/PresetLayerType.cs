namespace Evnobex.Components.Tools;

/// <summary>
/// The kind of a preset (animated) layer; <see cref="None"/> for an ordinary layer.
/// </summary>
public enum PresetLayerType
{
    None
}
