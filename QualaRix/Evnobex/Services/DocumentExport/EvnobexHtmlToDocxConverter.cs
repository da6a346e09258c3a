/*
 * Turns an HTML string into a DocxDocument model and, through ConvertToBytes, into the bytes that
 * EvnobexDocxWriter produces. Convert resets the shared state and splits the HTML into top-level
 * blocks with BlockRegex. RenderBlock then sends each block to a renderer by tag, and that
 * renderer adds paragraphs or tables to _doc. Most renderers pass their inner HTML to
 * ParseInlineContent, which cuts it into text and tag segments and turns each one into a formatted
 * run. The converter keeps the document and the list numbering ids in instance fields for the
 * length of one Convert call, so an instance handles one conversion at a time.
 */
using Evnobex.Services.DocumentExport.DocxModel;
using System.Text.RegularExpressions;

namespace Evnobex.Services.DocumentExport;

public partial class EvnobexHtmlToDocxConverter
{
    /// <summary>
    /// Replaced at the start of every Convert call; it stays unset until the first call.
    /// </summary>
    private DocxDocument _doc = null!;
    /// <summary>
    /// Numbering id shared by every ordered list in the current conversion, with 0 meaning none has
    /// been created yet; the next field does the same for unordered lists.
    /// </summary>
    private int _currentOrderedListId;
    private int _currentUnorderedListId;

    public DocxDocument Convert(string html, string title = "Document")
    {
        _doc = new DocxDocument { Title = title };
        // Reset so that a reused converter creates new numbering definitions for its new document.
        _currentOrderedListId = 0;
        _currentUnorderedListId = 0;

        var blocks = ParseBlocks(html);

        foreach (var block in blocks)
        {
            RenderBlock(block);
        }

        // Input that is empty or whitespace yields no blocks, so one empty paragraph is added to
        // keep the body from being empty.
        if (_doc.Body.Count == 0)
        {
            _doc.AddParagraph();
        }

        return _doc;
    }

    public byte[] ConvertToBytes(string html, string title = "Document")
    {
        // A new writer is created for each call, and the model built by Convert is written
        // straight to bytes.
        var doc = Convert(html, title);
        var writer = new EvnobexDocxWriter();
        return writer.Write(doc);
    }

    private void RenderBlock(HtmlBlock block)
    {
        // BlockRegex ignores case, so "<H1>" arrives as "H1" and has to be lowercased to match the
        // cases below.
        var tag = block.Tag.ToLowerInvariant();

        switch (tag)
        {
            case "h1": RenderHeading(block, "Heading1"); break;
            case "h2": RenderHeading(block, "Heading2"); break;
            case "h3": RenderHeading(block, "Heading3"); break;
            case "h4": RenderHeading(block, "Heading4"); break;
            case "h5": RenderHeading(block, "Heading5"); break;
            case "h6": RenderHeading(block, "Heading6"); break;
            case "p": RenderParagraph(block); break;
            case "blockquote": RenderBlockquote(block); break;
            case "pre": RenderCodeBlock(block); break;
            case "ol": RenderList(block, ordered: true); break;
            case "ul": RenderList(block, ordered: false); break;
            case "table": RenderTable(block); break;
            case "hr": RenderHorizontalRule(); break;
            case "img": RenderStandaloneImage(block); break;
            // Tags with no case of their own, such as "div", are rendered as plain paragraphs.
            default: RenderParagraph(block); break;
        }
    }

    private void RenderHeading(HtmlBlock block, string styleId)
    {
        var p = _doc.AddParagraph(styleId);
        ParseInlineContent(block.InnerHtml, p);
    }

    private void RenderParagraph(HtmlBlock block)
    {
        var p = _doc.AddParagraph();
        var align = ExtractStyleValue(block.Attributes, "text-align");
        if (align is not null)
        {
            // "justify" maps to the OOXML value "both"; "left" and any unrecognised value give
            // null, which leaves the default alignment.
            p.Alignment = align switch
            {
                "center" => "center",
                "right" => "right",
                "justify" => "both",
                _ => null
            };
        }

        ParseInlineContent(block.InnerHtml, p);
    }

