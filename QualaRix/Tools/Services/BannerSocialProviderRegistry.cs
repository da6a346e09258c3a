/*
 * Maps a banner to the ad-copy fields its social network asks for. Resolve finds the network from
 * the banner name and picks a layout from the network and the width-to-height ratio. It then fills
 * the spec's field list from a network-and-layout table built with the small field factories
 * below, and finally names the fields a preview uses as body and headline.
 */
namespace Evnobex.Components.Tools.Services;

/// <summary>
/// The social formats the banner producer knows. A banner's network is the one its name mentions
/// (e.g. "Facebook feed"); its layout follows from the network and the banner's shape.
/// </summary>
public static class BannerSocialProviderRegistry
{
    /// <summary>The spec for <paramref name="banner"/>, or null when its name mentions no network.</summary>
    public static BannerSocialSpec? Resolve(BannerFormat banner)
    {
        // Providers are scanned in the enum's value order, and the first whose name occurs
        // anywhere in the banner name, ignoring case, is taken. So "Instagram Story" gives
        // Instagram, and a name mentioning two networks gets the earlier one.
        var provider = Enum.GetValues<BannerSocialProvider>()
            .FirstOrDefault(p => p != BannerSocialProvider.None
                && banner.Name.Contains(p.ToString(), StringComparison.OrdinalIgnoreCase));
        if (provider == BannerSocialProvider.None) return null;

        // Height is floored at 1, so a zero height still gives a ratio. Example: 1584×396 gives
        // 4.0, so LinkedIn gets Cover; 1080×1920 gives 0.5625, so Instagram gets Story.
        var layout = LayoutOf(provider, (double)banner.Width / Math.Max(banner.Height, 1));
        // FormatName joins the two enum names, e.g. "LinkedIn Cover".
        var spec = new BannerSocialSpec { Provider = provider, Layout = layout, FormatName = $"{provider} {layout}" };
        // Cover layouts, and any other pair not listed, match no case and leave Fields as the spec
        // was created with it.
        switch (provider, layout)
        {
            case (BannerSocialProvider.Facebook, BannerFrameLayout.Feed):
                spec.Fields = [Body("primary_text", "Primary text", 2200, 125), Headline("headline", 255, 40), Field("description", "Description", 255, 30), DisplayLink(), Cta()];
                break;
            case (BannerSocialProvider.Instagram, BannerFrameLayout.Feed):
                spec.Fields = [Body("caption", "Caption", 2200, 125), Cta()];
                break;
            case (BannerSocialProvider.LinkedIn, BannerFrameLayout.Feed):
                spec.Fields = [Body("intro_text", "Introductory text", 600, 150), Headline("headline", 200, 70), DisplayLink(), Cta()];
                break;
            case (BannerSocialProvider.Twitter, BannerFrameLayout.Feed):
                spec.Fields = [Body("post_text", "Post text", 280, null), Headline("headline", 70, null), DisplayLink(), Cta()];
                break;
            case (BannerSocialProvider.Facebook, BannerFrameLayout.Story):
                spec.Fields = [Body("primary_text", "Primary text", 2200, 125), Cta()];
                break;
            case (BannerSocialProvider.Instagram, BannerFrameLayout.Story):
                spec.Fields = [Cta()];
                break;
            case (BannerSocialProvider.TikTok, _):
                spec.Fields = [Body("ad_text", "Ad text", 100, null), Cta()];
                break;
            case (BannerSocialProvider.Snapchat, _):
                spec.Fields = [Field("brand_name", "Brand name", 25, null, required: true), Headline("headline", 34, null), Cta()];
                break;
            case (BannerSocialProvider.YouTube, _):
                spec.Fields = [Headline("title", 100, 70, "Title"), Field("channel", "Channel", 100, null)];
                break;
            case (BannerSocialProvider.Pinterest, _):
                spec.Fields = [Headline("title", 100, 40, "Title"), Field("description", "Description", 500, 50, multiline: true)];
                break;
        }
        // The body is the first multiline field other than "description". Body fields are always
        // multiline, so Pinterest, whose only multiline field is its description, gets no preview
        // body, and neither does an Instagram story with only a call to action.
        spec.PreviewBodyField = spec.Fields.FirstOrDefault(f => f.Multiline && f.Name != "description")?.Name;
        // A field named "headline" or "title" serves as the preview headline; YouTube and
        // Pinterest name theirs "title".
        spec.PreviewHeadlineField = spec.Fields.FirstOrDefault(f => f.Name is "headline" or "title")?.Name;
        return spec;
    }

    /// <summary>
    /// YouTube shows thumbnails, Pinterest pins, TikTok and Snapchat stories; otherwise a tall banner
    /// (width under 3/4 of the height) is a Facebook or Instagram story, a wide one (2.5:1 or wider)
    /// a Facebook, LinkedIn or Twitter cover, and the rest a feed post.
    /// </summary>
    private static BannerFrameLayout LayoutOf(BannerSocialProvider provider, double ratio) => provider switch
    {
        BannerSocialProvider.YouTube => BannerFrameLayout.Thumbnail,
        BannerSocialProvider.Pinterest => BannerFrameLayout.Pin,
        BannerSocialProvider.TikTok or BannerSocialProvider.Snapchat => BannerFrameLayout.Story,
        BannerSocialProvider.Facebook or BannerSocialProvider.Instagram when ratio < 0.75 => BannerFrameLayout.Story,
        BannerSocialProvider.Facebook or BannerSocialProvider.LinkedIn or BannerSocialProvider.Twitter when ratio >= 2.5 => BannerFrameLayout.Cover,
        _ => BannerFrameLayout.Feed
    };

    private static BannerAdCopyField Field(string name, string label, int max, int? recommended, bool required = false, bool multiline = false) =>
        new() { Name = name, Label = label, MaxLength = max, RecommendedLength = recommended, Required = required, Multiline = multiline };

    /// <summary>
    /// Body copy is always required and multiline, which is what the preview-body choice in Resolve
    /// keys on.
    /// </summary>
    private static BannerAdCopyField Body(string name, string label, int max, int? recommended) =>
        Field(name, label, max, recommended, required: true, multiline: true);

    /// <summary>
    /// Headlines are optional single-line fields, labelled "Headline" unless a label is passed.
    /// </summary>
    private static BannerAdCopyField Headline(string name, int max, int? recommended, string label = "Headline") =>
        Field(name, label, max, recommended);

    /// <summary>
    /// The display link and the call to action are optional single-line fields with no recommended
    /// length, only a maximum and a sample placeholder.
    /// </summary>
    private static BannerAdCopyField DisplayLink() =>
        new() { Name = "display_link", Label = "Display link", MaxLength = 100, Placeholder = "example.com" };

    private static BannerAdCopyField Cta() =>
        new() { Name = "cta", Label = "Call to action", MaxLength = 20, Placeholder = "Learn More" };
}
