// Stands in for an AI vendor's vision endpoint: the reply describes the images it is given (count,
// MIME type, byte size and, for PNG and JPEG, the pixel size read from the image header).
using System.Globalization;
using Evnobex.Ai.Abstractions;

namespace QualaRix.Stubs.Ai;

/// <summary>Stand-in vision client; several images are described in one call, as a multi-image API does.</summary>
public sealed class StandInVisionAiClient(string apiKey) : StandInAiClient(apiKey), IVisionAiClient
{
    public Task<AiResult<string>> DescribeAsync(ReadOnlyMemory<byte> image, string mimeType, string prompt,
        AiCallOptions? options = null, CancellationToken ct = default)
        => DescribeManyAsync([(image, mimeType)], prompt, options, ct);

    public Task<AiResult<string>> DescribeManyAsync(IReadOnlyList<(ReadOnlyMemory<byte> Image, string MimeType)> images,
        string prompt, AiCallOptions? options = null, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        if (RefuseKey<string>() is { } refused) return Task.FromResult(refused);
        if (images is null || images.Count == 0)
            return Task.FromResult(AiResult<string>.Failure(AiErrorKind.Unknown, "No images supplied."));

        var request = ReadPrompt(prompt).Request;
        var described = images.Select((img, i) =>
        {
            var size = StandInImages.PixelSize(img.Image.Span);
            return string.Create(CultureInfo.InvariantCulture, $"{i + 1}) {img.MimeType}, {img.Image.Length} bytes, ")
                + (size is var (w, h) ? $"{w}×{h} px" : "pixel size unknown");
        });
        var reply = $"[{ModelName(options)}] {images.Count} image{(images.Count == 1 ? "" : "s")} for \"{request}\": "
            + string.Join("; ", described) + ".";
        return Task.FromResult(AiResult<string>.Success(reply));
    }
}
