/*
 * Tests the generic grid, the carousel and the filter column model. Grid columns are built as
 * render fragments from a property expression plus named extra parameters. The grid tests then
 * click headers, rows and cells and read the rendered table. Carousel tests move between three
 * text slides by arrows, dots, autoplay timing and the SelectedIndex parameter, checking the
 * active slide and the animation styles. Filter column tests set DataType, a culture and typed
 * value slots directly, then check display text, HasValue, Clear and how FilterValue is routed.
 */
using System.Globalization;
using System.Linq.Expressions;
using Bunit;
using Evnobex.Components.Controls;
using Evnobex.Components.Image;
using Evnobex.Entities;
using Microsoft.AspNetCore.Components;
using QualaRix.Example.Components.Controls;

namespace QualaRix.Tests.Controls;

public class GridCarouselTests : BunitContext
{
    public GridCarouselTests()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    /// <summary>
    /// Covers the kinds of value the grid editor chooses inputs for: text, integer, nullable
    /// decimal, date and bool.
    /// </summary>
    public class Person
    {
        public string Name { get; set; } = "";
        public int Age { get; set; }
        public decimal? Salary { get; set; }
        public DateTime Joined { get; set; }
        public bool Active { get; set; }
    }

    /// <summary>
    /// Deliberately unsorted, with ages 30, 40 and 20, so every sort visibly changes the row order.
    /// </summary>
    private static List<Person> People() =>
    [
        new() { Name = "Cleo", Age = 30, Salary = 10.5m, Joined = new DateTime(2020, 5, 1) },
        new() { Name = "Abe", Age = 40, Salary = 20m, Joined = new DateTime(2021, 1, 2) },
        new() { Name = "Bo", Age = 20, Salary = 30m, Joined = new DateTime(2019, 3, 4) },
    ];

    /// <summary>
    /// Extra parameters are passed by name as untyped attributes, so any column parameter, such as
    /// Title or Editable, can be set from a tuple.
    /// </summary>
    private static RenderFragment Column(Expression<Func<Person, object>> property, params (string Name, object Value)[] more) => b =>
    {
        b.OpenComponent<EvnobexGridColumn<Person>>(0);
        b.AddAttribute(1, "Property", property);
        foreach (var (name, value) in more)
            b.AddAttribute(2, name, value);
        b.CloseComponent();
    };

    private static RenderFragment Columns(params RenderFragment[] columns) => b =>
    {
        foreach (var column in columns)
            b.AddContent(0, column);
    };

    /// <summary>
    /// The default no-op callback keeps SelectedItemsChanged non-null when a test does not listen.
    /// </summary>
    private IRenderedComponent<EvnobexGrid<Person>> RenderGrid(List<Person> items, RenderFragment columns,
        EvnobexGridSelectionMode mode = EvnobexGridSelectionMode.None, Action<List<Person>>? changed = null) =>
        Render<EvnobexGrid<Person>>(p => p
            .Add(g => g.Items, items)
            .Add(g => g.ColumnGrid, columns)
            .Add(g => g.SelectionMode, mode)
            .Add(g => g.SelectedItemsChanged, changed ?? (_ => { })));

    private static string FirstColumn(IRenderedComponent<EvnobexGrid<Person>> cut) =>
        string.Join(",", cut.FindAll("tbody tr td:first-child").Select(td => td.TextContent.Trim()));

    // ===== Grid =====

    [Fact]
    public void Grid_demo_sorts_by_header_clicks_and_shows_the_selected_rows()
    {
        var cut = Render<GridDemo>();
        string Names() => string.Join(",", cut.FindAll("tbody tr td:first-child").Select(td => td.TextContent.Trim()));

        // The first header click sorts ascending; the second sorts descending and marks the header
        // with ▼.
        Assert.Equal("Mira,Anton,Lea,Jonas", Names());
        cut.FindAll("th")[0].Click();
        Assert.Equal("Anton,Jonas,Lea,Mira", Names());
        cut.FindAll("th")[0].Click();
        Assert.Equal("Mira,Lea,Jonas,Anton", Names());
        Assert.Contains("▼", cut.FindAll("th")[0].TextContent);

        // Rows 0 and 2 of the descending order are Mira and Jonas, so selection follows the
        // displayed order.
        cut.FindAll("tbody tr")[0].Click();
        cut.FindAll("tbody tr")[2].Click();
        Assert.Equal("Mira, Jonas", cut.Find(".grid-demo-selected").TextContent);
        Assert.Equal(2, cut.FindAll("tr.evnobex-grid-row-selected").Count);
    }