    private void RenderBlockquote(HtmlBlock block)
    {
        // 480 twips is one third of an inch (1440 twips per inch), and 120 twips is 6 pt; the
        // border size is in eighths of a point, so 24 gives 3 pt.
        var p = _doc.AddParagraph();
        p.IndentLeftTwips = 480;
        p.LeftBorder = new DocxBorder { Color = "0D6EFD", SizePt8 = 24, SpacePt = 8 };
        p.SpaceBeforeTwips = 120;
        p.SpaceAfterTwips = 120;

        // The whole quote is flattened into one italic grey run, so any inline formatting inside
        // it is dropped.
        var text = StripHtml(block.InnerHtml);
        var run = p.AddRun(text);
        run.Italic = true;
        run.Color = "555555";
    }

    private void RenderCodeBlock(HtmlBlock block)
    {
        var p = _doc.AddParagraph("CodeBlock");
        // If the block contains a code element, only the first one's content is used; otherwise
        // the whole inner HTML is stripped of tags.
        var codeMatch = CodeTagRegex().Match(block.InnerHtml);
        var code = codeMatch.Success ? StripHtml(codeMatch.Groups[1].Value) : StripHtml(block.InnerHtml);
        var run = p.AddRun(code);
        run.FontFamily = "Consolas";
        // Half-points, so 20 gives 10 pt text.
        run.FontSizeHalfPoints = 20;
    }

    private void RenderList(HtmlBlock block, bool ordered)
    {
        int numId;
        if (ordered)
        {
            // The first ordered list creates the definition and stores its id, and later ordered
            // lists in the same conversion reuse that id.
            numId = _currentOrderedListId != 0 ? _currentOrderedListId : (_currentOrderedListId = _doc.CreateNumberingDefinition(true));
        }
        else
        {
            numId = _currentUnorderedListId != 0 ? _currentUnorderedListId : (_currentUnorderedListId = _doc.CreateNumberingDefinition(false));
        }

        var items = ExtractListItems(block.InnerHtml);
        foreach (var item in items)
        {
            var p = _doc.AddParagraph("ListParagraph");
            p.NumberingId = numId;
            // Each item is placed at level 0, so nested lists are not indented as deeper levels.
            p.NumberingLevel = 0;
            ParseInlineContent(item, p);
        }
    }

    private void RenderTable(HtmlBlock block)
    {
        var rows = ExtractTableRows(block.InnerHtml);
        if (rows.Count == 0) return;

        // The table is as wide as its longest row; in a table whose rows have 3 and 2 cells, the
        // second row gets an empty third cell.
        var maxCols = rows.Max(r => r.Count);
        var table = _doc.AddTable(maxCols);

        for (var i = 0; i < rows.Count; i++)
        {
            var row = table.AddRow();
            for (var j = 0; j < maxCols; j++)
            {
                var cellHtml = j < rows[i].Count ? rows[i][j] : "";
                // Only the first row can be a header, and only when "<th" appears anywhere in the
                // table; this is a substring test, so "<thead" also satisfies it.
                var isHeader = i == 0 && block.InnerHtml.Contains("<th", StringComparison.OrdinalIgnoreCase);

                var p = row.Cells[j].AddParagraph();
                if (isHeader)
                {
                    row.Cells[j].ShadingColor = "F0F0F0";
                    // Header cells are shaded and every run in them is forced bold.
                    ParseInlineContent(cellHtml, p, boldOverride: true);
                }
                else
                {
                    ParseInlineContent(cellHtml, p);
                }
            }
        }
    }

    private void RenderHorizontalRule()
    {
        // Produces an empty paragraph with 6 pt of space above and below, with no border set.
        var p = _doc.AddParagraph();
        p.SpaceBeforeTwips = 120;
        p.SpaceAfterTwips = 120;
        p.LeftBorder = null;
        p.AddRun("");
    }

    private void RenderStandaloneImage(HtmlBlock block)
    {
        // Finds the first quoted src value in the img tag's attributes; an img without one adds
        // nothing at all.
        var srcMatch = ImgSrcRegex().Match(block.Attributes ?? "");
        if (!srcMatch.Success) return;

        var p = _doc.AddParagraph();
        p.Alignment = "center";

        var srcVal = srcMatch.Groups[1].Value;
        if (srcVal.StartsWith("data:"))
        {
            // If the data URL does not match the base64 form, TryAddBase64Image returns without
            // adding a run, so the centred paragraph stays empty.
            TryAddBase64Image(srcVal, p);
        }
        else
        {
            // External image — insert placeholder text
            p.AddStyledRun($"[Image: {srcVal}]", italic: true, color: "888888");
        }
    }

