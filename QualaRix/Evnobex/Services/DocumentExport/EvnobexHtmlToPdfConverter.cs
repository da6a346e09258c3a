/*
 * Turns an HTML string into a PdfDocument. A regex first splits the HTML into top-level blocks,
 * and each block is then drawn onto pages through the current page's content stream. Convert
 * builds a fresh document, registers the Helvetica, Courier and Times variants, opens the first
 * page and passes each block to its renderer. All renderers share _doc, _currentPage and _cursorY.
 * Each one reserves room with EnsureSpace or breaks pages line by line, draws its content, then
 * lowers the cursor. Text wraps at spaces, measured with the document's fonts, and a paragraph's
 * inline markup is reduced to a single style.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Evnobex.Services.DocumentExport.PdfModel;

namespace Evnobex.Services.DocumentExport
{
    public partial class EvnobexHtmlToPdfConverter
    {
        /// <summary>
        /// Assigned by Convert and NewPage before any renderer runs; the helpers that read them
        /// only work after Convert has started a document.
        /// </summary>
        private PdfDocument _doc = null!;
        private PdfPage _currentPage = null!;
        /// <summary>
        /// Vertical position of the top of the next thing to draw, in PDF coordinates that grow
        /// upward, so moving down the page means subtracting.
        /// </summary>
        private float _cursorY;
        private readonly float _defaultFontSize = 11f;
        /// <summary>
        /// Line height is font size times this factor; at the 11 pt default that gives 16.5 points
        /// per line.
        /// </summary>
        private readonly float _lineSpacingFactor = 1.5f;

        public PdfDocument Convert(string html, string? title = null)
        {
            // Each call replaces the document and page fields, so a document returned earlier is
            // not drawn on again.
            _doc = new PdfDocument { Title = title ?? "Document" };

            // Register fonts
            _doc.RegisterFont("Helvetica", bold: false, italic: false);
            // WrapText and TruncateText look fonts up in _doc.Fonts by name and fall back to a
            // bare PdfFont when the name is missing.
            _doc.RegisterFont("Helvetica", bold: true, italic: false);
            _doc.RegisterFont("Helvetica", bold: false, italic: true);
            _doc.RegisterFont("Helvetica", bold: true, italic: true);
            _doc.RegisterFont("Courier", bold: false, italic: false);
            _doc.RegisterFont("Courier", bold: true, italic: false);
            _doc.RegisterFont("Times", bold: false, italic: false);

            // The first page is opened before parsing, so empty or whitespace-only HTML still
            // yields a document with one blank page.
            NewPage();
            var blocks = ParseHtmlBlocks(html);
            foreach (var block in blocks)
                RenderBlock(block);

            return _doc;
        }

        /// <summary>
        /// Same conversion as Convert, serialized through the document's ToBytes.
        /// </summary>
        public byte[] ConvertToBytes(string html, string? title = null) =>
            Convert(html, title).ToBytes();

        // ── Page management ───────────────────────────────────────────────────

        private void NewPage()
        {
            // The new page is appended to the document, and the cursor resets to just under its
            // top margin; callers that held the old content stream must fetch the new one.
            _currentPage = new PdfPage();
            _doc.Pages.Add(_currentPage);
            _cursorY = _currentPage.Height - _currentPage.MarginTop;
        }

        /// <summary>
        /// Only starts a new page and never moves the cursor itself. Example: with the cursor at
        /// 100, a bottom margin of 50 and a request for 60, 40 is below 50, so a page is added. A
        /// request taller than a whole page still causes only one break.
        /// </summary>
        private void EnsureSpace(float height)
        {
            if (_cursorY - height < _currentPage.MarginBottom)
                NewPage();
        }

        private float ContentLeft => _currentPage.MarginLeft;
        private float ContentWidth => _currentPage.ContentWidth;

        // ── Block renderers ───────────────────────────────────────────────────

        private void RenderBlock(HtmlBlock block)
        {
            // Tags arrive lowercased from ParseHtmlBlocks; div and any other unmatched tag fall
            // through to paragraph rendering.
            switch (block.Tag)
            {
                case "h1": RenderHeading(block, 24f); break;
                case "h2": RenderHeading(block, 20f); break;
                case "h3": RenderHeading(block, 16f); break;
                case "h4": RenderHeading(block, 14f); break;
                case "h5": RenderHeading(block, 12f); break;
                case "h6": RenderHeading(block, 11f); break;
                case "p": RenderParagraph(block); break;
                case "blockquote": RenderBlockquote(block); break;
                case "pre": RenderCodeBlock(block); break;
                case "ol": RenderList(block, true); break;
                case "ul": RenderList(block, false); break;
                case "img": RenderImage(block); break;
                case "hr": RenderHorizontalRule(); break;
                case "table": RenderTable(block); break;
                default: RenderParagraph(block); break;
            }
        }

        /// <summary>
        /// Spacing scales with the font size: for h1 at 24, the line is 36, the gap before is 19.2
        /// and the gap after is 9.6, so 64.8 points are reserved. Later wrapped lines break pages
        /// inside RenderWrappedText.
        /// </summary>
        private void RenderHeading(HtmlBlock block, float fontSize)
        {
            var lineHeight = fontSize * _lineSpacingFactor;
            var spaceBefore = fontSize * 0.8f;
            var spaceAfter = fontSize * 0.4f;

            EnsureSpace(lineHeight + spaceBefore + spaceAfter);
            _cursorY -= spaceBefore;

            // Headings are always bold Helvetica; any inline markup inside them is stripped, not
            // styled.
            var fontName = PdfFont.ResolveBuiltInName("Helvetica", bold: true, italic: false);
            var text = StripInlineHtml(block.InnerHtml);
            RenderWrappedText(text, fontName, fontSize, ContentLeft, ContentWidth, "#000000");

            _cursorY -= spaceAfter;
        }

        /// <summary>
        /// Reserves one line plus a gap of half the font size; RenderInlineSpans then reserves the
        /// paragraph's full height itself.
        /// </summary>
        private void RenderParagraph(HtmlBlock block)
        {
            var fontSize = _defaultFontSize;
            var lineHeight = fontSize * _lineSpacingFactor;
            var spaceAfter = fontSize * 0.5f;
            EnsureSpace(lineHeight + spaceAfter);

            var spans = ParseInlineSpans(block.InnerHtml);
            RenderInlineSpans(spans, fontSize, ContentLeft, ContentWidth);

            _cursorY -= spaceAfter;
        }

        private void RenderBlockquote(HtmlBlock block)
        {
            float fontSize = _defaultFontSize;
            float lineHeight = fontSize * _lineSpacingFactor;
            float indent = 20f;
            float barWidth = 3f;
            var topGap = 6f;
            var bottomGap = 6f;

            // The top gap is taken before the space check, so after a page break the gap is
            // dropped and the quote starts right at the top margin.
            _cursorY -= topGap;
            EnsureSpace(lineHeight + bottomGap);

            // Read after EnsureSpace, so if that call opened a page the bar starts at the new
            // page's top.
            float barTop = _cursorY;
            var startPage = _currentPage;
            var fontName = PdfFont.ResolveBuiltInName("Helvetica", italic: true);
            var text = StripInlineHtml(block.InnerHtml);
            RenderWrappedText(text, fontName, fontSize, ContentLeft + indent, ContentWidth - indent, "#555555");
            // When the text crosses onto later pages, the bar is drawn only on the last page, from
            // its top margin down to where the text ended.
            if (_currentPage != startPage)
                barTop = _currentPage.Height - _currentPage.MarginTop;

            // Draw left bar
            float barBottom = _cursorY;
            // The bar goes on whatever page is current after the text, which is why its page and
            // top are settled first.
            var cs = _currentPage.ContentStream;
            cs.SetFillColorHex("#0d6efd");
            cs.Rectangle(ContentLeft, barBottom, barWidth, barTop - barBottom);
            cs.Fill();

            _cursorY -= bottomGap;
        }

        /// <summary>
        /// The whole block is measured up front and placed with one EnsureSpace call, so its lines
        /// are never split across pages.
        /// </summary>
        private void RenderCodeBlock(HtmlBlock block)
        {
            var fontSize = 10f;
            var lineHeight = fontSize * _lineSpacingFactor;
            var padding = 8f;
            var topGap = 6f;
            var bottomGap = 6f;

            _cursorY -= topGap;

            var text = StripInlineHtml(block.InnerHtml);
            var fontName = PdfFont.ResolveBuiltInName("Courier", false, false);
            // Empty text gives no lines. Lines that are empty or only spaces come back from
            // WrapText as an empty list and are replaced by "", so blank source lines keep their
            // height. WrapText rejoins words with single spaces, so runs of spaces such as
            // indentation collapse.
            var lines = (text.Length == 0 ? Array.Empty<string>() : text.Split('\n'))
                .SelectMany(l =>
                {
                    var wrapped = WrapText(l.TrimEnd('\r'), fontName, fontSize, ContentWidth - padding * 2);
                    return wrapped.Count > 0 ? wrapped : new List<string> { "" };
                })
                .ToList();
            // Example: 3 lines at 10 pt give 3 × 15 + 2 × 8 = 61 points, including the padding
            // above and below.
            var codeHeight = lines.Count * lineHeight + padding * 2;

            EnsureSpace(codeHeight);

            var cs = _currentPage.ContentStream;

            // Background
            cs.SetFillColor(0.96f, 0.96f, 0.96f);
            cs.Rectangle(ContentLeft, _cursorY - codeHeight, ContentWidth, codeHeight);
            cs.Fill();

            cs.BeginText();
            cs.SetFont(fontName, fontSize);
            cs.SetLeading(lineHeight);
            cs.SetFillColor(0.2f, 0.2f, 0.2f);
            // The first baseline sits one font size below the padded top edge; later lines advance
            // by the leading set above.
            cs.MoveTextTo(ContentLeft + padding, _cursorY - padding - fontSize);
            for (int i = 0; i < lines.Count; i++)
            {
                if (i == 0)
                    cs.ShowText(lines[i]);
                else
                    cs.NextLineShowText(lines[i]);
            }
            cs.EndText();

            _cursorY -= codeHeight + bottomGap;
        }

        /// <summary>
        /// Each item reserves only one line before its marker is drawn; longer item text breaks
        /// pages inside RenderWrappedText.
        /// </summary>
        private void RenderList(HtmlBlock block, bool ordered)
        {
            var fontSize = _defaultFontSize;
            var lineHeight = fontSize * _lineSpacingFactor;
            var indent = 24f;
            var bulletWidth = 16f;

            var items = ExtractListItems(block.InnerHtml);
            for (int i = 0; i < items.Count; i++)
            {
                EnsureSpace(lineHeight);
                var cs = _currentPage.ContentStream;
                var bulletFont = PdfFont.ResolveBuiltInName("Helvetica");
                // Ordered numbers come from the item's position in this list, starting at 1.
                var bullet = ordered ? $"{i + 1}." : "•";

                cs.BeginText();
                cs.SetFont(bulletFont, fontSize);
                cs.SetFillColor(0f, 0f, 0f);
                // The marker sits 8 points in from the content edge (24 − 16), and the item text
                // starts at 24.
                cs.MoveTextTo(ContentLeft + indent - bulletWidth, _cursorY - fontSize);
                cs.ShowText(bullet);
                cs.EndText();

                var text = StripInlineHtml(items[i]);
                RenderWrappedText(text, bulletFont, fontSize, ContentLeft + indent, ContentWidth - indent, "#000000");
                _cursorY -= fontSize * 0.2f; // small gap
            }

            // With the 11 pt default, each item is followed by 2.2 points and the whole list by a
            // further 4.4.
            _cursorY -= fontSize * 0.4f;
        }

        /// <summary>
        /// Draws a placeholder outline half the content width wide with a label; the block's
        /// attributes and contents are not read.
        /// </summary>
        private void RenderImage(HtmlBlock block)
        {
            // Simplified: render a gray box with "[Image]" label
            var lineHeight = _defaultFontSize * _lineSpacingFactor;
            // Only one text line, 16.5 points, is requested, while the box is 60 tall and the
            // cursor then drops 66.
            EnsureSpace(lineHeight);

            var cs = _currentPage.ContentStream;
            cs.SetStrokeColor(0.8f, 0.8f, 0.8f);
            cs.SetLineWidth(1);
            cs.Rectangle(ContentLeft, _cursorY - 60, ContentWidth * 0.5f, 60);
            cs.Stroke();

            cs.BeginText();
            cs.SetFont("Helvetica", 9);
            cs.SetFillColor(0.6f, 0.6f, 0.6f);
            cs.MoveTextTo(ContentLeft + 10, _cursorY - 35);
            cs.ShowText("[Image]");
            cs.EndText();

            _cursorY -= 66;
        }

        private void RenderHorizontalRule()
        {
            // The rule sits in the middle of a 20-point band: 10 above, the line, then 10 below.
            EnsureSpace(20f);
            _cursorY -= 10f;
            _currentPage.ContentStream
                .SetStrokeColor(0.8f, 0.8f, 0.8f)
                .SetLineWidth(0.5f)
                .Line(ContentLeft, _cursorY, ContentLeft + ContentWidth, _cursorY);
            _cursorY -= 10f;
        }

        /// <summary>
        /// Cells are single-line: each row is one line plus padding tall, and overflowing text is
        /// cut by TruncateText rather than wrapped.
        /// </summary>
        private void RenderTable(HtmlBlock block)
        {
            var rows = ExtractTableRows(block.InnerHtml);
            if (rows.Count == 0) return;

            var fontSize = _defaultFontSize;
            var lineHeight = fontSize * _lineSpacingFactor;
            var cellPadding = 4f;
            var rowHeight = lineHeight + cellPadding * 2;
            var maxCols = rows.Max(r => r.Count);
            if (maxCols == 0) return;

            // Every column gets an equal share; for example, a 450-point content width with 3
            // columns gives 150 each. Rows with fewer cells leave their trailing columns without
            // borders.
            var colWidth = ContentWidth / maxCols;

            foreach (var row in rows)
            {
                // Page breaks happen only between rows; a row is never split.
                EnsureSpace(rowHeight);
                var cs = _currentPage.ContentStream;
                for (int col = 0; col < row.Count && col < maxCols; col++)
                {
                    float x = ContentLeft + col * colWidth;
                    float y = _cursorY - rowHeight;
                    cs.SetStrokeColor(0.8f, 0.8f, 0.8f);
                    cs.SetLineWidth(0.5f);
                    cs.Rectangle(x, y, colWidth, rowHeight);
                    cs.Stroke();

                    var text = StripInlineHtml(row[col]);
                    // Borders are drawn for blank cells too; only the text step is skipped.
                    if (!string.IsNullOrWhiteSpace(text))
                    {
                        cs.BeginText();
                        cs.SetFont("Helvetica", fontSize);
                        cs.SetFillColor(0, 0, 0);
                        cs.MoveTextTo(x + cellPadding, _cursorY - cellPadding - fontSize);
                        cs.ShowText(TruncateText(text, colWidth - cellPadding * 2, "Helvetica", fontSize));
                        cs.EndText();
                    }
                }
                _cursorY -= rowHeight;
            }
            _cursorY -= 6f;
        }

        // ── Text helpers ──────────────────────────────────────────────────────

        private void RenderWrappedText(string text, string fontName, float fontSize,
            float x, float maxWidth, string colorHex)
        {
            float lineHeight = fontSize * _lineSpacingFactor;
            var lines = WrapText(text, fontName, fontSize, maxWidth);
            var cs = _currentPage.ContentStream;

            cs.BeginText();
            cs.SetFont(fontName, fontSize);
            cs.SetLeading(lineHeight);
            cs.SetFillColorHex(colorHex);
            cs.MoveTextTo(x, _cursorY - fontSize); // align top of first line text to _cursorY
            int drawn = 0;
            for (int i = 0; i < lines.Count; i++)
            {
                // drawn > 0 forces at least one line onto the current page, relying on the
                // caller's EnsureSpace.
                if (drawn > 0 && _cursorY - (drawn + 1) * lineHeight < _currentPage.MarginBottom)
                {
                    cs.EndText();
                    NewPage();
                    cs = _currentPage.ContentStream;
                    // A new page has a new content stream, so the text object and its font,
                    // leading and colour must be set up again there.
                    cs.BeginText();
                    cs.SetFont(fontName, fontSize);
                    cs.SetLeading(lineHeight);
                    cs.SetFillColorHex(colorHex);
                    cs.MoveTextTo(x, _cursorY - fontSize);
                    drawn = 0;
                }
                if (drawn == 0)
                    cs.ShowText(lines[i]);
                else
                    cs.NextLineShowText(lines[i]);
                drawn++;
            }
            cs.EndText();
            // Only lines drawn on the final page are subtracted, because NewPage already reset the
            // cursor. With empty text this emits an empty text object and leaves the cursor
            // unchanged.
            _cursorY -= drawn * lineHeight;
        }

        /// <summary>
        /// Span texts are joined with no separator and wrapped as one string using regular
        /// Helvetica widths, even when bold or italic is applied.
        /// </summary>
        private void RenderInlineSpans(List<InlineSpan> spans, float fontSize, float x, float maxWidth)
        {
            var lineHeight = fontSize * _lineSpacingFactor;

            // Build single "line" from spans (simplified: no mid-span wrapping)
            var fullText = string.Join("", spans.Select(s => s.Text));
            var lines = WrapText(fullText, "Helvetica", fontSize, maxWidth);
            // No lines means nothing is drawn and the cursor stays put; RenderParagraph still
            // subtracts its gap afterwards.
            if (lines.Count == 0) return;

            // The whole paragraph is reserved at once with no mid-paragraph page breaks.
            EnsureSpace(lines.Count * lineHeight);
            var cs = _currentPage.ContentStream;

            // Use first span's style for the whole block 
            var dominantSpan = spans.FirstOrDefault();
            // The first span's bold, italic and colour apply to every line.
            var fontName = dominantSpan != null
                ? PdfFont.ResolveBuiltInName("Helvetica", dominantSpan.Bold, dominantSpan.Italic)
                : "Helvetica";
            // ParseInlineSpans never sets Color, so paragraphs it produces are drawn in black.
            var color = dominantSpan?.Color ?? "#000000";

            cs.BeginText();
            cs.SetFont(fontName, fontSize);
            cs.SetLeading(lineHeight);
            cs.SetFillColorHex(color);
            cs.MoveTextTo(x, _cursorY - fontSize);
            for (int i = 0; i < lines.Count; i++)
            {
                if (i == 0)
                    cs.ShowText(lines[i]);
                else
                    cs.NextLineShowText(lines[i]);
            }
            cs.EndText();

            _cursorY -= lines.Count * lineHeight;
        }

        /// <summary>
        /// Greedy wrapping: words are added while the measured line stays within maxWidth. Words
        /// are split only on spaces, so newlines and tabs stay inside words.
        /// </summary>
        private List<string> WrapText(string text, string fontName, float fontSize, float maxWidth)
        {
            var font = _doc.Fonts.GetValueOrDefault(fontName) ?? new PdfFont { BaseFontName = fontName };
            var lines = new List<string>();
            var words = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var current = "";

            foreach (var word in words)
            {
                var test = string.IsNullOrEmpty(current) ? word : current + " " + word;
                // The non-empty check lets a single word wider than maxWidth sit alone on a line
                // unbroken, instead of producing an empty line.
                if (font.MeasureText(test, fontSize) > maxWidth && !string.IsNullOrEmpty(current))
                {
                    lines.Add(current);
                    current = word;
                }
                else
                {
                    current = test;
                }
            }
            if (!string.IsNullOrEmpty(current))
                lines.Add(current);

            if (lines.Count == 0 && !string.IsNullOrWhiteSpace(text))
                lines.Add(text.Trim());

            return lines;
        }

        /// <summary>
        /// Returns the text unchanged if it fits. Otherwise it drops one character at a time from
        /// the end and appends "..." until the result fits, measuring each candidate; "Quarterly"
        /// would be tried as "Quarterl...", "Quarter...", and so on.
        /// </summary>
        private string TruncateText(string text, float maxWidth, string fontName, float fontSize)
        {
            var font = _doc.Fonts.GetValueOrDefault(fontName) ?? new PdfFont { BaseFontName = fontName };
            if (font.MeasureText(text, fontSize) <= maxWidth)
                return text;
            // Truncate with ellipsis
            for (int i = text.Length - 1; i > 0; i--)
            {
                var t = text[..i] + "...";
                if (font.MeasureText(t, fontSize) <= maxWidth)
                    return t;
            }
            // Returned when even the first character plus the ellipsis is too wide; the ellipsis
            // itself is not measured.
            return "...";
        }

        // ── HTML Parsing ──────────────────────────────────────────────────────

        private static List<HtmlBlock> ParseHtmlBlocks(string html)
        {
            // Block tags match with their content up to the first closing tag of the same name, or
            // as a bare opening tag through the empty alternative; that covers hr and img. An
            // unclosed p matches with empty content, and the text after it becomes its own
            // paragraph.
            var blocks = new List<HtmlBlock>();
            if (string.IsNullOrWhiteSpace(html)) return blocks;

            // Very simplified HTML block parser
            var blockTagRegex = BlockTagRegex();
            var matches = blockTagRegex.Matches(html);

            int lastEnd = 0;
            foreach (Match m in matches)
            {
                // Loose text between recognised blocks is wrapped as a paragraph so it is still
                // rendered.
                if (m.Index > lastEnd)
                {
                    var leftover = html[lastEnd..m.Index].Trim();
                    if (!string.IsNullOrEmpty(leftover))
                        blocks.Add(new HtmlBlock { Tag = "p", InnerHtml = leftover });
                }

                // The regex ignores case, so the tag is lowercased here to match RenderBlock's
                // case labels.
                var tag = m.Groups[1].Value.ToLowerInvariant();
                var attrs = m.Groups[2].Value;
                var inner = m.Groups[3].Value;
                blocks.Add(new HtmlBlock { Tag = tag, Attributes = attrs, InnerHtml = inner });
                lastEnd = m.Index + m.Length;
            }

            if (lastEnd < html.Length)
            {
                var leftover = html[lastEnd..].Trim();
                if (!string.IsNullOrEmpty(leftover))
                    blocks.Add(new HtmlBlock { Tag = "p", InnerHtml = leftover });
            }

            return blocks;
        }

        private static string StripInlineHtml(string html)
        {
            // Trim removes only outer whitespace, so internal newlines survive for RenderCodeBlock
            // to split on.
            if (string.IsNullOrEmpty(html)) return "";
            // Tags are removed before entities are decoded, so an encoded `&lt;b&gt;` in the text
            // survives as literal "<b>" instead of being stripped as a tag.
            return System.Web.HttpUtility.HtmlDecode(InlineTagRegex().Replace(html, "")).Trim();
        }

        /// <summary>
        /// Produces at most one span holding the whole stripped text, so styling is all-or-nothing
        /// for the paragraph.
        /// </summary>
        private static List<InlineSpan> ParseInlineSpans(string html)
        {
            var spans = new List<InlineSpan>();
            if (string.IsNullOrWhiteSpace(html)) return spans;

            // Simplified inline parse - strip all tags, keep styling hints
            var text = StripInlineHtml(html);
            if (!string.IsNullOrEmpty(text))
            {
                // Bold is set if any strong or bare b tag appears anywhere in the raw HTML; a b
                // tag carrying attributes does not count.
                bool bold = html.Contains("<strong", StringComparison.OrdinalIgnoreCase) || html.Contains("<b>", StringComparison.OrdinalIgnoreCase);
                bool italic = html.Contains("<em", StringComparison.OrdinalIgnoreCase) || html.Contains("<i>", StringComparison.OrdinalIgnoreCase);
                spans.Add(new InlineSpan { Text = text, Bold = bold, Italic = italic });
            }
            return spans;
        }

        /// <summary>
        /// Each li must have a closing tag to be captured; content is taken lazily up to the first
        /// closing li.
        /// </summary>
        private static List<string> ExtractListItems(string html)
        {
            var items = new List<string>();
            foreach (Match m in ListItemRegex().Matches(html))
                items.Add(m.Groups[1].Value);
            return items;
        }

        /// <summary>
        /// Header and data cells are treated alike, and rows with no cells are dropped, so every
        /// returned row has at least one cell.
        /// </summary>
        private static List<List<string>> ExtractTableRows(string html)
        {
            var rows = new List<List<string>>();
            foreach (Match rowMatch in TableRowRegex().Matches(html))
            {
                var cells = new List<string>();
                foreach (Match cellMatch in TableCellRegex().Matches(rowMatch.Groups[1].Value))
                    cells.Add(cellMatch.Groups[1].Value);
                if (cells.Count > 0) rows.Add(cells);
            }
            return rows;
        }

        // ── Compiled regexes ──────────────────────────────────────────────────

        [GeneratedRegex(@"<(h[1-6]|p|div|blockquote|pre|ol|ul|table|hr|img)(\s[^>]*)?>(?:([\s\S]*?)</\1>|)", RegexOptions.IgnoreCase)]
        private static partial Regex BlockTagRegex();

        /// <summary>
        /// Matches any angle-bracketed run; StripInlineHtml removes every match, block tags
        /// included.
        /// </summary>
        [GeneratedRegex(@"<[^>]+>")]
        private static partial Regex InlineTagRegex();

        [GeneratedRegex(@"<li[^>]*>([\s\S]*?)</li>", RegexOptions.IgnoreCase)]
        private static partial Regex ListItemRegex();

        [GeneratedRegex(@"<tr[^>]*>([\s\S]*?)</tr>", RegexOptions.IgnoreCase)]
        private static partial Regex TableRowRegex();

        /// <summary>
        /// th and td may be mixed in the opening and closing tags of one cell.
        /// </summary>
        [GeneratedRegex(@"<t[dh][^>]*>([\s\S]*?)</t[dh]>", RegexOptions.IgnoreCase)]
        private static partial Regex TableCellRegex();
    }

    /// <summary>
    /// One top-level piece of the HTML; Tag is lowercase and InnerHtml is the raw markup between
    /// the opening and closing tags.
    /// </summary>
    internal class HtmlBlock
    {
        public string Tag { get; set; } = "p";
        public string Attributes { get; set; } = "";
        public string InnerHtml { get; set; } = "";
    }

    /// <summary>
    /// Style for a run of text; the code here reads Text, Bold, Italic and Color.
    /// </summary>
    internal class InlineSpan
    {
        public string Text { get; set; } = "";
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public bool Underline { get; set; }
        public bool Strikethrough { get; set; }
        public string? Color { get; set; }
        public string? BackgroundColor { get; set; }
        public string? FontFamily { get; set; }
        public float? FontSize { get; set; }
    }
}
