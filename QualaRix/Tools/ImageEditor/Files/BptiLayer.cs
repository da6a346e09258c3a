/*
 * Serializable description of one layer as stored in a .bpti or .bptt file. It holds the layer's
 * display settings, an optional mask, a flat set of colour, level, curve and blur adjustments, and
 * the layer's objects as BptiObject entries. Blend mode and preset type are kept as strings. The
 * defaults are chosen so that a property missing from a file reads as a visible, fully opaque,
 * unadjusted layer.
 */
namespace Evnobex.Components.Tools;

/// <summary>
/// A layer in a .bpti or .bptt file; enums are written by name.
/// </summary>
public class BptiLayer
{
    public string Name { get; set; } = "";
    /// <summary>
    /// Opacity as a fraction; 1.0 is fully opaque.
    /// </summary>
    public double Opacity { get; set; } = 1.0;
    public bool IsVisible { get; set; } = true;
    public bool IsLocked { get; set; }
    public string BlendMode { get; set; } = "Normal";
    public string PresetType { get; set; } = "None";
    public bool IsAnimating { get; set; }
    public double PresetTime { get; set; }
    /// <summary>
    /// Free-form option values for the preset, keyed by name; the dictionary starts empty.
    /// </summary>
    public Dictionary<string, object> PresetOptions { get; set; } = new();
    /// <summary>
    /// Null when the layer is in no group.
    /// </summary>
    public string? GroupId { get; set; }

    public bool HasMask { get; set; }
    /// <summary>
    /// Id of the stored mask image; it stays null when none is stored.
    /// </summary>
    public string? MaskImageId { get; set; }
    public bool IsMaskLinked { get; set; } = true;
    public double MaskOffsetX { get; set; }
    public double MaskOffsetY { get; set; }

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
    /// <summary>
    /// Each curve list stays null when no curve is set for that channel.
    /// </summary>
    public List<CurvePoint>? AdjCurvesRgb { get; set; }
    public List<CurvePoint>? AdjCurvesR { get; set; }
    public List<CurvePoint>? AdjCurvesG { get; set; }
    public List<CurvePoint>? AdjCurvesB { get; set; }
    /// <summary>
    /// The levels defaults of 0 and 255 for black and white, with a gamma of 1, leave tones
    /// unchanged.
    /// </summary>
    public double AdjLevelsInputBlack { get; set; }
    public double AdjLevelsInputWhite { get; set; } = 255;
    public double AdjLevelsGamma { get; set; } = 1;
    public double AdjLevelsOutputBlack { get; set; }
    public double AdjLevelsOutputWhite { get; set; } = 255;
    public double AdjGaussianBlur { get; set; }
    public double AdjMotionBlurAngle { get; set; }
    public double AdjMotionBlurDistance { get; set; }

    /// <summary>
    /// Effects and smart filters stay null when the layer has none.
    /// </summary>
    public LayerEffects? LayerEffects { get; set; }
    public List<SmartFilter>? SmartFilters { get; set; }
    /// <summary>The adjustments and effects as named entries, followed by entries this version does not know.</summary>
    public List<BptiEffect> Effects { get; set; } = new();
    /// <summary>
    /// The layer's objects; the list starts empty.
    /// </summary>
    public List<BptiObject> Objects { get; set; } = new();
}
