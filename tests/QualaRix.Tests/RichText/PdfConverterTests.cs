using System.Text;
using System.Text.RegularExpressions;
using Evnobex.Services.DocumentExport;
using Evnobex.Services.DocumentExport.PdfModel;

namespace QualaRix.Tests.RichText;

/// <summary>The HTML-to-PDF converter and the PDF writer under it: file structure, layout of each block, pages, fonts, text.</summary>
public class PdfConverterTests
{
    /// <summary>The file read back: its text (Latin-1), the content stream of each page and the offsets the xref gives.</summary>
    sealed record Pdf(string Text, List<string> Pages)
    {
        public static Pdf Read(byte[] bytes)
        {
            var text = Encoding.Latin1.GetString(bytes);
            var pages = new List<string>();
            foreach (Match contents in Regex.Matches(text, @"/Contents (\d+) 0 R"))
            {
                var stream = Regex.Match(text, $@"\n{contents.Groups[1].Value} 0 obj\n<< /Length (\d+) >>\nstream\n");
                pages.Add(text.Substring(stream.Index + stream.Length, int.Parse(stream.Groups[1].Value)));
            }
            return new Pdf(text, pages);
        }
    }

    const string Blocks = "<h1>Title</h1><h3>Sub</h3><p>Plain <strong>strong</strong> text</p><blockquote>Quoted</blockquote>"
        + "<pre>var x = 1;</pre><ul><li>Apple</li><li>Pear</li></ul><ol><li>First</li><li>Second</li></ol>"
        + "<table><tr><th>Name</th><th>Note</th></tr><tr><td>Alpha</td><td>" + "a very long note that cannot fit in half the page width at all" + "</td></tr></table>"
        + "<hr><img src=\"pic.png\">";

    [Fact]
    public void A_valid_pdf_with_header_objects_xref_trailer_info_title_and_one_page_per_page()
    {
        var bytes = new EvnobexHtmlToPdfConverter().ConvertToBytes(Blocks, "Quarterly café");
        var pdf = Pdf.Read(bytes);

        Assert.StartsWith("%PDF-1.4\n", pdf.Text);
        Assert.EndsWith("%%EOF\n", pdf.Text);
        var startxref = int.Parse(Regex.Match(pdf.Text, @"startxref\n(\d+)\n%%EOF\n$").Groups[1].Value);
        Assert.Equal("xref", pdf.Text.Substring(startxref, 4));

        // Every xref entry points at the start of its object.
        var xref = Regex.Match(pdf.Text[startxref..], @"xref\n0 (\d+)\n0000000000 65535 f \n((?:\d{10} 00000 n \n)+)");
        var offsets = Regex.Matches(xref.Groups[2].Value, @"(\d{10}) 00000 n").Select(m => int.Parse(m.Groups[1].Value)).ToList();
        Assert.Equal(int.Parse(xref.Groups[1].Value) - 1, offsets.Count);
        for (var i = 0; i < offsets.Count; i++)
            Assert.StartsWith($"{i + 1} 0 obj\n", pdf.Text[offsets[i]..]);
        Assert.Contains($"trailer\n<< /Size {offsets.Count + 1} /Root 1 0 R /Info 3 0 R >>", pdf.Text);

        Assert.Contains("/Type /Catalog /Pages 2 0 R", pdf.Text);
        Assert.Contains("/Count 1 >>", pdf.Text);
        Assert.Single(pdf.Pages);
        Assert.Contains("/MediaBox [0 0 595.28 841.89]", pdf.Text);
        // A title beyond ASCII is UTF-16BE with a byte-order mark.
        Assert.Contains("/Title <FEFF" + Convert.ToHexString(Encoding.BigEndianUnicode.GetBytes("Quarterly café")) + ">", pdf.Text);
        foreach (var font in new[] { "Helvetica", "Helvetica-Bold", "Helvetica-Oblique", "Helvetica-BoldOblique", "Courier", "Courier-Bold", "Times-Roman" })
            Assert.Contains($"/BaseFont /{font} /Encoding /WinAnsiEncoding", pdf.Text);
    }

