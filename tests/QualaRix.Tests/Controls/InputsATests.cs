/*
 * Drives the checkbox, switch, chip, dropdown and multi-select controls through bUnit renders,
 * then checks the markup classes and the values pushed back through bound callbacks. Most tests
 * bind Value to a local variable, so after a click, input or key event the test reads that
 * variable. Some dropdown and multi-select tests render the control as child content of
 * EvnobexRoot and others render it alone. The shared Fruits and Languages lists supply the items,
 * and their order fixes the indexes that the tests click.
 */
using Bunit;
using Evnobex.Components.Common;
using Evnobex.Components.Controls;
using Microsoft.AspNetCore.Components.Web;

namespace QualaRix.Tests.Controls;

public class InputsATests : BunitContext
{
    /// <summary>
    /// Order matters here. Index 3 is Cherry, and the case-insensitive filter "AP" matches Apple,
    /// Apricot, Grape and Pineapple, but not Banana or Cherry.
    /// </summary>
    static readonly List<string> Fruits = new() { "Apple", "Apricot", "Banana", "Cherry", "Grape", "Pineapple" };
    /// <summary>
    /// The multi-select tests click by position: index 0 is English, 1 is German and 2 is French.
    /// </summary>
    static readonly List<string> Languages = new() { "English", "German", "French", "Spanish" };

    /// <summary>
    /// Builds a key event that carries only the Key name, the only field these tests set.
    /// </summary>
    static KeyboardEventArgs Key(string key) => new() { Key = key };

    // ===== Checkbox and switch =====

    [Fact]
    public void Checkbox_toggles_its_bound_value_from_the_box_and_from_a_left_label()
    {
        // Bind's callback writes every change into this local, so the asserts read the local
        // rather than the component.
        var value = false;
        var cut = Render<EvnobexCheckBox>(p => p
            .Bind(c => c.Value, value, v => value = v)
            .Add(c => c.Label, "Accept")
            .Add(c => c.LabelPlacement, EvnobexLabelPlacement.Left));

        // With Left placement, the label has to be the first child of the outer wrapper, ahead of
        // the box.
        Assert.Equal("LABEL", cut.Find(".evnobex-checkbox-outer").FirstElementChild!.TagName);
        cut.Find(".evnobex-checkbox-box").Click();
        Assert.True(value);
        Assert.Contains("checked", cut.Find(".evnobex-checkbox-box").ClassList);
        // Clicking the label after the box shows that the label toggles too, turning true back to
        // false.
        cut.Find("label").Click();
        Assert.False(value);
    }

    [Fact]
    public void Switch_with_a_left_label_toggles_its_bound_value_from_track_and_label()
    {
        var value = false;
        var cut = Render<EvnobexSwitch>(p => p
            .Bind(c => c.Value, value, v => value = v)
            .Add(c => c.Label, "Notifications")
            .Add(c => c.LabelPlacement, EvnobexLabelPlacement.Left));

        // The left-label class on the first child shows that the label is drawn ahead of the
        // track.
        Assert.Contains("evnobex-switch-label-left", cut.Find(".evnobex-switch-outer").FirstElementChild!.ClassName);
        cut.Find(".evnobex-switch-track").Click();
        Assert.True(value);
        Assert.Contains("on", cut.Find(".evnobex-switch-thumb").ClassList);
        // The label click turns the value from true back to false, as the checkbox label does.
        cut.Find("label").Click();
        Assert.False(value);
    }

    [Fact]
    public void Disabled_checkbox_and_switch_ignore_clicks_on_box_track_and_label()
    {
        // One counter is shared by every callback of both controls, so any single event that fires
        // makes the final check fail.
        var raised = 0;
        // Value true lets the test confirm that the disabled box keeps its checked look after the
        // clicks.
        var box = Render<EvnobexCheckBox>(p => p.Add(c => c.Value, true).Add(c => c.Label, "Locked")
            .Add(c => c.Disabled, true).Add(c => c.ValueChanged, _ => raised++));
        // The switch also wires OnClick into the counter, so a plain click would show up even if
        // no value change did.
        var sw = Render<EvnobexSwitch>(p => p.Add(c => c.Label, "Off").Add(c => c.Disabled, true)
            .Add(c => c.ValueChanged, _ => raised++).Add(c => c.OnClick, _ => raised++));

        box.Find(".evnobex-checkbox-box").Click();
        box.Find("label").Click();
        sw.Find(".evnobex-switch-track").Click();
        sw.Find("label").Click();

        Assert.Equal(0, raised);
        Assert.Contains("checked", box.Find(".evnobex-checkbox-box").ClassList);
        Assert.Contains("off", sw.Find(".evnobex-switch-thumb").ClassList);
    }

