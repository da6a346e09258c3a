/*
 * Turns a DocxDocument into the bytes of a .docx zip package by building each XML part as a
 * string. Write first renders the document body, because that pass fills _links with hyperlink
 * relationships and numbers the drawings. The later DocumentRels call then reads _links to write
 * the matching relationship entries. The per-call state lives in fields and is reset at the start
 * of Write, so one instance handles one Write at a time. Images are stored under word/media with
 * names derived from their relationship id and MIME type, and the same naming rule must hold in
 * Write, ContentTypes and DocumentRels.
 */
using System.IO.Compression;
using System.Security;
using System.Text;
using Evnobex.Services.DocumentExport.DocxModel;

namespace Evnobex.Services.DocumentExport;

/// <summary>
/// Writes a <see cref="DocxDocument"/> as a .docx package (a zip of WordprocessingML parts): the document,
/// its styles (Heading1-6, ListParagraph, CodeBlock), list numbering, images, hyperlinks and core properties.
/// </summary>
public class EvnobexDocxWriter
{
    const string W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
    /// <summary>
    /// R and Rel hold the same URI. R is bound to the r: prefix for attributes, and Rel is used as
    /// the base of relationship type names.
    /// </summary>
    const string R = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
    const string Rel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
    const string Pkg = "http://schemas.openxmlformats.org/package/2006/relationships";
    /// <summary>
    /// 11906 twips of A4 width minus two 1134-twip margins gives 9638, matching the page size and
    /// margins written in DocumentXml.
    /// </summary>
    const int TextWidthTwips = 9638; // A4 less 2 cm margins

    /// <summary>
    /// Filled while paragraphs render and read by DocumentRels. Ids run rIdLink1, rIdLink2 and so
    /// on in the order the links appear.
    /// </summary>
    readonly List<(string Id, string Url)> _links = [];
    /// <summary>
    /// Counter for drawing ids. It is incremented before use, so the first image gets id 1.
    /// </summary>
    int _drawingId;