    private void TryAddBase64Image(string dataUrl, DocxParagraph p)
    {
        // Group 1 is the MIME type and group 2 is the payload, so "data:image/png;base64,AAAA"
        // gives "image/png" and "AAAA".
        var match = Base64DataUrlRegex().Match(dataUrl);
        if (!match.Success) return;

        var mime = match.Groups[1].Value;
        var base64 = match.Groups[2].Value;

        try
        {
            var bytes = System.Convert.FromBase64String(base64);
            // 914400 EMU make one inch, so every embedded image is given a fixed 4 by 3 inch size
            // whatever its real dimensions.
            var widthEmu = 3657600; // 4 inches default
            var heightEmu = 2743200; // 3 inches default

            // RegisterImage returns a relationship id, and the empty run refers to that id to
            // place the image.
            var rid = _doc.RegisterImage(bytes, mime, widthEmu, heightEmu);
            var run = p.AddRun("");
            run.ImageRelationshipId = rid;
            run.ImageWidthEmu = widthEmu;
            run.ImageHeightEmu = heightEmu;
        }
        catch
        {
            p.AddStyledRun("[Image could not be embedded]", italic: true, color: "888888");
        }
    }

    #region Inline Content Parser

    private void ParseInlineContent(string html, DocxParagraph p, bool boldOverride = false)
    {
        // Empty or whitespace input still gives the paragraph one empty run.
        if (string.IsNullOrWhiteSpace(html))
        {
            p.AddRun("");
            return;
        }

        // Handle inline content by processing tags
        var segments = SplitInlineSegments(html);

        // Only top-level segments are handled; a tag segment includes its nested content, and
        // ParseInlineTag flattens that to text.
        foreach (var segment in segments)
        {
            if (segment.StartsWith('<'))
            {
                ParseInlineTag(segment, p, boldOverride);
            }
            else
            {
                var text = DecodeHtmlEntities(segment);
                if (!string.IsNullOrEmpty(text))
                {
                    var run = p.AddRun(text);
                    // Plain text picks up bold only in header cells, where boldOverride is set.
                    if (boldOverride)
                        run.Bold = true;
                }
            }
        }

        // Ensures that every paragraph passed in ends up with at least one run, for example when
        // all of its segments decode to empty text or are external images.
        if (p.Runs.Count == 0)
        {
            p.AddRun("");
        }
    }

    private void ParseInlineTag(string html, DocxParagraph p, bool boldOverride)
    {
        var match = InlineTagRegex().Match(html);
        // A segment that does not start with one of the listed inline tags, such as a paragraph
        // inside a list item, goes to the default branch as its plain text; a stray closing tag
        // has none.
        var tag = match.Success ? match.Groups[1].Value.ToLowerInvariant() : "";
        var attrs = match.Groups[2].Value;
        // Nested formatting is flattened, so "<b>a <i>b</i></b>" becomes a single bold run "a b"
        // and the italic is lost.
        var content = StripHtml(match.Success ? match.Groups[3].Value : html);

        switch (tag)
        {
            case "strong" or "b":
                // This run is already bold, so boldOverride makes no difference here.
                p.AddRun(DecodeHtmlEntities(content)).Bold = true;
                break;

            case "em" or "i":
                var emRun = p.AddRun(DecodeHtmlEntities(content));
                emRun.Italic = true;
                if (boldOverride) emRun.Bold = true;
                break;

            case "u":
                var uRun = p.AddRun(DecodeHtmlEntities(content));
                uRun.Underline = true;
                if (boldOverride) uRun.Bold = true;
                break;

            case "strike" or "del" or "s":
                var sRun = p.AddRun(DecodeHtmlEntities(content));
                sRun.Strikethrough = true;
                if (boldOverride) sRun.Bold = true;
                break;

            case "sup":
                var supRun = p.AddRun(DecodeHtmlEntities(content));
                supRun.Superscript = true;
                if (boldOverride) supRun.Bold = true;
                break;

            case "sub":
                var subRun = p.AddRun(DecodeHtmlEntities(content));
                subRun.Subscript = true;
                if (boldOverride) subRun.Bold = true;
                break;

            case "a":
                // The href is read only when it is in quotes; link colour and underline are
                // applied even when no href is found.
                var href = ExtractAttribute(attrs, "href");
                var linkRun = p.AddRun(DecodeHtmlEntities(content));
                if (href is not null) linkRun.HyperlinkUrl = href;
                linkRun.Color = "0563C1";
                linkRun.Underline = true;
                if (boldOverride) linkRun.Bold = true;
                break;

            case "code":
            {
                var codeRun = p.AddRun(DecodeHtmlEntities(content));
                codeRun.FontFamily = "Consolas";
                codeRun.HighlightColor = "F5F5F5";
                if (boldOverride) codeRun.Bold = true;
                break;
            }

            case "span":
            {
                var run = p.AddRun(DecodeHtmlEntities(content));
                // Only color and background-color are read from the span's style attribute; other
                // properties are ignored.
                var color = ExtractStyleValue(attrs, "color");
                var bgColor = ExtractStyleValue(attrs, "background-color");
                if (color is not null) run.Color = NormalizeColor(color);
                if (bgColor is not null) run.HighlightColor = NormalizeColor(bgColor);
                if (boldOverride) run.Bold = true;
                break;
            }

            case "img":
                var src = ExtractAttribute(attrs, "src");
                // Only data URLs are embedded inline; unlike a standalone image, an external src
                // adds nothing.
                if (src is not null && src.StartsWith("data:"))
                    TryAddBase64Image(src, p);
                break;

            case "br":
                // An empty run marked as a break stands for the line break.
                var brRun = p.AddRun("");
                brRun.IsBreak = true;
                break;

            default:
                // For any other tag, just output text
                if (!string.IsNullOrEmpty(content))
                {
                    var run = p.AddRun(DecodeHtmlEntities(content));
                    if (boldOverride) run.Bold = true;
                }
                break;
        }
    }

