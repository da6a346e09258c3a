using Bunit;
using Evnobex.Components.Controls;

namespace QualaRix.Tests.RichText;

/// <summary>The colour selector the editor's toolbar uses: colour input, opacity, the screen picker.</summary>
public class ColorSelectorTests : BunitContext
{
    readonly List<string> _values = [];

    IRenderedComponent<EvnobexColorSelector> Selector(string? value, bool alpha = false, bool eyeDropper = false) =>
        Render<EvnobexColorSelector>(p => p.Add(c => c.Value, value).Add(c => c.ValueChanged, _values.Add)
            .Add(c => c.ShowAlpha, alpha).Add(c => c.ShowEyeDropper, eyeDropper).Add(c => c.Size, EvnobexComponentSize.Small));

    [Fact]
    public void The_colour_input_shows_the_rgb_part_and_a_pick_is_the_new_value()
    {
        var cut = Selector(null);
        Assert.Equal("#000000", cut.Find("input[type=color]").GetAttribute("value"));
        Assert.Empty(cut.FindAll("input[type=range]"));
        Assert.Empty(cut.FindAll("button"));
        Assert.Contains("evnobex-color-selector-sm", cut.Find(".evnobex-color-selector").ClassName);

        cut.Find("input[type=color]").Change("#12ab34");
        Assert.Equal(["#12ab34"], _values);
    }

    [Fact]
    public void Opacity_below_full_adds_an_alpha_byte_and_is_read_back_from_the_value()
    {
        var cut = Selector("#FF000080", alpha: true);
        Assert.Equal("#ff0000", cut.Find("input[type=color]").GetAttribute("value"));
        Assert.Equal("128", cut.Find("input[type=range]").GetAttribute("value"));

        cut.Find("input[type=color]").Change("#00ff00");
        cut.Find("input[type=range]").Change("255");
        cut.Find("input[type=range]").Change("16");
        Assert.Equal(["#00ff0080", "#00ff00", "#00ff0010"], _values);
    }

    [Fact]
    public void The_screen_picker_sets_what_the_browser_picked_and_a_cancel_changes_nothing()
    {
        var module = JSInterop.SetupModule("./_content/QualaRix/js/evnobexColorSelector.js");
        var pick = module.Setup<string?>("pickScreenColor");
        var cut = Selector("#000000", eyeDropper: true);

        cut.Find("button").Click();
        pick.SetResult("#abcdef");
        cut.WaitForAssertion(() => Assert.Equal(["#abcdef"], _values));

        var cancel = module.Setup<string?>("pickScreenColor");
        cut.Find("button").Click();
        cancel.SetResult(null);
        Assert.Equal(["#abcdef"], _values);
    }
}
