/*
 * Tests the theme builder's AI dialog on the example page and rendered alone. The constructor
 * registers the AI services with StandInAiClientFactory as the vendor factory and a scripted
 * ITextAiClient, so each test chooses its path by whether sessionStorage returns a vendor key.
 * With a key the vendor client answers; without one the scripted client returns the Reply the test
 * set and records the prompt. Generate opens the dialog, types the description, picks a scope and
 * clicks generate, and the assertions then read the status line, the error text and the CSS custom
 * properties in the preview's style.
 */
using System.Text.RegularExpressions;
using Bunit;
using Evnobex.Ai;
using Evnobex.Ai.Abstractions;
using Evnobex.Components.Common;
using Evnobex.Components.Tools;
using Evnobex.Services;
using Evnobex.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using QualaRix.Stubs.Ai;
using ThemeBuilderPage = QualaRix.Example.Components.Pages.ThemeBuilder;

namespace QualaRix.Tests.Theming;

/// <summary>
/// The AI theme: the page's stand-in vendor through <see cref="IAiClientFactory"/> with the key from sessionStorage, and the
/// rules for the reply, checked with a registered text client that answers what each test gives it.
/// </summary>
public class ThemeBuilderAiTests : BunitContext, IClassFixture<WebApplicationFactory<Program>>
{
    /// <summary>
    /// Shared by every test method in the instance: a test sets Reply before generating and reads
    /// Prompt afterwards.
    /// </summary>
    readonly ScriptedTextClient _client = new();

