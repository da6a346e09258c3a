namespace Evnobex.Components.Tools;

/// <summary>Which device class the app shell lays out for; Auto measures the width.</summary>
public enum EvnobexAppFrameworkDeviceMode
{
    Auto,
    Desktop,
    Tablet,
    Mobile
}
