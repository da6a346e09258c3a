using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Evnobex.Components.Theming;

/// <summary>
/// Parses user-uploaded EVNOBEX theme files (JSON, CSS, or SCSS ZIP) into a EvnobexThemeConfig model.
/// </summary>
public static class EvnobexThemeParser
{
    /// <summary>
    /// Parses the raw file bytes into a EvnobexThemeConfig.
    /// </summary>
    /// <param name="data">Raw file bytes.</param>
    /// <param name="sourceHint">Original file name or extension hint (e.g. "theme.json", "theme.css", "theme.zip").</param>
    /// <param name="formatHint">Explicit format hint; takes precedence over sourceHint.</param>
    /// <returns>Parsed EvnobexThemeConfig, or null if the file cannot be parsed.</returns>
    public static EvnobexThemeConfig? Parse(byte[] data, string? sourceHint = null, EvnobexThemeFormat? formatHint = null)
    {
        // An explicit format hint skips detection entirely, so a wrong hint sends the bytes to the
        // wrong parser with no fallback.
        var format = formatHint ?? DetectFormat(data, sourceHint);

        // Parse errors are not caught here: malformed JSON throws from the serializer and a ZIP
        // without _variables.scss throws InvalidOperationException, so callers get null only for
        // an unknown format value.
        return format switch
        {
            EvnobexThemeFormat.Json => ParseJson(data),
            EvnobexThemeFormat.Css => ParseCss(data),
            EvnobexThemeFormat.ScssZip => ParseScssZip(data),
            _ => null,
        };
    }

    /// <summary>
    /// Detects the format of a theme file from its bytes and an optional file name hint.
    /// </summary>
    public static EvnobexThemeFormat DetectFormat(byte[] data, string? sourceHint)
    {
        // The file extension wins over the content, so a ZIP named "theme.css" is read as CSS
        // text; an unrecognised extension falls through to content sniffing.
        if (!string.IsNullOrEmpty(sourceHint))
        {
            // Path.GetExtension keeps the leading dot and only the last suffix counts, so
            // "theme.scss.zip" yields ".zip".
            var ext = Path.GetExtension(sourceHint).ToLowerInvariant();

            if (ext == ".json")
            {
                return EvnobexThemeFormat.Json;
            }
            else if (ext == ".css")
            {
                return EvnobexThemeFormat.Css;
            }
            else if (ext == ".zip")
            {
                return EvnobexThemeFormat.ScssZip;
            }
        }

        // Inspect ZIP magic bytes ("PK")
        if (data.Length >= 4 && data[0] == 0x50 && data[1] == 0x4B)
        {
            // Only the first two bytes are compared, but at least four are required, so a 2 or 3
            // byte file starting "PK" is not treated as a ZIP.
            return EvnobexThemeFormat.ScssZip;
        }

        // Inspect JSON: starts with '{'
        var head = Encoding.UTF8.GetString(data).TrimStart();

        // The whole payload is decoded before checking one character; anything not starting with
        // '{' after whitespace, including empty input, is treated as CSS.
        if (head.StartsWith('{'))
        {
            return EvnobexThemeFormat.Json;
        }

        return EvnobexThemeFormat.Css;
    }

    /// <summary>
    /// Deserializes a JSON theme file (property names matched case-insensitively).
    /// </summary>
    public static EvnobexThemeConfig? ParseJson(byte[] data)
    {
        var text = Encoding.UTF8.GetString(data);
        // Case-insensitive matching lets "colors" bind to Colors; unknown JSON properties are
        // ignored by default rather than rejected.
        var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        // A JSON document of just "null" deserializes to null rather than throwing.
        return JsonSerializer.Deserialize<EvnobexThemeConfig>(text, options);
    }

    /// <summary>
    /// Parses a CSS theme file into a EvnobexThemeConfig.
    /// </summary>
    public static EvnobexThemeConfig? ParseCss(byte[] data)
    {
        var css = Encoding.UTF8.GetString(data);

        return EvnobexThemeCssGenerator.ParseCssToConfig(css);
    }

    /// <summary>
    /// Parses a ZIP archive containing a SCSS theme source file and reconstructs a EvnobexThemeConfig.
    /// Looks for _variables.scss and extracts $evnobex-* (which are already aliases for native vars).
    /// </summary>
    public static EvnobexThemeConfig? ParseScssZip(byte[] data)
    {
        using var stream = new MemoryStream(data);
        using var archive = new ZipArchive(stream, ZipArchiveMode.Read);

        // Matches by file name only, ignoring folders, and the first match in archive order wins
        // when several folders hold a _variables.scss.
        var variablesEntry = archive.Entries.FirstOrDefault(e => e.Name.Equals("_variables.scss", StringComparison.OrdinalIgnoreCase));

        if (variablesEntry == null)
        {
            throw new InvalidOperationException("SCSS ZIP does not contain _variables.scss");
        }

        // StreamReader detects a byte order mark and otherwise reads UTF-8.
        using var reader = new StreamReader(variablesEntry.Open());
        var scss = reader.ReadToEnd();

        return ParseScssVariables(scss);
    }

