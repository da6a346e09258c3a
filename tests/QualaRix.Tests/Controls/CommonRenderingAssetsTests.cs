/*
 * Starts the app in memory and fetches the icon stylesheets, font files and control scripts from
 * the library's static path. Each stylesheet must hold a known rule, each font must have data, and
 * each script must hold a known export.
 */
using Microsoft.AspNetCore.Mvc.Testing;

namespace QualaRix.Tests.Controls;

public class CommonRenderingAssetsTests(WebApplicationFactory<Program> factory) : IClassFixture<WebApplicationFactory<Program>>
{
    [Fact]
    public async Task Icon_fonts_from_npm_and_the_control_modules_are_served_by_the_library()
    {
        var client = factory.CreateClient();

        Assert.Contains(".bi-house::before", await client.GetStringAsync("/_content/QualaRix/lib/bootstrap-icons/font/bootstrap-icons.min.css"));
        Assert.Contains(".fa-house", await client.GetStringAsync("/_content/QualaRix/lib/fontawesome-free/css/all.min.css"));
        foreach (var font in new[] { "bootstrap-icons/font/fonts/bootstrap-icons.woff2", "fontawesome-free/webfonts/fa-solid-900.woff2", "fontawesome-free/webfonts/fa-brands-400.woff2" })
            Assert.NotEmpty(await client.GetByteArrayAsync("/_content/QualaRix/lib/" + font));

        Assert.Contains("export function checkIconLibrary", await client.GetStringAsync("/_content/QualaRix/js/evnobexIcon.js"));
        Assert.Contains("export function subscribe", await client.GetStringAsync("/_content/QualaRix/js/evnobexResponsive.js"));
        Assert.Contains("export function checkWebGLSupport", await client.GetStringAsync("/_content/QualaRix/js/evnobexLoader.js"));
    }
}
