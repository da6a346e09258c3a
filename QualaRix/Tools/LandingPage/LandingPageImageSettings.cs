namespace Evnobex.Components.Tools;

/// <summary>Alt text, fit and effect of an image field, and the editable source it was made from.</summary>
public class LandingPageImageSettings
{
    public string AltText { get; set; } = "";
    public string ObjectFit { get; set; } = "cover";
    /// <summary>"None" or the name of an EvnobexEffect.</summary>
    public string Effect { get; set; } = "None";
    public string? EffectColor { get; set; }
    public double EffectSpeed { get; set; } = 1;
    /// <summary>The .bpti work file of an image made in the image editor.</summary>
    public byte[]? BptiSource { get; set; }

    /// <summary>A copy whose properties can be changed without touching this one.</summary>
    public LandingPageImageSettings Clone() => (LandingPageImageSettings)MemberwiseClone();
}
