/*
 * Checks three theming helpers against fixed expected values. The density presets must render CSS
 * custom properties and report their metrics and typography. The component registry must report
 * its components, categories, display names and selector aliases. The terminal theme helper must
 * produce xterm palettes, wrapper CSS variables, theme classes, cursor styles and font settings.
 */
using Evnobex.Components.Theming;
using Evnobex.Components.Tools;

namespace QualaRix.Tests.Theming;

public class ThemePresetsRegistryTerminalTests
{
    [Fact]
    public void Density_presets_write_nine_root_variables_and_default_writes_none()
    {
        var compact = EvnobexComponentBaseStylePresets.GenerateCssVariables(EvnobexComponentBaseStyle.Compact);

        Assert.StartsWith(":root {", compact);
        // Counting the pieces from the split and subtracting one gives the number of occurrences,
        // so nine prefixed variables split into ten pieces.
        Assert.Equal(9, compact.Split("--evnobex-").Length - 1);
        Assert.Contains("--evnobex-padding-y: 0.3rem;", compact);
        Assert.Contains("--evnobex-font-size-lg: 0.95rem;", compact);
        // Default produces no CSS block at all, unlike the other densities, which each produce a
        // ":root" rule.
        Assert.Equal("", EvnobexComponentBaseStylePresets.GenerateCssVariables(EvnobexComponentBaseStyle.Default));
        Assert.Equal(("1.5rem", "1.25rem"), (EvnobexComponentBaseStylePresets.GetMetrics(EvnobexComponentBaseStyle.Spacious).PaddingX,
            EvnobexComponentBaseStylePresets.GetTypography(EvnobexComponentBaseStyle.Spacious).FontSizeLg));
        // Default metrics equal those of a newly constructed EvnobexThemeMetrics, so Default adds
        // nothing to the type's own defaults.
        Assert.Equal(new EvnobexThemeMetrics().PaddingY, EvnobexComponentBaseStylePresets.GetMetrics(EvnobexComponentBaseStyle.Default).PaddingY);
    }

    [Fact]
    public void Registry_lists_each_component_once_by_category_with_display_names_and_presets()
    {
        var components = EvnobexThemeComponentRegistry.Components;

        Assert.Equal(54, components.Length);
        // Matching the distinct name count to the array length fails if any component name appears
        // twice.
        Assert.Equal(components.Length, components.Select(c => c.Name).Distinct().Count());
        Assert.All(components, c => Assert.NotEmpty(c.CssClasses));
        // Overrides are stored by key, so no two properties of a component share one.
        Assert.All(components, c => Assert.Equal(c.OverridableProperties.Length, c.OverridableProperties.Select(p => p.CssProperty).Distinct().Count()));
        // Sequence equality checks order as well as membership, so reordering the registry's
        // Layout entries breaks this test.
        Assert.Equal(["EvnobexTab", "EvnobexDialogue", "EvnobexError"], EvnobexThemeComponentRegistry.GetByCategory(EvnobexComponentCategory.Layout).Select(c => c.Name));
        Assert.Equal(["EvnobexLoader", "EvnobexProgressBar", "EvnobexProgressCircle"], EvnobexThemeComponentRegistry.GetByCategory(EvnobexComponentCategory.Progress).Select(c => c.Name));
        Assert.Equal("Date Input", EvnobexThemeComponentRegistry.GetCategoryDisplayName(EvnobexComponentCategory.DateInput));
        Assert.Equal("Charts", EvnobexThemeComponentRegistry.GetCategoryDisplayName(EvnobexComponentCategory.Charts));

        var terminal = components.Single(c => c.Name == "EvnobexTerminalClient");
        // Presets can be null, as the text input check below shows, so the terminal is expected to
        // carry eight.
        Assert.Equal(8, terminal.ThemePresets!.Length);
        var termBg = terminal.OverridableProperties.Single(p => p.CssProperty == "term-bg");
        // One tuple compares the override type, its CSS variable name and the missing design class
        // together.
        Assert.Equal((EvnobexOverridePropertyType.Color, "--evnobex-term-bg", null), (termBg.Type, termBg.DesignCssAttr, termBg.DesignCssClass));
        Assert.Null(components.Single(c => c.Name == "EvnobexTextInput").ThemePresets);
        // The dropdown input selector maps to a one-element array that holds the popup selector.
        Assert.Equal([".evnobex-dropdown-popup"], EvnobexThemeComponentRegistry.SelectorAliases[".evnobex-dropdown-input"]);
    }

    [Fact]
    public void Terminal_themes_give_a_full_xterm_palette_matching_wrapper_variables_and_fonts()
    {
        // Every enum value is looped over, so any newly added terminal theme must also satisfy
        // these palette and variable checks.
        foreach (var theme in Enum.GetValues<EvnobexTerminalTheme>())
        {
            var xterm = EvnobexTerminalThemeHelper.GetXtermTheme(theme);
            // Each theme's xterm palette must contain exactly 22 entries.
            Assert.Equal(22, xterm.Count);
            // The wrapper's background variable matches the terminal canvas, so they meet without a seam.
            Assert.StartsWith($"--evnobex-term-bg:{xterm["background"]};", EvnobexTerminalThemeHelper.GetCssVariables(theme));
        }

        Assert.Equal("#4040e0", EvnobexTerminalThemeHelper.GetXtermTheme(EvnobexTerminalTheme.Commodore64)["background"]);
        Assert.Equal("evnobex-terminal-theme-c64", EvnobexTerminalThemeHelper.GetThemeClass(EvnobexTerminalTheme.Commodore64));
        // default selects the enum's zero value, which must map to the mate class.
        Assert.Equal("evnobex-terminal-theme-mate", EvnobexTerminalThemeHelper.GetThemeClass(default));
        Assert.Equal(("underline", 16, true), (EvnobexTerminalThemeHelper.GetCursorStyle(EvnobexTerminalTheme.AmigaWorkbench13),
            EvnobexTerminalThemeHelper.GetFontSize(EvnobexTerminalTheme.AmigaWorkbench13), EvnobexTerminalThemeHelper.IsPixelFont(EvnobexTerminalTheme.AmigaWorkbench13)));
        // Dark uses a block cursor at size 14, has no pixel font and returns null for its font
        // family.
        Assert.Equal(("block", 14, false, null), (EvnobexTerminalThemeHelper.GetCursorStyle(EvnobexTerminalTheme.Dark),
            EvnobexTerminalThemeHelper.GetFontSize(EvnobexTerminalTheme.Dark), EvnobexTerminalThemeHelper.IsPixelFont(EvnobexTerminalTheme.Dark),
            EvnobexTerminalThemeHelper.GetFontFamily(EvnobexTerminalTheme.Dark)));
        // The pixel-font variable is present for Commodore64 and absent for Nord.
        Assert.Contains("--evnobex-term-pixel-font:1;", EvnobexTerminalThemeHelper.GetCssVariables(EvnobexTerminalTheme.Commodore64));
        Assert.DoesNotContain("pixel-font", EvnobexTerminalThemeHelper.GetCssVariables(EvnobexTerminalTheme.Nord));
    }
}
