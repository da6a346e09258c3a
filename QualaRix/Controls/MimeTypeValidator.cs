namespace Evnobex.Components.Controls;

/// <summary>
/// Finds a file's type from its first bytes (magic bytes) instead of trusting the browser's claim.
/// </summary>
public static class MimeTypeValidator
{
    /// <summary>
    /// Header patterns; -1 matches any byte.
    /// </summary>
    private static readonly (string MimeType, int[] Pattern)[] Signatures =
    [
        ("image/png", [0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A]),
        ("image/jpeg", [0xFF, 0xD8, 0xFF]),
        ("image/gif", [0x47, 0x49, 0x46, 0x38]),
        ("image/webp", [0x52, 0x49, 0x46, 0x46, -1, -1, -1, -1, 0x57, 0x45, 0x42, 0x50]),
        ("image/bmp", [0x42, 0x4D]),
        ("image/tiff", [0x49, 0x49, 0x2A, 0x00]),
        ("image/tiff", [0x4D, 0x4D, 0x00, 0x2A]),
        ("application/pdf", [0x25, 0x50, 0x44, 0x46]),
        ("application/zip", [0x50, 0x4B, 0x03, 0x04]),
        ("application/gzip", [0x1F, 0x8B]),
    ];

    /// <summary>
    /// Reads the first bytes of the stream (without rewinding it) and returns the type they show.
    /// A ZIP header keeps a ZIP-based claim (e.g. .docx). When nothing matches, a claim of a type
    /// listed here gives "application/octet-stream" (the header contradicts it); any other claim
    /// gives null (unknown).
    /// </summary>
    public static async Task<string?> VerifyMimeType(Stream stream, string claimedType)
    {
        var header = new byte[16];
        var read = await stream.ReadAtLeastAsync(header, header.Length, throwOnEndOfStream: false);

        foreach (var (mimeType, pattern) in Signatures)
        {
            if (Matches(header, read, pattern))
            {
                return mimeType == "application/zip" && IsZipBased(claimedType) ? claimedType : mimeType;
            }
        }

        return Signatures.Any(s => s.MimeType.Equals(claimedType, StringComparison.OrdinalIgnoreCase))
            ? "application/octet-stream"
            : null;
    }

    public static bool IsImage(string mimeType) =>
        mimeType.StartsWith("image/", StringComparison.OrdinalIgnoreCase);

    private static bool Matches(byte[] header, int length, int[] pattern)
    {
        if (length < pattern.Length) return false;
        for (var i = 0; i < pattern.Length; i++)
        {
            if (pattern[i] != -1 && header[i] != pattern[i]) return false;
        }
        return true;
    }

    private static bool IsZipBased(string claimedType) =>
        claimedType.Contains("openxmlformats", StringComparison.OrdinalIgnoreCase) ||
        claimedType.Contains("opendocument", StringComparison.OrdinalIgnoreCase) ||
        claimedType.EndsWith("+zip", StringComparison.OrdinalIgnoreCase);
}
