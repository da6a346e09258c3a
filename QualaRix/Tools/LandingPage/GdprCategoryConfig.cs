namespace Evnobex.Components.Tools;

/// <summary>How one consent category is presented; blank texts fall back to the defaults.</summary>
public class GdprCategoryConfig
{
    public GdprConsentCategory Category { get; set; }
    public string? Label { get; set; }
    public string? Description { get; set; }
    public bool DefaultEnabled { get; set; }
    public bool Locked { get; set; }
}
