namespace Evnobex.Components.Rendering;

/// <summary>How <see cref="EvnobexBlazorRenderInformation"/> shows the render mode: an "R" badge with a tooltip, or cards.</summary>
public enum RenderInfoMode
{
    Compact,
    Detailed
}
