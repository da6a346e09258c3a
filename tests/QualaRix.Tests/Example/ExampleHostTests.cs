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
}