    [Fact]
    public void Grid_sorts_only_named_sortable_columns_and_a_removed_column_disappears()
    {
        var showAge = true;
        // The third fragment reads showAge at render time, so calling Cols again after flipping it
        // drops the Age column.
        RenderFragment Cols() => Columns(
            Column(x => x.Name, ("Sortable", false)),
            Column(x => x.Age + 1, ("Title", "Next age")),
            b => { if (showAge) b.AddContent(0, Column(x => x.Age)); });
        var cut = RenderGrid(People(), Cols());

        // Without a Title the header takes the property name, so the computed Age + 1 needs Title
        // for its text.
        Assert.Equal(["Name", "Next age", "Age"], cut.FindAll("th").Select(th => th.TextContent.Trim()));
        cut.FindAll("th")[0].Click();
        cut.FindAll("th")[1].Click();
        // Neither the name column, which has sorting turned off, nor the computed column sorts, so
        // the original order stays.
        Assert.Equal("Cleo,Abe,Bo", FirstColumn(cut));
        Assert.Single(cut.FindAll("th.evnobex-grid-sortable"));

        cut.FindAll("th")[2].Click();
        // Sorting by Age ascending gives Bo 20, Cleo 30, Abe 40.
        Assert.Equal("Bo,Cleo,Abe", FirstColumn(cut));

        showAge = false;
        cut.Render(p => p.Add(g => g.ColumnGrid, Cols()));
        Assert.Equal(2, cut.FindAll("th").Count);
        // Removing the sorted column also drops its sort, so the original order returns.
        Assert.Equal("Cleo,Abe,Bo", FirstColumn(cut));
    }

    [Fact]
    public void Grid_selection_follows_the_mode()
    {
        var people = People();
        var reported = new List<List<Person>>();

        // All three grids share one list of reports; its last entry is the selection after the
        // latest click.
        var none = RenderGrid(people, Column(x => x.Name), EvnobexGridSelectionMode.None, reported.Add);
        none.FindAll("tbody tr")[0].Click();
        Assert.Empty(reported);
        Assert.Empty(none.FindAll(".evnobex-grid-row-selected"));

        var single = RenderGrid(people, Column(x => x.Name), EvnobexGridSelectionMode.Single, reported.Add);
        single.FindAll("tbody tr")[0].Click();
        single.FindAll("tbody tr")[1].Click();
        // In single mode the second click replaces the first selection.
        Assert.Equal([people[1]], reported[^1]);

        reported.Clear();
        var multi = RenderGrid(people, Column(x => x.Name), EvnobexGridSelectionMode.Multi, reported.Add);
        multi.FindAll("tbody tr")[0].Click();
        multi.FindAll("tbody tr")[2].Click();
        Assert.Equal([people[0], people[2]], reported[^1]);
        // In multi mode, a second click on a selected row deselects it.
        multi.FindAll("tbody tr")[0].Click();
        Assert.Equal([people[2]], reported[^1]);
        Assert.Equal("Bo", multi.Find(".evnobex-grid-row-selected td").TextContent.Trim());
    }

