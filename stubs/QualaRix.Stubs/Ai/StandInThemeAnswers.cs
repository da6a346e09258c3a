// Stands in for an AI vendor's answer to the theme builder's "AI theme" prompt: a JSON object with the
// sections that the prompt's scope rule asks for, holding the keys of the prompt's schema, each value
// computed from the text after "User description:" (colours from its words and a hash of it, sizes and
// the shadow from the schema's sample values scaled by its words).
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace QualaRix.Stubs.Ai;

/// <summary>Answers the theme builder's theme prompt; null for any other prompt.</summary>
internal static partial class StandInThemeAnswers
{
    private const string ScopeMark = "Scope rule for this request:";
    private const string DescriptionMark = "User description:";

    /// <summary>Words that steer the hue (degrees on the colour wheel); a description may name several.</summary>
    private static readonly Dictionary<string, double> HueWords = new()
    {
        ["red"] = 0, ["ruby"] = 350, ["cherry"] = 350, ["wine"] = 345, ["rose"] = 345,
        ["warm"] = 25, ["sunset"] = 20, ["autumn"] = 28, ["fire"] = 15, ["orange"] = 30, ["copper"] = 22, ["rust"] = 18, ["peach"] = 25, ["desert"] = 35,
        ["amber"] = 40, ["sun"] = 45, ["sunny"] = 48, ["gold"] = 45, ["golden"] = 45, ["yellow"] = 52, ["honey"] = 42, ["sand"] = 42, ["lemon"] = 55,
        ["forest"] = 130, ["green"] = 125, ["leaf"] = 110, ["grass"] = 100, ["nature"] = 115, ["spring"] = 95, ["moss"] = 85, ["jungle"] = 140, ["mint"] = 155,
        ["teal"] = 175, ["tropical"] = 170, ["lagoon"] = 180, ["turquoise"] = 175,
        ["sea"] = 205, ["ocean"] = 210, ["water"] = 200, ["sky"] = 205, ["blue"] = 215, ["river"] = 200, ["rain"] = 210,
        ["cold"] = 200, ["ice"] = 195, ["icy"] = 195, ["winter"] = 205, ["frost"] = 195, ["arctic"] = 190, ["snow"] = 210, ["mountain"] = 215,
        ["night"] = 235, ["midnight"] = 240, ["dusk"] = 250, ["navy"] = 225, ["space"] = 245, ["galaxy"] = 255,
        ["purple"] = 275, ["violet"] = 270, ["lavender"] = 265, ["plum"] = 290, ["twilight"] = 265,
        ["pink"] = 330, ["candy"] = 325, ["blossom"] = 335, ["flamingo"] = 340,
    };

    private static readonly HashSet<string> DarkWords = ["night", "midnight", "dark", "black", "shadow", "moody", "noir", "space", "galaxy", "gothic", "dusk"];
    private static readonly HashSet<string> VividWords = ["warm", "sunset", "fire", "bright", "vivid", "bold", "neon", "tropical", "candy", "summer", "sunny"];
    private static readonly HashSet<string> MutedWords = ["cold", "calm", "muted", "soft", "mountain", "stone", "grey", "gray", "misty", "fog", "pastel", "minimal", "winter"];
    private static readonly HashSet<string> SerifWords = ["elegant", "classic", "book", "vintage", "old", "literary", "luxury", "serif", "romantic", "mountain"];
    private static readonly HashSet<string> MonoWords = ["code", "terminal", "tech", "hacker", "retro", "mono", "console", "matrix"];
    private static readonly HashSet<string> LargeWords = ["large", "big", "bold", "loud", "readable", "huge"];
    private static readonly HashSet<string> SmallWords = ["small", "compact", "dense", "tiny", "tight"];
    private static readonly HashSet<string> StrongWords = ["bold", "strong", "loud", "heavy", "dramatic", "power", "fire"];
    private static readonly HashSet<string> LightWords = ["light", "airy", "calm", "soft", "thin", "minimal", "misty", "gentle"];
    private static readonly HashSet<string> RoundWords = ["round", "rounded", "soft", "bubbly", "friendly", "playful", "cloud", "wave", "sea", "ocean", "candy"];
    private static readonly HashSet<string> SharpWords = ["sharp", "angular", "crisp", "mountain", "rock", "ice", "icy", "brutal", "edgy"];
    private static readonly HashSet<string> SlowWords = ["calm", "slow", "lazy", "dream", "dreamy", "gentle", "night", "sunset"];
    private static readonly HashSet<string> FastWords = ["fast", "snappy", "quick", "energetic", "fire", "electric", "sport"];
    private static readonly HashSet<string> SpaciousWords = ["airy", "spacious", "open", "calm", "sky", "sea", "ocean", "mountain"];

