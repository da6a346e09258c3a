namespace Evnobex.Components.Tools;

/// <summary>
/// One exported banner: the PNG, the .bpti document with its images, and its ad copy.
/// </summary>
public class BannerProducerBannerOutput
{
    public string BannerId { get; set; } = "";
    public string BannerName { get; set; } = "";
    public int Width { get; set; }
    public int Height { get; set; }
    public byte[] BptiBytes { get; set; } = [];
    public byte[] PngBytes { get; set; } = [];
    public BannerSocialProvider SocialProvider { get; set; }
    public Dictionary<string, string> AdCopy { get; set; } = new();
}
