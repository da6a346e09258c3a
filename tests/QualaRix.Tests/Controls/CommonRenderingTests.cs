/*
 * Component tests for the responsive layout, summonable panel, floating action menu,
 * render-information and feedback components, progress circle, loader and icon. Each component is
 * rendered with bUnit and checked by its markup, its callbacks and the JS interop calls it makes.
 * JS interop runs in loose mode, and a test sets up a module by its import path only where an
 * answer matters. RenderLayout keeps the responsive module's handle in a field, so a test can
 * later verify what the layout invoked on it. Viewport changes are driven by calling the layout's
 * width callback inside InvokeAsync, in place of the browser's notification.
 */
using Bunit;
using Evnobex.Components.Common;
using Evnobex.Components.Controls;
using Evnobex.Components.Rendering;
using Evnobex.Entities;
using Evnobex.Services;
using Evnobex.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;

namespace QualaRix.Tests.Controls;

public class CommonRenderingTests : BunitContext
{
    /// <summary>
    /// Import paths the components load their JS modules from. SetupModule matches on this exact
    /// string, so a path that differs from the component's import leaves its calls on loose-mode
    /// defaults.
    /// </summary>
    private const string ResponsiveModule = "./_content/QualaRix/js/evnobexResponsive.js";
    private const string LoaderModule = "./_content/QualaRix/js/evnobexLoader.js";
    private const string IconModule = "./_content/QualaRix/js/evnobexIcon.js";
    private const string ServiceModule = "./_content/QualaRix/js/evnobexJavascriptService.js";