    public ThemeBuilderAiTests(WebApplicationFactory<Program> factory)
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        // The builder's JS module is set up through the path constant shared with the editing
        // tests.
        JSInterop.SetupModule(ThemeBuilderEditingTests.Module);
        Services.AddSingleton(factory.CreateClient());
        Services.AddSingleton<IJavascriptService>(new EvnobexJavascriptService(JSInterop.JSRuntime));
        Services.AddEvnobexAi(o => o.Services.AddSingleton<IAiClientFactory, StandInAiClientFactory>());
        Services.AddSingleton<ITextAiClient>(_client); // used only when no vendor key is found
        // Components that read RendererInfo see an interactive server renderer.
        SetRendererInfo(new RendererInfo("Server", true));
    }

    /// <summary>Answers with the reply the test sets and keeps the prompt it got.</summary>
    sealed class ScriptedTextClient : ITextAiClient
    {
        /// <summary>
        /// Defaults to a successful empty reply, which the builder reports as no response.
        /// </summary>
        public AiResult<string> Reply { get; set; } = AiResult<string>.Success("");
        /// <summary>
        /// Only the latest prompt is kept; null means the client was never called.
        /// </summary>
        public string? Prompt { get; private set; }

        public Task<AiResult<string>> GenerateAsync(string prompt, AiCallOptions? options = null, CancellationToken ct = default)
        {
            Prompt = prompt;
            return Task.FromResult(Reply);
        }
    }

    /// <summary>
    /// The scope item is found by its trimmed text, such as Colors, Metrics or Everything.
    /// </summary>
    static async Task Generate<T>(IRenderedComponent<T> cut, string description, string scope) where T : IComponent
    {
        await cut.Find(".evnobex-tb-ai").ClickAsync(new MouseEventArgs());
        await cut.Find(".evnobex-tb-ai-prompt").InputAsync(new ChangeEventArgs { Value = description });
        await cut.Find(".evnobex-tb-ai-scope .evnobex-dropdown-input").ClickAsync(new MouseEventArgs());
        await cut.FindAll(".evnobex-tb-ai-scope .evnobex-dropdown-item").First(i => i.TextContent.Trim() == scope).ClickAsync(new MouseEventArgs());
        await cut.Find(".evnobex-tb-ai-generate").ClickAsync(new MouseEventArgs());
    }

    [Fact]
    public async Task Page_asks_the_stand_in_vendor_with_the_tab_key_and_shows_its_refusal()
    {
        // The session key has seven characters, one short of the eight the vendor expects, so the
        // call fails and the message gives the count.
        JSInterop.Setup<string?>("sessionStorage.getItem", "evnobex.ai.byok.openai").SetResult("abc1234");
        var cut = Render<EvnobexRoot>(p => p.AddChildContent<ThemeBuilderPage>());
        cut.Find(".tb-demo-device").Change(new ChangeEventArgs { Value = "Desktop" });

        await Generate(cut, "A calm forest theme", "Colors");
        cut.WaitForAssertion(() => Assert.Equal("The stand-in vendor refused the API key: 7 characters, at least 8 expected.",
            cut.Find(".evnobex-tb-ai-error").TextContent));
        Assert.Null(_client.Prompt); // the vendor key won over the registered client
        Assert.Empty(cut.FindAll(".evnobex-tb-ai-no-provider"));
        // The generate button is enabled again once the failed call has returned.
        Assert.False(cut.Find(".evnobex-tb-ai-generate").HasAttribute("disabled"));
    }

    [Fact]
    public async Task The_stand_in_vendor_answers_with_a_theme_computed_from_the_description()
    {
        // This key has eleven characters, which passes the length check, so the vendor answers.
        JSInterop.Setup<string?>("sessionStorage.getItem", "evnobex.ai.byok.openai").SetResult("sk-stand-in");
        var cut = Render<EvnobexThemeBuilder>();
        // Reads one custom property from the preview's inline style, up to its semicolon; the
        // result is empty when the property is absent.
        string Var(string name) => Regex.Match(cut.Find(".evnobex-tb-preview").GetAttribute("style")!, name + ": ([^;]+);").Groups[1].Value;

        await Generate(cut, "a warm sunset over the sea", "Colors");
        // The Colors scope applies 23 fields and leaves the font family at inherit.
        cut.WaitForAssertion(() => Assert.Equal("Applied 23 field(s) from AI.", cut.Find(".evnobex-tb-status").TextContent));
        var sunset = Var("--evnobex-color-primary");
        Assert.Matches("^#[0-9a-f]{6}$", sunset);
        // The focus shadow is an rgba with alpha 0.25 and no spaces after the commas.
        Assert.Matches(@"^rgba\(\d+,\d+,\d+,0\.25\)$", Var("--evnobex-focus-shadow"));
        Assert.Equal("inherit", Var("--evnobex-font-family"));

        // Everything applies 35 fields, 12 more than Colors alone, and a different description
        // gives a different primary colour.
        await Generate(cut, "a cold night in the mountains", "Everything");
        cut.WaitForAssertion(() => Assert.Equal("Applied 35 field(s) from AI.", cut.Find(".evnobex-tb-status").TextContent));
        Assert.Matches("^#[0-9a-f]{6}$", Var("--evnobex-color-primary"));
        Assert.NotEqual(sunset, Var("--evnobex-color-primary"));
        Assert.NotEqual("inherit", Var("--evnobex-font-family"));
        // Typography and Metrics values arrive with their CSS units: rem for sizes, a multiple of
        // 100 for the weight, seconds for the transition.
        Assert.Matches(@"^\d*\.?\d+rem$", Var("--evnobex-font-size-md"));
        Assert.Matches("^[1-9]00$", Var("--evnobex-font-weight-bold"));
        Assert.Matches(@"^\d*\.?\d+s$", Var("--evnobex-transition-speed"));
        Assert.Matches(@"^\d*\.?\d+rem$", Var("--evnobex-padding-x"));
    }

    [Fact]
    public async Task The_json_object_in_the_reply_sets_the_string_fields_of_the_chosen_sections()
    {
        // The text around the object is ignored and the JSON object inside is parsed. Only Primary
        // and FontFamily apply: Glow is unknown, primaryHover differs in case, FontWeightBold is a
        // number and PaddingY is blank.
        _client.Reply = AiResult<string>.Success(
            "Sure! {\"Colors\":{\"Primary\":\"#123456\",\"Glow\":\"#fff\",\"primaryHover\":\"#000\"},\"Typography\":{\"FontFamily\":\"Inter\",\"FontWeightBold\":700},\"Metrics\":{\"PaddingY\":\"\"}} Enjoy.");
        var cut = Render<EvnobexThemeBuilder>();

        await Generate(cut, "  Bold and blue  ", "Everything");
        // A reply with recognised fields closes the dialog.
        Assert.Empty(cut.FindAll(".evnobex-tb-ai-dialog"));
        Assert.Equal("Applied 2 field(s) from AI.", cut.Find(".evnobex-tb-status").TextContent);
        var style = cut.Find(".evnobex-tb-preview").GetAttribute("style");
        Assert.Contains("--evnobex-color-primary: #123456;", style);
        Assert.Contains("--evnobex-font-family: Inter;", style);
        Assert.Contains("--evnobex-color-primary-hover: #0b5ed7;", style); // names match exactly
        Assert.Contains("--evnobex-font-weight-bold: 600;", style);          // numbers are skipped
        Assert.Contains("--evnobex-padding-y: 0.5rem;", style);              // blanks are skipped
        // The description is trimmed and placed last in the prompt.
        Assert.EndsWith("User description: Bold and blue", _client.Prompt);
        Assert.Contains("Return ALL three sections", _client.Prompt);

        // A scope takes only its own section; nothing recognised keeps the dialog open with the reason.
        await Generate(cut, "Serif please", "Colors");
        // With the same reply and the Colors scope only Primary is applied, and the font family
        // set in the earlier run stays because Typography is left alone.
        Assert.Contains("Return ONLY the \"Colors\" section.", _client.Prompt);
        Assert.Equal("Applied 1 field(s) from AI.", cut.Find(".evnobex-tb-status").TextContent);
        Assert.Contains("--evnobex-font-family: Inter;", cut.Find(".evnobex-tb-preview").GetAttribute("style"));

        _client.Reply = AiResult<string>.Success("{\"Typography\":{\"FontFamily\":\"Georgia\"}}");
        // The reply's only section lies outside the chosen scope, which counts as nothing
        // recognised, so the dialog stays open with the error.
        await Generate(cut, "Serif please", "Metrics");
        Assert.Equal("AI response did not contain any recognized theme fields.", cut.Find(".evnobex-tb-ai-error").TextContent);
    }

    /// <summary>
    /// Text without an object and a malformed object both count as invalid JSON; an empty reply is
    /// reported as no response.
    /// </summary>
    [Theory]
    [InlineData("I would pick a teal primary.", "AI response did not contain valid JSON.")]
    [InlineData("{ \"Colors\": { \"Primary\": } }", "AI response did not contain valid JSON.")]
    [InlineData("", "AI did not return a response.")]
    public async Task Replies_without_a_usable_json_object_leave_the_theme_and_say_why(string reply, string error)
    {
        _client.Reply = AiResult<string>.Success(reply);
        var cut = Render<EvnobexThemeBuilder>();
        // The style before the call is kept to show that a rejected reply changes nothing.
        var before = cut.Find(".evnobex-tb-preview").GetAttribute("style");

        await Generate(cut, "Teal", "Everything");
        Assert.Equal(error, cut.Find(".evnobex-tb-ai-error").TextContent);
        Assert.Equal(before, cut.Find(".evnobex-tb-preview").GetAttribute("style"));
        // The generate button can be used again after the error.
        Assert.False(cut.Find(".evnobex-tb-ai-generate").HasAttribute("disabled"));
    }

    [Fact]
    public async Task A_failed_call_shows_the_vendor_message_and_an_empty_description_sends_nothing()
    {
        _client.Reply = AiResult<string>.Failure(AiErrorKind.RateLimited, "Too many requests, try again in a minute.");
        var cut = Render<EvnobexThemeBuilder>();

        // A description made only of spaces is never sent to the client.
        await Generate(cut, "   ", "Everything");
        Assert.Null(_client.Prompt);

        // The dialog is still open, so the description is typed and generate is clicked here
        // directly instead of through Generate.
        await cut.Find(".evnobex-tb-ai-prompt").InputAsync(new ChangeEventArgs { Value = "Warm" });
        await cut.Find(".evnobex-tb-ai-generate").ClickAsync(new MouseEventArgs());
        // A failed result's message is shown exactly as given.
        Assert.Equal("Too many requests, try again in a minute.", cut.Find(".evnobex-tb-ai-error").TextContent);
    }
}
