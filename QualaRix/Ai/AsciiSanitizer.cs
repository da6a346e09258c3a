using System.Text;

namespace Evnobex.Components.Ai;

/// <summary>
/// Strip characters that the AI APIs' HTTP-header validation (reqwest /
/// native client) won't accept on request paths and similar fields:
/// non-printable-ASCII, non-breaking spaces, smart quotes, em/en-dashes,
/// zero-width joiners.
/// </summary>
public static class AsciiSanitizer
{
    /// <summary>
    /// Remove characters outside the printable-ASCII range (0x21-0x7E). For
    /// request paths / bodies destined for APIs enforcing strict 1.0-style
    /// header validation.
    /// </summary>
    public static string CleanAscii(string? input)
    {
        // Null and empty input both give an empty string, never null.
        if (string.IsNullOrEmpty(input)) return string.Empty;
        var sb = new StringBuilder(input.Length);
        foreach (var c in input)
            if (c >= 0x21 && c <= 0x7E) sb.Append(c);
        return sb.ToString();
    }

    /// <summary>
    /// Less aggressive than <see cref="CleanAscii"/> — drops control chars
    /// + non-breaking-space variants but keeps the rest of the body text
    /// (so an AI response with curly quotes / unicode arrows still reads
    /// naturally). Use this for body content.
    /// </summary>
    public static string StripInvisibles(string? input)
    {
        if (string.IsNullOrEmpty(input)) return string.Empty;
        var sb = new StringBuilder(input.Length);
        foreach (var c in input)
        {
            // Control characters include tab, CR and LF, so line breaks in body text are removed
            // as well.
            if (char.IsControl(c)) continue;
            if (IsNbspFamily(c)) continue;
            // The Format category covers zero-width joiners and similar invisible characters.
            if (char.GetUnicodeCategory(c) == System.Globalization.UnicodeCategory.Format) continue;
            sb.Append(c);
        }
        // The trim runs after filtering, so leading and trailing whitespace left behind by removed
        // characters is also dropped.
        return sb.ToString().Trim();
    }

    private static bool IsNbspFamily(char c) => c is '\u00A0' or '\u2007' or '\u202F';
}
