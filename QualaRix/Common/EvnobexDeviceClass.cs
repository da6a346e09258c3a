namespace Evnobex.Components.Common;

/// <summary>
/// Device class of the client.
/// </summary>
public enum EvnobexDeviceClass
{
    /// <summary>Desktop / laptop.</summary>
    Desktop,

    /// <summary>Tablet.</summary>
    Tablet,

    /// <summary>Mobile phone.</summary>
    Mobile,
}
