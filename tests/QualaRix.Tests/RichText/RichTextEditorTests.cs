/*
 * Drives the example /rich-text page the way a user would under bUnit: it renders the page inside
 * EvnobexRoot and works the widget's toolbar, file input, language and AI controls. It then checks
 * both the calls sent to the mocked editor module and what the page displays. The page holds two
 * editors, a widget first and an in-place one second, so helpers scope selectors to
 * .evnobex-rte-widget and Calls filters invocations by the widget's element id. Tests that need
 * editor content set up getHtml, getFullHtmlPage or exportDocxClient before acting, because in
 * Loose mode unset calls return defaults. AI features use StandInAiClientFactory, and navigation
 * points at the host run by the ExampleOnKestrel fixture.
 */
using System.Text;
using System.Text.Json;
using Bunit;
using Evnobex.Ai;
using Evnobex.Ai.Abstractions;
using Evnobex.Components.Common;
using Evnobex.Components.Tools;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using QualaRix.Stubs.Ai;
using QualaRix.Tests.ServerMonitor;
using RichTextPage = QualaRix.Example.Components.Pages.RichText;

namespace QualaRix.Tests.RichText;

/// <summary>The /rich-text example page: each job of the editor as a user does it, with the JS module answering as Quill would.</summary>
public class RichTextEditorTests : BunitContext, IClassFixture<ExampleOnKestrel>
{
    /// <summary>
    /// Must equal the path the editor imports, so SetupModule intercepts its calls.
    /// </summary>
    const string Module = "./_content/QualaRix/js/evnobexRichTextEditor.js";
    readonly BunitJSModuleInterop _rte;

    /// <summary>Navigation at the example host on its real port, so the page's stand-in endpoint is reachable.</summary>
    sealed class HostNavigation : NavigationManager
    {
        /// <summary>
        /// Sets the base URI to the running host and the current URI to its rich-text page, so
        /// relative URLs the page builds resolve against that host.
        /// </summary>
        public HostNavigation(Uri host) => Initialize(host.ToString(), new Uri(host, "rich-text").ToString());
        /// <summary>
        /// Navigation only updates Uri; nothing is loaded.
        /// </summary>
        protected override void NavigateToCore(string uri, bool forceLoad) => Uri = ToAbsoluteUri(uri).ToString();
    }