    public CommonRenderingTests()
    {
        // In loose mode, calls that no test has set up still succeed and return default results.
        // Each test therefore only sets up the invocations whose answers it checks.
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    /// <summary>
    /// Set by RenderLayout. It is null until a layout has been rendered, which is why the tests
    /// read it with the null-forgiving operator.
    /// </summary>
    private BunitJSInterop? _responsiveModule;

    /// <summary>
    /// The module reports widthPx as the starting viewport width before rendering, so the layout's
    /// first device class comes from that number.
    /// </summary>
    private IRenderedComponent<EvnobexResponsiveLayout> RenderLayout(int widthPx, Action<ComponentParameterCollectionBuilder<EvnobexResponsiveLayout>> parameters)
    {
        _responsiveModule = JSInterop.SetupModule(ResponsiveModule);
        _responsiveModule.Setup<int>("getViewportWidth").SetResult(widthPx);
        return Render(parameters);
    }

    // ── Responsive layout, summonable panel, floating action menu ─────────────────────────────

    [Fact]
    public async Task Responsive_layout_turns_the_summonable_panel_into_sheet_drawer_or_inline_panel_by_width()
    {
        // At 400 px the panel shows as an open bottom sheet. WaitForAssertion retries until a
        // render after the getViewportWidth answer shows it.
        var cut = RenderLayout(400, p => p.AddChildContent<EvnobexSummonablePanel>(pp => pp.Add(x => x.Title, "Panel")));

        cut.WaitForAssertion(() => cut.Find(".evnobex-sp-sheet.evnobex-sp-open"));
        // The layout subscribes through the module, and the test pins the third subscribe argument
        // at 150.
        var subscribe = _responsiveModule!.VerifyInvoke("subscribe");
        Assert.Equal(150, subscribe.Arguments[2]);

        // OnViewportWidthChanged is what the subscription calls back. Running it on the renderer's
        // dispatcher with 800 turns the panel into the drawer form.
        await cut.InvokeAsync(() => cut.Instance.OnViewportWidthChanged(800));
        cut.Find(".evnobex-sp-drawer.evnobex-sp-open");

        // At 1300 px the panel is inline: the desktop element carries no hidden attribute and no
        // overlay is rendered at all.
        await cut.InvokeAsync(() => cut.Instance.OnViewportWidthChanged(1300));
        Assert.Null(cut.Find(".evnobex-sp-desktop").GetAttribute("hidden"));
        Assert.Empty(cut.FindAll(".evnobex-sp-overlay"));
    }

    [Fact]
    public async Task Breakpoints_are_inclusive_and_an_override_wins_until_it_is_cleared()
    {
        var changes = new List<EvnobexDeviceClass>();
        var cut = RenderLayout(1300, p => p
            .Add(x => x.OnDeviceClassChanged, c => changes.Add(c))
            .AddChildContent<EvnobexSummonablePanel>());

        // Trace from a 1300 start. 480 gives Mobile, 481 gives Tablet, 1024 stays Tablet so
        // nothing is reported, and 1025 gives Desktop. The three entries show that 480 and 1024
        // belong to the lower class, that only real class changes are raised, and that the
        // starting Desktop class is not reported.
        foreach (var width in new[] { 480, 481, 1024, 1025 })
            await cut.InvokeAsync(() => cut.Instance.OnViewportWidthChanged(width));
        Assert.Equal([EvnobexDeviceClass.Mobile, EvnobexDeviceClass.Tablet, EvnobexDeviceClass.Desktop], changes);

        // With Override set to Mobile, a later width of 800, which would be Tablet, still renders
        // the sheet.
        cut.Render(p => p.Add(x => x.Override, EvnobexDeviceClass.Mobile));
        await cut.InvokeAsync(() => cut.Instance.OnViewportWidthChanged(800));
        cut.Find(".evnobex-sp-sheet");

        // Once Override is cleared, the last measured width of 800 applies again and gives the
        // drawer.
        cut.Render(p => p.Add(x => x.Override, (EvnobexDeviceClass?)null));
        cut.Find(".evnobex-sp-drawer");
    }

    [Fact]
    public void Summonable_panel_closes_on_backdrop_Escape_and_X_and_reports_it()
    {
        var reported = new List<bool>();
        // ForcedDeviceClass sets Tablet directly, so no layout or viewport width is involved and
        // the panel renders its drawer with a backdrop.
        var cut = Render<EvnobexSummonablePanel>(p => p
            .Add(x => x.ForcedDeviceClass, EvnobexDeviceClass.Tablet)
            .Add(x => x.IsOpen, true)
            .Add(x => x.IsOpenChanged, v => reported.Add(v)));

        // A backdrop click closes the panel and removes the backdrop from the markup.
        cut.Find(".evnobex-sp-backdrop").Click();
        Assert.Empty(cut.FindAll(".evnobex-sp-backdrop"));
        Assert.Empty(cut.FindAll(".evnobex-sp-open"));

        // The close only reports through IsOpenChanged, so IsOpen is set back to true as a
        // parameter before each next close path.
        cut.Render(p => p.Add(x => x.IsOpen, true));
        // Only Escape closes the panel: an Enter keydown on the overlay leaves it open.
        cut.Find(".evnobex-sp-overlay").KeyDown(new KeyboardEventArgs { Key = "Enter" });
        cut.Find(".evnobex-sp-open");
        cut.Find(".evnobex-sp-overlay").KeyDown(new KeyboardEventArgs { Key = "Escape" });
        Assert.Empty(cut.FindAll(".evnobex-sp-open"));

        cut.Render(p => p.Add(x => x.IsOpen, true));
        cut.Find(".evnobex-sp-close-btn").Click();
        Assert.Empty(cut.FindAll(".evnobex-sp-open"));

        // Each of the three closes reports false once, and reopening through the parameter reports
        // nothing.
        Assert.Equal([false, false, false], reported);
    }

    [Fact]
    public void Floating_action_menu_opens_on_a_desktop_width()
    {
        // Inside a 1300 px layout the menu receives Desktop as its device class and opens as a
        // popup.
        var cut = RenderLayout(1300, p => p.AddChildContent<EvnobexFloatingActionMenu>(pp => pp
            .Add(x => x.Label, "Actions")
            .AddChildContent("<button class=\"item\">Edit</button>")));

        // The menu's button only exists once the layout has a device class, so the click is
        // retried until the button is rendered.
        cut.WaitForAssertion(() => cut.Find(".evnobex-fam-fab").Click());
        // aria-expanded becomes true, and the child content appears inside the open popup form.
        Assert.Equal("true", cut.Find(".evnobex-fam-fab").GetAttribute("aria-expanded"));
        cut.Find(".evnobex-fam-popover--popup.evnobex-fam-popover--open .item");
    }

    [Fact]
    public void Floating_action_menu_needs_a_device_class_and_closes_on_Escape_and_backdrop()
    {
        // Without any device class the menu renders no button at all.
        var alone = Render<EvnobexFloatingActionMenu>();
        Assert.Empty(alone.FindAll(".evnobex-fam-fab"));

        // A cascading value named EvnobexDeviceClass is enough, with no layout around the menu.
        // Mobile gives the sheet form.
        var cut = Render<CascadingValue<EvnobexDeviceClass>>(p => p
            .Add(x => x.Name, "EvnobexDeviceClass")
            .Add(x => x.Value, EvnobexDeviceClass.Mobile)
            .AddChildContent<EvnobexFloatingActionMenu>());

        cut.Find(".evnobex-fam-fab").Click();
        cut.Find(".evnobex-fam-popover--sheet.evnobex-fam-popover--open");
        // Escape pressed on the button itself closes the menu.
        cut.Find(".evnobex-fam-fab").KeyDown(new KeyboardEventArgs { Key = "Escape" });
        Assert.Empty(cut.FindAll(".evnobex-fam-popover--open"));

        cut.Find(".evnobex-fam-fab").Click();
        // A backdrop click closes the menu too, and the backdrop is removed with it.
        cut.Find(".evnobex-fam-backdrop").Click();
        Assert.Empty(cut.FindAll(".evnobex-fam-popover--open"));
        Assert.Empty(cut.FindAll(".evnobex-fam-backdrop"));
    }

    // ── Rendering information and feedback ─────────────────────────────────────────────────────

    private EvnobexJavascriptService AddJavascriptService()
    {
        // Registered as an instance: the container would otherwise dispose it synchronously, which it refuses.
        var service = new EvnobexJavascriptService(JSInterop.JSRuntime);
        // Components resolve IJavascriptService from this container. The test keeps the same
        // instance so it can push notifications into them.
        Services.AddSingleton<IJavascriptService>(service);
        return service;
    }

    [Fact]
    public async Task Browser_window_size_reports_the_first_size_and_each_resize()
    {
        var service = AddJavascriptService();
        // The first size comes from the module's getBrowserDimensions. Later sizes arrive only
        // through NotifyWindowSizeChanged.
        JSInterop.SetupModule(ServiceModule).Setup<EvnobexSize>("getBrowserDimensions").SetResult(new EvnobexSize(1280, 720));
        var sizes = new List<EvnobexSize>();

        var cut = Render<EvnobexBrowserWindowSize>(p => p
            .Add(x => x.OnWindowSizeChanged, s => sizes.Add(s))
            .Add(x => x.Debug, true));
        // The first size is reported only after the component has queried the module, hence the
        // wait.
        cut.WaitForAssertion(() => Assert.Equal([new EvnobexSize(1280, 720)], sizes));

        // This plays the browser's resize callback. It runs on the dispatcher because it leads to
        // a re-render.
        await cut.InvokeAsync(() => service.NotifyWindowSizeChanged(800, 600));

        cut.WaitForAssertion(() => Assert.Equal(new EvnobexSize(800, 600), sizes[^1]));
        // With Debug on, the first grid line shows the latest size as width x height.
        Assert.Contains("800 x 600", cut.FindAll(".evnobex-grid-line")[0].TextContent);
    }

    [Fact]
    public async Task Element_render_information_reports_only_real_changes_of_size_position_and_visibility()
    {
        var service = AddJavascriptService();
        var module = JSInterop.SetupModule(ServiceModule);
        // The predicate _ => true matches these calls whatever element reference they pass.
        // Together the answers give the baseline size, position and on-screen state.
        module.Setup<EvnobexSize>("getElementDimensions", _ => true).SetResult(new EvnobexSize(200, 50));
        module.Setup<EvnobexPosition>("getElementTopLeftPosition", _ => true).SetResult(new EvnobexPosition(10, 20));
        module.Setup<bool>("isElementOffScreen", _ => true).SetResult(false);
        var sizes = new List<EvnobexSize>();
        var positions = new List<EvnobexPosition>();
        var offScreen = new List<bool>();

        var cut = Render<EvnobexElementRenderInformation>(p => p
            .Add(x => x.OnElementSizeChanged, s => sizes.Add(s))
            .Add(x => x.OnElementPositionChanged, q => positions.Add(q))
            .Add(x => x.OnElementOffscreenDetectionChanged, o => offScreen.Add(o))
            .AddChildContent("<div>observed</div>"));
        // Waiting for the listener setup ensures the component has taken its baseline before any
        // notification arrives.
        cut.WaitForAssertion(() => module.VerifyInvoke("initElementPositionChangedListener"));

        // These notifications equal the baseline, 200 x 50 at 10,20, so they raise no events.
        await cut.InvokeAsync(() => service.NotifyElementSizeChanged(200, 50));
        await cut.InvokeAsync(() => service.NotifyElementPositionChanged(10, 20));
        Assert.Empty(sizes);
        Assert.Empty(positions);

        // From here the module answers that the element is off screen.
        module.Setup<bool>("isElementOffScreen", _ => true).SetResult(true);
        await cut.InvokeAsync(() => service.NotifyElementSizeChanged(300, 50));
        await cut.InvokeAsync(() => service.NotifyElementPositionChanged(10, -400));

        // A width change to 300 and a move to y = -400 each raise exactly one event. The
        // off-screen flip to true is also reported once.
        cut.WaitForAssertion(() => Assert.Equal([new EvnobexPosition(10, -400)], positions));
        Assert.Equal([new EvnobexSize(300, 50)], sizes);
        Assert.Equal([true], offScreen);
    }

    [Fact]
    public void Blazor_render_information_shows_the_render_mode()
    {
        // SetRendererInfo supplies the renderer name and interactivity flag that the output
        // prints.
        SetRendererInfo(new RendererInfo("Server", true));

        var compact = Render<EvnobexBlazorRenderInformation>(p => p
            .Add(x => x.Mode, RenderInfoMode.Compact)
            .SetAssignedRenderMode(RenderMode.InteractiveServer));

        // Compact mode puts the name, the interactivity flag and the assigned render mode's type
        // name in its tooltip.
        var tooltip = compact.Find(".evnobex-render-info-tooltip").TextContent;
        Assert.Contains("Name: Server", tooltip);
        Assert.Contains("Interactive: True", tooltip);
        Assert.Contains("Mode: InteractiveServerRenderMode", tooltip);
    }

    [Fact]
    public void Detailed_render_information_shows_the_full_mode_or_Null_and_nothing_when_disabled()
    {
        SetRendererInfo(new RendererInfo("Server", true));

        var assigned = Render<EvnobexBlazorRenderInformation>(p => p
            .Add(x => x.Mode, RenderInfoMode.Detailed)
            .SetAssignedRenderMode(RenderMode.InteractiveServer));
        // Detailed mode prints the full type name of the assigned render mode.
        Assert.Contains("Current: Microsoft.AspNetCore.Components.Web.InteractiveServerRenderMode", assigned.Markup);

        var none = Render<EvnobexBlazorRenderInformation>(p => p.Add(x => x.Mode, RenderInfoMode.Detailed));
        // With no assigned render mode it prints Null.
        Assert.Contains("Current: Null", none.Markup);

        var disabled = Render<EvnobexBlazorRenderInformation>(p => p.Add(x => x.Enabled, false));
        // With Enabled false, neither the detailed card nor the compact form is rendered.
        Assert.Empty(disabled.FindAll(".card, .evnobex-render-info-compact"));
    }

    [Fact]
    public void Feedback_component_lists_the_cascaded_values_newest_first_and_keeps_the_newest_MaxItems()
    {
        // Seven pushes, K1 to K7. With MaxItems 5, the two oldest, K1 and K2, are left out of the
        // view.
        var stack = new EvnobexStack<EvnobexDebugInfo>();
        for (var i = 1; i <= 7; i++)
            stack.Push(new EvnobexDebugInfo($"K{i}", $"V{i}"));

        // The component picks the stack up as a cascading value named FeedbackData, not as a
        // parameter.
        var cut = Render<CascadingValue<EvnobexStack<EvnobexDebugInfo>>>(p => p
            .Add(x => x.Name, "FeedbackData")
            .Add(x => x.Value, stack)
            .AddChildContent<EvnobexFeedbackComponent>(f => f.Add(x => x.Enabled, true).Add(x => x.MaxItems, 5)));

        cut.WaitForAssertion(() => Assert.Equal(5, cut.FindAll(".evnobex-grid-line").Count));
        // Runs of whitespace inside each line are collapsed to single spaces, so the markup's
        // layout does not affect the comparison.
        var lines = cut.FindAll(".evnobex-grid-line").Select(l => string.Join(" ", l.TextContent.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries))).ToList();
        Assert.Equal(["K7: V7", "K6: V6", "K5: V5", "K4: V4", "K3: V3"], lines);
    }

