// Stands in for an AI vendor's image-generation endpoint: the image is a PNG filled with a colour
// derived from the request text (the same request always gives the same colour).
using System.Text;
using Evnobex.Ai.Abstractions;

namespace QualaRix.Stubs.Ai;

/// <summary>Stand-in image-generation client.</summary>
public sealed class StandInImageGenAiClient(string apiKey) : StandInAiClient(apiKey), IImageGenAiClient
{
    public const int Size = 256;

    public Task<AiResult<AiImage>> GenerateAsync(string prompt, AiCallOptions? options = null, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        if (RefuseKey<AiImage>() is { } refused) return Task.FromResult(refused);

        var (r, g, b) = ColourOf(ReadPrompt(prompt).Request);
        var png = StandInImages.SolidPng(Size, Size, r, g, b);
        return Task.FromResult(AiResult<AiImage>.Success(new AiImage(png, "image/png", Size, Size)));
    }

    /// <summary>The low three bytes of the text's FNV-1a hash (UTF-8) as red, green and blue.</summary>
    public static (byte R, byte G, byte B) ColourOf(string text)
    {
        var hash = 2166136261u;
        foreach (var c in Encoding.UTF8.GetBytes(text)) hash = (hash ^ c) * 16777619u;
        return ((byte)(hash >> 16), (byte)(hash >> 8), (byte)hash);
    }
}
