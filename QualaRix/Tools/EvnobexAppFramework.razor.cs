/*
 * Builds a responsive application shell as a Blazor component: an optional header, a navigation
 * menu in one of several placements, a scrolling main area and an optional footer. Each time
 * parameters are set, after the first render, and on each script resize callback,
 * ResolveActiveLayout does the same steps. ResolveDevice turns the stored viewport width into
 * Mobile, Tablet or Desktop. One Apply*Layout method then resets and sets the render flags and the
 * data-layout string, and BuildShell emits elements from those flags. The embedded stylesheet
 * chooses the grid arrangement from the data-layout and data-no-header attributes, and RootStyle
 * overrides its custom properties inline. The component cascades itself to its content, so
 * descendants can read CurrentMenuVariant and close the drawer through NotifyMenuItemActivated.
 */
using Evnobex.Entities;
using Evnobex.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System.Text;
using Evnobex.Components.Common;
using Microsoft.AspNetCore.Components.Web;

namespace Evnobex.Components.Tools;

/// <summary>
/// Implements IAsyncDisposable because, after the first render, it imports a JS module and creates
/// a DotNetObjectReference to itself; DisposeAsync releases both.
/// </summary>
public class EvnobexAppFramework : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Used only on the first render, and only when DeviceMode is Auto, to read the browser size
    /// before the first measured layout decision.
    /// </summary>
    [Inject] private IJavascriptService JavaScriptService { get; set; } = null!;
    /// <summary>
    /// Runtime used to import the layout script module, which is then kept in _jsModule.
    /// </summary>
    [Inject] private IJSRuntime JS { get; set; } = null!;

    /// <summary>Header area content (logo, title, icons).</summary>
    [Parameter] public RenderFragment? Header { get; set; }

    /// <summary>Navigation area content (menu items, list, tabs).</summary>
    [Parameter] public RenderFragment? Menu { get; set; }

    /// <summary>Footer area content (status bar, copyright).</summary>
    [Parameter] public RenderFragment? Footer { get; set; }

    /// <summary>Page content rendered inside the main content area.</summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>How tablet-class viewports (between Mobile and Desktop) should be rendered.</summary>
    [Parameter] public EvnobexAppFrameworkTabletLayout TabletLayout { get; set; } = EvnobexAppFrameworkTabletLayout.Hamburger;

    /// <summary>
    /// Auto lets ResolveDevice classify the viewport width against the two breakpoints. Any other
    /// value forces that device class, so resize callbacks still store the new size but never
    /// change the layout.
    /// </summary>
    [Parameter] public EvnobexAppFrameworkDeviceMode DeviceMode { get; set; } = EvnobexAppFrameworkDeviceMode.Auto;

    /// <summary>
    /// Applied when the resolved device is Desktop, which includes Auto mode before any width has
    /// been measured.
    /// </summary>
    [Parameter] public EvnobexAppFrameworkDesktopLayout DesktopLayout { get; set; } = EvnobexAppFrameworkDesktopLayout.LeftMenu;
    /// <summary>
    /// Applied when the resolved device is Mobile; the Hamburger default adds a header with a
    /// toggle button and an off-canvas drawer.
    /// </summary>
    [Parameter] public EvnobexAppFrameworkMobileLayout MobileLayout { get; set; } = EvnobexAppFrameworkMobileLayout.Hamburger;

    /// <summary>
    /// When Auto, viewport widths at or below this value are treated as Mobile.
    /// </summary>
    [Parameter] public int MobileBreakpoint { get; set; } = 768;
    /// <summary>
    /// Exclusive upper bound for Tablet. With the defaults, widths 769 to 1023 resolve to Tablet
    /// and 1024 and above to Desktop; if this is set at or below MobileBreakpoint, no width
    /// resolves to Tablet.
    /// </summary>
    [Parameter] public int TabletBreakpoint { get; set; } = 1024;

    /// <summary>When true, the area for the header is not rendered in any layout.</summary>
    [Parameter] public bool NoHeader { get; set; }

    /// <summary>
    /// True adds the evnobex-appfw-fullviewport class, which sizes the shell to 100dvh; false
    /// leaves it at 100% of its container's height.
    /// </summary>
    [Parameter] public bool FullViewport { get; set; } = true;
    /// <summary>
    /// Written into --evnobex-appfw-menu-width, which sets both the sidebar column width and the
    /// drawer width (the stylesheet caps the drawer at 86%); the value is inserted into the style
    /// attribute as given.
    /// </summary>
    [Parameter] public string MenuWidth { get; set; } = "260px";
    /// <summary>
    /// Sets the header grid row height in every layout that has a header row, and the header's
    /// minimum height.
    /// </summary>
    [Parameter] public string HeaderHeight { get; set; } = "56px";
    /// <summary>
    /// Height of the bottom grid row and of the bottom bar itself in the mobile-bottom layout.
    /// </summary>
    [Parameter] public string BottomBarHeight { get; set; } = "60px";

    /// <summary>Per-item padding inside the mobile bottom-icons bar.</summary>
    [Parameter] public string BottomItemPadding { get; set; } = "6px 2px";

    /// <summary>Extra margin applied to each bottom-bar item.</summary>
    [Parameter] public string BottomItemMargin { get; set; } = "0";
    /// <summary>
    /// This and the colour parameters below it are written to RootStyle only when non-empty; null
    /// or empty keeps the stylesheet default for that variable.
    /// </summary>
    [Parameter] public string? BackgroundColor { get; set; }
    [Parameter] public string? TextColor { get; set; }
    [Parameter] public string? HeaderBackgroundColor { get; set; }
    [Parameter] public string? HeaderTextColor { get; set; }
    [Parameter] public string? MenuBackgroundColor { get; set; }
    [Parameter] public string? MenuTextColor { get; set; }
    [Parameter] public string? BorderColor { get; set; }
    /// <summary>
    /// Appended to the root element's class list after the fixed classes; a null value concatenates
    /// as an empty string.
    /// </summary>
    [Parameter] public string? CssClass { get; set; }
    /// <summary>
    /// Raw CSS appended last to the root style attribute, so its declarations come after the
    /// generated custom properties and win over them on the same element.
    /// </summary>
    [Parameter] public string? Style { get; set; }

    /// <summary>
    /// Notifies consumers that the resolved layout changed (e.g. the viewport crossed a breakpoint).
    /// </summary>
    [Parameter] public EventCallback<string> OnActiveLayoutChanged { get; set; }

    /// <summary>
    /// Second source for label lookups in L, used only when CultureState is absent or returns null
    /// for the key.
    /// </summary>
    [CascadingParameter] public EvnobexRootComponentBase? EvnobexAppState { get; set; }

    /// <summary>Active culture state, cascaded from an ancestor component.</summary>
    [CascadingParameter] public EvnobexCultureState? CultureState { get; set; }

    /// <summary>
    /// Resolve a UI label with the active culture; fall back to the app state, then to the supplied
    /// default.
    /// </summary>
    private string L(string key, string fallback)
    {
        // Null when no culture state is cascaded or the lookup yields null.
        var v = CultureState?.T(key);
        if (v == null) v = EvnobexAppState?.T(key);
        // A result equal to the key is treated as untranslated. Example: if the lookups return
        // null or "AppFramework_Menu" itself, the label becomes the fallback "Menu"; any other
        // text is returned as is.
        return (v != null && v != key) ? v : fallback;
    }

    /// <summary>
    /// Cleared only by the desktop LeftMenu and TopMenu cases, whose grids have no header row, so
    /// HasHeaderArea is false there even when Header content is supplied. ResetFlags sets it back
    /// to true before each layout is applied.
    /// </summary>
    private bool _renderHeader = true;
    /// <summary>
    /// Public so descendants that receive this instance through the cascading value can read it.
    /// Every case in the Apply*Layout methods sets it; an enum value that matches no case leaves
    /// the previous value.
    /// </summary>
    public EvnobexAppFrameworkMenuVariant CurrentMenuVariant { get; private set; } = EvnobexAppFrameworkMenuVariant.Sidebar;

    /// <summary>
    /// A header is drawn only when the layout allows one, NoHeader is false, and there is something
    /// to put in it: Header content, the hamburger button, or the menu inside the header. Example:
    /// desktop NoMenu with a null Header gives no header and data-no-header="true".
    /// </summary>
    private bool HasHeaderArea => _renderHeader && !NoHeader && (Header != null || _isMobileHamburger || _isHeaderWithTopMenu);

    /// <summary>
    /// Captured during BuildShell and passed to the module's init and dispose calls, so it holds a
    /// usable element only after the first render.
    /// </summary>
    private ElementReference _rootEl;
    /// <summary>
    /// Null until the import succeeds in OnAfterRenderAsync; DisposeAsync skips the module calls
    /// while it is null.
    /// </summary>
    private IJSObjectReference? _jsModule;
    /// <summary>
    /// Lets script holding it call the JSInvokable methods on this instance; it is created only
    /// after the module import has returned.
    /// </summary>
    private DotNetObjectReference<EvnobexAppFramework>? _selfRef;
    /// <summary>
    /// Last layout string reported through OnActiveLayoutChanged. It starts empty, which differs
    /// from every layout string, so the first resolution always raises the callback.
    /// </summary>
    private string _activeLayout = "";
    /// <summary>
    /// Value of the data-layout attribute. Each string the Apply methods assign has a matching grid
    /// rule in ComponentStyles, and a new string would need one too.
    /// </summary>
    private string _layoutAttr = "desktop-left";
    /// <summary>
    /// Zero or less means not yet measured, which ResolveDevice treats as Desktop.
    /// </summary>
    private int _viewportWidth;
    /// <summary>
    /// Stored with the width on each measurement; layout decisions read only the width.
    /// </summary>
    private int _viewportHeight;
    /// <summary>
    /// Drives the hamburger aria attributes, the root data-drawer-open attribute and the data-open
    /// attribute of both drawer elements. A layout change does not reset it.
    /// </summary>
    private bool _drawerOpen;
    /// <summary>
    /// Render flags set only by the Apply*Layout methods after ResetFlags. At most one of the four
    /// menu placement flags (aside, top strip, drawer, bottom) is true at a time. This flag adds
    /// the toggle button to the header and forces a header area even without Header content.
    /// </summary>
    private bool _isMobileHamburger;
    /// <summary>
    /// Places Menu inside the header instead of a separate menu area; it also forces a header area.
    /// </summary>
    private bool _isHeaderWithTopMenu;
    private bool _isMenuRenderedAsAside;
    private bool _isMenuRenderedAsTopStrip;
    private bool _isMenuRenderedAsDrawer;
    private bool _isMenuRenderedAsBottom;

    /// <summary>
    /// Recomputed on each render from the size and colour parameters.
    /// </summary>
    private string RootStyle
    {
        get
        {
            var sb = new StringBuilder();
            // The size variables are always written, so the inline values override the matching
            // defaults in ComponentStyles. For example, MenuWidth "300px" yields
            // "--evnobex-appfw-menu-width:300px;".
            sb.Append($"--evnobex-appfw-menu-width:{MenuWidth};");
            sb.Append($"--evnobex-appfw-header-height:{HeaderHeight};");
            sb.Append($"--evnobex-appfw-bottom-height:{BottomBarHeight};");
            sb.Append($"--evnobex-appfw-bottom-item-padding:{BottomItemPadding};");
            sb.Append($"--evnobex-appfw-bottom-item-margin:{BottomItemMargin};");
            // Colours are written only when set, so unset ones keep the defaults declared on
            // .evnobex-appfw.
            if (!string.IsNullOrEmpty(BackgroundColor)) sb.Append($"--evnobex-appfw-bg:{BackgroundColor};");
            if (!string.IsNullOrEmpty(TextColor)) sb.Append($"--evnobex-appfw-fg:{TextColor};");
            if (!string.IsNullOrEmpty(HeaderBackgroundColor)) sb.Append($"--evnobex-appfw-header-bg:{HeaderBackgroundColor};");
            if (!string.IsNullOrEmpty(HeaderTextColor)) sb.Append($"--evnobex-appfw-header-fg:{HeaderTextColor};");
            if (!string.IsNullOrEmpty(MenuBackgroundColor)) sb.Append($"--evnobex-appfw-menu-bg:{MenuBackgroundColor};");
            if (!string.IsNullOrEmpty(MenuTextColor)) sb.Append($"--evnobex-appfw-menu-fg:{MenuTextColor};");
            if (!string.IsNullOrEmpty(BorderColor)) sb.Append($"--evnobex-appfw-border:{BorderColor};");
            // Appended as written with no separator added, so Style should consist of whole
            // declarations. Because it comes last, it overrides the generated properties: Style
            // "--evnobex-appfw-bg:#000;" wins over BackgroundColor.
            if (!string.IsNullOrEmpty(Style)) sb.Append(Style);
            return sb.ToString();
        }
    }

    /// <summary>
    /// Wraps the shell in a CascadingValue that passes this component to everything rendered inside
    /// it, including the Header, Menu, ChildContent and Footer fragments, then emits the stylesheet
    /// beside it.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<EvnobexAppFramework>>(0);
        builder.AddComponentParameter(1, "Value", this);
        // IsFixed tells Blazor the cascaded value never changes, so descendants receive the
        // instance once and are not re-rendered by the cascade itself.
        builder.AddComponentParameter(2, "IsFixed", true);
        // The method group is cast to RenderFragment, so BuildShell runs each time the
        // CascadingValue renders its content and reads the flags as they are at that moment.
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)BuildShell);
        builder.CloseComponent();
        // The style block sits after the shell, outside the cascading value, and is emitted on
        // every render.
        builder.AddMarkupContent(4, ComponentStyles);
    }

    /// <summary>
    /// Emits the shell from the flags set by the last ResolveActiveLayout, in document order:
    /// optional header, at most one separate menu container, the main area, then an optional
    /// footer. Sequence numbers are constants grouped by block, so Blazor's diff can match elements
    /// between renders when branches appear or disappear.
    /// </summary>
    private void BuildShell(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // Always carries evnobex-appfw, which declares the default variables and makes the element
        // a grid; the other two parts may be empty.
        builder.AddAttribute(1, "class", "evnobex-appfw " + (FullViewport ? "evnobex-appfw-fullviewport" : "") + " " + CssClass);
        // The stylesheet picks grid-template-rows and grid-template-areas from this attribute.
        builder.AddAttribute(2, "data-layout", _layoutAttr);
        builder.AddAttribute(3, "data-drawer-open", _drawerOpen ? "true" : "false");
        builder.AddAttribute(4, "style", RootStyle);
        // Lets the stylesheet drop the header row. Only desktop-none, mobile-bottom and
        // mobile-none have rules for data-no-header="true".
        builder.AddAttribute(5, "data-no-header", HasHeaderArea ? "false" : "true");
        // Stores the rendered div's reference in _rootEl for the module calls.
        builder.AddElementReferenceCapture(6, value => _rootEl = value);

        if (HasHeaderArea)
        {
            builder.OpenElement(10, "header");
            builder.AddAttribute(11, "class", "evnobex-appfw-header");
            builder.AddAttribute(12, "role", "banner");
            // The button is rendered before the header content, so it is the first item in the
            // header's flex row.
            if (_isMobileHamburger)
            {
                builder.OpenElement(13, "button");
                builder.AddAttribute(14, "type", "button");
                builder.AddAttribute(15, "class", "evnobex-appfw-hamburger");
                // The label follows the drawer state and is localised through L, with English
                // fallbacks.
                builder.AddAttribute(16, "aria-label", _drawerOpen ? L("AppFramework_CloseMenu", "Close menu") : L("AppFramework_OpenMenu", "Open menu"));
                builder.AddAttribute(17, "aria-expanded", _drawerOpen ? "true" : "false");
                // The callback is created with this component as receiver, so after ToggleDrawer
                // runs the component re-renders and the overlay and drawer get the new data-open
                // value.
                builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleDrawer));
                builder.AddMarkupContent(19,
                    "<span class=\"evnobex-appfw-hamburger-bar\"></span>\n" +
                    "<span class=\"evnobex-appfw-hamburger-bar\"></span>\n" +
                    "<span class=\"evnobex-appfw-hamburger-bar\"></span>");
                builder.CloseElement();
            }
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "evnobex-appfw-header-content");
            // Header may be null here in the hamburger or header-menu cases. The content div is
            // still rendered and, being flexible, takes the spare width ahead of the header menu.
            builder.AddContent(22, Header);
            builder.CloseElement();
            // Reached for desktop HeaderWithTopMenu and tablet TopMenu; in these layouts Menu
            // renders here and no separate menu area follows.
            if (_isHeaderWithTopMenu)
            {
                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "evnobex-appfw-header-menu");
                builder.AddContent(25, Menu);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // The else-if chain renders at most one menu container. No case sets both the header-menu
        // flag and a placement flag, so Menu appears at most once per render.
        if (_isMenuRenderedAsAside)
        {
            builder.OpenElement(30, "aside");
            builder.AddAttribute(31, "class", "evnobex-appfw-menu-area");
            builder.AddAttribute(32, "role", "navigation");
            builder.AddAttribute(33, "aria-label", L("AppFramework_Menu", "Menu"));
            builder.AddContent(34, Menu);
            builder.CloseElement();
        }
        else if (_isMenuRenderedAsTopStrip)
        {
            builder.OpenElement(40, "nav");
            builder.AddAttribute(41, "class", "evnobex-appfw-menu-area evnobex-appfw-menu-area-top");
            builder.AddAttribute(42, "role", "navigation");
            builder.AddAttribute(43, "aria-label", L("AppFramework_Menu", "Menu"));
            builder.AddContent(44, Menu);
            builder.CloseElement();
        }
        else if (_isMenuRenderedAsDrawer)
        {
            // In drawer mode the overlay is always in the DOM; the stylesheet keeps it transparent
            // and ignoring pointer events until data-open is true, and a click on it closes the
            // drawer.
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "evnobex-appfw-drawer-overlay");
            builder.AddAttribute(52, "data-open", _drawerOpen ? "true" : "false");
            builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDrawer));
            builder.CloseElement();

            // The drawer also stays in the DOM while closed, moved out of view by a translate
            // transform, with aria-hidden marking it hidden in that state.
            builder.OpenElement(54, "aside");
            builder.AddAttribute(55, "class", "evnobex-appfw-menu-area evnobex-appfw-menu-area-drawer");
            builder.AddAttribute(56, "data-open", _drawerOpen ? "true" : "false");
            builder.AddAttribute(57, "role", "navigation");
            builder.AddAttribute(58, "aria-label", L("AppFramework_Menu", "Menu"));
            builder.AddAttribute(59, "aria-hidden", _drawerOpen ? "false" : "true");
            builder.AddContent(60, Menu);
            builder.CloseElement();
        }
        else if (_isMenuRenderedAsBottom)
        {
            // Bottom bar for the mobile BottomIcons layout, placed in the grid's bottom row.
            builder.OpenElement(70, "nav");
            builder.AddAttribute(71, "class", "evnobex-appfw-menu-area evnobex-appfw-menu-area-bottom");
            builder.AddAttribute(72, "role", "navigation");
            builder.AddAttribute(73, "aria-label", L("AppFramework_Menu", "Menu"));
            builder.AddContent(74, Menu);
            builder.CloseElement();
        }

        // Main is rendered in every layout. It fills the content grid area and scrolls on its own,
        // so the header and menu areas stay in place.
        builder.OpenElement(80, "main");
        builder.AddAttribute(81, "class", "evnobex-appfw-content");
        builder.AddAttribute(82, "role", "main");
        builder.AddContent(83, ChildContent);
        builder.CloseElement();

        // Every layout's grid keeps an auto-height footer row, which takes no space when no footer
        // is rendered.
        if (Footer != null)
        {
            builder.OpenElement(90, "footer");
            builder.AddAttribute(91, "class", "evnobex-appfw-footer");
            builder.AddAttribute(92, "role", "contentinfo");
            builder.AddContent(93, Footer);
            builder.CloseElement();
        }

        // Closes the root div opened at the start of BuildShell.
        builder.CloseElement();
    }

    /// <summary>
    /// Re-resolves whenever the parent supplies parameters, so changes to DeviceMode, the
    /// breakpoints or the layout enums apply on the next render. During the initial render no width
    /// is known yet, so Auto resolves to Desktop.
    /// </summary>
    protected override void OnParametersSet()
    {
        ResolveActiveLayout();
    }

    /// <summary>
    /// Runs only on the first render. It measures the viewport, imports and initialises the module,
    /// then resolves the layout again and re-renders using the measured width.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Seed the viewport size BEFORE the layout decision so the auto-resolver doesn't
            // briefly fall back to Desktop while the JS measurement is still in flight.
            if (DeviceMode == EvnobexAppFrameworkDeviceMode.Auto && JavaScriptService is not null)
            {
                // If reading the dimensions throws, the width stays 0, and Auto stays on Desktop
                // until a resize callback supplies a size.
                try
                {
                    EvnobexSize dim = await JavaScriptService.GetBrowserDimensions();
                    _viewportWidth = dim.Width;
                    _viewportHeight = dim.Height;
                }
                catch { }
            }

            try
            {
                // The module path points into the static web assets of the QualaRix package. If
                // the import or init throws, the catch leaves the component running on its stored
                // size with no resize callbacks.
                _jsModule = await JS.InvokeAsync<IJSObjectReference>(
                    "import", "./_content/QualaRix/js/evnobexAppFramework.js");
                // Created only once the import has succeeded; if init then throws, the reference
                // is still kept and released in DisposeAsync.
                _selfRef = DotNetObjectReference.Create(this);
                // Passes the module the root element and the callback reference; the JSInvokable
                // methods below are what that reference exposes to script.
                await _jsModule.InvokeVoidAsync("init", _rootEl, _selfRef);
            }
            catch
            {
                // Module failed to load — fall back to SSR-rendered defaults.
            }
            // Runs however the module steps ended, so a size read from GetBrowserDimensions is
            // applied even if the module failed to load.
            ResolveActiveLayout();
            // Needed because OnAfterRenderAsync does not re-render by itself. Without it the
            // layout chosen for width 0 would stay on screen until the next event.
            StateHasChanged();
        }
    }

    /// <summary>
    /// Script entry point through _selfRef. It stores the new size, resolves the layout, and queues
    /// a render through InvokeAsync on the component's dispatcher. Example: width 700 with the
    /// default breakpoints switches to Mobile on that render.
    /// </summary>
    [JSInvokable]
    public Task OnViewportResize(int width, int height)
    {
        _viewportWidth = width;
        _viewportHeight = height;
        ResolveActiveLayout();
        return InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Script-callable close. It renders only when the drawer was open; otherwise it returns a
    /// completed task with no work done.
    /// </summary>
    [JSInvokable]
    public Task OnRequestCloseDrawer()
    {
        if (_drawerOpen)
        {
            _drawerOpen = false;
            return InvokeAsync(StateHasChanged);
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Handlers for the hamburger button and the overlay; the EventCallback wiring in BuildShell
    /// re-renders after each call.
    /// </summary>
    private void ToggleDrawer() => _drawerOpen = !_drawerOpen;
    private void CloseDrawer() => _drawerOpen = false;

    /// <summary>
    /// Picks the device class, lets the matching Apply method reset and set the flags, then reports
    /// the resulting data-layout string if it differs from the last one reported.
    /// </summary>
    private void ResolveActiveLayout()
    {
        var device = ResolveDevice();
        switch (device)
        {
            case EvnobexAppFrameworkDeviceMode.Mobile:
                ApplyMobileLayout(MobileLayout);
                break;
            case EvnobexAppFrameworkDeviceMode.Tablet:
                ApplyTabletLayout(TabletLayout);
                break;
            default:
                ApplyDesktopLayout(DesktopLayout);
                break;
        }

        // Compares layout strings, not device classes. Tablet LeftMenu and desktop
        // HeaderWithLeftMenuBelow both produce "desktop-header-left", so moving between them
        // raises no change callback.
        if (_activeLayout != _layoutAttr)
        {
            _activeLayout = _layoutAttr;
            // The callback's task is discarded and not awaited; ResolveActiveLayout is synchronous
            // and returns before the handler finishes.
            _ = OnActiveLayoutChanged.InvokeAsync(_layoutAttr);
        }
    }

    /// <summary>
    /// Maps the stored width to a device class in Auto mode. With the defaults: 0 gives Desktop,
    /// 768 gives Mobile (inclusive bound), 900 gives Tablet, 1024 gives Desktop (exclusive bound).
    /// </summary>
    private EvnobexAppFrameworkDeviceMode ResolveDevice()
    {
        if (DeviceMode != EvnobexAppFrameworkDeviceMode.Auto)
            return DeviceMode;
        // First paint (and server-side render) has no viewport measurement yet — fall back to desktop
        // so the rendered HTML is identical on the server and after the JS hydrate callback fires.
        if (_viewportWidth <= 0)
            return EvnobexAppFrameworkDeviceMode.Desktop;
        // Mobile is tested first, so it wins whenever the two breakpoints overlap.
        if (_viewportWidth <= MobileBreakpoint)
            return EvnobexAppFrameworkDeviceMode.Mobile;
        if (_viewportWidth < TabletBreakpoint)
            return EvnobexAppFrameworkDeviceMode.Tablet;
        return EvnobexAppFrameworkDeviceMode.Desktop;
    }

    /// <summary>
    /// Called first by each Apply method, so flags from the previous layout never carry over.
    /// _layoutAttr and CurrentMenuVariant are not reset here; only a matching case overwrites them.
    /// </summary>
    private void ResetFlags()
    {
        _isMobileHamburger = false;
        _isHeaderWithTopMenu = false;
        _isMenuRenderedAsAside = false;
        _isMenuRenderedAsTopStrip = false;
        _isMenuRenderedAsDrawer = false;
        _isMenuRenderedAsBottom = false;
        // A header is allowed by default; only the desktop LeftMenu and TopMenu cases clear this.
        _renderHeader = true;
    }

    /// <summary>
    /// Desktop mapping. LeftMenu and TopMenu have no header row in their grid rules, hence
    /// _renderHeader false; the other three cases keep a header row.
    /// </summary>
    private void ApplyDesktopLayout(EvnobexAppFrameworkDesktopLayout layout)
    {
        ResetFlags();
        switch (layout)
        {
            case EvnobexAppFrameworkDesktopLayout.LeftMenu:
                _layoutAttr = "desktop-left";
                _isMenuRenderedAsAside = true;
                CurrentMenuVariant = EvnobexAppFrameworkMenuVariant.Sidebar;
                _renderHeader = false;
                break;
            // The menu goes in its own top nav strip in the first grid row, with no header.
            case EvnobexAppFrameworkDesktopLayout.TopMenu:
                _layoutAttr = "desktop-top";
                _isMenuRenderedAsTopStrip = true;
                CurrentMenuVariant = EvnobexAppFrameworkMenuVariant.TopStrip;
                _renderHeader = false;
                break;
            // The same aside as LeftMenu, but with a header row spanning above the menu and
            // content.
            case EvnobexAppFrameworkDesktopLayout.HeaderWithLeftMenuBelow:
                _layoutAttr = "desktop-header-left";
                _isMenuRenderedAsAside = true;
                CurrentMenuVariant = EvnobexAppFrameworkMenuVariant.Sidebar;
                break;
            // The menu is rendered inside the header, not in a separate area.
            case EvnobexAppFrameworkDesktopLayout.HeaderWithTopMenu:
                _layoutAttr = "desktop-header-top";
                _isHeaderWithTopMenu = true;
                CurrentMenuVariant = EvnobexAppFrameworkMenuVariant.TopStrip;
                break;
            // No menu container at all. The header appears only if Header is supplied; otherwise
            // data-no-header removes its row.
            case EvnobexAppFrameworkDesktopLayout.NoMenu:
                _layoutAttr = "desktop-none";
                CurrentMenuVariant = EvnobexAppFrameworkMenuVariant.None;
                break;
        }
    }

    /// <summary>
    /// Tablet reuses the desktop and mobile data-layout strings, so the stylesheet needs no tablet
    /// rules. Unlike the desktop cases of the same name, LeftMenu and TopMenu here keep a header
    /// row.
    /// </summary>
    private void ApplyTabletLayout(EvnobexAppFrameworkTabletLayout layout)
    {
        ResetFlags();
        switch (layout)
        {
            case EvnobexAppFrameworkTabletLayout.LeftMenu:
                _layoutAttr = "desktop-header-left";
                _isMenuRenderedAsAside = true;
                CurrentMenuVariant = EvnobexAppFrameworkMenuVariant.Sidebar;
                break;
            case EvnobexAppFrameworkTabletLayout.TopMenu:
                _layoutAttr = "desktop-header-top";
                _isHeaderWithTopMenu = true;
                CurrentMenuVariant = EvnobexAppFrameworkMenuVariant.TopStrip;
                break;
            // Gives exactly the same result as the mobile Hamburger case.
            case EvnobexAppFrameworkTabletLayout.Hamburger:
                _layoutAttr = "mobile-hamburger";
                _isMobileHamburger = true;
                _isMenuRenderedAsDrawer = true;
                CurrentMenuVariant = EvnobexAppFrameworkMenuVariant.Drawer;
                break;
            // With mobile-none, the header appears only if Header content is supplied.
            case EvnobexAppFrameworkTabletLayout.NoMenu:
                _layoutAttr = "mobile-none";
                CurrentMenuVariant = EvnobexAppFrameworkMenuVariant.None;
                break;
        }
    }

    /// <summary>
    /// Mobile mapping; no case clears the header, so a header is shown whenever HasHeaderArea's
    /// other conditions hold.
    /// </summary>
    private void ApplyMobileLayout(EvnobexAppFrameworkMobileLayout layout)
    {
        ResetFlags();
        switch (layout)
        {
            case EvnobexAppFrameworkMobileLayout.Hamburger:
                _layoutAttr = "mobile-hamburger";
                _isMobileHamburger = true;
                _isMenuRenderedAsDrawer = true;
                CurrentMenuVariant = EvnobexAppFrameworkMenuVariant.Drawer;
                break;
            // The menu goes in a bottom nav. Without Header content there is no header area, and
            // data-no-header switches the grid to drop the header row.
            case EvnobexAppFrameworkMobileLayout.BottomIcons:
                _layoutAttr = "mobile-bottom";
                _isMenuRenderedAsBottom = true;
                CurrentMenuVariant = EvnobexAppFrameworkMenuVariant.BottomBar;
                break;
            case EvnobexAppFrameworkMobileLayout.NoMenu:
                _layoutAttr = "mobile-none";
                CurrentMenuVariant = EvnobexAppFrameworkMenuVariant.None;
                break;
        }
    }

    /// <summary>
    /// Called when a menu item is activated. Closes the mobile drawer if it is open.
    /// </summary>
    internal void NotifyMenuItemActivated()
    {
        // With the drawer already closed this does nothing. Otherwise the render is queued through
        // InvokeAsync and not awaited, so the method returns before the drawer closes on screen.
        if (_drawerOpen)
        {
            _drawerOpen = false;
            _ = InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Asks the module to release what it set up for the root element, then releases the module
    /// itself. Exceptions from either call are caught and ignored, so the self reference below is
    /// still disposed.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        try
        {
            if (_jsModule is not null)
            {
                await _jsModule.InvokeVoidAsync("dispose", _rootEl);
                await _jsModule.DisposeAsync();
            }
        }
        catch { }

        // Null-conditional because the reference exists only if the module import succeeded; it is
        // disposed after the module's dispose call has been attempted.
        _selfRef?.Dispose();
    }

    /// <summary>
    /// The defaults are declared on .evnobex-appfw itself, so the inline custom properties from
    /// RootStyle on the same element override them.
    /// </summary>
    private const string ComponentStyles = """
        <style>
            .evnobex-appfw {
                --evnobex-appfw-bg: #ffffff;
                --evnobex-appfw-fg: #212529;
                --evnobex-appfw-header-bg: #212529;
                --evnobex-appfw-header-fg: #ffffff;
                --evnobex-appfw-menu-bg: #f8f9fa;
                --evnobex-appfw-menu-fg: #212529;
                --evnobex-appfw-menu-hover: #e9ecef;
                --evnobex-appfw-menu-active: #0d6efd;
                --evnobex-appfw-menu-active-fg: #ffffff;
                --evnobex-appfw-border: #dee2e6;
                --evnobex-appfw-radius: 0.25rem;
                --evnobex-appfw-menu-width: 260px;
                --evnobex-appfw-header-height: 56px;
                --evnobex-appfw-bottom-height: 60px;
                --evnobex-appfw-bottom-item-padding: 6px 2px;
                --evnobex-appfw-bottom-item-margin: 0;

                position: relative;
                width: 100%;
                height: 100%;
                max-height: 100%;
                background: var(--evnobex-appfw-bg);
                color: var(--evnobex-appfw-fg);
                /* Keep --evnobex-color-text in sync with --evnobex-appfw-fg inside the shell so descendant
                   components that read the standard text variable (e.g. EvnobexIcon) follow the
                   AppFramework palette instead of the outer page theme. */
                --evnobex-color-text: var(--evnobex-appfw-fg);
                overflow: hidden;
                display: grid;
                font-family: inherit;
            }
            /* Default sizing for top-level (MainLayout) usage. The demo overrides via FullViewport=false
               so the shell fills its 700-px preview wrapper instead of overflowing to viewport height. */
            .evnobex-appfw-fullviewport {
                height: 100dvh;
                max-height: 100dvh;
            }

            /* Common pieces */
            .evnobex-appfw-header {
                grid-area: header;
                display: flex;
                align-items: center;
                gap: 12px;
                padding: 0 16px;
                background: var(--evnobex-appfw-header-bg);
                color: var(--evnobex-appfw-header-fg);
                --evnobex-color-text: var(--evnobex-appfw-header-fg);
                border-bottom: 1px solid var(--evnobex-appfw-border);
                min-height: var(--evnobex-appfw-header-height);
                box-sizing: border-box;
                /* Lift the header above the content row so a top-menu submenu nested inside
                   it (HeaderWithTopMenu layout) drops down over content instead of being
                   painted under it by document order. */
                position: relative;
                z-index: 5;
            }
            .evnobex-appfw-header-content {
                flex: 1 1 auto;
                display: flex;
                align-items: center;
                min-width: 0;
            }
            .evnobex-appfw-header-menu {
                flex: 0 0 auto;
                display: flex;
                align-items: center;
                /* Carry the header palette down so descendants that follow currentColor look right. */
                color: var(--evnobex-appfw-header-fg);
            }
            /* When the menu is rendered inside the header (HeaderWithTopMenu / Tablet TopMenu),
               top-level items must follow the HEADER palette (header-fg on header-bg). Without
               this override they inherit --evnobex-appfw-menu-fg from the .evnobex-appfw-menu-item rule,
               which is the dark menu-surface foreground — dark-on-dark in a default header.
               We use a direct-descendant chain so submenu items deeper in the tree keep the
               regular menu palette (dropdowns appear on a light surface and must read correctly). */
            .evnobex-appfw-header-menu > .evnobex-appfw-menu {
                padding: 0;
                gap: 4px;
            }
            .evnobex-appfw-header-menu > .evnobex-appfw-menu > .evnobex-appfw-menu-li > .evnobex-appfw-menu-item {
                --evnobex-color-text: var(--evnobex-appfw-header-fg, #ffffff);
                color: var(--evnobex-appfw-header-fg, #ffffff);
            }
            .evnobex-appfw-header-menu > .evnobex-appfw-menu > .evnobex-appfw-menu-li > .evnobex-appfw-menu-item > .evnobex-appfw-menu-item-btn {
                padding: 6px 14px;
                font-size: 0.92em;
                border-radius: 999px;
                gap: 6px;
            }
            .evnobex-appfw-header-menu > .evnobex-appfw-menu > .evnobex-appfw-menu-li > .evnobex-appfw-menu-item > .evnobex-appfw-menu-item-btn:hover:not(:disabled) {
                /* color-mix derives a translucent hover from currentColor, so it looks right on
                   both dark (white text → white overlay) and light (dark text → dark overlay)
                   header backgrounds without hard-coding either side. */
                background: color-mix(in srgb, currentColor 14%, transparent);
            }
            .evnobex-appfw-header-menu > .evnobex-appfw-menu > .evnobex-appfw-menu-li > .evnobex-appfw-menu-item-active {
                --evnobex-color-text: var(--evnobex-appfw-menu-active-fg, #ffffff);
                color: var(--evnobex-appfw-menu-active-fg, #ffffff);
            }
            .evnobex-appfw-header-menu > .evnobex-appfw-menu > .evnobex-appfw-menu-li > .evnobex-appfw-menu-item-active > .evnobex-appfw-menu-item-btn {
                background: var(--evnobex-appfw-menu-active, #0d6efd);
                color: var(--evnobex-appfw-menu-active-fg, #ffffff);
                border-radius: 999px;
            }
            .evnobex-appfw-hamburger {
                appearance: none;
                background: transparent;
                border: 0;
                padding: 6px;
                cursor: pointer;
                display: inline-flex;
                flex-direction: column;
                gap: 4px;
                color: inherit;
            }
            .evnobex-appfw-hamburger-bar {
                width: 22px;
                height: 2px;
                background: currentColor;
                border-radius: 1px;
            }

            .evnobex-appfw-menu-area {
                grid-area: menu;
                background: var(--evnobex-appfw-menu-bg);
                color: var(--evnobex-appfw-menu-fg);
                --evnobex-color-text: var(--evnobex-appfw-menu-fg);
                border-right: 1px solid var(--evnobex-appfw-border);
                overflow-y: auto;
                overflow-x: hidden;
            }
            .evnobex-appfw-menu-area-top {
                border-right: 0;
                border-bottom: 1px solid var(--evnobex-appfw-border);
                /* No scrollbars on the top strip — submenus must be free to escape downward
                   over the content area below, so any overflow clipping (auto/hidden/scroll)
                   would also clip the dropdown. position+z-index ensures the strip and its
                   absolutely-positioned dropdowns stack above the content row. */
                overflow: visible;
                position: relative;
                z-index: 5;
            }
            .evnobex-appfw-menu-area-bottom {
                grid-area: bottom;
                align-self: end;
                border-right: 0;
                border-top: 1px solid var(--evnobex-appfw-border);
                height: var(--evnobex-appfw-bottom-height);
                overflow: hidden;
                position: relative;
                /* The bottom-bar grid row is fixed-height by grid-template-rows, so the bar
                   never moves when content scrolls (.evnobex-appfw-content owns its own scroll).
                   background ensures content can't bleed through if a transparent theme is used. */
                background: var(--evnobex-appfw-menu-bg);
            }
            .evnobex-appfw-menu-area-drawer {
                /* Absolute (not fixed) so the drawer is contained by .evnobex-appfw — when the
                   shell is embedded inside a device frame in the demo, the drawer stays inside
                   the frame instead of covering the whole browser. In MainLayout usage the
                   shell fills the viewport, so absolute === fixed visually. */
                position: absolute;
                top: 0;
                left: 0;
                bottom: 0;
                width: var(--evnobex-appfw-menu-width);
                max-width: 86%;
                z-index: 1051;
                transform: translateX(-100%);
                transition: transform 0.22s ease;
                box-shadow: 2px 0 16px rgba(0, 0, 0, 0.18);
                border-right: 1px solid var(--evnobex-appfw-border);
            }
            .evnobex-appfw-menu-area-drawer[data-open="true"] {
                transform: translateX(0);
            }
            .evnobex-appfw-drawer-overlay {
                position: absolute;
                inset: 0;
                background: rgba(0, 0, 0, 0.42);
                opacity: 0;
                pointer-events: none;
                transition: opacity 0.22s ease;
                z-index: 1050;
            }
            .evnobex-appfw-drawer-overlay[data-open="true"] {
                opacity: 1;
                pointer-events: auto;
            }

            .evnobex-appfw-content {
                grid-area: content;
                overflow: auto;
                min-width: 0;
                min-height: 0;
                background: var(--evnobex-appfw-bg);
                color: var(--evnobex-appfw-fg);
            }

            .evnobex-appfw-footer {
                grid-area: footer;
                padding: 8px 16px;
                border-top: 1px solid var(--evnobex-appfw-border);
                background: var(--evnobex-appfw-menu-bg);
                color: var(--evnobex-appfw-menu-fg);
                font-size: 0.85em;
            }

            /* ─── Layout: desktop, left menu ─── */
            .evnobex-appfw[data-layout="desktop-left"] {
                grid-template-columns: var(--evnobex-appfw-menu-width) 1fr;
                grid-template-rows: 1fr auto;
                grid-template-areas: "menu content" "footer footer";
            }
            /* ─── Layout: desktop, top menu ─── */
            .evnobex-appfw[data-layout="desktop-top"] {
                grid-template-columns: 1fr;
                grid-template-rows: auto 1fr auto;
                grid-template-areas: "menu" "content" "footer";
            }
            /* ─── Layout: desktop, header + left menu below ─── */
            .evnobex-appfw[data-layout="desktop-header-left"] {
                grid-template-columns: var(--evnobex-appfw-menu-width) 1fr;
                grid-template-rows: var(--evnobex-appfw-header-height) 1fr auto;
                grid-template-areas: "header header" "menu content" "footer footer";
            }
            /* ─── Layout: desktop, header with top menu inside it ─── */
            .evnobex-appfw[data-layout="desktop-header-top"] {
                grid-template-columns: 1fr;
                grid-template-rows: var(--evnobex-appfw-header-height) 1fr auto;
                grid-template-areas: "header" "content" "footer";
            }
            /* ─── Layout: desktop, no menu ─── */
            .evnobex-appfw[data-layout="desktop-none"] {
                grid-template-columns: 1fr;
                grid-template-rows: var(--evnobex-appfw-header-height) 1fr auto;
                grid-template-areas: "header" "content" "footer";
            }
            /* When NoHeader is true the header row is hidden entirely. */
            .evnobex-appfw[data-layout="desktop-none"][data-no-header="true"] {
                grid-template-rows: 1fr auto;
                grid-template-areas: "content" "footer";
            }

            /* ─── Layout: mobile hamburger ─── */
            .evnobex-appfw[data-layout="mobile-hamburger"] {
                grid-template-columns: 1fr;
                grid-template-rows: var(--evnobex-appfw-header-height) 1fr auto;
                grid-template-areas: "header" "content" "footer";
            }

            /* ─── Layout: mobile bottom-icons ─── */
            .evnobex-appfw[data-layout="mobile-bottom"] {
                grid-template-columns: 1fr;
                grid-template-rows: var(--evnobex-appfw-header-height) 1fr var(--evnobex-appfw-bottom-height) auto;
                grid-template-areas: "header" "content" "bottom" "footer";
            }
            .evnobex-appfw[data-layout="mobile-bottom"][data-no-header="true"] {
                grid-template-rows: 1fr var(--evnobex-appfw-bottom-height) auto;
                grid-template-areas: "content" "bottom" "footer";
            }

            /* ─── Layout: mobile no menu ─── */
            .evnobex-appfw[data-layout="mobile-none"] {
                grid-template-columns: 1fr;
                grid-template-rows: var(--evnobex-appfw-header-height) 1fr auto;
                grid-template-areas: "header" "content" "footer";
            }
            .evnobex-appfw[data-layout="mobile-none"][data-no-header="true"] {
                grid-template-rows: 1fr auto;
                grid-template-areas: "content" "footer";
            }

            /* Tablet inherits the desktop / mobile classes via the resolver — no separate rules needed. */

            /* In hamburger / drawer mode the menu floats over content, so the grid only manages header/content/footer. */
            .evnobex-appfw[data-layout="mobile-hamburger"] .evnobex-appfw-menu-area-drawer { display: block; }
        </style>
        """;
}
