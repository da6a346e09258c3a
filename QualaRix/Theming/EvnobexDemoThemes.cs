/*
 * Builds the CSS for a preview area. GetComponentScopedCss copies a named palette into a theme
 * config, writes that config's variables onto "#scopeId", and appends GetAllComponentsCss, whose
 * rules only read those variables. Every selector is prefixed with the scope id, so the rules
 * reach only that element and its descendants. The Tailwind framework changes the button shadow
 * and the focus ring; the terminal rules come from EvnobexTerminalThemeHelper, one per terminal
 * theme.
 */
using System.Text;
using Evnobex.Components.Tools;

namespace Evnobex.Components.Theming;

/// <summary>
/// Scoped demo CSS: base rules that put a theme's metrics and typography on the components of a
/// preview area, and the built-in named themes as scoped variables.
/// </summary>
public static class EvnobexDemoThemes
{
    /// <summary>
    /// The base rules of every component family, scoped under <c>#scopeId</c>, in the look of
    /// <c>config.Framework</c>. The rules read the <c>--evnobex-*</c> variables, so they follow the theme.
    /// </summary>
    public static string GetAllComponentsCss(string scopeId, EvnobexThemeConfig config)
    {
        // The id is inserted as given, so "preview" produces selectors such as "#preview
        // .evnobex-button".
        var s = "#" + scopeId;
        // Only Tailwind is treated specially; every other framework gets the same rules.
        var tailwind = config.Framework == EvnobexCssFramework.Tailwind;
        var sb = new StringBuilder();

        // This rule targets the scope element itself, so the whole preview area takes the body
        // colours and base font.
        sb.Append("/* Surface */\n")
          .Append(s).Append(" { background: var(--evnobex-color-body-bg); color: var(--evnobex-color-body); font-family: var(--evnobex-font-family);")
          .Append(" font-size: var(--evnobex-font-size-md); font-weight: var(--evnobex-font-weight-normal); }\n");

        // With Tailwind the button rule gets a small drop shadow; otherwise the rule closes with
        // no shadow.
        sb.Append("/* Buttons */\n")
          .Append(s).Append(" .evnobex-button { padding: var(--evnobex-padding-y) var(--evnobex-padding-x); font-size: var(--evnobex-font-size-md);")
          .Append(" font-weight: var(--evnobex-font-weight-bold); border-radius: var(--evnobex-border-radius);")
          .Append(tailwind ? " box-shadow: 0 1px 2px 0 rgb(0 0 0 / 0.05); }\n" : " }\n")
          // :where() keeps the hover rule below a component override of the filled background.
          .Append(":where(").Append(s).Append(") .evnobex-button-filled:hover { background-color: var(--evnobex-color-primary-hover); filter: none; }\n");

        // Text fields and the boxes that open a popup.
        var fields = Scoped(s, ".evnobex-text-input", ".evnobex-textarea", ".evnobex-numeric-input", ".evnobex-dropdown-input",
            ".evnobex-multiselect-input-wrapper", ".evnobex-datetime-selector-input", ".evnobex-date-selector-input",
            ".evnobex-daterange-selector-input", ".evnobex-time-selector");
        // On focus, Tailwind draws a 2px outline offset from the field and no shadow. Other
        // frameworks remove the outline and draw a box-shadow ring whose width comes from
        // --evnobex-focus-ring-width.
        sb.Append("/* Fields */\n")
          .Append(fields).Append(" { background-color: var(--evnobex-color-bg); color: var(--evnobex-color-text); border-color: var(--evnobex-color-border);")
          .Append(" border-radius: var(--evnobex-border-radius); font-size: var(--evnobex-font-size-md);")
          .Append(" transition: border-color var(--evnobex-transition-speed), box-shadow var(--evnobex-transition-speed); }\n")
          .Append(Scoped(s, ".evnobex-text-input:focus", ".evnobex-textarea:focus", ".evnobex-numeric-input:focus", ".evnobex-dropdown-input:focus"))
          .Append(tailwind
              ? " { border-color: var(--evnobex-color-border-focus); outline: 2px solid var(--evnobex-color-border-focus); outline-offset: 2px; box-shadow: none; }\n"
              : " { border-color: var(--evnobex-color-border-focus); outline: none; box-shadow: 0 0 0 var(--evnobex-focus-ring-width) var(--evnobex-focus-shadow); }\n");

        // Popup panels share the field colours plus the popup shadow, and list items in dropdowns
        // and multiselects highlight on hover.
        sb.Append("/* Popups */\n")
          .Append(Scoped(s, ".evnobex-dropdown-popup", ".evnobex-multiselect-popup", ".evnobex-datetime-selector-popup",
              ".evnobex-date-selector-popup", ".evnobex-daterange-selector-popup", ".evnobex-time-popup", ".evnobex-color-selector-popup"))
          .Append(" { background-color: var(--evnobex-color-bg); color: var(--evnobex-color-text); border-color: var(--evnobex-color-border);")
          .Append(" border-radius: var(--evnobex-border-radius); box-shadow: var(--evnobex-shadow-popup); }\n")
          .Append(Scoped(s, ".evnobex-dropdown-item:hover", ".evnobex-multiselect-item:hover"))
          .Append(" { background-color: var(--evnobex-color-hover-bg); }\n");

        // Chips use the pill radius and the small font size; checkbox, switch and slider labels
        // use the normal text colour and size.
        sb.Append("/* Chips and labels */\n")
          .Append(s).Append(" .evnobex-chip { border-radius: var(--evnobex-border-radius-pill); font-size: var(--evnobex-font-size-sm); }\n")
          .Append(Scoped(s, ".evnobex-checkbox-label", ".evnobex-switch-label", ".evnobex-slider-label"))
          .Append(" { color: var(--evnobex-color-text); font-size: var(--evnobex-font-size-md); }\n");

        // The header cells take the light background and bold weight, and the cells of a hovered
        // row take the hover colour.
        sb.Append("/* Grid */\n")
          .Append(s).Append(" .evnobex-grid { color: var(--evnobex-color-text); border-color: var(--evnobex-color-border); font-size: var(--evnobex-font-size-sm); }\n")
          .Append(s).Append(" .evnobex-grid th { background-color: var(--evnobex-color-bg-light); font-weight: var(--evnobex-font-weight-bold); }\n")
          .Append(s).Append(" .evnobex-grid tr:hover td { background-color: var(--evnobex-color-hover-bg); }\n");

        sb.Append("/* Upload */\n")
          .Append(s).Append(" .evnobex-upload-drop-zone { border-color: var(--evnobex-color-border); border-radius: var(--evnobex-border-radius);")
          .Append(" background-color: var(--evnobex-color-bg-light); color: var(--evnobex-color-text-muted); }\n");

        // The terminal's wrapper takes the variables of the theme class it carries.
        sb.Append("/* Terminal */\n");
        // Emits one rule per terminal theme value, keyed by the helper's class name. The text
        // colour is the "foreground" entry of the helper's xterm theme, and font-family is added
        // only when the helper returns one.
        foreach (var theme in Enum.GetValues<EvnobexTerminalTheme>())
        {
            var font = EvnobexTerminalThemeHelper.GetFontFamily(theme);
            sb.Append(s).Append(" .").Append(EvnobexTerminalThemeHelper.GetThemeClass(theme)).Append(" { ")
              .Append(EvnobexTerminalThemeHelper.GetCssVariables(theme))
              .Append(" color: ").Append(EvnobexTerminalThemeHelper.GetXtermTheme(theme)["foreground"]).Append(';')
              .Append(font is null ? "" : " font-family: " + font + ";").Append(" }\n");
        }
        // These rules use fixed pixel sizes and read only the --evnobex-term-* variables, which
        // the class rules above supply to the wrapper carrying that class.
        sb.Append(s).Append(" .evnobex-terminal-wrapper { background: var(--evnobex-term-bg); border: 1px solid var(--evnobex-term-border); border-radius: 6px; overflow: hidden; }\n")
          .Append(s).Append(" .evnobex-terminal-tabbar { background: var(--evnobex-term-tabbar-bg); padding: 4px 6px; }\n")
          .Append(s).Append(" .evnobex-terminal-tab { color: var(--evnobex-term-tab-text); border-bottom: 2px solid var(--evnobex-term-accent); padding: 2px 8px; font-size: 12px; }\n")
          .Append(s).Append(" .evnobex-terminal-screen { margin: 0; padding: 8px; font: inherit; font-size: 13px; }\n")
          .Append(s).Append(" .evnobex-terminal-cursor { color: var(--evnobex-term-accent); }\n");

        // The --evnobex-ie-* variables are not set here. The canvas checkerboard falls back to the
        // surface and surface-hover colours when its own two variables are unset.
        sb.Append("/* Image editor */\n")
          .Append(s).Append(" .evnobex-ie { background: var(--evnobex-ie-bg); color: var(--evnobex-ie-text); border: 1px solid var(--evnobex-ie-surface); border-radius: 8px; overflow: hidden; }\n")
          .Append(s).Append(" .evnobex-ie-toolbar { display: flex; gap: 4px; padding: 6px; background: var(--evnobex-ie-toolbar-bg); }\n")
          .Append(s).Append(" .evnobex-ie-btn { display: inline-flex; width: 26px; height: 26px; align-items: center; justify-content: center; border-radius: 4px; background: var(--evnobex-ie-surface); }\n")
          .Append(s).Append(" .evnobex-ie-btn-active { background: var(--evnobex-ie-accent); color: #fff; }\n")
          .Append(s).Append(" .evnobex-ie-canvas { height: 90px; margin: 8px; background: repeating-conic-gradient(var(--evnobex-ie-canvas-bg, var(--evnobex-ie-surface)) 0 25%, var(--evnobex-ie-canvas-check, var(--evnobex-ie-surface-hover)) 0 50%) 0 0 / 16px 16px; }\n");

        return sb.ToString();
    }

