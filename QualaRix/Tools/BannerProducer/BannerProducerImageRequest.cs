namespace Evnobex.Components.Tools;

/// <summary>
/// Asks the host for a library image for an image object; the host answers with
/// <see cref="EvnobexBannerProducer.SupplyLibraryImage"/> and this request's id.
/// </summary>
public class BannerProducerImageRequest
{
    public string RequestId { get; } = Guid.NewGuid().ToString("N");
    public string ObjectId { get; set; } = "";
    public string? PlaceholderLabel { get; set; }
    public int ExpectedWidth { get; set; }
    public int ExpectedHeight { get; set; }
}