    [Fact]
    public void Grid_cells_edit_with_a_typed_input_or_the_edit_template()
    {
        var people = People();
        RenderFragment<Person> template = p => b => b.AddMarkupContent(0, $"<input class=\"custom\" value=\"{p.Name}\" />");
        var cut = RenderGrid(people, Columns(
            Column(x => x.Name, ("EditTemplate", template)),
            Column(x => x.Salary!, ("Format", "N1")),
            Column(x => x.Joined),
            Column(x => x.Active),
            Column(x => x.Age, ("Editable", false)),
            Column(x => x.Name.Length)));
        var cells = () => cut.FindAll("tbody tr")[0].QuerySelectorAll("td");

        cells()[1].DoubleClick();
        // The number input shows the raw value 10.5, not the N1 display format.
        Assert.Equal(("number", "10.5"), (cut.Find("input.evnobex-grid-editor").GetAttribute("type"), cut.Find("input.evnobex-grid-editor").GetAttribute("value")));
        cut.Find("input.evnobex-grid-editor").Change("12.25");
        Assert.Equal(12.25m, people[0].Salary);
        // Format applies only to display; the expectation uses the current culture's N1 text.
        Assert.Equal(12.25m.ToString("N1"), cells()[1].TextContent.Trim());

        cells()[1].DoubleClick();
        // An empty number clears the nullable Salary to null.
        cut.Find("input.evnobex-grid-editor").Change("");
        Assert.Null(people[0].Salary);

        cells()[2].DoubleClick();
        // Dates are edited as yyyy-MM-dd in a date input.
        Assert.Equal("2020-05-01", cut.Find("input[type=date]").GetAttribute("value"));
        cut.Find("input[type=date]").Change("2022-12-31");
        Assert.Equal(new DateTime(2022, 12, 31), people[0].Joined);

        cells()[3].DoubleClick();
        cut.Find("input[type=checkbox]").Change(true);
        Assert.True(people[0].Active);

        // Age is marked not editable and Name.Length is a computed expression, so double-clicking
        // either cell opens no input.
        cells()[4].DoubleClick();
        cells()[5].DoubleClick();
        Assert.Empty(cut.FindAll("input"));

        cells()[0].DoubleClick();
        Assert.Equal("Cleo", cut.Find("input.custom").GetAttribute("value"));
        // Losing focus ends editing and removes the template's input.
        cut.Find(".evnobex-grid-editor").FocusOut();
        Assert.Empty(cut.FindAll("input"));
    }

    // ===== Carousel =====

    private static RenderFragment Slide(string text, params (string Name, object Value)[] more) => b =>
    {
        b.OpenComponent<EvnobexCarouselItem>(0);
        b.AddAttribute(1, "ChildContent", (RenderFragment)(c => c.AddContent(0, text)));
        foreach (var (name, value) in more)
            b.AddAttribute(2, name, value);
        b.CloseComponent();
    };

    /// <summary>
    /// Only slide A takes extra parameters, and slide C's Duration of 300 is used by the animation
    /// test.
    /// </summary>
    private static RenderFragment ThreeSlides(params (string Name, object Value)[] first) => b =>
    {
        b.AddContent(0, Slide("A", first));
        b.AddContent(1, Slide("B"));
        b.AddContent(2, Slide("C", ("Duration", 300)));
    };

    private static string Active(IRenderedComponent<EvnobexCarousel> cut) =>
        cut.Find(".evnobex-carousel-slide.active").TextContent.Trim();

    [Fact]
    public void Carousel_demo_moves_by_arrows_and_dots_and_shows_the_index()
    {
        var cut = Render<CarouselDemo>();
        Assert.Equal(3, cut.FindAll(".evnobex-carousel-dot").Count);

        cut.Find(".evnobex-carousel-arrow-next").Click();
        Assert.Equal("1", cut.Find(".carousel-demo-index").TextContent);
        Assert.Contains("Slide 2", cut.Find(".evnobex-carousel-slide.active").TextContent);

        cut.FindAll(".evnobex-carousel-dot")[2].Click();
        Assert.Equal("2", cut.Find(".carousel-demo-index").TextContent);
        Assert.Contains("active", cut.FindAll(".evnobex-carousel-dot")[2].ClassName);

        // The demo loops, so next from the last slide wraps to 0 and prev from 0 wraps to 2.
        cut.Find(".evnobex-carousel-arrow-next").Click();
        Assert.Equal("0", cut.Find(".carousel-demo-index").TextContent);
        cut.Find(".evnobex-carousel-arrow-prev").Click();
        Assert.Equal("2", cut.Find(".carousel-demo-index").TextContent);
    }

