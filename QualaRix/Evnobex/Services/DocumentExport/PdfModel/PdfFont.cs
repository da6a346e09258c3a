/*
 * Maps a font family and style to one of twelve Standard-14 names, and estimates the width of text
 * from per-character width tables given in thousandths of an em. Text is first encoded to
 * Windows-1252 bytes, so each width is looked up by byte code, and Courier is a fixed 600 units
 * per character. The static constructor registers the code-page provider before it fetches the
 * encoding, because the encoding cannot be had without it.
 */
using System.Text;

namespace Evnobex.Services.DocumentExport.PdfModel;

/// <summary>
/// One of the PDF Standard-14 fonts, which every reader has, so nothing is embedded. Text is written in
/// WinAnsi (Windows-1252); a character outside it becomes "?".
/// </summary>
public class PdfFont
{
    /// <summary>
    /// MeasureText picks its width table by the prefix of this name, so a name outside the
    /// Standard-14 list is measured with the Helvetica widths.
    /// </summary>
    public string BaseFontName { get; set; } = "Helvetica";

    /// <summary>
    /// Holds the twelve text faces only. The LINQ Contains check against this list is
    /// case-sensitive, so "courier-bold" is not passed through and resolves to plain Helvetica.
    /// </summary>
    static readonly string[] _standardNames =
    [
        "Helvetica", "Helvetica-Bold", "Helvetica-Oblique", "Helvetica-BoldOblique",
        "Courier", "Courier-Bold", "Courier-Oblique", "Courier-BoldOblique",
        "Times-Roman", "Times-Bold", "Times-Italic", "Times-BoldItalic"
    ];

    /// <summary>
    /// Set once in the static constructor. Unmappable characters encode to "?", so every character
    /// of the text yields exactly one byte, both when measured and when written.
    /// </summary>
    internal static readonly Encoding WinAnsi;

    static PdfFont()
    {
        // On .NET Core, code page 1252 is only available once this provider is registered; without
        // it the GetEncoding call below throws.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        WinAnsi = Encoding.GetEncoding(1252, new EncoderReplacementFallback("?"), DecoderFallback.ReplacementFallback);
    }

    /// <summary>
    /// The Standard-14 name of a family ("Helvetica", "Courier", "Times") in the given style. A name that is
    /// already a Standard-14 name is returned as it is; any other family is drawn as Helvetica.
    /// </summary>
    public static string ResolveBuiltInName(string family, bool bold = false, bool italic = false)
    {
        // The three bare family names are compared case-insensitively, so "times" and "TIMES" both
        // get styled.
        bool isFamily = family.Equals("Helvetica", StringComparison.OrdinalIgnoreCase)
            || family.Equals("Courier", StringComparison.OrdinalIgnoreCase) || family.Equals("Times", StringComparison.OrdinalIgnoreCase);
        // An exact Standard-14 name is returned unchanged, and the bold and italic flags are
        // ignored: "Courier-Bold" with italic set stays "Courier-Bold".
        if (!isFamily && _standardNames.Contains(family)) return family;
        string style = (bold, italic) switch { (true, true) => "BoldOblique", (true, false) => "Bold", (false, true) => "Oblique", _ => "" };
        // Times names its plain face Roman and its slanted faces Italic, so bold plus italic gives
        // "Times-BoldItalic" and neither flag gives "Times-Roman".
        if (family.Equals("Times", StringComparison.OrdinalIgnoreCase))
            return "Times-" + (style == "" ? "Roman" : style.Replace("Oblique", "Italic"));
        // Every family other than Courier or Times becomes Helvetica, so ("Arial", bold) yields
        // "Helvetica-Bold".
        string name = family.Equals("Courier", StringComparison.OrdinalIgnoreCase) ? "Courier" : "Helvetica";
        return style == "" ? name : name + "-" + style;
    }

    /// <summary>The width of the text in points at the given size, from the font's character widths.</summary>
    public float MeasureText(string text, float size)
    {
        // Any Times face uses the Times-Roman table. Helvetica-Bold and Helvetica-BoldOblique use
        // the bold table, and every other name uses the Helvetica table.
        int[]? widths = BaseFontName.StartsWith("Courier") ? null
            : BaseFontName.StartsWith("Times") ? _timesRoman
            : BaseFontName.StartsWith("Helvetica-Bold") ? _helveticaBold
            : _helvetica;
        int units = 0;
        // Each table has 224 entries, one for each of codes 32 to 255. Control bytes below 32 add
        // no width, and index b - 32 stays in range.
        foreach (byte b in WinAnsi.GetBytes(text))
            if (b >= 32) units += widths == null ? 600 : widths[b - 32];
        // For example, "Hi" in Helvetica at 10 pt: H is 722 and i is 222, so 944 units times 10
        // divided by 1000 gives 9.44 pt.
        return units * size / 1000f;
    }

