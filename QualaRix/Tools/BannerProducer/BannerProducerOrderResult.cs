namespace Evnobex.Components.Tools;

/// <summary>
/// The banners of a confirmed order.
/// </summary>
public class BannerProducerOrderResult
{
    public List<BannerProducerBannerOutput> Banners { get; set; } = new();
}
