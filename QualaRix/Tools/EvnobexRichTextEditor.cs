/*
 * A Blazor component that wraps a browser rich-text editor loaded from a JavaScript module, draws
 * its own toolbar, dialogs and optional AI side panel, and keeps a separate HTML copy of the
 * document for each language. Control goes one way through toolbar handlers, which call module
 * functions with the editor's element id. It comes back through two JSInvokable callbacks that
 * report the content and the formats at the cursor, and the toolbar then reflects those formats.
 * The module is imported on first render and the editor is initialised once after that. Any call
 * into the module first checks that the reference is set, so calls made before the import finish
 * return early or return an empty string. Export, import, translation and language switching all
 * read or replace the editor's HTML through the same module, while the language store holds the
 * HTML of inactive languages between switches.
 */
using Evnobex.Components.Ai;
using Evnobex.Components.Common;
using Evnobex.Components.Controls;
using Evnobex.Services.DocumentExport;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Evnobex.Components.Tools;

#pragma warning disable IDE1006, CS1998

/// <summary>
/// Implements IAsyncDisposable because teardown has to await JS calls that release the editor and
/// the imported module; the renderer calls DisposeAsync when the component leaves the tree.
/// </summary>
public class EvnobexRichTextEditor : ComponentBase, IAsyncDisposable
{
    // ── JS interop ──────────────────────────────────────────────────────
    [Inject] private IJSRuntime JS { get; set; } = null!;
    /// <summary>
    /// Set once, on first render, by a dynamic import and null until then. Every call into the
    /// module is guarded by a null check on this field, so operations requested before the import
    /// completes do nothing or return an empty string.
    /// </summary>
    private IJSObjectReference? _jsModule;
    /// <summary>
    /// Passed to the JS init call so the module can invoke the JSInvokable callbacks on this
    /// instance; it is disposed last in DisposeAsync.
    /// </summary>
    private DotNetObjectReference<EvnobexRichTextEditor>? _dotNetRef;
    /// <summary>
    /// Element id of the editor's mount div and the key passed to every module call.
    /// Guid.ToString() gives 36 characters with four hyphens, and removing them leaves 32 hex
    /// digits, so the id is "evnobex-rte-" plus 32 characters and differs for each editor on the
    /// page.
    /// </summary>
    private readonly string _editorId = "evnobex-rte-" + Guid.NewGuid().ToString().Replace("-", "");
    /// <summary>
    /// Set to true before the init calls are awaited, so a render that completes while init is
    /// still running does not start a second init. Also gates setReadOnly and the JS dispose call.
    /// </summary>
    private bool _jsInitialized;

    // ── Culture / localization ──────────────────────────────────────────
    [CascadingParameter] public EvnobexRootComponentBase? EvnobexAppState { get; set; }
    [CascadingParameter] public EvnobexCultureState? CultureState { get; set; }

    /// <summary>
    /// Lookup order: CultureState, then EvnobexAppState, then the literal fallback. A null state or a
    /// null translation falls through to the next step.
    /// </summary>
    private string L(string key, string fallback) => CultureState?.T(key) ?? EvnobexAppState?.T(key) ?? fallback;

    /// <summary>
    /// Culture events can be raised outside the renderer's synchronization context, so the
    /// re-render is queued through InvokeAsync; the returned task is discarded, not awaited.
    /// </summary>
    private void OnCultureChanged() => _ = InvokeAsync(StateHasChanged);

    // ── Parameters ──────────────────────────────────────────────────────
    [Parameter] public bool Enabled { get; set; }
    [Parameter] public string? Width { get; set; }
    [Parameter] public string? Height { get; set; }
    [Parameter] public string? CssClass { get; set; }
    [Parameter] public string? Style { get; set; }
    /// <summary>
    /// InPlace renders no toolbar and initialises the editor with the bubble theme. Widget renders
    /// the toolbar (unless ReadOnly) and uses the snow theme.
    /// </summary>
    [Parameter] public RteMode Mode { get; set; } = RteMode.InPlace;
    [Parameter] public bool ReadOnly { get; set; }
    [Parameter] public string? Placeholder { get; set; }
    /// <summary>
    /// Used as initial content only when InitialContent is null. After that the component
    /// overwrites it from the editor on every content change, and later values from the parent are
    /// not pushed into the editor.
    /// </summary>
    [Parameter] public string? Value { get; set; }
    [Parameter] public EventCallback<string> ValueChanged { get; set; }
    [Parameter] public string? InitialContent { get; set; }
    /// <summary>
    /// Flags value; each toolbar group renders only when all of its bits are set here (see
    /// HasGroup).
    /// </summary>
    [Parameter] public RteToolbarGroup EnabledToolbarGroups { get; set; } = RteToolbarGroup.All;
    [Parameter] public EventCallback<bool> FullScreenChanged { get; set; }
    [Parameter] public EventCallback<RteSaveResult> OnSave { get; set; }
    [Parameter] public EventCallback<string> OnContentChanged { get; set; }
    [Parameter] public EventCallback<RteExportResult> OnExport { get; set; }
    /// <summary>
    /// The order of this array is the order of the items in the export dropdown.
    /// </summary>
    [Parameter] public RteExportFormat[] AllowedExportFormats { get; set; } = [RteExportFormat.HtmlBlob, RteExportFormat.HtmlPage, RteExportFormat.Pdf, RteExportFormat.Docx];
    [Parameter] public bool EnableImport { get; set; } = true;

    // ── Language switcher ──────────────────────────────────────────────
    [Parameter] public RteLanguageMode LanguageMode { get; set; } = RteLanguageMode.None;
    [Parameter] public string? ActiveLanguage { get; set; }
    [Parameter] public EventCallback<string> ActiveLanguageChanged { get; set; }
    /// <summary>
    /// Language codes in dropdown order; the first one becomes active when ActiveLanguage is not
    /// supplied.
    /// </summary>
    [Parameter] public List<string>? AvailableLanguages { get; set; } = [];
    /// <summary>
    /// Read once in OnInitialized to seed the internal store; later changes to this parameter do
    /// not reach the store.
    /// </summary>
    [Parameter] public Dictionary<string, string>? LanguageContent { get; set; }
    [Parameter] public EventCallback<Dictionary<string, string>> LanguageContentChanged { get; set; }

    // ── LLM translation ────────────────────────────────────────────────
    [Parameter] public RteLlmConfig? LlmConfig { get; set; }
    [Parameter] public EventCallback<RteTranslationProgress> OnTranslationProgress { get; set; }

    // ── SignalR progress hub ──────────────────────────────────────────
    [Parameter] public string? ExportHubUrl { get; set; }

    // ── AI assistant ──────────────────────────────────────────────────
    [Parameter] public bool EnableAi { get; set; }
    [Parameter] public string? AiSystemPrompt { get; set; }
    [Parameter] public string? AiPanelTitle { get; set; }
    /// <summary>
    /// Flipped only by ToggleFullscreen; it adds the fullscreen CSS class and picks the fullscreen
    /// button's icon and title.
    /// </summary>
    private bool _isFullscreen;

    // ── Toolbar state ───────────────────────────────────────────────────
    private bool _isBold, _isItalic, _isUnderline, _isStrike, _isSubscript, _isSuperscript;
    private bool _isBlockquote, _isCodeBlock, _isOrderedList, _isBulletList, _isCheckList;
    /// <summary>
    /// _currentBlockFormat, _currentFont and _currentSize hold dropdown display names, not editor
    /// format values. They are empty after a selection report in which nothing matched.
    /// </summary>
    private string? _currentBlockFormat;
    private string? _currentFont;
    private string? _currentSize;
    /// <summary>
    /// Holds the editor's raw align value, where an empty string stands for left, because left
    /// alignment is the absence of the align format.
    /// </summary>
    private string? _currentAlign;
    /// <summary>
    /// The colors are overwritten only when a selection reports one, so the pickers keep showing
    /// the last color when the cursor moves into uncolored text.
    /// </summary>
    private string? _textColor;
    private string? _bgColor;

    // Dropdown items
    private readonly List<string> _blockFormatItems = ["Normal", "Heading 1", "Heading 2", "Heading 3", "Heading 4", "Heading 5", "Heading 6"];
    private readonly List<string> _fontFamilyItems = ["Serif", "Sans Serif", "Monospace", "Georgia", "Palatino", "Times New Roman", "Arial", "Helvetica", "Verdana", "Courier New", "Lucida Console"];
    private readonly List<string> _fontSizeItems = ["Small", "Normal", "Large", "Huge"];
    /// <summary>
    /// Recomputed on every access, so each render builds a fresh list from AllowedExportFormats.
    /// The names produced here must match keys of _exportFormatLookup, or choosing the item does
    /// nothing.
    /// </summary>
    private List<string> _exportFormatItems => AllowedExportFormats.Select(f => f switch
    {
        RteExportFormat.HtmlBlob => "HTML",
        RteExportFormat.HtmlPage => "HTML Page",
        RteExportFormat.Pdf => "PDF",
        RteExportFormat.Docx => "DOCX",
        _ => f.ToString()
    }).ToList();

    // Display name ↔ format value maps
    private static readonly Dictionary<string, string> _blockFormatMap = new()
    {
        ["Heading 1"] = "1", ["Heading 2"] = "2", ["Heading 3"] = "3",
        ["Heading 4"] = "4", ["Heading 5"] = "5", ["Heading 6"] = "6"
    };
    /// <summary>
    /// Must stay the exact inverse of _blockFormatMap. The forward map turns a chosen name into the
    /// editor's header level, and this one turns a reported level back into a name: for a selection
    /// inside a level-2 heading, GetString yields "2" and this map gives "Heading 2".
    /// </summary>
    private static readonly Dictionary<string, string> _blockFormatReverseMap = new()
    {
        ["1"] = "Heading 1", ["2"] = "Heading 2", ["3"] = "Heading 3",
        ["4"] = "Heading 4", ["5"] = "Heading 5", ["6"] = "Heading 6"
    };
    /// <summary>
    /// Maps a display name to the font value sent to the editor. Most names map to themselves, but
    /// "Palatino" sends "Palatino Linotype", and a reported "Palatino Linotype" is shown as
    /// "Palatino" through the reverse search in OnJsSelectionChanged.
    /// </summary>
    private static readonly Dictionary<string, string> _fontFamilyMap = new()
    {
        ["Serif"] = "serif", ["Sans Serif"] = "sans-serif", ["Monospace"] = "monospace",
        ["Georgia"] = "Georgia", ["Palatino"] = "Palatino Linotype", ["Times New Roman"] = "Times New Roman",
        ["Arial"] = "Arial", ["Helvetica"] = "Helvetica", ["Verdana"] = "Verdana",
        ["Courier New"] = "Courier New", ["Lucida Console"] = "Lucida Console"
    };
    /// <summary>
    /// Has no "Normal" key. Choosing Normal therefore clears the size format, and a selection with
    /// no size shows an empty dropdown value.
    /// </summary>
    private static readonly Dictionary<string, string> _fontSizeMap = new()
    {
        ["Small"] = "small", ["Large"] = "large", ["Huge"] = "huge"
    };
    /// <summary>
    /// Reverse of the display names built in _exportFormatItems; OnExportSelected uses it to
    /// recover the format from the chosen item.
    /// </summary>
    private static readonly Dictionary<string, RteExportFormat> _exportFormatLookup = new()
    {
        ["HTML"] = RteExportFormat.HtmlBlob, ["HTML Page"] = RteExportFormat.HtmlPage,
        ["PDF"] = RteExportFormat.Pdf, ["DOCX"] = RteExportFormat.Docx
    };

