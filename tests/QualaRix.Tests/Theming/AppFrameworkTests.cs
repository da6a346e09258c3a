/*
 * Drives the app shell component through bUnit, both inside the example page and rendered alone,
 * by feeding it viewport widths and checking the data-layout attribute it writes on its root
 * element. The constructor sets up a loose JS runtime and the shell's JS module so that init and
 * dispose calls can be counted. The static helpers read the layout key, the texts of the active
 * menu items and a menu button found by its text. Resize reaches into the shell instance and calls
 * its resize handler on the renderer's dispatcher, so each width change has been applied before
 * the next assertions read the markup.
 */
using Bunit;
using Evnobex.Components.Common;
using Evnobex.Components.Tools;
using Evnobex.Services;
using Evnobex.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using QualaRix.Example.Components.Pages;

namespace QualaRix.Tests.Theming;

public class AppFrameworkTests : BunitContext
{
    /// <summary>
    /// Handle to the shell's module; the tests count init and dispose calls in its Invocations
    /// list.
    /// </summary>
    readonly BunitJSModuleInterop _module;

    public AppFrameworkTests()
    {
        // Loose mode answers any JS call that has no setup with a default value instead of failing
        // the render.
        JSInterop.Mode = JSRuntimeMode.Loose;
        _module = JSInterop.SetupModule("./_content/QualaRix/js/evnobexAppFramework.js");
        // The shell reaches JS through IJavascriptService, so the service is built on bUnit's
        // runtime and its calls are recorded by the test interop.
        Services.AddSingleton<IJavascriptService>(new EvnobexJavascriptService(JSInterop.JSRuntime));
    }

    /// <summary>
    /// The layout key joins the device family and the chosen arrangement with dashes, such as
    /// desktop-header-left; the cases further down pin each combination.
    /// </summary>
    static string Layout<T>(IRenderedComponent<T> cut) where T : IComponent => cut.Find(".evnobex-appfw").GetAttribute("data-layout")!;
    /// <summary>
    /// Returns the texts of the items marked active, in document order; more than one can be marked
    /// at once, as with Dashboard and This page.
    /// </summary>
    static string[] Active<T>(IRenderedComponent<T> cut) where T : IComponent =>
        cut.FindAll(".evnobex-appfw-menu .evnobex-appfw-menu-item-active > .evnobex-appfw-menu-item-btn .evnobex-appfw-menu-item-text").Select(e => e.TextContent).ToArray();
    /// <summary>
    /// Single throws when no button has this exact text or when more than one does, so the item
    /// texts in a test menu must be unique.
    /// </summary>
    static AngleSharp.Dom.IElement Item<T>(IRenderedComponent<T> cut, string text) where T : IComponent =>
        cut.FindAll(".evnobex-appfw-menu .evnobex-appfw-menu-item-btn").Single(b => b.QuerySelector(".evnobex-appfw-menu-item-text")!.TextContent == text);

    /// <summary>
    /// Only the width varies between calls; the height passed is always 600.
    /// </summary>
    static Task Resize<T>(IRenderedComponent<T> cut, int width) where T : class, IComponent
    {
        // Works both when the rendered root is the shell itself and when the shell sits inside a
        // page, where it is looked up in the component tree.
        var shell = cut.Instance as EvnobexAppFramework ?? cut.FindComponent<EvnobexAppFramework>().Instance;
        // InvokeAsync runs the handler on the renderer's dispatcher and waits for it, so the
        // re-render has happened when the returned task completes.
        return cut.InvokeAsync(() => shell.OnViewportResize(width, 600));
    }

