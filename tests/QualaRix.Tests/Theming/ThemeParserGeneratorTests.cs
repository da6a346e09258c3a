/*
 * Tests the static theme parser and CSS generator without rendering anything. It covers format
 * detection from a file name or the content, JSON binding, round trips of generated CSS and zipped
 * SCSS back through the parser, override selectors, inline variables, and imports from Bootstrap
 * SCSS and Tailwind config. Helpers build UTF-8 bytes and in-memory zip archives. Sample supplies
 * one config holding the awkward cases (a null colour, a shadow full of commas, a quoted font
 * family, a marker key, an unregistered component) for the round-trip tests to compare against.
 */
using System.IO.Compression;
using System.Text;
using Evnobex.Components.Theming;

namespace QualaRix.Tests.Theming;

public class ThemeParserGeneratorTests
{
    static byte[] Utf8(string s) => Encoding.UTF8.GetBytes(s);

    /// <summary>
    /// leaveOpen is true so the MemoryStream survives disposal of the archive. The archive must be
    /// disposed before ToArray because ZipArchive writes its central directory on dispose. Each
    /// entry writer is disposed inside the loop, since create mode allows only one open entry at a
    /// time.
    /// </summary>
    static byte[] Zip(params (string Name, string Content)[] files)
    {
        using var stream = new MemoryStream();
        using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
            foreach (var (name, content) in files)
            {
                using var writer = new StreamWriter(archive.CreateEntry(name).Open());
                writer.Write(content);
            }
        return stream.ToArray();
    }

    static EvnobexThemeConfig Sample() => new()
    {
        ThemeName = "Sea Breeze",
        Framework = EvnobexCssFramework.Tailwind,
        ComponentBaseStyle = EvnobexComponentBaseStyle.Compact,
        Colors = { Primary = "#123456", FocusShadow = "rgba(18,52,86,0.25)", Background = null },
        Metrics = { BorderRadius = "1rem", ShadowPopup = "0 1px 2px rgba(0, 0, 0, 0.5), 0 0 1px #000" },
        Typography = { FontFamily = "\"Roboto Slab\", serif", FontWeightBold = "700" },
        ComponentOverrides =
        {
            ["EvnobexButton"] = new() { ["background-color"] = "#ff0000", ["border-radius"] = "2px", ["_theme"] = "Dark" },
            ["EvnobexDropdown"] = new() { ["unlisted-prop"] = "1px" },
            ["EvnobexTerminalClient"] = new() { ["term-bg"] = "#000000" },
            ["NotAComponent"] = new() { ["color"] = "red" },
        },
    };

    /// <summary>
    /// A known extension decides regardless of content and matches case-insensitively. An unknown
    /// or absent name falls back to sniffing: the zip signature, then a leading brace after
    /// whitespace for JSON, and otherwise CSS, including for empty input.
    /// </summary>
    [Theory]
    [InlineData("theme.css", "PK\u0003\u0004", EvnobexThemeFormat.Css)]      // the extension wins over the content
    [InlineData("theme.JSON", "body{}", EvnobexThemeFormat.Json)]
    [InlineData("x.zip", "{}", EvnobexThemeFormat.ScssZip)]
    [InlineData("theme.txt", "PK\u0003\u0004", EvnobexThemeFormat.ScssZip)] // unknown extension: sniffed
    [InlineData(null, "  \n{\"a\":1}", EvnobexThemeFormat.Json)]
    [InlineData(null, "PK", EvnobexThemeFormat.Css)]                       // under four bytes is not a zip
    [InlineData(null, "", EvnobexThemeFormat.Css)]
    public void Format_is_taken_from_the_extension_then_from_the_content(string? hint, string content, EvnobexThemeFormat expected) =>
        Assert.Equal(expected, EvnobexThemeParser.DetectFormat(Utf8(content), hint));

    [Fact]
    public void Json_themes_bind_case_insensitively_keep_defaults_and_null_gives_null_while_bad_json_throws()
    {
        // Lowercase keys bind to the config, and PaddingX, which is absent, keeps its 0.75rem
        // default.
        var config = EvnobexThemeParser.Parse(Utf8("""{"themeName":"Lower","colors":{"primary":"#abcdef"},"metrics":{"paddingY":"1rem"}}"""))!;

        Assert.Equal(("Lower", "#abcdef", "1rem", "0.75rem"), (config.ThemeName, config.Colors.Primary, config.Metrics.PaddingY, config.Metrics.PaddingX));
        Assert.Null(EvnobexThemeParser.Parse(Utf8("null"), "t.json"));
        // ThrowsAny accepts any JsonException subtype thrown for malformed input.
        Assert.ThrowsAny<System.Text.Json.JsonException>(() => EvnobexThemeParser.Parse(Utf8("{oops"), "t.json"));
        // An explicit format wins over the name.
        Assert.Equal("#abcdef", EvnobexThemeParser.Parse(Utf8("--evnobex-color-primary: #abcdef;"), "t.json", EvnobexThemeFormat.Css)!.Colors.Primary);
    }

