/*
 * Drives the theme builder's file features, mostly through the example page. It exports CSS, SCSS
 * zip and JSON with a choice of components. It imports from the three pickers and from the page's
 * URL and byte start sources, and it sniffs the format of raw theme bytes. Each test renders
 * against a fresh bUnit context in which the builder's script module is recorded in loose mode.
 * Tests read the module calls the builder made and invoke its JS-invokable callbacks directly, as
 * the module would. They then assert on the preview's inline variables and on the status elements
 * the page fills in.
 */
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using Bunit;
using Evnobex.Components.Common;
using Evnobex.Components.Theming;
using Evnobex.Components.Tools;
using Evnobex.Services;
using Evnobex.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using ThemeBuilderPage = QualaRix.Example.Components.Pages.ThemeBuilder;

namespace QualaRix.Tests.Theming;

/// <summary>The theme builder's files on the /theme-builder page: export with component choice, import, and the start sources.</summary>
public class ThemeBuilderFilesTests : BunitContext, IClassFixture<WebApplicationFactory<Program>>
{
    /// <summary>
    /// Records every call the builder makes into its script module. Calls filters these by function
    /// name.
    /// </summary>
    readonly BunitJSModuleInterop _module;
    /// <summary>
    /// Kept so tests can fetch the example app's served theme files themselves.
    /// </summary>
    readonly WebApplicationFactory<Program> _factory;

    /// <summary>
    /// Every test gets this setup. An HttpClient from the test server is registered so URL starts
    /// can reach the app's files, and the script service wraps bUnit's runtime so its module calls
    /// are recorded.
    /// </summary>
    public ThemeBuilderFilesTests(WebApplicationFactory<Program> factory)
    {
        _factory = factory;
        JSInterop.Mode = JSRuntimeMode.Loose;
        _module = JSInterop.SetupModule(ThemeBuilderEditingTests.Module);
        Services.AddSingleton(factory.CreateClient());
        Services.AddSingleton<IJavascriptService>(new EvnobexJavascriptService(JSInterop.JSRuntime));
        SetRendererInfo(new RendererInfo("Server", true));
    }

    /// <summary>
    /// Returns the recorded invocations of one module function, in the order they were made.
    /// </summary>
    IEnumerable<JSRuntimeInvocation> Calls(string name) => _module.Invocations.Where(i => i.Identifier == name);

    /// <summary>
    /// Renders the page inside the root component and waits until the builder has injected its
    /// preview CSS, so later assertions see an initialized builder.
    /// </summary>
    IRenderedComponent<EvnobexRoot> RenderPage()
    {
        var cut = Render<EvnobexRoot>(p => p.AddChildContent<ThemeBuilderPage>());
        cut.WaitForAssertion(() => Assert.NotEmpty(Calls("injectPreviewCss")));
        // Fixes the page's device choice to Desktop before any test interacts with the page.
        cut.Find(".tb-demo-device").Change(new ChangeEventArgs { Value = "Desktop" });
        return cut;
    }

    /// <summary>
    /// Exposes the builder instance so tests can call the callbacks the module would invoke.
    /// </summary>
    static EvnobexThemeBuilder Builder(IRenderedComponent<EvnobexRoot> cut) => cut.FindComponent<EvnobexThemeBuilder>().Instance;
    /// <summary>
    /// Returns an empty string when the preview has no style attribute, so Contains checks fail
    /// instead of throwing.
    /// </summary>
    static string PreviewStyle(IRenderedComponent<EvnobexRoot> cut) => cut.Find(".evnobex-tb-preview").GetAttribute("style") ?? "";

    /// <summary>
    /// Opens the export menu and clicks the item whose text matches exactly. First throws if no
    /// item matches.
    /// </summary>
    static async Task Export(IRenderedComponent<EvnobexRoot> cut, string item)
    {
        await cut.Find(".evnobex-tb-export").ClickAsync(new MouseEventArgs());
        await cut.FindAll(".evnobex-tb-menu button").First(b => b.TextContent == item).ClickAsync(new MouseEventArgs());
    }

