namespace Evnobex.Ai.Abstractions;

/// <summary>
/// An image returned by an image-generation client: the encoded bytes, their MIME type and,
/// when the vendor reports it, the pixel size.
/// </summary>
public sealed record AiImage(byte[] Bytes, string MimeType, int? Width = null, int? Height = null);
