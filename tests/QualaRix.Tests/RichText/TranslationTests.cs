/*
 * Tests the HTML translator against the stub-llm chat-completions route, which the
 * ExampleOnKestrel fixture serves on a real port, and then tests one-shot translation through the
 * rich text editor under bUnit. The translator is called directly with a target language, an API
 * key, the endpoint, a model name, an optional prompt and a progress sink. The stub puts a "[lang]
 * " marker before each text run, so the expected output is the input with those markers added.
 * Progress goes to a synchronous collector, so every report is already in the list when the
 * awaited call returns.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Bunit;
using Evnobex.Components.Tools;
using QualaRix.Tests.ServerMonitor;

namespace QualaRix.Tests.RichText;

/// <summary>The LLM translator against the example host's stand-in endpoint on a real port, and OneShot translation in the editor.</summary>
public class TranslationTests(ExampleOnKestrel example) : BunitContext, IClassFixture<ExampleOnKestrel>
{
    /// <summary>
    /// Resolves against the fixture's base address, which carries the port Kestrel picked at
    /// start-up, so the translator reaches the same in-process host as the hub tests.
    /// </summary>
    string Endpoint => new Uri(example.ClientOptions.BaseAddress, "stub-llm/v1/chat/completions").ToString();

    /// <summary>Collects reports synchronously (Progress&lt;T&gt; would post them later).</summary>
    sealed class Reports : IProgress<LlmTranslationProgress>
    {
        public List<LlmTranslationProgress> All { get; } = [];
        /// <summary>
        /// Appends on the calling thread, so All holds every report in call order as soon as
        /// TranslateHtmlAsync completes.
        /// </summary>
        public void Report(LlmTranslationProgress value) => All.Add(value);
    }

    /// <summary>
    /// Builds a paragraph exactly chars long: 3 for the opening tag, chars - 7 x's and 4 for the
    /// closing tag, so Paragraph(600) is 600 characters; a value below 7 makes new string throw.
    /// </summary>
    static string Paragraph(int chars) => "<p>" + new string('x', chars - 7) + "</p>";

    [Fact]
    public async Task Html_is_sent_in_chunks_cut_between_top_level_elements_with_progress_before_and_after_each()
    {
        // Pieces join while they fit in 1000 characters: 600 | 600 + 300 | 300 + the list (one piece) | 1500 (alone).
        var list = "<ul><li>one <b>bold</b></li><li>two<br>lines</li></ul>";
        // The sizes are 600, 600, 300, 300, 54 for the list and 1500, giving four chunks: 600
        // alone because 600 + 600 passes 1000, then 900, then 354, then 1500 sent whole.
        var html = Paragraph(600) + Paragraph(600) + Paragraph(300) + Paragraph(300) + list + Paragraph(1500);
        var reports = new Reports();

        var translated = await new EvnobexLlmTranslator().TranslateHtmlAsync(html, "de", "sk-any", Endpoint, "stand-in", null, reports);

        // There is one report before any chunk and one after each of the four, so the percentage
        // steps by 100 / 4 = 25.
        Assert.Equal([(0, 0f), (1, 25f), (2, 50f), (3, 75f), (4, 100f)], reports.All.Select(r => (r.CompletedChunks, r.PercentComplete)));
        Assert.All(reports.All, r => Assert.Equal(4, r.TotalChunks));
        // The stub marks each text run that follows an opening tag or a <br>, nested list items
        // included, so each such run must come back prefixed.
        Assert.Equal(html.Replace("<p>x", "<p>[de] x").Replace("<li>one", "<li>[de] one").Replace("<b>bold", "<b>[de] bold")
            .Replace("<li>two", "<li>[de] two").Replace("<br>lines", "<br>[de] lines"), translated);
    }

    [Fact]
    public async Task Bare_text_is_a_chunk_of_its_own_kind_and_empty_html_sends_nothing()
    {
        var reports = new Reports();
        // Text without tags still forms one chunk, and a custom prompt leaves the stub's reply
        // unchanged.
        Assert.Equal("[sv] plain words", await new EvnobexLlmTranslator().TranslateHtmlAsync("plain words", "sv", "k", Endpoint, "m", "Custom prompt", reports));
        Assert.Equal(1, reports.All.Last().TotalChunks);

        var none = new Reports();
        Assert.Equal("", await new EvnobexLlmTranslator().TranslateHtmlAsync("", "sv", "k", Endpoint, "m", null, none));
        // Empty input yields an empty result and exactly one report of zero out of zero chunks.
        Assert.Equal([(0, 0)], none.All.Select(r => (r.TotalChunks, r.CompletedChunks)));
    }

    [Fact]
    public async Task The_stand_in_answers_chat_completions_only_with_a_key_and_a_refusal_fails_the_translation()
    {
        using var client = example.CreateClient();
        var request = new
        {
            model = "stand-in",
            messages = new[] { new { role = "system", content = "Translate." }, new { role = "user", content = "Target language: fr\n\n<h1>Hello</h1> <p>big <i>world</i></p>" } }
        };

        using var refused = await client.PostAsJsonAsync("/stub-llm/v1/chat/completions", request);
        Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);

        client.DefaultRequestHeaders.Authorization = new("Bearer", "sk-x");
        using var answered = await client.PostAsJsonAsync("/stub-llm/v1/chat/completions", request);
        var json = await answered.Content.ReadFromJsonAsync<JsonElement>();
        Assert.Equal("chat.completion", json.GetProperty("object").GetString());
        Assert.Equal("stand-in", json.GetProperty("model").GetString());
        var message = json.GetProperty("choices")[0].GetProperty("message");
        Assert.Equal("assistant", message.GetProperty("role").GetString());
        // Only the HTML after the "Target language" header comes back, with a marker before every
        // text run, including the one in the nested <i>.
        Assert.Equal("<h1>[fr] Hello</h1> <p>[fr] big <i>[fr] world</i></p>", message.GetProperty("content").GetString());

        // An empty key is refused like the headerless post above, and the translator raises that
        // refusal as HttpRequestException instead of returning text.
        await Assert.ThrowsAsync<HttpRequestException>(() =>
            new EvnobexLlmTranslator().TranslateHtmlAsync("<p>x</p>", "fr", "", Endpoint, "m", null, new Reports()));
    }

    [Fact]
    public void One_shot_translation_switches_the_editor_keeps_the_source_and_tells_the_parent()
    {
        // Loose mode lets unconfigured calls such as setContent succeed while still recording
        // them; only getHtml needs a result, the source HTML to translate.
        JSInterop.Mode = JSRuntimeMode.Loose;
        var module = JSInterop.SetupModule("./_content/QualaRix/js/evnobexRichTextEditor.js");
        module.Setup<string>("getHtml", _ => true).SetResult("<p>Good morning</p>");
        var active = new List<string>();
        Dictionary<string, string>? content = null;
        var progress = new List<(int, int, string)>();

        var cut = Render<EvnobexRichTextEditor>(p => p
            .Add(c => c.Mode, RteMode.Widget).Add(c => c.LanguageMode, RteLanguageMode.OneShot)
            .Add(c => c.AvailableLanguages, ["en", "sv"]).Add(c => c.ActiveLanguage, "en")
            .Add(c => c.LlmConfig, new RteLlmConfig { ApiKey = "sk-any", EndpointUrl = Endpoint, ModelName = "stand-in" })
            .Add(c => c.ActiveLanguageChanged, active.Add)
            .Add(c => c.LanguageContentChanged, d => content = d)
            .Add(c => c.OnTranslationProgress, p => progress.Add((p.CompletedChunks, p.TotalChunks, p.TargetLanguage))));
        string id = cut.Find(".evnobex-rte-editor").Id!;

        // Opens the sixth toolbar dropdown; its list offers only Svenska, since English is already
        // active.
        cut.FindAll(".evnobex-rte-toolbar .evnobex-dropdown")[5].QuerySelector(".evnobex-dropdown-icon-btn")!.Click();
        Assert.Equal(["Svenska"], cut.FindAll(".evnobex-dropdown-popup .evnobex-dropdown-item").Select(i => i.TextContent.Trim()));
        cut.FindAll(".evnobex-dropdown-popup .evnobex-dropdown-item")[0].Click();

        // The translation goes over HTTP to the fixture, so the language switch is awaited rather
        // than checked right after the click.
        cut.WaitForAssertion(() => Assert.Equal(["sv"], active), TimeSpan.FromSeconds(15));
        Assert.Equal([id, "<p>[sv] Good morning</p>"], module.Invocations["setContent"].Last().Arguments);
        // LanguageContentChanged receives both versions: the untouched English source and the
        // Swedish result.
        Assert.Equal(new Dictionary<string, string> { ["en"] = "<p>Good morning</p>", ["sv"] = "<p>[sv] Good morning</p>" }, content);
        cut.WaitForAssertion(() => Assert.Equal([(0, 1, "sv"), (1, 1, "sv")], progress));
        Assert.Equal("Svenska", cut.FindAll(".evnobex-rte-toolbar .evnobex-dropdown-input")[4].GetAttribute("value"));
    }
}