    /// <summary>
    /// Selects the component as edit mode would, then types into the text input of the field whose
    /// label matches exactly. A field without a label element throws.
    /// </summary>
    static async Task SetOverride(IRenderedComponent<EvnobexRoot> cut, string component, string label, string value)
    {
        await cut.InvokeAsync(() => Builder(cut).OnComponentSelected(component));
        await cut.FindAll(".evnobex-tb-sidebar .evnobex-tb-field").First(f => f.QuerySelector(".evnobex-tb-field-label")!.TextContent == label)
            .QuerySelector("input.evnobex-tb-text-input")!.InputAsync(new ChangeEventArgs { Value = value });
    }

    [Fact]
    public async Task Export_writes_css_an_scss_zip_or_json_of_the_chosen_components_and_reports_it_to_the_page()
    {
        var cut = RenderPage();
        // Exercises file naming. "My Theme/1" becomes "my-theme_1": lower case, the space becomes
        // a hyphen and the slash an underscore.
        await cut.Find(".evnobex-tb-name").ChangeAsync(new ChangeEventArgs { Value = "My Theme/1" });
        await cut.Find(".evnobex-tb-density").ChangeAsync(new ChangeEventArgs { Value = "Compact" });
        // Two components get overrides, so the component choice in the dialog can be seen to
        // filter them.
        await SetOverride(cut, "EvnobexButton", "Filled Background", "#6f42c1");
        await SetOverride(cut, "EvnobexChip", "Filled Background", "#20c997");

        // CSS, with only the chip chosen.
        await Export(cut, "CSS file");
        // Every registry component starts checked.
        var boxes = cut.FindAll(".evnobex-tb-export-item input");
        Assert.Equal(EvnobexThemeComponentRegistry.Components.Length, boxes.Count(b => b.HasAttribute("checked")));
        // Deselecting all and then checking only the chip leaves one component for the CSS export.
        await cut.FindAll(".evnobex-tb-export-dialog button").First(b => b.TextContent == "Deselect all").ClickAsync(new MouseEventArgs());
        await cut.Find(".evnobex-tb-export-item input[value='EvnobexChip']").ChangeAsync(new ChangeEventArgs { Value = true });
        await cut.Find(".evnobex-tb-export-confirm").ClickAsync(new MouseEventArgs());

        // Arguments are file name, MIME type and text.
        var css = Calls("downloadFile").Single().Arguments;
        Assert.Equal(["my-theme_1.css", "text/css"], css.Take(2));
        var cssText = (string)css[2]!;
        Assert.StartsWith("/* Theme: My Theme/1 */", cssText);
        Assert.Contains("/* ComponentBaseStyle: Compact */", cssText);
        // The exported file is scoped to :root rather than to the preview id. Line endings are
        // normalised so the check does not depend on the platform.
        Assert.Contains(":root {\n    --evnobex-color-primary: #0d6efd;", cssText.ReplaceLineEndings("\n"));
        Assert.Contains("/* EvnobexChip */\n:root .evnobex-chip-filled {\n    background-color: #20c997;", cssText.ReplaceLineEndings("\n"));
        // The button override is left out because the button was not chosen.
        Assert.DoesNotContain("EvnobexButton", cssText);
        // The page's summary counts only the chosen component with overrides, even though two have
        // them.
        Assert.Equal($"Css: my-theme_1.css ({cssText.Length} characters), theme \"My Theme/1\", 1 component(s) with overrides, density Compact",
            cut.Find(".tb-demo-export").TextContent);
        Assert.Equal($"{cssText.Length} characters", cut.Find(".tb-demo-css").TextContent); // OnThemeExported: CSS only
        // "Keep editing" closes the post-export panel, which the next export would otherwise find
        // still open.
        await cut.FindAll(".evnobex-tb-post-export button").First(b => b.TextContent == "Keep editing").ClickAsync(new MouseEventArgs());
        Assert.Empty(cut.FindAll(".evnobex-tb-post-export"));

        // SCSS zip, every component: read back by the theme parser.
        await Export(cut, "SCSS (zip)");
        // Confirming without changing the selection exports every component.
        await cut.Find(".evnobex-tb-export-confirm").ClickAsync(new MouseEventArgs());
        // Binary exports go through downloadBase64, with the zip bytes base64-encoded in the third
        // argument.
        var zip = Calls("downloadBase64").Single().Arguments;
        Assert.Equal(["my-theme_1-scss.zip", "application/zip"], zip.Take(2));
        var bytes = Convert.FromBase64String((string)zip[2]!);
        using (var archive = new ZipArchive(new MemoryStream(bytes)))
            Assert.Equal(["_variables.scss", "theme.scss"], archive.Entries.Select(e => e.FullName));
        // The parser accepts the raw zip bytes. The Compact density values set above (0.3rem
        // padding, 0.2rem radius) survive the round trip.
        var fromZip = EvnobexThemeParser.Parse(bytes)!;
        Assert.Equal(("0.3rem", "0.2rem"), (fromZip.Metrics.PaddingY, fromZip.Metrics.BorderRadius));
        Assert.StartsWith("ScssZip: my-theme_1-scss.zip (", cut.Find(".tb-demo-export").TextContent);
        // Both components with overrides now count, because every component was exported.
        Assert.Contains("2 component(s) with overrides", cut.Find(".tb-demo-export").TextContent);
        await cut.FindAll(".evnobex-tb-post-export button").First(b => b.TextContent == "Keep editing").ClickAsync(new MouseEventArgs());

        // JSON, indented, and no download when the page turns it off; "Start over" resets afterwards.
        await cut.Find(".tb-demo-suppress .evnobex-checkbox-box").ClickAsync(new MouseEventArgs());
        // The suppress checkbox was just ticked, so this export must not call downloadFile.
        await Export(cut, "JSON configuration");
        await cut.Find(".evnobex-tb-export-confirm").ClickAsync(new MouseEventArgs());
        // The single downloadFile is still the earlier CSS export.
        Assert.Single(Calls("downloadFile"));
        Assert.StartsWith("Json: my-theme_1.json (", cut.Find(".tb-demo-export").TextContent);
        // "Start over" clears the stored config and returns the theme name to its default.
        await cut.Find(".evnobex-tb-post-export-reset").ClickAsync(new MouseEventArgs());
        Assert.Single(Calls("clearThemeConfig"));
        Assert.Equal("Custom Theme", cut.Find(".evnobex-tb-name").GetAttribute("value"));
    }

