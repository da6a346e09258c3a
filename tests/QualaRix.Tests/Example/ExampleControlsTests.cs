/*
 * Renders the example's layout and /controls demos with bUnit, using loose JS interop and a real
 * EvnobexJavascriptService bound to bUnit's runtime. One test switches culture and decimal
 * separator and follows the numeric input and the date picker; the other checks the arguments the
 * WebAssembly demo passes to the service's module, then fetches the named file from the host built
 * by WebApplicationFactory.
 */
using Bunit;
using Evnobex.Services;
using Evnobex.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using QualaRix.Example.Components.Controls;
using QualaRix.Example.Components.Layout;

namespace QualaRix.Tests.Example;

/// <summary>The example's layout and /controls demos as a user meets them: the culture switch and the WebAssembly loader.</summary>
public class ExampleControlsTests : BunitContext, IClassFixture<WebApplicationFactory<Program>>
{
    /// <summary>
    /// Used only by the loader test, to fetch the wasm file from the running example host.
    /// </summary>
    private readonly WebApplicationFactory<Program> _factory;

    public ExampleControlsTests(WebApplicationFactory<Program> factory)
    {
        _factory = factory;
        // Loose mode lets JS calls that were not set up return defaults instead of failing the
        // render.
        JSInterop.Mode = JSRuntimeMode.Loose;
        // Registered as an instance: the container would otherwise try to dispose the IAsyncDisposable-only service synchronously.
        Services.AddSingleton<IJavascriptService>(new EvnobexJavascriptService(JSInterop.JSRuntime));
    }

    [Fact]
    public void The_layouts_culture_select_and_separator_field_reformat_the_numeric_inputs_and_the_date_pickers()
    {
        // MainLayout gets both demos as its Body so the layout's culture and separator controls
        // act on them.
        var cut = Render<MainLayout>(p => p.Add(x => x.Body, (RenderFragment)(b =>
        {
            b.OpenComponent<InputsBDemo>(0);
            b.CloseComponent();
            b.OpenComponent<DatesDemo>(1);
            b.CloseComponent();
        })));
        // Queried afresh on each call because a re-render replaces the element.
        string Amount() => cut.Find("#demo-decimal input").GetAttribute("value")!;
        Assert.Equal("1,234.56", Amount());

        // de-DE swaps the group and decimal marks: 1,234.56 becomes 1.234,56.
        cut.Find("#example-culture").Change("de-DE");
        Assert.Equal("1.234,56", Amount());
        Assert.Contains("Formatted: 1.234,56", cut.Find("#demo-decimal").TextContent);
        cut.Find("#demo-datetime input").Click();
        Assert.Equal(["Mo", "Di", "Mi", "Do", "Fr", "Sa", "So"], cut.FindAll("#demo-datetime .evnobex-datetime-selector-weekday").Select(d => d.TextContent));
        // The month name is read from the culture for today's month, so the check holds on any
        // day.
        var germanMonth = System.Globalization.CultureInfo.GetCultureInfo("de-DE").DateTimeFormat.MonthNames[DateTime.Today.Month - 1];
        Assert.StartsWith(germanMonth, cut.Find("#demo-datetime .evnobex-datetime-selector-header-title").TextContent.Trim());

        // A custom separator replaces only the decimal mark, leaving the German group mark:
        // 1.234|56.
        cut.Find("#example-decimal-separator").Change("|");
        Assert.Equal("1.234|56", Amount());

        // Clearing the separator first lets en-US restore its own marks, 1,234.56, and Monday as
        // "Mon".
        cut.Find("#example-decimal-separator").Change("");
        cut.Find("#example-culture").Change("en-US");
        Assert.Equal("1,234.56", Amount());
        Assert.Equal("Mon", cut.FindAll("#demo-datetime .evnobex-datetime-selector-weekday")[0].TextContent);
    }

    [Fact]
    public async Task The_webassembly_loader_runs_the_served_module_with_two_arguments()
    {
        // The module path must match the one the service imports, or VerifyInvoke finds no call.
        var module = JSInterop.SetupModule("./_content/QualaRix/js/evnobexJavascriptService.js");
        SetRendererInfo(new RendererInfo("Server", true)); // the demo shows the render information too

        Render<RenderingDemo>();

        // Arguments are the file path, the export name "add" and the string arguments 2 and 3.
        var run = module.VerifyInvoke("runWasmFunction");
        Assert.Equal("add", run.Arguments[1]);
        Assert.Equal(["2", "3"], (List<string>)run.Arguments[2]!);

        // The path is the example's own file, served so that the browser's WebAssembly API takes it.
        var response = await _factory.CreateClient().GetAsync((string)run.Arguments[0]!);
        response.EnsureSuccessStatusCode();
        Assert.Equal("application/wasm", response.Content.Headers.ContentType?.MediaType);
        // The first four bytes must be the WebAssembly binary magic, "\0asm".
        Assert.Equal("\0asm"u8.ToArray(), (await response.Content.ReadAsByteArrayAsync())[..4]);
    }
}
