namespace Evnobex.Components.Tools;

/// <summary>
/// An ad-copy field of a social format; the frame preview cuts its text after <see cref="RecommendedLength"/>.
/// </summary>
public class BannerAdCopyField
{
    public string Name { get; set; } = "";
    public string Label { get; set; } = "";
    public bool Required { get; set; }
    public bool Multiline { get; set; }
    public string? Placeholder { get; set; }
    public int MaxLength { get; set; }
    public int? RecommendedLength { get; set; }
}
