namespace Evnobex.Components.Tools;

/// <summary>
/// How a social network shows a banner: its frame layout and the ad-copy fields with their limits.
/// </summary>
public class BannerSocialSpec
{
    public BannerSocialProvider Provider { get; set; }
    public BannerFrameLayout Layout { get; set; }
    public string FormatName { get; set; } = "";
    public List<BannerAdCopyField> Fields { get; set; } = new();
    /// <summary>The field shown as body text in the frame preview.</summary>
    public string? PreviewBodyField { get; set; }
    /// <summary>The field shown as headline in the frame preview.</summary>
    public string? PreviewHeadlineField { get; set; }
}