    private static readonly string[] SansFonts =
    [
        "system-ui, -apple-system, 'Segoe UI', Roboto, sans-serif", "'Helvetica Neue', Arial, sans-serif",
        "Verdana, Geneva, Tahoma, sans-serif", "'Trebuchet MS', 'Lucida Sans', sans-serif", "'Gill Sans', 'Gill Sans MT', Calibri, sans-serif",
    ];
    private static readonly string[] SerifFonts = ["Georgia, 'Times New Roman', serif", "'Palatino Linotype', Palatino, 'Book Antiqua', serif", "Cambria, Georgia, serif"];
    private static readonly string[] MonoFonts = ["'Cascadia Code', Consolas, 'Courier New', monospace", "Menlo, Consolas, 'DejaVu Sans Mono', monospace"];

    private static readonly JsonSerializerOptions WriteOptions = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public static string? TryAnswer(string prompt)
    {
        var scopeAt = prompt.IndexOf(ScopeMark, StringComparison.Ordinal);
        var descriptionAt = prompt.LastIndexOf(DescriptionMark, StringComparison.Ordinal);
        if (scopeAt < 0 || descriptionAt < scopeAt) return null;
        var description = prompt[(descriptionAt + DescriptionMark.Length)..].Trim();
        if (description.Length == 0 || Schema(prompt[..scopeAt]) is not { } schema) return null;

        // The sections are the quoted names on the scope rule's line that the schema has.
        var scopeLine = prompt[(scopeAt + ScopeMark.Length)..descriptionAt].Split('\n')[0];
        var sections = QuotedName().Matches(scopeLine).Select(m => m.Groups[1].Value).Where(n => schema[n] is JsonObject).Distinct().ToList();
        if (sections.Count == 0) return null;

        var theme = new Theme(description);
        var answer = new JsonObject();
        foreach (var name in sections)
        {
            var section = new JsonObject();
            foreach (var (key, sample) in (JsonObject)schema[name]!)
                if (theme.Value(name, key, sample is JsonValue v && v.TryGetValue<string>(out var text) ? text : "") is { } value)
                    section[key] = value;
            answer[name] = section;
        }
        return answer.ToJsonString(WriteOptions);
    }

    /// <summary>The first JSON object of the text (the schema), or null when there is none.</summary>
    private static JsonObject? Schema(string text)
    {
        var start = text.IndexOf('{');
        if (start < 0) return null;
        var depth = 0;
        for (var i = start; i < text.Length; i++)
        {
            if (text[i] == '{') depth++;
            else if (text[i] == '}' && --depth == 0)
            {
                try { return JsonNode.Parse(text[start..(i + 1)]) as JsonObject; }
                catch (JsonException) { return null; }
            }
        }
        return null;
    }

    /// <summary>The theme a description gives.</summary>
    private sealed class Theme
    {
        private readonly HashSet<string> _words;
        private readonly uint _hash;
        private readonly Dictionary<string, string> _colors;
        private readonly (double H, double S) _tint;

