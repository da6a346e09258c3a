/*
 * Checks that the culture state switches cultures, locks them on an override and applies separator
 * overrides. Also checks resource lookups through both the state and the root, and that the root
 * cascades itself and its culture state down to a dropdown.
 */
using Bunit;
using Evnobex.Components.Common;
using Evnobex.Components.Controls;

namespace QualaRix.Tests.Common;

public class CultureTests : BunitContext
{
    [Fact]
    public void Culture_switches_and_an_override_locks_it()
    {
        var state = new EvnobexCultureState();
        var changes = 0;
        state.CultureChanged += () => changes++;

        state.SetCurrentCulture("de-DE");
        Assert.Equal("1.234,50", 1234.5m.ToString("N2", state.GetCultureInfo()));

        state.SetCultureCodeOverride("en-GB");
        state.SetCurrentCulture("fr-FR");
        // The override counts as a change and locks the culture, so fr-FR is ignored. That leaves
        // two changes, de-DE and en-GB.
        Assert.Equal(("en-GB", true, 2), (state.CurrentCulture, state.IsCultureLocked, changes));
    }

    [Fact]
    public void Separator_overrides_change_number_formatting()
    {
        var state = new EvnobexCultureState { DecimalSeparatorOverride = "|", ThousandsSeparatorOverride = "_" };
        Assert.Equal("1_234|50", 1234.5m.ToString("N2", state.GetCultureInfo()));
        // The shared en-US culture keeps its own group separator, so the overrides do not leak
        // into it.
        Assert.Equal(",", System.Globalization.CultureInfo.GetCultureInfo("en-US").NumberFormat.NumberGroupSeparator);
    }

    [Fact]
    public void T_gives_the_resx_text_or_the_key_and_the_root_gives_null_for_an_unknown_key()
    {
        var state = new EvnobexCultureState();
        Assert.Equal("No results found", state.T("Dropdown_NoResults"));
        Assert.Equal("No_Such_Key", state.T("No_Such_Key"));
        // Extra arguments are formatted into the resource text.
        Assert.Equal("Export as PNG", state.T("ImageEditor_ExportAs", "PNG"));

        var root = new EvnobexRoot();
        Assert.Equal("No results found", root.T("Dropdown_NoResults"));
        // The state falls back to the key for an unknown key, but the root returns null.
        Assert.Null(root.T("No_Such_Key"));
    }

    [Fact]
    public void The_root_cascades_itself_and_its_culture_state_so_labels_show_text()
    {
        var cut = Render<EvnobexRoot>(p => p.AddChildContent<EvnobexDropdown>());

        var dropdown = cut.FindComponent<EvnobexDropdown>().Instance;
        Assert.Same(cut.Instance, dropdown.EvnobexAppState);
        Assert.Same(cut.Instance.CultureState, dropdown.CultureState);
        Assert.Contains("Select an item...", cut.Markup);
        // The placeholder shows its resource text, never the raw key.
        Assert.DoesNotContain("Dropdown_Placeholder", cut.Markup);
    }
}