    /// <summary>
    /// A built-in theme ("Dark", "Nord"; any other name gives the default light theme) as variables on
    /// <c>#scopeId</c>, followed by <see cref="GetAllComponentsCss"/> for that scope.
    /// </summary>
    public static string GetComponentScopedCss(string scopeId, string themeName)
    {
        // Starts from the config defaults, so a name with no palette, including a name in a
        // different case such as "dark", keeps the default colours.
        var config = new EvnobexThemeConfig { ThemeName = themeName };
        if (Palettes.TryGetValue(themeName, out var palette))
        {
            // Each palette must hold 16 entries. Index 9 fills both Background and BodyBg, index 7
            // fills text and body colour, and index 0 fills Primary and BorderFocus. Index 11
            // fills Border, HoverBg and DisabledBg; 12 fills SelectedBg and TrackBg; 13 fills
            // ActiveBg and DisabledText.
            var c = config.Colors;
            (c.Primary, c.PrimaryHover, c.Secondary, c.Success, c.Danger, c.Warning, c.Info) =
                (palette[0], palette[1], palette[2], palette[3], palette[4], palette[5], palette[6]);
            (c.TextColor, c.TextMuted, c.Background, c.BodyBg, c.BodyColor, c.BgLight, c.Border, c.BorderFocus) =
                (palette[7], palette[8], palette[9], palette[9], palette[7], palette[10], palette[11], palette[0]);
            (c.HoverBg, c.SelectedBg, c.ActiveBg, c.DisabledBg, c.DisabledText, c.TrackBg, c.DangerBg, c.FocusShadow) =
                (palette[11], palette[12], palette[13], palette[11], palette[13], palette[12], palette[14], palette[15]);
        }
        // The variables rule comes first, on the same scope as the component rules that read those
        // variables.
        return "#" + scopeId + " { " + EvnobexThemeCssGenerator.GenerateInlineVariables(config) + " }\n"
            + GetAllComponentsCss(scopeId, config);
    }