    [Fact]
    public void Each_block_is_laid_out_in_its_font_size_colour_and_place_top_down()
    {
        var page = Pdf.Read(new EvnobexHtmlToPdfConverter().ConvertToBytes(Blocks)).Pages[0];
        int At(string s) { var i = page.IndexOf(s, StringComparison.Ordinal); Assert.True(i >= 0, $"missing {s}"); return i; }

        // Headings are bold at their level's size; a paragraph with <strong> is drawn bold as a whole.
        Assert.True(At("/Helvetica-Bold 24 Tf") < At("(Title) Tj"));
        Assert.True(At("/Helvetica-Bold 16 Tf") < At("(Sub) Tj"));
        Assert.True(At("/Helvetica-Bold 11 Tf") < At("(Plain strong text) Tj"));
        // Blockquote: italic grey text 20 pt in, then the blue bar at the left edge.
        Assert.Matches(@"/Helvetica-Oblique 11 Tf\n16.5 TL\n0.333 0.333 0.333 rg\n1 0 0 1 70 [\d.]+ Tm\n\(Quoted\) Tj", page);
        Assert.Matches(@"0.051 0.431 0.992 rg\n50 [\d.]+ 3 [\d.]+ re\nf", page);
        // Code: a grey box, then Courier 10 pt inside its padding.
        Assert.Matches(@"0.96 0.96 0.96 rg\n50 [\d.]+ 495.28 [\d.]+ re\nf\nBT\n/Courier 10 Tf", page);
        Assert.True(At("/Courier 10 Tf") < At("(var x = 1;) Tj"));
        // Each source line of a code block is a line of its own.
        Assert.Contains("(a) Tj\n(b) '", Pdf.Read(new EvnobexHtmlToPdfConverter().ConvertToBytes("<pre>a\nb</pre>")).Pages[0]);
        // Lists: the marker 8 pt in, the item at 24 pt; a bullet is WinAnsi 149 (octal 225).
        Assert.Matches(@"1 0 0 1 58 [\d.]+ Tm\n\(\\225\) Tj", page);
        Assert.Matches(@"1 0 0 1 58 [\d.]+ Tm\n\(2\.\) Tj", page);
        Assert.Matches(@"1 0 0 1 74 [\d.]+ Tm\n\(Pear\) Tj", page);
        // Table: two equal columns with a box per cell, one line each, cut with "...".
        Assert.Equal(4, Regex.Matches(page, @"[\d.]+ [\d.]+ 247.64 24.5 re\nS").Count);
        Assert.Matches(@"\(a very long note that cannot fit in[^)]*\.\.\.\) Tj", page);
        // Rule and image placeholder.
        Assert.Matches(@"0.5 w\n50 [\d.]+ m 545.28 [\d.]+ l S", page);
        Assert.Contains("([Image]) Tj", page);

        var order = new[] { "(Title)", "(Sub)", "(Plain", "(Quoted)", "(var x", "(Apple)", "(First)", "(Name)", "(Alpha)", "([Image])" }.Select(At).ToList();
        Assert.Equal(order.Order(), order);
        // Lines go down the page in that order.
        var ys = Regex.Matches(page, @"1 0 0 1 [\d.]+ ([\d.]+) Tm").Select(m => double.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture)).ToList();
        Assert.DoesNotContain(ys.Zip(ys.Skip(1)), p => p.Second > p.First);
    }

    [Fact]
    public void A_block_that_does_not_fit_starts_a_new_page_and_empty_html_gives_one_blank_page()
    {
        var html = string.Concat(Enumerable.Range(1, 60).Select(i => $"<p>Paragraph {i}</p>"));
        var pdf = Pdf.Read(new EvnobexHtmlToPdfConverter().ConvertToBytes(html));

        Assert.Equal(2, pdf.Pages.Count);
        Assert.Contains("/Count 2 >>", pdf.Text);
        var first = Regex.Matches(pdf.Pages[0], @"\(Paragraph (\d+)\)").Select(m => int.Parse(m.Groups[1].Value)).ToList();
        var second = Regex.Matches(pdf.Pages[1], @"\(Paragraph (\d+)\)").Select(m => int.Parse(m.Groups[1].Value)).ToList();
        Assert.Equal(Enumerable.Range(1, 60), first.Concat(second));
        // Each page starts at its top margin and stays above the bottom one.
        Assert.StartsWith("BT\n/Helvetica 11 Tf\n16.5 TL\n0 0 0 rg\n1 0 0 1 50 780.89 Tm\n", pdf.Pages[1]);
        var lowest = Regex.Matches(pdf.Pages[0], @"1 0 0 1 50 ([\d.]+) Tm").Min(m => double.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture));
        Assert.True(lowest - 16.5 + 11 >= 50);

        // A list item that wraps past the bottom margin goes on at the top of a new page.
        var item = string.Join(" ", Enumerable.Repeat("wrapping", 600));
        var list = Pdf.Read(new EvnobexHtmlToPdfConverter().ConvertToBytes($"<p>Intro</p><ul><li>{item}</li></ul>"));
        Assert.Equal(2, list.Pages.Count);
        Assert.Equal(600, list.Pages.Sum(p => Regex.Matches(p, "wrapping").Count));
        Assert.StartsWith("BT\n/Helvetica 11 Tf\n16.5 TL\n0 0 0 rg\n1 0 0 1 74 780.89 Tm\n(wrapping", list.Pages[1]);

        var empty = Pdf.Read(new EvnobexHtmlToPdfConverter().ConvertToBytes("", null));
        Assert.Equal("", Assert.Single(empty.Pages));
        Assert.Contains("/Title (Document)", empty.Text);
    }

    [Fact]
    public void Paragraphs_wrap_to_the_content_width_by_the_fonts_widths()
    {
        var words = string.Join(" ", Enumerable.Repeat("wrapping", 40));
        var page = Pdf.Read(new EvnobexHtmlToPdfConverter().ConvertToBytes($"<p>{words}</p>")).Pages[0];

        var lines = Regex.Matches(page, @"\(([a-z ]+)\) (?:Tj|')").Select(m => m.Groups[1].Value).ToList();
        Assert.Equal(40, lines.Sum(l => l.Split(' ').Length));
        var helvetica = new PdfFont { BaseFontName = "Helvetica" };
        Assert.All(lines, l => Assert.True(helvetica.MeasureText(l, 11) <= 495.28f));
        // Each full line is as long as fits: one more word would not.
        Assert.All(lines.SkipLast(1), l => Assert.True(helvetica.MeasureText(l + " wrapping", 11) > 495.28f));
        Assert.Equal(lines.Count - 1, Regex.Matches(page, @"\) '").Count);
    }

    [Fact]
    public void Fonts_resolve_by_family_and_style_measure_by_their_widths_and_text_is_escaped_winansi()
    {
        Assert.Equal("Helvetica-BoldOblique", PdfFont.ResolveBuiltInName("Helvetica", bold: true, italic: true));
        Assert.Equal("Courier-Bold", PdfFont.ResolveBuiltInName("Courier", bold: true));
        Assert.Equal("Times-Roman", PdfFont.ResolveBuiltInName("Times"));
        Assert.Equal("Times-BoldItalic", PdfFont.ResolveBuiltInName("Times", true, true));
        Assert.Equal("Helvetica-Bold", PdfFont.ResolveBuiltInName("Helvetica-Bold"));
        Assert.Equal("Helvetica-Oblique", PdfFont.ResolveBuiltInName("Arial", italic: true));

        // "Hi!" in Helvetica is H 722 + i 222 + ! 278 = 1222 units; Courier is 600 a character.
        Assert.Equal(12.22f, new PdfFont { BaseFontName = "Helvetica" }.MeasureText("Hi!", 10), 3);
        Assert.Equal(13.33f, new PdfFont { BaseFontName = "Helvetica-Bold" }.MeasureText("Hi!", 10), 3);
        Assert.Equal(18f, new PdfFont { BaseFontName = "Courier-Bold" }.MeasureText("Hi!", 10), 3);
        Assert.Equal(5f, new PdfFont { BaseFontName = "Times-Roman" }.MeasureText("€", 10), 3);

        var cs = new PdfContentStream();
        cs.BeginText().SetFont("Times", 12).ShowText(@"(a\b) café “q” € 中").NextLineShowText("x").EndText();
        Assert.Equal("BT\n/Times-Roman 12 Tf\n(\\(a\\\\b\\) caf\\351 \\223q\\224 \\200 ?) Tj\n(x) '\nET\n", Encoding.ASCII.GetString(cs.ToBytes()));
        Assert.Equal(["Times-Roman"], cs.UsedFonts);
    }
}
