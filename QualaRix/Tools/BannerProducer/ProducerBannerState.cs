namespace Evnobex.Components.Tools;

/// <summary>
/// One banner of the loaded template as the producer holds it: its document, selection, thumbnail and ad copy.
/// </summary>
public class ProducerBannerState
{
    public BannerFormat Banner { get; set; } = new();
    public bool IsSelected { get; set; }
    public EditorDocument ResolvedDocument { get; set; } = new();
    public BannerSocialSpec? SocialSpec { get; set; }
    public string? ThumbnailDataUrl { get; set; }
    /// <summary>Ad-copy values by field name.</summary>
    public Dictionary<string, string> AdCopy { get; set; } = new();
}
