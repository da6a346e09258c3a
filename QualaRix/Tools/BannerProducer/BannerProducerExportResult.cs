namespace Evnobex.Components.Tools;

/// <summary>
/// The banners a download or a host-driven export produced.
/// </summary>
public class BannerProducerExportResult
{
    public List<BannerProducerBannerOutput> Banners { get; set; } = new();
}