    /// <summary>
    /// "#ABC" has each digit doubled to give #aabbcc. The rgb form loses its outer spaces but keeps
    /// its inner ones. A known name becomes an unspaced rgb(). A five-digit hex or an unknown word
    /// writes no style attribute, which the ?? "" turns into an empty string.
    /// </summary>
    [Theory]
    [InlineData("#ABC", "background-color: #aabbcc; border-color: #aabbcc")]
    [InlineData(" rgb(1, 2, 3) ", "background-color: rgb(1, 2, 3); border-color: rgb(1, 2, 3)")]
    [InlineData("DodgerBlue", "background-color: rgb(30,144,255); border-color: rgb(30,144,255)")]
    [InlineData("#12345", "")]
    [InlineData("notacolour", "")]
    public void Checkbox_colour_is_normalised_from_hex_rgb_or_a_known_name(string color, string style)
    {
        // Value is true because, as the next test shows, the colour is applied only to a checked
        // or indeterminate box.
        var cut = Render<EvnobexCheckBox>(p => p.Add(c => c.Value, true).Add(c => c.Color, color));

        Assert.Equal(style, cut.Find(".evnobex-checkbox-box").GetAttribute("style") ?? "");
    }

    [Fact]
    public void Checkbox_colour_shows_only_when_checked_or_indeterminate_and_indeterminate_shows_the_dash()
    {
        // The box is neither checked nor indeterminate, so no style is written even though Color
        // is set.
        var cut = Render<EvnobexCheckBox>(p => p.Add(c => c.Color, "red"));
        Assert.True(string.IsNullOrEmpty(cut.Find(".evnobex-checkbox-box").GetAttribute("style")));

        // This re-render sets Value and Indeterminate together. The indeterminate class replaces
        // checked, the box draws a line element for the dash, and the colour still applies.
        cut.Render(p => p.Add(c => c.Value, true).Add(c => c.Indeterminate, true));
        var box = cut.Find(".evnobex-checkbox-box");
        Assert.Contains("indeterminate", box.ClassList);
        Assert.DoesNotContain("checked", box.ClassList);
        Assert.NotNull(box.QuerySelector("line"));
        Assert.Contains("rgb(255,0,0)", box.GetAttribute("style"));
    }

    // ===== Chip =====

    [Fact]
    public void Chip_shows_text_icon_and_avatar_closes_and_toggles_selection()
    {
        var selected = false;
        var closed = 0;
        var cut = Render<EvnobexChip>(p => p
            .Add(c => c.Text, "Ada")
            .Add(c => c.Icon, "bi bi-star")
            .Add(c => c.AvatarText, "AL")
            .Add(c => c.Closable, true)
            .Add(c => c.OnClose, () => closed++)
            .Bind(c => c.Selected, selected, v => selected = v));

        // Trimmed because the content element may carry whitespace around the text.
        Assert.Equal("Ada", cut.Find(".evnobex-chip-content").TextContent.Trim());
        Assert.Equal("AL", cut.Find(".evnobex-chip-avatar").TextContent);
        Assert.Contains("bi-star", cut.Find("i.evnobex-chip-icon").ClassList);

        // A click on the chip body flips Selected through the binding.
        cut.Find(".evnobex-chip").Click();
        Assert.True(selected);
        Assert.Contains("selected", cut.Find(".evnobex-chip").ClassList);

        // The close click fires OnClose once and leaves Selected true, so closing does not also
        // toggle selection.
        cut.Find(".evnobex-chip-close").Click();
        Assert.Equal(1, closed);
        Assert.True(selected);
    }

    [Fact]
    public void Disabled_chip_ignores_click_and_close_and_is_not_clickable()
    {
        // A single counter catches OnClose, OnClick and SelectedChanged, so any of them firing
        // fails the test.
        var raised = 0;
        var cut = Render<EvnobexChip>(p => p
            .Add(c => c.Text, "Off")
            .Add(c => c.Disabled, true)
            .Add(c => c.Closable, true)
            .Add(c => c.OnClose, () => raised++)
            .Add(c => c.OnClick, () => raised++)
            .Add(c => c.SelectedChanged, _ => raised++));

        cut.Find(".evnobex-chip").Click();
        cut.Find(".evnobex-chip-close").Click();

        Assert.Equal(0, raised);
        // A disabled chip also drops the clickable class.
        Assert.DoesNotContain("clickable", cut.Find(".evnobex-chip").ClassList);
    }

    // ===== Dropdown =====

