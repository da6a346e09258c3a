namespace Evnobex.Components.Tools;

/// <summary>
/// Splits the builder's HTML and CSS editor text into tokens for syntax highlighting. The tokens'
/// texts joined give the input back unchanged, so the highlight lines up with the textarea.
/// </summary>
public static class EvnobexLandingPageTokenizers
{
    /// <summary>A piece of editor text; TokenType "text" is plain, any other type is a CSS class suffix.</summary>
    public sealed record Token(string TokenType, string Text);

    /// <summary>Types: text, comment, doctype, tag ("&lt;div", "&gt;", "/&gt;", "&lt;/div"), attr, punct ("="), value.</summary>
    public static IEnumerable<Token> TokenizeHtml(string html)
    {
        html ??= "";
        var tokens = new List<Token>();
        int i = 0, n = html.Length;
        while (i < n)
        {
            if (html[i] != '<')
            {
                var next = html.IndexOf('<', i);
                if (next < 0) next = n;
                tokens.Add(new("text", html[i..next]));
                i = next;
                continue;
            }
            if (string.CompareOrdinal(html, i, "<!--", 0, 4) == 0)
            {
                var end = html.IndexOf("-->", i + 4, StringComparison.Ordinal);
                end = end < 0 ? n : end + 3;
                tokens.Add(new("comment", html[i..end]));
                i = end;
                continue;
            }
            if (i + 1 < n && html[i + 1] == '!')
            {
                var end = html.IndexOf('>', i);
                end = end < 0 ? n : end + 1;
                tokens.Add(new("doctype", html[i..end]));
                i = end;
                continue;
            }
            bool closing = i + 1 < n && html[i + 1] == '/';
            int nameStart = closing ? i + 2 : i + 1;
            if (nameStart >= n || !char.IsLetter(html[nameStart]))
            {
                // A '<' that opens no tag, as in "a < b", is text.
                tokens.Add(new("text", "<"));
                i++;
                continue;
            }
            int j = nameStart;
            while (j < n && (char.IsLetterOrDigit(html[j]) || html[j] is '-' or ':')) j++;
            tokens.Add(new("tag", html[i..j]));
            i = TokenizeTagBody(html, j, tokens);
        }
        return tokens;
    }

    /// <summary>Attributes up to and including the closing "&gt;" or "/&gt;"; returns the index after the tag.</summary>
    private static int TokenizeTagBody(string html, int i, List<Token> tokens)
    {
        int n = html.Length;
        while (i < n)
        {
            char c = html[i];
            if (char.IsWhiteSpace(c))
            {
                int j = i;
                while (j < n && char.IsWhiteSpace(html[j])) j++;
                tokens.Add(new("text", html[i..j]));
                i = j;
            }
            else if (c == '>')
            {
                tokens.Add(new("tag", ">"));
                return i + 1;
            }
            else if (c == '/' && i + 1 < n && html[i + 1] == '>')
            {
                tokens.Add(new("tag", "/>"));
                return i + 2;
            }
            else if (c == '=')
            {
                tokens.Add(new("punct", "="));
                i++;
                if (i < n && html[i] is '"' or '\'')
                {
                    var end = html.IndexOf(html[i], i + 1);
                    end = end < 0 ? n : end + 1;
                    tokens.Add(new("value", html[i..end]));
                    i = end;
                }
                else
                {
                    int j = i;
                    while (j < n && !char.IsWhiteSpace(html[j]) && html[j] != '>') j++;
                    if (j > i) tokens.Add(new("value", html[i..j]));
                    i = j;
                }
            }
            else
            {
                int j = i;
                while (j < n && !char.IsWhiteSpace(html[j]) && html[j] is not ('=' or '>') && !(html[j] == '/' && j + 1 < n && html[j + 1] == '>')) j++;
                if (j == i) j++;
                tokens.Add(new("attr", html[i..j]));
                i = j;
            }
        }
        return n;
    }

    /// <summary>
    /// Types: text, comment, scope-label (the editor's "/* ── … */" marker comments), selector,
    /// property, value, punct ("{", "}", ":", ";").
    /// </summary>
    public static IEnumerable<Token> TokenizeCss(string css)
    {
        css ??= "";
        var tokens = new List<Token>();
        int i = 0, n = css.Length;
        while (i < n)
        {
            char c = css[i];
            if (c == '/' && i + 1 < n && css[i + 1] == '*')
            {
                var end = css.IndexOf("*/", i + 2, StringComparison.Ordinal);
                end = end < 0 ? n : end + 2;
                var text = css[i..end];
                tokens.Add(new(text.StartsWith("/* ──", StringComparison.Ordinal) ? "scope-label" : "comment", text));
                i = end;
            }
            else if (char.IsWhiteSpace(c))
            {
                int j = i;
                while (j < n && char.IsWhiteSpace(css[j])) j++;
                tokens.Add(new("text", css[i..j]));
                i = j;
            }
            else if (c is '{' or '}' or ';')
            {
                tokens.Add(new("punct", c.ToString()));
                i++;
            }
            else
            {
                // The run up to the next '{', ';' or '}' decides: before a '{' it is a selector or
                // at-rule, otherwise a declaration.
                int end = FindCssRunEnd(css, i);
                if (end < n && css[end] == '{')
                    AddTrimmed(tokens, "selector", css[i..end]);
                else
                    AddDeclaration(tokens, css[i..end]);
                i = end;
            }
        }
        return tokens;
    }

    /// <summary>Index of the next '{', '}', ';' or comment outside quotes, or the end.</summary>
    private static int FindCssRunEnd(string css, int i)
    {
        int n = css.Length;
        char quote = '\0';
        for (; i < n; i++)
        {
            char c = css[i];
            if (quote != '\0') { if (c == quote) quote = '\0'; continue; }
            if (c is '"' or '\'') quote = c;
            else if (c is '{' or '}' or ';') return i;
            else if (c == '/' && i + 1 < n && css[i + 1] == '*') return i;
        }
        return n;
    }

    /// <summary>"color : red" gives property "color", text " ", punct ":", text " ", value "red".</summary>
    private static void AddDeclaration(List<Token> tokens, string run)
    {
        var colon = run.IndexOf(':');
        if (colon < 0)
        {
            AddTrimmed(tokens, "property", run);
            return;
        }
        AddTrimmed(tokens, "property", run[..colon]);
        tokens.Add(new("punct", ":"));
        AddTrimmed(tokens, "value", run[(colon + 1)..]);
    }

    /// <summary>Adds the text as one token of the type, with its leading and trailing whitespace as text tokens.</summary>
    private static void AddTrimmed(List<Token> tokens, string type, string text)
    {
        var core = text.Trim();
        if (core.Length == 0)
        {
            if (text.Length > 0) tokens.Add(new("text", text));
            return;
        }
        var start = text.IndexOf(core, StringComparison.Ordinal);
        if (start > 0) tokens.Add(new("text", text[..start]));
        tokens.Add(new(type, core));
        if (start + core.Length < text.Length) tokens.Add(new("text", text[(start + core.Length)..]));
    }
}