    [Fact]
    public async Task Page_shell_follows_its_width_and_the_menu_tree_expands_collapses_and_marks_the_active_item()
    {
        // The page's own link is matched against the current address, so the address has to be set
        // before rendering.
        Services.GetRequiredService<NavigationManager>().NavigateTo("/app-framework");
        var cut = Render<EvnobexRoot>(p => p.AddChildContent<AppFrameworkPage>());

        // No resize has happened yet, so the width is unmeasured; the page's settings give the
        // header-with-left-menu desktop arrangement, and the page echoes the key it was told
        // about.
        Assert.Equal("desktop-header-left", Layout(cut));
        Assert.Equal("desktop-header-left", cut.Find(".appfw-demo-layout").TextContent);
        Assert.Equal(["Dashboard", "This page"], Active(cut)); // This page is active by its Href
        Assert.Equal("2", Item(cut, "Reports").QuerySelector(".evnobex-appfw-menu-item-badge")!.TextContent);
        // Exactly one init call has been made by this point.
        Assert.Single(_module.Invocations, i => i.Identifier == "init");

        // Clicking a leaf moves the first active mark from Dashboard to Traffic, while This page
        // keeps its address-based mark.
        Item(cut, "Traffic").Click();
        Assert.Equal(["Traffic", "This page"], Active(cut));
        Assert.Equal("Traffic", cut.Find(".appfw-demo-active").TextContent);

        // Reports starts expanded, so the first click collapses it and removes the submenu from
        // the markup rather than just hiding it.
        Item(cut, "Reports").Click();
        Assert.Empty(cut.FindAll(".evnobex-appfw-menu-sub"));
        Assert.Equal("false", Item(cut, "Reports").GetAttribute("aria-expanded"));
        // A second click expands it again, and its children render in their declared order.
        Item(cut, "Reports").Click();
        Assert.Equal(["Sales", "Traffic"], cut.FindAll(".evnobex-appfw-menu-sub .evnobex-appfw-menu-item-text").Select(e => e.TextContent));

        // 375 is below the mobile breakpoint, so the page's mobile setting gives the hamburger
        // arrangement.
        await Resize(cut, 375);
        Assert.Equal("mobile-hamburger", Layout(cut));
        // Whether the drawer is open shows only in data-drawer-open on the root.
        cut.Find(".evnobex-appfw-hamburger").Click();
        Assert.Equal("true", cut.Find(".evnobex-appfw").GetAttribute("data-drawer-open"));
        // The handler is called directly because the module's script does not run under bUnit.
        await cut.InvokeAsync(() => cut.FindComponent<EvnobexAppFramework>().Instance.OnRequestCloseDrawer()); // Escape, from the module
        Assert.Equal("false", cut.Find(".evnobex-appfw").GetAttribute("data-drawer-open"));

        // The page's tablet setting is switched to TopMenu and the width is then set to 900, a
        // tablet width, so the layout is computed again from the new setting.
        cut.Find(".appfw-demo-tablet .evnobex-dropdown-input").Click();
        cut.FindAll(".appfw-demo-tablet .evnobex-dropdown-item").Single(i => i.TextContent.Trim() == "TopMenu").Click();
        await Resize(cut, 900);
        Assert.Equal("desktop-header-top", cut.Find(".appfw-demo-layout").TextContent);
        // In this arrangement the top menu is rendered inside the header.
        Assert.NotEmpty(cut.FindAll(".evnobex-appfw-header-menu .evnobex-appfw-menu-top"));
    }

    /// <summary>
    /// Widths up to and including 768 are mobile, 769 to 1023 are tablet, and 1024 and above are
    /// desktop; 0 means not measured and falls back to desktop. A tablet LeftMenu is reported as
    /// desktop-header-left.
    /// </summary>
    [Theory]
    [InlineData(0, "desktop-top")]      // not measured yet
    [InlineData(768, "mobile-bottom")]
    [InlineData(769, "desktop-header-left")]
    [InlineData(1023, "desktop-header-left")]
    [InlineData(1024, "desktop-top")]
    public async Task Width_up_to_768_is_mobile_below_1024_tablet_otherwise_desktop(int width, string layout)
    {
        var cut = Render<EvnobexAppFramework>(p => p
            .Add(c => c.DesktopLayout, EvnobexAppFrameworkDesktopLayout.TopMenu)
            .Add(c => c.TabletLayout, EvnobexAppFrameworkTabletLayout.LeftMenu)
            .Add(c => c.MobileLayout, EvnobexAppFrameworkMobileLayout.BottomIcons));

        await Resize(cut, width);

        Assert.Equal(layout, Layout(cut));
    }

    [Fact]
    public async Task Own_breakpoints_and_a_forced_device_mode_replace_the_measurement()
    {
        // With breakpoints of 500 and 700, a width of 600 is tablet, so NoMenu gives mobile-none;
        // 700 is not below the tablet breakpoint, so the default desktop arrangement,
        // desktop-left, applies.
        var cut = Render<EvnobexAppFramework>(p => p
            .Add(c => c.MobileBreakpoint, 500).Add(c => c.TabletBreakpoint, 700)
            .Add(c => c.TabletLayout, EvnobexAppFrameworkTabletLayout.NoMenu));

        await Resize(cut, 600);
        Assert.Equal("mobile-none", Layout(cut));
        await Resize(cut, 700);
        Assert.Equal("desktop-left", Layout(cut));

        // DeviceMode Mobile overrides the last measured width of 700, and the default mobile
        // arrangement is the hamburger.
        cut.Render(p => p.Add(c => c.DeviceMode, EvnobexAppFrameworkDeviceMode.Mobile));
        Assert.Equal("mobile-hamburger", Layout(cut));
    }