    [Fact]
    public void Dropdown_picks_a_value_by_click_and_by_keyboard_and_filters_case_insensitively()
    {
        // Starts empty, which leaves the input showing its default placeholder.
        var value = "";
        var cut = Render<EvnobexRoot>(r => r.AddChildContent<EvnobexDropdown>(p => p
            .Add(c => c.Items, Fruits)
            .Add(c => c.Filterable, true)
            .Bind(c => c.Value, value, v => value = v)));

        Assert.Equal("Select an item...", cut.Find("input").GetAttribute("placeholder"));
        // Clicking the input opens the list. Index 3 is Cherry, and picking it closes the popup.
        cut.Find("input").Click();
        cut.FindAll(".evnobex-dropdown-item")[3].Click();
        Assert.Equal("Cherry", value);
        Assert.Empty(cut.FindAll(".evnobex-dropdown-popup"));

        cut.Find("input").Click();
        // Uppercase "AP" still matches lowercase letters anywhere in a name, so four of the six
        // fruits remain.
        cut.Find("input").Input("AP");
        Assert.Equal(new[] { "Apple", "Apricot", "Grape", "Pineapple" },
            cut.FindAll(".evnobex-dropdown-item").Select(e => e.TextContent.Trim()));
        // Typing focuses the first match, Apple, so one ArrowDown moves to Apricot and Enter picks
        // it. The input then shows that value.
        cut.Find("input").KeyDown(Key("ArrowDown"));
        cut.Find("input").KeyDown(Key("Enter"));
        Assert.Equal("Apricot", value);
        Assert.Equal("Apricot", cut.Find("input").GetAttribute("value"));
    }

    [Fact]
    public void Dropdown_arrow_keys_wrap_at_both_ends_and_escape_closes()
    {
        // Rendered without EvnobexRoot and without filtering.
        var cut = Render<EvnobexDropdown>(p => p.Add(c => c.Items, new List<string> { "A", "B", "C" }));
        // Returns the text of the single item marked focused, and fails if none is.
        string Focused() => cut.Find(".evnobex-dropdown-item.focused").TextContent.Trim();

        // The first ArrowDown leaves no item focused. ArrowUp then lands on the last item, C, and
        // ArrowDown from C wraps round to A.
        cut.Find("input").KeyDown(Key("ArrowDown"));
        Assert.Empty(cut.FindAll(".evnobex-dropdown-item.focused"));
        cut.Find("input").KeyDown(Key("ArrowUp"));
        Assert.Equal("C", Focused());
        cut.Find("input").KeyDown(Key("ArrowDown"));
        Assert.Equal("A", Focused());
        // Keys sent to the popup element move focus just as keys on the input do.
        cut.Find(".evnobex-dropdown-popup").KeyDown(Key("ArrowUp"));
        Assert.Equal("C", Focused());

        cut.Find("input").KeyDown(Key("Escape"));
        Assert.Empty(cut.FindAll(".evnobex-dropdown-popup"));
    }

    [Fact]
    public void Dropdown_filters_from_the_first_keystroke_waits_for_min_length_and_reports_no_results()
    {
        var cut = Render<EvnobexRoot>(r => r.AddChildContent<EvnobexDropdown>(p => p
            .Add(c => c.Items, Fruits)
            .Add(c => c.Filterable, true)
            .Add(c => c.MinFilterLength, 2)));

        // "CH" meets the minimum of 2, so the list narrows to Cherry and focuses it at once.
        cut.Find("input").Input("CH");
        Assert.Equal("Cherry", cut.Find(".evnobex-dropdown-item.focused").TextContent.Trim());
        Assert.Single(cut.FindAll(".evnobex-dropdown-item"));
        // "b" is shorter than MinFilterLength, so no filter applies and all six fruits show.
        cut.Find("input").Input("b");
        Assert.Equal(Fruits.Count, cut.FindAll(".evnobex-dropdown-item").Count);
        // Nothing matches "xyz", so the no-results text appears. Enter with nothing to pick leaves
        // the popup open.
        cut.Find("input").Input("xyz");
        Assert.Equal("No results found", cut.Find(".evnobex-dropdown-no-results").TextContent);
        cut.Find("input").KeyDown(Key("Enter"));
        Assert.NotEmpty(cut.FindAll(".evnobex-dropdown-popup"));
    }

    // ===== Multi-select =====