    [Fact]
    public void Generated_css_reads_back_into_the_same_theme_and_overrides()
    {
        var css = EvnobexThemeCssGenerator.GenerateCss(Sample());
        var back = EvnobexThemeParser.Parse(Utf8(css), "theme.css")!;
        var overrides = EvnobexThemeCssGenerator.ParseComponentOverrides(css);

        Assert.Equal(("Sea Breeze", EvnobexCssFramework.Tailwind, EvnobexComponentBaseStyle.Compact), (back.ThemeName, back.Framework, back.ComponentBaseStyle));
        // Background was null in Sample, so nothing was written and the read-back value is
        // #ffffff.
        Assert.Equal(("#123456", "rgba(18,52,86,0.25)", "#ffffff"), (back.Colors.Primary, back.Colors.FocusShadow, back.Colors.Background)); // a null colour is not written
        Assert.Equal(("1rem", Sample().Metrics.ShadowPopup), (back.Metrics.BorderRadius, back.Metrics.ShadowPopup));
        Assert.Equal(("\"Roboto Slab\", serif", "700"), (back.Typography.FontFamily, back.Typography.FontWeightBold));
        // Markers ("_theme") and unregistered components are not written, so they do not come back.
        Assert.Equal(["EvnobexButton", "EvnobexDropdown", "EvnobexTerminalClient"], overrides.Keys.Order());
        Assert.Equal(new Dictionary<string, string?> { ["background-color"] = "#ff0000", ["border-radius"] = "2px" }, overrides["EvnobexButton"]);
        Assert.Equal("1px", overrides["EvnobexDropdown"]["unlisted-prop"]);
        Assert.Equal("#000000", overrides["EvnobexTerminalClient"]["term-bg"]);
        Assert.Contains("/* EvnobexButton */", css);
    }

    [Fact]
    public void Override_rules_go_to_the_design_class_and_attribute_under_the_target_with_selector_aliases()
    {
        var config = new EvnobexThemeConfig
        {
            ComponentOverrides =
            {
                ["EvnobexButton"] = new() { ["background-color"] = "#ff0000", ["border-radius"] = "2px", ["_theme"] = "Dark", ["filled-color"] = " " },
                ["EvnobexSlider"] = new() { ["thumb-color"] = "#00ff00" },
                ["EvnobexTerminalClient"] = new() { ["term-bg"] = "#000000" },
            },
        };

        var css = EvnobexThemeCssGenerator.GenerateComponentOverrideCss(config, "#preview");

        // background-color on a button targets the .evnobex-button-filled class, while
        // border-radius stays on the base class; a terminal property becomes the --evnobex-term-bg
        // variable on the wrapper.
        Assert.Contains("#preview .evnobex-button-filled {\n    background-color: #ff0000;\n}", css.ReplaceLineEndings("\n"));
        Assert.Contains("#preview .evnobex-button {\n    border-radius: 2px;\n}", css.ReplaceLineEndings("\n"));
        Assert.Contains("#preview .evnobex-terminal-wrapper {\n    --evnobex-term-bg: #000000;\n}", css.ReplaceLineEndings("\n"));
        Assert.DoesNotContain("Dark", css);
        // The whitespace-only filled-color value is skipped rather than written as an empty
        // declaration.
        Assert.DoesNotContain("color:  ;", css);
        // The alias is a rule of its own, and it reads back as the one property it stands for.
        Assert.Contains("#preview .evnobex-slider-input::-webkit-slider-thumb {\n    background-color: #00ff00;\n}\n" +
            "#preview .evnobex-slider-input::-moz-range-thumb {\n    background-color: #00ff00;\n}", css.ReplaceLineEndings("\n"));
        Assert.Equal(new Dictionary<string, string?> { ["thumb-color"] = "#00ff00" }, EvnobexThemeCssGenerator.ParseComponentOverrides(css)["EvnobexSlider"]);
        // Without a target the rules stand alone; with one the variables go under it and :root.
        Assert.Contains("\n.evnobex-slider-input::-moz-range-thumb {", EvnobexThemeCssGenerator.GenerateComponentOverrideCss(config, ""));
        Assert.Contains(":root, #scope {", EvnobexThemeCssGenerator.GenerateCss(config, "#scope"));
        Assert.Contains("\n#scope {", EvnobexThemeCssGenerator.GenerateCss(config, "#scope", includeRootSelector: false));
    }

    [Fact]
    public void Inline_variables_are_one_declaration_per_value_and_skip_null_colours()
    {
        var config = new EvnobexThemeConfig { Colors = { Border = null } };

        var inline = EvnobexThemeCssGenerator.GenerateInlineVariables(config);

        Assert.StartsWith("--evnobex-color-primary: #0d6efd; --evnobex-color-secondary: #6c757d;", inline);
        // With Border nulled, the inline string holds 35 declarations; splitting on semicolons and
        // dropping empty, trimmed entries counts them.
        Assert.Equal(35, inline.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Length);
        Assert.DoesNotContain("--evnobex-color-border:", inline);
    }