    #endregion

    #region Block Parser

    /// <summary>
    /// Attributes holds the raw text after the tag name, and InnerHtml is empty for tags matched
    /// without a closing tag.
    /// </summary>
    private record HtmlBlock(string Tag, string Attributes, string InnerHtml);

    private List<HtmlBlock> ParseBlocks(string html)
    {
        var blocks = new List<HtmlBlock>();
        var blockRegex = BlockRegex();

        foreach (Match match in blockRegex.Matches(html))
        {
            var tag = match.Groups[1].Value;
            var attrs = match.Groups[2].Value;
            // Group 4 is the empty alternative in BlockRegex, which matches when no closing tag
            // follows, as with "<hr>" or "<img ...>".
            var success = match.Groups[4].Success;
            var inner = success ? "" : match.Groups[3].Value;

            if (!success)
                blocks.Add(new HtmlBlock(tag, attrs, inner));
            else
                blocks.Add(new HtmlBlock(tag, attrs, ""));
        }

        // Text outside the listed block tags is dropped whenever at least one block matched; only
        // HTML with no block at all is wrapped as a single paragraph.
        if (blocks.Count == 0 && !string.IsNullOrWhiteSpace(html))
        {
            blocks.Add(new HtmlBlock("p", "", html));
        }

        return blocks;
    }

    #endregion

    #region Inline Segment Splitting

    private static List<string> SplitInlineSegments(string html)
    {
        var segments = new List<string>();
        var pos = 0;
        while (pos < html.Length)
        {
            // Each pass adds the text before the next '<', then the whole tag up to FindTagEnd,
            // including any nested content, as one segment.
            var tagStart = html.IndexOf('<', pos);
            if (tagStart < 0)
            {
                segments.Add(html[pos..]);
                break;
            }

            if (tagStart > pos)
                segments.Add(html[pos..tagStart]);

            var tagEnd = FindTagEnd(html, tagStart);
            // FindTagEnd returns -1 when no '>' closes the tag.
            if (tagEnd < 0)
            {
                segments.Add(html[pos..]);
                break;
            }

            segments.Add(html[tagStart..tagEnd]);
            pos = tagEnd;
        }
        return segments;
    }