        public Theme(string description)
        {
            var words = WordPattern().Matches(description.ToLowerInvariant()).Select(m => m.Value)
                .Select(w => w.Length > 3 && w.EndsWith('s') && !w.EndsWith("ss") ? w[..^1] : w).ToList();
            _words = [.. words];
            // FNV-1a over the words (UTF-8), so case and punctuation do not change the theme.
            _hash = 2166136261u;
            foreach (var b in Encoding.UTF8.GetBytes(string.Join(' ', words))) _hash = (_hash ^ b) * 16777619u;

            // Hue: the mean direction of the hue words named, else one from the hash; then nudged by
            // up to ±10° from the hash, so two descriptions with the same hue words still differ.
            var hues = words.Where(HueWords.ContainsKey).Select(w => HueWords[w]).ToList();
            var hue = hues.Count == 0 ? _hash % 360 : MeanHue(hues);
            hue = (hue + (_hash >> 9) % 2001 / 100.0 - 10 + 360) % 360;
            // Secondary: the named hue farthest from the primary, else the primary turned by 150° to 210°.
            var secondHue = hues.Count > 1 ? hues.MaxBy(h => HueDistance(h, hue)) : (hue + 150 + (_hash >> 5) % 61) % 360;

            var saturation = Math.Clamp(60 + 15 * Count(VividWords) - 15 * Count(MutedWords) + (double)((_hash >> 3) % 11) - 5, 25, 85);
            var dark = Count(DarkWords) > 0;
            _tint = (hue, saturation);
            _colors = Palette(hue, saturation, secondHue, dark);
        }

        /// <summary>The value for one schema key, or null for a key the stand-in leaves alone.</summary>
        public string? Value(string section, string key, string sample) => section switch
        {
            "Colors" => _colors.GetValueOrDefault(key),
            _ when key == "FontFamily" => FontFamily(),
            _ when key.StartsWith("FontWeight", StringComparison.Ordinal) => Weight(sample),
            _ when key.StartsWith("FontSize", StringComparison.Ordinal) =>
                Scale(sample, Math.Clamp(1 + 0.1 * (Count(LargeWords) - Count(SmallWords)) + (_hash >> 12) % 5 * 0.025 - 0.05, 0.75, 1.3), 0.025),
            "Metrics" when key == "BorderRadius" =>
                Scale(sample, Count(RoundWords) > 0 ? 3 : Count(SharpWords) > 0 ? 0.5 : 1 + (_hash >> 14) % 3 * 0.5, 0.025),
            "Metrics" when key == "TransitionSpeed" =>
                Scale(sample, Count(FastWords) > 0 ? 0.5 : Count(SlowWords) > 0 ? 2 : 1 + (_hash >> 16) % 3 / 3.0, 0.05),
            "Metrics" when key is "PaddingY" or "PaddingX" or "FocusRingWidth" =>
                Scale(sample, 1 + 0.25 * (Count(SpaciousWords) > 0 ? 1 : 0) - 0.25 * (Count(SmallWords) > 0 ? 1 : 0), 0.05),
            "Metrics" when key == "ShadowPopup" => Shadow(sample),
            _ => null, // BorderRadiusPill stays a pill; unknown keys are left out
        };

        private int Count(HashSet<string> set) => _words.Count(set.Contains);

        private string FontFamily()
        {
            var fonts = Count(MonoWords) > 0 ? MonoFonts : Count(SerifWords) > 0 ? SerifFonts : SansFonts;
            return fonts[(_hash >> 18) % (uint)fonts.Length];
        }

