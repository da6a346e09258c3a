/*
 * Drives the landing-page editor end to end through bUnit and checks both its rendered markup and
 * the project it reports back. Each test registers its doubles in the service collection first, so
 * the editor picks them up when it is rendered. The doubles stand in for the HTTP client, the
 * clone fetcher, the AI text client and the navigation manager. JavaScript interop goes through
 * the recorded module, so tests check which interop functions ran and with which arguments. Export
 * and capture calls are given canned results.
 */
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.Json;
using AngleSharp.Dom;
using Bunit;
using Evnobex.Ai.Abstractions;
using Evnobex.Components.Ai;
using Evnobex.Components.Tools;
using Evnobex.Components.Tools.Abstractions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;

namespace QualaRix.Tests.LandingPage;

/// <summary>Whole projects in <see cref="EvnobexLandingPage"/>: templates, loading, saving, exports, Clone with AI and the demo-host guard.</summary>
public class LandingPageProjectTests : LandingPageTestBase
{
    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reading, which is why interop
    /// arguments are later read as "topJs", "gdprSnapshot" or "slug".
    /// </summary>
    static readonly JsonSerializerOptions Web = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Turns an interop argument back into a JsonElement, so an object handed to JavaScript can be
    /// inspected by property name whatever its .NET type.
    /// </summary>
    static JsonElement Arg(JSRuntimeInvocation invocation, int index) => JsonSerializer.SerializeToElement(invocation.Arguments[index], Web);

    /// <summary>
    /// Compares object graphs by value: two projects or section lists count as equal when their
    /// web-style JSON matches, independent of references or Equals.
    /// </summary>
    static string Json(object value) => JsonSerializer.Serialize(value, Web);

