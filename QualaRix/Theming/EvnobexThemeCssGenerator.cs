using System.Text;
using System.Text.RegularExpressions;

namespace Evnobex.Components.Theming;

/// <summary>
/// Turns a <see cref="EvnobexThemeConfig"/> into CSS custom properties, component override rules and SCSS,
/// and reads CSS (our own, Bootstrap's or Tailwind's) back into a config.
/// </summary>
public static class EvnobexThemeCssGenerator
{
    /// <summary>The theme's CSS variables and the config value each one carries.</summary>
    private static readonly (string Name, Func<EvnobexThemeConfig, string?> Get)[] Variables =
    [
        ("--evnobex-color-primary", c => c.Colors.Primary),
        ("--evnobex-color-secondary", c => c.Colors.Secondary),
        ("--evnobex-color-success", c => c.Colors.Success),
        ("--evnobex-color-danger", c => c.Colors.Danger),
        ("--evnobex-color-warning", c => c.Colors.Warning),
        ("--evnobex-color-info", c => c.Colors.Info),
        ("--evnobex-color-text", c => c.Colors.TextColor),
        ("--evnobex-color-text-muted", c => c.Colors.TextMuted),
        ("--evnobex-color-bg", c => c.Colors.Background),
        ("--evnobex-color-border", c => c.Colors.Border),
        ("--evnobex-color-border-focus", c => c.Colors.BorderFocus),
        ("--evnobex-color-disabled-bg", c => c.Colors.DisabledBg),
        ("--evnobex-color-track-bg", c => c.Colors.TrackBg),
        ("--evnobex-color-body-bg", c => c.Colors.BodyBg),
        ("--evnobex-color-body", c => c.Colors.BodyColor),
        ("--evnobex-focus-shadow", c => c.Colors.FocusShadow),
        ("--evnobex-color-hover-bg", c => c.Colors.HoverBg),
        ("--evnobex-color-selected-bg", c => c.Colors.SelectedBg),
        ("--evnobex-color-active-bg", c => c.Colors.ActiveBg),
        ("--evnobex-color-primary-hover", c => c.Colors.PrimaryHover),
        ("--evnobex-color-bg-light", c => c.Colors.BgLight),
        ("--evnobex-color-danger-bg", c => c.Colors.DangerBg),
        ("--evnobex-color-disabled-text", c => c.Colors.DisabledText),
        ("--evnobex-border-radius", c => c.Metrics.BorderRadius),
        ("--evnobex-border-radius-pill", c => c.Metrics.BorderRadiusPill),
        ("--evnobex-transition-speed", c => c.Metrics.TransitionSpeed),
        ("--evnobex-focus-ring-width", c => c.Metrics.FocusRingWidth),
        ("--evnobex-padding-y", c => c.Metrics.PaddingY),
        ("--evnobex-padding-x", c => c.Metrics.PaddingX),
        ("--evnobex-shadow-popup", c => c.Metrics.ShadowPopup),
        ("--evnobex-font-family", c => c.Typography.FontFamily),
        ("--evnobex-font-size-sm", c => c.Typography.FontSizeSm),
        ("--evnobex-font-size-md", c => c.Typography.FontSizeMd),
        ("--evnobex-font-size-lg", c => c.Typography.FontSizeLg),
        ("--evnobex-font-weight-normal", c => c.Typography.FontWeightNormal),
        ("--evnobex-font-weight-bold", c => c.Typography.FontWeightBold),
    ];

    /// <summary>
    /// Output follows the order of the Variables table. Null or blank values are dropped, so no
    /// empty declarations are written.
    /// </summary>
    private static IEnumerable<(string Name, string Value)> Values(EvnobexThemeConfig config) =>
        Variables.Select(v => (v.Name, Value: v.Get(config)!)).Where(v => !string.IsNullOrWhiteSpace(v.Value));

