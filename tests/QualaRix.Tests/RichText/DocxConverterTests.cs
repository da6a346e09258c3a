/*
 * Checks what the HTML-to-DOCX converter produces by unzipping its bytes into a map of part name
 * to bytes and parsing each part with LINQ to XML. The nested Docx reader, the small Text, Val and
 * Run helpers and the three namespace fields are shared by every test. Each test converts a fixed
 * HTML string, then asserts on package parts, styles, paragraph and run properties, relationships,
 * numbering, tables and embedded media. The tests share no state; each builds a fresh converter.
 */
using System.IO.Compression;
using System.Xml.Linq;
using Evnobex.Services.DocumentExport;

namespace QualaRix.Tests.RichText;

/// <summary>The HTML-to-DOCX converter and the package writer under it: parts, styles, runs, tables, links, images, lists.</summary>
public class DocxConverterTests
{
    /// <summary>
    /// WordprocessingML main namespace: every body, paragraph, run and property element and most of
    /// their attributes live in it.
    /// </summary>
    static readonly XNamespace W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
    /// <summary>
    /// Relationship-id namespace, used for r:id on hyperlinks and r:embed on images.
    /// </summary>
    static readonly XNamespace R = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
    /// <summary>
    /// Package relationship namespace of the .rels parts, distinct from R.
    /// </summary>
    static readonly XNamespace Pr = "http://schemas.openxmlformats.org/package/2006/relationships";
    /// <summary>
    /// Base64 image data; each embedded media part must equal exactly its decoded bytes.
    /// </summary>
    const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==";

    /// <summary>
    /// The unzipped package, so that tests can address any part by its full zip path.
    /// </summary>
    sealed class Docx
    {
        public required Dictionary<string, byte[]> Parts { get; init; }
        /// <summary>
        /// Throws KeyNotFoundException if the part is absent, which fails the test at the lookup.
        /// </summary>
        public XDocument Xml(string path) => XDocument.Parse(System.Text.Encoding.UTF8.GetString(Parts[path]));
        /// <summary>
        /// Only direct children of w:body count, so paragraphs nested in table cells are not in
        /// this list.
        /// </summary>
        public List<XElement> Paragraphs => Xml("word/document.xml").Root!.Element(W + "body")!.Elements(W + "p").ToList();

        public static Docx Read(byte[] bytes)
        {
            // Every entry is copied out before the archive is disposed at the end of this method,
            // since entries cannot be opened afterwards.
            using var zip = new ZipArchive(new MemoryStream(bytes));
            return new Docx
            {
                Parts = zip.Entries.ToDictionary(e => e.FullName, e => { using var s = e.Open(); using var m = new MemoryStream(); s.CopyTo(m); return m.ToArray(); })
            };
        }
    }

    /// <summary>
    /// A run with only a break has no w:t and yields "".
    /// </summary>
    static string Text(XElement e) => string.Concat(e.Descendants(W + "t").Select(t => t.Value));
    /// <summary>
    /// Takes the first matching descendant at any depth, so called on a whole paragraph it can find
    /// run properties; tests narrow to pPr where that matters.
    /// </summary>
    static string? Val(XElement e, string name) => e.Descendants(W + name).FirstOrDefault()?.Attribute(W + "val")?.Value;
    /// <summary>
    /// Single throws when two runs share the text, so tests pick unique texts; the two "2" runs use
    /// First and Last instead.
    /// </summary>
    static XElement Run(XElement p, string text) => p.Descendants(W + "r").Single(r => Text(r) == text);