    // Widths in 1/1000 em of WinAnsi codes 32-255, from the fonts' Adobe metrics. The obliques share the
    // upright widths; Times' bold and italic are measured with Times-Roman's.
    static readonly int[] _helvetica =
    [
        278, 278, 355, 556, 556, 889, 667, 191, 333, 333, 389, 584, 278, 333, 278, 278,
        556, 556, 556, 556, 556, 556, 556, 556, 556, 556, 278, 278, 584, 584, 584, 556,
        1015, 667, 667, 722, 722, 667, 611, 778, 722, 278, 500, 667, 556, 833, 722, 778,
        667, 778, 722, 667, 611, 722, 667, 944, 667, 667, 611, 278, 278, 278, 469, 556,
        333, 556, 556, 500, 556, 556, 278, 556, 556, 222, 222, 500, 222, 833, 556, 556,
        556, 556, 333, 500, 278, 556, 500, 722, 500, 500, 500, 334, 260, 334, 584, 0,
        556, 0, 222, 556, 333, 1000, 556, 556, 333, 1000, 667, 333, 1000, 0, 611, 0,
        0, 222, 222, 333, 333, 350, 556, 1000, 333, 1000, 500, 333, 944, 0, 500, 667,
        278, 333, 556, 556, 556, 556, 260, 556, 333, 737, 370, 333, 584, 333, 737, 333,
        400, 584, 333, 333, 333, 578, 537, 278, 333, 333, 365, 333, 834, 834, 834, 611,
        667, 667, 667, 667, 667, 667, 1000, 722, 667, 667, 667, 667, 278, 278, 278, 278,
        722, 722, 778, 778, 778, 778, 778, 584, 778, 722, 722, 722, 722, 667, 667, 611,
        556, 556, 556, 556, 556, 556, 889, 500, 556, 556, 556, 556, 278, 278, 278, 278,
        556, 556, 556, 556, 556, 556, 556, 584, 611, 556, 556, 556, 556, 500, 556, 500
    ];

    /// <summary>
    /// Has the same layout as the Helvetica table and is chosen for both Helvetica-Bold and
    /// Helvetica-BoldOblique.
    /// </summary>
    static readonly int[] _helveticaBold =
    [
        278, 333, 474, 556, 556, 889, 722, 238, 333, 333, 389, 584, 278, 333, 278, 278,
        556, 556, 556, 556, 556, 556, 556, 556, 556, 556, 333, 333, 584, 584, 584, 611,
        975, 722, 722, 722, 722, 667, 611, 778, 722, 278, 556, 722, 611, 833, 722, 778,
        667, 778, 722, 667, 611, 722, 667, 944, 667, 667, 611, 333, 278, 333, 584, 556,
        333, 556, 611, 556, 611, 556, 333, 611, 611, 278, 278, 556, 278, 889, 611, 611,
        611, 611, 389, 556, 333, 611, 556, 778, 556, 556, 500, 389, 280, 389, 584, 0,
        556, 0, 278, 556, 500, 1000, 556, 556, 333, 1000, 667, 333, 1000, 0, 611, 0,
        0, 278, 278, 500, 500, 350, 556, 1000, 333, 1000, 556, 333, 944, 0, 500, 667,
        278, 333, 556, 556, 556, 556, 280, 556, 333, 737, 370, 333, 584, 333, 737, 333,
        400, 584, 333, 333, 333, 611, 556, 278, 333, 333, 365, 333, 834, 834, 834, 611,
        722, 722, 722, 722, 722, 722, 1000, 722, 667, 667, 667, 667, 278, 278, 278, 278,
        722, 722, 778, 778, 778, 778, 778, 584, 778, 722, 722, 722, 722, 667, 667, 611,
        556, 556, 556, 556, 556, 556, 889, 556, 556, 556, 556, 556, 278, 278, 278, 278,
        611, 611, 611, 611, 611, 611, 611, 584, 611, 611, 611, 611, 611, 556, 611, 556
    ];

    static readonly int[] _timesRoman =
    [
        250, 333, 408, 500, 500, 833, 778, 180, 333, 333, 500, 564, 250, 333, 250, 278,
        500, 500, 500, 500, 500, 500, 500, 500, 500, 500, 278, 278, 564, 564, 564, 444,
        921, 722, 667, 667, 722, 611, 556, 722, 722, 333, 389, 722, 611, 889, 722, 722,
        556, 722, 667, 556, 611, 722, 722, 944, 722, 722, 611, 333, 278, 333, 469, 500,
        333, 444, 500, 444, 500, 444, 333, 500, 500, 278, 278, 500, 278, 778, 500, 500,
        500, 500, 333, 389, 278, 500, 500, 722, 500, 500, 444, 480, 200, 480, 541, 0,
        500, 0, 333, 500, 444, 1000, 500, 500, 333, 1000, 556, 333, 889, 0, 611, 0,
        0, 333, 333, 444, 444, 350, 500, 1000, 333, 980, 389, 333, 722, 0, 444, 722,
        250, 333, 500, 500, 500, 500, 200, 500, 333, 760, 276, 333, 564, 333, 760, 333,
        400, 564, 300, 300, 333, 510, 453, 250, 333, 300, 310, 333, 750, 750, 750, 444,
        722, 722, 722, 722, 722, 722, 889, 667, 611, 611, 611, 611, 333, 333, 333, 333,
        722, 722, 722, 722, 722, 722, 722, 564, 722, 722, 722, 722, 722, 722, 556, 500,
        444, 444, 444, 444, 444, 444, 667, 444, 444, 444, 444, 444, 278, 278, 278, 278,
        500, 500, 500, 500, 500, 500, 500, 564, 500, 500, 500, 500, 500, 500, 500, 500
    ];
}
