namespace Evnobex.Components.Tools;

/// <summary>
/// A named effect entry of a layer in a file, with the lowest format version that understands it.
/// </summary>
public class BptiEffect
{
    public string Name { get; set; } = "";
    public string MinVersion { get; set; } = "";
    public Dictionary<string, object?>? Parameters { get; set; }
}