    [Fact]
    public void Carousel_autoplay_advances_pauses_on_hover_stops_at_the_end_without_loop_and_when_turned_off()
    {
        // A 40 ms interval without Loop runs quickly from A to C and then stops at the last slide.
        var cut = Render<EvnobexCarousel>(p => p
            .Add(c => c.ChildContent, ThreeSlides())
            .Add(c => c.AutoPlay, true)
            .Add(c => c.AutoPlayInterval, 40)
            .Add(c => c.Loop, false));

        cut.WaitForAssertion(() => Assert.Equal("C", Active(cut)), TimeSpan.FromSeconds(3));
        // Waiting several intervals longer shows that autoplay does not wrap without Loop.
        Thread.Sleep(200);
        Assert.Equal("C", Active(cut));
        Assert.True(cut.Find(".evnobex-carousel-arrow-next").HasAttribute("disabled"));

        // Hovered before Loop is turned on, so no tick can wrap to the first slide in between.
        cut.Find(".evnobex-carousel").MouseEnter();
        cut.Render(p => p.Add(c => c.Loop, true));
        Thread.Sleep(200);
        Assert.Equal("C", Active(cut));
        // Once the pointer leaves, autoplay resumes and, with Loop now on, wraps from C to A.
        cut.Find(".evnobex-carousel").MouseLeave();
        cut.WaitForAssertion(() => Assert.Equal("A", Active(cut)), TimeSpan.FromSeconds(3));

        cut.Render(p => p.Add(c => c.AutoPlay, false));
        // A short pause lets any tick already under way finish before the shown slide is recorded.
        Thread.Sleep(100);
        var shown = Active(cut);
        Thread.Sleep(200);
        Assert.Equal(shown, Active(cut));
    }

    [Fact]
    public void Carousel_without_loop_stays_at_the_ends_and_follows_only_a_new_SelectedIndex_from_the_parent()
    {
        var reported = new List<int>();
        var cut = Render<EvnobexCarousel>(p => p
            .Add(c => c.ChildContent, ThreeSlides())
            .Add(c => c.Loop, false)
            .Add(c => c.SelectedIndexChanged, reported.Add));

        Assert.True(cut.Find(".evnobex-carousel-arrow-prev").HasAttribute("disabled"));
        Assert.Equal("A", Active(cut));

        // A parameter change moves the carousel but is not echoed back through
        // SelectedIndexChanged.
        cut.Render(p => p.Add(c => c.SelectedIndex, 2));
        Assert.Equal("C", Active(cut));
        Assert.Empty(reported);
        Assert.True(cut.Find(".evnobex-carousel-arrow-next").HasAttribute("disabled"));

        cut.Find(".evnobex-carousel-arrow-prev").Click();
        Assert.Equal([1], reported);
        // The parent's SelectedIndex is still 2, the same as before, so the re-render leaves the
        // user's move to B in place.
        cut.Render(p => p.Add(c => c.SelectedIndex, 2));
        Assert.Equal("B", Active(cut));
    }

    [Fact]
    public void Carousel_slides_animate_with_their_own_effects_or_along_the_direction_of_travel()
    {
        var cut = Render<EvnobexCarousel>(p => p
            .Add(c => c.TransitionSpeed, 0.5)
            .Add(c => c.ChildContent, ThreeSlides(
                ("OnEnterEffects", new List<EvnobexEffect> { EvnobexEffect.Rain }),
                ("OnExitEffects", new List<EvnobexEffect> { EvnobexEffect.ZoomOut }),
                ("TransitionSpeed", 0.2))));
        string Style(string text) => cut.FindAll(".evnobex-carousel-slide").Single(s => s.TextContent.Trim() == text).GetAttribute("style") ?? "";

        Assert.Equal("", Style("A"));

        cut.Find(".evnobex-carousel-arrow-next").Click();
        // B enters from the right at the carousel's 0.5 s, while A leaves with its own exit effect
        // at its own 0.2 s.
        Assert.Equal("animation: evnobex-carousel-in-slideinright 0.5s ease both;", Style("B"));
        Assert.Equal("animation: evnobex-carousel-out-zoomout 0.2s ease both;", Style("A"));

        cut.Find(".evnobex-carousel-arrow-prev").Click();
        // Moving back, A enters with the fade animation at its own 0.2 s, and B leaves to the
        // right at 0.5 s.
        Assert.Equal("animation: evnobex-carousel-in-fade 0.2s ease both;", Style("A"));
        Assert.Equal("animation: evnobex-carousel-out-slideoutright 0.5s ease both;", Style("B"));

        cut.FindAll(".evnobex-carousel-dot")[2].Click();
        // C's Duration of 300 ms appears as 0.3 s. B took no part in the jump from A to C, so it
        // has no style.
        Assert.Equal("animation: evnobex-carousel-in-slideinright 0.3s ease both;", Style("C"));
        Assert.Equal("animation: evnobex-carousel-out-zoomout 0.2s ease both;", Style("A"));
        Assert.Equal("", Style("B"));
    }