        /// <summary>The sample weight moved a hundred up for strong words, down for light ones; the bold weight may gain another hundred.</summary>
        private string? Weight(string sample)
        {
            if (!int.TryParse(sample, NumberStyles.Integer, CultureInfo.InvariantCulture, out var weight)) return null;
            weight += 100 * (Math.Sign(Count(StrongWords)) - Math.Sign(Count(LightWords)));
            if (weight >= 600 && (_hash >> 20 & 1) == 1) weight += 100;
            return Math.Clamp(weight / 100 * 100, 100, 900).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>The sample's lengths scaled by depth and its colours replaced by a dark shade of the hue, darker on a dark theme.</summary>
        private string Shadow(string sample)
        {
            var depth = 0.75 + (_hash >> 22) % 4 * 0.25;
            var alphaFactor = _colors["Background"] is var bg && Luminance(bg) < 0.2 ? 3.0 : 1.0;
            var (r, g, b) = Rgb(_tint.H, _tint.S * 0.5, 12);
            var scaled = Length().Replace(sample, m => Num(double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) * depth, 1) + "px");
            return RgbaPattern().Replace(scaled, m =>
                $"rgba({r},{g},{b},{Num(Math.Min(0.6, double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) * alphaFactor), 0.01)})");
        }
    }

    /// <summary>
    /// Every colour of the schema from one hue: a light theme (or a dark one) around it, the primary
    /// darkened until white text on it is readable, and text colours kept readable on the background.
    /// </summary>
    private static Dictionary<string, string> Palette(double h, double s, double secondHue, bool dark)
    {
        var background = dark ? Hsl(h, 30, 11) : Hsl(h, 30, 98);
        var primaryL = dark ? 52.0 : 45.0;
        while (Contrast(Hsl(h, s, primaryL), "#ffffff") < 4.5 && primaryL > 15) primaryL -= 2;
        var primary = Hsl(h, s, primaryL);
        var (pr, pg, pb) = Rgb(h, s, primaryL);

        var palette = new Dictionary<string, string>
        {
            ["Primary"] = primary,
            ["PrimaryHover"] = Hsl(h, s, primaryL - 8),
            ["Secondary"] = Readable(secondHue, s * 0.45, dark ? 40 : 45, "#ffffff", 4.5),
            // Status colours keep their own hue, turned up to 10° toward the primary.
            ["Success"] = Readable(Toward(140, h), 60, 36, "#ffffff", 4.5),
            ["Danger"] = Readable(Toward(355, h), 70, 47, "#ffffff", 4.5),
            ["Warning"] = Hsl(Toward(42, h), 95, 52),
            ["Info"] = Hsl(Toward(192, h), 80, 50),
            ["Background"] = background,
            ["BodyBg"] = dark ? Hsl(h, 30, 8) : Hsl(h, 25, 96),
            ["BgLight"] = dark ? Hsl(h, 25, 15) : Hsl(h, 30, 94),
            ["TextColor"] = Readable(h, 25, dark ? 92 : 14, background, 7),
            ["BodyColor"] = Readable(h, 20, dark ? 88 : 18, background, 7),
            ["TextMuted"] = Readable(h, 12, dark ? 66 : 42, background, 4.5),
            ["Border"] = dark ? Hsl(h, 18, 30) : Hsl(h, 20, 80),
            ["BorderFocus"] = Hsl(h, s, dark ? primaryL + 15 : primaryL + 25),
            ["FocusShadow"] = $"rgba({pr},{pg},{pb},0.25)",
            ["HoverBg"] = dark ? Hsl(h, 25, 19) : Hsl(h, 35, 92),
            ["SelectedBg"] = dark ? Hsl(h, 45, 24) : Hsl(h, 60, 90),
            ["ActiveBg"] = dark ? Hsl(h, 45, 30) : Hsl(h, 55, 84),
            ["DisabledBg"] = dark ? Hsl(h, 10, 22) : Hsl(h, 10, 90),
            ["DisabledText"] = dark ? Hsl(h, 8, 45) : Hsl(h, 8, 62),
            ["TrackBg"] = dark ? Hsl(h, 15, 24) : Hsl(h, 15, 88),
            ["DangerBg"] = dark ? Hsl(Toward(355, h), 45, 20) : Hsl(Toward(355, h), 80, 94),
        };
        return palette;
    }