    public byte[] Write(DocxDocument doc)
    {
        _links.Clear();
        _drawingId = 0;
        // The document XML must be built before DocumentRels runs, since that call reads the links
        // collected here.
        string document = DocumentXml(doc);

        using var ms = new MemoryStream();
        // leaveOpen keeps the MemoryStream usable after the zip is disposed. The zip must be
        // disposed first so its central directory is written before ToArray.
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, leaveOpen: true))
        {
            Add(zip, "[Content_Types].xml", ContentTypes(doc));
            // The package-level relationships point to the main document as rId1 and to the core
            // properties as rId2.
            Add(zip, "_rels/.rels",
                $"<Relationships xmlns=\"{Pkg}\">" +
                $"<Relationship Id=\"rId1\" Type=\"{Rel}/officeDocument\" Target=\"word/document.xml\"/>" +
                "<Relationship Id=\"rId2\" Type=\"http://schemas.openxmlformats.org/package/2006/relationships/metadata/core-properties\" Target=\"docProps/core.xml\"/>" +
                "</Relationships>");
            Add(zip, "docProps/core.xml",
                "<cp:coreProperties xmlns:cp=\"http://schemas.openxmlformats.org/package/2006/metadata/core-properties\" " +
                "xmlns:dc=\"http://purl.org/dc/elements/1.1/\">" +
                $"<dc:title>{Esc(doc.Title)}</dc:title></cp:coreProperties>");
            Add(zip, "word/document.xml", document);
            Add(zip, "word/styles.xml", StylesXml());
            Add(zip, "word/numbering.xml", NumberingXml(doc));
            Add(zip, "word/_rels/document.xml.rels", DocumentRels(doc));
            foreach (var image in doc.Images)
            {
                // The entry name must equal the Target that DocumentRels writes for the same
                // image, or Word cannot resolve the embed.
                var entry = zip.CreateEntry($"word/media/{image.RelationshipId}.{Extension(image.MimeType)}");
                using var s = entry.Open();
                s.Write(image.Bytes);
            }
        }
        return ms.ToArray();
    }

    static void Add(ZipArchive zip, string path, string xml)
    {
        using var s = zip.CreateEntry(path).Open();
        // Each part gets the XML declaration prepended and is written as UTF-8 without a byte
        // order mark.
        s.Write(Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\n" + xml));
    }

    /// <summary>
    /// Null becomes an empty string, and the characters &lt;, &gt;, &amp;, " and ' become entities,
    /// so text is safe to place in elements or attributes.
    /// </summary>
    static string Esc(string? text) => SecurityElement.Escape(text ?? "");

    /// <summary>The file extension for a MIME type: "image/png" gives "png", "image/svg+xml" gives "svg".</summary>
    static string Extension(string mime) => mime[(mime.IndexOf('/') + 1)..].Split('+')[0];

    static string ContentTypes(DocxDocument doc)
    {
        // Parts are typed by extension defaults (rels, xml, one per distinct image MIME type) plus
        // overrides for the four named parts.
        var sb = new StringBuilder("<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">");
        sb.Append("<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>");
        sb.Append("<Default Extension=\"xml\" ContentType=\"application/xml\"/>");
        foreach (var mime in doc.Images.Select(i => i.MimeType).Distinct())
            sb.Append($"<Default Extension=\"{Extension(mime)}\" ContentType=\"{Esc(mime)}\"/>");
        sb.Append("<Override PartName=\"/word/document.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml\"/>");
        sb.Append("<Override PartName=\"/word/styles.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.wordprocessingml.styles+xml\"/>");
        sb.Append("<Override PartName=\"/word/numbering.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.wordprocessingml.numbering+xml\"/>");
        sb.Append("<Override PartName=\"/docProps/core.xml\" ContentType=\"application/vnd.openxmlformats-package.core-properties+xml\"/>");
        return sb.Append("</Types>").ToString();
    }

    string DocumentRels(DocxDocument doc)
    {
        // styles and numbering use fixed ids. Image ids come from the model, so they must not
        // collide with rIdStyles, rIdNumbering or any rIdLinkN.
        var sb = new StringBuilder($"<Relationships xmlns=\"{Pkg}\">");
        sb.Append($"<Relationship Id=\"rIdStyles\" Type=\"{Rel}/styles\" Target=\"styles.xml\"/>");
        sb.Append($"<Relationship Id=\"rIdNumbering\" Type=\"{Rel}/numbering\" Target=\"numbering.xml\"/>");
        foreach (var image in doc.Images)
            sb.Append($"<Relationship Id=\"{image.RelationshipId}\" Type=\"{Rel}/image\" Target=\"media/{image.RelationshipId}.{Extension(image.MimeType)}\"/>");
        foreach (var (id, url) in _links)
            sb.Append($"<Relationship Id=\"{id}\" Type=\"{Rel}/hyperlink\" Target=\"{Esc(url)}\" TargetMode=\"External\"/>");
        return sb.Append("</Relationships>").ToString();
    }

    string DocumentXml(DocxDocument doc)
    {
        var sb = new StringBuilder($"<w:document xmlns:w=\"{W}\" xmlns:r=\"{R}\" " +
            "xmlns:wp=\"http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing\" " +
            "xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" " +
            "xmlns:pic=\"http://schemas.openxmlformats.org/drawingml/2006/picture\"><w:body>");
        foreach (var block in doc.Body)
        {
            // Only paragraphs and tables are written. Any other block type is skipped.
            if (block is DocxParagraph p) Paragraph(sb, p);
            else if (block is DocxTable t) Table(sb, t);
        }
        // A4 portrait page, 11906 × 16838 twips, with 1134-twip (2 cm) margins on every side.
        sb.Append("<w:sectPr><w:pgSz w:w=\"11906\" w:h=\"16838\"/>" +
            "<w:pgMar w:top=\"1134\" w:right=\"1134\" w:bottom=\"1134\" w:left=\"1134\" w:header=\"709\" w:footer=\"709\" w:gutter=\"0\"/></w:sectPr>");
        return sb.Append("</w:body></w:document>").ToString();
    }

    void Paragraph(StringBuilder sb, DocxParagraph p)
    {
        // pPr is always written, even when empty. Its children follow the schema's order: style,
        // numbering, border, spacing, indent, alignment.
        sb.Append("<w:p><w:pPr>");
        if (p.StyleId != null) sb.Append($"<w:pStyle w:val=\"{Esc(p.StyleId)}\"/>");
        // NumberingId 0 means the paragraph is not in a list. The numIds written by NumberingXml
        // start at 1.
        if (p.NumberingId != 0) sb.Append($"<w:numPr><w:ilvl w:val=\"{p.NumberingLevel}\"/><w:numId w:val=\"{p.NumberingId}\"/></w:numPr>");
        if (p.LeftBorder is { } b)
            sb.Append($"<w:pBdr><w:left w:val=\"single\" w:sz=\"{b.SizePt8}\" w:space=\"{b.SpacePt}\" w:color=\"{Esc(b.Color)}\"/></w:pBdr>");
        // before and after are written together, so setting only one writes the other as 0.
        if (p.SpaceBeforeTwips != 0 || p.SpaceAfterTwips != 0)
            sb.Append($"<w:spacing w:before=\"{p.SpaceBeforeTwips}\" w:after=\"{p.SpaceAfterTwips}\"/>");
        if (p.IndentLeftTwips != 0) sb.Append($"<w:ind w:left=\"{p.IndentLeftTwips}\"/>");
        if (p.Alignment != null) sb.Append($"<w:jc w:val=\"{Esc(p.Alignment)}\"/>");
        sb.Append("</w:pPr>");
        foreach (var run in p.Runs)
        {
            if (run.HyperlinkUrl != null)
            {
                // Each hyperlink run gets its own relationship, even when the URL repeats. The
                // third link in the document becomes rIdLink3.
                string id = $"rIdLink{_links.Count + 1}";
                _links.Add((id, run.HyperlinkUrl));
                sb.Append($"<w:hyperlink r:id=\"{id}\">");
                Run(sb, run);
                sb.Append("</w:hyperlink>");
            }
            else Run(sb, run);
        }
        sb.Append("</w:p>");
    }

    void Run(StringBuilder sb, DocxRun run)
    {
        // rPr children are written in the schema's order: fonts, bold, italic, strike, colour,
        // size, underline, shading, vertical alignment.
        sb.Append("<w:r><w:rPr>");
        if (run.FontFamily != null)
            sb.Append($"<w:rFonts w:ascii=\"{Esc(run.FontFamily)}\" w:hAnsi=\"{Esc(run.FontFamily)}\" w:cs=\"{Esc(run.FontFamily)}\"/>");
        if (run.Bold) sb.Append("<w:b/>");
        if (run.Italic) sb.Append("<w:i/>");
        if (run.Strikethrough) sb.Append("<w:strike/>");
        if (run.Color != null) sb.Append($"<w:color w:val=\"{Esc(run.Color)}\"/>");
        // The value is in half-points, so 24 gives 12 pt. Zero or less leaves the style's size.
        if (run.FontSizeHalfPoints > 0) sb.Append($"<w:sz w:val=\"{run.FontSizeHalfPoints}\"/>");
        if (run.Underline) sb.Append("<w:u w:val=\"single\"/>");
        // Highlight is written as run shading, so its fill can be any hex colour.
        if (run.HighlightColor != null) sb.Append($"<w:shd w:val=\"clear\" w:color=\"auto\" w:fill=\"{Esc(run.HighlightColor)}\"/>");
        // When both flags are set, superscript wins.
        if (run.Superscript) sb.Append("<w:vertAlign w:val=\"superscript\"/>");
        else if (run.Subscript) sb.Append("<w:vertAlign w:val=\"subscript\"/>");
        sb.Append("</w:rPr>");

        // A break run writes only the break, and an image run writes only the drawing. Their text
        // is ignored.
        if (run.IsBreak) sb.Append("<w:br/>");
        else if (run.ImageRelationshipId != null) Drawing(sb, run);
        else
        {
            // Newlines become breaks inside the same run, so "a\nb" gives text "a", a break, then
            // text "b". xml:space="preserve" keeps leading and trailing spaces.
            var lines = run.Text.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0) sb.Append("<w:br/>");
                sb.Append($"<w:t xml:space=\"preserve\">{Esc(lines[i])}</w:t>");
            }
        }
        sb.Append("</w:r>");
    }

    void Drawing(StringBuilder sb, DocxRun run)
    {
        // A fresh id for every drawing keeps docPr ids unique across the document, even when the
        // same image appears twice.
        int id = ++_drawingId;
        // Sizes are in EMU, and the same extent is used for the inline frame and the picture
        // transform.
        string ext = $"cx=\"{run.ImageWidthEmu}\" cy=\"{run.ImageHeightEmu}\"";
        sb.Append($"<w:drawing><wp:inline distT=\"0\" distB=\"0\" distL=\"0\" distR=\"0\"><wp:extent {ext}/>" +
            $"<wp:docPr id=\"{id}\" name=\"Picture {id}\"/>" +
            "<a:graphic><a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/picture\"><pic:pic>" +
            $"<pic:nvPicPr><pic:cNvPr id=\"{id}\" name=\"Picture {id}\"/><pic:cNvPicPr/></pic:nvPicPr>" +
            $"<pic:blipFill><a:blip r:embed=\"{run.ImageRelationshipId}\"/><a:stretch><a:fillRect/></a:stretch></pic:blipFill>" +
            $"<pic:spPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext {ext}/></a:xfrm><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></pic:spPr>" +
            "</pic:pic></a:graphicData></a:graphic></wp:inline></w:drawing>");
    }

    void Table(StringBuilder sb, DocxTable t)
    {
        // Three columns give 9638 / 3 = 3212 twips each (integer division). Zero columns falls
        // back to full width and writes no gridCol.
        int colWidth = t.Columns > 0 ? TextWidthTwips / t.Columns : TextWidthTwips;
        // 5000 in pct units is fiftieths of a percent, i.e. the table spans 100% of the text
        // width.
        sb.Append("<w:tbl><w:tblPr><w:tblW w:w=\"5000\" w:type=\"pct\"/><w:tblBorders>");
        foreach (var side in new[] { "top", "left", "bottom", "right", "insideH", "insideV" })
            sb.Append($"<w:{side} w:val=\"single\" w:sz=\"4\" w:space=\"0\" w:color=\"BFBFBF\"/>");
        sb.Append("</w:tblBorders></w:tblPr><w:tblGrid>");
        for (int i = 0; i < t.Columns; i++) sb.Append($"<w:gridCol w:w=\"{colWidth}\"/>");
        sb.Append("</w:tblGrid>");
        foreach (var row in t.Rows)
        {
            sb.Append("<w:tr>");
            foreach (var cell in row.Cells)
            {
                // Every cell gets the same width, whatever the number of cells in its row.
                sb.Append($"<w:tc><w:tcPr><w:tcW w:w=\"{colWidth}\" w:type=\"dxa\"/>");
                if (cell.ShadingColor != null) sb.Append($"<w:shd w:val=\"clear\" w:color=\"auto\" w:fill=\"{Esc(cell.ShadingColor)}\"/>");
                sb.Append("</w:tcPr>");
                // A table cell must contain at least one paragraph, so an empty cell gets a bare
                // one.
                if (cell.Paragraphs.Count == 0) sb.Append("<w:p/>");
                foreach (var p in cell.Paragraphs) Paragraph(sb, p);
                sb.Append("</w:tc>");
            }
            sb.Append("</w:tr>");
        }
        // Word needs a paragraph between a table and whatever follows it, so one empty paragraph closes it.
        sb.Append("</w:tbl><w:p/>");
    }

    static string StylesXml()
    {
        var sb = new StringBuilder($"<w:styles xmlns:w=\"{W}\">");
        // Document defaults: Calibri at 22 half-points (11 pt), 160 twips (8 pt) after each
        // paragraph, and line spacing of 259/240.
        sb.Append("<w:docDefaults><w:rPrDefault><w:rPr><w:rFonts w:ascii=\"Calibri\" w:hAnsi=\"Calibri\" w:cs=\"Calibri\"/>" +
            "<w:sz w:val=\"22\"/></w:rPr></w:rPrDefault><w:pPrDefault><w:pPr><w:spacing w:after=\"160\" w:line=\"259\" w:lineRule=\"auto\"/>" +
            "</w:pPr></w:pPrDefault></w:docDefaults>");
        sb.Append("<w:style w:type=\"paragraph\" w:default=\"1\" w:styleId=\"Normal\"><w:name w:val=\"Normal\"/></w:style>");
        // Half-point sizes for Heading1 to Heading6, i.e. 24, 20, 16, 14, 12 and 11 pt.
        int[] sizes = [48, 40, 32, 28, 24, 22];
        for (int level = 1; level <= 6; level++)
            sb.Append($"<w:style w:type=\"paragraph\" w:styleId=\"Heading{level}\"><w:name w:val=\"heading {level}\"/>" +
                "<w:basedOn w:val=\"Normal\"/><w:next w:val=\"Normal\"/><w:qFormat/>" +
                $"<w:pPr><w:keepNext/><w:spacing w:before=\"240\" w:after=\"80\"/><w:outlineLvl w:val=\"{level - 1}\"/></w:pPr>" +
                $"<w:rPr><w:b/><w:sz w:val=\"{sizes[level - 1]}\"/></w:rPr></w:style>");
        sb.Append("<w:style w:type=\"paragraph\" w:styleId=\"ListParagraph\"><w:name w:val=\"List Paragraph\"/><w:basedOn w:val=\"Normal\"/>" +
            "<w:pPr><w:spacing w:after=\"60\"/><w:ind w:left=\"720\"/></w:pPr></w:style>");
        sb.Append("<w:style w:type=\"paragraph\" w:styleId=\"CodeBlock\"><w:name w:val=\"Code Block\"/><w:basedOn w:val=\"Normal\"/>" +
            "<w:pPr><w:shd w:val=\"clear\" w:color=\"auto\" w:fill=\"F5F5F5\"/><w:spacing w:after=\"0\" w:line=\"240\" w:lineRule=\"auto\"/></w:pPr>" +
            "<w:rPr><w:rFonts w:ascii=\"Consolas\" w:hAnsi=\"Consolas\" w:cs=\"Consolas\"/><w:sz w:val=\"20\"/></w:rPr></w:style>");
        return sb.Append("</w:styles>").ToString();
    }

    /// <summary>
    /// Writes one abstract definition per entry in NumberingDefinitions, where true means numbered
    /// and false means bulleted. It then writes one num per entry, with numId i + 1 pointing at
    /// abstractNumId i, so a paragraph's NumberingId n uses entry n − 1.
    /// </summary>
    static string NumberingXml(DocxDocument doc)
    {
        var sb = new StringBuilder($"<w:numbering xmlns:w=\"{W}\">");
        for (int i = 0; i < doc.NumberingDefinitions.Count; i++)
        {
            bool ordered = doc.NumberingDefinitions[i];
            sb.Append($"<w:abstractNum w:abstractNumId=\"{i}\"><w:multiLevelType w:val=\"hybridMultilevel\"/>");
            // Defines all nine levels, 0 to 8. Each level indents 720 twips more than the previous
            // one, with a 360-twip hanging indent, so ilvl 1 sits at 1440. An ordered ilvl 1 shows
            // "%2.", which is only that level's own counter.
            for (int level = 0; level < 9; level++)
                sb.Append($"<w:lvl w:ilvl=\"{level}\"><w:start w:val=\"1\"/><w:numFmt w:val=\"{(ordered ? "decimal" : "bullet")}\"/>" +
                    $"<w:lvlText w:val=\"{(ordered ? $"%{level + 1}." : "\u2022")}\"/><w:lvlJc w:val=\"left\"/>" +
                    $"<w:pPr><w:ind w:left=\"{720 * (level + 1)}\" w:hanging=\"360\"/></w:pPr></w:lvl>");
            sb.Append("</w:abstractNum>");
        }
        for (int i = 0; i < doc.NumberingDefinitions.Count; i++)
            sb.Append($"<w:num w:numId=\"{i + 1}\"><w:abstractNumId w:val=\"{i}\"/></w:num>");
        return sb.Append("</w:numbering>").ToString();
    }
}