    [Fact]
    public void Scss_export_zipped_reads_back_with_the_var_wrapper_and_default_flag_taken_off()
    {
        var files = EvnobexThemeCssGenerator.GenerateScss(Sample()).ToArray();
        var variables = files.Single(f => f.FileName == "_variables.scss").Content;

        // Exported values are wrapped as var(--name, value) with !default, which the zip reader
        // must strip to recover the plain value.
        Assert.Contains("$evnobex-color-primary: var(--evnobex-color-primary, #123456) !default;", variables);
        Assert.Contains("@import \"variables\";", files.Single(f => f.FileName == "theme.scss").Content);

        // No file name is passed, so the zip is recognised by its content.
        var back = EvnobexThemeParser.Parse(Zip(files))!;
        Assert.Equal(("#123456", "rgba(18,52,86,0.25)", Sample().Metrics.ShadowPopup), (back.Colors.Primary, back.Colors.FocusShadow, back.Metrics.ShadowPopup));
        Assert.Equal("\"Roboto Slab\", serif", back.Typography.FontFamily);

        // The variables file is found inside a folder and other entries are ignored; of the two
        // padding-x declarations the later one is kept.
        var nested = EvnobexThemeParser.Parse(Zip(("theme/readme.txt", ""), ("theme/_variables.scss", "$evnobex-padding-x: 3rem;\n$evnobex-padding-x: 4rem;")), "a.zip")!;
        Assert.Equal("4rem", nested.Metrics.PaddingX); // the last declaration wins
        // A zip without a _variables.scss entry throws InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => EvnobexThemeParser.Parse(Zip(("theme.scss", "")), "a.zip"));
    }

    [Fact]
    public void Bootstrap_variables_map_to_the_theme_following_references_and_skipping_expressions()
    {
        var config = EvnobexThemeCssGenerator.ParseBootstrapScss("""
            $blue: #0d6efd !default;
            $primary: $blue !default;
            $danger: #b02a37;
            $font-size-base: 1rem;
            $font-size-sm: $font-size-base * .875 !default;
            $font-family-sans-serif: system-ui, "Segoe UI", sans-serif !default;
            :root { --bs-body-bg: #101010; --bs-border-radius: 0.375rem; --bs-body-color: #eeeeee; }
            """);

        // $primary follows its reference to $blue, and !default is dropped; $danger binds without
        // it.
        Assert.Equal(("#0d6efd", "#b02a37"), (config.Colors.Primary, config.Colors.Danger));
        // The expression for $font-size-sm is not evaluated, so FontSizeSm keeps 0.8rem rather
        // than the 0.875rem the expression would give.
        Assert.Equal(("1rem", "0.8rem"), (config.Typography.FontSizeMd, config.Typography.FontSizeSm));
        Assert.Equal("system-ui, \"Segoe UI\", sans-serif", config.Typography.FontFamily);
        // --bs-body-bg fills both BodyBg and Background.
        Assert.Equal(("#101010", "#101010", "#eeeeee", "0.375rem"), (config.Colors.BodyBg, config.Colors.Background, config.Colors.TextColor, config.Metrics.BorderRadius));
    }

    [Fact]
    public void Tailwind_config_and_tailwind_css_map_colours_fonts_and_radius()
    {
        // The DEFAULT shade becomes Primary, error maps to Danger, font array entries are joined
        // with names containing spaces re-quoted, and the DEFAULT radius is used.
        var js = EvnobexThemeCssGenerator.ParseTailwindConfig("""
            module.exports = { theme: { extend: {
              colors: { primary: { DEFAULT: '#7c3aed', light: '#a78bfa' }, 'error': "#e11d48", blue: { 500: '#3b82f6' } },
              fontFamily: { sans: ['Inter var', 'ui-sans-serif', "sans-serif"] },
              borderRadius: { DEFAULT: '0.5rem', lg: '1rem' } } } }
            """);
        // Tailwind CSS @theme variables: --color-background maps to BodyBg and oklch values are
        // kept verbatim.
        var css = EvnobexThemeCssGenerator.ParseTailwindConfig("@theme { --color-primary: oklch(0.6 0.2 250); --color-background: #fafafa; --font-sans: Inter, sans-serif; --radius: 6px; }");

        Assert.Equal(("#7c3aed", "#e11d48", "\"Inter var\", ui-sans-serif, sans-serif", "0.5rem"),
            (js.Colors.Primary, js.Colors.Danger, js.Typography.FontFamily, js.Metrics.BorderRadius));
        Assert.Equal(("oklch(0.6 0.2 250)", "#fafafa", "Inter, sans-serif", "6px"),
            (css.Colors.Primary, css.Colors.BodyBg, css.Typography.FontFamily, css.Metrics.BorderRadius));
    }
}
