namespace Evnobex.Components.Tools;

/// <summary>
/// The liquify brush; its lower-case name is sent to the liquify mesh.
/// </summary>
public enum LiquifyBrushMode
{
    Warp
}