    /// <summary>
    /// The theme as CSS: a header naming the theme, framework and density, the variables under
    /// <paramref name="selector"/> (and under <c>:root</c> too when <paramref name="includeRootSelector"/>),
    /// then one <c>/* ComponentName */</c> section per component with overrides.
    /// </summary>
    public static string GenerateCss(EvnobexThemeConfig config, string selector = ":root", bool includeRootSelector = true)
    {
        var sb = new StringBuilder();
        // ParseCssToConfig reads these three header lines back through HeaderPattern, so their
        // wording is part of the round trip.
        sb.Append("/* Theme: ").Append(config.ThemeName).AppendLine(" */");
        sb.Append("/* Framework: ").Append(config.Framework).AppendLine(" */");
        sb.Append("/* ComponentBaseStyle: ").Append(config.ComponentBaseStyle).AppendLine(" */");
        // With selector ".x" and the root flag set, the rule opens as ":root, .x {". With ":root"
        // itself, the selector is written only once.
        sb.Append(includeRootSelector && selector != ":root" ? ":root, " + selector : selector).AppendLine(" {");
        foreach (var (name, value) in Values(config))
            sb.Append("    ").Append(name).Append(": ").Append(value).AppendLine(";");
        sb.AppendLine("}");
        // Override rules are scoped under the selector alone, even when the variables were also
        // written on :root.
        sb.Append(GenerateComponentOverrideCss(config, selector));
        return sb.ToString();
    }

    /// <summary>The theme's variables as declarations for a <c>style</c> attribute.</summary>
    public static string GenerateInlineVariables(EvnobexThemeConfig config) =>
        string.Join(" ", Values(config).Select(v => $"{v.Name}: {v.Value};"));

