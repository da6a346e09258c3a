/*
 * Checks three things about the theme builder. The demo CSS generator must scope every rule to a
 * given preview id and follow the theme variables for each framework. The running example app must
 * serve the builder's script module and stylesheet. Disposing the builder must call the module's
 * dispose with the builder root's id. The served-asset test sends real HTTP requests through the
 * shared WebApplicationFactory fixture. The disposal test renders the builder in bUnit with loose
 * JS interop and a module setup, so the recorded module invocations can be inspected.
 */
using System.Text.RegularExpressions;
using Bunit;
using Evnobex.Components.Theming;
using Evnobex.Components.Tools;
using Evnobex.Services;
using Evnobex.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

namespace QualaRix.Tests.Theming;

/// <summary>The builder's scoped demo CSS, its served module and stylesheet, and what it leaves behind.</summary>
public class ThemeBuilderAssetsTests : BunitContext, IClassFixture<WebApplicationFactory<Program>>
{
    /// <summary>
    /// The xUnit class fixture is shared by every test in the class, but only the served-asset test
    /// uses it.
    /// </summary>
    readonly WebApplicationFactory<Program> _factory;

    public ThemeBuilderAssetsTests(WebApplicationFactory<Program> factory) => _factory = factory;

    /// <summary>
    /// Captures the text before a `{` on any line whose first character is not `{`, `}`, `/` or a
    /// newline, so comment lines and closing lines are skipped. It then splits selector lists on
    /// commas, so "#pv .a, #pv .b {" yields "#pv .a" and "#pv .b".
    /// </summary>
    static IEnumerable<string> Selectors(string css) =>
        Regex.Matches(css, @"(?m)^([^{}/\n][^{}\n]*?)\s*\{").SelectMany(m => m.Groups[1].Value.Split(',')).Select(s => s.Trim());

    [Fact]
    public void Demo_css_is_scoped_to_the_preview_follows_the_theme_variables_and_the_framework()
    {
        // A default config gives focus-ring box-shadow rules, which the Tailwind output below must
        // not contain.
        var bootstrap = EvnobexDemoThemes.GetAllComponentsCss("pv", new EvnobexThemeConfig());
        // Each selector must begin with the bare id or the id inside :where(), followed by a space
        // or the end. "#pv .evnobex-button" passes, while "#pvx .a" and ".a" fail.
        Assert.All(Selectors(bootstrap), s => Assert.Matches("^(#pv|:where\\(#pv\\))( |$)", s));
        Assert.Contains("#pv .evnobex-button { padding: var(--evnobex-padding-y) var(--evnobex-padding-x);", bootstrap);
        Assert.Contains("box-shadow: var(--evnobex-shadow-popup);", bootstrap);
        Assert.Contains("box-shadow: 0 0 0 var(--evnobex-focus-ring-width) var(--evnobex-focus-shadow);", bootstrap);

        // With Tailwind, focus is drawn as an outline instead of the ring variable.
        var tailwind = EvnobexDemoThemes.GetAllComponentsCss("pv", new EvnobexThemeConfig { Framework = EvnobexCssFramework.Tailwind });
        Assert.Contains("outline: 2px solid var(--evnobex-color-border-focus); outline-offset: 2px;", tailwind);
        Assert.DoesNotContain("var(--evnobex-focus-ring-width)", tailwind);

        // Every terminal theme class gets the helper's variables.
        foreach (var theme in Enum.GetValues<EvnobexTerminalTheme>())
            Assert.Contains($"#pv .{EvnobexTerminalThemeHelper.GetThemeClass(theme)} {{ {EvnobexTerminalThemeHelper.GetCssVariables(theme)}", bootstrap);
    }

