/*
 * Tests for the rich text editor component, rendered through bUnit with the JS module mocked, so
 * calls into the editor's script are recorded instead of run and assertions read them back. Each
 * test renders a fresh editor, usually in widget mode through a shared helper. It then drives the
 * editor with toolbar clicks, dropdown picks, dialog inputs or direct selection-change reports. It
 * checks the rendered markup and the applyFormat, insert and getHtml calls that reach the module.
 * Toolbar dropdowns are addressed by position, so their order on the toolbar is part of what these
 * tests rely on.
 */
using Bunit;
using Evnobex.Components.Common;
using Evnobex.Components.Tools;

namespace QualaRix.Tests.RichText;

/// <summary>The editor's own rules: defaults, how selections map to the toolbar and back, dialogs, fullscreen, language controls.</summary>
public class RichTextEditorRulesTests : BunitContext
{
    /// <summary>
    /// Mocked module handle; its Invocations dictionary, keyed by JS function name, is what every
    /// assertion about sent calls reads.
    /// </summary>
    readonly BunitJSModuleInterop _rte;

    public RichTextEditorRulesTests()
    {
        // Loose mode lets JS calls that have no setup, such as loadQuill and init, return defaults
        // instead of throwing, so rendering needs no per-call setup.
        JSInterop.Mode = JSRuntimeMode.Loose;
        // The path must match the module the component imports, or its calls are not recorded
        // under this handle and the Invocations lookups below find nothing.
        _rte = JSInterop.SetupModule("./_content/QualaRix/js/evnobexRichTextEditor.js");
    }

    /// <summary>
    /// Sets Mode to Widget, which renders a toolbar, unlike the default shown in the first test,
    /// then adds the caller's extra parameters.
    /// </summary>
    IRenderedComponent<EvnobexRichTextEditor> Widget(Action<ComponentParameterCollectionBuilder<EvnobexRichTextEditor>>? more = null) =>
        Render<EvnobexRichTextEditor>(p => { p.Add(c => c.Mode, RteMode.Widget); more?.Invoke(p); });

    /// <summary>
    /// The editor element's id is the first argument of every module call, so assertions compare
    /// against it.
    /// </summary>
    static string Id(IRenderedComponent<EvnobexRichTextEditor> cut) => cut.Find(".evnobex-rte-editor").Id!;
    /// <summary>
    /// Buttons are matched by exact title, including titles that change with state, such as Exit
    /// Fullscreen.
    /// </summary>
    static void Click(IRenderedComponent<EvnobexRichTextEditor> cut, string title) => cut.Find($"button[title='{title}']").Click();
    /// <summary>
    /// Arguments of the most recent applyFormat call, compared as [id, format, value]; Last throws
    /// if no call was recorded.
    /// </summary>
    object?[] LastApply() => _rte.Invocations["applyFormat"].Last().Arguments.ToArray();

    static void Pick(IRenderedComponent<EvnobexRichTextEditor> cut, int dropdown, string item)
    {
        // The dropdown argument is the index among toolbar dropdowns; the icon button opens its
        // popup, and First throws if no item's trimmed text equals item.
        cut.FindAll(".evnobex-rte-toolbar .evnobex-dropdown")[dropdown].QuerySelector(".evnobex-dropdown-icon-btn")!.Click();
        cut.FindAll(".evnobex-dropdown-popup .evnobex-dropdown-item").First(i => i.TextContent.Trim() == item).Click();
    }

    [Fact]
    public void With_no_parameters_it_edits_in_place_with_an_english_placeholder_and_no_toolbar()
    {
        // Rendered inside EvnobexRoot with no editor parameters, so every assertion here checks a
        // default.
        var cut = Render<EvnobexRoot>(r => r.AddChildContent<EvnobexRichTextEditor>());

        Assert.NotNull(cut.Find(".evnobex-rte.evnobex-rte-inplace"));
        Assert.Empty(cut.FindAll(".evnobex-rte-toolbar"));
        Assert.Equal("bubble", _rte.Invocations["loadQuill"].Single().Arguments[0]);
        // The third init argument is the options object; serializing it to a JsonElement reads its
        // properties whatever its CLR type.
        var options = System.Text.Json.JsonSerializer.SerializeToElement(_rte.Invocations["init"].Single().Arguments[2]);
        Assert.Equal("Start writing...", options.GetProperty("placeholder").GetString());
        Assert.Equal("", options.GetProperty("initialContent").GetString());
        Assert.False(options.GetProperty("readOnly").GetBoolean());
    }

