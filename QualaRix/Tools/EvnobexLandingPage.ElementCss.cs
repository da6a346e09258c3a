/*
 * Builds and edits the CSS shown in the landing page editor's side panel and handles the editor's
 * selection, inline-text and text-toolbar callbacks from the browser. LoadCssEditorContent picks
 * what to show from the current selection and sets _elementSelector and _needsAsyncCssLoad. Its
 * text comes from the document's GlobalCss, read either between per-selector marker comments or by
 * brace matching on "selector {". LoadElementCssFromDomAsync then uses that selector and the
 * header line already written to ask the JS module for computed styles. The static string helpers
 * never change the document and return a new GlobalCss string. The background dialog snapshots the
 * section's fields so that cancel can write them back.
 */
using Evnobex.Components.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System.Text;
using System.Text.RegularExpressions;

namespace Evnobex.Components.Tools;

public partial class EvnobexLandingPage : EvnobexResponsiveComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Removes one copy of indent from the start of each line that begins with it and leaves other
    /// lines as they are; for example, indent "  " turns "  a\n    b\nc" into "a\n  b\nc". Lines
    /// are split on '\n' only, so a trailing '\r' stays on its line, and an empty text or indent
    /// returns the input unchanged.
    /// </summary>
    private static string StripLeadingIndent(string text, string indent)
    {
        if (string.IsNullOrEmpty(indent) || string.IsNullOrEmpty(text))
            return text;
        var lines = text.Split('\n');
        for (int i = 0; i < lines.Length; i++)
        {
            if (lines[i].StartsWith(indent, StringComparison.Ordinal))
                lines[i] = lines[i][indent.Length..];
        }
        return string.Join("\n", lines);
    }

    // ── CSS editor helpers ───────────────────────────────────────────────────

    private void LoadCssEditorContent()
    {
        // Cleared first so that the page view, or a sub-component id that no longer resolves,
        // leaves no selector behind; LoadElementCssFromDomAsync returns early on an empty
        // selector.
        _elementSelector = "";
        var sb = new StringBuilder();

        // True when a section is selected and either a top-level field is selected or a component
        // other than the section itself is.
        bool hasActiveElement = _selectedSection != null &&
            (_selectedFieldKey != null || (_selectedComponentId != null && _selectedComponentId != _selectedSectionId));

        // A picked selector outranks every other selection state, so the other branches run only
        // when it is empty.
        if (!string.IsNullOrEmpty(_pickedCssSelector))
        {
            // Element-level CSS only. Section CSS is in the Section superposition.
            _elementSelector = _pickedCssSelector;
            _needsAsyncCssLoad = false;
            sb.AppendLine($"/* ── Element: {_pickedCssSelector} ── */");
            // Check persisted marked block first
            var persisted = GetMarkedCssBlock(_pickedCssSelector);
            // A marked block wins even when it is empty: GetMarkedCssBlock returns "" rather than
            // null, and an empty block is shown without falling back to brace extraction.
            if (persisted != null) { sb.AppendLine(persisted); }
            else
            {
                var extracted = ExtractSelectorBlockFromGlobal(_pickedCssSelector);
                if (!string.IsNullOrWhiteSpace(extracted)) { sb.AppendLine(extracted); }
                else { sb.AppendLine($"/* Loading applied styles... */"); _needsAsyncCssLoad = true; }
            }
        }
        else if (hasActiveElement)
        {
            // This checks the sub-component case before the field case, so when both a field key
            // and a separate component id are set, the sub-component wins.
            if (_selectedComponentId != null && _selectedSection != null && _selectedComponentId != _selectedSectionId)
            {
                // Sub-component / child element selected
                var sub = _selectedSection.SubComponents.FirstOrDefault(s => s.Id == _selectedComponentId);
                // If no sub-component in the selected section has that id, nothing is appended and
                // the editor content ends up empty.
                if (sub != null)
                {
                    string label = sub.Label ?? sub.SubComponentType ?? "Element";
                    // This is the form that GetSubTypeForSelector's pattern recognises, so the
                    // async load can look up the sub-component's type.
                    _elementSelector = $"[data-subcomponent-id=\"{sub.Id}\"]";
                    _needsAsyncCssLoad = false;
                    sb.AppendLine($"/* ── {label} ─────────────────────────── */");
                    // Check persisted marked block first, otherwise load from browser asynchronously
                    var persisted = GetMarkedCssBlock(_elementSelector);
                    if (persisted != null) { sb.AppendLine(persisted); }
                    else
                    {
                        var extracted = ExtractSelectorBlockFromGlobal(_elementSelector);
                        if (!string.IsNullOrWhiteSpace(extracted)) { sb.AppendLine(extracted); }
                        else { sb.AppendLine($"/* Loading applied styles... */"); _needsAsyncCssLoad = true; }
                    }
                }
            }
            else if (_selectedFieldKey != null && _selectedSection != null)
            {
                // Scopes the field to its section with a descendant selector; for example, section
                // "s1" and field "title" give [data-section-id="s1"] [data-field-key="title"].
                // This branch reads only brace-extracted CSS, not marked blocks, and does not
                // touch _needsAsyncCssLoad.
                _elementSelector = $"[data-section-id=\"{_selectedSection.Id}\"] [data-field-key=\"{_selectedFieldKey}\"]";
                sb.AppendLine($"/* ── Field: {_selectedFieldKey} ────────────────── */");
                var block = ExtractSelectorBlockFromGlobal(_elementSelector);
                // The doubled braces in the interpolation produce literal braces, so the
                // placeholder reads as a commented-out empty rule for the selector.
                sb.AppendLine(!string.IsNullOrWhiteSpace(block) ? block : $"/* {_elementSelector} {{ }} */");
            }
        }
        else if (_selectedSection != null && _selectedComponentId == _selectedSectionId)
        {
            // Section selected — load section CSS + all sub-component/element CSS (full superposition)
            _elementSelector = $"[data-section-id=\"{_selectedSection.Id}\"]";
            sb.AppendLine($"/* ── Section: {_selectedSection.Label} ─────────── */");
            sb.AppendLine("/* Loading section + element styles... */");
            // The selector contains "data-section-id", so GetSubTypeForSelector returns "Section"
            // for it and the async load builds the combined section and child view.
            _needsAsyncCssLoad = true;
        }
        else
        {
            // With nothing selected, the full GlobalCss is shown, followed by each section in
            // Order that has a class list or custom CSS; class lists appear only inside comments.
            sb.AppendLine("/* ── Page CSS ────────────────────── */");
            sb.AppendLine(_doc.GlobalCss);
            foreach (var section in _doc.Sections.OrderBy(s => s.Order))
            {
                if (!string.IsNullOrWhiteSpace(section.CssClass) || !string.IsNullOrWhiteSpace(section.CustomCss))
                {
                    sb.AppendLine();
                    sb.AppendLine($"/* ── Section: {section.Label} ────────── */");
                    if (!string.IsNullOrWhiteSpace(section.CssClass))
                        sb.AppendLine($"/* Classes: {section.CssClass} */");
                    if (!string.IsNullOrWhiteSpace(section.CustomCss))
                        sb.AppendLine(section.CustomCss);
                }
            }
        }

        _cssEditorContent = sb.ToString();
        // The counter changes on every load, so anything comparing versions sees new content even
        // when the text is identical.
        _cssEditorVersion++;
    }

    /// <summary>
    /// Returns the trimmed body of the first rule whose text contains exactly the selector, one
    /// space and "{". The match is by plain substring position and the close is found by counting
    /// nested braces. For example, "a { color: red; }" with selector "a" gives "color: red;". If
    /// the braces never balance, the body runs to the end of the string.
    /// </summary>
    private string ExtractElementCssFromGlobal(string selector)
    {
        var css = _doc.GlobalCss;
        if (string.IsNullOrWhiteSpace(css)) return "";
        var idx = css.IndexOf(selector + " {", StringComparison.Ordinal);
        if (idx < 0) return "";
        int braceOpen = css.IndexOf('{', idx);
        if (braceOpen < 0) return "";
        int depth = 0, braceClose = css.Length;
        for (int i = braceOpen; i < css.Length; i++)
        {
            if (css[i] == '{') depth++;
            else if (css[i] == '}') depth--;
            // Depth reaches zero again only at the brace matching the opening one, so nested
            // blocks such as media queries stay inside the body.
            if (depth == 0) { braceClose = i; break; }
        }
        return css[(braceOpen + 1)..braceClose].Trim();
    }

    // Extracts "selector {\n rules \n}" format for CSS editor display
    private string ExtractSelectorBlockFromGlobal(string selector)
    {
        // Wraps the extracted body back into a full rule for display. A rule with an empty or
        // whitespace-only body counts as absent and yields "".
        var rules = ExtractElementCssFromGlobal(selector);
        if (!string.IsNullOrWhiteSpace(rules))
            return selector + " {\n" + rules + "\n}";
        return "";
    }

    /// <summary>
    /// Replaces the first "selector {" rule, from the start of the selector through its matching
    /// close brace, with a freshly built block. If there is no such rule, the block is appended
    /// after a blank line, or it becomes the whole string when the existing CSS is blank. If the
    /// braces never balance, the close defaults to the last character, so everything after the
    /// selector is replaced.
    /// </summary>
    private static string MergeElementCssIntoGlobalCss(string selector, string rules, string existingGlobalCss)
    {
        var newBlock = selector + " {\n" + rules.Trim() + "\n}";
        var existingIdx = existingGlobalCss.IndexOf(selector + " {", StringComparison.Ordinal);
        if (existingIdx >= 0)
        {
            int depth = 0;
            int braceOpen = existingGlobalCss.IndexOf('{', existingIdx);
            if (braceOpen < 0) return existingGlobalCss + "\n" + newBlock;
            int braceClose = existingGlobalCss.Length - 1;
            for (int i = braceOpen; i < existingGlobalCss.Length; i++)
            {
                if (existingGlobalCss[i] == '{') depth++;
                else if (existingGlobalCss[i] == '}') depth--;
                if (depth == 0) { braceClose = i; break; }
            }
            // Text before the selector and after the closing brace is kept exactly as it was, so
            // other rules keep their formatting.
            return existingGlobalCss[..existingIdx] + newBlock + existingGlobalCss[(braceClose + 1)..];
        }
        if (!string.IsNullOrWhiteSpace(existingGlobalCss))
            return existingGlobalCss.TrimEnd() + "\n\n" + newBlock;
        return newBlock;
    }

    /// <summary>
    /// Cuts the first "selector {" rule through its matching brace, using the same scan as the
    /// merge. The joined result is trimmed, so leading and trailing whitespace of the whole CSS is
    /// also dropped. Input with no match is returned untouched.
    /// </summary>
    private static string RemoveElementCssFromGlobal(string selector, string existingGlobalCss)
    {
        var idx = existingGlobalCss.IndexOf(selector + " {", StringComparison.Ordinal);
        if (idx < 0) return existingGlobalCss;
        int depth = 0;
        int braceOpen = existingGlobalCss.IndexOf('{', idx);
        if (braceOpen < 0) return existingGlobalCss;
        int braceClose = existingGlobalCss.Length - 1;
        for (int i = braceOpen; i < existingGlobalCss.Length; i++)
        {
            if (existingGlobalCss[i] == '{') depth++;
            else if (existingGlobalCss[i] == '}') depth--;
            if (depth == 0) { braceClose = i; break; }
        }
        return (existingGlobalCss[..idx] + existingGlobalCss[(braceClose + 1)..]).Trim();
    }

    /// <summary>
    /// Counts only lines with visible characters; blank or null CSS gives 0.
    /// </summary>
    private int CountCssLines(string css)
    {
        if (string.IsNullOrWhiteSpace(css)) return 0;
        return css.Split('\n').Count(l => !string.IsNullOrWhiteSpace(l));
    }

    /// <summary>
    /// Each selector gets its own start and end comments, and lookups match them by exact ordinal
    /// text, so a selector must be written the same way every time.
    /// </summary>
    private static string MarkerStart(string selector) => "/* ═══ evnobex-element: " + selector + " ═══ */";
    private static string MarkerEnd(string selector) => "/* ═══ end-evnobex-element: " + selector + " ═══ */";

    /// <summary>
    /// Returns the trimmed text between this selector's start marker and the first end marker after
    /// it, or null when either marker is missing.
    /// </summary>
    private string? GetMarkedCssBlock(string selector)
    {
        var globalCss = _doc.GlobalCss;
        var startMarker = MarkerStart(selector);
        var startIdx = globalCss.IndexOf(startMarker, StringComparison.Ordinal);
        if (startIdx < 0) return null;
        var contentStart = startIdx + startMarker.Length;
        var endMarker = MarkerEnd(selector);
        var endIdx = globalCss.IndexOf(endMarker, contentStart, StringComparison.Ordinal);
        if (endIdx < 0) return null;
        return globalCss[contentStart..endIdx].Trim();
    }

    /// <summary>
    /// Replaces the text from an existing start marker through its end marker with a new marker
    /// pair around the trimmed content, and trims the result. A start marker with no end marker
    /// after it counts as absent, so a new pair is appended after a blank line.
    /// </summary>
    private static string SetMarkedCssBlock(string selector, string content, string existingGlobalCss)
    {
        var block = MarkerStart(selector) + "\n" + content.Trim() + "\n" + MarkerEnd(selector);
        var startIdx = existingGlobalCss.IndexOf(MarkerStart(selector), StringComparison.Ordinal);
        if (startIdx >= 0)
        {
            var endIdx = existingGlobalCss.IndexOf(MarkerEnd(selector), startIdx, StringComparison.Ordinal);
            if (endIdx >= 0)
            {
                var afterEnd = endIdx + MarkerEnd(selector).Length;
                return (existingGlobalCss[..startIdx] + block + existingGlobalCss[afterEnd..]).Trim();
            }
        }
        if (!string.IsNullOrWhiteSpace(existingGlobalCss))
            return existingGlobalCss.TrimEnd() + "\n\n" + block;
        return block;
    }

    /// <summary>
    /// Removes the marker pair and everything between them, then trims the result. The CSS is
    /// returned unchanged when either marker cannot be found.
    /// </summary>
    private static string RemoveMarkedCssBlock(string selector, string existingGlobalCss)
    {
        var startIdx = existingGlobalCss.IndexOf(MarkerStart(selector), StringComparison.Ordinal);
        if (startIdx < 0) return existingGlobalCss;
        var endIdx = existingGlobalCss.IndexOf(MarkerEnd(selector), startIdx, StringComparison.Ordinal);
        if (endIdx < 0) return existingGlobalCss;
        return (existingGlobalCss[..startIdx] + existingGlobalCss[(endIdx + MarkerEnd(selector).Length)..]).Trim();
    }

    /// <summary>
    /// Needs the JS module and the selector set by LoadCssEditorContent. Any error from the browser
    /// is swallowed. In the section case, a failed call leaves that part out. In the single-element
    /// case, a failure returns before anything is written, so the placeholder and version stay as
    /// they were.
    /// </summary>
    private async Task LoadElementCssFromDomAsync()
    {
        if (_jsModule == null || string.IsNullOrEmpty(_elementSelector)) return;
        // A selector that maps to no type is sent to the browser as an empty type string.
        var subType = GetSubTypeForSelector(_elementSelector) ?? "";
        // Keeps the first header line written by LoadCssEditorContent, so the label survives when
        // the body is replaced.
        var header = _cssEditorContent.Split('\n').FirstOrDefault(l => l.StartsWith("/* ──")) ?? "";
        var sb = new StringBuilder();
        if (!string.IsNullOrEmpty(header)) sb.AppendLine(header);

        if (subType == "Section" && _selectedSection != null)
        {
            // Full section superposition: section CSS + all sub-component/element CSS
            sb.AppendLine("/* Computed styles — edit to override: */");
            sb.AppendLine();
            string sectionCss;
            try { sectionCss = await _jsModule.InvokeAsync<string>("getElementStyleTemplate", _editorId, _elementSelector, "Section"); }
            catch { sectionCss = ""; }
            if (!string.IsNullOrWhiteSpace(sectionCss))
                sb.AppendLine(sectionCss.Trim());

            // Children are queried in Order, and only Text, Button and Image types; each one that
            // returns styles is added under a comment with its label, or its type when it has no
            // label.
            foreach (var sc in _selectedSection.SubComponents.OrderBy(c => c.Order))
            {
                if (sc.SubComponentType is "Text" or "Button" or "Image")
                {
                    var childSel = $"[data-subcomponent-id=\"{sc.Id}\"]";
                    string childCss;
                    try { childCss = await _jsModule.InvokeAsync<string>("getElementStyleTemplate", _editorId, childSel, sc.SubComponentType); }
                    catch { continue; }
                    if (!string.IsNullOrWhiteSpace(childCss))
                    {
                        sb.AppendLine();
                        sb.AppendLine($"/* {sc.Label ?? sc.SubComponentType} */");
                        sb.AppendLine(childCss.Trim());
                    }
                }
            }
        }
        else
        {
            string css;
            try { css = await _jsModule.InvokeAsync<string>("getElementStyleTemplate", _editorId, _elementSelector, subType); }
            catch { return; }
            if (!string.IsNullOrWhiteSpace(css))
            {
                sb.AppendLine("/* Computed styles — edit to override: */");
                sb.AppendLine();
                sb.Append(css.Trim());
            }
            else
            {
                // The browser returned nothing, so an empty rule for the selector is offered as a
                // starting point.
                sb.AppendLine($"{_elementSelector} {{");
                sb.AppendLine("}");
            }
        }

        _cssEditorContent = sb.ToString();
        _cssEditorVersion++;
        // Re-renders through InvokeAsync because the code after the awaits may not be running on
        // the renderer's context.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// For a sub-component selector, returns the type of the first sub-component with that id in
    /// any section. If none matches, or for any other selector containing "data-section-id" (the
    /// field selector included), it returns "Section"; otherwise it returns null.
    /// </summary>
    private string? GetSubTypeForSelector(string selector)
    {
        var match = System.Text.RegularExpressions.Regex.Match(selector, "\\[data-subcomponent-id=\"([^\"]+)\"\\]");
        if (match.Success)
        {
            var id = match.Groups[1].Value; foreach (var sec in _doc.Sections) { var sc = sec.SubComponents.FirstOrDefault(s => s.Id == id); if (sc != null) return sc.SubComponentType; }
        }
        if (selector.Contains("data-section-id")) return "Section";
        return null;
    }

    // ── Background image editor ────────────────────────────────────────────────

    private void OpenBackgroundImagePicker(LandingPageSection sec)
    {
        // Reads each background setting from the section's fields. Only a missing field or a null
        // value falls back to the default shown; bgColor also falls back to the section's
        // BackgroundColor when its field is blank.
        _rawHtmlSection = sec;
        _bgImageUrl = sec.Fields.FirstOrDefault(f => f.Key == "bgImage")?.Value ?? "";
        _bgColor = sec.Fields.FirstOrDefault(f => f.Key == "bgColor")?.Value is { } bc && !string.IsNullOrWhiteSpace(bc) ? bc : sec.BackgroundColor ?? "";
        _bgSize = sec.Fields.FirstOrDefault(f => f.Key == "bgSize")?.Value ?? "cover";
        _bgRepeat = sec.Fields.FirstOrDefault(f => f.Key == "bgRepeat")?.Value ?? "no-repeat";
        _bgPosition = sec.Fields.FirstOrDefault(f => f.Key == "bgPosition")?.Value ?? "center";
        // The opening values are copied so that CancelBgImage can write them back after live edits
        // have already changed the fields.
        _bgOriginalImageUrl = _bgImageUrl;
        _bgOriginalColor = _bgColor;
        _bgOriginalSize = _bgSize;
        _bgOriginalRepeat = _bgRepeat;
        _bgOriginalPosition = _bgPosition;
        _showBgImageEditor = true;
    }

    /// <summary>
    /// A blank value removes every field with that key. Otherwise the first matching field gets the
    /// value, or a new field is added; label and type are used only when the field is created.
    /// </summary>
    private void SetBgField(string key, string label, LandingPageFieldType type, string value)
    {
        if (_rawHtmlSection == null) return;
        if (string.IsNullOrWhiteSpace(value))
        {
            // Remove field when empty
            _rawHtmlSection.Fields.RemoveAll(f => f.Key == key);
            return;
        }
        var existing = _rawHtmlSection.Fields.FirstOrDefault(f => f.Key == key);
        if (existing == null)
        {
            existing = new LandingPageField { Key = key, Label = label, FieldType = type };
            _rawHtmlSection.Fields.Add(existing);
        }
        existing.Value = value;
    }

    /// <summary>
    /// Writes all five settings into the section's fields right away, so the canvas previews them
    /// before save or cancel.
    /// </summary>
    private void ApplyBgEditsLive()
    {
        if (_rawHtmlSection == null) return;
        SetBgField("bgImage", "Background Image", LandingPageFieldType.Image, _bgImageUrl);
        SetBgField("bgColor", "Background Color", LandingPageFieldType.Color, _bgColor);
        SetBgField("bgSize", "Background Size", LandingPageFieldType.PlainText, _bgSize);
        SetBgField("bgRepeat", "Background Repeat", LandingPageFieldType.PlainText, _bgRepeat);
        SetBgField("bgPosition", "Background Position", LandingPageFieldType.PlainText, _bgPosition);
        StateHasChanged();
    }

    private void CancelBgImage()
    {
        // Revert all fields to original values
        _bgImageUrl = _bgOriginalImageUrl;
        _bgColor = _bgOriginalColor;
        _bgSize = _bgOriginalSize;
        _bgRepeat = _bgOriginalRepeat;
        _bgPosition = _bgOriginalPosition;
        // Writing the restored values back is needed because live edits already changed the
        // fields. It must run before _rawHtmlSection is cleared, since ApplyBgEditsLive does
        // nothing once that is null.
        ApplyBgEditsLive();
        _showBgImageEditor = false;
        _rawHtmlSection = null;
    }

    private void SaveBgImage()
    {
        if (_rawHtmlSection == null) return;
        ApplyBgEditsLive();
        // Only saving reports a document change; cancel just restores the fields.
        NotifyDocumentChanged();
        _showBgImageEditor = false;
        _rawHtmlSection = null;
    }

    /// <summary>
    /// Called from the browser after an inline edit. It writes the cleaned HTML to the
    /// sub-component's field when a sub-component id is given, and to the section's field
    /// otherwise. Unknown section, sub-component or field keys are ignored without any change
    /// notice.
    /// </summary>
    [JSInvokable]
    public void OnInlineTextChanged(string sectionId, string fieldKey, string newHtml, string? subComponentId)
    {
        var sec = _doc.Sections.FirstOrDefault(s => s.Id == sectionId);
        if (sec == null) return;
        var cleanHtml = StripDragHandles(newHtml);
        if (!string.IsNullOrEmpty(subComponentId))
        {
            var sub = sec.SubComponents.FirstOrDefault(c => c.Id == subComponentId);
            if (sub != null)
            {
                var field = sub.Fields.FirstOrDefault(f => f.Key == fieldKey);
                if (field != null)
                {
                    // StripDragHandles passes null through, so null becomes "" before it is
                    // recorded.
                    RecordFieldEdit(sub.Id, field, cleanHtml ?? "");
                    NotifyDocumentChanged();
                }
            }
        }
        else
        {
            var field = sec.Fields.FirstOrDefault(f => f.Key == fieldKey);
            if (field != null)
            {
                RecordFieldEdit(sec.Id, field, cleanHtml ?? "");
                NotifyDocumentChanged();
            }
        }
    }

    /// <summary>
    /// Null or empty HTML is returned as is; otherwise every match of _dragHandleRegex is removed.
    /// </summary>
    private static string? StripDragHandles(string? html)
    {
        if (string.IsNullOrEmpty(html))
            return html;

        // Remove rendered Blazor drag-handle spans.
        return _dragHandleRegex.Replace(html, string.Empty);
    }

    /// <summary>
    /// A change counts as primary only when the section id or the top-level field key differs, and
    /// the key is null for sub-components. Moving between sub-components in one section therefore
    /// keeps open popovers open.
    /// </summary>
    [JSInvokable]
    public void OnFieldSelected(string sectionId, string fieldKey, string? subComponentId)
    {
        var isPrimarySelection =
            _selectedSectionId != sectionId ||
            _selectedFieldKey != (string.IsNullOrEmpty(subComponentId) ? fieldKey : null);

        _selectedSectionId = sectionId;
        _selectedSection = _doc.Sections.FirstOrDefault(s => s.Id == sectionId);
        // Top-level Field selected when no subComponentId; child Id otherwise
        _selectedFieldKey = string.IsNullOrEmpty(subComponentId) ? fieldKey : null;
        // Sub-component: set _selectedComponentId so CSS editor works
        if (!string.IsNullOrEmpty(subComponentId))
        {
            // Selecting a sub-component leaves the grid and cell selection as they were; a
            // section-level field clears them.
            _selectedComponentId = subComponentId;
        }
        else
        {
            // Direct field on section (like "text") — use section ID as "component"
            _selectedComponentId = sectionId;
            _selectedGridId = null;
            _selectedCellIndex = null;
        }
        // Sub-field keys are kept only for card-like sub-components (see IsCardSubField).
        _selectedSubFieldKey = (!string.IsNullOrEmpty(subComponentId) && IsCardSubField(subComponentId, fieldKey)) ? fieldKey : null;

        if (isPrimarySelection)
        {
            _showFontSizePopover = false;
            _showButtonFontSizePopover = false;
            _showTextWidthPopover = false;
            _showGridColsPopover = false;
            _showGridRowsPopover = false;
            _showGridGapPopover = false;
            _showGridWidthPopover = false;
            _showImageUrlPopover = false;
            _showSpacingMarginPopover = false;
            _showSpacingPaddingPopover = false;
            _showImageWidthPopover = false;
            _showImageHeightPopover = false;
        }

        // Auto-open panel when element is selected
        if (_rightPanelCollapsed)
        {
            _rightPanelCollapsed = false;
        }

        // Only the editor on the visible tab is refreshed, and the HTML editor only in "selected"
        // mode.
        if (_sidebarTab == "css")
        {
            LoadCssEditorContent();
        }
        else if (_sidebarTab == "html" && _htmlEditorMode == "selected")
        {
            LoadHtmlEditorContent();
        }

        // The task is discarded because this runs as a browser callback and only needs to queue a
        // render.
        _ = InvokeAsync(StateHasChanged);
    }

    [JSInvokable]
    public void OnInlineEditStarted(string sectionId, string fieldKey, string? subComponentId)
    {
        // As in OnFieldSelected: only close popovers when the selection
        // actually changes, not on re-entry to edit mode.
        var isPrimarySelection =
            _selectedSectionId != sectionId ||
            _selectedFieldKey != (string.IsNullOrEmpty(subComponentId) ? fieldKey : null);

        // Applies the same selection rules as OnFieldSelected step for step, so a change to one
        // needs the same change in the other.
        _selectedSectionId = sectionId;
        _selectedSection = _doc.Sections.FirstOrDefault(s => s.Id == sectionId);
        _selectedFieldKey = string.IsNullOrEmpty(subComponentId) ? fieldKey : null;
        if (!string.IsNullOrEmpty(subComponentId))
        {
            _selectedComponentId = subComponentId;
        }
        else
        {
            _selectedComponentId = sectionId;
            _selectedGridId = null;
            _selectedCellIndex = null;
        }
        _selectedSubFieldKey = (!string.IsNullOrEmpty(subComponentId) && IsCardSubField(subComponentId, fieldKey)) ? fieldKey : null;

        if (isPrimarySelection)
        {
            _showFontSizePopover = false;
            _showButtonFontSizePopover = false;
            _showTextWidthPopover = false;
            _showGridColsPopover = false;
            _showGridRowsPopover = false;
            _showGridGapPopover = false;
            _showGridWidthPopover = false;
            _showImageUrlPopover = false;
            _showSpacingMarginPopover = false;
            _showSpacingPaddingPopover = false;
            _showImageWidthPopover = false;
            _showImageHeightPopover = false;
        }

        if (_rightPanelCollapsed)
        {
            _rightPanelCollapsed = false;
        }
        if (_sidebarTab == "css")
        {
            LoadCssEditorContent();
        }
        else if (_sidebarTab == "html" && _htmlEditorMode == "selected")
        {
            LoadHtmlEditorContent();
        }
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// The first section holding a sub-component with this id decides the answer, and only the four
    /// card-like types qualify. An empty field key, or an id found nowhere, gives false.
    /// </summary>
    private bool IsCardSubField(string subComponentId, string fieldKey)
    {
        if (string.IsNullOrEmpty(fieldKey)) return false;
        foreach (var sec in _doc.Sections)
        {
            var sc = sec.SubComponents.FirstOrDefault(s => s.Id == subComponentId);
            if (sc != null) return sc.SubComponentType is "FeatureCard" or "TestimonialCard" or "PricingTier" or "CarouselItem";
        }
        return false;
    }

    [JSInvokable]
    public void ClosePopovers()
    {
        // Returns when every popover is already closed, which avoids a render for each click that
        // changes nothing.
        if (!_showFontSizePopover && !_showButtonFontSizePopover
            && !_showTextWidthPopover && !_showGridColsPopover && !_showGridRowsPopover
            && !_showGridGapPopover && !_showGridWidthPopover && !_showImageUrlPopover
            && !_showSpacingMarginPopover && !_showSpacingPaddingPopover
            && !_showImageWidthPopover && !_showImageHeightPopover)
            return;
        _showFontSizePopover = false;
        _showButtonFontSizePopover = false;
        _showTextWidthPopover = false;
        _showGridColsPopover = false;
        _showGridRowsPopover = false;
        _showGridGapPopover = false;
        _showGridWidthPopover = false;
        _showImageUrlPopover = false;
        _showSpacingMarginPopover = false;
        _showSpacingPaddingPopover = false;
        _showImageWidthPopover = false;
        _showImageHeightPopover = false;
        _ = InvokeAsync(StateHasChanged);
    }

    [JSInvokable]
    public void OnTextSelectionChanged(double left, double top, bool hasSelection)
    {
        // The toolbar's position is stored even when it is being hidden.
        _showTextToolbar = hasSelection;
        _textToolbarLeft = left;
        _textToolbarTop = top;
        _ = InvokeAsync(StateHasChanged);
    }

    private async Task FormatSelection(string command, string? value = null)
    {
        if (_jsModule == null) return;
        // Does nothing without the JS module; a null value is sent as "".
        await _jsModule.InvokeVoidAsync("formatElementSelection", _editorId, command, value ?? "");
    }

    /// <summary>
    /// Paired with OnFormatColorValue, which calls restoreAndFormat with "foreColor".
    /// </summary>
    private async Task SaveSelectionForColor()
    {
        if (_jsModule == null) return;
        await _jsModule.InvokeVoidAsync("saveSelection", _editorId);
    }

    private async Task OnFormatColorValue(string? value)
    {
        if (_jsModule == null) return;
        // No color value falls back to "#000000".
        await _jsModule.InvokeVoidAsync("restoreAndFormat", _editorId, "foreColor", value ?? "#000000");
    }

    private async Task FormatFontSize(ChangeEventArgs e)
    {
        // The size is stored before the module check, so the field updates even when nothing can
        // be applied; a null event value becomes "16".
        _inlineEditFontSize = e.Value?.ToString() ?? "16";
        if (_jsModule == null) return;
        await _jsModule.InvokeVoidAsync("restoreAndFormat", _editorId, "fontSize", _inlineEditFontSize);
    }

    /// <summary>
    /// Acts as a toggle: if the popover is open, it is closed and nothing else happens. Otherwise
    /// the two other text popovers are closed and the current size is read from the browser. A
    /// reading outside 4–300 px, or a failed call, leaves the slider at its last value.
    /// </summary>
    private async Task ToggleFontSizePopover()
    {
        if (_showFontSizePopover) { _showFontSizePopover = false; return; }
        // Close other panels
        _showButtonFontSizePopover = false;
        _showTextWidthPopover = false;
        // Load current font size from the editor
        if (_jsModule != null)
        {
            try
            {
                var current = await _jsModule.InvokeAsync<double>("getCurrentFontSizePx", _editorId);
                if (current >= 4 && current <= 300) _fontSizeSliderValue = current;
            }
            catch { }
        }
        _showFontSizePopover = true;
    }

    private async Task OnFontSizeSliderChanged(double px)
    {
        _fontSizeSliderValue = px;
        if (_jsModule == null) return;
        // Rounds to whole pixels with the invariant culture, so 17.6 becomes "18px" in every
        // locale. A selected Text sub-component gets the size as a whole; otherwise the size
        // applies to the text selection.
        var cssValue = ((int)Math.Round(px)).ToString(System.Globalization.CultureInfo.InvariantCulture) + "px";
        var textSub = GetSelectedTextSubComponent();
        if (textSub != null)
            await _jsModule.InvokeVoidAsync("applyFontSizeToSubComponent", _editorId, textSub.Id, cssValue);
        else
            await _jsModule.InvokeVoidAsync("restoreAndFormat", _editorId, "fontSize", cssValue);
    }

    /// <summary>
    /// Searches every section for the selected component id and returns it only if it is a Text
    /// sub-component. A match of another type does not stop the search in later sections.
    /// </summary>
    private LandingPageSubComponent? GetSelectedTextSubComponent()
    {
        if (string.IsNullOrEmpty(_selectedComponentId)) return null;
        foreach (var sec in _doc.Sections)
        {
            var sc = sec.SubComponents.FirstOrDefault(s => s.Id == _selectedComponentId);
            if (sc is { SubComponentType: "Text" }) return sc;
        }
        return null;
    }

    private async Task ToggleTextWidthPopover()
    {
        if (_showTextWidthPopover) { _showTextWidthPopover = false; return; }
        _showFontSizePopover = false;
        _showButtonFontSizePopover = false;
        // Load current width in % from the selected Text sub-component
        var sel = GetSelectedTextSubComponent();
        if (sel != null && _jsModule != null)
        {
            try
            {
                var targetCssSelector = $"[data-subcomponent-id=\"{sel.Id}\"]";
                var wp = await _jsModule.InvokeAsync<double>("getElementWidthPercent", _editorId, targetCssSelector);
                // Only widths from 1 to 100 percent are accepted; anything else, or a failed call,
                // keeps the previous slider value.
                if (wp >= 1 && wp <= 100) _textWidthSliderValue = wp;
            }
            catch { }
        }
        _showTextWidthPopover = true;
    }

    /// <summary>
    /// Stores the slider value even when no Text sub-component is selected, but applies CSS only
    /// when one is. The value is rounded to a whole percent, so 33.3 gives "33%", and border-box
    /// sizing is set with it so padding stays within that width.
    /// </summary>
    private Task OnTextWidthSliderChanged(double pct)
    {
        _textWidthSliderValue = pct;
        var sel = GetSelectedTextSubComponent();
        if (sel == null) return Task.CompletedTask;
        var targetCssSelector = $"[data-subcomponent-id=\"{sel.Id}\"]";
        var cssValue = ((int)Math.Round(pct)).ToString(System.Globalization.CultureInfo.InvariantCulture) + "%";
        ApplyElementCssProperty(targetCssSelector, "width", cssValue);
        ApplyElementCssProperty(targetCssSelector, "box-sizing", "border-box");
        return Task.CompletedTask;
    }

    /// <summary>
    /// Adds an alignment field to the selected Text sub-component, or updates the existing one.
    /// Setting the same alignment again returns before any change notice or render.
    /// </summary>
    private void AlignText(string alignment)
    {
        var textSub = GetSelectedTextSubComponent();
        if (textSub == null) return;
        var alignmentField = textSub.Fields.FirstOrDefault(f => f.Key == "alignment");
        if (alignmentField == null)
        {
            textSub.Fields.Add(new LandingPageField { Key = "alignment", Value = alignment });
        }
        else if (alignmentField.Value != alignment)
        {
            alignmentField.Value = alignment;
        }
        else
        {
            return;
        }
        NotifyDocumentChanged();
        _ = InvokeAsync(StateHasChanged);
    }
}