    [Fact]
    public async Task Exported_json_is_indented_and_keeps_the_density_and_file_names_lose_invalid_characters()
    {
        // Collects each rich export event so its format and bytes can be checked.
        List<EvnobexThemeExport> exports = [];
        var cut = Render<EvnobexThemeBuilder>(p => p
            .Add(c => c.InitialTheme, new EvnobexThemeConfig { ThemeName = "Dark Mode v2", ComponentBaseStyle = EvnobexComponentBaseStyle.Spacious })
            .Add(c => c.OnThemeExportedRich, e => exports.Add(e)));

        await cut.Find(".evnobex-tb-export").ClickAsync(new MouseEventArgs());
        // Takes the last menu item as the JSON export, which depends on the menu's order.
        await cut.FindAll(".evnobex-tb-menu button").Last().ClickAsync(new MouseEventArgs());
        await cut.Find(".evnobex-tb-export-confirm").ClickAsync(new MouseEventArgs());

        var json = Calls("downloadFile").Single().Arguments;
        // "Dark Mode v2" becomes "dark-mode-v2" following the same naming rule.
        Assert.Equal(["dark-mode-v2.json", "application/json"], json.Take(2));
        // A property preceded by a newline and two spaces shows the JSON is indented.
        Assert.Contains("\n  \"ThemeName\": \"Dark Mode v2\",", ((string)json[2]!).ReplaceLineEndings("\n"));
        Assert.Equal(EvnobexComponentBaseStyle.Spacious, JsonSerializer.Deserialize<EvnobexThemeConfig>((string)json[2]!)!.ComponentBaseStyle);
        // A text export reports a null Bytes value in the rich event.
        Assert.Equal((EvnobexThemeFormat.Json, (byte[]?)null), (exports.Single().Format, exports.Single().Bytes));
    }