    /// <summary>hsl(h, s, l) as #rrggbb, its lightness moved away from <paramref name="against"/> until the contrast ratio reaches <paramref name="min"/>.</summary>
    private static string Readable(double h, double s, double l, string against, double min)
    {
        var step = Luminance(against) > 0.5 ? -2 : 2;
        while (Contrast(Hsl(h, s, l), against) < min && l is > 0 and < 100) l += step;
        return Hsl(h, s, Math.Clamp(l, 0, 100));
    }

    private static double Toward(double hue, double target) =>
        (hue + Math.Clamp(((target - hue + 540) % 360) - 180, -10, 10) + 360) % 360;

    private static double HueDistance(double a, double b) => Math.Abs(((a - b + 540) % 360) - 180);

    private static double MeanHue(List<double> hues)
    {
        var x = hues.Sum(h => Math.Cos(h * Math.PI / 180));
        var y = hues.Sum(h => Math.Sin(h * Math.PI / 180));
        return (Math.Atan2(y, x) * 180 / Math.PI + 360) % 360;
    }

    private static string Hsl(double h, double s, double l)
    {
        var (r, g, b) = Rgb(h, s, l);
        return $"#{r:x2}{g:x2}{b:x2}";
    }

    /// <summary>HSL (degrees, percent, percent) to 8-bit RGB.</summary>
    private static (int R, int G, int B) Rgb(double h, double s, double l)
    {
        s = Math.Clamp(s, 0, 100) / 100;
        l = Math.Clamp(l, 0, 100) / 100;
        var c = (1 - Math.Abs(2 * l - 1)) * s;
        var hp = (h % 360 + 360) % 360 / 60;
        var x = c * (1 - Math.Abs(hp % 2 - 1));
        var (r, g, b) = hp switch
        {
            < 1 => (c, x, 0.0), < 2 => (x, c, 0.0), < 3 => (0.0, c, x),
            < 4 => (0.0, x, c), < 5 => (x, 0.0, c), _ => (c, 0.0, x),
        };
        var m = l - c / 2;
        return ((int)Math.Round((r + m) * 255), (int)Math.Round((g + m) * 255), (int)Math.Round((b + m) * 255));
    }

    /// <summary>Relative luminance of a #rrggbb colour (WCAG 2).</summary>
    private static double Luminance(string hex)
    {
        double Channel(int at)
        {
            var v = Convert.ToInt32(hex.Substring(at, 2), 16) / 255.0;
            return v <= 0.03928 ? v / 12.92 : Math.Pow((v + 0.055) / 1.055, 2.4);
        }
        return 0.2126 * Channel(1) + 0.7152 * Channel(3) + 0.0722 * Channel(5);
    }

    private static double Contrast(string a, string b)
    {
        var (la, lb) = (Luminance(a), Luminance(b));
        return (Math.Max(la, lb) + 0.05) / (Math.Min(la, lb) + 0.05);
    }

    /// <summary>A sample such as "0.8rem" or "0.15s" times the factor, rounded to the step; null when the sample is no number with a unit.</summary>
    private static string? Scale(string sample, double factor, double step)
    {
        var m = NumberWithUnit().Match(sample.Trim());
        if (!m.Success) return null;
        var value = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) * factor;
        return Num(Math.Max(value, step), step) + m.Groups[2].Value;
    }

    private static string Num(double value, double step) =>
        (Math.Round(value / step, MidpointRounding.AwayFromZero) * step).ToString("0.###", CultureInfo.InvariantCulture);

    [GeneratedRegex(@"""(\w+)""")]
    private static partial Regex QuotedName();

    [GeneratedRegex(@"\p{L}+")]
    private static partial Regex WordPattern();

    [GeneratedRegex(@"^(\d*\.?\d+)([a-z%]+)$")]
    private static partial Regex NumberWithUnit();

    [GeneratedRegex(@"(\d*\.?\d+)px")]
    private static partial Regex Length();

    [GeneratedRegex(@"rgba\(\s*\d+\s*,\s*\d+\s*,\s*\d+\s*,\s*(\d*\.?\d+)\s*\)")]
    private static partial Regex RgbaPattern();
}
