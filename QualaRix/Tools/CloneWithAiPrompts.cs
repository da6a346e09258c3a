using System;

namespace Evnobex.Components.Tools;

/// <summary>
/// System prompts and prompt-construction helpers for the Clone-with-AI Phase 1
/// (analyze) and Phase 2 (generate) LLM calls.
/// </summary>
internal static class CloneWithAiPrompts
{
    /// <summary>
    /// Phase 1 system prompt. Asks the LLM to classify the source page against the
    /// available template catalog and propose at most <c>3</c> short clarifying questions.
    /// Always pair with a language instruction so the model writes question/option text
    /// in the user's chosen culture.
    /// </summary>
    public const string AnalyzeSystemPrompt = """
        You are a landing-page design analyst working inside the QualaRix editor.
        Given a URL's extracted content and a catalogue of available templates, choose
        the best-fit template and decide whether any short clarifying questions would
        meaningfully improve the final page.

        Output STRICTLY a single JSON object with this exact shape — no prose, no
        markdown, no code fences, nothing outside the braces:

        {
          "suggestedTemplateId": "<template id from the catalogue>",
          "rationale": "<one or two sentences in the target language>",
          "clarifyingQuestions": [
            {
              "id": "<short snake_case ascii id, unique within the array>",
              "text": "<question in the target language>",
              "options": [
                { "id": "<short snake_case ascii id, unique within this question>",
                  "text": "<answer in the target language>" }
              ]
            }
          ]
        }

        Hard rules:
        - Emit 0, 1, 2, or 3 clarifying questions. NEVER more than 3. Emit 0 when the
          source page is unambiguous about its purpose, audience, and tone.
        - Each question has BETWEEN 2 AND 4 options. Every option must be a complete,
          selectable answer phrased in the target language. Never include "Other",
          "Custom", "Free text", or any catch-all.
        - suggestedTemplateId MUST exactly match one of the catalogue ids you are
          given. Do not invent ids.
        - Question ids and option ids must use snake_case ASCII and be unique within
          their parent.
        """;

    /// <summary>
    /// Phase 2 generate system prompt. The model is given the chosen template's
    /// seed JSON as the SHAPE to mirror, the extracted content, and the user's
    /// clarifying answers. Produces only the sections array.
    /// </summary>
    public const string GenerateSystemPrompt = """
        You are generating a landing-page document for the QualaRix editor.
        You will receive a template schema (the EXACT JSON shape you must mirror),
        a structured summary extracted from a source URL, and the user's answers
        to the clarifying questions you asked earlier.

        Produce a single JSON array of LandingPageSection objects matching the
        template's shape. No prose, no markdown, no code fences — only the array.

        Hard rules:
        - Mirror the schema EXACTLY: same section types, same sub-component types,
          same field keys, same nesting. You may freely change field values.
        - All user-visible text (titles, copy, button labels, alt text, link text)
          MUST be written in the target language.
        - Field keys, type names, ids, and any structural string stay in English —
          the editor uses them as machine identifiers.
        - Drop seed placeholder copy from the schema and fill with content derived
          from the source URL plus the user's answers.
        - Generate complete sections — every section must contain at least one
          populated text-bearing field.
        - Do not hallucinate brand names, contact info, prices, or factual claims
          that are not present in the source extract.
        """;

    /// <summary>
    /// Builds a hard language requirement naming the exact culture code
    /// <paramref name="culture"/> that all user-visible text must be written in.
    /// </summary>
    public static string BuildLanguageInstruction(string culture) =>
        $"All user-visible text fields you produce — including suggested template name, " +
        $"rationale, clarifying question text, clarifying answer options, and any generated " +
        $"section copy — must be written in the language identified by culture code '{culture}'. " +
        $"Field keys, type names, ids, and JSON structure stay in English.";

    /// <summary>
    /// Strips a leading <c>```json</c> / <c>```</c> and a trailing <c>```</c> from an LLM
    /// response, which would otherwise break JSON parsing on perfectly valid content.
    /// </summary>
    public static string StripCodeFences(string text)
    {
        text = text.Trim();
        // Text that does not start with a fence is returned as-is, apart from trimming, so
        // unfenced replies pass straight through.
        if (!text.StartsWith("```", StringComparison.Ordinal))
        {
            return text;
        }

        // Everything up to and including the first newline is dropped, which removes a language
        // tag such as "json" along with the fence. For example, "```json\n{\"a\":1}\n```" becomes
        // "{\"a\":1}\n```".
        var firstNewline = text.IndexOf('\n');
        if (firstNewline >= 0)
        {
            text = text.Substring(firstNewline + 1);
        }

        // Trailing whitespace after the closing fence has to go before the EndsWith check, or the
        // fence would not be found.
        text = text.TrimEnd();
        if (text.EndsWith("```", StringComparison.Ordinal))
        {
            // The trailing TrimEnd removes the newline that came before the closing fence, which
            // leaves "{\"a\":1}" in the example above.
            text = text.Substring(0, text.Length - 3).TrimEnd();
        }

        return text;
    }

    /// <summary>
    /// Extracts the first balanced JSON block (object or array) from surrounding
    /// text. Tolerates escaped quotes inside strings so prose containing
    /// <c>\"</c> does not confuse the depth walker. Returns the original text when
    /// no opening bracket is found, leaving the caller to surface a parse error.
    /// </summary>
    public static string ExtractJsonBlock(string text, char open, char close)
    {
        // Scanning starts at the first opening bracket. That character itself raises depth from 0
        // to 1 on the first loop pass.
        var first = text.IndexOf(open);
        if (first < 0)
        {
            return text;
        }

        var depth = 0;
        var inString = false;
        var escaped = false;
        for (var i = first; i < text.Length; i++)
        {
            var c = text[i];
            // The character after a backslash is skipped, so an escaped quote such as \" never
            // toggles the in-string state and brackets inside strings are never counted.
            if (escaped)
            {
                escaped = false;
                continue;
            }

            // A backslash counts as an escape only inside a string. Outside a string it is passed
            // through and has no effect on depth.
            if (inString && c == '\\')
            {
                escaped = true;
                continue;
            }

            // Any unescaped quote flips the string state, whether it falls between keys or values,
            // so brackets inside string values are ignored below.
            if (c == '"')
            {
                inString = !inString;
                continue;
            }

            if (inString)
            {
                continue;
            }

            // Only the requested pair is counted. When extracting an array, braces of nested
            // objects leave depth unchanged, and the reverse holds for objects.
            if (c == open)
            {
                depth++;
            }
            else if (c == close)
            {
                depth--;
                if (depth == 0)
                {
                    // The block runs from the opening bracket to its matching closer, inclusive.
                    // For example, with first = 2 and i = 9 the substring is 8 characters long.
                    return text.Substring(first, i - first + 1);
                }
            }
        }

        // If the brackets never balance, as in a truncated reply, the whole input comes back
        // rather than a partial block, so the parse error reflects the full reply.
        return text;
    }
}
