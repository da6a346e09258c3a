namespace Evnobex.Components.Tools;

/// <summary>Where the consent popup is placed.</summary>
public enum GdprRenderLocation
{
    BottomBanner,
    TopBanner,
    CenterModal,
    BottomLeftCorner,
    BottomRightCorner,
}