    public RichTextEditorTests(ExampleOnKestrel example)
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        _rte = JSInterop.SetupModule(Module);
        // Registers StandInAiClientFactory as the IAiClientFactory, so AI requests from the page
        // are answered by it.
        Services.AddEvnobexAi(o => o.Services.AddSingleton<IAiClientFactory, StandInAiClientFactory>());
        // A single instance is registered, so the page and every component share the same
        // host-based navigation.
        Services.AddSingleton<NavigationManager>(new HostNavigation(example.ClientOptions.BaseAddress));
    }

    IRenderedComponent<EvnobexRoot> OpenPage() => Render<EvnobexRoot>(r => r.AddChildContent<RichTextPage>());

    /// <summary>
    /// The widget is the first editor component rendered on the page.
    /// </summary>
    static EvnobexRichTextEditor Widget(IRenderedComponent<EvnobexRoot> cut) => cut.FindComponents<EvnobexRichTextEditor>()[0].Instance;
    static string WidgetId(IRenderedComponent<EvnobexRoot> cut) => cut.Find(".evnobex-rte-widget .evnobex-rte-editor").Id!;
    static AngleSharp.Dom.IElement Button(IRenderedComponent<EvnobexRoot> cut, string title) => cut.Find($".evnobex-rte-widget button[title='{title}']");

    /// <summary>Opens the widget toolbar's dropdown at the index (0 block, 1 font, 2 size, 3 export, 4 language, 5 translate) and picks the item.</summary>
    static void Pick(IRenderedComponent<EvnobexRoot> cut, int dropdown, string item)
    {
        cut.FindAll(".evnobex-rte-widget .evnobex-rte-toolbar .evnobex-dropdown")[dropdown].QuerySelector(".evnobex-dropdown-icon-btn")!.Click();
        cut.FindAll(".evnobex-dropdown-popup .evnobex-dropdown-item").First(i => i.TextContent.Trim() == item).Click();
    }

    /// <summary>
    /// Keeps only invocations whose first argument is the given editor id. This drops the in-place
    /// editor's calls and calls such as loadQuill, whose first argument isn't an id.
    /// </summary>
    IEnumerable<object?[]> Calls(string identifier, string editorId) =>
        _rte.Invocations[identifier].Select(i => i.Arguments.ToArray()).Where(a => a.Length > 0 && Equals(a[0], editorId));

    [Fact]
    public void Editing_starts_quill_per_mode_binds_the_html_and_mirrors_formats_in_the_toolbar_groups_shown()
    {
        var cut = OpenPage();
        string id = WidgetId(cut);

        // One loadQuill and one init per editor, in render order: the widget uses snow and the
        // in-place editor uses bubble.
        Assert.Equal(["snow", "bubble"], _rte.Invocations["loadQuill"].Select(i => (string)i.Arguments[0]!));
        var inits = _rte.Invocations["init"].Select(i => JsonSerializer.SerializeToElement(i.Arguments[2])).ToList();
        Assert.Equal(["snow", "bubble"], inits.Select(o => o.GetProperty("theme").GetString()));
        Assert.Equal(["Write something…", "Click here and write…"], inits.Select(o => o.GetProperty("placeholder").GetString()));
        Assert.StartsWith("<h1>Quarterly notes</h1>", inits[0].GetProperty("initialContent").GetString());
        // The in-place editor renders no toolbar of its own.
        Assert.Empty(cut.FindAll(".evnobex-rte-inplace .evnobex-rte-toolbar"));

        // Quill reports an edit and a selection; the page shows the HTML and the toolbar the formats.
        cut.InvokeAsync(() => Widget(cut).OnJsContentChanged("<h2><strong>Typed</strong></h2>"));
        Assert.Equal("<h2><strong>Typed</strong></h2>", cut.Find("#rte-html").TextContent);
        cut.InvokeAsync(() => Widget(cut).OnJsSelectionChanged("""{"bold":true,"header":2,"list":"check","align":"center"}"""));
        Assert.Contains("active", Button(cut, "Bold").ClassName);
        Assert.Contains("active", Button(cut, "Checklist").ClassName);
        Assert.Contains("active", Button(cut, "Center").ClassName);
        Assert.DoesNotContain("active", Button(cut, "Italic").ClassName);
        Assert.Equal("Heading 2", cut.FindAll(".evnobex-rte-widget .evnobex-dropdown-input")[0].GetAttribute("value"));

        // Italic is a plain toggle sent through toggleFormat, while lists go through applyFormat
        // with a value.
        Button(cut, "Italic").Click();
        Button(cut, "Bullet List").Click();
        Assert.Equal(["italic"], Calls("toggleFormat", id).Select(a => a[1]));
        Assert.Equal([id, "list", "bullet"], Calls("applyFormat", id).Last());

        // Unchecking a toolbar group on the page hides only that group's buttons.
        cut.Find("input[data-group='Lists']").Change(false);
        Assert.Empty(cut.FindAll(".evnobex-rte-widget button[title='Bullet List']"));
        Assert.NotEmpty(cut.FindAll(".evnobex-rte-widget button[title='Bold']"));

        // Read-only is forwarded to the module and also hides the widget's toolbar.
        cut.Find("#rte-readonly").Change(true);
        Assert.Equal([id, true], Calls("setReadOnly", id).Last());
        Assert.Empty(cut.FindAll(".evnobex-rte-widget .evnobex-rte-toolbar"));
    }

    [Fact]
    public void Export_downloads_each_format_or_hands_it_to_OnExport()
    {
        var cut = OpenPage();
        string id = WidgetId(cut);
        // The setups answer every call whatever its arguments. Only getHtml's result contains
        // "Body text", so the PDF check below shows the PDF is built from that HTML.
        _rte.Setup<string>("getHtml", _ => true).SetResult("<h1>Report</h1><p>Body text</p>");
        _rte.Setup<string>("getFullHtmlPage", _ => true).SetResult("<!DOCTYPE html><html><body><h1>Report</h1></body></html>");
        _rte.Setup<byte[]>("exportDocxClient", _ => true).SetResult([0x50, 0x4B, 3, 4]);

        // While the page's export-to-page option is off, every format ends in a downloadBlob call.
        foreach (var format in new[] { "HTML", "HTML Page", "DOCX", "PDF" }) Pick(cut, 3, format);

        var downloads = _rte.Invocations["downloadBlob"].Select(i => i.Arguments).ToList();
        // downloadBlob receives the bytes, the file name and the MIME type.
        Assert.Equal(["document.html", "document.html", "document.docx", "document.pdf"], downloads.Select(a => (string)a[1]!));
        Assert.Equal(["text/html", "text/html", "application/vnd.openxmlformats-officedocument.wordprocessingml.document", "application/pdf"],
            downloads.Select(a => (string)a[2]!));
        Assert.Equal("<h1>Report</h1><p>Body text</p>", Encoding.UTF8.GetString((byte[])downloads[0][0]!));
        Assert.StartsWith("<!DOCTYPE html>", Encoding.UTF8.GetString((byte[])downloads[1][0]!));
        // getFullHtmlPage gets the editor id, the title "Document" and null as its third argument.
        Assert.Equal([id, "Document", null], Calls("getFullHtmlPage", id).Single());
        // The DOCX bytes are the browser-side exporter's result, passed through unchanged.
        Assert.Equal([0x50, 0x4B, 3, 4], (byte[])downloads[2][0]!);
        // Latin1 maps each byte to one character, so the PDF bytes can be searched as text. Each
        // line of text appears as a string drawn with the Tj operator.
        var pdf = Encoding.Latin1.GetString((byte[])downloads[3][0]!);
        Assert.StartsWith("%PDF-1.4", pdf);
        Assert.Contains("(Report) Tj", pdf);
        Assert.Contains("(Body text) Tj", pdf);

        // With export-to-page on, the file goes to the page's OnExport handler, which writes it
        // into #rte-export, and downloadBlob is not called again.
        cut.Find("#rte-export-to-page").Change(true);
        Pick(cut, 3, "PDF");
        Assert.StartsWith("Pdf: document.pdf, application/pdf, ", cut.Find("#rte-export").TextContent);
        Assert.Equal(4, _rte.Invocations["downloadBlob"].Count);
    }

    [Fact]
    public void Import_sends_html_files_as_content_and_docx_files_to_the_browser_converter()
    {
        var cut = OpenPage();
        string id = WidgetId(cut);

        // Import opens the file input through the module rather than by a click in the DOM.
        Button(cut, "Import").Click();
        Assert.Equal([id], Calls("clickFileInput", id).Single());

        var input = cut.FindComponents<InputFile>()[0];
        // An .html file is read as text and set as the editor content.
        input.UploadFiles(InputFileContent.CreateFromText("<h2>From a file</h2>", "notes.html"));
        cut.WaitForAssertion(() => Assert.Equal([id, "<h2>From a file</h2>"], Calls("setContent", id).Single()));

        byte[] docx = [0x50, 0x4B, 3, 4, 20, 0];
        // The extension check ignores case: "Report.DOCX" still goes to importDocx, with the file
        // bytes as base64.
        input.UploadFiles(InputFileContent.CreateFromBinary(docx, "Report.DOCX"));
        cut.WaitForAssertion(() => Assert.Equal([id, Convert.ToBase64String(docx)], Calls("importDocx", id).Single()));
    }

    [Fact]
    public void Switching_language_keeps_each_languages_html_and_loads_the_others()
    {
        var cut = OpenPage();
        string id = WidgetId(cut);
        // getHtml returns the English text, which is what the editor holds when the switch starts.
        _rte.Setup<string>("getHtml", _ => true).SetResult("<p>English text</p>");

        // Switching stores the current HTML under en, then loads de. Nothing is stored for de yet,
        // so setContent gets an empty string.
        Pick(cut, 4, "Deutsch");
        Assert.Equal([id, ""], Calls("setContent", id).Last());
        Assert.Equal("de", cut.Find("#rte-active-language").TextContent);
        Assert.Equal("<p>English text</p>", cut.Find("#rte-language-content tr[data-language='en'] pre").TextContent);

        _rte.Setup<string>("getHtml", _ => true).SetResult("<p>Deutscher Text</p>");
        // Switching back stores the German HTML under de and restores the English HTML kept
        // earlier.
        Pick(cut, 4, "English");
        Assert.Equal([id, "<p>English text</p>"], Calls("setContent", id).Last());
        Assert.Equal("en", cut.Find("#rte-active-language").TextContent);
        Assert.Equal(["en", "de"], cut.FindAll("#rte-language-content tr").Select(r => r.GetAttribute("data-language")));
        Assert.Equal("<p>Deutscher Text</p>", cut.Find("#rte-language-content tr[data-language='de'] pre").TextContent);
    }

    [Fact]
    public void Translation_goes_through_the_stand_in_endpoint_with_progress_and_is_stored_for_its_language()
    {
        var cut = OpenPage();
        // Each paragraph is a 20-letter word followed by 110 repetitions of "word", about 570
        // characters of text. Three of them plus a short list come out as three chunks, as the
        // progress line reports.
        string paragraph = "<p>" + new string('a', 20) + " " + string.Join(" ", Enumerable.Repeat("word", 110)) + "</p>";
        _rte.Setup<string>("getHtml", _ => true).SetResult(paragraph + paragraph + paragraph + "<ul><li>one</li><li>two</li></ul>");

        // The translate dropdown sends the editor's HTML to be translated into the picked
        // language.
        Pick(cut, 5, "Français");

        // Chunks go through the running host over HTTP, so the wait allows up to 15 seconds.
        cut.WaitForAssertion(() => Assert.Equal("fr: 3 / 3 chunks", cut.Find("#rte-progress").TextContent), TimeSpan.FromSeconds(15));
        var stored = cut.Find("#rte-language-content tr[data-language='fr'] pre").TextContent;
        // Each text comes back prefixed with the language code in brackets, while the markup
        // around it, list items included, is kept.
        Assert.StartsWith("<p>[fr] aaaa", stored);
        Assert.EndsWith("<ul><li>[fr] one</li><li>[fr] two</li></ul>", stored);
        // The page is in MultiLanguage mode: the editor stays on English and the translate dropdown is back.
        Assert.Equal("en", cut.Find("#rte-active-language").TextContent);
        // Once translation ends, the translating state is cleared and the widget toolbar again has
        // six dropdowns.
        Assert.Empty(cut.FindAll(".evnobex-rte-translating"));
        Assert.Equal(6, cut.FindAll(".evnobex-rte-widget .evnobex-rte-toolbar .evnobex-dropdown").Count);
    }

    [Fact]
    public void The_ai_panels_reply_is_inserted_at_the_cursor()
    {
        // The AI panel reads its key from sessionStorage; this setup returns one so the panel is
        // able to send.
        JSInterop.Setup<string?>("sessionStorage.getItem", "evnobex.ai.byok.openai").SetResult("sk-test-12345");
        var cut = OpenPage();
        string id = WidgetId(cut);

        Button(cut, "AI assistant").Click();
        cut.Find(".evnobex-ai-chat-input").Input("Write a title");
        // The reply echoes the prompt, and the page inserts it into the widget through insertText.
        cut.Find(".evnobex-ai-chat-sendrow .evnobex-ai-chat-btn").Click();

        cut.WaitForAssertion(() => Assert.Single(Calls("insertText", id)));
        var reply = cut.FindAll(".evnobex-ai-chat-bubble-ai .evnobex-ai-chat-bubble-text").Last().TextContent;
        Assert.Contains("You asked: \"Write a title\"", reply);
        // The inserted text is exactly the reply shown in the chat bubble.
        Assert.Equal([id, reply], Calls("insertText", id).Single());
    }

    [Fact]
    public void An_ai_reply_is_not_inserted_while_the_editor_is_read_only()
    {
        JSInterop.Setup<string?>("sessionStorage.getItem", "evnobex.ai.byok.openai").SetResult("sk-test-12345");
        var cut = OpenPage();

        Button(cut, "AI assistant").Click();
        // Read-only is switched on after the panel opens and before the prompt is sent.
        cut.Find("#rte-readonly").Change(true);
        cut.Find(".evnobex-ai-chat-input").Input("Write a title");
        cut.Find(".evnobex-ai-chat-sendrow .evnobex-ai-chat-btn").Click();

        // Waiting for the reply bubble means the reply has already arrived, so an empty insertText
        // list shows the insert was skipped, not still pending.
        cut.WaitForAssertion(() => Assert.Contains("You asked", cut.FindAll(".evnobex-ai-chat-bubble-ai .evnobex-ai-chat-bubble-text").Last().TextContent));
        Assert.Empty(_rte.Invocations["insertText"]);
    }
}
