namespace Evnobex.Components.Tools;

/// <summary>An entry of the builder's palette: a section type or an element placed inside a section.</summary>
public enum LandingPageComponentType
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
    FeatureCard,
    TestimonialCard,
    PricingTier,
    CarouselItem,
    Button,
    Text,
    Image,
    Grid,
}
