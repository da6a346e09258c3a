namespace Evnobex.Entities;

/// <summary>Visual effects; the names are stored as data, so they must not change.</summary>
public enum EvnobexEffect
{
    None,
    WaterRipple,
    SeaWater,
    Rain,
    ZoomIn,
    ZoomOut,
    SlideInTop,
    SlideInBottom,
    SlideInLeft,
    SlideInRight,
    SlideOutTop,
    SlideOutBottom,
    SlideOutLeft,
    SlideOutRight,
    Perspective,
    Refraction
}
