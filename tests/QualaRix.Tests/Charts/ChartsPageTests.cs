/*
 * Hosts the whole app in memory and fetches the charts page, counting its chart canvases. It then
 * fetches the served chart script and checks that it exports the functions and names the callbacks
 * the chart components rely on.
 */
using Microsoft.AspNetCore.Mvc.Testing;

namespace QualaRix.Tests.Charts;

public class ChartsPageTests(WebApplicationFactory<Program> factory) : IClassFixture<WebApplicationFactory<Program>>
{
    [Fact]
    public async Task Charts_page_renders_every_chart_and_the_module_exports_what_the_charts_call()
    {
        var client = factory.CreateClient();

        var page = await client.GetStringAsync("/charts");
        // Splitting on the canvas tag gives one more piece than there are canvases.
        Assert.Equal(15, page.Split("<canvas class=\"evnobex-chart-canvas\"").Length - 1);
        Assert.Contains("Clicked: nothing yet", page);

        var module = await client.GetStringAsync("/_content/QualaRix/js/evnobexChartCore.js");
        Assert.All(["export function initChart(id, spec, dotNetRef)", "export function updateChart(id, spec)", "export function destroyChart(id)",
            "\"NotifyElementClick\"", "\"NotifyElementHover\"", "\"NotifyHoverEnd\""], s => Assert.Contains(s, module));
    }
}
