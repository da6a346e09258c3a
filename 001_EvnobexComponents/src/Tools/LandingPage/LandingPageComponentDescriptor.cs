namespace Evnobex.Components.Tools;

/// <summary>A palette element and the section type it may be added to.</summary>
public class LandingPageComponentDescriptor
{
    /// <summary>Null when the element fits any section.</summary>
    public LandingPageSectionType? ValidParentType { get; set; }
}
