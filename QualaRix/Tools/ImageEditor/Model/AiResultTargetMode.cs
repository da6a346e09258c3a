namespace Evnobex.Components.Tools;

/// <summary>
/// Where an AI reply goes: onto a new layer or into the selected object.
/// </summary>
public enum AiResultTargetMode
{
    NewLayer,
    MergeIntoSelected
}