    /// <summary>
    /// Enum.HasFlag is true only when every bit of group is set in EnabledToolbarGroups, so a
    /// combined group value passes only if all of its parts are enabled.
    /// </summary>
    private bool HasGroup(RteToolbarGroup group) => EnabledToolbarGroups.HasFlag(group);
    /// <summary>
    /// An inactive button gets an empty string, which leaves a trailing space in its class
    /// attribute that browsers ignore.
    /// </summary>
    private string ActiveClass(bool active) => active ? "active" : "";

    /// <summary>
    /// The subscription here is paired with the unsubscribe in DisposeAsync. AvailableLanguages
    /// defaults to an empty list, because InitLanguageDisplayNames reads it without a check.
    /// </summary>
    protected override void OnInitialized()
    {
        if (EvnobexAppState != null)
            EvnobexAppState.CultureChanged += OnCultureChanged;

        // The active language is tracked internally, so switching works even if the parent never
        // feeds ActiveLanguage back. Without an ActiveLanguage the first available language is active.
        _activeLanguageInternal = ActiveLanguage ?? AvailableLanguages?.FirstOrDefault();
        // Must run after AvailableLanguages has its value. The display names are built once here
        // and are not rebuilt if the parameter changes later.
        InitLanguageDisplayNames();
        if (LanguageContent != null)
        {
            // Each entry is copied into the internal store, so later changes to the parent's
            // dictionary do not alter what the component holds.
            foreach (var kv in LanguageContent)
            {
                _languageStore[kv.Key] = kv.Value;
            }
        }
    }