    [Fact]
    public async Task Import_reads_qualarix_bootstrap_and_tailwind_files_from_the_picker_and_reports_failures_on_the_page()
    {
        var cut = RenderPage();
        var builder = Builder(cut);
        string[] items = ["QualaRix theme (.json, .css)", "Bootstrap theme (.scss, .css)", "Tailwind config (.js, .ts, .css)"];
        // Each menu item opens the file picker through triggerFileUpload.
        foreach (var item in items)
        {
            await cut.Find(".evnobex-tb-import").ClickAsync(new MouseEventArgs());
            await cut.FindAll(".evnobex-tb-menu button").First(b => b.TextContent == item).ClickAsync(new MouseEventArgs());
        }
        // The second argument names the callback and the third lists the accepted extensions. For
        // Tailwind the extensions come in a different order from the menu text.
        Assert.Equal([("OnFileImported", ".json,.css"), ("OnBootstrapFileImported", ".scss,.css"), ("OnTailwindFileImported", ".js,.css,.ts")],
            Calls("triggerFileUpload").Select(c => ((string)c.Arguments[1]!, (string)c.Arguments[2]!)));

        // The picked file's name and text come back through the named callback.
        var ocean = await _factory.CreateClient().GetStringAsync("/themes/ocean.json"); // camelCase names
        // Passing the file name and text directly stands in for the module's picker callback.
        await cut.InvokeAsync(() => builder.OnFileImported("ocean.json", ocean));
        Assert.Equal("Ocean", cut.Find(".evnobex-tb-name").GetAttribute("value"));
        Assert.Contains("--evnobex-color-primary: #0077b6;", PreviewStyle(cut));

        var forest = await _factory.CreateClient().GetStringAsync("/themes/forest.css");
        await cut.InvokeAsync(() => builder.OnFileImported("forest.css", forest));
        Assert.Equal("Forest", cut.Find(".evnobex-tb-name").GetAttribute("value"));

        // Loading an SCSS file with "!default" flags switches the framework to Bootstrap and keeps
        // the raw values, such as ".6rem".
        await cut.InvokeAsync(() => builder.OnBootstrapFileImported("custom.scss", "$primary: #7952b3 !default;\n$body-bg: #fdfcff;\n$border-radius: .6rem;"));
        Assert.Equal("Bootstrap", cut.Find(".evnobex-tb-framework").GetAttribute("value"));
        Assert.Contains("--evnobex-color-primary: #7952b3;", PreviewStyle(cut));
        Assert.Contains("--evnobex-border-radius: .6rem;", PreviewStyle(cut));

        // A Tailwind config in JS switches the framework. Its primary colour is read from the
        // nested extend block, and the sans font list is joined with ", ".
        await cut.InvokeAsync(() => builder.OnTailwindFileImported("tailwind.config.js",
            "module.exports = { theme: { extend: { colors: { primary: '#0ea5e9' }, fontFamily: { sans: ['Inter', 'system-ui'] } } } };"));
        Assert.Equal("Tailwind", cut.Find(".evnobex-tb-framework").GetAttribute("value"));
        Assert.Contains("--evnobex-color-primary: #0ea5e9;", PreviewStyle(cut));
        Assert.Contains("--evnobex-font-family: Inter, system-ui;", PreviewStyle(cut));

        // A truncated JSON file is reported on the page with a "file:" prefix and the file's name.
        await cut.InvokeAsync(() => builder.OnFileImported("broken.json", "{\"ThemeName\": "));
        Assert.StartsWith("file:broken.json: ", cut.Find(".tb-demo-import-error").TextContent);
        Assert.Equal("Custom Theme", cut.Find(".evnobex-tb-name").GetAttribute("value")); // the Tailwind import stays
        // The JSON literal null parses without error but gives no theme, and is reported with its
        // own message.
        await cut.InvokeAsync(() => builder.OnFileImported("empty.json", "null"));
        Assert.Equal("file:empty.json: JSON payload was empty or null.", cut.Find(".tb-demo-import-error").TextContent);
    }

