/*
 * Editor handlers for a landing-page builder component that change the shared `_doc` model and
 * then call NotifyDocumentChanged. They cover consent-banner settings, header script URLs, page
 * and section CSS, and section HTML overrides. The HTML and CSS code editors round-trip text.
 * LoadPageHtmlAsync and LoadSectionHtmlAsync build editor text from stored overrides or from live
 * preview markup read through the JS module, and mark each section with a "Section: label (id)"
 * comment header. Debounced input timers later call SaveHtmlEditorContent or SaveCssEditorContent,
 * which parse those same headers back into section ids. CSS edits go through `_undoRedo` commands,
 * while HTML override and consent edits assign to the model directly, so the header formats
 * written and parsed here must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Evnobex.Components.Common;

namespace Evnobex.Components.Tools;

public partial class EvnobexLandingPage : EvnobexResponsiveComponentBase, IAsyncDisposable {

    // ---------- GDPR / consent ----------

    private string ProviderConfigLabel(GdprExternalProvider p) => p switch {
        GdprExternalProvider.OneTrust         => L("LandingPage_GdprProvOneTrust", "OneTrust data-domain-script ID"),
        GdprExternalProvider.CookieBot        => L("LandingPage_GdprProvCookieBot", "CookieBot CBID"),
        GdprExternalProvider.CookieInformation=> L("LandingPage_GdprProvCookieInformation", "Cookie Information ID"),
        GdprExternalProvider.Ecomply          => L("LandingPage_GdprProvEcomply",   "Ecomply.io site ID"),
        GdprExternalProvider.TrustArc         => L("LandingPage_GdprProvTrustArc",  "TrustArc domain ID"),
        GdprExternalProvider.HubSpot          => L("LandingPage_GdprProvHubSpot",   "HubSpot Hub ID"),
        _                                     => L("LandingPage_GdprProvDefault",   "Provider Config ID"),
    };

    /// <summary>
    /// Gives the example text shown in the provider config input. Any provider not listed falls to
    /// the default arm and gets an empty placeholder.
    /// </summary>
    private static string ProviderConfigPlaceholder(GdprExternalProvider p) => p switch {
        GdprExternalProvider.OneTrust          => "00000000-0000-0000-0000-000000000000",
        GdprExternalProvider.CookieBot         => "00000000-0000-0000-0000-000000000000",
        GdprExternalProvider.CookieInformation => "your-site-id",
        GdprExternalProvider.Ecomply           => "your-site-id",
        GdprExternalProvider.TrustArc          => "your-domain-id",
        GdprExternalProvider.HubSpot           => "12345678",
        _                                      => "",
    };

    /// <summary>
    /// Settings are created with the default categories only when none exist yet. Switching consent
    /// off keeps `_doc.Gdpr`, so switching it back on restores the earlier settings.
    /// </summary>
    private void OnIsGdprChanged(bool val) {
        _doc.IsGdpr = val;
        if (val && _doc.Gdpr == null)
            _doc.Gdpr = new GdprPopupSettings { Categories = GdprPopupSettings.DefaultCategories() };
        NotifyDocumentChanged();
    }

    private void OnGdprRenderLocationChanged(string? val) {
        // Settings only come into being through OnIsGdprChanged(true). Until then this handler,
        // and each later handler that edits `_doc.Gdpr`, ignores its input.
        if (_doc.Gdpr == null) return;
        // The select may send either the enum member name or a display label. Enum.TryParse
        // accepts names and numeric strings and returns false for null, so anything else goes to
        // the label parser.
        _doc.Gdpr.RenderLocation = Enum.TryParse<GdprRenderLocation>(val, out var n) ? n : ParseRenderLocationLabel(val);
        NotifyDocumentChanged();
    }

    private void OnGdprProviderChanged(string? val) {
        if (_doc.Gdpr == null) return;
        // Uses the same name-first, label-fallback parsing as the render location.
        _doc.Gdpr.ExternalProvider = Enum.TryParse<GdprExternalProvider>(val, out var n) ? n : ParseProviderLabel(val);
        NotifyDocumentChanged();
    }

    private void OnGdprProviderConfigIdChanged(string? val) {
        if (_doc.Gdpr == null) return;
        // A null ID is stored as an empty string, while a blank region below is stored as null.
        _doc.Gdpr.ProviderConfigId = val ?? "";
        NotifyDocumentChanged();
    }

    private void OnGdprProviderRegionChanged(string? val) {
        if (_doc.Gdpr == null) return;
        // Whitespace-only input clears the region to null rather than keeping spaces.
        _doc.Gdpr.ProviderRegion = string.IsNullOrWhiteSpace(val) ? null : val;
        NotifyDocumentChanged();
    }

    private void OnRemoteGdprUrlChanged(string? val) {
        // Blank input turns the remote URL off by storing null. Otherwise surrounding whitespace
        // is trimmed away.
        _doc.RemoteGdprUrl = string.IsNullOrWhiteSpace(val) ? null : val.Trim();
        NotifyDocumentChanged();
    }

    private void OnGdprCategoryToggled(GdprConsentCategory cat, bool on) {
        if (_doc.Gdpr == null) return;
        if (cat == GdprConsentCategory.Necessary) return; // always on
        // Categories form a bit mask: OR sets the bit and AND with the complement clears it. For
        // example, if the mask holds bits A and B, toggling B off leaves only A, and repeating
        // either toggle changes nothing.
        if (on) _doc.Gdpr.EnabledCategories |= cat;
        else    _doc.Gdpr.EnabledCategories &= ~cat;
        NotifyDocumentChanged();
    }

    private void OnGdprFrameworkToggled(GdprFrameworkBadge fw, bool on) {
        if (_doc.Gdpr == null) return;
        // Framework badges use the same set and clear bit logic as categories, with no always-on
        // member.
        if (on) _doc.Gdpr.Frameworks |= fw;
        else    _doc.Gdpr.Frameworks &= ~fw;
        NotifyDocumentChanged();
    }

    private void OnGdprFrameworkUrlChanged(string fwKey, string? val) {
        if (_doc.Gdpr == null) return;
        // Blank input removes the key, so the dictionary holds only non-empty trimmed URLs keyed
        // by framework.
        if (string.IsNullOrWhiteSpace(val))
            _doc.Gdpr.FrameworkPolicyUrls.Remove(fwKey);
        else
            _doc.Gdpr.FrameworkPolicyUrls[fwKey] = val.Trim();
        NotifyDocumentChanged();
    }

    private void OnGdprShowRevisitChanged(bool val) {
        if (_doc.Gdpr == null) return;
        _doc.Gdpr.ShowRevisitButton = val;
        NotifyDocumentChanged();
    }

    private void OnGdprAcceptAllLabelChanged(string? val) {
        if (_doc.Gdpr == null) return;
        // Button labels accept an empty value, stored as "" for null, with no fallback text.
        // Compare the storage key and event name below.
        _doc.Gdpr.AcceptAllLabel = val ?? "";
        NotifyDocumentChanged();
    }

    private void OnGdprRejectAllLabelChanged(string? val) {
        if (_doc.Gdpr == null) return;
        _doc.Gdpr.RejectAllLabel = val ?? "";
        NotifyDocumentChanged();
    }

    private void OnGdprCustomizeLabelChanged(string? val) {
        if (_doc.Gdpr == null) return;
        _doc.Gdpr.CustomizeLabel = val ?? "";
        NotifyDocumentChanged();
    }

    private void OnGdprSavePreferencesLabelChanged(string? val) {
        if (_doc.Gdpr == null) return;
        _doc.Gdpr.SavePreferencesLabel = val ?? "";
        NotifyDocumentChanged();
    }

    private void OnGdprStorageKeyChanged(string? val) {
        if (_doc.Gdpr == null) return;
        // Blank input falls back to the built-in key name instead of storing an empty key.
        _doc.Gdpr.StorageKey = string.IsNullOrWhiteSpace(val) ? "evnobex-consent-v1" : val.Trim();
        NotifyDocumentChanged();
    }

    private void OnGdprConsentEventNameChanged(string? val) {
        if (_doc.Gdpr == null) return;
        // Blank input restores the default event name, the same way as the storage key.
        _doc.Gdpr.ConsentEventName = string.IsNullOrWhiteSpace(val) ? "evnobex-consent-changed" : val.Trim();
        NotifyDocumentChanged();
    }

    // ---------- JS Editor ----------

    private void OpenJsEditor() {
        // Creates the script config before the dialog binds to it, and clears any leftover input
        // and validation message from a previous opening.
        _doc.Scripts ??= new LandingPageScriptConfig();
        _jsEditorNewScriptUrl = "";
        _jsEditorValidationResult = null;
        _showJsEditor = true;
    }

    private void AddHeaderScript() {
        // Whitespace-only input is ignored. Otherwise the trimmed entry is appended and the input
        // box is emptied.
        if (string.IsNullOrWhiteSpace(_jsEditorNewScriptUrl)) return;
        _doc.Scripts ??= new LandingPageScriptConfig();
        _doc.Scripts!.HeaderScripts.Add(_jsEditorNewScriptUrl.Trim());
        _jsEditorNewScriptUrl = "";
        NotifyDocumentChanged();
    }

    private async Task ValidateScriptUrl(string entry) {
        // Shows the busy state and clears the old message before any await, so the spinner renders
        // while validation runs.
        _jsEditorValidating = true;
        _jsEditorValidationResult = null;
        StateHasChanged();
        // Any exception, JS interop failures included, becomes a generic failure message. The
        // finally block clears the busy flag and re-renders on every path, early returns included.
        try {
            // The entry may be a full script tag or a bare URL, and only the extracted URL is
            // checked.
            var url = LandingPageScriptConfig.ExtractScriptUrl(entry);
            if (string.IsNullOrWhiteSpace(url)) {
                _jsEditorValidationResult = "✗ " + L("LandingPage_JsValidateNoUrl", "No URL found — paste a <script> tag with src or a plain URL");
                return;
            }
            // Basic format check first
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || (uri.Scheme != "https" && uri.Scheme != "http")) {
                // Relative URLs and non-http(s) schemes are rejected here, before any reachability
                // check.
                _jsEditorValidationResult = "✗ " + string.Format(L("LandingPage_JsValidateInvalidUrl", "Invalid URL: {0} — must be an absolute http(s) URL"), url);
                return;
            }
            // Ask JS module whether the script is reachable
            if (_jsModule != null) {
                // Reachability is decided in the browser by the JS module. A false result produces
                // the message that hints at CORS.
                var reachable = await _jsModule.InvokeAsync<bool>("validateScriptUrl", url);
                _jsEditorValidationResult = reachable
                    ? "✓ " + string.Format(L("LandingPage_JsValidateReachable", "{0} — reachable"), url)
                    : "✗ " + string.Format(L("LandingPage_JsValidateNotReachable", "{0} — not reachable (check URL or CORS)"), url);
            } else {
                // Without a JS module only the URL format is checked, so this check mark means
                // well-formed rather than reachable.
                _jsEditorValidationResult = "✓ " + string.Format(L("LandingPage_JsValidateFormatOk", "{0} — URL format valid"), url);
            }
        }
        catch { _jsEditorValidationResult = "✗ " + L("LandingPage_JsValidateFailed", "validation failed"); }
        finally { _jsEditorValidating = false; StateHasChanged(); }
    }

    // ---------- CSS Editor ----------

    private void OnGlobalCssChanged(string newCss)
    {
        // Identical text is skipped so that no empty undo entries are recorded.
        var oldCss = _doc.GlobalCss;
        if (oldCss == newCss) return;

        var cmd = new LpChangeGlobalCssCommand(oldCss, newCss);
        // Wraps the old and new text in a command passed to `_undoRedo.Execute` with the document,
        // instead of assigning GlobalCss directly.
        _undoRedo.Execute(cmd, _doc);
        NotifyDocumentChanged();
    }

    private async Task ToggleCssPicker()
    {
        // The flag flips first. Without a JS module only the local state changes and no picker is
        // attached or removed.
        _cssPickerActive = !_cssPickerActive;
        if (_jsModule != null)
        {
            if (_cssPickerActive)
                await _jsModule.InvokeVoidAsync("initCssPicker", _editorId);
            else
                await _jsModule.InvokeVoidAsync("disposeCssPicker", _editorId);
        }
    }

    /// <summary>
    /// Called back from script when the picker selects an element. Being async void, it gives the
    /// JS caller no task to await.
    /// </summary>
    [JSInvokable]
    public async void OnCssElementPicked(string selector, string? sectionId = null)
    {
        // Storing the selector also switches the picker off, so each pick ends picking mode.
        _pickedCssSelector = selector;
        _cssPickerActive = false;

        // Auto-select the section that contains the picked element
        if (!string.IsNullOrEmpty(sectionId)
            && _doc.Sections.FirstOrDefault(s => s.Id == sectionId) != null)
        {
            // The section is selected only when the reported id exists in the document. An unknown
            // or missing id leaves the current selection unchanged.
            _selectedSectionId = sectionId;
            _selectedSection = _doc.Sections.FirstOrDefault(s => s.Id == sectionId);
        }

        // Reloads after the selection may have changed, so the editor shows the text for the newly
        // selected section.
        LoadCssEditorContent();

        // Scroll CSS editor to the element's selector
        var commentMarker = $"/* ── Element: {selector}";
        var offset = _cssEditorContent.IndexOf(commentMarker, StringComparison.Ordinal);
        if (offset >= 0 && _jsModule != null)
            await _jsModule.InvokeVoidAsync("scrollEditorToOffset", _editorId, "evnobex-lp-css-textarea", offset);

        // Opens the CSS tab and expands the right panel. The render goes through InvokeAsync
        // because this runs from a JS callback.
        _sidebarTab = "css";
        if (_rightPanelCollapsed) _rightPanelCollapsed = false;
        await InvokeAsync(StateHasChanged);
    }

    private void ClearPickedElement()
    {
        // Only clears the selector; this call triggers no re-render of its own.
        _pickedCssSelector = "";
    }


    /// <summary>
    /// Both branches empty the content and bump the version before a fire-and-forget load fills it
    /// in. "selected" mode with no selected section falls through to the full page view.
    /// </summary>
    private void LoadHtmlEditorContent()
    {
        if (_htmlEditorMode == "selected" && _selectedSection != null)
        {
            _htmlEditorContent = "";
            _htmlEditorVersion++; // force component recreation
            _ = LoadSectionHtmlAsync();
        }
        else
        {
            _htmlEditorContent = "";
            _htmlEditorVersion++; // force component recreation
            _ = LoadPageHtmlAsync();
        }
    }

    private async Task LoadSectionHtmlAsync()
    {
        // Returns without a JS module or a selection, which leaves the editor content empty.
        if (_jsModule == null || _selectedSection == null) return;

        string actualHtml;
        // A stored override takes precedence. Otherwise the live inner HTML is read from the
        // preview element carrying this data-section-id, with null becoming an empty string.
        if (!string.IsNullOrWhiteSpace(_selectedSection.HtmlOverride))
        {
            actualHtml = _selectedSection.HtmlOverride;
        }
        else
        {
            // Uses `_selectedSectionId` for the selector while the override comes from
            // `_selectedSection`; the click handlers in this file set both together.
            var sel = $"[data-section-id=\"{_selectedSectionId}\"]";
            actualHtml = await _jsModule.InvokeAsync<string>("getElementInnerHtml", _editorId, sel) ?? "";
        }
        // The version is bumped again once content arrives, so the editor re-renders with the
        // loaded markup.
        _htmlEditorContent = PrettyPrintHtml(actualHtml);
        _htmlEditorVersion++; // force render-mode switch
        await InvokeAsync(StateHasChanged);
    }

    private async Task LoadPageHtmlAsync()
    {
        if (_jsModule == null) return;

        // The title is HTML-encoded before it goes into the shell, and a null title becomes
        // "Page".
        var title = System.Net.WebUtility.HtmlEncode(_doc.Metadata.Title ?? "Page");

        // Build each section's inner HTML individually for proper organization
        var sectionBlocks = new List<string>();
        // Sections are emitted in Order. Each header has the form "<!-- ══ Section: Hero (s1) ══
        // -->", which OnHtmlEditorClick and SaveFullPageHtml parse back into the id "s1".
        foreach (var sec in _doc.Sections.OrderBy(s => s.Order))
        {
            string actualHtml;
            if (!string.IsNullOrWhiteSpace(sec.HtmlOverride))
            {
                actualHtml = sec.HtmlOverride;
            }
            else
            {
                var sel = $"[data-section-id=\"{sec.Id}\"]";
                // Each section without an override costs one interop round trip, and these are
                // awaited one after another.
                actualHtml = await _jsModule.InvokeAsync<string>("getElementInnerHtml", _editorId, sel) ?? "";
            }
            var indented = PrettyPrintHtml(actualHtml);
            // The id is placed in the last parentheses of the header, so a label that itself
            // contains parentheses still yields the id.
            sectionBlocks.Add($"<!-- ══ Section: {sec.Label} ({sec.Id}) ══ -->\n{indented}");
        }

        // Blocks are separated by a blank line. Every non-empty line then gets two spaces of
        // indentation, while empty lines stay empty. SaveFullPageHtml strips those two spaces
        // again.
        var sectionsHtml = string.Join("\n\n", sectionBlocks);
        // Indent outer document content
        var indentedBody = string.Join("\n", 
            sectionsHtml.Split('\n').Select(line => line.Length == 0 ? "" : "  " + line));

        // A fixed document shell in which only the encoded title varies; everything outside the
        // section headers is ignored on save.
        _htmlEditorContent = $"<!DOCTYPE html>\n<html lang=\"en\">\n<head>\n" +
                             $"  <meta charset=\"UTF-8\">\n" +
                             $"  <meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\">\n" +
                             $"  <title>{title}</title>\n" +
                             $"</head>\n<body>\n{indentedBody}\n</body>\n</html>";
        _htmlEditorVersion++; // force render-mode switch
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Pretty-prints HTML using a tokenizer-based approach. Handles void
    /// elements, text, comments, and DOCTYPE.
    /// </summary>
    private static string PrettyPrintHtml(string html)
    {
        // Null or whitespace-only input is returned unchanged, so null comes back as null.
        if (string.IsNullOrWhiteSpace(html)) return html;

        // Void elements never get a closing tag, so they are emitted as leaf tokens that do not
        // raise the depth.
        var voidElements = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "area","base","br","col","embed","hr","img","input","link","meta","param","source","track","wbr" };

        // ---- Phase 1: Tokenize ----
        var tokens = new List<(string Type, string Tag, string Raw)>();
        // A single left-to-right scan that yields (Type, Tag, Raw) tuples. Tag is filled in only
        // for open, close and void tokens.
        int i = 0, len = html.Length;

        while (i < len)
        {
            if (html[i] == '<')
            {
                // Comment
                if (i + 3 < len && html[i+1] == '!' && html[i+2] == '-' && html[i+3] == '-')
                {
                    // A comment ends at the first "-->". An unterminated comment takes the rest of
                    // the input and ends tokenizing.
                    int end = html.IndexOf("-->", i + 4, StringComparison.Ordinal);
                    if (end < 0) { tokens.Add(("comment", "", html[i..])); break; }
                    tokens.Add(("comment", "", html[i..(end + 3)]));
                    i = end + 3;
                    continue;
                }

                // A '<' with no later '>' turns the remainder into a single text token.
                int gt = html.IndexOf('>', i);
                if (gt < 0) { tokens.Add(("text", "", html[i..])); break; }

                var raw = html[i..(gt + 1)];

                // DOCTYPE / processing instruction
                if (raw.StartsWith("<!", StringComparison.Ordinal))
                {
                    // Any other "<!" tag, such as a DOCTYPE, becomes its own token, since comments
                    // were already matched above.
                    tokens.Add(("doctype", "", raw));
                    i = gt + 1;
                    continue;
                }

                bool isClose = raw.StartsWith("</", StringComparison.Ordinal);
                // A tag ending in "/>" counts as void whatever its name, so "<div/>" does not open
                // a level.
                bool isSelfClosing = raw.EndsWith("/>", StringComparison.Ordinal);
                int nameStart = isClose ? 2 : 1;
                int nameEnd = nameStart;
                // The tag name runs over letters, digits, '-' and ':'. For example, "<my-card
                // id=x>" gives "my-card" and "</br>" gives "br".
                while (nameEnd < raw.Length && (char.IsLetterOrDigit(raw[nameEnd]) || raw[nameEnd] == '-' || raw[nameEnd] == ':'))
                    nameEnd++;
                var tag = raw[nameStart..nameEnd];
                bool isVoid = voidElements.Contains(tag);

                if (isClose)
                    tokens.Add(("close", tag, raw));
                else if (isSelfClosing)
                    tokens.Add(("void", tag, raw));
                else if (isVoid)
                    tokens.Add(("void", tag, raw));
                else
                    tokens.Add(("open", tag, raw));

                i = gt + 1;
            }
            else
            {
                int start = i;
                while (i < len && html[i] != '<') i++;
                // Whitespace runs collapse to one space and the ends are trimmed. For example, "\n
                // Hello\n  world " becomes "Hello world", and whitespace-only runs produce no
                // token.
                var text = Regex.Replace(html[start..i], @"\s+", " ").Trim();
                if (text.Length > 0)
                    tokens.Add(("text", "", text));
            }
        }

        // ---- Phase 2: Layout ----
        // An element is "multiline" if any direct child is an element or a comment.

        // Pre-compute which opening tokens should be multi-line
        var multiline = new bool[tokens.Count];
        // For each open tag, scans forward and counts depth until the matching close. Close tags
        // are counted without checking their names. For example, in "<p>Hi <b>x</b></p>" the p
        // element has an open child at depth 1 and is marked multiline, while b holds only text
        // and stays inline.
        for (int t = 0; t < tokens.Count; t++)
        {
            if (tokens[t].Type != "open") continue;

            int depth = 1;
            bool needsMultiline = false;
            for (int j2 = t + 1; j2 < tokens.Count && depth > 0; j2++)
            {
                var tk = tokens[j2];
                // At depth 1, any child element or comment means multi-line.
                if (depth == 1 && (tk.Type == "open" || tk.Type == "void" || tk.Type == "comment"))
                    needsMultiline = true;
                if (tk.Type == "open")  depth++;
                else if (tk.Type == "close") depth--;
            }
            multiline[t] = needsMultiline;
        }

        // ---- Phase 3: Emit ----
        var sb = new StringBuilder(html.Length + 256);
        int indentLevel = 0;

        // Adds a newline only after something has been written, so output never starts with a
        // blank line. Each level adds two spaces.
        void AppendIndent()
        {
            if (sb.Length > 0) sb.Append('\n');
            for (int k = 0; k < indentLevel; k++) sb.Append("  ");
        }

        // Records for each open tag whether it indented, so the matching close can undo exactly
        // that.
        var wasMultiline = new Stack<bool>();

        for (int w = 0; w < tokens.Count; w++)
        {
            var (type, _, raw) = tokens[w];
            switch (type)
            {
                case "open":
                {
                    bool blockMode = multiline[w];
                    AppendIndent();
                    sb.Append(raw);
                    if (blockMode) indentLevel++;
                    wasMultiline.Push(blockMode);
                    break;
                }
                case "close":
                {
                    // An unmatched close with an empty stack counts as inline. Math.Max keeps the
                    // indent from going negative.
                    bool blockMode = wasMultiline.Count > 0 ? wasMultiline.Pop() : false;
                    if (blockMode)
                    {
                        indentLevel = Math.Max(0, indentLevel - 1);
                        // Only multiline elements put their closing tag on its own dedented line;
                        // inline closes stay directly after their content.
                        AppendIndent();
                    }
                    sb.Append(raw);
                    break;
                }
                case "void":
                case "comment":
                case "doctype":
                    AppendIndent();
                    sb.Append(raw);
                    break;
                case "text":
                {
                    // Text gets its own line only inside a multiline parent; otherwise it is glued
                    // to the preceding tag. Tracing "<p>Hi <b>x</b></p>" gives "<p>\n  Hi\n
                    // <b>x</b>\n</p>", which shows that the space between text and tag is not
                    // kept.
                    bool inMultiline = wasMultiline.Count > 0 && wasMultiline.Peek();
                    if (inMultiline) AppendIndent();
                    sb.Append(raw);
                    break;
                }
            }
        }

        // Removes any leading newlines before returning.
        return sb.ToString().TrimStart('\n');
    }
    // ---------- Token-based syntax highlighting ----------

    private RenderFragment RenderHtmlTokens(string html) => builder =>
    {
        // Plain text tokens are added as raw content. Every other token is wrapped in a span whose
        // class is the prefix followed by its token type.
        var tokens = EvnobexLandingPageTokenizers.TokenizeHtml(html);
        int seq = 0;
        foreach (var t in tokens)
        {
            if (t.TokenType == "text")
            {
                builder.AddContent(seq++, t.Text);
            }
            else
            {
                builder.OpenElement(seq++, "span");
                builder.AddAttribute(seq++, "class", "evnobex-lp-tok-" + t.TokenType);
                builder.AddContent(seq++, t.Text);
                builder.CloseElement();
            }
        }
        builder.AddContent(seq++, "\n");
    };

    private void OnHtmlEditorInput(ChangeEventArgs e)
    {
        // Debounce: each keystroke disposes the pending timer and starts a new one-shot 500 ms
        // timer. SaveHtmlEditorContent therefore runs only after half a second with no input. The
        // callback runs on a timer thread, so the work is marshalled through InvokeAsync.
        _htmlEditorContent = e.Value?.ToString() ?? "";
        _htmlAutoSaveTimer?.Dispose();
        _htmlAutoSaveTimer = new System.Threading.Timer(_ =>
        {
            _ = InvokeAsync(() => { SaveHtmlEditorContent(); StateHasChanged(); });
        }, null, 500, Timeout.Infinite);
    }

    private async Task OnHtmlEditorClick()
    {
        // Mapping a click to a section only makes sense in full page mode, where the text holds
        // section headers.
        if (_htmlEditorMode != "page" || _jsModule == null) return;
        var offset = await _jsModule.InvokeAsync<int>("getEditorCursorOffset", _editorId, "evnobex-lp-html-textarea");
        // The caret offset is capped at the content length before slicing.
        var before = _htmlEditorContent[..Math.Min(offset, _htmlEditorContent.Length)];
        // The nearest header before the caret identifies the section the click falls in.
        var sectionTag = before.LastIndexOf("<!-- ══ Section: ", StringComparison.Ordinal);
        if (sectionTag < 0) return;
        // 17 is the length of "<!-- ══ Section: ". The section id is read from the last
        // parenthesised pair inside that header.
        var afterTag = _htmlEditorContent[(sectionTag + 17)..];
        // Restricts the search to the header itself, so parentheses in the section body are not
        // mistaken for the id.
        var headerEnd = afterTag.IndexOf(" ══ -->", StringComparison.Ordinal);
        if (headerEnd >= 0) afterTag = afterTag[..headerEnd];
        var openParen = afterTag.LastIndexOf('(');
        var closeParen = afterTag.LastIndexOf(')');
        if (openParen >= 0 && closeParen > openParen)
        {
            var sectionId = afterTag[(openParen + 1)..closeParen].Trim();
            // Clicking inside the already selected section does nothing. Otherwise the section and
            // component selections change and the preview scrolls to it.
            if (sectionId != _selectedSectionId)
            {
                _selectedSectionId = sectionId;
                _selectedSection = _doc.Sections.FirstOrDefault(s => s.Id == sectionId);
                _selectedComponentId = sectionId;
                ScrollToSection(sectionId);
                StateHasChanged();
            }
        }
    }

    private RenderFragment RenderCssTokens(string css) => builder =>
    {
        var tokens = EvnobexLandingPageTokenizers.TokenizeCss(css);
        int seq = 0;
        // Names built from the selected section label and the picked selector. They are matched
        // against scope labels to decide which CSS blocks stay highlighted.
        var attrName = _selectedSection != null ? $"Section: {_selectedSection.Label}" : null;
        var elementRule = !string.IsNullOrEmpty(_pickedCssSelector) ? $"Element: {_pickedCssSelector}" : null;
        // Starts as matched, so tokens before the first scope label are never dimmed.
        bool matched = true;

        foreach (var t in tokens)
        {
            if (t.TokenType == "scope-label")
            {
                // Each scope label sets the state for the tokens that follow, up to the next
                // label. The page block stays highlighted only when no section and no element is
                // chosen. Section and element blocks stay highlighted when the label contains the
                // chosen name.
                if (t.Text.Contains("Page CSS"))
                    matched = attrName == null && elementRule == null;
                else if (attrName != null && t.Text.Contains(attrName))
                    matched = true;
                else if (elementRule != null && t.Text.Contains(elementRule))
                    matched = true;
                else
                    matched = false;
            }

            var tokenCss = t.TokenType switch
            {
                "text" => "",   // plain text — no span wrapping needed, inherits parent
                _ => "evnobex-lp-tok-" + t.TokenType,
            };

            // Dimming is skipped entirely while `_elementSelector` is set, and scope labels
            // themselves are never dimmed.
            if (!matched && t.TokenType != "scope-label" && string.IsNullOrEmpty(_elementSelector))
                tokenCss += " evnobex-lp-tok-dimmed";

            if (string.IsNullOrEmpty(tokenCss))
            {
                builder.AddContent(seq++, t.Text);
            }
            else
            {
                builder.OpenElement(seq++, "span");
                // Trim removes the leading space that a dimmed plain-text token has, since its
                // class starts as "" + " evnobex-lp-tok-dimmed".
                builder.AddAttribute(seq++, "class", tokenCss.Trim());
                builder.AddContent(seq++, t.Text);
                builder.CloseElement();
            }
        }
        builder.AddContent(seq++, "\n");
    };

    private void OnCssEditorInput(ChangeEventArgs e)
    {
        // Uses the same 500 ms restart-on-keystroke debounce as the HTML editor, ending in
        // SaveCssEditorContent.
        _cssEditorContent = e.Value?.ToString() ?? "";
        _cssAutoApplyTimer?.Dispose();
        _cssAutoApplyTimer = new System.Threading.Timer(_ =>
        {
            _ = InvokeAsync(() => { SaveCssEditorContent(); StateHasChanged(); });
        }, null, 500, Timeout.Infinite);
    }

    /// <summary>
    /// Works in two modes. With an element selector, the text replaces that selector's marked block
    /// in global CSS. Otherwise the combined text is split back into page CSS and per-section CSS
    /// by its header comments.
    /// </summary>
    private void SaveCssEditorContent()
    {
        // When editing in element mode, full replace — no section CSS parsing
        if (!string.IsNullOrEmpty(_elementSelector))
        {
            // Skip leading comment and blank lines
            var lines = _cssEditorContent.Split('\n');
            var cleaned = lines.SkipWhile(l => l.TrimStart().StartsWith("/*") || string.IsNullOrWhiteSpace(l)).ToArray();
            // Text without '{', or still starting with a comment, counts as empty. The selector's
            // existing block is first stripped from global CSS and then either re-added with the
            // new text or left removed.
            var newCss = string.Join('\n', cleaned).Trim();

            // If content doesn't look like CSS (doesn't contain '{'), treat as empty (remove block)
            var hasCssContent = newCss.Contains('{') && !newCss.StartsWith("/*");

            // First strip any existing per-element CSS markers for this selector from global CSS
            var globalClean = RemoveElementCssFromGlobal(_elementSelector, _doc.GlobalCss);
            // Then re-add if there's actual CSS content
            var elementGlobalCss = hasCssContent
                ? SetMarkedCssBlock(_elementSelector, newCss, globalClean)
                : RemoveMarkedCssBlock(_elementSelector, globalClean);

            // An undo command is recorded only when the resulting global CSS differs from the
            // current text.
            if (elementGlobalCss != _doc.GlobalCss)
            {
                var globalCmd = new LpChangeGlobalCssCommand(_doc.GlobalCss, elementGlobalCss);
                _undoRedo.Execute(globalCmd, _doc);
                NotifyDocumentChanged();
            }
            // Element mode never touches section CSS.
            return;
        }

        var allLines = _cssEditorContent.Split('\n');
        var globalLines = new List<string>();
        string? currentSectionId = null;
        var sectionCss = new Dictionary<string, List<string>>();
        // Lines before the first header belong to no scope and are dropped.
        var inGlobal = false;

        foreach (var line in allLines)
        {
            if (line.Contains("/* ── Page CSS"))
            {
                inGlobal = true;
                currentSectionId = null;
            }
            else if (line.Contains("/* ── Section:"))
            {
                inGlobal = false;
                var secStart = line.IndexOf("Section: ", StringComparison.Ordinal) + 9;
                var secEnd = line.IndexOf(" ──", secStart, StringComparison.Ordinal);
                if (secEnd > secStart)
                {
                    var label = line[secStart..secEnd].Trim();
                    currentSectionId = _doc.Sections.FirstOrDefault(s => s.Label == label)?.Id;
                }
            }
            else if (line.Contains("/* ── Element:"))
            {
                // Lines under an element header are not collected in this mode.
                inGlobal = false;
                currentSectionId = null;
            }
            else if (!line.TrimStart().StartsWith("/* Classes:"))
            {
                if (inGlobal)
                    globalLines.Add(line);
                else if (currentSectionId != null)
                {
                    if (!sectionCss.ContainsKey(currentSectionId))
                        sectionCss[currentSectionId] = new List<string>();
                    sectionCss[currentSectionId].Add(line);
                }
            }
        }

        var newGlobalCss = string.Join('\n', globalLines).Trim();
        if (newGlobalCss != _doc.GlobalCss)
        {
            var globalCmd = new LpChangeGlobalCssCommand(_doc.GlobalCss, newGlobalCss);
            _undoRedo.Execute(globalCmd, _doc);
        }

        // Only sections whose header appears in the text are updated. The CSS class is passed
        // unchanged as both the old and the new value.
        foreach (var (secId, lines) in sectionCss)
        {
            var section = _doc.Sections.FirstOrDefault(s => s.Id == secId);
            if (section != null)
            {
                var newCss = string.Join('\n', lines).Trim();
                if (newCss != section.CustomCss)
                {
                    var cmd = new LpChangeSectionCssCommand(section.Id, section.CssClass, section.CssClass, section.CustomCss, newCss);
                    _undoRedo.Execute(cmd, _doc);
                }
            }
        }

        // Unlike element mode, this notifies even when nothing changed.
        NotifyDocumentChanged();
    }

    private bool HasAnyHtmlOverride()
    {
        // In "selected" mode only the current section counts. Any other mode checks every section.
        if (_htmlEditorMode == "selected")
            return _selectedSection != null && !string.IsNullOrWhiteSpace(_selectedSection.HtmlOverride);
        return _doc.Sections.Any(s => !string.IsNullOrWhiteSpace(s.HtmlOverride));
    }

    private void ResetHtmlOverride()
    {
        // Overrides are cleared to "" by direct assignment, with no undo command. The reload
        // afterwards shows the live preview markup again.
        if (ReadOnly) return;
        var changed = false;
        if (_htmlEditorMode == "selected")
        {
            if (_selectedSection != null && !string.IsNullOrWhiteSpace(_selectedSection.HtmlOverride))
            {
                _selectedSection.HtmlOverride = "";
                changed = true;
            }
        }
        else
        {
            foreach (var sec in _doc.Sections)
            {
                if (!string.IsNullOrWhiteSpace(sec.HtmlOverride))
                {
                    sec.HtmlOverride = "";
                    changed = true;
                }
            }
        }
        if (!changed) return;
        NotifyDocumentChanged();
        LoadHtmlEditorContent();
    }

    private void SaveHtmlEditorContent()
    {
        // In section mode the whole editor text, pretty-printing included, is stored verbatim as
        // the override. Any mode other than these two saves nothing.
        if (_htmlEditorMode == "selected" && _selectedSection != null)
        {
            if (_selectedSection.HtmlOverride != _htmlEditorContent)
            {
                _selectedSection.HtmlOverride = _htmlEditorContent;
                NotifyDocumentChanged();
            }
        }
        else if (_htmlEditorMode == "page")
        {
            // Full page HTML - parse back into sections
            SaveFullPageHtml(_htmlEditorContent);
        }
    }

    private void SaveFullPageHtml(string fullHtml)
    {
        // Extract content for each section based on markers
        var sectionMarkerStart = "<!-- ══ Section: ";

        // parts[0] is the shell before the first header and is skipped. Each later part starts
        // with "label (id) ══ -->" followed by that section's body.
        var parts = fullHtml.Split(new[] { sectionMarkerStart }, StringSplitOptions.None);
        var changed = false;

        for (int i = 1; i < parts.Length; i++)
        {
            var part = parts[i];
            var endIdx = part.IndexOf(" ══ -->", StringComparison.Ordinal);
            // A part without the header terminator is ignored.
            if (endIdx < 0) continue;

            var headerText = part[..endIdx];
            var openParen = headerText.LastIndexOf('(');
            var closeParen = headerText.LastIndexOf(')');
            // Both parentheses are required; a header like "Hero (s1)" yields "s1".
            if (openParen < 0 || closeParen < 0) continue;

            var sectionId = headerText[(openParen + 1)..closeParen].Trim();
            // 7 is the length of " ══ -->".
            var rest = part[(endIdx + 7)..]; // after " ══ -->"
            // Stop at </body>
            var bodyEnd = rest.IndexOf("</body>", StringComparison.OrdinalIgnoreCase);
            // Only the last section runs into "</body>". Earlier sections end where the next
            // header begins, and Trim removes the blank separator lines.
            if (bodyEnd >= 0)
                rest = rest[..bodyEnd];

            rest = rest.Trim();
            // Strip one level of indentation from each line (the page view
            // indents section content by 2 spaces; section rendering needs it
            // back out).
            rest = StripLeadingIndent(rest, "  ");

            var section = _doc.Sections.FirstOrDefault(s => s.Id == sectionId);
            // Comparison is against the stored override, not the live markup. A section with no
            // override therefore receives one on the first page-mode save, holding the text read
            // from its preview. Ids not in the document are ignored.
            if (section != null && section.HtmlOverride != rest)
            {
                section.HtmlOverride = rest;
                changed = true;
            }
        }

        if (changed)
            NotifyDocumentChanged();
    }
}