    [Fact]
    public void A_valid_package_with_content_types_relationships_styles_numbering_and_the_title()
    {
        var docx = Docx.Read(new EvnobexHtmlToDocxConverter().ConvertToBytes("<h2>Hi</h2>", "Quarterly report"));

        // The exact part list, sorted ordinally; no word/media entries appear because the HTML
        // holds no image.
        Assert.Equal(["[Content_Types].xml", "_rels/.rels", "docProps/core.xml", "word/_rels/document.xml.rels", "word/document.xml", "word/numbering.xml", "word/styles.xml"],
            docx.Parts.Keys.Order(StringComparer.Ordinal));
        // Only Override entries carry PartName; Default entries, keyed by Extension, drop out
        // through OfType.
        var types = docx.Xml("[Content_Types].xml").Root!.Elements().Select(e => (string?)e.Attribute("PartName")).OfType<string>().ToList();
        Assert.Equal(["/docProps/core.xml", "/word/document.xml", "/word/numbering.xml", "/word/styles.xml"], types.Order(StringComparer.Ordinal));
        Assert.Equal("word/document.xml", docx.Xml("_rels/.rels").Root!.Elements(Pr + "Relationship")
            .Single(r => r.Attribute("Type")!.Value.EndsWith("/officeDocument")).Attribute("Target")!.Value);
        Assert.Equal("Quarterly report", docx.Xml("docProps/core.xml").Root!.Element(XName.Get("title", "http://purl.org/dc/elements/1.1/"))!.Value);

        var styles = docx.Xml("word/styles.xml").Root!.Elements(W + "style").ToDictionary(s => s.Attribute(W + "styleId")!.Value);
        // Superset lets the converter define more styles than these nine.
        Assert.Superset(new HashSet<string> { "Normal", "Heading1", "Heading2", "Heading3", "Heading4", "Heading5", "Heading6", "ListParagraph", "CodeBlock" }, styles.Keys.ToHashSet());
        Assert.Equal("Consolas", styles["CodeBlock"].Descendants(W + "rFonts").Single().Attribute(W + "ascii")!.Value);
        // w:sz is in half-points, so 20 means 10 pt.
        Assert.Equal("20", Val(styles["CodeBlock"], "sz"));
        // outlineLvl counts from zero: Heading2 is level 1.
        Assert.Equal("1", Val(styles["Heading2"], "outlineLvl"));

        var p = Assert.Single(docx.Paragraphs);
        Assert.Equal("Heading2", Val(p, "pStyle"));
        Assert.Equal("Hi", Text(p));

        // Empty HTML still gives a body with one empty paragraph.
        Assert.Single(Docx.Read(new EvnobexHtmlToDocxConverter().ConvertToBytes("")).Paragraphs);
    }

    [Fact]
    public void Inline_formatting_becomes_runs_with_their_properties_and_links_external_hyperlinks()
    {
        // One paragraph exercising every inline tag, a second for centring, a third for break and
        // colour edge cases, and a list item wrapping a paragraph.
        const string html = "<p style=\"text-align: justify\">a <b>b</b> <em>i</em> <u>u</u> <del>s</del> x<sup>2</sup> H<sub>2</sub>"
            + " <a href=\"https://example.org/page\">link</a> <code>c()</code> <span style=\"color: rgb(255, 0, 128); background-color: #ffee00\">tint</span>"
            + "<br>next</p><p style=\"text-align:center\">mid</p>"
            + "<p>x<br/>end <b>B<br>C</b> tail <span style=\"background-color: #ffee00; color: #112233\">bg</span></p><ul><li><p>in p</p></li></ul>";
        var docx = Docx.Read(new EvnobexHtmlToDocxConverter().ConvertToBytes(html));
        var p = docx.Paragraphs[0];

        // CSS justify maps to Word's "both".
        Assert.Equal("both", Val(p.Element(W + "pPr")!, "jc"));
        Assert.Equal("center", Val(docx.Paragraphs[1].Element(W + "pPr")!, "jc"));
        Assert.NotNull(Run(p, "b").Descendants(W + "b").SingleOrDefault());
        Assert.NotNull(Run(p, "i").Descendants(W + "i").SingleOrDefault());
        Assert.Equal("single", Val(Run(p, "u"), "u"));
        Assert.NotNull(Run(p, "s").Descendants(W + "strike").SingleOrDefault());
        // Both runs read "2"; the superscript comes first in document order, the subscript last.
        Assert.Equal("superscript", Val(p.Descendants(W + "r").First(r => Text(r) == "2"), "vertAlign"));
        Assert.Equal("subscript", Val(p.Descendants(W + "r").Last(r => Text(r) == "2"), "vertAlign"));

        var code = Run(p, "c()");
        Assert.Equal("Consolas", code.Descendants(W + "rFonts").Single().Attribute(W + "ascii")!.Value);
        Assert.Equal("F5F5F5", code.Descendants(W + "shd").Single().Attribute(W + "fill")!.Value);
        var tint = Run(p, "tint");
        // rgb(255, 0, 128) becomes hex FF, 00, 80, that is FF0080.
        Assert.Equal("FF0080", Val(tint, "color"));
        // Backgrounds are shading: Word's highlight takes only named colours.
        Assert.Equal("FFEE00", tint.Descendants(W + "shd").Single().Attribute(W + "fill")!.Value);
        Assert.Empty(p.Descendants(W + "highlight"));

        var hyperlink = p.Element(W + "hyperlink")!;
        Assert.Equal("link", Text(hyperlink));
        Assert.Equal("0563C1", Val(hyperlink, "color"));
        Assert.Equal("single", Val(hyperlink, "u"));
        // The hyperlink's r:id must resolve to a relationship in the document's own rels part.
        var rel = docx.Xml("word/_rels/document.xml.rels").Root!.Elements(Pr + "Relationship").Single(r => r.Attribute("Id")!.Value == hyperlink.Attribute(R + "id")!.Value);
        Assert.Equal("https://example.org/page", rel.Attribute("Target")!.Value);
        Assert.Equal("External", rel.Attribute("TargetMode")!.Value);

        // The break is its own run, before "next".
        var runs = p.Elements(W + "r").ToList();
        // If no run held a break, FindIndex would give -1 and this would test run 0 instead.
        Assert.Equal("next", Text(runs[runs.FindIndex(r => r.Element(W + "br") != null) + 1]));

        // "<br/>" is a break run too; a bold holding a break ends at its own close, so the text after it stays; a
        // background before the colour is not taken for the colour; a paragraph inside a list item keeps its text.
        var p2 = docx.Paragraphs[2];
        // Run 0 is "x"; run 1 is the break from "<br/>", holding only its properties and the
        // break.
        Assert.Equal([W + "rPr", W + "br"], p2.Elements(W + "r").ElementAt(1).Elements().Select(e => e.Name));
        Assert.Equal("end ", Text(p2.Elements(W + "r").ElementAt(2)));
        Assert.Contains(" tail ", Text(p2));
        Assert.Equal("112233", Val(Run(p2, "bg"), "color"));
        Assert.Equal("in p", Text(docx.Paragraphs[3]));
    }