    /// <summary>
    /// The layout int is cast into all three enums at once, and only the enum for the forced device
    /// matters. Tablet values map onto desktop or mobile keys, so tablet 2 becomes
    /// mobile-hamburger. Only desktop-left and desktop-top drop the header even though one is
    /// given. menuIn names the class of the element that directly wraps the menu content, or is
    /// null when no menu is rendered.
    /// </summary>
    [Theory]
    [InlineData(EvnobexAppFrameworkDeviceMode.Desktop, 0, "desktop-left", false, "evnobex-appfw-menu-area")]
    [InlineData(EvnobexAppFrameworkDeviceMode.Desktop, 1, "desktop-top", false, "evnobex-appfw-menu-area-top")]
    [InlineData(EvnobexAppFrameworkDeviceMode.Desktop, 2, "desktop-header-left", true, "evnobex-appfw-menu-area")]
    [InlineData(EvnobexAppFrameworkDeviceMode.Desktop, 3, "desktop-header-top", true, "evnobex-appfw-header-menu")]
    [InlineData(EvnobexAppFrameworkDeviceMode.Desktop, 4, "desktop-none", true, null)]
    [InlineData(EvnobexAppFrameworkDeviceMode.Tablet, 0, "desktop-header-left", true, "evnobex-appfw-menu-area")]
    [InlineData(EvnobexAppFrameworkDeviceMode.Tablet, 1, "desktop-header-top", true, "evnobex-appfw-header-menu")]
    [InlineData(EvnobexAppFrameworkDeviceMode.Tablet, 2, "mobile-hamburger", true, "evnobex-appfw-menu-area-drawer")]
    [InlineData(EvnobexAppFrameworkDeviceMode.Tablet, 3, "mobile-none", true, null)]
    [InlineData(EvnobexAppFrameworkDeviceMode.Mobile, 0, "mobile-hamburger", true, "evnobex-appfw-menu-area-drawer")]
    [InlineData(EvnobexAppFrameworkDeviceMode.Mobile, 1, "mobile-bottom", true, "evnobex-appfw-menu-area-bottom")]
    [InlineData(EvnobexAppFrameworkDeviceMode.Mobile, 2, "mobile-none", true, null)]
    public void Each_layout_places_header_and_menu_in_its_own_way(EvnobexAppFrameworkDeviceMode device, int layout, string dataLayout, bool header, string? menuIn)
    {
        var cut = Render<EvnobexAppFramework>(p => p
            .Add(c => c.DeviceMode, device)
            .Add(c => c.DesktopLayout, (EvnobexAppFrameworkDesktopLayout)layout)
            .Add(c => c.TabletLayout, (EvnobexAppFrameworkTabletLayout)layout)
            .Add(c => c.MobileLayout, (EvnobexAppFrameworkMobileLayout)layout)
            .Add(c => c.Header, "<b>Title</b>")
            .Add(c => c.Menu, "<span class=\"menu-probe\">menu</span>")
            .Add(c => c.Footer, "footer"));

        Assert.Equal(dataLayout, Layout(cut));
        Assert.Equal(header, cut.FindAll(".evnobex-appfw-header").Count == 1);
        // data-no-header is the inverse of whether a header element was rendered.
        Assert.Equal(header ? "false" : "true", cut.Find(".evnobex-appfw").GetAttribute("data-no-header"));
        var probes = cut.FindAll(".menu-probe");
        // The probe's direct parent is checked, so the menu content must sit immediately inside
        // the named container.
        if (menuIn is null) Assert.Empty(probes);
        else Assert.Contains(menuIn, Assert.Single(probes).ParentElement!.ClassList);
        Assert.Equal("footer", cut.Find(".evnobex-appfw-footer").TextContent);
    }

    [Fact]
    public async Task Layout_changes_are_reported_once_each_NoHeader_drops_the_header_and_disposing_releases_the_module()
    {
        // Widths of 1200, 400 and 420 give desktop-left, mobile-none and mobile-none again; the
        // callback fires only for the two changes.
        var layouts = new List<string>();
        var cut = Render<EvnobexAppFramework>(p => p
            .Add(c => c.OnActiveLayoutChanged, l => layouts.Add(l))
            .Add(c => c.Header, "<b>Title</b>")
            .Add(c => c.MobileLayout, EvnobexAppFrameworkMobileLayout.NoMenu));

        await Resize(cut, 1200);
        await Resize(cut, 400);
        await Resize(cut, 420);
        Assert.Equal(["desktop-left", "mobile-none"], layouts);
        Assert.Single(cut.FindAll(".evnobex-appfw-header"));

        // NoHeader removes the header even though Header content is still supplied.
        cut.Render(p => p.Add(c => c.NoHeader, true));
        Assert.Empty(cut.FindAll(".evnobex-appfw-header"));
        Assert.Equal("true", cut.Find(".evnobex-appfw").GetAttribute("data-no-header"));

        // Disposing the rendered components makes the shell call the module's dispose exactly
        // once.
        await DisposeComponentsAsync();
        Assert.Single(_module.Invocations, i => i.Identifier == "dispose");
    }

