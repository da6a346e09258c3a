namespace Evnobex.Components.Tools;

/// <summary>A palette element and the section type it may be added to.</summary>
public class LandingPageComponentDescriptor
{
    /// <summary>The element the palette entry adds.</summary>
    public LandingPageComponentType Type { get; set; }

    /// <summary>Null when the element fits any section.</summary>
    public LandingPageSectionType? ValidParentType { get; set; }

    /// <summary>The palette's sections.</summary>
    public static IReadOnlyList<LandingPageComponentDescriptor> Sections { get; } =
    [
        .. new[]
        {
            LandingPageComponentType.Header, LandingPageComponentType.Features, LandingPageComponentType.Content,
            LandingPageComponentType.ImageText, LandingPageComponentType.Testimonials, LandingPageComponentType.Pricing,
            LandingPageComponentType.Contact, LandingPageComponentType.Footer, LandingPageComponentType.Carousel,
            LandingPageComponentType.Custom,
        }.Select(t => new LandingPageComponentDescriptor { Type = t }),
    ];

    /// <summary>The palette's elements: the plain ones fit any section, the cards only their own section type.</summary>
    public static IReadOnlyList<LandingPageComponentDescriptor> Elements { get; } =
    [
        new() { Type = LandingPageComponentType.Text },
        new() { Type = LandingPageComponentType.Image },
        new() { Type = LandingPageComponentType.Button },
        new() { Type = LandingPageComponentType.Grid },
        new() { Type = LandingPageComponentType.FeatureCard, ValidParentType = LandingPageSectionType.Features },
        new() { Type = LandingPageComponentType.TestimonialCard, ValidParentType = LandingPageSectionType.Testimonials },
        new() { Type = LandingPageComponentType.PricingTier, ValidParentType = LandingPageSectionType.Pricing },
        new() { Type = LandingPageComponentType.CarouselItem, ValidParentType = LandingPageSectionType.Carousel },
    ];
}