    /// <summary>
    /// Rules for <see cref="EvnobexThemeConfig.ComponentOverrides"/> of registered components, scoped under
    /// <paramref name="targetSelector"/>. Keys starting with "_" are markers and are skipped.
    /// </summary>
    public static string GenerateComponentOverrideCss(EvnobexThemeConfig config, string targetSelector)
    {
        var sb = new StringBuilder();
        foreach (var (component, overrides) in config.ComponentOverrides)
        {
            // Components are matched by exact name against the registry, and unknown names are
            // skipped without output.
            var info = EvnobexThemeComponentRegistry.Components.FirstOrDefault(c => c.Name == component);
            if (info is null) continue;

            // Declarations grouped by the element they style, in the order first met.
            var rules = new List<(string Selector, List<string> Declarations)>();
            foreach (var (key, value) in overrides)
            {
                // Underscore keys are markers, and blank values produce nothing, so neither adds a
                // declaration.
                if (key.StartsWith('_') || string.IsNullOrWhiteSpace(value)) continue;
                var property = info.OverridableProperties.FirstOrDefault(p => p.CssProperty == key);
                // A registered property writes its DesignCssAttr on its DesignCssClass. An
                // unregistered key is written as the attribute itself on the component's first CSS
                // class, so CssClasses must not be empty.
                var element = property?.DesignCssClass ?? info.CssClasses[0];
                var declaration = $"{property?.DesignCssAttr ?? key}: {value};";
                // FirstOrDefault on a list of tuples returns a default tuple whose Declarations is
                // null, which is how a selector not yet seen is detected.
                var rule = rules.FirstOrDefault(r => r.Selector == element);
                if (rule.Declarations is null) rules.Add((element, [declaration]));
                else rule.Declarations.Add(declaration);
            }
            // A component whose keys were all skipped writes no section header.
            if (rules.Count == 0) continue;

            // ParseComponentOverrides finds sections through SectionPattern, which matches only
            // names made of word characters that start with "Evnobex".
            sb.AppendLine().Append("/* ").Append(component).AppendLine(" */");
            foreach (var (element, declarations) in rules)
            {
                // Each alias gets a rule of its own: a browser drops a whole selector list that
                // holds a pseudo-element it does not know (::-moz-range-thumb in Chrome).
                var elements = EvnobexThemeComponentRegistry.SelectorAliases.TryGetValue(element, out var aliases)
                    ? [element, .. aliases] : new[] { element };
                foreach (var e in elements)
                {
                    // Trim removes the leading space when targetSelector is empty, leaving just
                    // the element selector.
                    sb.Append($"{targetSelector} {e}".Trim()).AppendLine(" {");
                    foreach (var declaration in declarations)
                        sb.Append("    ").AppendLine(declaration);
                    sb.AppendLine("}");
                }
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// Reads CSS written by <see cref="GenerateCss"/> (or any CSS declaring <c>--evnobex-*</c> variables)
    /// into a new config; variables it lacks keep their defaults.
    /// </summary>
    public static EvnobexThemeConfig ParseCssToConfig(string css)
    {
        // The variable names map to config properties through the parser's SCSS reader.
        var scss = string.Concat(CssVariablePattern.Matches(css).Select(m => $"${m.Groups[1].Value}: {m.Groups[2].Value.Trim()};\n"));
        // Each match becomes an SCSS line, for example "--evnobex-color-primary: red" becomes
        // "$evnobex-color-primary: red;", which the parser maps onto config properties.
        var config = EvnobexThemeParser.ParseScssVariables(scss)!;

        var name = HeaderPattern("Theme").Match(css);
        // The theme name changes only when the header is present.
        if (name.Success) config.ThemeName = name.Groups[1].Value;
        // When a header is missing, its group value is empty and TryParse fails, so the default is
        // kept. Parsing ignores case.
        if (Enum.TryParse<EvnobexCssFramework>(HeaderPattern("Framework").Match(css).Groups[1].Value, true, out var framework))
            config.Framework = framework;
        if (Enum.TryParse<EvnobexComponentBaseStyle>(HeaderPattern("ComponentBaseStyle").Match(css).Groups[1].Value, true, out var style))
            config.ComponentBaseStyle = style;
        return config;
    }

    /// <summary>
    /// Reads the <c>/* ComponentName */</c> sections of CSS written by <see cref="GenerateCss"/> back into
    /// component → {override key → value}.
    /// </summary>
    public static Dictionary<string, Dictionary<string, string?>> ParseComponentOverrides(string css)
    {
        var result = new Dictionary<string, Dictionary<string, string?>>();
        // A section runs from the end of its marker to the next marker or to the end of the text.
        // Text before the first marker, such as the variables block, is ignored.
        var markers = SectionPattern.Matches(css);
        for (var i = 0; i < markers.Count; i++)
        {
            var info = EvnobexThemeComponentRegistry.Components.FirstOrDefault(c => c.Name == markers[i].Groups[1].Value);
            // The rules of a section naming an unregistered component are skipped entirely.
            if (info is null) continue;
            var start = markers[i].Index + markers[i].Length;
            var end = i + 1 < markers.Count ? markers[i + 1].Index : css.Length;

            foreach (Match rule in RulePattern.Matches(css[start..end]))
            {
                // Only the first selector of a list is used. Generated alias rules end with the
                // alias instead of the stored class, so they resolve to nothing unless they end
                // with the component's first class.
                var element = rule.Groups[1].Value.Split(',')[0].Trim();
                foreach (Match declaration in DeclarationPattern.Matches(rule.Groups[2].Value))
                {
                    var attr = declaration.Groups[1].Value;
                    // The element must end with the property's class because the writer emitted
                    // "targetSelector element".
                    var property = info.OverridableProperties.FirstOrDefault(p =>
                        (p.DesignCssAttr ?? p.CssProperty) == attr && element.EndsWith(p.DesignCssClass ?? info.CssClasses[0]));
                    // Mirrors the writer's fallback: an attribute with no registered property is
                    // accepted only on the first class, and is stored under its own name.
                    var key = property?.CssProperty ?? (element.EndsWith(info.CssClasses[0]) ? attr : null);
                    if (key is null) continue;
                    // A component gets an entry only once it has an accepted declaration. A
                    // repeated key keeps the last value found.
                    if (!result.TryGetValue(info.Name, out var overrides))
                        result[info.Name] = overrides = [];
                    overrides[key] = declaration.Groups[2].Value.Trim();
                }
            }
        }
        return result;
    }

    /// <summary>
    /// The theme as SCSS files: <c>_variables.scss</c> (<c>$evnobex-*</c> over the CSS variables, read back by
    /// <see cref="EvnobexThemeParser.ParseScssZip"/>) and <c>theme.scss</c> with the CSS.
    /// </summary>
    public static IEnumerable<(string FileName, string Content)> GenerateScss(EvnobexThemeConfig config)
    {
        var variables = new StringBuilder();
        variables.Append("// ").Append(config.ThemeName).AppendLine(": theme values over the --evnobex-* CSS variables.");
        foreach (var (name, value) in Values(config))
            variables.Append('$').Append(name[2..]).Append(": var(").Append(name).Append(", ").Append(value).AppendLine(") !default;");

        // The Sass import of "variables" resolves to the underscore partial. The CSS is written
        // for :root only.
        return
        [
            ("_variables.scss", variables.ToString()),
            ("theme.scss", "@import \"variables\";\n\n" + GenerateCss(config, ":root", false)),
        ];
    }

    /// <summary>
    /// Reads a Bootstrap theme (<c>$primary</c>… SCSS variables or <c>--bs-*</c> CSS variables) into a config.
    /// A value naming another SCSS variable of the file takes that variable's value; other SCSS expressions are skipped.
    /// </summary>
    public static EvnobexThemeConfig ParseBootstrapScss(string scssOrCss)
    {
        var config = new EvnobexThemeConfig();
        var seen = new Dictionary<string, string>();
        // Values are resolved in file order, so a reference such as "$primary: $brand;" works only
        // when $brand appeared earlier. Then primary takes brand's value.
        foreach (Match m in BootstrapVariablePattern.Matches(scssOrCss))
        {
            var value = m.Groups[2].Value.Replace("!default", "").Trim();
            // An unknown reference sets value to null through TryGetValue, and the next check
            // skips it.
            if (value.StartsWith('$')) seen.TryGetValue(value[1..], out value);
            // Expressions that still contain "$", such as a function call on another variable, are
            // skipped and not recorded.
            if (string.IsNullOrEmpty(value) || value.Contains('$')) continue;
            // Every plain value is recorded, mapped or not, so later lines can refer to it.
            seen[m.Groups[1].Value] = value;
            if (BootstrapNames.TryGetValue(m.Groups[1].Value, out var set)) set(config, value);
        }
        return config;
    }

    /// <summary>
    /// Several names set the same property; the one that comes later in the file wins. body-bg and
    /// body-color each fill two properties.
    /// </summary>
    private static readonly Dictionary<string, Action<EvnobexThemeConfig, string>> BootstrapNames = new()
    {
        ["primary"] = (c, v) => c.Colors.Primary = v,
        ["secondary"] = (c, v) => c.Colors.Secondary = v,
        ["success"] = (c, v) => c.Colors.Success = v,
        ["danger"] = (c, v) => c.Colors.Danger = v,
        ["warning"] = (c, v) => c.Colors.Warning = v,
        ["info"] = (c, v) => c.Colors.Info = v,
        ["light"] = (c, v) => c.Colors.BgLight = v,
        ["body-bg"] = (c, v) => c.Colors.BodyBg = c.Colors.Background = v,
        ["body-color"] = (c, v) => c.Colors.BodyColor = c.Colors.TextColor = v,
        ["text-muted"] = (c, v) => c.Colors.TextMuted = v,
        ["secondary-color"] = (c, v) => c.Colors.TextMuted = v,
        ["border-color"] = (c, v) => c.Colors.Border = v,
        ["border-radius"] = (c, v) => c.Metrics.BorderRadius = v,
        ["border-radius-pill"] = (c, v) => c.Metrics.BorderRadiusPill = v,
        ["focus-ring-width"] = (c, v) => c.Metrics.FocusRingWidth = v,
        ["input-btn-padding-y"] = (c, v) => c.Metrics.PaddingY = v,
        ["input-btn-padding-x"] = (c, v) => c.Metrics.PaddingX = v,
        ["font-family-sans-serif"] = (c, v) => c.Typography.FontFamily = v,
        ["font-family-base"] = (c, v) => c.Typography.FontFamily = v,
        ["body-font-family"] = (c, v) => c.Typography.FontFamily = v,
        ["font-size-sm"] = (c, v) => c.Typography.FontSizeSm = v,
        ["font-size-base"] = (c, v) => c.Typography.FontSizeMd = v,
        ["font-size-lg"] = (c, v) => c.Typography.FontSizeLg = v,
        ["font-weight-normal"] = (c, v) => c.Typography.FontWeightNormal = v,
        ["font-weight-bold"] = (c, v) => c.Typography.FontWeightBold = v,
    };

    /// <summary>
    /// Reads a Tailwind theme into a config: colours (<c>primary: '#…'</c> or <c>primary: { DEFAULT: '#…' }</c>
    /// in tailwind.config.js/ts, <c>--color-primary</c> in CSS), the sans font stack and the default radius.
    /// </summary>
    public static EvnobexThemeConfig ParseTailwindConfig(string jsTsOrCss)
    {
        var config = new EvnobexThemeConfig();
        // The three patterns run in order and later matches overwrite earlier ones. Names not in
        // TailwindColors are ignored.
        foreach (var pattern in TailwindColorPatterns)
            foreach (Match m in pattern.Matches(jsTsOrCss))
                if (TailwindColors.TryGetValue(m.Groups[1].Value, out var set))
                    set(config, m.Groups[2].Value.Trim());

        var sans = TailwindSansPattern.Match(jsTsOrCss);
        // Only the first match counts. From a JS array, quotes are stripped, empty entries
        // dropped, and names with spaces put back in double quotes: ['Inter var', 'sans-serif']
        // gives "Inter var", sans-serif. A CSS --font-sans value is used as written.
        if (sans.Success)
            config.Typography.FontFamily = sans.Groups[1].Success
                ? string.Join(", ", sans.Groups[1].Value.Split(',').Select(f => f.Trim().Trim('\'', '"')).Where(f => f.Length > 0)
                    .Select(f => f.Contains(' ') ? $"\"{f}\"" : f))
                : sans.Groups[2].Value.Trim();

        var radius = TailwindRadiusPattern.Match(jsTsOrCss);
        // Group 1 is the DEFAULT entry inside borderRadius in a config file, and group 2 is a CSS
        // --radius value.
        if (radius.Success)
            config.Metrics.BorderRadius = (radius.Groups[1].Success ? radius.Groups[1].Value : radius.Groups[2].Value).Trim();
        return config;
    }

    /// <summary>
    /// Both "danger" and "error" set Danger; the one matched later wins.
    /// </summary>
    private static readonly Dictionary<string, Action<EvnobexThemeConfig, string>> TailwindColors = new()
    {
        ["primary"] = (c, v) => c.Colors.Primary = v,
        ["secondary"] = (c, v) => c.Colors.Secondary = v,
        ["success"] = (c, v) => c.Colors.Success = v,
        ["danger"] = (c, v) => c.Colors.Danger = v,
        ["error"] = (c, v) => c.Colors.Danger = v,
        ["warning"] = (c, v) => c.Colors.Warning = v,
        ["info"] = (c, v) => c.Colors.Info = v,
        ["background"] = (c, v) => c.Colors.BodyBg = c.Colors.Background = v,
        ["foreground"] = (c, v) => c.Colors.BodyColor = c.Colors.TextColor = v,
        ["border"] = (c, v) => c.Colors.Border = v,
    };

    /// <summary>
    /// The first pattern accepts only quoted hex, rgb(a), hsl(a) or oklch() values. The second
    /// handles a nested object with DEFAULT, and the third handles --color-* declarations in CSS.
    /// </summary>
    private static readonly Regex[] TailwindColorPatterns =
    [
        new(@"['""]?([\w-]+)['""]?\s*:\s*['""](#[0-9a-fA-F]{3,8}|(?:rgba?|hsla?|oklch)\([^)]*\))['""]", RegexOptions.Compiled),
        new(@"['""]?([\w-]+)['""]?\s*:\s*\{\s*DEFAULT\s*:\s*['""]([^'""]+)['""]", RegexOptions.Compiled),
        new(@"--color-([\w-]+)\s*:\s*([^;{}]+);", RegexOptions.Compiled),
    ];

    private static readonly Regex TailwindSansPattern = new(@"\bsans\s*:\s*\[([^\]]*)\]|--font-sans\s*:\s*([^;{}]+);", RegexOptions.Compiled);
    private static readonly Regex TailwindRadiusPattern = new(@"borderRadius\s*:\s*\{[^}]*?DEFAULT\s*:\s*['""]([^'""]+)['""]|--radius\s*:\s*([^;{}]+);", RegexOptions.Compiled);
    /// <summary>
    /// Captures the name without its "$" or "--bs-" prefix, and the value up to the first ";", "{"
    /// or "}".
    /// </summary>
    private static readonly Regex BootstrapVariablePattern = new(@"(?:\$|--bs-)([\w-]+)\s*:\s*([^;{}]+);", RegexOptions.Compiled);
    /// <summary>
    /// Needs no trailing semicolon, so a declaration at the end of a rule body still matches.
    /// </summary>
    private static readonly Regex CssVariablePattern = new(@"--(evnobex-[\w-]+)\s*:\s*([^;{}]+)", RegexOptions.Compiled);
    private static readonly Regex SectionPattern = new(@"/\*\s*(Evnobex\w+)\s*\*/", RegexOptions.Compiled);
    /// <summary>
    /// Matches only flat rules with no nested braces.
    /// </summary>
    private static readonly Regex RulePattern = new(@"([^{}]+)\{([^{}]*)\}", RegexOptions.Compiled);
    private static readonly Regex DeclarationPattern = new(@"([\w-]+)\s*:\s*([^;]+);?", RegexOptions.Compiled);
    private static Regex HeaderPattern(string label) => new($@"/\*\s*{label}:\s*(.*?)\s*\*/");
}
