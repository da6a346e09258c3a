/*
 * Tests the chart palette generator both on the example theming page and rendered alone. The page
 * test waits until the page's theme has loaded over an HttpClient from the example app's test
 * host, then drives the toolbar fields by position: palette choice, colour count, name and
 * category. It edits one swatch and checks the exported JSON and the clipboard copy. The
 * standalone tests check how the count is clamped and how colours repeat, how a seed palette is
 * copied and labelled, and when OnPaletteChanged fires.
 */
using AngleSharp.Dom;
using Bunit;
using Evnobex.Components.Charts;
using Evnobex.Components.Common;
using Evnobex.Components.Tools;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using ThemingPage = QualaRix.Example.Components.Pages.Theming;

namespace QualaRix.Tests.Theming;

public class ChartColorGeneratorTests : BunitContext, IClassFixture<WebApplicationFactory<Program>>
{
    public ChartColorGeneratorTests(WebApplicationFactory<Program> factory)
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        // The theming page loads data over HTTP, so a client for the in-memory example app host is
        // registered for it.
        Services.AddSingleton(factory.CreateClient());
    }

    /// <summary>
    /// Selects the n-th toolbar field, counted from 1 as CSS nth-child counts; the order is
    /// palette, count, name, category.
    /// </summary>
    static string Field(int n) => $".evnobex-ccg-toolbar > .evnobex-ccg-field:nth-child({n})";
    /// <summary>
    /// Each swatch's title holds its hex, so this lists the palette's colours in order.
    /// </summary>
    static string[] Swatches<T>(IRenderedComponent<T> cut) where T : IComponent =>
        cut.FindAll(".evnobex-ccg-swatch .evnobex-color-selector-swatch").Select(b => b.GetAttribute("title")!).ToArray();

    /// <summary>
    /// Opens a dropdown, then clicks the first item whose trimmed text matches.
    /// </summary>
    static async Task Pick<T>(IRenderedComponent<T> cut, string field, string item) where T : IComponent
    {
        await cut.Find($"{field} .evnobex-dropdown-input").ClickAsync(new MouseEventArgs());
        await cut.FindAll($"{field} .evnobex-dropdown-item").First(i => i.TextContent.Trim() == item).ClickAsync(new MouseEventArgs());
    }

    [Fact]
    public async Task Page_builds_a_palette_from_a_built_in_resizes_edits_and_exports_and_copies_it()
    {
        var cut = Render<EvnobexRoot>(p => p.AddChildContent<ThemingPage>());
        cut.WaitForAssertion(() => Assert.Equal("Ocean", cut.Find(".theming-demo-name").TextContent), TimeSpan.FromSeconds(10)); // the page's theme has loaded
        // The expected hexes come straight from the built-in list, so the test follows any change
        // to that palette.
        var ocean = EvnobexChartPalette.BuiltIns.Single(p => p.Name == "Ocean").Colors.Select(c => c.Hex).ToArray();

        await Pick(cut, Field(1), "Ocean");
        Assert.Equal("Ocean", cut.Find(".theming-demo-palette-name").TextContent);
        Assert.Equal(ocean, Swatches(cut));

        // Shrinking to 3 drops the tail; growing to 7 then repeats the three colours left, giving
        // indexes 0,1,2,0,1,2,0.
        await cut.Find($"{Field(2)} input").InputAsync(new ChangeEventArgs { Value = "3" });
        await cut.Find($"{Field(2)} input").InputAsync(new ChangeEventArgs { Value = "7" });
        Assert.Equal([ocean[0], ocean[1], ocean[2], ocean[0], ocean[1], ocean[2], ocean[0]], Swatches(cut));
        Assert.Equal("7", cut.Find(".theming-demo-palette-count").TextContent);

        var second = cut.FindAll(".evnobex-ccg-swatch")[1];
        // Clicking the second swatch opens its selector; the swatch list is looked up again
        // because the render replaced the elements.
        await second.QuerySelector(".evnobex-color-selector-swatch")!.ClickAsync(new MouseEventArgs());
        await cut.FindAll(".evnobex-ccg-swatch")[1].QuerySelector(".evnobex-color-selector-hex")!.ChangeAsync(new ChangeEventArgs { Value = "#ff0000" });
        await cut.FindAll(".evnobex-ccg-swatch input[placeholder='Label']")[1].InputAsync(new ChangeEventArgs { Value = "Revenue" });
        await cut.Find($"{Field(3)} input").InputAsync(new ChangeEventArgs { Value = "Sea" });
        await Pick(cut, Field(4), "Diverging");
        Assert.Equal(("Sea", "Diverging"), (cut.Find(".theming-demo-palette-name").TextContent, cut.Find(".theming-demo-palette-category").TextContent));
        // Any edit switches the palette dropdown to Custom.
        Assert.Equal("Custom", cut.Find($"{Field(1)} .evnobex-dropdown-input").GetAttribute("value"));

        await cut.FindAll(".evnobex-ccg-export-actions .evnobex-button")[0].ClickAsync(new MouseEventArgs());
        var json = cut.Find(".evnobex-ccg-json").TextContent;
        Assert.Contains("\"name\": \"Sea\"", json);
        Assert.Contains("\"category\": \"Diverging\"", json);
        // The export is indented JSON with lower-case property names; line endings are normalised
        // so the check gives the same result on every platform.
        Assert.Contains("\"hex\": \"#ff0000\",\n      \"label\": \"Revenue\"", json.ReplaceLineEndings("\n"));

        // Not awaited: the handler shows "Copied!" for two seconds before it returns.
        _ = cut.FindAll(".evnobex-ccg-export-actions .evnobex-button")[1].ClickAsync(new MouseEventArgs());
        cut.WaitForAssertion(() => Assert.Equal("Copied!", cut.Find(".evnobex-ccg-copied").TextContent));
        // The clipboard receives exactly the exported text.
        Assert.Equal(json, JSInterop.Invocations.Single(i => i.Identifier == "navigator.clipboard.writeText").Arguments[0]);
        // The notice is removed after the handler's delay, so up to five seconds are allowed.
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".evnobex-ccg-copied")), TimeSpan.FromSeconds(5));
    }

    [Fact]
    public void Count_is_clamped_to_1_to_64_growing_cycles_the_colours_and_an_unchanged_count_reports_nothing()
    {
        var reported = new List<EvnobexChartPalette>();
        // Every report is recorded, so the test can also show which inputs produced none.
        var cut = Render<EvnobexChartColorGenerator>(p => p.Add(c => c.OnPaletteChanged, p => reported.Add(p)));
        var defaults = EvnobexChartPalette.Default.Colors.Select(c => c.Hex).ToArray();
        IElement Count() => cut.Find($"{Field(2)} input");

        // The default palette has 8 colours, so typing 8 changes nothing and reports nothing.
        Count().Input("8");
        Assert.Empty(reported);
        // 100 is clamped to 64, and the swatches are filled by cycling the 8 defaults, so index i
        // takes defaults[i % 8].
        Count().Input("100");
        Assert.Equal(64, Swatches(cut).Length);
        Assert.Equal(Enumerable.Range(0, 64).Select(i => defaults[i % 8]), Swatches(cut));
        // 0 is raised to the minimum of 1, which keeps only the first colour.
        Count().Input("0");
        Assert.Equal([defaults[0]], Swatches(cut));
        Count().Input("2.9");
        Assert.Equal([defaults[0], defaults[0]], Swatches(cut)); // truncated to 2, grown from the one colour left
        Assert.Equal([64, 1, 2], reported.Select(p => p.Colors.Count));
    }

    [Fact]
    public async Task A_seed_palette_is_copied_and_a_non_built_in_one_starts_as_Custom_which_keeps_the_colours()
    {
        // A palette that is not one of the built-ins, with two colours, one of them unlabelled.
        var seed = new EvnobexChartPalette { Name = "Mine", Category = EvnobexChartPaletteCategory.Sequential, Colors = [new("#010101", "A"), new("#020202", null)] };
        var reported = new List<EvnobexChartPalette>();
        var cut = Render<EvnobexChartColorGenerator>(p => p.Add(c => c.InitialPalette, seed).Add(c => c.OnPaletteChanged, p => reported.Add(p)));

        Assert.Equal("Custom", cut.Find($"{Field(1)} .evnobex-dropdown-input").GetAttribute("value"));
        Assert.Equal(["#010101", "#020202"], Swatches(cut));
        Assert.Equal("A", cut.FindAll(".evnobex-ccg-swatch input[placeholder='Label']")[0].GetAttribute("value"));

        // Picking Custom while Custom is already selected reports nothing.
        await Pick(cut, Field(1), "Custom");
        Assert.Empty(reported);
        // Typing a label made only of spaces is the first change, so exactly one report follows.
        cut.FindAll(".evnobex-ccg-swatch input[placeholder='Label']")[0].Input("  ");
        Assert.Null(reported.Single().Colors[0].Label); // blank labels are stored as none
        Assert.Equal("A", seed.Colors[0].Label);       // the seed is not changed
        Assert.Equal("Sequential", reported.Single().Category.ToString());
    }
}