    /// <summary>
    /// Each row gives a theme name and the primary, body background and body text colours expected
    /// in its variable block.
    /// </summary>
    [Theory]
    [InlineData("Dark", "#89b4fa", "#1e1e2e", "#cdd6f4")]
    [InlineData("Sepia", "#0d6efd", "#ffffff", "#212529")]
    public void A_named_theme_is_scoped_as_variables_the_landing_page_can_move_to_its_own_selector(string name, string primary, string bodyBg, string body)
    {
        var css = EvnobexDemoThemes.GetComponentScopedCss("evnobex-lp-theme-tmp", name);
        // The variables sit on the first line of the output, ahead of the component rules.
        var variables = css.Split('\n')[0];
        Assert.StartsWith("#evnobex-lp-theme-tmp { --evnobex-color-primary: " + primary + ";", variables);
        Assert.Contains($"--evnobex-color-body-bg: {bodyBg};", variables);
        Assert.Contains($"--evnobex-color-body: {body};", variables);
        // After "#id" is replaced with ".lp", no bare id may remain. So the id only ever appears
        // as a selector, which a plain text replace can move.
        Assert.DoesNotContain("evnobex-lp-theme-tmp", css.Replace("#evnobex-lp-theme-tmp", ".lp"));
    }

    [Fact]
    public async Task The_example_serves_the_builder_module_with_the_functions_the_builder_calls_and_its_stylesheet()
    {
        // The client talks to the in-memory test server, so the paths below are resolved as the
        // example app serves them.
        var client = _factory.CreateClient();
        var js = await client.GetStringAsync("/_content/QualaRix/js/evnobexThemeBuilder.js");
        // Collects every exported function name, async or not. An extra or missing export fails
        // the comparison.
        var exports = Regex.Matches(js, @"export (?:async )?function (\w+)").Select(m => m.Groups[1].Value).ToHashSet();
        Assert.Equal(["loadThemeConfig", "saveThemeConfig", "clearThemeConfig", "injectPreviewCss", "loadFrameworkCss", "updateCssHighlight",
            "scrollCssToComponent", "addFullScreenListener", "enterFullScreen", "exitFullScreen", "initEditMode", "disposeEditMode",
            "downloadFile", "downloadBase64", "triggerFileUpload", "dispose"], exports);
        // The callback names must appear as string literals, and the module must call back through
        // a variable method name.
        Assert.All(["\"OnFullScreenChanged\"", "\"OnComponentSelected\"", "invokeMethodAsync(methodName"], s => Assert.Contains(s, js));

        var css = await client.GetStringAsync("/_content/QualaRix/css/evnobex-themebuilder.css");
        Assert.All([".evnobex-tb-toolbar", ".evnobex-tb-sidebar", ".evnobex-tb-css-highlight", ".evnobex-tb-edit-mode"], s => Assert.Contains(s, css));
    }

    [Fact]
    public async Task Disposing_the_builder_asks_the_module_to_remove_what_belongs_to_it()
    {
        // In loose mode, calls without a setup return defaults instead of throwing, while the
        // module setup still records every invocation.
        JSInterop.Mode = JSRuntimeMode.Loose;
        var module = JSInterop.SetupModule(ThemeBuilderEditingTests.Module);
        Services.AddSingleton(new HttpClient());
        Services.AddSingleton<IJavascriptService>(new EvnobexJavascriptService(JSInterop.JSRuntime));
        SetRendererInfo(new RendererInfo("Server", true));
        var cut = Render<EvnobexThemeBuilder>();
        // Waiting for the first injectPreviewCss shows that the builder has finished its start-up
        // interop.
        cut.WaitForAssertion(() => Assert.Single(module.Invocations, i => i.Identifier == "injectPreviewCss"));
        var root = cut.Find(".evnobex-tb");

        // Without ThemeSidebar the styles are keyed by the preview, which sits inside the builder's root.
        Assert.Equal(cut.Find(".evnobex-tb-preview").Id, module.Invocations.Single(i => i.Identifier == "injectPreviewCss").Arguments[0]);
        // The preview id must resolve inside the root, so removing the root's content also covers
        // the preview's styles.
        Assert.NotNull(root.QuerySelector("#" + cut.Find(".evnobex-tb-preview").Id));

        // Disposes every rendered component, which runs the builder's asynchronous disposal.
        await DisposeComponentsAsync();
        // Dispose is keyed by the root's id, not by the preview id passed to injectPreviewCss.
        Assert.Equal(root.Id, module.Invocations.Single(i => i.Identifier == "dispose").Arguments[0]);
    }
}