    [Fact]
    public void MultiSelect_adds_values_by_click_and_removes_them_by_chip_under_its_input()
    {
        var value = new List<string>();
        var cut = Render<EvnobexRoot>(r => r.AddChildContent<EvnobexMultiSelect>(p => p
            .Add(c => c.Items, Languages)
            .Bind(c => c.Value, value, v => value = v)));

        // Clicking the wrapper opens the popup as a direct child of the multi-select. The icon
        // button sits directly inside the wrapper.
        cut.Find(".evnobex-multiselect-input-wrapper").Click();
        Assert.NotNull(cut.Find(".evnobex-multiselect > .evnobex-multiselect-popup"));
        Assert.NotNull(cut.Find(".evnobex-multiselect-input-wrapper > .evnobex-multiselect-icon-btn"));
        // Indexes 1 and 2 add German and then French, in click order, and each value is drawn as a
        // chip inside the input wrapper.
        cut.FindAll(".evnobex-multiselect-item")[1].Click();
        cut.FindAll(".evnobex-multiselect-item")[2].Click();
        Assert.Equal(new[] { "German", "French" }, value);
        Assert.Equal(2, cut.FindAll(".evnobex-multiselect-input-wrapper .evnobex-chip").Count);

        // Closing the first chip removes German, the first value.
        cut.FindAll(".evnobex-multiselect-input-wrapper .evnobex-chip-close")[0].Click();
        Assert.Equal(new[] { "French" }, value);
    }

    [Fact]
    public void MultiSelect_stops_adding_at_max_selections_but_still_removes()
    {
        // Starts already at the maximum of two.
        var value = new List<string> { "English", "German" };
        var cut = Render<EvnobexMultiSelect>(p => p
            .Add(c => c.Items, Languages)
            .Add(c => c.MaxSelections, 2)
            .Bind(c => c.Value, value, v => value = v));

        cut.Find(".evnobex-multiselect-input-wrapper").Click();
        // At the maximum, French (index 2) is ignored. Clicking English (index 0), which is
        // already chosen, removes it.
        cut.FindAll(".evnobex-multiselect-item")[2].Click();
        Assert.Equal(new[] { "English", "German" }, value);
        cut.FindAll(".evnobex-multiselect-item")[0].Click();
        Assert.Equal(new[] { "German" }, value);
    }

    [Fact]
    public void MultiSelect_adds_a_typed_custom_entry_marked_as_custom_unless_at_max()
    {
        var value = new List<string>();
        var cut = Render<EvnobexMultiSelect>(p => p
            .Add(c => c.Items, Languages)
            .Add(c => c.AllowCustom, true)
            .Add(c => c.MaxSelections, 2)
            .Bind(c => c.Value, value, v => value = v));

        // The padded text is offered and added trimmed. A custom value's chip gets the outlined
        // style, which marks it apart from listed items.
        cut.Find("input").Input("  Klingon ");
        Assert.Contains("Klingon", cut.Find(".evnobex-multiselect-add-custom").TextContent);
        cut.Find("input").KeyDown(Key("Enter"));
        Assert.Equal(new[] { "Klingon" }, value);
        Assert.Contains("evnobex-chip-outlined", cut.Find(".evnobex-multiselect-input-wrapper .evnobex-chip").ClassList);

        // A chosen or listed entry typed with a trailing space is not offered again as custom.
        cut.Find("input").Input("Klingon ");
        Assert.Empty(cut.FindAll(".evnobex-multiselect-add-custom"));
        // "english" matches the listed English regardless of case, so no custom offer appears.
        // Enter then adds English, reaching the maximum of two.
        cut.Find("input").Input("english");
        Assert.Empty(cut.FindAll(".evnobex-multiselect-add-custom"));
        cut.Find("input").KeyDown(Key("Enter"));
        // Vulcan is still offered as custom, but clicking the offer adds nothing while at the
        // maximum.
        cut.Find("input").Input("Vulcan");
        cut.Find(".evnobex-multiselect-add-custom").Click();
        Assert.Equal(new[] { "Klingon", "English" }, value);
    }

    [Fact]
    public void MultiSelect_backspace_removes_the_last_value_only_when_the_filter_is_empty()
    {
        var value = new List<string> { "English", "German" };
        var cut = Render<EvnobexMultiSelect>(p => p
            .Add(c => c.Items, Languages)
            .Bind(c => c.Value, value, v => value = v));

        // With "fr" in the filter, Backspace leaves both values in place.
        cut.Find("input").Input("fr");
        cut.Find("input").KeyDown(Key("Backspace"));
        Assert.Equal(2, value.Count);

        // Once the filter is cleared, Backspace removes the last value, German.
        cut.Find("input").Input("");
        cut.Find("input").KeyDown(Key("Backspace"));
        Assert.Equal(new[] { "English" }, value);
    }
}
