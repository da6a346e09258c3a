using System.Globalization;
using System.Text;

namespace Evnobex.Services.DocumentExport.PdfModel;

/// <summary>
/// The drawing operators of one page. Each method appends its operator and returns the stream, so calls chain.
/// </summary>
public class PdfContentStream
{
    readonly StringBuilder _ops = new();

    /// <summary>The Standard-14 names of the fonts the page uses, for its resources.</summary>
    public HashSet<string> UsedFonts { get; } = [];

    public PdfContentStream SetFillColorHex(string hex)
    {
        var (r, g, b) = ParseHex(hex);
        return SetFillColor(r, g, b);
    }

    public PdfContentStream SetFillColor(float r, float g, float b) => Op($"{N(r)} {N(g)} {N(b)} rg");
    public PdfContentStream SetStrokeColor(float r, float g, float b) => Op($"{N(r)} {N(g)} {N(b)} RG");
    public PdfContentStream SetLineWidth(float width) => Op($"{N(width)} w");
    public PdfContentStream Rectangle(float x, float y, float width, float height) => Op($"{N(x)} {N(y)} {N(width)} {N(height)} re");
    public PdfContentStream Fill() => Op("f");
    public PdfContentStream Stroke() => Op("S");

    /// <summary>Draws a straight line with the current stroke colour and width.</summary>
    public PdfContentStream Line(float x1, float y1, float x2, float y2) => Op($"{N(x1)} {N(y1)} m {N(x2)} {N(y2)} l S");

    public PdfContentStream BeginText() => Op("BT");
    public PdfContentStream EndText() => Op("ET");

    /// <summary>Selects a font by its Standard-14 name or by family ("Helvetica", "Courier", "Times").</summary>
    public PdfContentStream SetFont(string name, float size)
    {
        string resolved = PdfFont.ResolveBuiltInName(name);
        UsedFonts.Add(resolved);
        return Op($"/{resolved} {N(size)} Tf");
    }

    public PdfContentStream SetLeading(float leading) => Op($"{N(leading)} TL");

    /// <summary>Starts the text line at (x, y) on the page.</summary>
    public PdfContentStream MoveTextTo(float x, float y) => Op($"1 0 0 1 {N(x)} {N(y)} Tm");

    public PdfContentStream ShowText(string text) => Op($"{Literal(text)} Tj");

    /// <summary>Moves down by the leading and shows the text there.</summary>
    public PdfContentStream NextLineShowText(string text) => Op($"{Literal(text)} '");

    /// <summary>The operators as the bytes of the page's content stream (ASCII only).</summary>
    public byte[] ToBytes() => Encoding.ASCII.GetBytes(_ops.ToString());

    PdfContentStream Op(string op)
    {
        _ops.Append(op).Append('\n');
        return this;
    }

    internal static string N(float v) => v.ToString("0.###", CultureInfo.InvariantCulture);

    /// <summary>A PDF string of the text in WinAnsi, with parentheses, backslashes and non-ASCII bytes escaped.</summary>
    internal static string Literal(string text)
    {
        var sb = new StringBuilder("(");
        foreach (byte b in PdfFont.WinAnsi.GetBytes(text))
        {
            if (b is (byte)'(' or (byte)')' or (byte)'\\') sb.Append('\\').Append((char)b);
            else if (b < 32 || b > 126) sb.Append('\\').Append(Convert.ToString(b, 8).PadLeft(3, '0'));
            else sb.Append((char)b);
        }
        return sb.Append(')').ToString();
    }

    /// <summary>"#rgb" or "#rrggbb" as 0-1 components; anything else is black.</summary>
    static (float R, float G, float B) ParseHex(string hex)
    {
        string h = hex.TrimStart('#');
        if (h.Length == 3) h = string.Concat(h.Select(c => $"{c}{c}"));
        if (h.Length != 6 || !int.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int rgb))
            return (0, 0, 0);
        return (((rgb >> 16) & 255) / 255f, ((rgb >> 8) & 255) / 255f, (rgb & 255) / 255f);
    }
}