    /// <summary>
    /// Returns the index just after the end of the element that starts at tagStart, or -1 when its
    /// opening tag has no '&gt;'.
    /// </summary>
    private static int FindTagEnd(string html, int tagStart)
    {
        // Find the tag name by searching for space or > after tag start
        var nameEnd = tagStart + 1;
        if (nameEnd >= html.Length) return -1;
        if (html[nameEnd] == '/') nameEnd++;

        // The name ends at a space, a '>' or a '/', so "<br/>" gives "br" and "</b>" gives "b".
        while (nameEnd < html.Length && html[nameEnd] != ' ' && html[nameEnd] != '>' && html[nameEnd] != '/')
            nameEnd++;

        var tagName = html[(tagStart + 1)..nameEnd].TrimStart('/').ToLowerInvariant();

        // Self-closing tags
        if (tagName is "br" or "hr" or "img" or "input")
        {
            var selfClose = html.IndexOf('>', tagStart);
            return selfClose >= 0 ? selfClose + 1 : -1;
        }

        // Closing tag
        if (html[tagStart + 1] == '/')
        {
            var closeIdx = html.IndexOf('>', tagStart);
            return closeIdx >= 0 ? closeIdx + 1 : -1;
        }

        // Opening tag — find matching closing or self-close
        var openTagEnd = html.IndexOf('>', tagStart);
        if (openTagEnd < 0) return -1;

        // Self-closing tags like <img />, <br/>, <hr/>
        if (html[openTagEnd - 1] == '/')
            return openTagEnd + 1;

        var closeTag = "</" + tagName + ">";
        // Counts nested tags with the same name, so for "<b>x<b>y</b></b>" the depth reaches 2 and
        // the result lies after the second "</b>".
        var depth = 1;
        var searchPos = openTagEnd + 1;

        while (depth > 0 && searchPos < html.Length)
        {
            var nextOpen = html.IndexOf("<" + tagName, searchPos, StringComparison.OrdinalIgnoreCase);
            // A longer name with the same start, such as "<br" for "b" or "<ul" for "u", is another tag.
            while (nextOpen >= 0 && nextOpen + tagName.Length + 1 < html.Length && char.IsLetterOrDigit(html[nextOpen + tagName.Length + 1]))
                nextOpen = html.IndexOf("<" + tagName, nextOpen + 1, StringComparison.OrdinalIgnoreCase);
            var nextClose = html.IndexOf(closeTag, searchPos, StringComparison.OrdinalIgnoreCase);

            // If no closing tag is found, the element runs to the end of the string.
            if (nextClose < 0) return html.Length;

            if (nextOpen >= 0 && nextOpen < nextClose)
            {
                depth++;
                // The search continues just past "<name" so that the same opening tag is not
                // counted again.
                searchPos = nextOpen + tagName.Length + 1;
            }
            else
            {
                depth--;
                if (depth == 0)
                    return nextClose + closeTag.Length;
                searchPos = nextClose + closeTag.Length;
            }
        }

        return html.Length;
    }

    #endregion

    #region List/Table Extraction

    private static List<string> ExtractListItems(string html)
    {
        var items = new List<string>();
        // The match is lazy and ignores case, so each item runs to the first "</li>" after it, and
        // li elements nested in an item are not kept apart.
        var matches = System.Text.RegularExpressions.Regex.Matches(
            html, @"<li[^>]*>(.*?)</li>", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);

        foreach (Match m in matches)
        {
            items.Add(m.Groups[1].Value);
        }
        return items;
    }

    private static List<List<string>> ExtractTableRows(string html)
    {
        var rows = new List<List<string>>();
        // Rows from thead, tbody and tfoot are collected alike, in the order they appear.
        var rowMatches = System.Text.RegularExpressions.Regex.Matches(
            html, @"<tr[^>]*>(.*?)</tr>", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);

        foreach (Match rm in rowMatches)
        {
            var cells = new List<string>();
            // Both th and td cells are collected in order; any other content in a row is ignored.
            var cellMatches = System.Text.RegularExpressions.Regex.Matches(
                rm.Groups[1].Value, @"<t[hd][^>]*>(.*?)</t[hd]>", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);

            foreach (Match cm in cellMatches)
            {
                cells.Add(cm.Groups[1].Value);
            }
            rows.Add(cells);
        }
        return rows;
    }

    #endregion

    #region Helpers

    private static string StripHtml(string html)
    {
        // Line breaks become "\n" before all other tags are removed, so "a<br/>b" gives "a\nb".
        var stripped = System.Text.RegularExpressions.Regex.Replace(
            System.Text.RegularExpressions.Regex.Replace(html, @"<br\s*/?>", "\n", System.Text.RegularExpressions.RegexOptions.IgnoreCase),
            "<[^>]+>", "");
        return DecodeHtmlEntities(stripped);
    }

