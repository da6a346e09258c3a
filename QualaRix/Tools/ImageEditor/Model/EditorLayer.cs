namespace Evnobex.Components.Tools;

/// <summary>
/// A layer: its objects, an optional mask bitmap (white shows, black hides), non-destructive adjustments, effects and smart filters.
/// </summary>
public class EditorLayer
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = "Layer";
    public double Opacity { get; set; } = 1.0;
    public bool IsVisible { get; set; } = true;
    public bool IsLocked { get; set; }
    public BlendMode BlendMode { get; set; }

    public PresetLayerType PresetType { get; set; }
    public bool IsPreset => PresetType != PresetLayerType.None;
    /// <summary>Preset layers are animated effects; Space starts and stops them.</summary>
    public bool IsAnimationEffect => IsPreset;
    public bool IsAnimating { get; set; }
    public double PresetTime { get; set; }
    public Dictionary<string, object> PresetOptions { get; set; } = new();

    public Guid? GroupId { get; set; }

    public bool HasMask { get; set; }
    /// <summary>True while painting goes into the mask instead of the layer.</summary>
    public bool IsMaskActive { get; set; }
    public bool IsMaskVisible { get; set; } = true;
    /// <summary>A linked mask moves with the layer's objects.</summary>
    public bool IsMaskLinked { get; set; } = true;
    public string? MaskImageId { get; set; }
    public double MaskOffsetX { get; set; }
    public double MaskOffsetY { get; set; }
    public string? MaskThumbnailDataUrl { get; set; }
    public string? ThumbnailDataUrl { get; set; }

    public int AdjBrightness { get; set; }
    public int AdjContrast { get; set; }
    public int AdjCyanRed { get; set; }
    public int AdjMagentaGreen { get; set; }
    public int AdjYellowBlue { get; set; }
    public int AdjHue { get; set; }
    public int AdjSaturation { get; set; }
    public int AdjLightness { get; set; }
    public bool AdjInvert { get; set; }
    public bool AdjGrayscale { get; set; }
    public string AdjGrayscaleMethod { get; set; } = "luminosity";
    public List<CurvePoint>? AdjCurvesRgb { get; set; }
    public List<CurvePoint>? AdjCurvesR { get; set; }
    public List<CurvePoint>? AdjCurvesG { get; set; }
    public List<CurvePoint>? AdjCurvesB { get; set; }
    public double AdjLevelsInputBlack { get; set; }
    public double AdjLevelsInputWhite { get; set; } = 255;
    public double AdjLevelsGamma { get; set; } = 1;
    public double AdjLevelsOutputBlack { get; set; }
    public double AdjLevelsOutputWhite { get; set; } = 255;
    public double AdjGaussianBlur { get; set; }
    public double AdjMotionBlurAngle { get; set; }
    public double AdjMotionBlurDistance { get; set; }
    /// <summary>Master switch for adjustments, effects and smart filters.</summary>
    public bool AdjustmentsEnabled { get; set; } = true;

    /// <summary>True when any adjustment differs from its neutral value.</summary>
    public bool HasAdjustments =>
        AdjBrightness != 0 || AdjContrast != 0 ||
        AdjCyanRed != 0 || AdjMagentaGreen != 0 || AdjYellowBlue != 0 ||
        AdjHue != 0 || AdjSaturation != 0 || AdjLightness != 0 ||
        AdjInvert || AdjGrayscale ||
        AdjCurvesRgb is { Count: > 0 } || AdjCurvesR is { Count: > 0 } || AdjCurvesG is { Count: > 0 } || AdjCurvesB is { Count: > 0 } ||
        AdjLevelsInputBlack != 0 || AdjLevelsInputWhite != 255 || Math.Abs(AdjLevelsGamma - 1) > 0.001 ||
        AdjLevelsOutputBlack != 0 || AdjLevelsOutputWhite != 255 ||
        AdjGaussianBlur > 0 || AdjMotionBlurDistance > 0;

    public LayerEffects? Effects { get; set; }
    public List<SmartFilter>? SmartFilters { get; set; }
    /// <summary>Effects from a newer file format, kept so that saving writes them back unchanged.</summary>
    public List<BptiEffect>? UnknownEffects { get; set; }

    public List<EditorObject> Objects { get; set; } = new();
}
