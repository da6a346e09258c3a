/*
 * Starts the app in memory through WebApplicationFactory and fetches the editor's static assets
 * over HTTP to show they are served under /_content/QualaRix. Each library file is checked by a
 * marker string it contains or starts with. The editor's JS module is also scanned for its
 * exported function names, so every function the components call is known to exist.
 */
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc.Testing;

namespace QualaRix.Tests.RichText;

public class RichTextAssetsTests(WebApplicationFactory<Program> factory) : IClassFixture<WebApplicationFactory<Program>>
{
    /// <summary>
    /// Matches only "export function" and "export async function" declarations; exports written any
    /// other way are not collected.
    /// </summary>
    static HashSet<string> Exports(string js) => Regex.Matches(js, @"export (?:async )?function (\w+)").Select(m => m.Groups[1].Value).ToHashSet();

    [Fact]
    public async Task Quill_docx_and_mammoth_from_npm_and_the_modules_with_every_function_the_components_call_are_served()
    {
        var client = factory.CreateClient();

        Assert.Contains("Quill", await client.GetStringAsync("/_content/QualaRix/lib/quill/quill.js"));
        foreach (var theme in new[] { "core", "snow", "bubble" })
            Assert.Contains(".ql-editor", await client.GetStringAsync($"/_content/QualaRix/lib/quill/quill.{theme}.css"));
        Assert.StartsWith("var docx = ", await client.GetStringAsync("/_content/QualaRix/lib/docx/index.iife.js"));
        Assert.StartsWith("var docxMath = ", await client.GetStringAsync("/_content/QualaRix/lib/docx/math.iife.js"));
        Assert.Contains("exports.htmlToContent", await client.GetStringAsync("/_content/QualaRix/lib/docx/html.iife.js"));
        Assert.Contains("convertToHtml", await client.GetStringAsync("/_content/QualaRix/lib/mammoth/mammoth.browser.min.js"));
        Assert.Contains(".evnobex-rte-toolbar", await client.GetStringAsync("/_content/QualaRix/css/evnobex-rte.css"));

        // Superset allows the module to export more functions than the components use.
        Assert.Superset(new HashSet<string> { "loadQuill", "init", "setReadOnly", "dispose", "toggleFormat", "applyFormat", "undo", "redo",
            "insertText", "insertLink", "insertImage", "insertVideo", "getHtml", "getFullHtmlPage", "exportDocxClient", "downloadBlob",
            "clickFileInput", "importDocx", "setContent", "focus" },
            Exports(await client.GetStringAsync("/_content/QualaRix/js/evnobexRichTextEditor.js")));
    }
}