    [Fact]
    public void Selections_map_to_the_toolbar_and_active_toggles_send_false_to_remove_their_format()
    {
        var cut = Widget();
        string id = Id(cut);
        // Displayed value of the i-th toolbar dropdown input, or empty when the attribute is
        // absent.
        string Input(int i) => cut.FindAll(".evnobex-rte-toolbar .evnobex-dropdown-input")[i].GetAttribute("value") ?? "";

        // Values arrive in the script's format and map to labels, e.g. font Palatino Linotype
        // shows as Palatino and size large shows as Large.
        cut.InvokeAsync(() => cut.Instance.OnJsSelectionChanged("""{"script":"sub","list":"ordered","font":"Palatino Linotype","size":"large","color":"#cc0000"}"""));
        Assert.Equal(["Palatino", "Large"], new[] { Input(1), Input(2) });
        Assert.Contains("active", cut.Find("button[title='Subscript']").ClassName);
        Assert.DoesNotContain("active", cut.Find("button[title='Superscript']").ClassName);
        Assert.Contains("active", cut.Find("button[title='Ordered List']").ClassName);
        // No align means left.
        Assert.Contains("active", cut.Find("button[title='Left']").ClassName);

        // An active toggle sends false to remove its format; an inactive one sends its own value,
        // as Superscript sends super.
        Click(cut, "Subscript");
        Assert.Equal([id, "script", false], LastApply());
        Click(cut, "Superscript");
        Assert.Equal([id, "script", "super"], LastApply());
        Click(cut, "Ordered List");
        Assert.Equal([id, "list", false], LastApply());
        Click(cut, "Checklist");
        Assert.Equal([id, "list", "check"], LastApply());
        // Indent is not a toggle and sends the string +1.
        Click(cut, "Indent");
        Assert.Equal([id, "indent", "+1"], LastApply());
        Click(cut, "Left");
        // Left is active when no align is reported, so clicking it sends false.
        Assert.Equal([id, "align", false], LastApply());
        Click(cut, "Justify");
        Assert.Equal([id, "align", "justify"], LastApply());

        Pick(cut, 0, "Heading 3");
        Assert.Equal([id, "header", 3], LastApply());
        // Normal maps to false for both header and size.
        Pick(cut, 0, "Normal");
        Assert.Equal([id, "header", false], LastApply());
        Pick(cut, 1, "Palatino");
        Assert.Equal([id, "font", "Palatino Linotype"], LastApply());
        Pick(cut, 2, "Normal");
        Assert.Equal([id, "size", false], LastApply());

        // A selection without colour keeps the last picked one; a malformed report changes nothing.
        cut.InvokeAsync(() => cut.Instance.OnJsSelectionChanged("""{"header":1}"""));
        // The first swatch's title holds the current text colour, which is still the one from the
        // earlier report.
        Assert.Equal("#cc0000", cut.FindAll(".evnobex-color-selector-swatch")[0].GetAttribute("title"));
        cut.InvokeAsync(() => cut.Instance.OnJsSelectionChanged("not json"));
        // The malformed report is ignored, so the header still shows Heading 1 from the previous
        // report.
        Assert.Equal("Heading 1", Input(0));
    }

    [Fact]
    public void Clear_formatting_removes_each_inline_and_block_format_but_leaves_lists_and_quotes()
    {
        var cut = Widget();
        Click(cut, "Clear Formatting");

        var cleared = _rte.Invocations["applyFormat"].Select(i => i.Arguments).ToList();
        // One click sends one call per format, in this order; list is not among them, so lists
        // survive.
        Assert.Equal(["bold", "italic", "underline", "strike", "script", "color", "background", "font", "size", "header", "align"], cleared.Select(a => a[1]));
        Assert.All(cleared, a => Assert.Equal(false, a[2]));
    }