    // ── Progress circle, loader, icons ──────────────────────────────────────────────────────────

    [Fact]
    public void Progress_circle_label_shows_the_percentage_of_the_range()
    {
        // With Min left at its default, 150 of a Max of 200 renders as 75%, so the default minimum
        // acts as 0 here.
        var cut = Render<EvnobexProgressCircle>(p => p.Add(x => x.Value, 150).Add(x => x.Max, 200).Add(x => x.HelpText, "Uploaded"));

        Assert.Equal("75%", cut.Find(".evnobex-progress-circle-label").TextContent);
        Assert.Equal("Uploaded", cut.Find(".evnobex-progress-circle-help-text").TextContent);
    }

    /// <summary>
    /// The cases: 250 clamps to 100% and -5 clamps to 0%. An empty range, Min = Max = 10, shows 0%.
    /// 15 on 10..30 is (15 - 10) / (30 - 10) = 25%. The format 0.0 keeps one decimal in 37.5%.
    /// </summary>
    [Theory]
    [InlineData(250, 0, 100, "0", "100%")]
    [InlineData(-5, 0, 100, "0", "0%")]
    [InlineData(5, 10, 10, "0", "0%")]
    [InlineData(37.5, 0, 100, "0.0", "37.5%")]
    [InlineData(15, 10, 30, "0", "25%")]
    public void Progress_circle_label_clamps_the_value_and_formats_the_percentage(double value, double min, double max, string format, string label)
    {
        var cut = Render<EvnobexProgressCircle>(p => p
            .Add(x => x.Value, value).Add(x => x.Min, min).Add(x => x.Max, max).Add(x => x.ValueFormat, format));

        Assert.Equal(label, cut.Find(".evnobex-progress-circle-label").TextContent);
    }

