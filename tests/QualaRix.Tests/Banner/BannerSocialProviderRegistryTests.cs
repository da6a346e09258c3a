/*
 * Tests the static registry that maps a banner format to a social spec. The network is taken from
 * a case-insensitive match in the banner's name, the frame layout from that network together with
 * the width and height, and each spec carries its ad-copy fields and the fields the preview shows.
 * `Resolve` wraps a name and size into a `BannerFormat` so each case reads as one call.
 */
using Evnobex.Components.Tools;
using Evnobex.Components.Tools.Services;

namespace QualaRix.Tests.Banner;

/// <summary>How a banner's name and shape pick its social network, frame layout and ad-copy fields.</summary>
public class BannerSocialProviderRegistryTests
{
    /// <summary>
    /// Only name, width and height are set, so the result can depend on nothing else.
    /// </summary>
    static BannerSocialSpec? Resolve(string name, int width, int height) =>
        BannerSocialProviderRegistry.Resolve(new BannerFormat { Name = name, Width = width, Height = height });

    /// <summary>
    /// The same size can resolve differently by network: 1080×1920 is a Story for Facebook and
    /// Snapchat but a Feed for LinkedIn, and 1500×500 is a Cover for Twitter but a Feed for
    /// Instagram. TikTok stays Story even when square, and the case of the name is ignored.
    /// </summary>
    [Theory]
    [InlineData("Facebook Feed", 1200, 630, BannerSocialProvider.Facebook, BannerFrameLayout.Feed)]
    [InlineData("my FACEBOOK story", 1080, 1920, BannerSocialProvider.Facebook, BannerFrameLayout.Story)]
    [InlineData("facebook cover", 820, 312, BannerSocialProvider.Facebook, BannerFrameLayout.Cover)]
    [InlineData("Instagram portrait", 1080, 1350, BannerSocialProvider.Instagram, BannerFrameLayout.Feed)]
    [InlineData("Instagram wide", 1500, 500, BannerSocialProvider.Instagram, BannerFrameLayout.Feed)]
    [InlineData("LinkedIn banner", 1584, 396, BannerSocialProvider.LinkedIn, BannerFrameLayout.Cover)]
    [InlineData("LinkedIn tall", 1080, 1920, BannerSocialProvider.LinkedIn, BannerFrameLayout.Feed)]
    [InlineData("Twitter header", 1500, 500, BannerSocialProvider.Twitter, BannerFrameLayout.Cover)]
    [InlineData("TikTok square", 1080, 1080, BannerSocialProvider.TikTok, BannerFrameLayout.Story)]
    [InlineData("Snapchat ad", 1080, 1920, BannerSocialProvider.Snapchat, BannerFrameLayout.Story)]
    [InlineData("YouTube", 1280, 720, BannerSocialProvider.YouTube, BannerFrameLayout.Thumbnail)]
    [InlineData("Pinterest", 1000, 1000, BannerSocialProvider.Pinterest, BannerFrameLayout.Pin)]
    public void The_network_named_in_the_banner_and_its_shape_give_the_layout(string name, int width, int height, BannerSocialProvider provider, BannerFrameLayout layout)
    {
        var spec = Resolve(name, width, height)!;

        Assert.Equal((provider, layout), (spec.Provider, spec.Layout));
        // `FormatName` joins the provider and layout names with a space, e.g. "Facebook Feed".
        Assert.Equal($"{provider} {layout}", spec.FormatName);
    }

    [Fact]
    public void A_banner_naming_no_network_has_no_spec()
    {
        // A name with no network, including an empty one, gives null whatever the size.
        Assert.Null(Resolve("Leaderboard", 728, 90));
        Assert.Null(Resolve("", 1080, 1080));
    }

    [Fact]
    public void Each_format_lists_its_fields_with_limits_and_the_fields_the_preview_shows()
    {
        var feed = Resolve("Facebook Feed", 1200, 630)!;
        Assert.Equal(["primary_text", "headline", "description", "display_link", "cta"], feed.Fields.Select(f => f.Name));
        var body = feed.Fields[0];
        // The feed body allows 2200 characters, recommends 125, is required and may span lines.
        Assert.Equal((2200, 125, true, true), (body.MaxLength, body.RecommendedLength, body.Required, body.Multiline));
        Assert.Equal(("primary_text", "headline"), (feed.PreviewBodyField, feed.PreviewHeadlineField));

        var post = Resolve("Twitter post", 1200, 675)!;
        // The Twitter post body has a 280 limit and no recommended length, which is why the
        // producer preview shows a 249-character post whole.
        Assert.Equal((280, (int?)null), (post.Fields[0].MaxLength, post.Fields[0].RecommendedLength));

        // The pin's description is multi-line but shown by the pin footer, not as the feed body.
        var pin = Resolve("Pinterest Pin", 1000, 1500)!;
        // The pin has no preview body field; its title is the preview headline.
        Assert.Equal((null, "title"), (pin.PreviewBodyField, pin.PreviewHeadlineField));
        var thumbnail = Resolve("YouTube Thumbnail", 1280, 720)!;
        Assert.Equal(["title", "channel"], thumbnail.Fields.Select(f => f.Name));

        // Some formats carry few or no fields: the LinkedIn cover has none, and the Instagram
        // story has only a CTA.
        Assert.Empty(Resolve("LinkedIn Cover", 1584, 396)!.Fields);
        Assert.Equal(["cta"], Resolve("Instagram Story", 1080, 1920)!.Fields.Select(f => f.Name));
    }
}
