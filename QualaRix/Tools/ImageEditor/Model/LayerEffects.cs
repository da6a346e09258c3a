namespace Evnobex.Components.Tools;

/// <summary>
/// The layer style effects of a layer; each one is created when first switched on.
/// </summary>
public class LayerEffects
{
    public DropShadowEffect? DropShadow { get; set; }
    public OuterGlowEffect? OuterGlow { get; set; }
    public InnerGlowEffect? InnerGlow { get; set; }
    public StrokeEffect? Stroke { get; set; }
    public BevelEffect? Bevel { get; set; }

    [System.Text.Json.Serialization.JsonIgnore]
    public bool HasAnyEnabled =>
        DropShadow?.Enabled == true || OuterGlow?.Enabled == true || InnerGlow?.Enabled == true ||
        Stroke?.Enabled == true || Bevel?.Enabled == true;
}