    /// <summary>
    /// Extracts $evnobex-* variable overrides from an SCSS string and builds a EvnobexThemeConfig.
    /// Since generated _variables.scss declares:
    ///   $evnobex-color-primary: var(--evnobex-color-primary, #0d6efd) !default;
    /// we extract the $variable name and map it back to the matching config property.
    /// </summary>
    public static EvnobexThemeConfig? ParseScssVariables(string scss)
    {
        // Starts from default config values, so any variable absent from the SCSS keeps its
        // default rather than becoming empty.
        var config = new EvnobexThemeConfig();

        // Each line looks like:  $evnobex-color-primary: var(--evnobex-color-primary, #0d6efd) !default;
        // We capture the $variable name and everything after the colon up to the semicolon.
        foreach (Match match in ScssVariablePattern.Matches(scss))
        {
            var scssName = match.Groups[1].Value.Trim();  // e.g. evnobex-color-primary
            // A trailing "!default" and a var(--name, value) wrapper are taken off, so
            // "var(--evnobex-color-primary, #0d6efd) !default" gives "#0d6efd".
            var value = ScssVarFallbackPattern.Replace(match.Groups[2].Value.Replace("!default", "").Trim(), "$1");

            // Build the native CSS name back from the SCSS variable name
            var cssVarName = "--" + scssName;

            // Later declarations of the same variable overwrite earlier ones, since matches are
            // applied in source order.
            SetConfigValueFromCssVar(config, cssVarName, value);
        }

        return config;
    }

    /// <summary>
    /// Names not listed here are silently ignored, so a new config property needs a case added here
    /// or it will never be read back from SCSS.
    /// </summary>
    private static void SetConfigValueFromCssVar(EvnobexThemeConfig config, string variable, string value)
    {
        switch (variable)
        {
            case "--evnobex-color-primary": config.Colors.Primary = value; break;
            case "--evnobex-color-secondary": config.Colors.Secondary = value; break;
            case "--evnobex-color-success": config.Colors.Success = value; break;
            case "--evnobex-color-danger": config.Colors.Danger = value; break;
            case "--evnobex-color-warning": config.Colors.Warning = value; break;
            case "--evnobex-color-info": config.Colors.Info = value; break;
            case "--evnobex-color-text": config.Colors.TextColor = value; break;
            case "--evnobex-color-text-muted": config.Colors.TextMuted = value; break;
            case "--evnobex-color-bg": config.Colors.Background = value; break;
            case "--evnobex-color-border": config.Colors.Border = value; break;
            case "--evnobex-color-border-focus": config.Colors.BorderFocus = value; break;
            case "--evnobex-color-disabled-bg": config.Colors.DisabledBg = value; break;
            case "--evnobex-color-track-bg": config.Colors.TrackBg = value; break;
            case "--evnobex-color-body-bg": config.Colors.BodyBg = value; break;
            case "--evnobex-color-body": config.Colors.BodyColor = value; break;
            case "--evnobex-focus-shadow": config.Colors.FocusShadow = value; break;
            case "--evnobex-color-hover-bg": config.Colors.HoverBg = value; break;
            case "--evnobex-color-selected-bg": config.Colors.SelectedBg = value; break;
            case "--evnobex-color-active-bg": config.Colors.ActiveBg = value; break;
            case "--evnobex-color-primary-hover": config.Colors.PrimaryHover = value; break;
            case "--evnobex-color-bg-light": config.Colors.BgLight = value; break;
            case "--evnobex-color-danger-bg": config.Colors.DangerBg = value; break;
            case "--evnobex-color-disabled-text": config.Colors.DisabledText = value; break;

            case "--evnobex-border-radius": config.Metrics.BorderRadius = value; break;
            case "--evnobex-border-radius-pill": config.Metrics.BorderRadiusPill = value; break;
            case "--evnobex-transition-speed": config.Metrics.TransitionSpeed = value; break;
            case "--evnobex-focus-ring-width": config.Metrics.FocusRingWidth = value; break;
            case "--evnobex-padding-y": config.Metrics.PaddingY = value; break;
            case "--evnobex-padding-x": config.Metrics.PaddingX = value; break;
            case "--evnobex-shadow-popup": config.Metrics.ShadowPopup = value; break;

            case "--evnobex-font-family": config.Typography.FontFamily = value; break;
            case "--evnobex-font-size-sm": config.Typography.FontSizeSm = value; break;
            case "--evnobex-font-size-md": config.Typography.FontSizeMd = value; break;
            case "--evnobex-font-size-lg": config.Typography.FontSizeLg = value; break;
            case "--evnobex-font-weight-normal": config.Typography.FontWeightNormal = value; break;
            case "--evnobex-font-weight-bold": config.Typography.FontWeightBold = value; break;

            // Unknown variables are dropped without error so themes with extra variables still
            // load.
            default: break;
        }
    }

    // Matches:  $evnobex-color-primary: var(--evnobex-color-primary, #0d6efd) !default;
    // Captures:   group1 = "evnobex-color-primary", group2 = everything up to the semicolon
    private static readonly Regex ScssVariablePattern = new(
        @"\$(evnobex-[\w-]+)\s*:\s*([^;]+);",
        RegexOptions.Compiled);

    private static readonly Regex ScssVarFallbackPattern = new(@"^var\(\s*--[\w-]+\s*,\s*(.*)\)$", RegexOptions.Compiled);
}
