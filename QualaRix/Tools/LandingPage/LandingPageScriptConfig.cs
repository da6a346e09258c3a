using System.Text.RegularExpressions;

namespace Evnobex.Components.Tools;

/// <summary>A page's own JavaScript: external scripts for the head, and code run at the top and bottom of the page.</summary>
public class LandingPageScriptConfig
{
    /// <summary>Script URLs or &lt;script src=…&gt; tags.</summary>
    public List<string> HeaderScripts { get; set; } = new();
    public string? TopJs { get; set; }
    public string? BottomJs { get; set; }

    /// <summary>The starting text of TopJs.</summary>
    public static string BuildDefaultTopJs() =>
        "// Top-of-page JavaScript: runs before the page content.\n" +
        "// Declare here the functions that buttons with a JavaScript link call.\n";

    /// <summary>The src of a &lt;script&gt; tag, or the entry itself when it is a plain URL; null when there is none.</summary>
    public static string? ExtractScriptUrl(string entry)
    {
        if (string.IsNullOrWhiteSpace(entry)) return null;
        var text = entry.Trim();
        if (!text.StartsWith('<')) return text;
        var m = Regex.Match(text, @"\bsrc\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+))", RegexOptions.IgnoreCase);
        if (!m.Success) return null;
        var url = m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value;
        return string.IsNullOrWhiteSpace(url) ? null : url.Trim();
    }
}