    [Fact]
    public async Task Templates_start_a_project_with_fresh_ids_and_the_multi_page_one_keeps_its_links_between_pages()
    {
        var templates = LandingPageTemplates.GetAll();
        // The startup selector of an empty project offers these templates. The init and
        // initDragDrop calls are checked first because the module is wired on first render, with
        // the root element's id as the drag-drop argument.
        var cut = Editor(parameters: p => p.Add(c => c.EnableTemplateSelector, true).Add(c => c.Templates, templates));
        Module.VerifyInvoke("init");
        Assert.Equal(cut.Find(".evnobex-lp").Id, Module.VerifyInvoke("initDragDrop").Arguments[0]);

        TemplateEntry(cut, "Business landing").Click(); // an empty project offers the templates
        var first = Shown(cut);
        // The project has the template's 7 sections, yet none of their ids occur in the template,
        // so applying copies it with new ids instead of sharing its objects.
        Assert.Equal(7, first.Length);
        Assert.Empty(first.Intersect(templates.Single(t => t.Id == "business-landing").Sections.Select(s => s.Id)));
        Assert.Equal(("Business landing", "Business landing"), (Reported!.Name, Reported.Pages[0].Metadata.Title));
        Assert.Empty(cut.FindAll(".evnobex-lp-startup"));
        Button(cut, "Templates", ".evnobex-lp-menubar").Click();
        TemplateEntry(cut, "Business landing").Click();
        // With content present, applying goes through a confirmation dialog, and the replacement
        // again has ids disjoint from the first application's.
        Button(cut, "Apply template", ".evnobex-dialogue").Click(); // there is content to replace
        Assert.Equal(7, Shown(cut).Length);
        Assert.Empty(first.Intersect(Shown(cut)));

        Button(cut, "Templates", ".evnobex-lp-menubar").Click();
        TemplateEntry(cut, "Presentation").Click();
        Button(cut, "Apply template", ".evnobex-dialogue").Click();
        var pages = Reported.Pages;
        // The multi-page template yields four pages in this slug order.
        Assert.Equal(["presentation", "slide-problem", "slide-solution", "slide-next-steps"], pages.Select(p => p.Metadata.Slug));
        Assert.Equal(4, Tabs(cut).Length);
        Assert.NotEqual(templates.Single(t => t.Id == "presentation").Pages[0].Id, pages[0].Id);
        // Every later page points its menu source at the first page's new id, so cross-page links
        // are remapped along with the ids rather than left at the template's ids.
        Assert.All(pages.Skip(1), d => Assert.Equal(pages[0].Id, d.Menu.MenuSourcePageId));
        // Tab index 2 is the third page, whose menu item "Our solution" the shared top menu marks
        // active.
        cut.FindAll(".evnobex-lp-tab")[2].Click();
        Assert.Equal("Our solution", cut.Find("nav.evnobex-lp-menu-top .evnobex-lp-menu-item.active").TextContent.Trim()); // the shown page

        // The new-page popup: a ready-made consent page as a new tab, and a template over the current page, undoably.
        Button(cut, "New Page…", ".evnobex-lp-tabs").Click();
        TemplateEntry(cut, "GDPR cookie consent").Click();
        Button(cut, "Create new page", ".evnobex-lp-new-page").Click();
        // Creating from the consent template appends a fifth tab. That tab becomes active, its
        // title carries a glyph prefix, and it gets popup behaviour with the consent flag set. A
        // popup page is rendered inside its own stage.
        Assert.Equal(5, Tabs(cut).Length);
        Assert.Equal("▢ GDPR cookie consent", cut.Find(".evnobex-lp-tab.active .evnobex-lp-tab-title").TextContent);
        Assert.Equal((LandingPageBehavior.Popup, true), (Reported.Pages[4].Behavior, Reported.Pages[4].IsGdpr));
        Assert.Single(cut.FindAll(".evnobex-lp-popup-stage"));
        // Snapshot of the popup's section ids, so the undo after "Replace current page" can be
        // shown to restore exactly these.
        var before = Shown(cut);
        Button(cut, "New Page…", ".evnobex-lp-tabs").Click();
        TemplateEntry(cut, "Empty popup").Click();
        Button(cut, "Replace current page", ".evnobex-lp-new-page").Click();
        // Replacing swaps the current page's sections for the empty popup template's, whose first
        // sub-component holds this content value.
        Assert.Equal("<h2>Popup title</h2><p>Write your message here.</p>", Value(Reported.Pages[4].Sections[0].SubComponents[0], "content"));
        Assert.Equal("Popup title", cut.Find(".evnobex-lp-popup-stage h2").TextContent);
        // The "z" shortcut undoes the whole replacement as a single step.
        await Key(cut, "z");
        Assert.Equal(before, Shown(cut));
    }

