/*
 * Tests the theme loader in bUnit: the example site's Theming page and the EvnobexThemeLoader
 * component run against loose JS interop with the loader's module set up. An HttpClient from the
 * WebApplicationFactory is registered, so theme URLs are fetched from the example host's own
 * static files. Each test reads what the component sent to JavaScript from the recorded module
 * invocations (injected CSS, font link calls, removals) and checks the callbacks and
 * CurrentConfig. The last test fetches the served scripts and theme files directly to check the
 * exported function names and that the sample themes parse.
 */
using System.Text;
using System.Text.RegularExpressions;
using Bunit;
using Evnobex.Components.Common;
using Evnobex.Components.Controls;
using Evnobex.Components.Theming;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using ThemingPage = QualaRix.Example.Components.Pages.Theming;

namespace QualaRix.Tests.Theming;

/// <summary>The loader fetches through the example host itself, so the theme files it serves are the ones loaded.</summary>
public class ThemeLoaderTests : BunitContext, IClassFixture<WebApplicationFactory<Program>>
{
    /// <summary>
    /// Records every call made through the module at the loader's script path; Calls and
    /// InjectedCss read its Invocations in call order.
    /// </summary>
    readonly BunitJSModuleInterop _module;
    readonly WebApplicationFactory<Program> _factory;

    public ThemeLoaderTests(WebApplicationFactory<Program> factory)
    {
        _factory = factory;
        // Loose mode lets calls that were not planned return default values, so the component can
        // run without each interop call being set up.
        JSInterop.Mode = JSRuntimeMode.Loose;
        _module = JSInterop.SetupModule("./_content/QualaRix/js/evnobexThemeLoader.js");
        // The factory's client talks to the in-memory example host, so the loader's requests for
        // paths like themes/ocean.json are served by the example app.
        Services.AddSingleton(factory.CreateClient());
    }

    IEnumerable<JSRuntimeInvocation> Calls(string name) => _module.Invocations.Where(i => i.Identifier == name);
    /// <summary>
    /// Argument 1 of the latest injectThemeCss call is the CSS text, and argument 0 identifies the
    /// style element. Last throws if nothing has been injected yet.
    /// </summary>
    string InjectedCss => (string)Calls("injectThemeCss").Last().Arguments[1]!;

    /// <summary>
    /// Opens the dropdown under the given wrapper selector by clicking its input, then clicks the
    /// item whose trimmed text matches exactly. First throws when no item matches, which fails the
    /// test.
    /// </summary>
    static async Task Pick(IRenderedComponent<EvnobexRoot> cut, string dropdown, string item)
    {
        await cut.Find($"{dropdown} .evnobex-dropdown-input").ClickAsync(new MouseEventArgs());
        await cut.FindAll($"{dropdown} .evnobex-dropdown-item").First(i => i.TextContent.Trim() == item).ClickAsync(new MouseEventArgs());
    }

    [Fact]
    public async Task Page_loads_the_served_theme_switches_it_from_the_dropdown_applies_a_density_and_reports_a_missing_file()
    {
        var cut = Render<EvnobexRoot>(p => p.AddChildContent<ThemingPage>());

        // The page loads its default theme asynchronously over HTTP, so the first assertion waits
        // up to ten seconds.
        cut.WaitForAssertion(() => Assert.Equal("Ocean", cut.Find(".theming-demo-name").TextContent), TimeSpan.FromSeconds(10));
        Assert.StartsWith("/* Theme: Ocean */", InjectedCss);
        Assert.Contains("--evnobex-color-primary: #0077b6;", InjectedCss);
        // ReplaceLineEndings normalises the generated CSS so the multi-line match holds whatever
        // newline the generator emits.
        Assert.Contains(":root .evnobex-button {\n    border-radius: 999px;", InjectedCss.ReplaceLineEndings("\n"));

        await Pick(cut, ".theming-demo-theme", "Forest (CSS)");
        cut.WaitForAssertion(() => Assert.Equal("Forest", cut.Find(".theming-demo-name").TextContent));
        Assert.Equal("themes/forest.css", cut.Find(".theming-demo-selected").TextContent);
        Assert.Contains("--evnobex-color-primary: #2d6a4f;", InjectedCss);

        // The chosen density shows up in three places: the page's padding text, the
        // --evnobex-padding-y variable and a marker comment in the injected CSS.
        await Pick(cut, ".theming-demo-density", "Compact");
        cut.WaitForAssertion(() => Assert.Equal("Compact: 0.3rem 0.5rem", cut.Find(".theming-demo-padding").TextContent));
        Assert.Contains("--evnobex-padding-y: 0.3rem;", InjectedCss);
        Assert.Contains("/* ComponentBaseStyle: Compact */", InjectedCss);

        // A 404 is reported with the status name NotFound, and the previously loaded Forest theme
        // stays in place.
        await Pick(cut, ".theming-demo-theme", "Missing file (404)");
        cut.WaitForAssertion(() => Assert.Equal("Failed to fetch theme from themes/missing.json: NotFound", cut.Find(".theming-demo-error").TextContent));
        Assert.Equal("Forest", cut.Find(".theming-demo-name").TextContent);
        // Every injection across the four loads targeted the same element id, so Distinct over
        // argument 0 leaves exactly one value.
        Assert.Single(Calls("injectThemeCss").Select(c => c.Arguments[0]).Distinct()); // one style element per loader
    }