    [Fact]
    public void Blocks_get_their_styles_lists_numbering_quotes_a_left_border_and_code_keeps_its_lines()
    {
        const string html = "<h1>One</h1><h6>Six</h6><blockquote>Said <b>so</b></blockquote><pre><code>a = 1\nb = 2</code></pre>"
            + "<ol><li>first</li><li>second</li></ol><ul><li>dot</li></ul>";
        var docx = Docx.Read(new EvnobexHtmlToDocxConverter().ConvertToBytes(html));
        var ps = docx.Paragraphs;

        // Every paragraph here needs a pPr, or Val would get null; the blockquote has one but no
        // pStyle.
        Assert.Equal(["Heading1", "Heading6", null, "CodeBlock", "ListParagraph", "ListParagraph", "ListParagraph"], ps.Select(p => Val(p.Element(W + "pPr")!, "pStyle")));

        var quote = ps[2];
        // 480 twips is a third of an inch; the border width 24 is in eighths of a point, so 3 pt.
        Assert.Equal("480", quote.Descendants(W + "ind").Single().Attribute(W + "left")!.Value);
        var border = quote.Descendants(W + "pBdr").Single().Element(W + "left")!;
        Assert.Equal(("single", "24", "0D6EFD"), (border.Attribute(W + "val")!.Value, border.Attribute(W + "sz")!.Value, border.Attribute(W + "color")!.Value));
        // The bold inside the quote does not split it: the whole quote is one italic grey run.
        var said = Assert.Single(quote.Elements(W + "r"));
        Assert.Equal("Said so", Text(said));
        Assert.NotNull(said.Descendants(W + "i").SingleOrDefault());
        Assert.Equal("555555", Val(said, "color"));

        // The newline in the code becomes a break between two text elements of one run.
        var code = Assert.Single(ps[3].Elements(W + "r"));
        Assert.Equal(["a = 1", "b = 2"], code.Elements(W + "t").Select(t => t.Value));
        Assert.Single(code.Elements(W + "br"));

        int NumId(XElement p) => int.Parse(p.Descendants(W + "numId").Single().Attribute(W + "val")!.Value);
        // Items of one list share a numId; the separate bullet list gets its own.
        Assert.Equal(NumId(ps[4]), NumId(ps[5]));
        Assert.NotEqual(NumId(ps[4]), NumId(ps[6]));
        var numbering = docx.Xml("word/numbering.xml").Root!;
        // Follows num to its abstractNum and reads the first numFmt found there.
        string Format(int numId)
        {
            var abstractId = numbering.Elements(W + "num").Single(n => n.Attribute(W + "numId")!.Value == numId.ToString()).Element(W + "abstractNumId")!.Attribute(W + "val")!.Value;
            return Val(numbering.Elements(W + "abstractNum").Single(a => a.Attribute(W + "abstractNumId")!.Value == abstractId), "numFmt")!;
        }
        Assert.Equal("decimal", Format(NumId(ps[4])));
        Assert.Equal("bullet", Format(NumId(ps[6])));
    }