    [Fact]
    public async Task Projects_load_from_bytes_a_url_or_a_file_and_bytes_that_are_no_project_change_nothing()
    {
        var saved = ProjectOf("portfolio", "Portfolio site");
        var bytes = BptlSerializer.Serialize(saved);
        // The fake client answers only this absolute address. The relative InitialBptlUrl below
        // must therefore be resolved against the navigation base, or the load gets a 404.
        Services.AddSingleton(new HttpClient(new BytesHandler("http://localhost/samples/site.bptl", bytes)));

        var fromData = Editor(parameters: p => p.Add(c => c.InitialBptlData, bytes));
        Assert.Equal(saved.Pages[0].Sections.Select(s => s.Id), Shown(fromData));

        var fromUrl = Editor(parameters: p => p.Add(c => c.InitialBptlUrl, "samples/site.bptl"));
        // Loading from a URL is asynchronous, so the name is awaited with WaitForAssertion instead
        // of checked at once.
        fromUrl.WaitForAssertion(() => Assert.Equal("Portfolio site", fromUrl.Find(".evnobex-lp-project-name").TextContent));

        var cut = Editor(ProjectOf("minimal"));
        var minimal = Shown(cut);
        await Menu(cut, "File", "Open .bptl…");
        // Three arbitrary bytes are not a project. The editor reports this in a toast, opens no
        // dialog and keeps the current sections.
        cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary([1, 2, 3], "x.bptl"));
        Assert.Equal(minimal, Shown(cut));
        Assert.Equal("x.bptl is not a .bptl project; the project is unchanged.", cut.Find(".evnobex-lp-toast").TextContent);
        Assert.Empty(cut.FindAll(".evnobex-dialogue"));
        await Menu(cut, "File", "Open .bptl…");
        cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(bytes, "site.bptl"));
        Assert.Equal(saved.Pages[0].Sections.Select(s => s.Id), Shown(cut));
        // Comparing the sections' JSON shows the loaded project matches the saved one in content,
        // not only in section ids.
        Assert.Equal(Json(saved.Pages[0].Sections), Json(Reported!.Pages[0].Sections));
        Assert.Equal("Portfolio site", cut.Find(".evnobex-lp-project-name").TextContent);
    }

    /// <summary>
    /// Returns the given bytes with 200 only when the request URI string equals the configured one,
    /// and 404 for anything else.
    /// </summary>
    sealed class BytesHandler(string url, byte[] bytes) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct) =>
            Task.FromResult(request.RequestUri!.ToString() == url
                ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(bytes) }
                : new HttpResponseMessage(HttpStatusCode.NotFound));
    }

    [Fact]
    public async Task Saving_hands_the_bptl_to_the_host_and_downloads_it_when_asked_or_when_nobody_listens()
    {
        byte[]? received = null;
        var project = ProjectOf("minimal", "My Page!");
        // In Callback mode with a handler, saving passes the serialized project to OnSaveBptl and
        // does not download.
        var cut = Editor(project, p => p
            .Add(c => c.SaveMode, LandingPageSaveMode.Callback)
            .Add(c => c.OnSaveBptl, (byte[] b) => received = b));

        await Key(cut, "s");
        // Deserializing the received bytes and comparing JSON shows the whole project survives a
        // save round trip.
        Assert.Equal(Json(project), Json(BptlSerializer.DeserializeProject(received!)!));
        Assert.Empty(Module.Invocations["downloadBytesBase64"]);

        await Key(cut, "s", shift: true); // Save As always downloads
        var download = Module.VerifyInvoke("downloadBytesBase64");
        // The file name comes from the project name: "My Page!" is lowercased and both the space
        // and the "!" become hyphens, giving "my-page-.bptl".
        Assert.Equal(("my-page-.bptl", "application/octet-stream"), (download.Arguments[1], download.Arguments[2]));
        // Argument 0 carries the project bytes as base64, so decoding it yields the same project
        // name.
        Assert.Equal("My Page!", BptlSerializer.DeserializeProject(Convert.FromBase64String((string)download.Arguments[0]!))!.Name);

        // Callback mode without an OnSaveBptl handler still saves, by falling back to a download
        // named after this project.
        var unheard = Editor(ProjectOf("minimal"), p => p.Add(c => c.SaveMode, LandingPageSaveMode.Callback));
        await Menu(unheard, "File", "Save");
        Assert.Equal("demo.bptl", Module.Invocations["downloadBytesBase64"][^1].Arguments[1]);
    }

    [Fact]
    public async Task Exports_give_the_page_html_and_a_zip_of_all_pages_named_after_their_slugs()
    {
        // The page is captured as its visitors see it: hidden elements left out, no editing chrome.
        string? captured = null;
        // The predicate runs on each exportFullHtml call, but ??= keeps only the markup present at
        // the first call. Returning true matches every call, and each call gets the canned HTML.
        Module.Setup<string?>("exportFullHtml", _ => { captured ??= Root.Markup; return true; }).SetResult("<html><body>page</body></html>");
        var exports = new List<LandingPageExportResult>();
        var project = ProjectOf("minimal", "Launch Site");
        var hidden = project.Pages[0].Sections[1].SubComponents[0];
        hidden.IsVisible = false;
        // A blank slug forces the first page to derive one from its title.
        project.Pages[0].Metadata.Slug = "";
        project.Pages[0].RemoteGdprUrl = "https://cdn.example.com/gdpr.js";
        project.Pages.Add(new LandingPageDocument { Metadata = { Title = "About", Slug = "about" } });
        // "About" clashes with "about" when case is ignored, so the export has to make it unique.
        project.Pages.Add(new LandingPageDocument { Metadata = { Title = "Team", Slug = "About" } });
        // A popup page is included to show the zip holds page tabs only.
        project.Pages.Add(new LandingPageDocument { Behavior = LandingPageBehavior.Popup, Sections = Template("empty-popup").Sections });
        var cut = Editor(project, p => p.Add(c => c.OnExport, (LandingPageExportResult r) => exports.Add(r)));

        Assert.Contains(hidden.Id, cut.Markup);
        await Menu(cut, "File", "Export Current Page as HTML");
        // The captured markup lacks the hidden element and the drag handles, while the editor
        // markup still holds the hidden element afterwards.
        Assert.DoesNotContain(hidden.Id, captured);
        Assert.DoesNotContain("evnobex-lp-drag-handle", captured);
        Assert.Contains(hidden.Id, cut.Markup); // editing again afterwards
        Assert.Equal("landing-page.html", exports[0].FileName);
        Assert.Equal("<html><body>page</body></html>", Encoding.UTF8.GetString(exports[0].HtmlData));
        var call = Module.VerifyInvoke("exportFullHtml");
        Assert.Equal(cut.Find(".evnobex-lp").Id, call.Arguments[0]);
        // Argument 0 is the root element id and argument 6 the page's remote consent script URL.
        // Argument 4 is an object whose topJs starts with a comment header.
        Assert.Equal("https://cdn.example.com/gdpr.js", call.Arguments[6]);
        Assert.StartsWith("// Top-of-page JavaScript", Arg(call, 4).GetProperty("topJs").GetString());

        // Each page tab is rendered and captured in turn; a page without a slug gets one from its title.
        PageSettings(cut, "SEO");
        // Retitling the first page to "Launch Home" gives it the derived slug "launch-home".
        Field(cut, "Title").QuerySelector("input")!.Input("Launch Home");
        await Menu(cut, "File", "Export All Pages (ZIP)");
        // The zip is named from the project name "Launch Site".
        Assert.Equal("launch-site.zip", exports[1].FileName);
        using var zip = new ZipArchive(new MemoryStream(exports[1].HtmlData));
        // The clashing "About" keeps its casing and gets "-2". Four exportFullHtml calls are one
        // single-page export plus three page captures, so the popup is never captured.
        Assert.Equal(["launch-home.html", "about.html", "About-2.html"], zip.Entries.Select(e => e.FullName));
        Assert.Equal(4, Module.Invocations["exportFullHtml"].Count);
        Assert.Equal("Launch Home", cut.Find(".evnobex-lp-tab.active .evnobex-lp-tab-title").TextContent); // back on the first tab
        Assert.Empty(Module.Invocations["downloadHtml"]); // SaveMode Callback: the host alone receives it

        // SaveMode Both: the host receives the page and the browser downloads it.
        var both = Editor(ProjectOf("minimal"), p => p.Add(c => c.SaveMode, LandingPageSaveMode.Both).Add(c => c.OnExport, (LandingPageExportResult r) => exports.Add(r)));
        await Menu(both, "File", "Export Current Page as HTML");
        Assert.Equal("landing-page.html", exports[^1].FileName);
        // In Both mode downloadHtml receives the same HTML and file name the host got.
        Assert.Equal(["<html><body>page</body></html>", "landing-page.html"], Module.VerifyInvoke("downloadHtml").Arguments);
    }

    [Fact]
    public async Task A_consent_popup_exports_as_a_module_with_its_categories_frameworks_and_labels()
    {
        // Canned results for capturing the popup's content and for building the module script.
        Module.Setup<string?>("capturePopupContent", _ => true).SetResult("<div>consent</div>");
        Module.Setup<string>("buildGdprModule", _ => true).SetResult("export const consent = true;");
        var exports = new List<LandingPageExportResult>();
        var project = ProjectOf("minimal");
        project.Pages.Add(Template("gdpr-popup").Document!);
        var cut = Editor(project, p => p.Add(c => c.OnExport, (LandingPageExportResult r) => exports.Add(r)));

        Button(cut, "File", ".evnobex-lp-menubar").Click();
        // The GDPR export entry is missing while the first tab, a plain page, is active. The
        // dropdown is closed again before switching tabs.
        Assert.DoesNotContain(cut.FindAll(".evnobex-lp-menu-dropdown button"), b => b.TextContent == "Export GDPR Module (.js)"); // the page tab has no consent popup
        Button(cut, "File", ".evnobex-lp-menubar").Click();

        cut.FindAll(".evnobex-lp-tab")[1].Click();
        PageSettings(cut, "General");
        // After this toggle the snapshot lists only necessary and analytics, with necessary locked
        // and analytics not.
        Toggle(cut, "Marketing");
        Toggle(cut, "IAB TCF (display only)");
        // The surrounding spaces are trimmed, so the framework URL is stored without them.
        Field(cut, "Policy URL").QuerySelector("input")!.Input(" https://example.com/tcf ");
        Field(cut, "Shown as").QuerySelector("select")!.Change("Center modal");
        Field(cut, "Consent provider").QuerySelector("select")!.Change("Cookie Information");
        Field(cut, "\"Accept all\" label").QuerySelector("input")!.Input("Allow all");
        // A whitespace-only storage key falls back to the default key seen in the snapshot.
        Field(cut, "Storage key").QuerySelector("input")!.Input("  ");

        await Menu(cut, "File", "Export GDPR Module (.js)");
        Assert.Equal(("cookie-consent.js", "export const consent = true;"), (exports[0].FileName, Encoding.UTF8.GetString(exports[0].HtmlData)));
        // The popup payload carries its slug, the consent flag, the captured HTML and a settings
        // snapshot.
        var popup = Arg(Module.VerifyInvoke("buildGdprModule"), 0);
        Assert.Equal(("cookie-consent", true, "<div>consent</div>"), (popup.GetProperty("slug").GetString(), popup.GetProperty("isGdpr").GetBoolean(), popup.GetProperty("html").GetString()));
        var gdpr = popup.GetProperty("gdprSnapshot");
        Assert.Equal(["necessary", "analytics"], gdpr.GetProperty("categories").EnumerateArray().Select(c => c.GetProperty("category").GetString()));
        Assert.Equal([true, false], gdpr.GetProperty("categories").EnumerateArray().Select(c => c.GetProperty("locked").GetBoolean()));
        Assert.Equal("https://example.com/tcf", gdpr.GetProperty("frameworks")[0].GetProperty("url").GetString());
        // Enum settings reach JavaScript as their member names, not as numbers.
        Assert.Equal(("CenterModal", "CookieInformation"), (gdpr.GetProperty("renderLocation").GetString(), gdpr.GetProperty("externalProvider").GetString()));
        Assert.Equal(("Allow all", "Reject all", "evnobex-consent-v1", "evnobex-consent-changed"),
            (gdpr.GetProperty("acceptAll").GetString(), gdpr.GetProperty("rejectAll").GetString(), gdpr.GetProperty("storageKey").GetString(), gdpr.GetProperty("eventName").GetString()));
    }

    [Fact]
    public async Task The_html_editor_shows_the_page_with_section_markers_and_edits_become_section_overrides_until_reset()
    {
        var project = ProjectOf("minimal");
        var header = project.Pages[0].Sections[0];
        // The canned inner HTML is returned only for calls whose second argument contains the
        // header section's id.
        Module.Setup<string>("getElementInnerHtml", i => ((string)i.Arguments[1]!).Contains(header.Id))
            .SetResult("<div class=\"evnobex-lp-hero-inner\"><h1>Hi</h1><p>Text <b>bold</b></p></div>");
        var cut = Editor(project);

        Button(cut, "HTML", ".evnobex-lp-panel-tabs").Click();
        // The second toggle input switches the HTML view from the selected section to the entire
        // page.
        cut.FindAll(".evnobex-lp-editor-toggle input")[1].Change(true); // Entire page
        string Text() => cut.Find(".evnobex-lp-html-textarea").GetAttribute("value")!;
        // Each section starts with a marker comment naming its label and id. The markup is
        // re-indented by two spaces per level, with text and inline elements on their own lines.
        cut.WaitForAssertion(() => Assert.Contains($"  <!-- ══ Section: Header ({header.Id}) ══ -->\n  <div class=\"evnobex-lp-hero-inner\">\n    <h1>Hi</h1>\n    <p>\n      Text\n      <b>bold</b>\n    </p>\n  </div>", Text()));

        cut.Find(".evnobex-lp-html-textarea").Input(Text().Replace("<h1>Hi</h1>", "<h1>Hello</h1>"));
        // Edits are debounced, so the test waits, using the Saved wait, until the override lands
        // in the header's HtmlOverride.
        cut.WaitForAssertion(() => Assert.Contains("<h1>Hello</h1>", header.HtmlOverride), Saved);
        // Only the section whose markup changed gets an override, and the rendered header shows
        // the edited heading.
        Assert.Equal([header.Id], Reported!.Pages[0].Sections.Where(s => !string.IsNullOrEmpty(s.HtmlOverride)).Select(s => s.Id));
        Assert.Equal("Hello", Section(cut, header.Id).QuerySelector("h1")!.TextContent);
        // Awaiting the click lets the reset run after the render queued by the debounced save.
        await Button(cut, "Reset to structured").ClickAsync(new()); // queued behind the debounced save's render
        // Resetting sets the override to an empty string, hides the reset button and brings back
        // the structured heading.
        Assert.Equal("", header.HtmlOverride);
        Assert.Empty(cut.FindAll(".evnobex-lp-editor-reset-btn"));
        Assert.Equal("One idea, clearly told", Section(cut, header.Id).QuerySelector("h1")!.TextContent);
    }

    [Fact]
    public async Task Clone_with_ai_fetches_the_page_asks_its_questions_and_replaces_the_sections_in_one_undo_step()
    {
        var ai = new ScriptedClient();
        Services.AddSingleton<ITextAiClient>(ai);
        Services.AddSingleton<ILandingPageCloneFetcher>(new Fetcher());
        var cut = Editor(ProjectOf("minimal"));
        var original = Shown(cut);
        // The culture set here reaches the analysis prompt as its culture code.
        await Root.InvokeAsync(() => Root.Instance.CultureState.SetCurrentCulture("de-DE"));
        IElement Primary() => cut.Find(".evnobex-lp-clone .evnobex-lp-btn-primary");

        await Menu(cut, "File", "Clone with AI…");
        cut.Find(".evnobex-lp-clone-url").Input("ftp://bakery.example");
        await Primary().ClickAsync(new());
        // A non-http scheme is rejected before fetching, and the primary button turns into Retry.
        Assert.Equal(("Enter a valid http(s) URL.", "Retry"), (cut.Find(".evnobex-lp-clone .evnobex-lp-error").TextContent, Primary().TextContent));
        await Primary().ClickAsync(new());
        // Retry returns to the address step with the rejected text still in place to correct.
        Assert.Equal("ftp://bakery.example", cut.Find(".evnobex-lp-clone-url").GetAttribute("value")); // back at the address to mend it

        // The analysis: an unknown template falls back to the first page template; at most 3 questions, each with 2-4 distinct options.
        ai.Replies.Enqueue("Here you go:\n{\"suggestedTemplateId\":\"shop\",\"rationale\":\"Eine Bäckerei.\",\"clarifyingQuestions\":[" +
            "{\"id\":\"tone\",\"text\":\"Ton?\",\"options\":[{\"id\":\"warm\",\"text\":\"Warm\"},{\"id\":\"warm\",\"text\":\"Again\"},{\"id\":\"formal\",\"text\":\"Formell\"}]}," +
            "{\"id\":\"single\",\"text\":\"Nur eine?\",\"options\":[{\"id\":\"a\",\"text\":\"A\"}]}," +
            "{\"id\":\"cta\",\"text\":\"Ziel?\",\"options\":[{\"id\":\"order\",\"text\":\"Bestellen\"},{\"id\":\"visit\",\"text\":\"Besuchen\"}]}," +
            "{\"id\":\"late\",\"text\":\"Vierte?\",\"options\":[{\"id\":\"x\",\"text\":\"X\"},{\"id\":\"y\",\"text\":\"Y\"}]}]}");
        // The trailing zero-width space is removed before the address is passed to the fetcher.
        cut.Find(".evnobex-lp-clone-url").Input("https://bakery.example/\u200B");
        await Primary().ClickAsync(new());
        Assert.Equal("https://bakery.example/", Fetcher.Url);
        Assert.Contains("culture code 'de-DE'", ai.Prompts[0]);
        // The prompt includes the fetched page's title next to the culture code.
        Assert.Contains("Harbour Bakery", ai.Prompts[0]);
        Assert.Equal("Eine Bäckerei.", cut.Find(".evnobex-lp-clone-rationale").TextContent);
        var questions = cut.FindAll(".evnobex-lp-clone-question");
        // The reply parses despite the leading text. "single" has one option and is dropped, and
        // "late" is dropped too, although it would be the third valid question. So the limit takes
        // the first three questions as given before invalid ones are removed.
        Assert.Equal(["Ton?", "Ziel?"], questions.Select(q => q.Children[0].TextContent));
        // The duplicate option id "warm" keeps only its first entry.
        Assert.Equal(["Warm", "Formell"], questions[0].QuerySelectorAll("button").Select(b => b.TextContent));
        // The unknown template id "shop" falls back to the first page template.
        Assert.Equal("business-landing", cut.Find(".evnobex-lp-clone select").GetAttribute("value"));

        // Generation waits for every answer, then one undo step replaces the page with fresh ids.
        Assert.Equal(("Generate", true), (Primary().TextContent, Primary().HasAttribute("disabled")));
        Button(cut, "Warm", ".evnobex-lp-clone").Click();
        // One answer is not enough; Generate stays disabled until every shown question is
        // answered.
        Assert.True(Primary().HasAttribute("disabled"));
        Button(cut, "Bestellen", ".evnobex-lp-clone").Click();
        var generated = Template("recruitment").Sections;
        // The generated sections arrive wrapped in a json code fence, which the editor must strip
        // before parsing.
        ai.Replies.Enqueue("```json\n" + JsonSerializer.Serialize(generated) + "\n```");
        await Primary().ClickAsync(new());
        // The second prompt carries the chosen answers by their text.
        Assert.Contains("\"answerText\":\"Bestellen\"", ai.Prompts[1]);
        Assert.Empty(cut.FindAll(".evnobex-lp-clone"));
        var sections = Reported!.Pages[0].Sections;
        Assert.Equal(generated.Select(s => s.Label), sections.Select(s => s.Label));
        // The generated sections take the page with new ids, none shared with the reply.
        Assert.Empty(generated.Select(s => s.Id).Intersect(Shown(cut)));
        var roles = sections.Single(s => s.TrackingId == "open-roles");
        var grid = roles.SubComponents.Single(c => c.SubComponentType == "Grid");
        // Sub-components from the third on are re-parented to the grid's new id, and the grid
        // renders four filled cells.
        Assert.All(roles.SubComponents.Skip(2), c => Assert.Equal(grid.Id, c.ParentSubComponentId));
        Assert.Equal(4, Element(cut, grid.Id).QuerySelectorAll(".evnobex-lp-grid-cell-filled").Length);
        Button(cut, "History", ".evnobex-lp-toolbar").Click();
        // The whole replacement is recorded as one history entry, which the single undo below
        // reverts.
        Assert.Equal("Clone from URL", cut.FindAll(".evnobex-lp-history-item")[^1].TextContent);

        await Key(cut, "z");
        Assert.Equal(original, Shown(cut));
    }

    /// <summary>
    /// Records the requested address in a static field, so the test can read it after the editor
    /// calls through the registered instance.
    /// </summary>
    sealed class Fetcher : ILandingPageCloneFetcher
    {
        public static string? Url;

        public Task<LandingPageCloneFetchResult> FetchAsync(string url)
        {
            Url = url;
            // A successful fetch with a title, a description, one level-1 heading and one
            // paragraph. These fill the analysis prompt checked above.
            return Task.FromResult(new LandingPageCloneFetchResult(true, "Harbour Bakery", "Fresh bread every morning",
                [new HeadingItem(1, "Harbour Bakery")], ["Sourdough since 1998."], [], [], null));
        }
    }

    /// <summary>
    /// Answers prompts with scripted replies in order and records each prompt. Queue.Dequeue throws
    /// when a prompt arrives with no reply enqueued.
    /// </summary>
    sealed class ScriptedClient : ITextAiClient
    {
        public readonly Queue<string> Replies = new();
        public readonly List<string> Prompts = new();

        public Task<AiResult<string>> GenerateAsync(string prompt, AiCallOptions? options = null, CancellationToken ct = default)
        {
            Prompts.Add(prompt);
            return Task.FromResult(AiResult<string>.Success(Replies.Dequeue()));
        }
    }

    [Fact]
    public async Task Clone_with_ai_without_a_fetcher_or_an_ai_vendor_says_so_and_keeps_the_page()
    {
        // With neither fetcher nor AI client registered, the editor still renders and the dialog
        // still opens.
        var cut = Editor(ProjectOf("minimal")); // no fetcher registered: the editor still opens
        var sections = Shown(cut);
        await Menu(cut, "File", "Clone with AI…");
        cut.Find(".evnobex-lp-clone-url").Input("https://bakery.example/");
        await Button(cut, "Analyze", ".evnobex-lp-clone").ClickAsync(new());
        // Analyze stops with a message and shows the AI connect card instead of fetching.
        Assert.Equal("Connect an AI vendor to continue.", cut.Find(".evnobex-lp-clone p").TextContent);
        cut.FindComponent<EvnobexAiConnectCard>();

        Button(cut, "Cancel", ".evnobex-lp-clone").Click();
        Assert.Empty(cut.FindAll(".evnobex-lp-clone"));
        // Cancelling closes the dialog and leaves the sections as they were.
        Assert.Equal(sections, Shown(cut));
        await Menu(cut, "File", "Clone with AI…");
        // Reopening starts over at the address step instead of resuming the failed one.
        Assert.Single(cut.FindAll(".evnobex-lp-clone-url")); // a new start at the address
    }

    [Fact]
    public async Task On_the_public_demo_host_saving_and_opening_show_a_message_instead()
    {
        // Replaces the navigation manager, so the editor sees the demo host's base and current
        // URIs.
        Services.AddSingleton<NavigationManager>(new DemoNavigation());
        byte[]? received = null;
        var cut = Editor(ProjectOf("minimal"), p => p.Add(c => c.OnSaveBptl, (byte[] b) => received = b));

        await Key(cut, "s");
        // The guard takes effect before saving: OnSaveBptl never runs and a "Not available" dialog
        // explains why.
        Assert.Null(received);
        Assert.StartsWith("Saving .bptl files is disabled on the public demo.", cut.Find(".evnobex-dialogue[aria-label='Not available'] p").TextContent);
        Button(cut, "Close", ".evnobex-dialogue").Click();
        await Menu(cut, "File", "Open .bptl…");
        // Opening shows the same dialog and renders no file input, so no upload can start.
        Assert.Empty(cut.FindComponents<InputFile>());
        Assert.StartsWith("Opening .bptl files is disabled", cut.Find(".evnobex-dialogue[aria-label='Not available'] p").TextContent);
    }

    sealed class DemoNavigation : NavigationManager
    {
        /// <summary>
        /// Initialize sets the base URI and then the current URI, and the demo guard is checked
        /// against these.
        /// </summary>
        public DemoNavigation() => Initialize("https://www.demo-site.example/", "https://www.demo-site.example/builder");
    }
}
