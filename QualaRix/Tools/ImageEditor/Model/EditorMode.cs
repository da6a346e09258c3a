namespace Evnobex.Components.Tools;

/// <summary>
/// The editor mode remembered before a switch to banner mode.
/// </summary>
public enum EditorMode
{
}