    // ===== Filter columns =====

    [Fact]
    public void Filter_column_display_value_follows_the_data_type()
    {
        var de = CultureInfo.GetCultureInfo("de-DE");
        EvnobexFilterColumn Col(EvnobexFilterDataType type, object? value, int? decimals = null) =>
            new() { DataType = type, FilterValue = value, Culture = de, Decimals = decimals };

        Assert.Equal("Ann", Col(EvnobexFilterDataType.String, "Ann").GetDisplayValue());
        Assert.Equal("Red", Col(EvnobexFilterDataType.Dropdown, "Red").GetDisplayValue());
        // Integer formatting rounds 1234.5 up to 1235 and writes it with the German thousands dot.
        Assert.Equal("1.235", Col(EvnobexFilterDataType.Integer, 1234.5m).GetDisplayValue());
        // Decimal defaults to two places; setting Decimals to 3 gives three.
        Assert.Equal("1.234,50", Col(EvnobexFilterDataType.Decimal, 1234.5m).GetDisplayValue());
        Assert.Equal("1.234,500", Col(EvnobexFilterDataType.Decimal, 1234.5m, 3).GetDisplayValue());
        Assert.Equal("24.12.2024", Col(EvnobexFilterDataType.Date, new DateTime(2024, 12, 24)).GetDisplayValue());
        // A range with only a start shows the start, the dash and an empty end.
        Assert.Equal("01.02.2024 – ", Col(EvnobexFilterDataType.DateRange,
            new EvnobexFilterDateRange { StartDate = new DateTime(2024, 2, 1) }).GetDisplayValue());
        Assert.Equal("", Col(EvnobexFilterDataType.DateRange, null).GetDisplayValue());
        Assert.Equal("True", Col(EvnobexFilterDataType.Boolean, true).GetDisplayValue());
        Assert.Equal("a, b", Col(EvnobexFilterDataType.MultiSelect, new List<string> { "a", "b" }).GetDisplayValue());
    }

    [Fact]
    public void Filter_column_has_a_value_only_when_its_typed_slot_holds_one_and_clear_resets_it()
    {
        // Only the slot for the data type counts: an empty StringValue means no value, even though
        // NumericValue holds 5.
        var text = new EvnobexFilterColumn { DataType = EvnobexFilterDataType.String, StringValue = "", NumericValue = 5 };
        Assert.False(text.HasValue());
        var range = new EvnobexFilterColumn { DataType = EvnobexFilterDataType.DateRange, DateRangeValue = new() };
        Assert.False(range.HasValue());
        range.DateRangeValue.EndDate = DateTime.Today;
        // One end of a range is enough to count as a value.
        Assert.True(range.HasValue());
        var multi = new EvnobexFilterColumn { DataType = EvnobexFilterDataType.MultiSelect, MultiSelectValue = [] };
        Assert.False(multi.HasValue());
        // false is a real Boolean value, so HasValue is true.
        var flag = new EvnobexFilterColumn { DataType = EvnobexFilterDataType.Boolean, BooleanValue = false, IsActive = true, IsApplied = true };
        Assert.True(flag.HasValue());

        flag.Clear();
        // Clear resets the value and both flags.
        Assert.Equal((false, false, false), (flag.HasValue(), flag.IsActive, flag.IsApplied));
    }

    [Fact]
    public void Filter_column_FilterValue_reads_and_writes_the_slot_of_its_data_type()
    {
        var range = new EvnobexFilterDateRange { StartDate = DateTime.Today };
        var column = new EvnobexFilterColumn { DataType = EvnobexFilterDataType.DateRange, StringValue = "kept" };
        // The setter stores the given object itself in the DateRange slot.
        column.FilterValue = range;
        Assert.Same(range, column.DateRangeValue);
        Assert.Same(range, column.FilterValue);

        column.DataType = EvnobexFilterDataType.Decimal;
        column.FilterValue = 2.5m;
        Assert.Equal(2.5m, column.NumericValue);
        // A string that is not a number leaves NumericValue null, and the other slots keep their
        // values.
        column.FilterValue = "not a number";
        Assert.Null(column.NumericValue);
        Assert.Equal("kept", column.StringValue);
        Assert.Same(range, column.DateRangeValue);
    }
}