    /// <summary>
    /// Only these six entities are decoded; any others, such as "&amp;copy;", stay as written.
    /// </summary>
    private static string DecodeHtmlEntities(string text)
        => text.Replace("&amp;", "&")
               .Replace("&lt;", "<")
               .Replace("&gt;", ">")
               .Replace("&quot;", "\"")
               .Replace("&#39;", "'")
               .Replace("&nbsp;", " ");

    private static string? ExtractAttribute(string attrs, string name)
    {
        if (attrs is null) return null;
        // Reads the first quoted value for the name; an unquoted value gives null.
        var match = System.Text.RegularExpressions.Regex.Match(attrs, name + @"\s*=\s*[""']([^""']*)[""']", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        return match.Success ? match.Groups[1].Value : null;
    }

    private static string? ExtractStyleValue(string attrs, string property)
    {
        if (attrs is null) return null;
        // Only the first quoted style attribute is read.
        var styleMatch = System.Text.RegularExpressions.Regex.Match(attrs, @"style\s*=\s*[""']([^""']*)[""']", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        if (!styleMatch.Success) return null;

        // Reads the value up to the next ";" or quote and trims it. For example, "color: red;"
        // gives "red".
        // The name must not follow a letter or "-", so "color" does not match inside "background-color".
        var propMatch = System.Text.RegularExpressions.Regex.Match(styleMatch.Groups[1].Value, @"(?<![\w-])" + property + @"\s*:\s*([^;""']+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        return propMatch.Success ? propMatch.Groups[1].Value.Trim() : null;
    }

    private static string NormalizeColor(string color)
    {
        color = color.Trim();
        // Hex values lose the '#' and are uppercased, so "#ff0000" gives "FF0000"; a short form
        // like "#abc" stays three digits as "ABC".
        if (color.StartsWith('#')) return color[1..].ToUpperInvariant();
        // "rgb(255, 128, 0)" gives "FF8000"; anything else, such as a named colour, is simply
        // uppercased, so "red" gives "RED".
        var rgbMatch = System.Text.RegularExpressions.Regex.Match(color, @"rgb\s*\(\s*(\d+)\s*,\s*(\d+)\s*,\s*(\d+)\s*\)");
        if (rgbMatch.Success)
        {
            var r = int.Parse(rgbMatch.Groups[1].Value);
            var g = int.Parse(rgbMatch.Groups[2].Value);
            var b = int.Parse(rgbMatch.Groups[3].Value);
            return $"{r:X2}{g:X2}{b:X2}";
        }
        return color.ToUpperInvariant();
    }

    #endregion

    #region Regex Patterns

    /// <summary>
    /// Matches a listed block tag with optional attributes, then either lazy content up to the
    /// first closing tag of the same name or, when there is none, the empty group 4; the
    /// backreference lets case differ between the two tags.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"<(h[1-6]|p|div|blockquote|pre|ol|ul|table|hr|img)(\s[^>]*)?>(?:([\s\S]*?)</\1>|())", System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex BlockRegex();

    /// <summary>
    /// The closing part is optional, so "&lt;br&gt;" and "&lt;img&gt;" match with an empty content
    /// group, and a self-closing slash may follow the name at once, as in "&lt;br/&gt;". The match
    /// must start at the segment's start, so a tag inside an unlisted one is not taken for it.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"^<(strong|b|em|i|u|s|del|strike|sup|sub|a|code|span|img|br)(\s[^>]*)?/?>(?:([\s\S]*?)</\1>)?", System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex InlineTagRegex();

    /// <summary>
    /// Captures the content of the first code element found in a pre block.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"<code[^>]*>([\s\S]*?)</code>", System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex CodeTagRegex();

    /// <summary>
    /// Captures the first quoted src value found in the tag's attribute text.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"src\s*=\s*[""']([^""']*)[""']", System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex ImgSrcRegex();

    /// <summary>
    /// The whole string must be a base64 data URL; other data URLs, such as
    /// "data:image/svg+xml,...", do not match.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"^data:([^;]+);base64,(.+)$", System.Text.RegularExpressions.RegexOptions.Singleline)]
    private static partial System.Text.RegularExpressions.Regex Base64DataUrlRegex();

    #endregion
}