    /// <summary>
    /// Primary, primary hover, secondary, success, danger, warning, info, text, muted text, background,
    /// light background, border/hover, selected, active, danger background, focus shadow.
    /// </summary>
    private static readonly Dictionary<string, string[]> Palettes = new()
    {
        ["Dark"] = ["#89b4fa", "#74c7ec", "#a6adc8", "#a6e3a1", "#f38ba8", "#f9e2af", "#94e2d5", "#cdd6f4", "#a6adc8", "#1e1e2e",
            "#181825", "#313244", "#45475a", "#585b70", "#45273a", "rgba(137,180,250,0.25)"],
        ["Nord"] = ["#88c0d0", "#81a1c1", "#d8dee9", "#a3be8c", "#bf616a", "#ebcb8b", "#8fbcbb", "#eceff4", "#d8dee9", "#2e3440",
            "#272c36", "#3b4252", "#434c5e", "#4c566a", "#3d2e33", "rgba(136,192,208,0.25)"],
    };

    /// <summary>
    /// Prefixes each selector separately, because one prefix in front of a whole list would scope
    /// only the first item: ("#p", ".a", ".b") gives "#p .a, #p .b".
    /// </summary>
    private static string Scoped(string scope, params string[] selectors) =>
        string.Join(", ", selectors.Select(sel => scope + " " + sel));
}
