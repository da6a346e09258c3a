using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.Json;
using Bunit;
using Evnobex.Ai.Abstractions;
using Evnobex.Components.Controls;
using Evnobex.Components.Tools;
using Evnobex.Components.Tools.Abstractions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;

namespace QualaRix.Tests.LandingPage;

/// <summary>Whole projects in <see cref="EvnobexLandingPage"/>: templates, loading, saving, exports, Clone with AI and the demo-host guard.</summary>
public class LandingPageProjectTests : LandingPageTestBase
{
    static readonly JsonSerializerOptions Web = new(JsonSerializerDefaults.Web);

    static JsonElement Arg(JSRuntimeInvocation invocation, int index) => JsonSerializer.SerializeToElement(invocation.Arguments[index], Web);

    static string Json(object value) => JsonSerializer.Serialize(value, Web);

    static EvnobexDialogueResult Closed(EvnobexDialogueCloseReason reason) => new() { Reason = reason };

    [Fact]
    public async Task Templates_start_a_project_with_fresh_ids_and_the_multi_page_one_keeps_its_links_between_pages()
    {
        var cut = Editor(parameters: p => p.Add(c => c.EnableTemplateSelector, true));
        Assert.True(Get<bool>(cut, "_showStartupTemplatePopup")); // an empty project offers the templates
        Module.VerifyInvoke("init");
        Assert.Equal(Get<string>(cut, "_editorId"), Module.VerifyInvoke("initDragDrop").Arguments[0]);

        await Call(cut, "OnStartupPopupTemplateSelected", "business-landing");
        var first = Doc(cut).Sections.Select(s => s.Id).ToList();
        Assert.Equal(7, first.Count);
        Assert.Equal(("Business landing", "Business landing"), (Reported!.Name, Doc(cut).Metadata.Title));
        await Call(cut, "OnTemplateSelected", new ChangeEventArgs { Value = "business-landing" });
        Assert.True(Get<bool>(cut, "_showTemplateConfirm")); // there is content to replace
        await Call(cut, "OnTemplateConfirmClosed", Closed(EvnobexDialogueCloseReason.No));
        Set(cut, "_showTemplateConfirm", false); // what the dialog's @bind-Visible does on closing
        Assert.Empty(first.Intersect(Doc(cut).Sections.Select(s => s.Id)));

        await Call(cut, "ApplyTemplateById", "presentation");
        var tabs = Get<List<LandingPageTab>>(cut, "_tabs");
        Assert.Equal(["presentation", "slide-problem", "slide-solution", "slide-next-steps"], tabs.Select(t => t.Document.Metadata.Slug));
        var overviewId = tabs[0].Document.Id;
        Assert.NotEqual(LandingPageTemplates.GetAll().Single(t => t.Id == "presentation").Pages[0].Id, overviewId);
        Assert.All(tabs.Skip(1), t => Assert.Equal(overviewId, t.Document.Menu.MenuSourcePageId));
        await Call(cut, "SwitchTab", tabs[2].Id);
        Assert.Equal(LandingPageLayout.TopMenu, ((LandingPageMenuConfig)(await Call(cut, "EffectiveMenu"))!).Layout);
        Assert.True((bool)(await Call(cut, "IsMenuItemActive", tabs[0].Document.Menu.Items[2]))!); // "Our solution" is the shown page

        // The new-page popup: a ready-made consent page as a new tab, and a template over the current page, undoably.
        Set(cut, "_newPageTemplateId", "gdpr-popup");
        await Call(cut, "CreateNewPageTab");
        Assert.Equal(5, tabs.Count);
        Assert.Equal((LandingPageBehavior.Popup, true, "GDPR cookie consent"), (Doc(cut).Behavior, Doc(cut).IsGdpr, Doc(cut).Metadata.Title));
        Set(cut, "_newPageTemplateId", "empty-popup");
        var before = Doc(cut).Sections.ToList();
        await Call(cut, "OverrideCurrentPage");
        Assert.Equal("<h2>Popup title</h2><p>Write your message here.</p>", Value(Doc(cut).Sections[0].SubComponents[0], "content"));
        await Call(cut, "OnKeyDown", "z", true, false);
        Assert.Equal(before, Doc(cut).Sections);
    }

