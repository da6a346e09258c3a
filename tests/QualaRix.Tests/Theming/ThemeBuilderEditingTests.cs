using System.Text.Json;
using AngleSharp.Dom;
using Bunit;
using Evnobex.Ai;
using Evnobex.Ai.Abstractions;
using Evnobex.Components.Common;
using Evnobex.Components.Theming;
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
/// The theme builder's editing jobs on the /theme-builder page: colours, metrics and typography with autosave and restore,
/// base themes, density, per-component edit mode and presets, popup shadow layers, advanced CSS, full screen and reset.
/// The module's functions are answered by bUnit; its callbacks are invoked the way the module invokes them.
/// </summary>
public class ThemeBuilderEditingTests : BunitContext, IClassFixture<WebApplicationFactory<Program>>
{
    internal const string Module = "./_content/QualaRix/js/evnobexThemeBuilder.js";
    internal const string StorageKey = "evnobex_theme_builder_config";
    readonly BunitJSModuleInterop _module;

    public ThemeBuilderEditingTests(WebApplicationFactory<Program> factory)
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        _module = JSInterop.SetupModule(Module);
        Services.AddSingleton(factory.CreateClient());
        Services.AddSingleton<IJavascriptService>(new EvnobexJavascriptService(JSInterop.JSRuntime));
        Services.AddEvnobexAi(o => o.Services.AddSingleton<IAiClientFactory, StandInAiClientFactory>());
        SetRendererInfo(new RendererInfo("Server", true)); // the preview's server monitor asks
    }

    IEnumerable<JSRuntimeInvocation> Calls(string name) => _module.Invocations.Where(i => i.Identifier == name);

    IRenderedComponent<EvnobexRoot> RenderPage()
    {
        var cut = Render<EvnobexRoot>(p => p.AddChildContent<ThemeBuilderPage>());
        cut.WaitForAssertion(() => Assert.NotEmpty(Calls("injectPreviewCss")));
        cut.Find(".tb-demo-device").Change(new ChangeEventArgs { Value = "Desktop" }); // bUnit has no window width
        return cut;
    }

    static EvnobexThemeBuilder Builder(IRenderedComponent<EvnobexRoot> cut) => cut.FindComponent<EvnobexThemeBuilder>().Instance;
    static IElement Preview(IRenderedComponent<EvnobexRoot> cut) => cut.Find(".evnobex-tb-preview");
    static string PreviewStyle(IRenderedComponent<EvnobexRoot> cut) => Preview(cut).GetAttribute("style") ?? "";
    string InjectedCss => (string)Calls("injectPreviewCss").Last().Arguments[1]!;

    static IElement Field(IRenderedComponent<EvnobexRoot> cut, string label) =>
        cut.FindAll(".evnobex-tb-sidebar .evnobex-tb-field").First(f => f.QuerySelector(".evnobex-tb-field-label")?.TextContent == label);

    static Task Type(IRenderedComponent<EvnobexRoot> cut, string label, string value) =>
        Field(cut, label).QuerySelector("input.evnobex-tb-text-input")!.InputAsync(new ChangeEventArgs { Value = value });

    static Task Tab(IRenderedComponent<EvnobexRoot> cut, string text) =>
        cut.FindAll(".evnobex-tb-tab").First(t => t.TextContent == text).ClickAsync(new MouseEventArgs());

    [Fact]
    public async Task Colours_metrics_and_typography_change_the_preview_and_are_saved_then_restored_on_the_next_start()
    {
        var cut = RenderPage();
        Assert.Equal(StorageKey, Calls("loadThemeConfig").Single().Arguments[0]);

        await Type(cut, "Primary", "#e83e8c");
        Assert.Contains("--evnobex-color-primary: #e83e8c;", PreviewStyle(cut));
        Assert.Empty(Calls("saveThemeConfig")); // saved 500 ms after a change
        Assert.Contains(Calls("injectPreviewCss"), c => (string)c.Arguments[0]! == Preview(cut).Id);

        await Tab(cut, "Typography");
        await Type(cut, "Font Family", "Georgia, serif");
        await Field(cut, "Font Weight Bold").QuerySelector("select")!.ChangeAsync(new ChangeEventArgs { Value = "800 ExtraBold" });
        await Tab(cut, "Metrics");
        await Field(cut, "Pill Radius (tracks)").QuerySelector("select")!.ChangeAsync(new ChangeEventArgs { Value = "rem" });
        Assert.Contains("--evnobex-font-family: Georgia, serif;", PreviewStyle(cut));
        Assert.Contains("--evnobex-font-weight-bold: 800;", PreviewStyle(cut));
        Assert.Contains("--evnobex-border-radius-pill: 9999rem;", PreviewStyle(cut));

        string saved = "";
        cut.WaitForAssertion(() =>
        {
            var call = Calls("saveThemeConfig").Last();
            Assert.Equal(StorageKey, call.Arguments[0]);
            saved = (string)call.Arguments[1]!;
            var config = JsonSerializer.Deserialize<EvnobexThemeConfig>(saved)!;
            Assert.Equal(("#e83e8c", "Georgia, serif", "9999rem"), (config.Colors.Primary, config.Typography.FontFamily, config.Metrics.BorderRadiusPill));
        }, TimeSpan.FromSeconds(5));

        await DisposeComponentsAsync();
        _module.Setup<string?>("loadThemeConfig", StorageKey).SetResult(saved);
        var again = RenderPage();
        again.WaitForAssertion(() => Assert.Contains("--evnobex-color-primary: #e83e8c;", PreviewStyle(again)));
        Assert.Equal("#e83e8c", Field(again, "Primary").QuerySelector("input.evnobex-tb-text-input")!.GetAttribute("value"));
    }

    [Fact]
    public async Task A_saved_theme_is_not_restored_when_the_host_gives_an_initial_theme_and_corrupt_storage_is_ignored()
    {
        _module.Setup<string?>("loadThemeConfig", StorageKey).SetResult("""{"ThemeName":"Saved"}""");
        var initial = new EvnobexThemeConfig { ThemeName = "Host theme" };
        var cut = Render<EvnobexThemeBuilder>(p => p.Add(c => c.InitialTheme, initial));
        cut.WaitForAssertion(() => Assert.NotEmpty(Calls("injectPreviewCss")));
        Assert.Empty(Calls("loadThemeConfig"));
        Assert.Equal("Host theme", cut.Find(".evnobex-tb-name").GetAttribute("value"));

        await DisposeComponentsAsync();
        _module.Setup<string?>("loadThemeConfig", StorageKey).SetResult("{not json");
        var corrupt = Render<EvnobexThemeBuilder>();
        corrupt.WaitForAssertion(() => Assert.Single(Calls("loadThemeConfig")));
        Assert.Equal("Custom Theme", corrupt.Find(".evnobex-tb-name").GetAttribute("value"));
    }

    [Fact]
    public async Task A_base_theme_sets_its_palette_and_the_matching_component_presets()
    {
        var cut = RenderPage();

        await cut.Find(".evnobex-tb-base-theme").ChangeAsync(new ChangeEventArgs { Value = "Dark" });
        Assert.Contains("--evnobex-color-primary: #89b4fa;", PreviewStyle(cut));
        Assert.Contains("--evnobex-color-body-bg: #1e1e2e;", PreviewStyle(cut));
        Assert.Contains("--evnobex-color-body: #cdd6f4;", PreviewStyle(cut)); // light text on the dark body
        Assert.Contains("evnobex-terminal-theme-dark", cut.Find(".evnobex-terminal-wrapper").ClassName);
        Assert.Contains("evnobex-monitor-dark", cut.Find(".evnobex-monitor").ClassName);
        Assert.Contains("--evnobex-ie-bg:#1e1e2e", cut.Find(".evnobex-ie").GetAttribute("style"));
        Assert.Contains("#" + Preview(cut).Id + " .evnobex-terminal-wrapper", InjectedCss);

        await cut.Find(".evnobex-tb-base-theme").ChangeAsync(new ChangeEventArgs { Value = "Nord" });
        Assert.Contains("--evnobex-color-primary: #88c0d0;", PreviewStyle(cut));
        Assert.Contains("evnobex-terminal-theme-nord", cut.Find(".evnobex-terminal-wrapper").ClassName);

        await cut.Find(".evnobex-tb-base-theme").ChangeAsync(new ChangeEventArgs { Value = "Light" });
        Assert.Contains("--evnobex-color-primary: #0d6efd;", PreviewStyle(cut));
        Assert.Contains("--evnobex-color-body-bg: #ffffff;", PreviewStyle(cut));
    }

    [Fact]
    public void DefaultTheme_is_applied_on_start_and_when_it_changes_unless_an_initial_theme_is_given()
    {
        var cut = Render<EvnobexThemeBuilder>(p => p.Add(c => c.DefaultTheme, "Nord"));
        Assert.Equal("Nord", cut.Find(".evnobex-tb-base-theme").GetAttribute("value"));
        Assert.Contains("--evnobex-color-bg: #2e3440;", cut.Find(".evnobex-tb-preview").GetAttribute("style"));

        cut.Render(p => p.Add(c => c.DefaultTheme, "Dark"));
        Assert.Contains("--evnobex-color-bg: #1e1e2e;", cut.Find(".evnobex-tb-preview").GetAttribute("style"));

        var designer = Render<EvnobexThemeBuilder>(p => p.Add(c => c.DefaultTheme, "Dark").Add(c => c.InitialTheme, new EvnobexThemeConfig()));
        Assert.Contains("--evnobex-color-bg: #ffffff;", designer.Find(".evnobex-tb-preview").GetAttribute("style"));
    }

    [Fact]
    public async Task A_density_replaces_metrics_and_typography_with_its_preset()
    {
        var cut = RenderPage();

        await cut.Find(".evnobex-tb-density").ChangeAsync(new ChangeEventArgs { Value = "Compact" });
        Assert.Contains("--evnobex-padding-y: 0.3rem; --evnobex-padding-x: 0.5rem;", PreviewStyle(cut));
        Assert.Contains("--evnobex-border-radius: 0.2rem;", PreviewStyle(cut));
        Assert.Contains("--evnobex-font-size-sm: 0.75rem; --evnobex-font-size-md: 0.825rem; --evnobex-font-size-lg: 0.95rem;", PreviewStyle(cut));
        await Tab(cut, "Metrics");
        Assert.Equal("0.3", Field(cut, "Padding Y (vertical)").QuerySelector(".evnobex-tb-slider-value")!.TextContent);

        await cut.Find(".evnobex-tb-density").ChangeAsync(new ChangeEventArgs { Value = "Spacious" });
        Assert.Contains("--evnobex-padding-y: 0.9rem; --evnobex-padding-x: 1.5rem;", PreviewStyle(cut));
    }

    [Fact]
    public async Task Edit_mode_picks_a_component_whose_overrides_and_presets_are_edited_and_cleared()
    {
        var cut = RenderPage();
        var builder = Builder(cut);
        var scope = "#" + Preview(cut).Id;

        await cut.Find(".evnobex-tb-edit").ClickAsync(new MouseEventArgs());
        Assert.Equal(Preview(cut).Id, Calls("initEditMode").Single().Arguments[0]);
        Assert.Contains("evnobex-tb-edit-mode", Preview(cut).ClassName);
        var samples = cut.FindAll("[data-evnobex-component]").Select(e => e.GetAttribute("data-evnobex-component")!).ToList();
        Assert.All(samples, name => Assert.Contains(EvnobexThemeComponentRegistry.Components, c => c.Name == name)); // the names edit mode reports

        await cut.InvokeAsync(() => builder.OnComponentSelected("EvnobexButton"));
        Assert.Equal("EvnobexButton overrides", cut.Find(".evnobex-tb-tab-active").TextContent);
        Assert.Contains("evnobex-tb-sample-selected", cut.Find("[data-evnobex-component='EvnobexButton']").ClassName);
        Assert.Equal("#0d6efd", Field(cut, "Filled Background").QuerySelector("input.evnobex-tb-text-input")!.GetAttribute("value")); // registry default

        await Type(cut, "Filled Background", "#6f42c1");
        await Field(cut, "Border Radius").QuerySelector("input")!.InputAsync(new ChangeEventArgs { Value = "1" });
        Assert.Contains($"{scope} .evnobex-button-filled {{\n    background-color: #6f42c1;\n}}", InjectedCss.ReplaceLineEndings("\n"));
        Assert.Contains($"{scope} .evnobex-button {{\n    border-radius: 1rem;\n}}", InjectedCss.ReplaceLineEndings("\n"));

        await cut.FindAll(".evnobex-tb-sidebar button").First(b => b.TextContent == "Clear overrides").ClickAsync(new MouseEventArgs());
        Assert.DoesNotContain("/* EvnobexButton */", InjectedCss);

        // A preset of a component that has them, and "Custom" to drop it again.
        await cut.InvokeAsync(() => builder.OnComponentSelected("EvnobexTerminalClient"));
        var presets = cut.Find(".evnobex-tb-sidebar select.evnobex-tb-text-input");
        Assert.Equal(["", "Dark", "Light", "MateDesktop", "AmigaWorkbench13", "AmigaWorkbench31", "MsDos", "Commodore64", "Nord"],
            presets.QuerySelectorAll("option").Select(o => o.GetAttribute("value")));
        await presets.ChangeAsync(new ChangeEventArgs { Value = "Commodore64" });
        Assert.Contains("evnobex-terminal-theme-c64", cut.Find(".evnobex-terminal-wrapper").ClassName);
        Assert.Equal("#4040e0", Field(cut, "Background").QuerySelector("input.evnobex-tb-text-input")!.GetAttribute("value"));
        Assert.Contains($"{scope} .evnobex-terminal-wrapper {{\n    --evnobex-term-bg: #4040e0;", InjectedCss.ReplaceLineEndings("\n"));
        await cut.Find(".evnobex-tb-sidebar select.evnobex-tb-text-input").ChangeAsync(new ChangeEventArgs { Value = "" });
        Assert.Contains("evnobex-terminal-theme-mate", cut.Find(".evnobex-terminal-wrapper").ClassName);

        await cut.Find(".evnobex-tb-edit").ClickAsync(new MouseEventArgs());
        Assert.Equal(Preview(cut).Id, Calls("disposeEditMode").Single().Arguments[0]);
        Assert.StartsWith("Enable edit mode", cut.Find(".evnobex-tb-sidebar-body").TextContent.Trim()); // Component tab stays, selection gone
    }

    [Fact]
    public async Task The_popup_shadow_is_edited_as_two_layers()
    {
        var cut = RenderPage();
        await Tab(cut, "Metrics");
        string[] Dims(int layer) => cut.FindAll(".evnobex-tb-shadow-dims")[layer].QuerySelectorAll("input").Select(i => i.GetAttribute("value")!).ToArray();
        Assert.Equal(["0", "4px", "16px"], Dims(0));
        Assert.Equal(["0", "2px", "4px"], Dims(1));
        Assert.Equal("rgba(0, 0, 0, 0.08)", Field(cut, "Secondary Shadow (ambient)").QuerySelector("input.evnobex-tb-text-input")!.GetAttribute("value"));

        await cut.FindAll(".evnobex-tb-shadow-dims")[0].QuerySelectorAll("input")[1].InputAsync(new ChangeEventArgs { Value = "12px" });
        await cut.FindAll(".evnobex-tb-shadow-dims")[1].QuerySelectorAll("input")[2].InputAsync(new ChangeEventArgs { Value = "9px" });
        await Type(cut, "Secondary Shadow (ambient)", "rgba(255, 0, 0, 0.5)");
        Assert.Contains("--evnobex-shadow-popup: 0 12px 16px rgba(0, 0, 0, 0.12), 0 2px 9px rgba(255, 0, 0, 0.5);", PreviewStyle(cut));
    }

    [Fact]
    public async Task Advanced_mode_applies_hand_edited_css_back_into_the_theme_keeping_preset_markers_or_discards_it()
    {
        var cut = RenderPage();
        var builder = Builder(cut);
        await cut.Find(".evnobex-tb-base-theme").ChangeAsync(new ChangeEventArgs { Value = "Dark" }); // presets with _theme markers
        await cut.Find(".evnobex-tb-advanced").ClickAsync(new MouseEventArgs());

        var textarea = cut.Find(".evnobex-tb-css-textarea");
        var css = textarea.GetAttribute("value")!;
        Assert.StartsWith("/* Theme: Custom Theme */", css);
        Assert.Contains("/* EvnobexServerMonitor */", css);
        cut.WaitForAssertion(() => Assert.Equal([textarea.Id, cut.Find(".evnobex-tb-css-highlight").Id], Calls("updateCssHighlight").Last().Arguments));

        // Selecting a component in edit mode scrolls the CSS to its section.
        await cut.InvokeAsync(() => builder.OnComponentSelected("EvnobexServerMonitor"));
        Assert.Equal([textarea.Id, "EvnobexServerMonitor"], Calls("scrollCssToComponent").Single().Arguments);

        var edited = css.Replace("--evnobex-color-primary: #89b4fa;", "--evnobex-color-primary: #fd7e14;")
            .Replace("/* ComponentBaseStyle: Default */", "/* ComponentBaseStyle: Compact */");
        await cut.Find(".evnobex-tb-css-textarea").InputAsync(new ChangeEventArgs { Value = edited });
        await cut.Find(".evnobex-tb-css-apply").ClickAsync(new MouseEventArgs());
        Assert.Contains("--evnobex-color-primary: #fd7e14;", PreviewStyle(cut));
        Assert.Equal("Compact", cut.Find(".evnobex-tb-density").GetAttribute("value"));
        Assert.Empty(cut.FindAll(".evnobex-tb-css-apply"));
        await cut.InvokeAsync(() => builder.OnComponentSelected("EvnobexServerMonitor"));
        Assert.Equal("Dark", cut.Find(".evnobex-tb-sidebar select.evnobex-tb-text-input").GetAttribute("value")); // _theme kept

        await cut.Find(".evnobex-tb-css-textarea").InputAsync(new ChangeEventArgs { Value = "garbage" });
        await cut.Find(".evnobex-tb-css-discard").ClickAsync(new MouseEventArgs());
        Assert.Contains("--evnobex-color-primary: #fd7e14;", cut.Find(".evnobex-tb-css-textarea").GetAttribute("value"));
    }

    [Fact]
    public async Task Full_screen_follows_the_browser_and_is_bound_on_the_page()
    {
        var cut = RenderPage();
        var builder = Builder(cut);

        await cut.Find(".evnobex-tb-fullscreen").ClickAsync(new MouseEventArgs());
        Assert.Single(Calls("addFullScreenListener"));
        Assert.Single(Calls("enterFullScreen"));
        await cut.InvokeAsync(() => builder.OnFullScreenChanged(true)); // the module's fullscreenchange callback
        Assert.Equal("True", cut.Find(".tb-demo-fullscreen").TextContent);
        Assert.Equal("Exit full screen", cut.Find(".evnobex-tb-fullscreen").TextContent);

        await cut.Find(".evnobex-tb-fullscreen").ClickAsync(new MouseEventArgs());
        Assert.Single(Calls("exitFullScreen"));
        await cut.InvokeAsync(() => builder.OnFullScreenChanged(false)); // also what Escape in the browser reports
        Assert.Equal("False", cut.Find(".tb-demo-fullscreen").TextContent);
        Assert.Single(Calls("addFullScreenListener"));
    }

    [Fact]
    public async Task Reset_asks_first_then_clears_storage_overrides_and_values()
    {
        var cut = RenderPage();
        await cut.Find(".evnobex-tb-name").ChangeAsync(new ChangeEventArgs { Value = "Mine" });
        await cut.Find(".evnobex-tb-base-theme").ChangeAsync(new ChangeEventArgs { Value = "Nord" });

        await cut.Find(".evnobex-tb-reset").ClickAsync(new MouseEventArgs());
        await cut.Find(".evnobex-tb-reset-dialog button").ClickAsync(new MouseEventArgs()); // Cancel
        Assert.Empty(Calls("clearThemeConfig"));

        await cut.Find(".evnobex-tb-reset").ClickAsync(new MouseEventArgs());
        await cut.Find(".evnobex-tb-reset-confirm").ClickAsync(new MouseEventArgs());
        Assert.Equal(StorageKey, Calls("clearThemeConfig").Single().Arguments[0]);
        Assert.Equal("Custom Theme", cut.Find(".evnobex-tb-name").GetAttribute("value"));
        Assert.Equal("Light", cut.Find(".evnobex-tb-base-theme").GetAttribute("value"));
        Assert.DoesNotContain("/* EvnobexServerMonitor */", InjectedCss);
        Assert.Contains("evnobex-monitor-light", cut.Find(".evnobex-monitor").ClassName);
    }

    [Fact]
    public void The_preview_shows_the_sample_data()
    {
        var cut = RenderPage();
        Assert.Equal(EvnobexThemeBuilderPreviewData.GridItems.Count, cut.FindAll("[data-evnobex-component='EvnobexGrid'] tbody tr").Count);
        Assert.Contains("Laptop Pro", cut.Find("[data-evnobex-component='EvnobexGrid']").TextContent);
        Assert.Equal("Sample text", cut.Find("[data-evnobex-component='EvnobexTextInput'] input").GetAttribute("value"));
        Assert.Contains("Option Beta", cut.Find("[data-evnobex-component='EvnobexDropdown']").InnerHtml);
        Assert.Contains("3/10/2026", cut.Find("[data-evnobex-component='EvnobexDateRangeSelector']").InnerHtml);
        Assert.Contains("3/20/2026", cut.Find("[data-evnobex-component='EvnobexDateRangeSelector']").InnerHtml);
        Assert.Equal(5, EvnobexThemeBuilderPreviewData.ImageLibraryItems.Count(i => i.Url.StartsWith("https://picsum.photos/seed/tb")));
    }
}