    [Fact]
    public void ComponentBaseStyle_fills_in_metrics_and_typography_only_for_a_theme_without_its_own_density()
    {
        var loaded = new List<EvnobexThemeConfig>();
        // The theme sets only borderRadius and no componentBaseStyle, so the Spacious parameter
        // decides the metrics.
        var cut = Render<EvnobexThemeLoader>(p => p
            .Add(c => c.Data, Encoding.UTF8.GetBytes("""{"metrics":{"borderRadius":"9px"}}"""))
            .Add(c => c.ComponentBaseStyle, EvnobexComponentBaseStyle.Spacious)
            .Add(c => c.OnThemeLoaded, c => loaded.Add(c)));

        cut.WaitForAssertion(() => Assert.Single(loaded));
        // Spacious supplies PaddingY 0.9rem, BorderRadius 0.625rem (replacing the file's 9px) and
        // FontSizeLg 1.25rem.
        Assert.Equal((EvnobexComponentBaseStyle.Spacious, "0.9rem", "0.625rem", "1.25rem"),
            (loaded[0].ComponentBaseStyle, loaded[0].Metrics.PaddingY, loaded[0].Metrics.BorderRadius, loaded[0].Typography.FontSizeLg));
        Assert.Same(loaded[0], cut.Instance.CurrentConfig);

        // Re-rendering with new Data loads again. This file declares componentBaseStyle 1
        // (Compact), so its own 9px survives and PaddingY comes out as 0.5rem.
        cut.Render(p => p.Add(c => c.Data, Encoding.UTF8.GetBytes("""{"componentBaseStyle":1,"metrics":{"borderRadius":"9px"}}""")));
        cut.WaitForAssertion(() => Assert.Equal(2, loaded.Count));
        Assert.Equal((EvnobexComponentBaseStyle.Compact, "9px", "0.5rem"), (loaded[1].ComponentBaseStyle, loaded[1].Metrics.BorderRadius, loaded[1].Metrics.PaddingY));
        Assert.Contains("--evnobex-border-radius: 9px;", InjectedCss);
    }

    /// <summary>
    /// Cases: a quoted family with a space yields a link for the first family with the space
    /// encoded as %20; a plain web font is linked; system stacks and inherit remove the link; an
    /// explicit GoogleFontsUrl is injected even for inherit.
    /// </summary>
    [Theory]
    [InlineData("\\\"Roboto Slab\\\", Roboto", null, "injectFontLink", "https://fonts.googleapis.com/css2?family=Roboto%20Slab:wght@300;400;500;600;700&display=swap")]
    [InlineData("Lato", null, "injectFontLink", "https://fonts.googleapis.com/css2?family=Lato:wght@300;400;500;600;700&display=swap")]
    [InlineData("Georgia, serif", null, "removeFontLink", null)]
    [InlineData("inherit", null, "removeFontLink", null)]
    [InlineData("inherit", "/fonts/own.css", "injectFontLink", "/fonts/own.css")]
    public void The_first_web_font_is_linked_from_Google_Fonts_system_stacks_remove_the_link_and_an_own_url_wins(
        string family, string? ownUrl, string call, string? url)
    {
        // The family is spliced into JSON inside quotes; the escaped quotes in the first case
        // leave real quote characters inside the family name.
        var cut = Render<EvnobexThemeLoader>(p => p
            .Add(c => c.Base64Data, Convert.ToBase64String(Encoding.UTF8.GetBytes("""{"typography":{"fontFamily":""" + $"\"{family}\"" + "}}")))
            .Add(c => c.GoogleFontsUrl, ownUrl));

        cut.WaitForAssertion(() => Assert.Single(Calls(call)));
        if (url is not null) Assert.Equal(url, Calls(call).Single().Arguments[1]);
        // The opposite font call must never happen for the same theme.
        Assert.Empty(Calls(call == "removeFontLink" ? "injectFontLink" : "removeFontLink"));
    }

