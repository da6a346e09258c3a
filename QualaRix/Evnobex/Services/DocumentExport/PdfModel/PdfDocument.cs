using System.Text;

namespace Evnobex.Services.DocumentExport.PdfModel;

/// <summary>
/// A PDF being built: its pages, the fonts registered for it and its title. <see cref="ToBytes"/> writes a
/// PDF 1.4 file with an uncompressed content stream per page.
/// </summary>
public class PdfDocument
{
    public string Title { get; set; } = "";
    public List<PdfPage> Pages { get; } = [];

    /// <summary>The registered fonts by Standard-14 name.</summary>
    public Dictionary<string, PdfFont> Fonts { get; } = [];

    public void RegisterFont(string family, bool bold, bool italic)
    {
        string name = PdfFont.ResolveBuiltInName(family, bold, italic);
        Fonts[name] = new PdfFont { BaseFontName = name };
    }

    /// <summary>
    /// Objects: 1 catalog, 2 page tree, 3 info, then one per font, then a page and its content per page;
    /// every page lists all fonts in its resources.
    /// </summary>
    public byte[] ToBytes()
    {
        var fontNames = Fonts.Keys.Union(Pages.SelectMany(p => p.ContentStream.UsedFonts)).ToList();
        int firstFont = 4, firstPage = firstFont + fontNames.Count;
        string fontResources = string.Join(" ", fontNames.Select((f, i) => $"/{f} {firstFont + i} 0 R"));
        string pageSize = $"0 0 {PdfContentStream.N(Pages.FirstOrDefault()?.Width ?? 595.28f)} {PdfContentStream.N(Pages.FirstOrDefault()?.Height ?? 841.89f)}";

        var objects = new List<byte[]>
        {
            Ascii("<< /Type /Catalog /Pages 2 0 R >>"),
            Ascii($"<< /Type /Pages /Kids [{string.Join(" ", Pages.Select((_, i) => $"{firstPage + i * 2} 0 R"))}] /Count {Pages.Count} >>"),
            Ascii($"<< /Title {TextString(Title)} /Producer (QualaRix) >>")
        };
        foreach (var f in fontNames)
            objects.Add(Ascii($"<< /Type /Font /Subtype /Type1 /BaseFont /{f} /Encoding /WinAnsiEncoding >>"));
        for (int i = 0; i < Pages.Count; i++)
        {
            int pageObj = firstPage + i * 2;
            objects.Add(Ascii($"<< /Type /Page /Parent 2 0 R /MediaBox [{pageSize}] /Resources << /Font << {fontResources} >> >> /Contents {pageObj + 1} 0 R >>"));
            byte[] content = Pages[i].ContentStream.ToBytes();
            objects.Add([.. Ascii($"<< /Length {content.Length} >>\nstream\n"), .. content, .. Ascii("\nendstream")]);
        }

        using var ms = new MemoryStream();
        Write(ms, "%PDF-1.4\n%\u00e2\u00e3\u00cf\u00d3\n");
        var offsets = new List<long>();
        for (int i = 0; i < objects.Count; i++)
        {
            offsets.Add(ms.Position);
            Write(ms, $"{i + 1} 0 obj\n");
            ms.Write(objects[i]);
            Write(ms, "\nendobj\n");
        }
        long xref = ms.Position;
        var sb = new StringBuilder($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
        foreach (var o in offsets) sb.Append($"{o:D10} 00000 n \n");
        sb.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R /Info 3 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        Write(ms, sb.ToString());
        return ms.ToArray();
    }

    static byte[] Ascii(string s) => Encoding.ASCII.GetBytes(s);

    /// <summary>Writes the header's binary marker bytes as Latin-1 and everything else as ASCII.</summary>
    static void Write(Stream s, string text) => s.Write(Encoding.Latin1.GetBytes(text));

    /// <summary>A PDF text string: a literal when it is ASCII, else UTF-16BE with a byte-order mark, in hex.</summary>
    static string TextString(string text) => text.All(c => c < 128)
        ? PdfContentStream.Literal(text)
        : "<FEFF" + Convert.ToHexString(Encoding.BigEndianUnicode.GetBytes(text)) + ">";
}