    [Fact]
    public void Items_follow_the_page_address_ignore_disabled_clicks_and_a_leaf_link_navigates_and_closes_the_drawer()
    {
        var nav = Services.GetRequiredService<NavigationManager>();
        // This path differs from the Sales Href only in letter case and the leading slash, and it
        // carries a query string.
        nav.NavigateTo("/Reports/Sales?tab=2");
        var clicks = new List<string>();
        RenderFragment menu = b =>
        {
            b.OpenComponent<EvnobexAppFrameworkMenu>(0);
            b.AddComponentParameter(1, "ChildContent", (RenderFragment)(m =>
            {
                // Each item uses sequence numbers seq to seq+8, so the callers space items 20
                // apart to keep the numbers distinct within the fragment.
                void ItemOf(int seq, string text, string? href = null, bool disabled = false, string? badge = null, RenderFragment? children = null)
                {
                    m.OpenComponent<EvnobexAppFrameworkMenuItem>(seq);
                    m.AddComponentParameter(seq + 1, "Text", text);
                    m.AddComponentParameter(seq + 2, "Href", href);
                    m.AddComponentParameter(seq + 3, "Disabled", disabled);
                    m.AddComponentParameter(seq + 4, "Badge", badge);
                    m.AddComponentParameter(seq + 5, "BadgeColor", "#123456");
                    // Every item logs its own text when clicked, which shows which clicks reached
                    // a handler.
                    m.AddComponentParameter(seq + 6, "OnClick", EventCallback.Factory.Create(this, () => clicks.Add(text)));
                    if (children is not null)
                    {
                        m.AddComponentParameter(seq + 7, "ChildContent", children);
                        // DefaultExpanded is passed only for items that have children, so Reports
                        // starts collapsed.
                        m.AddComponentParameter(seq + 8, "DefaultExpanded", false);
                    }
                    m.CloseComponent();
                }
                ItemOf(10, "Reports", children: c =>
                {
                    c.OpenComponent<EvnobexAppFrameworkMenuItem>(0);
                    c.AddComponentParameter(1, "Text", "Sales");
                    c.AddComponentParameter(2, "Href", "reports/sales");
                    c.CloseComponent();
                });
                ItemOf(30, "Home", href: "/home", badge: "3");
                ItemOf(50, "Locked", disabled: true);
            }));
            b.CloseComponent();
        };
        // DeviceMode Mobile with the default mobile arrangement puts the menu in the hamburger
        // drawer.
        var cut = Render<EvnobexAppFramework>(p => p.Add(c => c.DeviceMode, EvnobexAppFrameworkDeviceMode.Mobile).Add(c => c.Menu, menu));

        Assert.Empty(cut.FindAll(".evnobex-appfw-menu-sub")); // DefaultExpanded false
        // Expanding Reports renders Sales, and only Sales is marked active; the parent Reports is
        // not.
        Item(cut, "Reports").Click();
        Assert.Equal(["Sales"], Active(cut)); // same path, other case, query ignored
        // A BadgeColor becomes an inline background with white text.
        Assert.Equal("background:#123456;color:#fff;", Item(cut, "Home").QuerySelector(".evnobex-appfw-menu-item-badge")!.GetAttribute("style"));

        // A disabled item does not invoke OnClick, so the log still holds only Reports.
        Item(cut, "Locked").Click();
        Assert.Equal(["Reports"], clicks);

        cut.Find(".evnobex-appfw-hamburger").Click();
        // A leaf with an Href both runs OnClick and navigates, and NavigateTo resolves the Href
        // against the test base address.
        Item(cut, "Home").Click();
        Assert.Equal("http://localhost/home", nav.Uri);
        Assert.Equal(["Reports", "Home"], clicks);
        // The drawer state is waited for rather than checked at once, because it may change after
        // the click returns.
        cut.WaitForAssertion(() => Assert.Equal("false", cut.Find(".evnobex-appfw").GetAttribute("data-drawer-open")));

        // Bottom icons show only the top-level items, with no chevrons and no submenus.
        cut.Render(p => p.Add(c => c.DeviceMode, EvnobexAppFrameworkDeviceMode.Mobile).Add(c => c.MobileLayout, EvnobexAppFrameworkMobileLayout.BottomIcons));
        Assert.Contains("evnobex-appfw-menu-bottom", cut.Find(".evnobex-appfw-menu").ClassList);
        Assert.Empty(cut.FindAll(".evnobex-appfw-menu-item-chev, .evnobex-appfw-menu-sub"));
    }
}
