/*
 * Runs the landing page editor's Clone with AI flow and its AI chat panel against the example's
 * own page fetcher and a registered AI client factory. The constructor gives the fetcher an
 * HttpClient built on SiteHandler, which serves the example web root's sample page for one address
 * and 404 for every other address. Most tests set up sessionStorage.getItem for the key entry
 * before they start. The first test instead connects through the card that Analyze brings up, and
 * the flow resumes once the key is activated.
 */
using System.Net;
using System.Text;
using Bunit;
using Evnobex.Ai;
using Evnobex.Ai.Abstractions;
using Evnobex.Components.Ai;
using Evnobex.Components.Tools;
using Evnobex.Components.Tools.Abstractions;
using Microsoft.Extensions.DependencyInjection;
using QualaRix.Example;
using QualaRix.Stubs.Ai;

namespace QualaRix.Tests.LandingPage;

/// <summary>
/// Clone with AI as the example host joins it: the example's fetcher reading the page it serves, and the stand-in
/// vendor behind the connect card; the AI chat helper on the same vendor.
/// </summary>
public class LandingPageCloneExampleTests : LandingPageTestBase
{
    /// <summary>
    /// The only address for which SiteHandler returns the sample page.
    /// </summary>
    const string SampleUrl = "http://site.example/landing/sample-product.html";
    /// <summary>
    /// The session storage entry that the tests set up with a key value before using the AI
    /// features.
    /// </summary>
    const string KeyStorage = "evnobex.ai.byok.openai";

    public LandingPageCloneExampleTests()
    {
        // The AI services are registered with the client factory replaced, so every AI call
        // reaches StandInAiClientFactory.
        Services.AddEvnobexAi(o => o.Services.AddSingleton<IAiClientFactory, StandInAiClientFactory>());
        // The sample page is read from the example's web root on disk, so the fetcher receives the
        // same HTML the example serves.
        var sample = File.ReadAllText(Path.Combine(new Banner.BannerProducerPageTests.ExampleWebRoot().WebRootPath, "landing", "sample-product.html"));
        Services.AddSingleton<ILandingPageCloneFetcher>(new LandingPageCloneFetcher(new HttpClient(new SiteHandler(sample))));
    }

    [Fact]
    public async Task A_key_pasted_on_the_connect_card_lets_the_sample_page_be_cloned_into_the_chosen_template_in_one_undo_step()
    {
        var cut = Editor(ProjectOf("minimal"));
        var original = Shown(cut);
        await Menu(cut, "File", "Clone with AI…");
        cut.Find(".evnobex-lp-clone-url").Input(SampleUrl);
        await Button(cut, "Analyze", ".evnobex-lp-clone").ClickAsync(new());
        // With no key stored yet, Analyze brings up the connect card instead of analysing the
        // page.
        var card = cut.FindComponent<EvnobexAiConnectCard>();

        // Set up before activation, so the key reads back once the card is activated.
        JSInterop.Setup<string?>("sessionStorage.getItem", KeyStorage).SetResult("sk-test-12345");
        card.Find("select").Change("OpenAI");
        card.Find("input").Change("sk-test-12345");
        await card.Find(".evnobex-ai-connect-activate").ClickAsync(new());
        Assert.Equal(SampleUrl, cut.Find(".evnobex-lp-clone-url").GetAttribute("value")); // on again, with the address kept

        await Button(cut, "Analyze", ".evnobex-lp-clone").ClickAsync(new());
        // The analysis picks a template and shows it as the select's value.
        Assert.Equal("product-showcase", cut.Find(".evnobex-lp-clone select").GetAttribute("value"));
        Assert.StartsWith("“Fellstone 14", cut.Find(".evnobex-lp-clone-rationale").TextContent);
        var question = Assert.Single(cut.FindAll(".evnobex-lp-clone-question"));
        // The analysis asks one question with two answers to choose from.
        Assert.Equal(2, question.QuerySelectorAll("button").Length);

        question.QuerySelector("button")!.Click();
        await Button(cut, "Generate", ".evnobex-lp-clone").ClickAsync(new());
        // Generate closes the dialog and rewrites the page from the cloned content.
        Assert.Empty(cut.FindAll(".evnobex-lp-clone"));
        var headings = cut.FindAll(".evnobex-lp-viewport-frame h1, .evnobex-lp-viewport-frame h2").Select(h => h.TextContent).ToList();
        Assert.Equal(["Fellstone 14", "A battery for two days away"], headings.Take(2));
        Assert.Contains(cut.FindAll(".evnobex-lp-viewport-frame p"), p => p.TextContent.StartsWith("The laptop that lasts the weekend"));

        await Key(cut, "z");
        // One undo returns the page to what it showed before, so the whole clone was a single
        // step.
        Assert.Equal(original, Shown(cut));
    }

    [Fact]
    public async Task A_page_that_answers_404_ends_in_its_message_and_leaves_the_page()
    {
        JSInterop.Setup<string?>("sessionStorage.getItem", KeyStorage).SetResult("sk-test-12345");
        var cut = Editor(ProjectOf("minimal"));
        var original = Shown(cut);
        await Menu(cut, "File", "Clone with AI…");
        cut.Find(".evnobex-lp-clone-url").Input("http://site.example/landing/missing.html");
        await Button(cut, "Analyze", ".evnobex-lp-clone").ClickAsync(new());

        // The 404 from SiteHandler ends the flow with its status shown as the dialog's error
        // message.
        Assert.Equal("The page answered 404 Not Found.", cut.Find(".evnobex-lp-clone .evnobex-lp-error").TextContent);
        // A failed fetch leaves the page as it was.
        Assert.Equal(original, Shown(cut));
    }

    [Fact]
    public async Task The_toolbar_opens_the_ai_chat_helper_which_answers_through_the_vendor()
    {
        JSInterop.Setup<string?>("sessionStorage.getItem", KeyStorage).SetResult("sk-test-12345");
        var cut = Editor(ProjectOf("minimal"));

        Button(cut, "AI assistant", ".evnobex-lp-toolbar").Click();
        var panel = cut.FindComponent<EvnobexAiChatPanel>();
        Assert.StartsWith("You are an in-canvas design assistant for a landing-page builder.", panel.Instance.SystemPrompt);
        panel.WaitForElement(".evnobex-ai-chat-input").Input("Write a headline for a bakery");
        await panel.Find(".evnobex-ai-chat-sendrow .evnobex-ai-chat-btn").ClickAsync(new());
        // The reply arrives asynchronously, so the check waits until it appears. The reply carries
        // a model label and quotes the question back.
        panel.WaitForAssertion(() => Assert.StartsWith("[default model] You asked: \"Write a headline for a bakery\"",
            panel.FindAll(".evnobex-ai-chat-bubble-ai .evnobex-ai-chat-bubble-text").Last().TextContent));
    }

    /// <summary>The example site: the sample page it serves, and 404 for anything else.</summary>
    sealed class SiteHandler(string sample) : HttpMessageHandler
    {
        /// <summary>
        /// Matches the full address string. Every other address gets 404 with no content, and each
        /// response carries its request so the status can be reported against it.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct) =>
            Task.FromResult(request.RequestUri!.ToString() == SampleUrl
                ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(sample, Encoding.UTF8, "text/html"), RequestMessage = request }
                : new HttpResponseMessage(HttpStatusCode.NotFound) { RequestMessage = request });
    }
}