    [Fact]
    public void Tables_are_padded_to_the_widest_row_and_a_th_row_is_bold_and_shaded()
    {
        var docx = Docx.Read(new EvnobexHtmlToDocxConverter().ConvertToBytes(
            "<table><tr><th>A</th><th>B</th><th>C</th></tr><tr><td>1</td><td>2</td></tr></table><table><tr><td>x</td></tr></table>"));
        var tables = docx.Xml("word/document.xml").Descendants(W + "tbl").ToList();

        var rows = tables[0].Elements(W + "tr").ToList();
        // The widest row has three cells, so the grid has three columns.
        Assert.Equal(3, tables[0].Element(W + "tblGrid")!.Elements(W + "gridCol").Count());
        Assert.All(rows, r => Assert.Equal(3, r.Elements(W + "tc").Count()));
        // The two-cell row gets a third, empty cell, whose text is "".
        Assert.Equal(["1", "2", ""], rows[1].Elements(W + "tc").Select(Text));
        Assert.All(rows[0].Elements(W + "tc"), c =>
        {
            // Header shading sits in the cell properties, not on the runs.
            Assert.Equal("F0F0F0", c.Element(W + "tcPr")!.Element(W + "shd")!.Attribute(W + "fill")!.Value);
            Assert.NotNull(c.Descendants(W + "b").SingleOrDefault());
        });
        Assert.All(rows[1].Elements(W + "tc"), c => Assert.Empty(c.Descendants(W + "shd")));
        // Without a <th> the first row is a plain row.
        Assert.Empty(tables[1].Descendants(W + "shd"));
        Assert.Empty(tables[1].Descendants(W + "b"));
    }

    [Fact]
    public void Data_url_images_are_embedded_at_four_by_three_inches_and_other_images_named_in_text()
    {
        // Four images: two with valid data URLs (one inside a paragraph), one remote URL and one
        // with unparseable base64.
        var docx = Docx.Read(new EvnobexHtmlToDocxConverter().ConvertToBytes(
            $"<img src=\"data:image/png;base64,{Png}\"><p>in <img src=\"data:image/png;base64,{Png}\"></p><img src=\"https://example.org/a.png\"><img src=\"data:image/png;base64,@@\">"));

        var media = docx.Parts.Keys.Where(k => k.StartsWith("word/media/")).Order().ToList();
        // Only the two valid data URLs produce media parts.
        Assert.Equal(2, media.Count);
        Assert.All(media, m => Assert.Equal(Convert.FromBase64String(Png), docx.Parts[m]));
        Assert.Contains(docx.Xml("[Content_Types].xml").Root!.Elements(), e => (string?)e.Attribute("Extension") == "png" && (string?)e.Attribute("ContentType") == "image/png");

        var rels = docx.Xml("word/_rels/document.xml.rels").Root!.Elements(Pr + "Relationship").ToDictionary(r => r.Attribute("Id")!.Value);
        var blips = docx.Xml("word/document.xml").Descendants(XName.Get("blip", "http://schemas.openxmlformats.org/drawingml/2006/main")).ToList();
        Assert.Equal(2, blips.Count);
        // Targets are relative to word/, so prefixing it must give back exactly the media part
        // names.
        Assert.Equal(media, blips.Select(b => "word/" + rels[b.Attribute(R + "embed")!.Value].Attribute("Target")!.Value).Order());
        Assert.All(docx.Xml("word/document.xml").Descendants(XName.Get("extent", "http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing")),
            e => Assert.Equal(("3657600", "2743200"), (e.Attribute("cx")!.Value, e.Attribute("cy")!.Value)));

        var ps = docx.Paragraphs;
        // The image standing outside any paragraph gets a centred paragraph of its own.
        Assert.Equal("center", Val(ps[0], "jc"));
        // Paragraph 1 is the one holding "in " and its image; the remote image follows as text.
        Assert.Equal("[Image: https://example.org/a.png]", Text(ps[2]));
        Assert.Equal("[Image could not be embedded]", Text(ps[3]));
    }
}