    /// <summary>
    /// OnAfterRenderAsync does not run during prerendering, and the mount div exists by the time it
    /// does run, so this is where JS interop starts.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            _dotNetRef = DotNetObjectReference.Create(this);
            // The path follows the static web asset layout of the QualaRix library.
            _jsModule = await JS.InvokeAsync<IJSObjectReference>("import", "./_content/QualaRix/js/evnobexRichTextEditor.js");
        }

        // Checked on every render, not just the first, but _jsInitialized makes the body run only
        // once per component instance.
        if (_jsModule != null && !_jsInitialized)
        {
            _jsInitialized = true;
            // Mode picks the editor theme: InPlace gives bubble and Widget gives snow. The style
            // block hides the snow theme's built-in toolbar, so only this component's toolbar is
            // visible.
            string theme = Mode == RteMode.InPlace ? "bubble" : "snow";
            // Awaited before init, so init runs only after loadQuill has completed.
            await _jsModule.InvokeVoidAsync("loadQuill", theme);
            // Initial content precedence is InitialContent, then Value, then an empty string. The
            // placeholder falls back to the localized default when no Placeholder is given.
            await _jsModule.InvokeVoidAsync("init", _editorId, _dotNetRef,
                new {
                    theme,
                    readOnly = ReadOnly,
                    placeholder = Placeholder ?? L("RTE_Placeholder", "Start writing..."),
                    initialContent = InitialContent ?? Value ?? ""
                });
        }
    }

    /// <summary>
    /// Runs on every parameter update. Before init the call is skipped and the init options carry
    /// ReadOnly instead; after init the current ReadOnly is pushed each time, whether or not it
    /// changed.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // Handle read-only toggle after init
        if (_jsInitialized && _jsModule != null)
        {
            await _jsModule.InvokeVoidAsync("setReadOnly", _editorId, ReadOnly);
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Unsubscribe culture changed
        if (EvnobexAppState != null)
            EvnobexAppState.CultureChanged -= OnCultureChanged;

        // The JS side is told to dispose only if init ran. Each call has its own try, so a failure
        // in the first still lets the module be released.
        if (_jsModule != null && _jsInitialized)
        {
            try
            {
                await _jsModule.InvokeVoidAsync("dispose", _editorId);
            }
            catch
            {
                // JS runtime already gone (navigation/teardown) — ignore.
            }

            // Disposing the module can fail for the same teardown reasons, and that failure is
            // ignored as well.
            try
            {
                await _jsModule.DisposeAsync();
            }
            catch
            {
            }
        }
        // Released last, after the module has been asked to dispose the editor that was given this
        // reference at init.
        _dotNetRef?.Dispose();
    }

    // ── JS callbacks ────────────────────────────────────────────────────
    [JSInvokable]
    public async Task OnJsContentChanged(string html)
    {
        // Assigning the parameter property here keeps Value current even when the parent binds
        // nothing. A parent that does pass Value overwrites it on its next parameter set.
        Value = html;
        // ValueChanged serves @bind-Value and OnContentChanged is a plain notification. Both get
        // the same HTML, in this order.
        if (ValueChanged.HasDelegate)
            await ValueChanged.InvokeAsync(html);

        if (OnContentChanged.HasDelegate)
            await OnContentChanged.InvokeAsync(html);
    }

    [JSInvokable]
    public Task OnJsSelectionChanged(string formatsJson)
    {
        // Any parse or conversion error is swallowed. Fields assigned before the error keep their
        // new values, and no re-render is queued.
        try
        {
            // Deserializing into JsonElement values lets each key be read by its kind, because a
            // key can hold a boolean, a string or a number.
            var d = System.Text.Json.JsonSerializer.Deserialize<
                Dictionary<string, System.Text.Json.JsonElement>>(formatsJson);
            // The JSON literal null deserializes to null, which leaves all toolbar state
            // unchanged.
            if (d == null) return Task.CompletedTask;

            _isBold = GetBool(d, "bold");
            _isItalic = GetBool(d, "italic");
            _isUnderline = GetBool(d, "underline");
            _isStrike = GetBool(d, "strike");
            // Subscript and superscript share the single "script" key, so at most one of the two
            // flags can be true.
            _isSubscript = GetString(d, "script") == "sub";
            _isSuperscript = GetString(d, "script") == "super";
            _isBlockquote = GetBool(d, "blockquote");
            _isCodeBlock = GetBool(d, "code-block");

            // One "list" value drives three buttons, which are therefore mutually exclusive; any
            // other value, or a missing key, clears all three.
            string? list = GetString(d, "list");
            _isOrderedList = list == "ordered";
            _isBulletList = list == "bullet";
            _isCheckList = list == "check";

            string? header = GetString(d, "header");
            // A numeric header arrives as a string through GetString. For example, header 3 gives
            // "3", which is found in the reverse map, so the dropdown shows "Heading 3". No
            // header, or a level outside 1 to 6, gives an empty string.
            _currentBlockFormat = header != null && _blockFormatReverseMap.TryGetValue(header, out string? name) ? name : "";

            string fontVal = GetString(d, "font") ?? "";
            // Reverse lookup by value. When no entry matches, FirstOrDefault returns the default
            // pair, whose Key is null, and the coalesce turns that into an empty string. For
            // example, "monospace" gives "Monospace".
            _currentFont = _fontFamilyMap.FirstOrDefault(kv => kv.Value == fontVal).Key ?? "";

            string sizeVal = GetString(d, "size") ?? "";
            // Same reverse lookup for size: "large" gives "Large", while no size gives an empty
            // string because "Normal" has no map entry.
            _currentSize = _fontSizeMap.FirstOrDefault(kv => kv.Value == sizeVal).Key ?? "";

            // A missing align becomes an empty string, which the toolbar shows as left alignment.
            _currentAlign = GetString(d, "align") ?? "";

            if (GetString(d, "color") is string c) _textColor = c;
            if (GetString(d, "background") is string bg) _bgColor = bg;

            _ = InvokeAsync(StateHasChanged);
        }
        catch { }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Only a JSON true counts. False, a missing key, the string "true" or any other kind all give
    /// false.
    /// </summary>
    private static bool GetBool(Dictionary<string, System.Text.Json.JsonElement> d, string key) =>
        d.TryGetValue(key, out var v) && v.ValueKind == System.Text.Json.JsonValueKind.True;

    /// <summary>
    /// Returns strings as they are and numbers as their integer text, so header level 2 becomes
    /// "2". Booleans, objects, null and missing keys give null.
    /// </summary>
    private static string? GetString(Dictionary<string, System.Text.Json.JsonElement> d, string key)
    {
        if (!d.TryGetValue(key, out var v)) return null;
        if (v.ValueKind == System.Text.Json.JsonValueKind.String) return v.GetString();
        // GetInt32 throws for a number that is not a whole value fitting an int, such as 1.5; the
        // caller's catch absorbs that.
        if (v.ValueKind == System.Text.Json.JsonValueKind.Number) return v.GetInt32().ToString();
        return null;
    }

    // ── Toolbar actions ─────────────────────────────────────────────────
    private async Task ToggleFormat(string format)
    {
        // The JS side flips the format, so unlike the script and list toggles this does not read a
        // local active flag.
        if (_jsModule == null) return;
        await _jsModule.InvokeVoidAsync("toggleFormat", _editorId, format);
    }

    /// <summary>
    /// Sends a format name and value to the editor. Callers pass false to remove a format and a
    /// string or number to set it.
    /// </summary>
    private async Task ApplyFormat(string format, object? value)
    {
        if (_jsModule == null)
        {
            return;
        }
        await _jsModule.InvokeVoidAsync("applyFormat", _editorId, format, value);
    }

    /// <summary>
    /// The local flag decides the direction. When subscript is active, the script format is
    /// removed; otherwise it is set to "sub", which also replaces an active superscript because
    /// both use the same key.
    /// </summary>
    private async Task ToggleSubscript()
        => await ApplyFormat("script", _isSubscript ? false : "sub");

    private async Task ToggleSuperscript()
        => await ApplyFormat("script", _isSuperscript ? false : "super");

    /// <summary>
    /// The three list toggles follow the same rule on the shared list key: clicking the active type
    /// removes the list, and clicking another type switches to that type.
    /// </summary>
    private async Task ToggleOrderedList()
        => await ApplyFormat("list", _isOrderedList ? false : "ordered");

    private async Task ToggleBulletList()
        => await ApplyFormat("list", _isBulletList ? false : "bullet");

    private async Task ToggleCheckList()
        => await ApplyFormat("list", _isCheckList ? false : "check");

    /// <summary>
    /// Indentation is changed by relative steps, sent as the strings "+1" and "-1".
    /// </summary>
    private async Task IndentMore()
        => await ApplyFormat("indent", "+1");

    private async Task IndentLess()
        => await ApplyFormat("indent", "-1");

    /// <summary>
    /// Stores the chosen display name for the dropdown before the call, then maps it to a header
    /// level. "Heading 2" maps to "2", is parsed to the int 2 and is sent as a number. "Normal",
    /// null or an unknown name sends false, which removes the heading.
    /// </summary>
    private async Task OnBlockFormatDropdown(string? displayName)
    {
        // Map display name (e.g. "Heading 1") → numeric value "1"
        _currentBlockFormat = displayName;

        if (string.IsNullOrEmpty(displayName) || !_blockFormatMap.TryGetValue(displayName, out string? val))
        {
            await ApplyFormat("header", false);
            return;
        }
        // The map holds only the digits 1 to 6, so the parse succeeds for every mapped name.
        if (int.TryParse(val, out int level))
        {
            await ApplyFormat("header", level);
        }
    }

    /// <summary>
    /// Null, empty or unmapped names remove the font, while mapped names send their font value; for
    /// example, "Sans Serif" sends "sans-serif".
    /// </summary>
    private async Task OnFontFamilyDropdown(string? displayName)
    {
        _currentFont = displayName;

        if (string.IsNullOrEmpty(displayName) || !_fontFamilyMap.TryGetValue(displayName, out string? val))
        {
            await ApplyFormat("font", false);
        }
        else
        {
            await ApplyFormat("font", val);
        }
    }

    /// <summary>
    /// Same pattern as the font handler: "Huge" sends "huge", while "Normal", having no map entry,
    /// sends false.
    /// </summary>
    private async Task OnFontSizeDropdown(string? displayName)
    {
        _currentSize = displayName;

        if (string.IsNullOrEmpty(displayName) || !_fontSizeMap.TryGetValue(displayName, out string? val))
        {
            await ApplyFormat("size", false);
        }
        else
        {
            await ApplyFormat("size", val);
        }
    }

    /// <summary>
    /// The picked color is sent as given; a null from the picker is passed straight through as the
    /// value.
    /// </summary>
    private async Task OnTextColorPicked(string? color)
    {
        _textColor = color;
        await ApplyFormat("color", _textColor);
    }

    private async Task OnBgColorPicked(string? color)
    {
        _bgColor = color;
        await ApplyFormat("background", _bgColor);
    }

    /// <summary>
    /// An empty align means left and is sent as false to remove alignment. Other values are sent as
    /// the align value.
    /// </summary>
    private async Task SetAlign(string align)
    {
        _currentAlign = align;
        await ApplyFormat("align", string.IsNullOrEmpty(align) ? false : align);
    }

    /// <summary>
    /// Sends eleven separate removals in sequence, one interop round trip each. Lists, blockquote,
    /// code block and indentation are not among them, so that block structure stays.
    /// </summary>
    private async Task CleanFormatting()
    {
        if (_jsModule == null)
        {
            return;
        }
        // Clear all common formatting
        await _jsModule.InvokeVoidAsync("applyFormat", _editorId, "bold", false);
        await _jsModule.InvokeVoidAsync("applyFormat", _editorId, "italic", false);
        await _jsModule.InvokeVoidAsync("applyFormat", _editorId, "underline", false);
        await _jsModule.InvokeVoidAsync("applyFormat", _editorId, "strike", false);
        await _jsModule.InvokeVoidAsync("applyFormat", _editorId, "script", false);
        await _jsModule.InvokeVoidAsync("applyFormat", _editorId, "color", false);
        await _jsModule.InvokeVoidAsync("applyFormat", _editorId, "background", false);
        await _jsModule.InvokeVoidAsync("applyFormat", _editorId, "font", false);
        await _jsModule.InvokeVoidAsync("applyFormat", _editorId, "size", false);
        await _jsModule.InvokeVoidAsync("applyFormat", _editorId, "header", false);
        await _jsModule.InvokeVoidAsync("applyFormat", _editorId, "align", false);
    }

    /// <summary>
    /// Undo and redo act on the editor's own history; no history is kept on the .NET side.
    /// </summary>
    private async Task OnUndo()
    {
        if (_jsModule != null) await _jsModule.InvokeVoidAsync("undo", _editorId);
    }

    private async Task OnRedo()
    {
        if (_jsModule != null) await _jsModule.InvokeVoidAsync("redo", _editorId);
    }

    /// <summary>
    /// Fullscreen is pure CSS: the evnobex-rte-fullscreen class fixes the container at 100vw by 100vh
    /// with z-index 9999. The parent is told the new state.
    /// </summary>
    private async Task ToggleFullscreen()
    {
        // The flag flips before the callback, so the parent receives the new state. The component
        // re-renders after the click handler completes.
        _isFullscreen = !_isFullscreen;
        if (FullScreenChanged.HasDelegate)
            await FullScreenChanged.InvokeAsync(_isFullscreen);
    }

    // ── AI assistant ─────────────────────────────────────────────────────
    // Default system prompt nudges the model to emit editor-ready text rather
    // than a chatty reply with surrounding commentary.
    private const string _defaultAiSystemPrompt =
        "You are a writing assistant integrated into a rich text editor. " +
        "The user will ask you to draft, rewrite, summarise, expand, or translate text. " +
        "Reply with the requested text only — no markdown fences, no preamble, no commentary. " +
        "Your reply will be inserted directly into the user's document at the cursor (replacing any selected text).";

    /// <summary>
    /// The panel is created only while this is set and is removed from the tree when it is cleared.
    /// It has an effect only when EnableAi is true.
    /// </summary>
    private bool _showAiPanel;

    private void ToggleAiPanel() => _showAiPanel = !_showAiPanel;
    /// <summary>
    /// Lets the panel close itself: it reports false through VisibleChanged, which clears the flag
    /// and removes the panel on the next render.
    /// </summary>
    private void OnAiPanelVisibleChanged(bool visible) => _showAiPanel = visible;

    /// <summary>
    /// Inserts text from the assistant through the editor. Nothing happens before init, in ReadOnly
    /// mode or for an empty reply.
    /// </summary>
    private async Task OnAiTextResponse(string text)
    {
        if (_jsModule == null || ReadOnly || string.IsNullOrEmpty(text))
        {
            return;
        }
        await _jsModule.InvokeVoidAsync("insertText", _editorId, text);
    }

    // ── Link dialog ─────────────────────────────────────────────────────
    private bool _showLinkDialog;
    /// <summary>
    /// Bound to the dialog inputs through change events, so they update when an input commits its
    /// value, not on each keystroke.
    /// </summary>
    private string? _linkUrl, _linkText;

    /// <summary>
    /// Clears both fields each time the dialog opens, so an earlier entry does not reappear.
    /// </summary>
    private void ShowLinkDialog()
    {
        _linkUrl = ""; _linkText = "";
        _showLinkDialog = true;
    }

    private void CloseLinkDialog() => _showLinkDialog = false;

    /// <summary>
    /// A null, empty or whitespace-only URL inserts nothing, and the dialog closes either way. The
    /// link text is optional and is passed even when empty.
    /// </summary>
    private async Task InsertLink()
    {
        if (_jsModule != null && !string.IsNullOrWhiteSpace(_linkUrl))
        {
            await _jsModule.InvokeVoidAsync("insertLink", _editorId, _linkUrl, _linkText);
        }
        _showLinkDialog = false;
    }

    // ── Image dialog ────────────────────────────────────────────────────
    private bool _showImageDialog;
    private string? _imageUrl;

    /// <summary>
    /// The image and video dialogs repeat the link pattern with a single URL field.
    /// </summary>
    private void ShowImageDialog() { _imageUrl = ""; _showImageDialog = true; }
    private void CloseImageDialog() => _showImageDialog = false;

    /// <summary>
    /// Same rule as InsertLink: whitespace-only URLs are skipped and the dialog always closes.
    /// </summary>
    private async Task InsertImage()
    {
        if (_jsModule != null && !string.IsNullOrWhiteSpace(_imageUrl))
        {
            await _jsModule.InvokeVoidAsync("insertImage", _editorId, _imageUrl);
        }
        _showImageDialog = false;
    }

    // ── Video dialog ────────────────────────────────────────────────────
    private bool _showVideoDialog;
    private string? _videoUrl;

    private void ShowVideoDialog() { _videoUrl = ""; _showVideoDialog = true; }
    private void CloseVideoDialog() => _showVideoDialog = false;

    private async Task InsertVideo()
    {
        if (_jsModule != null && !string.IsNullOrWhiteSpace(_videoUrl))
        {
            await _jsModule.InvokeVoidAsync("insertVideo", _editorId, _videoUrl);
        }
        _showVideoDialog = false;
    }

    // ── Export ──────────────────────────────────────────────────────────
    private bool _isExporting;
    /// <summary>
    /// Both busy flags are set and rendered before the work starts and reset in a finally block, so
    /// they clear even when a JS call throws.
    /// </summary>
    private bool _isImporting;

    /// <summary>
    /// Maps the chosen display name back to a format and produces the bytes for it. It then either
    /// hands them to the parent or downloads them in the browser.
    /// </summary>
    private async Task OnExportSelected(string? displayName)
    {
        if (_jsModule == null || string.IsNullOrEmpty(displayName))
        {
            return;
        }
        // Names outside the lookup, such as one produced by the ToString fallback in
        // _exportFormatItems, end the handler here.
        if (!_exportFormatLookup.TryGetValue(displayName, out RteExportFormat format))
        {
            return;
        }

        _isExporting = true;
        // Rendering before the first await lets the busy state show while the JS or conversion
        // work runs.
        StateHasChanged();
        try
        {
            RteExportResult result;
            switch (format)
            {
                // HtmlBlob exports the editor's HTML fragment, while HtmlPage asks the module for
                // a complete page titled "Document". Both are UTF-8 encoded and named
                // document.html.
                case RteExportFormat.HtmlBlob:
                {
                    string html = await _jsModule.InvokeAsync<string>("getHtml", _editorId);
                    result = new RteExportResult { Format = format, Data = System.Text.Encoding.UTF8.GetBytes(html), FileName = "document.html", MimeType = "text/html" };
                    break;
                }
                case RteExportFormat.HtmlPage:
                {
                    string html = await _jsModule.InvokeAsync<string>("getFullHtmlPage", _editorId, "Document", null);
                    result = new RteExportResult { Format = format, Data = System.Text.Encoding.UTF8.GetBytes(html), FileName = "document.html", MimeType = "text/html" };
                    break;
                }
                // PDF conversion runs in .NET on the fragment HTML fetched from the editor, not in
                // the browser.
                case RteExportFormat.Pdf:
                {
                    string html = await _jsModule.InvokeAsync<string>("getHtml", _editorId);
                    result = new RteExportResult { Format = format, Data = new EvnobexHtmlToPdfConverter().ConvertToBytes(html, "Document"), FileName = "document.pdf", MimeType = "application/pdf" };
                    break;
                }
                // The module builds the DOCX bytes and returns them as a byte array.
                case RteExportFormat.Docx:
                {
                    byte[] data = await _jsModule.InvokeAsync<byte[]>("exportDocxClient", _editorId, "Document");
                    result = new RteExportResult { Format = format, Data = data, FileName = "document.docx", MimeType = "application/vnd.openxmlformats-officedocument.wordprocessingml.document" };
                    break;
                }
                // An enum value with no case here returns inside the try, so the finally still
                // resets the busy flag.
                default:
                    return;
            }

            // An OnExport handler replaces the download. The parent receives the bytes, file name
            // and MIME type, and nothing is saved in the browser.
            if (OnExport.HasDelegate)
            {
                await OnExport.InvokeAsync(result);
            }
            else
            {
                await _jsModule.InvokeVoidAsync("downloadBlob", result.Data, result.FileName, result.MimeType);
            }
        }
        finally
        {
            _isExporting = false;
            StateHasChanged();
        }
    }

    // ── Import ──────────────────────────────────────────────────────────
    private InputFile? _importFileInput;

    /// <summary>
    /// The file input is rendered hidden, so the Import button asks the module to click it, passing
    /// the editor id.
    /// </summary>
    private async Task TriggerImport()
    {
        if (_jsModule != null)
        {
            await _jsModule.InvokeVoidAsync("clickFileInput", _editorId);
        }
    }

    /// <summary>
    /// Runs when the hidden InputFile reports a selection and reads the single file given by
    /// e.File.
    /// </summary>
    private async Task HandleFileImport(InputFileChangeEventArgs e)
    {
        if (_jsModule == null)
        {
            return;
        }
        var file = e.File;
        if (file == null)
        {
            return;
        }

        _isImporting = true;
        StateHasChanged();
        try
        {
            // The read limit is 50 * 1024 * 1024 = 52,428,800 bytes. A larger file makes the
            // stream read throw, and the finally still clears the busy flag.
            await using var stream = file.OpenReadStream(maxAllowedSize: 50 * 1024 * 1024);
            using var ms = new MemoryStream();
            await stream.CopyToAsync(ms);
            var bytes = ms.ToArray();

            // The route depends on the file name only. Names ending in .docx, in any letter case,
            // go to the module as base64; every other file is decoded as UTF-8 and loaded as HTML,
            // replacing the editor content.
            if (file.Name.EndsWith(".docx", StringComparison.OrdinalIgnoreCase))
            {
                // Base64 carries the bytes across interop as a string about four thirds the file's
                // size, so a 3 MB document crosses as roughly 4 MB.
                string base64 = Convert.ToBase64String(bytes);
                await _jsModule.InvokeVoidAsync("importDocx", _editorId, base64);
            }
            else
            {
                string html = System.Text.Encoding.UTF8.GetString(bytes);
                await _jsModule.InvokeVoidAsync("setContent", _editorId, html);
            }
        }
        finally
        {
            _isImporting = false;
            StateHasChanged();
        }
    }

    // ── Language switcher state ──────────────────────────────────────────
    private string? _activeLanguageInternal;
    // Internal content store: language code → HTML content
    private readonly Dictionary<string, string> _languageStore = new();

    // ── LLM translation state ───────────────────────────────────────────
    private bool _isTranslating;
    /// <summary>
    /// Copied from PercentComplete on each progress report and shown with no decimals.
    /// </summary>
    private float _translationProgress;
    /// <summary>
    /// Holds the display name, not the code, because it is shown in the progress text.
    /// </summary>
    private string? _translationTarget;

    // Display names of the available languages, shown in the language dropdown
    private readonly List<string> _languageDisplayNames = [];

    /// <summary>
    /// Known codes get a name in their own language, and any other code is shown upper-cased, so
    /// "pt" appears as "PT". These names are also how dropdown choices are mapped back to codes, so
    /// if two codes share a name, the first in AvailableLanguages wins.
    /// </summary>
    private static string GetLanguageDisplayName(string code) => code switch
    {
        "en" => "English",
        "nb" => "Norsk",
        "de" => "Deutsch",
        "fr" => "Français",
        "es" => "Español",
        "sv" => "Svenska",
        "zh" => "中文",
        _ => code.ToUpperInvariant()
    };

    /// <summary>
    /// OnInitialized is the only caller, so the language dropdown items reflect AvailableLanguages
    /// as it was at first initialization.
    /// </summary>
    private void InitLanguageDisplayNames()
    {
        _languageDisplayNames.Clear();
        _languageDisplayNames.AddRange(AvailableLanguages!.Select(GetLanguageDisplayName));
    }

    private string GetCurrentLanguageDisplay()
    {
        return GetLanguageDisplayName(_activeLanguageInternal!);
    }

    /// <summary>
    /// Choosing the language that is already active returns early, so no save and reload takes
    /// place.
    /// </summary>
    private async Task OnLanguageSelected(string? displayName)
    {
        string? code = AvailableLanguages!.FirstOrDefault(c => GetLanguageDisplayName(c) == displayName);
        if (code == null || code == _activeLanguageInternal)
        {
            return;
        }
        await SwitchLanguageAsync(code);
    }

    /// <summary>
    /// Order matters here. The editor HTML is filed under the old active language before the active
    /// language changes, and only then is the target's HTML loaded; in the opposite order the old
    /// text would be stored under the target language.
    /// </summary>
    private async Task SwitchLanguageAsync(string targetLang)
    {
        if (_jsModule == null)
        {
            return;
        }

        // Save current content
        {
            string currentHtml = await _jsModule.InvokeAsync<string>("getHtml", _editorId);
            // _activeLanguageInternal must be non-null here. It is seeded from ActiveLanguage, or the
            // first available language, in OnInitialized.
            _languageStore[_activeLanguageInternal!] = currentHtml;
        }

        _activeLanguageInternal = targetLang;
        // ActiveLanguage is updated locally as well, so the parameter holds the new code even
        // before the parent re-renders.
        ActiveLanguage = targetLang;

        // Load new content
        string content = _languageStore.GetValueOrDefault(targetLang, "");
        // A language that was never stored or translated opens as an empty document.
        await _jsModule.InvokeVoidAsync("setContent", _editorId, content);

        if (ActiveLanguageChanged.HasDelegate)
            await ActiveLanguageChanged.InvokeAsync(targetLang);

        // The parent gets a copy of the store, so changes it makes to that dictionary do not reach
        // this component.
        if (LanguageContentChanged.HasDelegate)
            await LanguageContentChanged.InvokeAsync(new Dictionary<string, string>(_languageStore));

        StateHasChanged();
    }

    // ── LLM translation ─────────────────────────────────────────────────
    private async Task TranslateToLanguage(string targetDisplayName)
    {
        // Translates the editor's current HTML into the chosen language and stores the result
        // under that language's code. It does nothing when the name maps to no code, when no
        // LlmConfig is set, or before init.
        string? targetLang = AvailableLanguages!.FirstOrDefault(c => GetLanguageDisplayName(c) == targetDisplayName);
        if (targetLang == null || LlmConfig == null || _jsModule == null)
        {
            return;
        }

        // State is set and rendered before the request. This hides the translate dropdown and
        // shows the progress text until the finally block clears it.
        _isTranslating = true;
        _translationTarget = targetDisplayName;
        _translationProgress = 0;
        StateHasChanged();

        try
        {
            string sourceHtml = await _jsModule.InvokeAsync<string>("getHtml", _editorId);

            var translator = new EvnobexLlmTranslator();
            // Progress<T> captures the synchronization context when constructed and posts reports
            // back to it. Each report updates the percentage, forwards chunk counts to the parent
            // without awaiting, and queues a re-render.
            var progress = new Progress<LlmTranslationProgress>(p =>
            {
                _translationProgress = p.PercentComplete;
                if (OnTranslationProgress.HasDelegate)
                    _ = OnTranslationProgress.InvokeAsync(new RteTranslationProgress { TotalChunks = p.TotalChunks, CompletedChunks = p.CompletedChunks, TargetLanguage = targetLang });
                _ = InvokeAsync(StateHasChanged);
            });

            // The source is whatever the editor shows now, not the stored copy of the active
            // language. Translator exceptions propagate after the finally block resets the busy
            // flag.
            string translatedHtml = await translator.TranslateHtmlAsync(
                sourceHtml, targetLang,
                LlmConfig.ApiKey, LlmConfig.EndpointUrl, LlmConfig.ModelName,
                LlmConfig.SystemPrompt, progress);

            // An existing entry for the target language is overwritten.
            _languageStore[targetLang] = translatedHtml;

            // In OneShot mode the editor then switches to the translation. SwitchLanguageAsync
            // saves the source first and also raises LanguageContentChanged, so the parent is
            // notified twice. In other modes the editor keeps the source and the translation waits
            // in the store.
            if (LanguageMode == RteLanguageMode.OneShot)
            {
                // Switch editor to translated content; the source is saved under its language and the parent is told.
                await SwitchLanguageAsync(targetLang);
            }

            if (LanguageContentChanged.HasDelegate)
                await LanguageContentChanged.InvokeAsync(new Dictionary<string, string>(_languageStore));
        }
        finally
        {
            _isTranslating = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Returns an empty string before the module has loaded, which a caller cannot tell apart from
    /// an empty document.
    /// </summary>
    public async Task<string> GetHtmlAsync()
    {
        if (_jsModule == null)
        {
            return "";
        }
        return await _jsModule.InvokeAsync<string>("getHtml", _editorId);
    }

    /// <summary>
    /// Replaces the editor content without touching the language store; a later switch away saves
    /// this content under the active language.
    /// </summary>
    public async Task SetContentAsync(string html)
    {
        if (_jsModule == null)
        {
            return;
        }
        await _jsModule.InvokeVoidAsync("setContent", _editorId, html);
    }

    public async Task FocusAsync()
    {
        if (_jsModule != null)
        {
            await _jsModule.InvokeVoidAsync("focus", _editorId);
        }
    }

    /// <summary>
    /// The title defaults to "Document", the same title the HtmlPage export uses.
    /// </summary>
    public async Task<string> GetFullHtmlPageAsync(string? title = null)
    {
        if (_jsModule == null)
        {
            return "";
        }
        return await _jsModule.InvokeAsync<string>("getFullHtmlPage", _editorId, title ?? "Document", null);
    }

    /// <summary>Get all stored language content.</summary>
    public async Task<Dictionary<string, string>> GetAllLanguageContentAsync()
    {
        // Save current editor content first, when there is a language to file it under
        if (_jsModule != null && _activeLanguageInternal != null)
        {
            string currentHtml = await _jsModule.InvokeAsync<string>("getHtml", _editorId);
            _languageStore[_activeLanguageInternal!] = currentHtml;
        }
        // Returns a copy, so the caller cannot change the internal store through it.
        return new Dictionary<string, string>(_languageStore);
    }

    /// <summary>Programmatically switch the active language and show its content.</summary>
    public async Task SetActiveLanguageAsync(string languageCode)
    {
        // Codes not in AvailableLanguages are ignored. Unlike the dropdown path, the active
        // language is not excluded, so passing it saves and reloads the current content.
        if (AvailableLanguages!.Contains(languageCode))
        {
            await SwitchLanguageAsync(languageCode);
        }
    }

    /// <summary>Programmatically set/store content for a specific language without switching.</summary>
    public void SetLanguageContent(string languageCode, string html)
    {
        // Does not update the editor. If languageCode is the active language, the editor still
        // shows its old text, and the next save from the editor (a switch or
        // GetAllLanguageContentAsync) overwrites this entry.
        _languageStore[languageCode] = html;
    }

    // ── Rendering ───────────────────────────────────────────────────────
    private const string _separatorMarkup = "<span class=\"evnobex-rte-sep\"></span>";

    /// <summary>
    /// Inline SVG markup for the toolbar buttons, inserted unescaped by RenderButton. The strokes
    /// use currentColor, so each icon follows its button's text color, which the .active rule turns
    /// white.
    /// </summary>
    private const string _iconUndo = "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M3 7v6h6\"></path><path d=\"M21 17a9 9 0 00-9-9 9 9 0 00-6.69 3L3 13\"></path></svg>";
    private const string _iconRedo = "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M21 7v6h-6\"></path><path d=\"M3 17a9 9 0 019-9 9 9 0 016.69 3L21 13\"></path></svg>";
    private const string _iconBlockquote = "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><path d=\"M3 21c3 0 7-1 7-8V5c0-1.25-.756-2.017-2-2H4c-1.25 0-2 .75-2 1.972V11c0 1.25.75 2 2 2 1 0 1 0 1 1v1c0 1-1 2-2 2s-1 .008-1 1.031V21z\"></path><path d=\"M15 21c3 0 7-1 7-8V5c0-1.25-.757-2.017-2-2h-4c-1.25 0-2 .75-2 1.972V11c0 1.25.75 2 2 2h.75c0 2.25.25 4-2.75 4v3c0 1 0 1 1 1z\"></path></svg>";
    private const string _iconCodeBlock = "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><polyline points=\"16 18 22 12 16 6\"></polyline><polyline points=\"8 6 2 12 8 18\"></polyline></svg>";
    private const string _iconOrderedList = "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><line x1=\"10\" y1=\"6\" x2=\"21\" y2=\"6\"></line><line x1=\"10\" y1=\"12\" x2=\"21\" y2=\"12\"></line><line x1=\"10\" y1=\"18\" x2=\"21\" y2=\"18\"></line><path d=\"M4 6h1v4\"></path><path d=\"M4 10h2\"></path><path d=\"M6 18H4c0-1 2-2 2-3s-1-1.5-2-1\"></path></svg>";
    private const string _iconBulletList = "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><line x1=\"9\" y1=\"6\" x2=\"20\" y2=\"6\"></line><line x1=\"9\" y1=\"12\" x2=\"20\" y2=\"12\"></line><line x1=\"9\" y1=\"18\" x2=\"20\" y2=\"18\"></line><circle cx=\"4\" cy=\"6\" r=\"1.5\" fill=\"currentColor\"></circle><circle cx=\"4\" cy=\"12\" r=\"1.5\" fill=\"currentColor\"></circle><circle cx=\"4\" cy=\"18\" r=\"1.5\" fill=\"currentColor\"></circle></svg>";
    private const string _iconCheckList = "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><rect x=\"3\" y=\"5\" width=\"6\" height=\"6\" rx=\"1\"></rect><path d=\"M5 8l1.5 1.5L9 7\"></path><line x1=\"13\" y1=\"8\" x2=\"21\" y2=\"8\"></line><rect x=\"3\" y=\"14\" width=\"6\" height=\"6\" rx=\"1\"></rect><line x1=\"13\" y1=\"17\" x2=\"21\" y2=\"17\"></line></svg>";
    private const string _iconIndent = "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><line x1=\"3\" y1=\"4\" x2=\"21\" y2=\"4\"></line><line x1=\"3\" y1=\"20\" x2=\"21\" y2=\"20\"></line><line x1=\"11\" y1=\"9\" x2=\"21\" y2=\"9\"></line><line x1=\"11\" y1=\"15\" x2=\"21\" y2=\"15\"></line><polyline points=\"4 9 8 12 4 15\"></polyline></svg>";
    private const string _iconOutdent = "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><line x1=\"3\" y1=\"4\" x2=\"21\" y2=\"4\"></line><line x1=\"3\" y1=\"20\" x2=\"21\" y2=\"20\"></line><line x1=\"11\" y1=\"9\" x2=\"21\" y2=\"9\"></line><line x1=\"11\" y1=\"15\" x2=\"21\" y2=\"15\"></line><polyline points=\"8 9 4 12 8 15\"></polyline></svg>";
    private const string _iconAlignLeft = "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><line x1=\"3\" y1=\"6\" x2=\"21\" y2=\"6\"></line><line x1=\"3\" y1=\"12\" x2=\"15\" y2=\"12\"></line><line x1=\"3\" y1=\"18\" x2=\"18\" y2=\"18\"></line></svg>";
    private const string _iconAlignCenter = "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><line x1=\"3\" y1=\"6\" x2=\"21\" y2=\"6\"></line><line x1=\"6\" y1=\"12\" x2=\"18\" y2=\"12\"></line><line x1=\"4\" y1=\"18\" x2=\"20\" y2=\"18\"></line></svg>";
    private const string _iconAlignRight = "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><line x1=\"3\" y1=\"6\" x2=\"21\" y2=\"6\"></line><line x1=\"9\" y1=\"12\" x2=\"21\" y2=\"12\"></line><line x1=\"6\" y1=\"18\" x2=\"21\" y2=\"18\"></line></svg>";
    private const string _iconAlignJustify = "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><line x1=\"3\" y1=\"6\" x2=\"21\" y2=\"6\"></line><line x1=\"3\" y1=\"12\" x2=\"21\" y2=\"12\"></line><line x1=\"3\" y1=\"18\" x2=\"21\" y2=\"18\"></line></svg>";
    private const string _iconLink = "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M10 13a5 5 0 007.54.54l3-3a5 5 0 00-7.07-7.07l-1.72 1.71\"></path><path d=\"M14 11a5 5 0 00-7.54-.54l-3 3a5 5 0 007.07 7.07l1.71-1.71\"></path></svg>";
    private const string _iconImage = "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><rect x=\"3\" y=\"3\" width=\"18\" height=\"18\" rx=\"2\"></rect><circle cx=\"8.5\" cy=\"8.5\" r=\"1.5\"></circle><path d=\"M21 15l-5-5L5 21\"></path></svg>";
    private const string _iconVideo = "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><rect x=\"2\" y=\"4\" width=\"20\" height=\"16\" rx=\"2\"></rect><polygon points=\"10 9 16 12 10 15\" fill=\"currentColor\"></polygon></svg>";
    private const string _iconCleanFormat = "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M4 7V4h16v3\"></path><path d=\"M9 20h6\"></path><path d=\"M12 4v16\"></path><line x1=\"3\" y1=\"21\" x2=\"21\" y2=\"3\"></line></svg>";
    private const string _iconImport = "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M21 15v4a2 2 0 01-2 2H5a2 2 0 01-2-2v-4\"></path><polyline points=\"7 10 12 15 17 10\"></polyline><line x1=\"12\" y1=\"15\" x2=\"12\" y2=\"3\"></line></svg>";
    private const string _iconAi = "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M12 3l1.9 4.6L18.5 9.5l-4.6 1.9L12 16l-1.9-4.6L5.5 9.5l4.6-1.9z\"></path>\n                            <path d=\"M19 14l.9 2.1L22 17l-2.1.9L19 20l-.9-2.1L16 17l2.1-.9z\"></path></svg>";
    private const string _iconExitFullscreen = "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M8 3v3a2 2 0 01-2 2H3\"></path><path d=\"M21 8h-3a2 2 0 01-2-2V3\"></path><path d=\"M3 16h3a2 2 0 012 2v3\"></path><path d=\"M16 21v-3a2 2 0 012-2h3\"></path></svg>";
    private const string _iconFullscreen = "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M8 3H5a2 2 0 00-2 2v3\"></path><path d=\"M21 8V5a2 2 0 00-2-2h-3\"></path><path d=\"M3 16v3a2 2 0 002 2h3\"></path><path d=\"M16 21h3a2 2 0 002-2v-3\"></path></svg>";

    /// <summary>
    /// Builds the outer container, the toolbar in Widget mode, any open dialog, the body row with
    /// the editor mount div and the AI panel, and then the style block. The mount div has to exist
    /// before OnAfterRenderAsync runs init against its id.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // With CssClass null, fullscreen off and Widget mode, this gives "evnobex-rte
        // evnobex-rte-widget"; the browser ignores the extra spaces.
        builder.AddAttribute(1, "class", $"evnobex-rte {CssClass} {(_isFullscreen ? "evnobex-rte-fullscreen" : "")} {(Mode == RteMode.InPlace ? "evnobex-rte-inplace" : "evnobex-rte-widget")}");
        // Width, Height and Style are inserted as raw CSS text.
        builder.AddAttribute(2, "style", $"width:{Width}; height:{Height}; {Style}");

        // There is no toolbar in InPlace mode or when ReadOnly, and a later change to ReadOnly
        // re-renders and adds or removes it. The region resets sequence numbering, so
        // RenderToolbar can start its own numbers at 0.
        if (Mode == RteMode.Widget && !ReadOnly)
        {
            builder.OpenRegion(3);
            RenderToolbar(builder);
            builder.CloseRegion();
        }

        // Each dialog has its own flag and its own region sequence, so their render subtrees stay
        // separate in the diff.
        if (_showLinkDialog)
        {
            RenderDialog(builder, 4, L("RTE_InsertLink", "Insert Link"), CloseLinkDialog, InsertLink, fields =>
            {
                RenderLabel(fields, 0, L("RTE_LinkUrl", "URL"));
                // The setter lambdas write straight into the fields that InsertLink reads.
                RenderInput(fields, 1, "url", "https://", _linkUrl, v => _linkUrl = v);
                RenderLabel(fields, 2, L("RTE_LinkText", "Text (optional)"));
                RenderInput(fields, 3, "text", null, _linkText, v => _linkText = v);
            });
        }

        if (_showImageDialog)
        {
            RenderDialog(builder, 5, L("RTE_InsertImage", "Insert Image"), CloseImageDialog, InsertImage, fields =>
            {
                RenderLabel(fields, 0, L("RTE_ImageUrl", "Image URL"));
                RenderInput(fields, 1, "url", "https://", _imageUrl, v => _imageUrl = v);
            });
        }

        if (_showVideoDialog)
        {
            RenderDialog(builder, 6, L("RTE_InsertVideo", "Insert Video"), CloseVideoDialog, InsertVideo, fields =>
            {
                RenderLabel(fields, 0, L("RTE_VideoUrl", "Video URL"));
                RenderInput(fields, 1, "url", "https://youtube.com/...", _videoUrl, v => _videoUrl = v);
            });
        }

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "evnobex-rte-body");
        builder.OpenElement(9, "div");
        // Mount point for the editor; its id is the one passed to every module call. It has no
        // children in the render tree, so re-renders leave alone the content the module builds
        // inside it.
        builder.AddAttribute(10, "id", _editorId);
        builder.AddAttribute(11, "class", "evnobex-rte-editor");
        builder.CloseElement();

        // The panel exists only while open. Removing it from the tree disposes it together with
        // any state it holds.
        if (EnableAi && _showAiPanel)
        {
            builder.OpenComponent<EvnobexAiChatPanel>(12);
            // Visible is always true here, because visibility is handled by including or leaving
            // out the component.
            builder.AddComponentParameter(13, "Visible", true);
            builder.AddComponentParameter(14, "EnabledCapabilities", AiCapabilities.Text);
            // A null AiSystemPrompt falls back to the built-in prompt, which asks for insertable
            // text only.
            builder.AddComponentParameter(15, "SystemPrompt", AiSystemPrompt ?? _defaultAiSystemPrompt);
            builder.AddComponentParameter(16, "PanelTitle", AiPanelTitle ?? L("RTE_AiAssistant", "AI assistant"));
            builder.AddComponentParameter(17, "ComposerPlaceholder", L("RTE_AiPromptPlaceholder", "Ask the AI to write or rewrite text…"));
            // Replies go to OnAiTextResponse, which inserts them into the editor.
            builder.AddComponentParameter(18, "OnTextResponse", EventCallback.Factory.Create<string>(this, OnAiTextResponse));
            builder.AddComponentParameter(19, "VisibleChanged", EventCallback.Factory.Create<bool>(this, OnAiPanelVisibleChanged));
            builder.AddComponentParameter(20, "PanelClass", "evnobex-rte-ai-panel");
            builder.CloseComponent();
        }

        builder.CloseElement();
        builder.CloseElement();

        // The style block is emitted on every render, after the container and as its sibling in
        // this component's output.
        builder.AddMarkupContent(21, _styles);
    }

    /// <summary>
    /// Each group is guarded by HasGroup and uses a fixed range of sequence numbers, so enabling or
    /// disabling a group does not disturb the numbering of the others.
    /// </summary>
    private void RenderToolbar(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "evnobex-rte-toolbar");

        if (HasGroup(RteToolbarGroup.UndoRedo))
        {
            b.OpenElement(2, "div");
            b.AddAttribute(3, "class", "evnobex-rte-toolbar-group");
            RenderButton(b, 4, "evnobex-rte-btn", OnClick(OnUndo), L("RTE_UndoAction", "Undo"), _iconUndo);
            RenderButton(b, 5, "evnobex-rte-btn", OnClick(OnRedo), L("RTE_RedoAction", "Redo"), _iconRedo);
            b.CloseElement();
            b.AddMarkupContent(6, _separatorMarkup);
        }

        if (HasGroup(RteToolbarGroup.TextFormat))
        {
            b.OpenElement(7, "div");
            b.AddAttribute(8, "class", "evnobex-rte-toolbar-group");
            // Bold, italic, underline and strike leave the flipping to the module; their active
            // class comes from the last selection report.
            RenderButton(b, 9, "evnobex-rte-btn " + ActiveClass(_isBold), OnClick(() => ToggleFormat("bold")), L("RTE_Bold", "Bold"), "<strong>B</strong>");
            RenderButton(b, 10, "evnobex-rte-btn " + ActiveClass(_isItalic), OnClick(() => ToggleFormat("italic")), L("RTE_Italic", "Italic"), "<em>I</em>");
            RenderButton(b, 11, "evnobex-rte-btn " + ActiveClass(_isUnderline), OnClick(() => ToggleFormat("underline")), L("RTE_Underline", "Underline"), "<u>U</u>");
            RenderButton(b, 12, "evnobex-rte-btn " + ActiveClass(_isStrike), OnClick(() => ToggleFormat("strike")), L("RTE_Strikethrough", "Strikethrough"), "<s>S</s>");
            RenderButton(b, 13, "evnobex-rte-btn " + ActiveClass(_isSubscript), OnClick(ToggleSubscript), L("RTE_Subscript", "Subscript"), "<span>x<sub>₂</sub></span>");
            RenderButton(b, 14, "evnobex-rte-btn " + ActiveClass(_isSuperscript), OnClick(ToggleSuperscript), L("RTE_Superscript", "Superscript"), "<span>x<sup>²</sup></span>");
            b.CloseElement();
            b.AddMarkupContent(15, _separatorMarkup);
        }

        if (HasGroup(RteToolbarGroup.BlockFormat))
        {
            b.OpenElement(16, "div");
            b.AddAttribute(17, "class", "evnobex-rte-toolbar-group");
            b.OpenComponent<EvnobexDropdown>(18);
            // Receives the display name from the last selection report, or an empty string when no
            // heading matched, with the localized Normal as placeholder.
            b.AddComponentParameter(19, "Value", _currentBlockFormat);
            b.AddComponentParameter(20, "ValueChanged", EventCallback.Factory.Create<string>(this, OnBlockFormatDropdown));
            b.AddComponentParameter(21, "Items", _blockFormatItems);
            b.AddComponentParameter(22, "Placeholder", L("RTE_Normal", "Normal"));
            b.AddComponentParameter(23, "Width", "130px");
            b.AddComponentParameter(24, "CssClass", "evnobex-rte-dropdown");
            b.CloseComponent();
            RenderButton(b, 25, "evnobex-rte-btn " + ActiveClass(_isBlockquote), OnClick(() => ToggleFormat("blockquote")), L("RTE_Blockquote", "Blockquote"), _iconBlockquote);
            RenderButton(b, 26, "evnobex-rte-btn " + ActiveClass(_isCodeBlock), OnClick(() => ToggleFormat("code-block")), L("RTE_CodeBlock", "Code Block"), _iconCodeBlock);
            b.CloseElement();
            b.AddMarkupContent(27, _separatorMarkup);
        }

        if (HasGroup(RteToolbarGroup.Lists))
        {
            b.OpenElement(28, "div");
            b.AddAttribute(29, "class", "evnobex-rte-toolbar-group");
            RenderButton(b, 30, "evnobex-rte-btn " + ActiveClass(_isOrderedList), OnClick(ToggleOrderedList), L("RTE_OrderedList", "Ordered List"), _iconOrderedList);
            RenderButton(b, 31, "evnobex-rte-btn " + ActiveClass(_isBulletList), OnClick(ToggleBulletList), L("RTE_UnorderedList", "Bullet List"), _iconBulletList);
            RenderButton(b, 32, "evnobex-rte-btn " + ActiveClass(_isCheckList), OnClick(ToggleCheckList), L("RTE_Checklist", "Checklist"), _iconCheckList);
            b.CloseElement();
            b.AddMarkupContent(33, _separatorMarkup);
        }

        if (HasGroup(RteToolbarGroup.Indentation))
        {
            b.OpenElement(34, "div");
            b.AddAttribute(35, "class", "evnobex-rte-toolbar-group");
            RenderButton(b, 36, "evnobex-rte-btn", OnClick(IndentMore), L("RTE_Indent", "Indent"), _iconIndent);
            RenderButton(b, 37, "evnobex-rte-btn", OnClick(IndentLess), L("RTE_Outdent", "Outdent"), _iconOutdent);
            b.CloseElement();
            b.AddMarkupContent(38, _separatorMarkup);
        }

        if (HasGroup(RteToolbarGroup.FontFamily))
        {
            b.OpenElement(39, "div");
            b.AddAttribute(40, "class", "evnobex-rte-toolbar-group");
            b.OpenComponent<EvnobexDropdown>(41);
            b.AddComponentParameter(42, "Value", _currentFont);
            b.AddComponentParameter(43, "ValueChanged", EventCallback.Factory.Create<string>(this, OnFontFamilyDropdown));
            b.AddComponentParameter(44, "Items", _fontFamilyItems);
            b.AddComponentParameter(45, "Placeholder", L("RTE_FontFamily", "Font"));
            // Filterable is set only for the font dropdown, the one with eleven items.
            b.AddComponentParameter(46, "Filterable", true);
            b.AddComponentParameter(47, "Width", "130px");
            b.AddComponentParameter(48, "CssClass", "evnobex-rte-dropdown");
            b.CloseComponent();
            b.CloseElement();
        }

        if (HasGroup(RteToolbarGroup.FontSize))
        {
            b.OpenElement(49, "div");
            b.AddAttribute(50, "class", "evnobex-rte-toolbar-group");
            b.OpenComponent<EvnobexDropdown>(51);
            b.AddComponentParameter(52, "Value", _currentSize);
            b.AddComponentParameter(53, "ValueChanged", EventCallback.Factory.Create<string>(this, OnFontSizeDropdown));
            b.AddComponentParameter(54, "Items", _fontSizeItems);
            b.AddComponentParameter(55, "Placeholder", L("RTE_FontSize", "Size"));
            b.AddComponentParameter(56, "Width", "90px");
            b.AddComponentParameter(57, "CssClass", "evnobex-rte-dropdown");
            b.CloseComponent();
            b.CloseElement();
            b.AddMarkupContent(58, _separatorMarkup);
        }

        if (HasGroup(RteToolbarGroup.TextColor))
        {
            b.OpenElement(59, "div");
            b.AddAttribute(60, "class", "evnobex-rte-toolbar-group evnobex-rte-color-group");
            // Two selectors, the first for text color and the second for background. Each receives
            // the last color from either a selection report or its own pick.
            b.OpenComponent<EvnobexColorSelector>(61);
            b.AddComponentParameter(62, "Value", _textColor);
            b.AddComponentParameter(63, "ValueChanged", EventCallback.Factory.Create<string>(this, OnTextColorPicked));
            b.AddComponentParameter(64, "Size", EvnobexComponentSize.Small);
            b.AddComponentParameter(65, "ShowAlpha", false);
            b.AddComponentParameter(66, "ShowEyeDropper", true);
            b.AddComponentParameter(67, "CssClass", "evnobex-rte-color-picker");
            b.CloseComponent();
            b.OpenComponent<EvnobexColorSelector>(68);
            b.AddComponentParameter(69, "Value", _bgColor);
            b.AddComponentParameter(70, "ValueChanged", EventCallback.Factory.Create<string>(this, OnBgColorPicked));
            b.AddComponentParameter(71, "Size", EvnobexComponentSize.Small);
            b.AddComponentParameter(72, "ShowAlpha", false);
            b.AddComponentParameter(73, "ShowEyeDropper", true);
            b.AddComponentParameter(74, "CssClass", "evnobex-rte-color-picker");
            b.CloseComponent();
            b.CloseElement();
            b.AddMarkupContent(75, _separatorMarkup);
        }

        if (HasGroup(RteToolbarGroup.Alignment))
        {
            b.OpenElement(76, "div");
            b.AddAttribute(77, "class", "evnobex-rte-toolbar-group");
            // Left counts as active only when _currentAlign is exactly "", which a selection
            // report produces for text with no align. Before the first report the field is null,
            // and no alignment button is active.
            RenderButton(b, 78, "evnobex-rte-btn " + (_currentAlign == "" ? "active" : ""), OnClick(() => SetAlign("")), L("RTE_AlignLeft", "Left"), _iconAlignLeft);
            RenderButton(b, 79, "evnobex-rte-btn " + (_currentAlign == "center" ? "active" : ""), OnClick(() => SetAlign("center")), L("RTE_AlignCenter", "Center"), _iconAlignCenter);
            RenderButton(b, 80, "evnobex-rte-btn " + (_currentAlign == "right" ? "active" : ""), OnClick(() => SetAlign("right")), L("RTE_AlignRight", "Right"), _iconAlignRight);
            RenderButton(b, 81, "evnobex-rte-btn " + (_currentAlign == "justify" ? "active" : ""), OnClick(() => SetAlign("justify")), L("RTE_AlignJustify", "Justify"), _iconAlignJustify);
            b.CloseElement();
            b.AddMarkupContent(82, _separatorMarkup);
        }

        if (HasGroup(RteToolbarGroup.Media))
        {
            b.OpenElement(83, "div");
            b.AddAttribute(84, "class", "evnobex-rte-toolbar-group");
            RenderButton(b, 85, "evnobex-rte-btn", OnClick(ShowLinkDialog), L("RTE_InsertLink", "Insert Link"), _iconLink);
            RenderButton(b, 86, "evnobex-rte-btn", OnClick(ShowImageDialog), L("RTE_InsertImage", "Insert Image"), _iconImage);
            RenderButton(b, 87, "evnobex-rte-btn", OnClick(ShowVideoDialog), L("RTE_InsertVideo", "Insert Video"), _iconVideo);
            b.CloseElement();
            b.AddMarkupContent(88, _separatorMarkup);
        }

        if (HasGroup(RteToolbarGroup.CleanFormat))
        {
            b.OpenElement(89, "div");
            b.AddAttribute(90, "class", "evnobex-rte-toolbar-group");
            RenderButton(b, 91, "evnobex-rte-btn", OnClick(CleanFormatting), L("RTE_CleanFormat", "Clear Formatting"), _iconCleanFormat);
            b.CloseElement();
            b.AddMarkupContent(92, _separatorMarkup);
        }

        if (HasGroup(RteToolbarGroup.Export))
        {
            b.OpenElement(93, "div");
            b.AddAttribute(94, "class", "evnobex-rte-toolbar-group");
            b.OpenComponent<EvnobexDropdown>(95);
            // An empty string is passed as Value on every render, and the component keeps no
            // chosen export format of its own.
            b.AddComponentParameter(96, "Value", "");
            b.AddComponentParameter(97, "ValueChanged", EventCallback.Factory.Create<string>(this, OnExportSelected));
            b.AddComponentParameter(98, "Items", _exportFormatItems);
            b.AddComponentParameter(99, "Placeholder", L("RTE_Export", "Export"));
            b.AddComponentParameter(100, "Width", "110px");
            b.AddComponentParameter(101, "CssClass", "evnobex-rte-dropdown");
            b.CloseComponent();
            b.CloseElement();
        }

        // Import needs both the toolbar flag and EnableImport.
        if (HasGroup(RteToolbarGroup.Import) && EnableImport)
        {
            b.OpenElement(102, "div");
            b.AddAttribute(103, "class", "evnobex-rte-toolbar-group");
            RenderButton(b, 104, "evnobex-rte-btn", OnClick(TriggerImport), L("RTE_Import", "Import"), _iconImport);
            b.OpenComponent<InputFile>(105);
            b.AddComponentParameter(106, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, HandleFileImport));
            // The accept list only filters the browser's file picker; HandleFileImport still
            // routes each file by its name.
            b.AddComponentParameter(107, "accept", ".docx,.html,.htm");
            b.AddComponentParameter(108, "style", "display:none");
            b.AddComponentReferenceCapture(109, r => _importFileInput = (InputFile)r);
            b.CloseComponent();
            b.CloseElement();
            b.AddMarkupContent(110, _separatorMarkup);
        }

        // The language group appears only with a language mode other than None and at least two
        // languages. The null-forgiving operator relies on AvailableLanguages being non-null, as
        // its default empty list is.
        if (LanguageMode != RteLanguageMode.None && AvailableLanguages!.Count > 1)
        {
            b.AddMarkupContent(111, _separatorMarkup);
            b.OpenElement(112, "div");
            b.AddAttribute(113, "class", "evnobex-rte-toolbar-group");
            b.OpenComponent<EvnobexDropdown>(114);
            b.AddComponentParameter(115, "Items", _languageDisplayNames);
            b.AddComponentParameter(116, "Value", GetCurrentLanguageDisplay());
            b.AddComponentParameter(117, "ValueChanged", EventCallback.Factory.Create<string>(this, OnLanguageSelected));
            b.AddComponentParameter(118, "Width", "120px");
            b.AddComponentParameter(119, "Placeholder", L("RTE_Language", "Language"));
            b.CloseComponent();

            if (LlmConfig != null && !_isTranslating)
            {
                b.OpenComponent<EvnobexDropdown>(120);
                // The translate targets leave out the active language and are rebuilt on each
                // render, so after a switch the new active language drops out of the list.
                b.AddComponentParameter(121, "Items", AvailableLanguages.Where(l => l != _activeLanguageInternal).Select(GetLanguageDisplayName).ToList());
                b.AddComponentParameter(122, "ValueChanged", EventCallback.Factory.Create<string>(this, TranslateToLanguage));
                b.AddComponentParameter(123, "Width", "140px");
                b.AddComponentParameter(124, "Placeholder", L("RTE_TranslateTo", "Translate to..."));
                b.CloseComponent();
            }

            // While a translation runs, the translate dropdown is replaced by text such as
            // "Translating Deutsch 43%"; F0 rounds the float, so 42.6 shows as 43.
            if (_isTranslating)
            {
                b.OpenElement(125, "span");
                b.AddAttribute(126, "class", "evnobex-rte-translating");
                b.AddContent(127, L("RTE_Translating", "Translating"));
                b.AddContent(128, " ");
                b.AddContent(129, _translationTarget);
                b.AddContent(130, " ");
                b.AddContent(131, $"{_translationProgress:F0}%");
                b.CloseElement();
            }

            b.CloseElement();
        }

        if (EnableAi)
        {
            b.OpenElement(132, "div");
            // The AI group takes the push-right class when shown, and otherwise the fullscreen
            // group takes it. The right-aligned buttons therefore start at whichever of the two
            // comes first.
            b.AddAttribute(133, "class", "evnobex-rte-toolbar-group evnobex-rte-toolbar-push-right");
            RenderButton(b, 134, "evnobex-rte-btn " + (_showAiPanel ? "active" : ""), OnClick(ToggleAiPanel), L("RTE_AiAssistant", "AI assistant"), _iconAi);
            b.CloseElement();
        }

        if (HasGroup(RteToolbarGroup.Fullscreen))
        {
            b.OpenElement(135, "div");
            b.AddAttribute(136, "class", "evnobex-rte-toolbar-group " + (EnableAi ? "" : "evnobex-rte-toolbar-push-right"));
            RenderButton(b, 137, "evnobex-rte-btn", OnClick(ToggleFullscreen),
                _isFullscreen ? L("RTE_ExitFullscreen", "Exit Fullscreen") : L("RTE_Fullscreen", "Fullscreen"),
                _isFullscreen ? _iconExitFullscreen : _iconFullscreen);
            b.CloseElement();
        }

        b.CloseElement();
    }

    /// <summary>
    /// Both overloads create the callback with this component as receiver, so Blazor re-renders it
    /// after the handler, and any task it returns, completes.
    /// </summary>
    private EventCallback<MouseEventArgs> OnClick(Func<Task> handler) => EventCallback.Factory.Create<MouseEventArgs>(this, handler);
    private EventCallback<MouseEventArgs> OnClick(Action handler) => EventCallback.Factory.Create<MouseEventArgs>(this, handler);

    /// <summary>
    /// Each button is wrapped in a region at the caller's sequence, so the inner sequence numbers 0
    /// to 4 can repeat for every button. contentMarkup is inserted as raw markup, not as escaped
    /// text.
    /// </summary>
    private static void RenderButton(RenderTreeBuilder b, int sequence, string cssClass, EventCallback<MouseEventArgs> onClick, string title, string contentMarkup)
    {
        b.OpenRegion(sequence);
        b.OpenElement(0, "button");
        b.AddAttribute(1, "class", cssClass);
        b.AddAttribute(2, "onclick", onClick);
        b.AddAttribute(3, "title", title);
        b.AddMarkupContent(4, contentMarkup);
        b.CloseElement();
        b.CloseRegion();
    }

    /// <summary>
    /// Uses the same region wrapping as RenderButton; the text is added as escaped content.
    /// </summary>
    private static void RenderLabel(RenderTreeBuilder b, int sequence, string text)
    {
        b.OpenRegion(sequence);
        b.OpenElement(0, "label");
        b.AddContent(1, text);
        b.CloseElement();
        b.CloseRegion();
    }

    /// <summary>
    /// Builds an input whose value attribute comes from value and whose change event flows back
    /// through setter. CreateBinder converts the event's string and passes it to setter.
    /// SetUpdatesAttributeName tells the renderer that this event updates the value attribute, so
    /// the next diff compares against what the user typed.
    /// </summary>
    private void RenderInput(RenderTreeBuilder b, int sequence, string type, string? placeholder, string? value, Action<string?> setter)
    {
        b.OpenRegion(sequence);
        b.OpenElement(0, "input");
        b.AddAttribute(1, "type", type);
        b.AddAttribute(2, "class", "evnobex-rte-dialog-input");
        // The placeholder attribute is left out entirely when it is null.
        if (placeholder != null)
            b.AddAttribute(3, "placeholder", placeholder);
        b.AddAttribute(4, "value", BindConverter.FormatValue(value));
        b.AddAttribute(5, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
        b.SetUpdatesAttributeName("value");
        b.CloseElement();
        b.CloseRegion();
    }

    /// <summary>
    /// Renders a modal inside the editor container. Clicking the overlay closes the dialog, and the
    /// inner panel stops click propagation, so clicks inside it, including on its inputs, never
    /// reach the overlay.
    /// </summary>
    private void RenderDialog(RenderTreeBuilder b, int sequence, string title, Action close, Func<Task> insert, RenderFragment fields)
    {
        b.OpenRegion(sequence);
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "evnobex-rte-dialog-overlay");
        b.AddAttribute(2, "onclick", OnClick(close));
        b.OpenElement(3, "div");
        b.AddAttribute(4, "class", "evnobex-rte-dialog");
        b.AddEventStopPropagationAttribute(5, "onclick", true);
        b.OpenElement(6, "h4");
        b.AddContent(7, title);
        b.CloseElement();
        // The fields fragment is rendered in place, between the title and the action buttons.
        b.AddContent(8, fields);
        b.OpenElement(9, "div");
        b.AddAttribute(10, "class", "evnobex-rte-dialog-actions");
        b.OpenElement(11, "button");
        b.AddAttribute(12, "class", "evnobex-rte-dialog-btn evnobex-rte-dialog-btn-primary");
        // Insert runs the dialog's insert task, which closes the dialog itself; Cancel calls close
        // directly.
        b.AddAttribute(13, "onclick", OnClick(insert));
        b.AddContent(14, L("RTE_Insert", "Insert"));
        b.CloseElement();
        b.OpenElement(15, "button");
        b.AddAttribute(16, "class", "evnobex-rte-dialog-btn");
        b.AddAttribute(17, "onclick", OnClick(close));
        b.AddContent(18, L("RTE_Cancel", "Cancel"));
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
        b.CloseRegion();
    }

    /// <summary>
    /// The dialog overlay is absolutely positioned inside .evnobex-rte, which is position: relative, so
    /// it covers only this editor.
    /// </summary>
    private const string _styles = """
<style>
    /* ── Container ── */
    .evnobex-rte { display: flex; flex-direction: column; border: 1px solid var(--evnobex-color-border, #ced4da); border-radius: var(--evnobex-border-radius, 0.375rem); background: var(--evnobex-color-bg, #fff); overflow: hidden; position: relative; }
    .evnobex-rte-widget { box-shadow: 0 1px 3px rgba(0,0,0,0.08); }
    .evnobex-rte-inplace { border: none; box-shadow: none; background: transparent; }
    .evnobex-rte-fullscreen { position: fixed; top: 0; left: 0; width: 100vw !important; height: 100vh !important; z-index: 9999; border-radius: 0; border: none; }

    /* ── Toolbar ── */
    .evnobex-rte-toolbar { display: flex; flex-wrap: wrap; align-items: center; gap: 2px; padding: 6px 8px; border-bottom: 1px solid var(--evnobex-color-border, #e0e0e0); background: var(--evnobex-color-bg-light, #f8f9fa); min-height: 40px; user-select: none; }
    .evnobex-rte-toolbar-group { display: flex; align-items: center; gap: 1px; }
    .evnobex-rte-toolbar-push-right { margin-left: auto; }
    .evnobex-rte-sep { width: 1px; height: 22px; background: var(--evnobex-color-border, #d0d0d0); margin: 0 4px; flex-shrink: 0; }

    /* ── Toolbar Buttons ── */
    .evnobex-rte-btn { display: inline-flex; align-items: center; justify-content: center; width: 30px; height: 30px; border: none; border-radius: 4px; background: transparent; color: var(--evnobex-color-text, #333); cursor: pointer; font-size: 14px; padding: 0; transition: background 0.15s, color 0.15s; }
    .evnobex-rte-btn:hover { background: var(--evnobex-color-hover-bg, rgba(0,0,0,0.08)); }
    .evnobex-rte-btn.active { background: var(--evnobex-color-primary, #0d6efd); color: #fff; }
    .evnobex-rte-btn:active { transform: scale(0.95); }
    .evnobex-rte-btn svg { pointer-events: none; }

    /* ── EvnobexDropdown overrides for compact toolbar ── */
    .evnobex-rte-dropdown { display: inline-block; vertical-align: middle; }
    .evnobex-rte-dropdown .evnobex-dropdown { font-size: 12px; }
    .evnobex-rte-dropdown .evnobex-dropdown-input { height: 28px; font-size: 12px; padding: 2px 8px; }

    /* ── EvnobexColorSelector in toolbar ── */
    .evnobex-rte-color-group { gap: 4px; }
    .evnobex-rte-color-picker { display: inline-block; vertical-align: middle; }

    /* ── Body row (editor + optional AI side panel) ── */
    .evnobex-rte-body { flex: 1; display: flex; flex-direction: row; min-height: 0; overflow: hidden; }
    .evnobex-rte-ai-panel { width: 360px; flex-shrink: 0; min-height: 0; }
    @media (max-width: 720px) { .evnobex-rte-ai-panel { width: 100%; position: absolute; right: 0; top: 0; bottom: 0; z-index: 50; } }

    /* ── Editor area ── */
    .evnobex-rte-editor { flex: 1; overflow-y: auto; min-height: 100px; min-width: 0; }
    .evnobex-rte-editor .ql-editor { min-height: 100%; padding: 16px 20px; font-family: var(--evnobex-font-family, -apple-system, BlinkMacSystemFont, 'Segoe UI', Roboto, sans-serif); font-size: var(--evnobex-font-size-md, 1rem); line-height: 1.6; color: var(--evnobex-color-text, #212529); outline: none; }
    .evnobex-rte-editor .ql-editor.ql-blank::before { color: var(--evnobex-color-text-muted, #6c757d); font-style: italic; }
    .evnobex-rte-editor .ql-editor h1 { font-size: 2em; margin: 0.67em 0; }
    .evnobex-rte-editor .ql-editor h2 { font-size: 1.5em; margin: 0.75em 0; }
    .evnobex-rte-editor .ql-editor h3 { font-size: 1.17em; margin: 0.83em 0; }
    .evnobex-rte-editor .ql-editor blockquote { border-left: 4px solid var(--evnobex-color-primary, #0d6efd); margin: 0.5em 0; padding: 0.5em 1em; color: var(--evnobex-color-text-muted, #666); background: var(--evnobex-color-bg-light, #f8f9fa); border-radius: 0 4px 4px 0; }
    .evnobex-rte-editor .ql-editor pre { background: #282c34; color: #abb2bf; padding: 1em; border-radius: 6px; overflow-x: auto; font-family: 'Fira Code', 'Cascadia Code', 'Courier New', monospace; }
    .evnobex-rte-editor .ql-editor img { max-width: 100%; border-radius: 4px; }

    /* ── Override Quill hardcoded styles so EVNOBEX themes take precedence ── */
    .evnobex-rte .ql-toolbar.ql-snow { display: none; }
    .evnobex-rte .ql-container.ql-snow { border: none; background: transparent; }
    .evnobex-rte .ql-snow .ql-tooltip { background-color: var(--evnobex-color-bg, #fff); color: var(--evnobex-color-text, #333); border-color: var(--evnobex-color-border, #ccc); }
    .evnobex-rte .ql-snow .ql-tooltip input[type="text"] { background: var(--evnobex-color-bg, #fff); color: var(--evnobex-color-text, #333); border-color: var(--evnobex-color-border, #ccc); }
    .evnobex-rte .ql-snow .ql-tooltip a.ql-action, .evnobex-rte .ql-snow .ql-tooltip a.ql-remove { color: var(--evnobex-color-primary, #06c); }
    .evnobex-rte .ql-snow .ql-stroke { stroke: var(--evnobex-color-text, #444); }
    .evnobex-rte .ql-snow .ql-fill, .evnobex-rte .ql-snow .ql-stroke.ql-fill { fill: var(--evnobex-color-text, #444); }
    .evnobex-rte .ql-snow .ql-picker { color: var(--evnobex-color-text, #444); }
    .evnobex-rte .ql-snow .ql-picker-options { background-color: var(--evnobex-color-bg, #fff); border-color: var(--evnobex-color-border, #ccc); }

    /* ── Dialogs ── */
    .evnobex-rte-dialog-overlay { position: absolute; inset: 0; background: rgba(0,0,0,0.4); display: flex; align-items: center; justify-content: center; z-index: 100; backdrop-filter: blur(2px); }
    .evnobex-rte-dialog { background: var(--evnobex-color-bg, #fff); border-radius: 8px; padding: 20px 24px; min-width: 340px; max-width: 90%; box-shadow: 0 8px 32px rgba(0,0,0,0.2); }
    .evnobex-rte-dialog h4 { margin: 0 0 16px; font-size: 1.1rem; color: var(--evnobex-color-text, #333); }
    .evnobex-rte-dialog label { display: block; font-size: 0.85rem; color: var(--evnobex-color-text-muted, #666); margin: 8px 0 4px; }
    .evnobex-rte-dialog-input { width: 100%; padding: 8px 10px; border: 1px solid var(--evnobex-color-border, #ced4da); border-radius: 4px; font-size: 0.9rem; outline: none; box-sizing: border-box; }
    .evnobex-rte-dialog-input:focus { border-color: var(--evnobex-color-primary, #0d6efd); box-shadow: 0 0 0 2px rgba(13,110,253,0.15); }
    .evnobex-rte-dialog-actions { display: flex; gap: 8px; justify-content: flex-end; margin-top: 16px; }
    .evnobex-rte-dialog-btn { padding: 6px 16px; border: 1px solid var(--evnobex-color-border, #ced4da); border-radius: 4px; background: var(--evnobex-color-bg, #fff); color: var(--evnobex-color-text, #333); cursor: pointer; font-size: 0.85rem; }
    .evnobex-rte-dialog-btn:hover { background: var(--evnobex-color-hover-bg, #f0f0f0); }
    .evnobex-rte-dialog-btn-primary { background: var(--evnobex-color-primary, #0d6efd); color: #fff; border-color: var(--evnobex-color-primary, #0d6efd); }
    .evnobex-rte-dialog-btn-primary:hover { opacity: 0.9; }
</style>
""";
}
