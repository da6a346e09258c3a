namespace Evnobex.Components.Tools;

/// <summary>The kind of a section; each kind has its own renderer.</summary>
public enum LandingPageSectionType
{
    Header,
    Features,
    Content,
    ImageText,
    Testimonials,
    Pricing,
    Contact,
    Footer,
    Custom,
    Carousel,
}
