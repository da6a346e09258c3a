/*
 * Tests the colour selector's popup: how it reads hex, rgb and rgba values into its inputs, how
 * new values come from typed text, the native colour input, the opacity slider, the palette and
 * the eye dropper, and when the popup opens or stays shut. RenderOpen renders the selector and
 * clicks its swatch, because the inputs exist only while the popup is open. An emitted value is a
 * hex string at full opacity and an rgba string otherwise. Typed text sets both colour and
 * opacity, while the native input and the eye dropper keep the current opacity.
 */
using Bunit;
using Evnobex.Components.Common;
using Evnobex.Components.Controls;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using ThemingPage = QualaRix.Example.Components.Pages.Theming;

namespace QualaRix.Tests.Theming;

public class ColorSelectorTests : BunitContext, IClassFixture<WebApplicationFactory<Program>>
{
    /// <summary>
    /// Path of the JS module that the eye dropper test sets up.
    /// </summary>
    const string Module = "./_content/QualaRix/js/evnobexColorSelector.js";

    public ColorSelectorTests(WebApplicationFactory<Program> factory)
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        // The theming page loads its theme over HTTP, so a client for the in-memory example app is
        // registered.
        Services.AddSingleton(factory.CreateClient());
    }

    /// <summary>
    /// Every ValueChanged value is appended to picked.
    /// </summary>
    IRenderedComponent<EvnobexColorSelector> RenderOpen(string value, List<string> picked, bool showAlpha = true) =>
        RenderOpen(p => p.Add(c => c.Value, value).Add(c => c.ShowAlpha, showAlpha).Add(c => c.ValueChanged, v => picked.Add(v)));

    IRenderedComponent<EvnobexColorSelector> RenderOpen(Action<ComponentParameterCollectionBuilder<EvnobexColorSelector>> parameters)
    {
        var cut = Render(parameters);
        // The inputs live in the popup, which opens on a swatch click.
        cut.Find(".evnobex-color-selector-swatch").Click();
        return cut;
    }

    [Fact]
    public async Task Page_picks_a_colour_by_hex_opacity_and_palette_and_shows_the_bound_value()
    {
        var cut = Render<EvnobexRoot>(p => p.AddChildContent<ThemingPage>());
        const string selector = ".theming-demo-selector";
        string Shown() => cut.Find(".theming-demo-color").TextContent;
        cut.WaitForAssertion(() => Assert.Equal("Ocean", cut.Find(".theming-demo-name").TextContent), TimeSpan.FromSeconds(10)); // the page's theme has loaded

        await cut.Find($"{selector} .evnobex-color-selector-swatch").ClickAsync(new MouseEventArgs());
        // Hex typed without a leading # is accepted, and the value gets one.
        await cut.Find($"{selector} .evnobex-color-selector-hex").ChangeAsync(new ChangeEventArgs { Value = "ff8800" });
        Assert.Equal("#ff8800", Shown());

        // Setting the slider to 50 turns the value into rgba with alpha 0.5.
        await cut.Find($"{selector} .evnobex-color-selector-alpha").InputAsync(new ChangeEventArgs { Value = "50" });
        Assert.Equal("rgba(255, 136, 0, 0.5)", Shown());
        Assert.Equal("50%", cut.Find($"{selector} .evnobex-color-selector-alpha-value").TextContent);

        // Palette items are found by their title, which is the colour they apply.
        await cut.Find($"{selector} .evnobex-color-selector-palette-item[title='#6f42c1']").ClickAsync(new MouseEventArgs());
        Assert.Equal("#6f42c1", Shown());
        // The swatch shows the value through a CSS custom property.
        Assert.Contains("--evnobex-cs-value:#6f42c1", cut.Find($"{selector} .evnobex-color-selector-swatch-color").GetAttribute("style"));
    }

    /// <summary>
    /// Shorthand #abc doubles each digit; the alpha pair 80 is 128 of 255, shown as 50%; rgb
    /// channels above 255 are capped, so 300 becomes ff; text that cannot be parsed falls back to
    /// opaque black.
    /// </summary>
    [Theory]
    [InlineData("#abc", "#aabbcc", "100%")]
    [InlineData("#11223380", "#112233", "50%")]
    [InlineData("rgba(1, 2, 3, 0.4)", "#010203", "40%")]
    [InlineData("rgb(300,0,0)", "#ff0000", "100%")]
    [InlineData("not a colour", "#000000", "100%")]
    public void Hex_rgb_and_rgba_values_are_read_into_the_inputs(string value, string hex, string alpha)
    {
        var cut = RenderOpen(value, []);

        Assert.Equal(hex, cut.Find(".evnobex-color-selector-hex").GetAttribute("value"));
        // Both the text input and the native colour input hold the six-digit hex without alpha.
        Assert.Equal(hex, cut.Find(".evnobex-color-selector-native").GetAttribute("value"));
        Assert.Equal(alpha, cut.Find(".evnobex-color-selector-alpha-value").TextContent);
    }

    [Fact]
    public void Typed_text_sets_colour_and_opacity_the_colour_input_keeps_the_opacity_and_bad_text_is_ignored()
    {
        var picked = new List<string>();
        // The value starts at alpha 0.4, so the test can see which inputs keep the opacity.
        var cut = RenderOpen("rgba(0, 0, 0, 0.4)", picked);

        // The native input keeps 0.4, giving rgba(255, 0, 0, 0.4).
        cut.Find(".evnobex-color-selector-native").Input("#ff0000");
        // Unparseable text emits nothing, which is why picked ends with four entries for five
        // inputs.
        cut.Find(".evnobex-color-selector-hex").Change("nope");
        // #abcd is four-digit shorthand: aa, bb and cc with alpha dd, which is 221 of 255, about
        // 0.8667, emitted rounded to 0.87.
        cut.Find(".evnobex-color-selector-hex").Change("#abcd");
        // rgb without an alpha sets full opacity, so the value is emitted as plain hex.
        cut.Find(".evnobex-color-selector-hex").Change("rgb(1, 2, 3)");
        // Opacity 0 still emits rgba, with alpha 0.
        cut.Find(".evnobex-color-selector-alpha").Input("0");

        Assert.Equal(["rgba(255, 0, 0, 0.4)", "rgba(170, 187, 204, 0.87)", "#010203", "rgba(1, 2, 3, 0)"], picked);
    }

    [Fact]
    public void Popup_closes_on_Escape_and_backdrop_stays_shut_when_disabled_and_shows_only_the_parts_asked_for()
    {
        var cut = RenderOpen("#000000", []);
        // Escape pressed on the popup closes it.
        cut.Find(".evnobex-color-selector-popup").KeyDown(new KeyboardEventArgs { Key = "Escape" });
        Assert.Empty(cut.FindAll(".evnobex-color-selector-popup"));

        cut.Find(".evnobex-color-selector-swatch").Click();
        // A click on the backdrop closes the popup too.
        cut.Find(".evnobex-color-selector-backdrop").Click();
        Assert.Empty(cut.FindAll(".evnobex-color-selector-popup"));

        // Disabled stops the popup from opening and adds a disabled class to the root.
        cut.Render(p => p.Add(c => c.Disabled, true));
        cut.Find(".evnobex-color-selector-swatch").Click();
        Assert.Empty(cut.FindAll(".evnobex-color-selector-popup"));
        Assert.Contains("disabled", cut.Find(".evnobex-color-selector").ClassList);

        // Turning off the colour inputs and the palette removes them from the popup, and no eye
        // dropper was asked for; Small size adds the sm modifier class.
        var plain = RenderOpen(p => p.Add(c => c.ShowColorInputs, false).Add(c => c.ShowPalette, false).Add(c => c.Size, EvnobexComponentSize.Small));
        Assert.Empty(plain.FindAll(".evnobex-color-selector-hex, .evnobex-color-selector-alpha, .evnobex-color-selector-palette, .evnobex-color-selector-eyedropper"));
        Assert.Contains("evnobex-color-selector-sm", plain.Find(".evnobex-color-selector").ClassList);

        var own = RenderOpen(p => p.Add(c => c.PaletteColors, ["#111111", "#222222"]));
        Assert.Equal(["#111111", "#222222"], own.FindAll(".evnobex-color-selector-palette-item").Select(b => b.GetAttribute("title")));
        // Without PaletteColors the default palette has 16 entries.
        Assert.Equal(16, RenderOpen("#000000", []).FindAll(".evnobex-color-selector-palette-item").Count);
    }

    [Fact]
    public void Eye_dropper_shows_where_the_browser_has_one_and_its_pick_keeps_the_opacity()
    {
        var module = JSInterop.SetupModule(Module);
        // The browser is reported to support an eye dropper, and a pick returns #102030.
        module.Setup<bool>("isEyeDropperSupported").SetResult(true);
        module.Setup<string?>("pickColor").SetResult("#102030");
        var picked = new List<string>();

        var cut = RenderOpen(p => p.Add(c => c.Value, "rgba(0, 0, 0, 0.5)").Add(c => c.ShowEyeDropper, true).Add(c => c.ValueChanged, v => picked.Add(v)));
        cut.Find(".evnobex-color-selector-eyedropper").Click();
        // The hex pairs 10, 20 and 30 are 16, 32 and 48, and the starting opacity of 0.5 is kept.
        Assert.Equal(["rgba(16, 32, 48, 0.5)"], picked);

        // This second selector has no ShowEyeDropper, and the log still shows the single import
        // made by the first one.
        RenderOpen("#000000", []);
        Assert.Single(JSInterop.Invocations, i => i.Identifier == "import"); // no eye dropper asked for, no module

        // When the browser reports no support, the button is left out even though ShowEyeDropper
        // is set.
        module.Setup<bool>("isEyeDropperSupported").SetResult(false);
        Assert.Empty(RenderOpen(p => p.Add(c => c.ShowEyeDropper, true)).FindAll(".evnobex-color-selector-eyedropper"));
    }
}
