namespace Evnobex.Components.Tools;

/// <summary>
/// Which layers are sent to the AI chat as images: the whole canvas, the active layer, or each visible layer.
/// </summary>
public enum AiLayerContextMode
{
    All,
    SelectedOnly,
    EachSeparately
}