    [Fact]
    public async Task Url_sources_load_again_when_changed_errors_go_to_OnError_and_clearing_or_disposing_removes_the_theme()
    {
        var errors = new List<string>();
        var sources = new List<string>();
        var cut = Render<EvnobexThemeLoader>(p => p
            .Add(c => c.Url, "themes/midnight.json")
            .Add(c => c.OnThemeChanged, s => sources.Add(s))
            .Add(c => c.OnError, e => errors.Add(e)));

        cut.WaitForAssertion(() => Assert.Equal(["themes/midnight.json"], sources));
        Assert.Contains("--evnobex-color-body-bg: #1e1e2e;", InjectedCss);
        // Without Themes the loader renders no markup at all.
        Assert.Empty(cut.Markup.Trim()); // no dropdown without Themes

        cut.Render(p => p.Add(c => c.Url, "themes/forest.css"));
        cut.WaitForAssertion(() => Assert.Equal(["themes/midnight.json", "themes/forest.css"], sources));

        // Direct calls on the instance go through InvokeAsync so they run on the renderer's
        // dispatcher. Neither the parse failure nor the 404 raises OnThemeChanged, so sources
        // stays at two.
        await cut.InvokeAsync(() => cut.Instance.LoadFromBytesAsync(Encoding.UTF8.GetBytes("{broken"), "bad.json"));
        await cut.InvokeAsync(() => cut.Instance.LoadFromUrlAsync("themes/nothing-here.json"));
        Assert.Matches(new Regex("^Error parsing theme: "), errors[0]);
        Assert.Equal("Failed to fetch theme from themes/nothing-here.json: NotFound", errors[1]);
        Assert.Equal(2, sources.Count);

        // Clearing nulls CurrentConfig and removes the injected CSS once.
        await cut.InvokeAsync(() => cut.Instance.ClearThemeAsync());
        Assert.Null(cut.Instance.CurrentConfig);
        Assert.Single(Calls("removeThemeCss"));

        // Disposal removes the CSS again, and the removal targets the same element id as the first
        // injection.
        await DisposeComponentsAsync();
        Assert.Equal(2, Calls("removeThemeCss").Count());
        Assert.Equal(Calls("injectThemeCss").First().Arguments[0], Calls("removeThemeCss").Last().Arguments[0]);
    }

    [Fact]
    public async Task The_example_serves_the_theme_files_and_the_theming_modules_with_the_functions_the_components_call()
    {
        var client = _factory.CreateClient();

        // Collects names declared as export function or export async function. Each module must
        // export exactly the listed names, since the components invoke them by these identifiers.
        static HashSet<string> Exports(string js) => Regex.Matches(js, @"export (?:async )?function (\w+)").Select(m => m.Groups[1].Value).ToHashSet();
        Assert.Equal(["injectThemeCss", "removeThemeCss", "injectFontLink", "removeFontLink"],
            Exports(await client.GetStringAsync("/_content/QualaRix/js/evnobexThemeLoader.js")));
        Assert.Equal(["isEyeDropperSupported", "pickColor"], Exports(await client.GetStringAsync("/_content/QualaRix/js/evnobexColorSelector.js")));
        var appFramework = await client.GetStringAsync("/_content/QualaRix/js/evnobexAppFramework.js");
        Assert.Equal(["init", "dispose"], Exports(appFramework));
        // The app framework script must mention these callback names as quoted strings.
        Assert.All(["\"OnViewportResize\"", "\"OnRequestCloseDrawer\""], s => Assert.Contains(s, appFramework));
        Assert.Contains(".evnobex-ccg-json", await client.GetStringAsync("/_content/QualaRix/css/evnobex-theming.css"));

        // The served files are parsed directly; the null-forgiving operator is needed because
        // Parse can return null.
        Assert.Equal("Ocean", EvnobexThemeParser.Parse(await client.GetByteArrayAsync("/themes/ocean.json"), "ocean.json")!.ThemeName);
        Assert.Equal("Forest", EvnobexThemeParser.Parse(await client.GetByteArrayAsync("/themes/forest.css"), "forest.css")!.ThemeName);
    }
}