    [Fact]
    public void Link_image_and_video_dialogs_insert_only_with_a_url_and_close_either_way()
    {
        var cut = Widget();
        string id = Id(cut);

        Click(cut, "Insert Link");
        // Confirming with an empty URL closes the dialog and sends nothing.
        cut.Find(".evnobex-rte-dialog-btn-primary").Click();
        Assert.Empty(cut.FindAll(".evnobex-rte-dialog"));
        Assert.Empty(_rte.Invocations["insertLink"]);

        Click(cut, "Insert Link");
        cut.Find(".evnobex-rte-dialog input[type=url]").Change("https://example.org");
        cut.Find(".evnobex-rte-dialog input[type=text]").Change("Example");
        cut.Find(".evnobex-rte-dialog-btn-primary").Click();
        Assert.Equal([id, "https://example.org", "Example"], _rte.Invocations["insertLink"].Single().Arguments);

        Click(cut, "Insert Image");
        cut.Find(".evnobex-rte-dialog input").Change("https://example.org/a.png");
        // Clicking the overlay cancels; reopening shows an empty input, so the typed URL was
        // discarded.
        cut.Find(".evnobex-rte-dialog-overlay").Click();
        Assert.Empty(_rte.Invocations["insertImage"]);
        Click(cut, "Insert Image");
        Assert.Equal("", cut.Find(".evnobex-rte-dialog input").GetAttribute("value"));
        cut.Find(".evnobex-rte-dialog input").Change("https://example.org/a.png");
        cut.Find(".evnobex-rte-dialog-btn-primary").Click();
        Assert.Equal([id, "https://example.org/a.png"], _rte.Invocations["insertImage"].Single().Arguments);

        Click(cut, "Insert Video");
        cut.Find(".evnobex-rte-dialog input").Change("https://video.example/v1");
        cut.Find(".evnobex-rte-dialog-btn-primary").Click();
        Assert.Equal([id, "https://video.example/v1"], _rte.Invocations["insertVideo"].Single().Arguments);
    }

    [Fact]
    public void Fullscreen_toggles_the_class_and_tells_the_parent()
    {
        var states = new List<bool>();
        var cut = Widget(p => p.Add(c => c.FullScreenChanged, states.Add));

        Click(cut, "Fullscreen");
        Assert.NotNull(cut.Find(".evnobex-rte.evnobex-rte-fullscreen"));
        Click(cut, "Exit Fullscreen");
        Assert.Empty(cut.FindAll(".evnobex-rte-fullscreen"));
        // Two toggles report true, then false, in order.
        Assert.Equal([true, false], states);
    }

    [Fact]
    public async Task Language_controls_need_a_mode_and_two_languages_and_picking_the_active_one_does_nothing()
    {
        // Two languages without a mode add no dropdown, leaving the same four as a plain widget.
        Assert.Equal(4, Widget(p => p.Add(c => c.AvailableLanguages, ["en", "de"])).FindAll(".evnobex-rte-toolbar .evnobex-dropdown").Count);
        // A mode with only one language also adds nothing.
        Assert.Equal(4, Widget(p => p.Add(c => c.LanguageMode, RteLanguageMode.OneShot).Add(c => c.AvailableLanguages, ["en"]).Add(c => c.ActiveLanguage, "en"))
            .FindAll(".evnobex-rte-toolbar .evnobex-dropdown").Count);

        var cut = Widget(p => p.Add(c => c.LanguageMode, RteLanguageMode.MultiLanguage).Add(c => c.AvailableLanguages, ["en", "it"]).Add(c => c.ActiveLanguage, "en"));
        // Without an LlmConfig there is no translate dropdown; an unknown code shows uppercased.
        Assert.Equal(5, cut.FindAll(".evnobex-rte-toolbar .evnobex-dropdown").Count);
        // Picking the already active language reads no HTML; switching to another reads it once.
        Pick(cut, 4, "English");
        Assert.Empty(_rte.Invocations["getHtml"]);
        Pick(cut, 4, "IT");
        Assert.Single(_rte.Invocations["getHtml"]);

        // Without an ActiveLanguage the first language is active, and the editor's content is filed under it.
        var unset = Widget(p => p.Add(c => c.LanguageMode, RteLanguageMode.MultiLanguage).Add(c => c.AvailableLanguages, ["sv", "en"]));
        Assert.Equal(["sv"], (await unset.Instance.GetAllLanguageContentAsync()).Keys);
        // The default language mode yields an empty dictionary.
        Assert.Empty(await Widget().Instance.GetAllLanguageContentAsync());
    }
}