    [Fact]
    public void Loader_is_shown_while_loading_and_reports_its_end_once()
    {
        // With no WebGL the loader draws markup shapes, and BouncingDots draws three dots.
        JSInterop.SetupModule(LoaderModule).Setup<bool>("checkWebGLSupport").SetResult(false);
        var ended = 0;

        var cut = Render<EvnobexLoader>(p => p
            .Add(x => x.IsLoading, true)
            .Add(x => x.Shape, EvnobexLoaderShape.BouncingDots)
            .Add(x => x.OnLoaderEnded, () => ended++));
        Assert.Equal(3, cut.FindAll(".evnobex-loader-container .evnobex-loader-bounce-dot").Count);

        // Two renders with IsLoading false: the first hides the loader and raises OnLoaderEnded,
        // the second raises nothing more.
        cut.Render(p => p.Add(x => x.IsLoading, false));
        cut.Render(p => p.Add(x => x.IsLoading, false));

        Assert.Empty(cut.FindAll(".evnobex-loader-container"));
        Assert.Equal(1, ended);
    }

    [Fact]
    public void Loader_draws_on_a_canvas_where_WebGL_exists_and_passes_shape_colour_and_size_changes()
    {
        // This context reports WebGL, while the nested context below reports none.
        var module = JSInterop.SetupModule(LoaderModule);
        module.Setup<bool>("checkWebGLSupport").SetResult(true);
        // Another user's browser, without WebGL, does not decide for this one.
        using (var other = new BunitContext())
        {
            // The nested context has its own JS runtime, which answers false and gets the spinner.
            // The canvas rendered afterwards in this context shows that answer was not carried
            // over.
            other.JSInterop.SetupModule(LoaderModule).Setup<bool>("checkWebGLSupport").SetResult(false);
            Assert.NotEmpty(other.Render<EvnobexLoader>().FindAll(".evnobex-loader-spinner"));
        }

        var cut = Render<EvnobexLoader>(p => p
            .Add(x => x.Shape, EvnobexLoaderShape.DnaHelix)
            .Add(x => x.Color, "#ff0000"));

        // init is invoked after rendering, so the test waits for it.
        cut.WaitForAssertion(() => module.VerifyInvoke("init"));
        var canvas = cut.Find("canvas.evnobex-loader-canvas");
        // The canvas is 256 wide while init receives 128 as its fourth argument; the test pins
        // both values for the default size.
        Assert.Equal("256", canvas.GetAttribute("width"));
        // init receives the canvas id, the shape name as text, the colour and a size.
        Assert.Equal([canvas.Id, "DnaHelix", "#ff0000", 128], module.VerifyInvoke("init").Arguments);

        cut.Render(p => p.Add(x => x.Shape, EvnobexLoaderShape.BreathingCube));
        // A shape change calls update with the id, the new shape and the colour, rather than
        // calling init again.
        Assert.Equal([canvas.Id, "BreathingCube", "#ff0000"], module.VerifyInvoke("update").Arguments);

        cut.Render(p => p.Add(x => x.Size, 500));
        // Setting Size to 500 calls resize with 300, not 500.
        Assert.Equal([canvas.Id, 300], module.VerifyInvoke("resize").Arguments);
    }

