using System;
using System.Threading;
using System.Threading.Tasks;

namespace Evnobex.Ai.Abstractions;

/// <summary>
/// Capability marker — flags which kinds of operations a provider supports.
/// </summary>
public enum AiCapability
{
    /// <summary>Plain text in, plain text out.</summary>
    Text,
    /// <summary>Image in + text prompt; text summary out.</summary>
    Vision,
    /// <summary>Text prompt in; generated image bytes out.</summary>
    ImageGen,
}

/// <summary>
/// Categorical outcome of a provider call. Lets callers branch on the failure mode without
/// catching exceptions.
/// </summary>
public enum AiErrorKind
{
    /// <summary>Network failure — DNS, timeout, socket. Most likely transient.</summary>
    NetworkError,
    /// <summary>Provider rate-limited the call (HTTP 429 or equivalent).</summary>
    RateLimited,
    /// <summary>API key invalid / quota exhausted / tenancy refusal (HTTP 401 / 403).</summary>
    Unauthorized,
    /// <summary>Provider's safety filters dropped the response.</summary>
    ContentFiltered,
    /// <summary>Anything else — schema mismatch, malformed response, unknown status code.</summary>
    Unknown,
}

/// <summary>
/// Discriminated union over call outcomes. The two states make the failure path explicit at
/// the type level — works for the calling pattern <c>var result = await ...; if (result.IsSuccess) ...</c>
/// and avoids forcing every call site to wrap in try/catch.
/// </summary>
public sealed record AiResult<T>(bool IsSuccess, T? Value, AiErrorKind ErrorKind, string? Message)
{
    /// <summary>
    /// A success carries ErrorKind Unknown only as a filler value; check IsSuccess before reading
    /// ErrorKind, because Unknown alone does not mean failure.
    /// </summary>
    public static AiResult<T> Success(T value) => new(true, value, AiErrorKind.Unknown, null);
    /// <summary>
    /// Value is always default here, so callers must test IsSuccess rather than a null Value, which
    /// for value types would be zero or false.
    /// </summary>
    public static AiResult<T> Failure(AiErrorKind kind, string message) => new(false, default, kind, message);
}

/// <summary>
/// Text-only client.
/// </summary>
public interface ITextAiClient
{
    Task<AiResult<string>> GenerateAsync(string prompt, AiCallOptions? options = null, CancellationToken ct = default);
}

/// <summary>
/// Vision client — describes an image as text.
/// </summary>
public interface IVisionAiClient
{
    Task<AiResult<string>> DescribeAsync(
        ReadOnlyMemory<byte> image,
        string mimeType,
        string prompt,
        AiCallOptions? options = null,
        CancellationToken ct = default);

    /// <summary>
    /// Multi-image vision pass — used when the caller wants one cohesive description rather
    /// than N separate ones. The default implementation describes each image in turn and
    /// joins the results.
    /// </summary>
    async Task<AiResult<string>> DescribeManyAsync(
        System.Collections.Generic.IReadOnlyList<(ReadOnlyMemory<byte> Image, string MimeType)> images,
        string prompt,
        AiCallOptions? options = null,
        CancellationToken ct = default)
    {
        // Base default: stitch per-image describe calls. Providers with a real multi-image API
        // can override this with a single round trip.
        if (images is null || images.Count == 0)
            return AiResult<string>.Failure(AiErrorKind.Unknown, "No images supplied.");
        // A single image skips the numbered framing, so the prompt reaches the provider unchanged
        // and the result carries no "Image 1:" prefix.
        if (images.Count == 1) return await DescribeAsync(images[0].Image, images[0].MimeType, prompt, options, ct).ConfigureAwait(false);

        // Presized to the image count, since each successful call adds exactly one part.
        var parts = new System.Collections.Generic.List<string>(images.Count);
        for (var i = 0; i < images.Count; i++)
        {
            // Checked between images so a cancelled multi-image pass stops before starting the
            // next provider call.
            ct.ThrowIfCancellationRequested();
            // The prompt is framed with its position, e.g. the second of three becomes "[Image 2
            // of 3] describe this".
            var frame =
                $"[Image {i + 1} of {images.Count}] {prompt}";
            var result = await DescribeAsync(images[i].Image, images[i].MimeType, frame, options, ct).ConfigureAwait(false);
            // Stops at the first failure and returns that failure as is; descriptions already
            // gathered are discarded.
            if (!result.IsSuccess) return result;
            parts.Add($"Image {i+1}: {result.Value}");
        }
        // Parts are joined with a blank line between them, e.g. "Image 1: ...\n\nImage 2: ...".
        return AiResult<string>.Success(string.Join("\n\n", parts));
    }
}

/// <summary>Image-generation client.</summary>
public interface IImageGenAiClient
{
    Task<AiResult<AiImage>> GenerateAsync(
        string prompt,
        AiCallOptions? options = null,
        CancellationToken ct = default);
}
