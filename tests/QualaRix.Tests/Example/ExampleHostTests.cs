/*
 * Fetches content from the example host through WebApplicationFactory's client: the home page, the
 * library's script served under _content, and the landing page builder's sample project, read back
 * with BptlSerializer.
 */
using Microsoft.AspNetCore.Mvc.Testing;

namespace QualaRix.Tests.Example;

public class ExampleHostTests(WebApplicationFactory<Program> factory) : IClassFixture<WebApplicationFactory<Program>>
{
    [Fact]
    public async Task Home_page_and_the_library_scripts_are_served()
    {
        var client = factory.CreateClient();

        Assert.Contains("QualaRix examples", await client.GetStringAsync("/"));
        Assert.Contains("export function getBrowserDimensions", await client.GetStringAsync("/_content/QualaRix/js/evnobexJavascriptService.js"));
    }

    [Fact]
    public async Task The_landing_page_builder_example_project_is_served_as_a_bptl_file()
    {
        var project = Evnobex.Components.Tools.BptlSerializer.DeserializeProject(await factory.CreateClient().GetByteArrayAsync("/landing/sample.bptl"));

        // The sample must deserialize to these two pages, in this order.
        Assert.Equal(["Home", "About"], project!.Pages.Select(p => p.Metadata.Title));
    }
}