    [Fact]
    public void A_page_loader_first_rendered_hidden_is_drawn_once_it_starts_loading()
    {
        var module = JSInterop.SetupModule(LoaderModule);
        module.Setup<bool>("checkWebGLSupport").SetResult(true);
        // The inline loader's init is recorded first, so the init invocation list already holds an
        // entry before the page loader's.
        var inline = Render<EvnobexLoader>();
        inline.WaitForAssertion(() => module.VerifyInvoke("init"));

        var page = Render<EvnobexLoader>(p => p
            .Add(x => x.AnimationType, EvnobexLoaderAnimationType.Page)
            .Add(x => x.IsLoading, false));
        // The page loader starts hidden. Switching IsLoading to true renders its overlay canvas,
        // and init must follow for that canvas.
        page.Render(p => p.Add(x => x.IsLoading, true));

        var canvas = page.Find(".evnobex-loader-overlay canvas");
        // Invocations are matched by canvas id because the inline loader's init sits in the same
        // list.
        page.WaitForAssertion(() => Assert.Contains(module.Invocations["init"], i => Equals(i.Arguments[0], canvas.Id)));
        // The page loader's init passes 192 as its size argument.
        Assert.Equal(192, module.Invocations["init"].Last().Arguments[3]);
    }

    [Fact]
    public void Icon_renders_a_constant_loads_its_library_and_raises_clicks()
    {
        var module = JSInterop.SetupModule(IconModule);
        var clicks = 0;

        // The Bootstrap.House constant carries the class string that ends up on the i element.
        var cut = Render<EvnobexIcon>(p => p
            .Add(x => x.Icon, EvnobexIcons.Bootstrap.House)
            .Add(x => x.Size, 24)
            .Add(x => x.OnClick, () => clicks++));

        var icon = cut.Find("i.evnobex-icon.bi.bi-house");
        // Size 24 is written as an inline font size in pixels.
        Assert.Equal("font-size: 24px;", icon.GetAttribute("style"));
        // The first argument is the icon's class string. The third is the Font Awesome CSS path,
        // as the next test shows, and is empty here.
        Assert.Equal(["bi bi-house", "", ""], module.VerifyInvoke("checkIconLibrary").Arguments);
        icon.Click();
        Assert.Equal(1, clicks);
    }

    [Fact]
    public void Icon_checks_the_library_again_only_when_the_icon_library_changes()
    {
        var module = JSInterop.SetupModule(IconModule);
        // Trace: Gear checks once. Trash stays on Bootstrap, so there is no check.
        // FontAwesome.Gear switches library and checks again with its class and CSS path. Github
        // stays on Font Awesome, so there is no check. That makes two checks.
        var cut = Render<EvnobexIcon>(p => p.Add(x => x.Icon, EvnobexIcons.Bootstrap.Gear));

        cut.Render(p => p.Add(x => x.Icon, EvnobexIcons.Bootstrap.Trash));
        cut.Render(p => p.Add(x => x.Icon, EvnobexIcons.FontAwesome.Gear).Add(x => x.FontAwesomeCssPath, "css/fa.css"));
        cut.Render(p => p.Add(x => x.Icon, EvnobexIcons.FontAwesome.Github));

        var checks = module.Invocations["checkIconLibrary"];
        Assert.Equal(2, checks.Count);
        Assert.Equal(["fa-solid fa-gear", "", "css/fa.css"], checks[1].Arguments);
    }
}