    [Fact]
    public void The_page_starts_the_builder_from_a_served_theme_url_or_from_bytes_and_reports_a_missing_url()
    {
        var cut = RenderPage();
        // Changing the page's start select restarts the builder from the chosen source.
        void Start(string value) => cut.Find(".tb-demo-start").Change(new ChangeEventArgs { Value = value });

        // Loading over HTTP completes asynchronously, so the result is awaited with
        // WaitForAssertion.
        Start("url-ocean");
        cut.WaitForAssertion(() => Assert.Equal("Ocean", cut.Find(".evnobex-tb-name").GetAttribute("value")));
        Assert.Contains("--evnobex-color-primary: #0077b6;", PreviewStyle(cut));

        // A 404 is reported with a "url:" prefix and the requested path, and the builder falls
        // back to the default name instead of keeping Ocean.
        Start("url-missing");
        cut.WaitForAssertion(() => Assert.Equal("url:themes/missing.json: HTTP 404 Not Found", cut.Find(".tb-demo-import-error").TextContent));
        Assert.Equal("Custom Theme", cut.Find(".evnobex-tb-name").GetAttribute("value"));

        // Byte sources go through the same parsing as files. The JSON bytes also set a 1rem
        // radius.
        Start("bytes-json");
        cut.WaitForAssertion(() => Assert.Equal("Rose from bytes", cut.Find(".evnobex-tb-name").GetAttribute("value")));
        Assert.Contains("--evnobex-border-radius: 1rem;", PreviewStyle(cut));

        Start("bytes-css");
        cut.WaitForAssertion(() => Assert.Contains("--evnobex-color-primary: #fd7e14;", PreviewStyle(cut)));
        Assert.Empty(Calls("loadThemeConfig").Skip(1)); // only the first (saved) start reads storage
    }

    [Fact]
    public void Theme_bytes_are_sniffed_as_zip_json_or_css_unless_a_format_is_given_and_unreadable_bytes_are_reported()
    {
        // Builds a zip in memory from the generated SCSS files. Disposing the archive writes its
        // directory, and leaveOpen keeps the stream available for ToArray.
        var files = EvnobexThemeCssGenerator.GenerateScss(new EvnobexThemeConfig { ThemeName = "Zipped", Colors = { Primary = "#112233" } });
        using var stream = new MemoryStream();
        using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
            foreach (var (name, content) in files)
                using (var writer = new StreamWriter(archive.CreateEntry(name).Open())) writer.Write(content);

        // Each failure records its source and message. The source for byte starts is "bytes".
        List<(string, string)> failures = [];
        // Renders a fresh builder from the given bytes and optional format, and waits until the
        // preview shows the expected primary colour.
        IRenderedComponent<EvnobexThemeBuilder> Starts(byte[] bytes, string primary, EvnobexThemeFormat? format = null)
        {
            var cut = Render<EvnobexThemeBuilder>(p => p.Add(c => c.ThemeBytes, bytes).Add(c => c.ThemeBytesFormat, format)
                .Add(c => c.OnImportFailed, f => failures.Add(f)));
            cut.WaitForAssertion(() => Assert.Contains($"--evnobex-color-primary: {primary};", cut.Find(".evnobex-tb-preview").GetAttribute("style")));
            return cut;
        }

        // Zip bytes are recognised without a format being given.
        Starts(stream.ToArray(), "#112233");
        // Leading whitespace before the brace is still sniffed as JSON.
        Starts(Encoding.UTF8.GetBytes("  {\"Colors\":{\"Primary\":\"#445566\"}}"), "#445566");
        // Bare variable declarations are read as CSS.
        Starts(Encoding.UTF8.GetBytes("--evnobex-color-primary: #778899;"), "#778899");
        Assert.Empty(failures);

        // Forcing the JSON format on CSS text makes parsing fail, so the preview keeps the default
        // primary colour.
        var wrong = Starts(Encoding.UTF8.GetBytes("--evnobex-color-primary: #778899;"), "#0d6efd", EvnobexThemeFormat.Json); // read as JSON: fails
        // Exactly one failure is reported, from the byte source.
        wrong.WaitForAssertion(() => Assert.Equal("bytes", Assert.Single(failures).Item1));
    }

    /// <summary>
    /// The services in this class register no AI client, so no provider is available.
    /// </summary>
    [Fact]
    public async Task Without_an_ai_vendor_the_ai_dialog_says_so_and_cannot_generate()
    {
        var cut = RenderPage();
        await cut.Find(".evnobex-tb-ai").ClickAsync(new MouseEventArgs());
        Assert.Equal("No AI provider is available: connect an AI vendor key first.", cut.Find(".evnobex-tb-ai-no-provider").TextContent);
        // With no provider, the generate button is disabled.
        Assert.True(cut.Find(".evnobex-tb-ai-generate").HasAttribute("disabled"));
        // Closing removes the dialog from the markup, not just from view.
        await cut.FindAll(".evnobex-tb-ai-dialog button").First(b => b.TextContent == "Close").ClickAsync(new MouseEventArgs());
        Assert.Empty(cut.FindAll(".evnobex-tb-ai-dialog"));
    }
}