    [Fact]
    public async Task Projects_load_from_bytes_a_url_or_a_file_and_bytes_that_are_no_project_change_nothing()
    {
        var saved = ProjectOf("portfolio", "Portfolio site");
        var bytes = BptlSerializer.Serialize(saved);
        Services.AddSingleton(new HttpClient(new BytesHandler("http://localhost/samples/site.bptl", bytes)));

        var fromData = Editor(parameters: p => p.Add(c => c.InitialBptlData, bytes));
        Assert.Equal(6, Doc(fromData).Sections.Count);

        var fromUrl = Editor(parameters: p => p.Add(c => c.InitialBptlUrl, "samples/site.bptl"));
        fromUrl.WaitForAssertion(() => Assert.Equal("Portfolio site", Get<LandingPageProject>(fromUrl, "_project").Name));

        var cut = Editor(ProjectOf("minimal"));
        var minimal = Doc(cut);
        await Call(cut, "OnBptlFileUploaded", new List<EvnobexUploadFile> { new() { BrowserFile = new File("x.bptl", [1, 2, 3]) } });
        Assert.Same(minimal, Doc(cut));
        await Call(cut, "OnBptlFileUploaded", new List<EvnobexUploadFile> { new() { BrowserFile = new File("site.bptl", bytes) } });
        Assert.Equal(Json(saved.Pages[0].Sections), Json(Doc(cut).Sections));
        Assert.Same(Reported, Get<LandingPageProject>(cut, "_project"));
    }

    sealed class BytesHandler(string url, byte[] bytes) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct) =>
            Task.FromResult(request.RequestUri!.ToString() == url
                ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(bytes) }
                : new HttpResponseMessage(HttpStatusCode.NotFound));
    }

    sealed class File(string name, byte[] content) : IBrowserFile
    {
        public string Name => name;
        public DateTimeOffset LastModified => DateTimeOffset.Now;
        public long Size => content.Length;
        public string ContentType => "application/octet-stream";
        public Stream OpenReadStream(long maxAllowedSize = 512000, CancellationToken cancellationToken = default) => new MemoryStream(content);
    }

    [Fact]
    public async Task Saving_hands_the_bptl_to_the_host_and_downloads_it_when_asked_or_when_nobody_listens()
    {
        byte[]? received = null;
        var cut = Editor(ProjectOf("minimal", "My Page!"), p => p
            .Add(c => c.SaveMode, LandingPageSaveMode.Callback)
            .Add(c => c.OnSaveBptl, (byte[] b) => received = b));

        await Call(cut, "OnKeyDown", "s", true, false);
        Assert.Equal(Json(Get<LandingPageProject>(cut, "_project")), Json(BptlSerializer.DeserializeProject(received!)!));
        Assert.Empty(Module.Invocations["downloadBytesBase64"]);

        await Call(cut, "OnKeyDown", "s", true, true); // Save As always downloads
        var download = Module.VerifyInvoke("downloadBytesBase64");
        Assert.Equal(("my-page-.bptl", "application/octet-stream"), (download.Arguments[1], download.Arguments[2]));
        Assert.Equal("My Page!", BptlSerializer.DeserializeProject(Convert.FromBase64String((string)download.Arguments[0]!))!.Name);

        var unheard = Editor(ProjectOf("minimal"), p => p.Add(c => c.SaveMode, LandingPageSaveMode.Callback));
        await Call(unheard, "SaveBptl", false);
        Assert.Equal("demo.bptl", Module.Invocations["downloadBytesBase64"][^1].Arguments[1]);
    }

    [Fact]
    public async Task Exports_give_the_page_html_and_a_zip_of_all_pages_named_after_their_slugs()
    {
        Module.Setup<string?>("exportFullHtml", _ => true).SetResult("<html><body>page</body></html>");
        var exports = new List<LandingPageExportResult>();
        var project = ProjectOf("minimal", "Launch Site");
        project.Pages[0].Metadata.Slug = "";
        project.Pages[0].RemoteGdprUrl = "https://cdn.example.com/gdpr.js";
        project.Pages.Add(new LandingPageDocument { Metadata = { Title = "About", Slug = "about" } });
        project.Pages.Add(new LandingPageDocument { Metadata = { Title = "Team", Slug = "About" } });
        project.Pages.Add(new LandingPageDocument { Behavior = LandingPageBehavior.Popup, Sections = LandingPageTemplates.GetAll().Single(t => t.Id == "empty-popup").Sections });
        var cut = Editor(project, p => p.Add(c => c.OnExport, (LandingPageExportResult r) => exports.Add(r)));

        await Call(cut, "ExportHtml");
        Assert.Equal("landing-page.html", exports[0].FileName);
        Assert.Equal("<html><body>page</body></html>", Encoding.UTF8.GetString(exports[0].HtmlData));
        var call = Module.VerifyInvoke("exportFullHtml");
        Assert.Equal(Get<string>(cut, "_editorId"), call.Arguments[0]);
        Assert.Equal("https://cdn.example.com/gdpr.js", call.Arguments[6]);
        Assert.StartsWith("// Top-of-page JavaScript", Arg(call, 4).GetProperty("topJs").GetString());

        // Each page tab is rendered and captured in turn; a page without a slug gets one from its title.
        project.Pages[0].Metadata.Title = "Launch Home";
        await Call(cut, "ExportProjectZip");
        Assert.Equal("launch-site.zip", exports[1].FileName);
        using var zip = new ZipArchive(new MemoryStream(exports[1].HtmlData));
        Assert.Equal(["launch-home.html", "about.html", "About-2.html"], zip.Entries.Select(e => e.FullName));
        Assert.Equal(4, Module.Invocations["exportFullHtml"].Count);
        Assert.Equal(Get<List<LandingPageTab>>(cut, "_tabs")[0].Id, Get<Guid>(cut, "_activeTabId")); // back on the first tab
    }

    [Fact]
    public async Task A_consent_popup_exports_as_a_module_with_its_categories_frameworks_and_labels()
    {
        Module.Setup<string?>("capturePopupContent", _ => true).SetResult("<div>consent</div>");
        Module.Setup<string>("buildGdprModule", _ => true).SetResult("export const consent = true;");
        var exports = new List<LandingPageExportResult>();
        var project = ProjectOf("minimal");
        project.Pages.Add(LandingPageTemplates.GetAll().Single(t => t.Id == "gdpr-popup").Document!);
        var cut = Editor(project, p => p.Add(c => c.OnExport, (LandingPageExportResult r) => exports.Add(r)));

        await Call(cut, "ExportGdprModule"); // the page tab has no consent popup
        Assert.Empty(exports);

        await Call(cut, "SwitchTab", Get<List<LandingPageTab>>(cut, "_tabs")[1].Id);
        await Call(cut, "OnGdprCategoryToggled", GdprConsentCategory.Marketing, false);
        await Call(cut, "OnGdprCategoryToggled", GdprConsentCategory.Necessary, false); // always on
        await Call(cut, "OnGdprFrameworkToggled", GdprFrameworkBadge.IabTcf, true);
        await Call(cut, "OnGdprFrameworkUrlChanged", "IabTcf", " https://example.com/tcf ");
        await Call(cut, "OnGdprRenderLocationChanged", "Center modal");
        await Call(cut, "OnGdprProviderChanged", "Cookie Information");
        await Call(cut, "OnGdprAcceptAllLabelChanged", "Allow all");
        await Call(cut, "OnGdprStorageKeyChanged", "  ");

        await Call(cut, "ExportGdprModule");
        Assert.Equal(("cookie-consent.js", "export const consent = true;"), (exports[0].FileName, Encoding.UTF8.GetString(exports[0].HtmlData)));
        var popup = Arg(Module.VerifyInvoke("buildGdprModule"), 0);
        Assert.Equal(("cookie-consent", true, "<div>consent</div>"), (popup.GetProperty("slug").GetString(), popup.GetProperty("isGdpr").GetBoolean(), popup.GetProperty("html").GetString()));
        var gdpr = popup.GetProperty("gdprSnapshot");
        Assert.Equal(["necessary", "analytics"], gdpr.GetProperty("categories").EnumerateArray().Select(c => c.GetProperty("category").GetString()));
        Assert.Equal([true, false], gdpr.GetProperty("categories").EnumerateArray().Select(c => c.GetProperty("locked").GetBoolean()));
        Assert.Equal("https://example.com/tcf", gdpr.GetProperty("frameworks")[0].GetProperty("url").GetString());
        Assert.Equal(("CenterModal", "CookieInformation"), (gdpr.GetProperty("renderLocation").GetString(), gdpr.GetProperty("externalProvider").GetString()));
        Assert.Equal(("Allow all", "Reject all", "evnobex-consent-v1", "evnobex-consent-changed"),
            (gdpr.GetProperty("acceptAll").GetString(), gdpr.GetProperty("rejectAll").GetString(), gdpr.GetProperty("storageKey").GetString(), gdpr.GetProperty("eventName").GetString()));
    }

    [Fact]
    public async Task The_html_editor_shows_the_page_with_section_markers_and_edits_become_section_overrides_until_reset()
    {
        var project = ProjectOf("minimal");
        var header = project.Pages[0].Sections[0];
        Module.Setup<string>("getElementInnerHtml", i => ((string)i.Arguments[1]!).Contains(header.Id))
            .SetResult("<div class=\"evnobex-lp-hero-inner\"><h1>Hi</h1><p>Text <b>bold</b></p></div>");
        var cut = Editor(project);

        await Call(cut, "OnHtmlEditorPageModeClick");
        await Call(cut, "LoadPageHtmlAsync");
        var html = Get<string>(cut, "_htmlEditorContent");
        Assert.Contains($"  <!-- ══ Section: Header ({header.Id}) ══ -->\n  <div class=\"evnobex-lp-hero-inner\">\n    <h1>Hi</h1>\n    <p>\n      Text\n      <b>bold</b>\n    </p>\n  </div>", html);

        Set(cut, "_htmlEditorContent", html.Replace("<h1>Hi</h1>", "<h1>Hello</h1>"));
        await Call(cut, "SaveHtmlEditorContent");
        Assert.Contains("<h1>Hello</h1>", header.HtmlOverride);
        Assert.Equal([header], Doc(cut).Sections.Where(s => !string.IsNullOrEmpty(s.HtmlOverride)));
        Assert.True((bool)(await Call(cut, "HasAnyHtmlOverride"))!);
        await Call(cut, "ResetHtmlOverride");
        Assert.Equal("", header.HtmlOverride);
    }

    [Fact]
    public async Task Clone_with_ai_fetches_the_page_asks_its_questions_and_replaces_the_sections_in_one_undo_step()
    {
        var ai = new ScriptedClient();
        Services.AddSingleton<ITextAiClient>(ai);
        Services.AddSingleton<ILandingPageCloneFetcher>(new Fetcher());
        var cut = Editor(ProjectOf("minimal"));
        await Root.InvokeAsync(() => Root.Instance.CultureState.SetCurrentCulture("de-DE"));
        var original = Doc(cut).Sections.ToList();

        await Call(cut, "OpenCloneWithAi");
        Set(cut, "_cloneUrl", "ftp://bakery.example");
        await Call(cut, "OnCloneWithAiClosed", Closed(EvnobexDialogueCloseReason.Ok));
        Assert.Equal((CloneWithAiPhase.Error, "Enter a valid http(s) URL."), (Get<CloneWithAiPhase>(cut, "_cloneWithAiPhase"), Get<string>(cut, "_cloneErrorMessage")));
        Assert.Equal("Retry", Get<string>(cut, "CloneYesLabel"));
        await Call(cut, "OnCloneWithAiClosed", Closed(EvnobexDialogueCloseReason.Ok));
        Assert.Equal(CloneWithAiPhase.Input, Get<CloneWithAiPhase>(cut, "_cloneWithAiPhase"));

        // The analysis: an unknown template falls back to the first page template; at most 3 questions, each with 2-4 distinct options.
        ai.Replies.Enqueue("Here you go:\n{\"suggestedTemplateId\":\"shop\",\"rationale\":\"Eine Bäckerei.\",\"clarifyingQuestions\":[" +
            "{\"id\":\"tone\",\"text\":\"Ton?\",\"options\":[{\"id\":\"warm\",\"text\":\"Warm\"},{\"id\":\"warm\",\"text\":\"Again\"},{\"id\":\"formal\",\"text\":\"Formell\"}]}," +
            "{\"id\":\"single\",\"text\":\"Nur eine?\",\"options\":[{\"id\":\"a\",\"text\":\"A\"}]}," +
            "{\"id\":\"cta\",\"text\":\"Ziel?\",\"options\":[{\"id\":\"order\",\"text\":\"Bestellen\"},{\"id\":\"visit\",\"text\":\"Besuchen\"}]}," +
            "{\"id\":\"late\",\"text\":\"Vierte?\",\"options\":[{\"id\":\"x\",\"text\":\"X\"},{\"id\":\"y\",\"text\":\"Y\"}]}]}");
        Set(cut, "_cloneUrl", "https://bakery.example/\u200B");
        await Call(cut, "OnCloneWithAiClosed", Closed(EvnobexDialogueCloseReason.Ok));
        Assert.Equal(CloneWithAiPhase.Review, Get<CloneWithAiPhase>(cut, "_cloneWithAiPhase"));
        Assert.Equal("https://bakery.example/", Fetcher.Url);
        Assert.Contains("culture code 'de-DE'", ai.Prompts[0]);
        Assert.Contains("Harbour Bakery", ai.Prompts[0]);
        var analysis = Get<CloneWithAiAnalysis>(cut, "_cloneAnalysisResult");
        Assert.Equal(["tone", "cta"], analysis.ClarifyingQuestions.Select(q => q.Id));
        Assert.Equal(["warm", "formal"], analysis.ClarifyingQuestions[0].Options.Select(o => o.Id));
        Assert.Equal(("business-landing", "Generate"), (Get<string>(cut, "_cloneChosenTemplateId"), Get<string>(cut, "CloneYesLabel")));

        // Generation waits for every answer, then one undo step replaces the page with fresh ids.
        await Call(cut, "OnCloneWithAiClosed", Closed(EvnobexDialogueCloseReason.Ok));
        Assert.Single(ai.Prompts);
        var answers = Get<Dictionary<string, string>>(cut, "_cloneSelectedAnswers");
        answers["tone"] = "warm";
        answers["cta"] = "order";
        var generated = LandingPageTemplates.GetAll().Single(t => t.Id == "recruitment").Sections;
        ai.Replies.Enqueue("```json\n" + JsonSerializer.Serialize(generated) + "\n```");
        await Call(cut, "OnCloneWithAiClosed", Closed(EvnobexDialogueCloseReason.Ok));
        Assert.Contains("\"answerText\":\"Bestellen\"", ai.Prompts[1]);
        Assert.False(Get<bool>(cut, "_showCloneWithAiDialog"));
        var sections = Doc(cut).Sections;
        Assert.Equal(generated.Select(s => s.Label), sections.Select(s => s.Label));
        Assert.Empty(generated.Select(s => s.Id).Intersect(sections.Select(s => s.Id)));
        var roles = sections.Single(s => s.TrackingId == "open-roles");
        var grid = roles.SubComponents.Single(c => c.SubComponentType == "Grid");
        Assert.All(roles.SubComponents.Skip(2), c => Assert.Equal(grid.Id, c.ParentSubComponentId));
        Assert.Equal("Clone from URL", History(cut).History[^1].Description);

        await Call(cut, "OnKeyDown", "z", true, false);
        Assert.Equal(original, Doc(cut).Sections);
    }

    sealed class Fetcher : ILandingPageCloneFetcher
    {
        public static string? Url;

        public Task<LandingPageCloneFetchResult> FetchAsync(string url)
        {
            Url = url;
            return Task.FromResult(new LandingPageCloneFetchResult(true, "Harbour Bakery", "Fresh bread every morning",
                [new HeadingItem(1, "Harbour Bakery")], ["Sourdough since 1998."], [], [], null));
        }
    }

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
        var cut = Editor(ProjectOf("minimal")); // no fetcher registered: the editor still opens
        var sections = Doc(cut).Sections.ToList();
        await Call(cut, "OpenCloneWithAi");
        Set(cut, "_cloneUrl", "https://bakery.example/");
        await Call(cut, "OnCloneWithAiClosed", Closed(EvnobexDialogueCloseReason.Ok));
        Assert.Equal(CloneWithAiPhase.NoKey, Get<CloneWithAiPhase>(cut, "_cloneWithAiPhase"));

        await Call(cut, "OnCloneWithAiClosed", Closed(EvnobexDialogueCloseReason.Cancel));
        Assert.Equal((false, CloneWithAiPhase.Input), (Get<bool>(cut, "_showCloneWithAiDialog"), Get<CloneWithAiPhase>(cut, "_cloneWithAiPhase")));
        Assert.Equal(sections, Doc(cut).Sections);
    }

    [Fact]
    public async Task On_the_public_demo_host_saving_and_opening_show_a_message_instead()
    {
        Services.AddSingleton<NavigationManager>(new DemoNavigation());
        byte[]? received = null;
        var cut = Editor(ProjectOf("minimal"), p => p.Add(c => c.OnSaveBptl, (byte[] b) => received = b));

        await Call(cut, "OnKeyDown", "s", true, false);
        Assert.Null(received);
        Assert.True(Get<bool>(cut, "_showDemoFileOpsDialog"));
        Assert.StartsWith("Saving .bptl files is disabled on the public demo.", Get<string>(cut, "_demoFileOpsMessage"));
        Set(cut, "_showDemoFileOpsDialog", false);
        await Call(cut, "OnKeyDown", "o", true, false);
        Assert.False(Get<bool>(cut, "_showBptlFileInput"));
        Assert.StartsWith("Opening .bptl files is disabled", Get<string>(cut, "_demoFileOpsMessage"));
    }

    sealed class DemoNavigation : NavigationManager
    {
        public DemoNavigation() => Initialize("https://www.demo-site.example/", "https://www.demo-site.example/builder");
    }
}
