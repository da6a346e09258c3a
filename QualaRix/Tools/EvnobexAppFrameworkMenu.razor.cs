using Microsoft.AspNetCore.Components;

namespace Evnobex.Components.Tools;

/// <summary>
/// Top-level container for the app-framework navigation tree. Holds a collection of
/// <see cref="EvnobexAppFrameworkMenuItem"/> children plus styling parameters; the rendered
/// shell (sidebar / top strip / bottom bar) places itself according to the parent's
/// <see cref="EvnobexAppFramework.MenuVariant"/>.
/// </summary>
/// <example>
/// <code>
/// &lt;EvnobexAppFrameworkMenu BackgroundColor="#212529" TextColor="#fff"
///                      HoverBackgroundColor="#343a40"
///                      ActiveBackgroundColor="rgba(13,110,253,0.20)">
///     &lt;EvnobexAppFrameworkMenuItem Icon="house" Text="Home"      Href="/" />
///     &lt;EvnobexAppFrameworkMenuItem Icon="book"  Text="API Docs">
///         &lt;EvnobexAppFrameworkMenuItem Icon="chevron-right" Text="Components"
///                                  Href="/EvnobexComponentsBrowser" />
///         &lt;EvnobexAppFrameworkMenuItem Icon="chevron-right" Text="Theme tokens"
///                                  Href="/EvnobexThemeTokenRef" />
///     &lt;/EvnobexAppFrameworkMenuItem>
///     &lt;EvnobexAppFrameworkMenuItem Icon="chat-dots-fill" Text="Prompt Builder"
///                              Href="/EvnobexPromptBuilder" Disabled="true" />
/// &lt;/EvnobexAppFrameworkMenu>
/// </code>
/// </example>
public partial class EvnobexAppFrameworkMenu : ComponentBase
{
    /// <summary>
    /// Top-level items in the order they registered, which is the order their OnInitialized ran;
    /// this is also the order they render in. Nested items never land here, since they register
    /// with their parent item instead.
    /// </summary>
    private readonly List<EvnobexAppFrameworkMenuItem> _items = new();

    /// <summary>
    /// [Menu.Item] child items. These are registered with the menu (parameters captured and
    /// rendered inside a hidden div) but their visible output is driven by the cascading
    /// <see cref="_items"/> list instead — this avoids rendering each item twice.
    /// </summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    [Parameter] public RenderFragment? HeaderTemplate { get; set; }

    [Parameter] public RenderFragment? FooterTemplate { get; set; }

    // ---------------------------------------------------------------
    //  Styling
    //
    //  Defaults are intentionally null — the menu then falls through to the
    //  matching --evnobex-appfw-* CSS variable (which EvnobexAppFramework also sets
    //  from the shell's BackgroundColor / TextColor / ActiveBackgroundColor /
    //  ActiveTextColor). Setting a Color parameter on the menu still overrides
    //  the shell's value for that one side.
    // ---------------------------------------------------------------

    [Parameter] public string? BackgroundColor { get; set; }
    [Parameter] public string? TextColor { get; set; }
    /// <summary>
    /// This colour is not part of MenuStyle. It reaches items only through
    /// HoverBackgroundColorResolved.
    /// </summary>
    [Parameter] public string? HoverBackgroundColor { get; set; }
    [Parameter] public string? ActiveBackgroundColor { get; set; }
    [Parameter] public string? ActiveTextColor { get; set; }

    /// <summary>Default font family applied to every menu item (unless overridden per-item).</summary>
    [Parameter] public string? FontFamily { get; set; }

    /// <summary>Default font size (CSS value) applied to every menu item.</summary>
    [Parameter] public string? FontSize { get; set; }

    /// <summary>Default font weight applied to every menu item.</summary>
    [Parameter] public string? FontWeight { get; set; }

    /// <summary>Spacing between items (CSS value).</summary>
    [Parameter] public string? Gap { get; set; }

    /// <summary>Padding around the menu list (CSS value).</summary>
    [Parameter] public string? Padding { get; set; }

    [CascadingParameter] public EvnobexAppFramework? Parent { get; set; }

    /// <summary>Resolved variant from the parent shell — `Sidebar` when detached.</summary>
    public EvnobexAppFrameworkMenuVariant Variant
        => Parent?.CurrentMenuVariant ?? EvnobexAppFrameworkMenuVariant.Sidebar;

    /// <summary>
    /// Any variant not listed here gets the sidebar class.
    /// </summary>
    private string VariantCssClass => Variant switch
    {
        EvnobexAppFrameworkMenuVariant.TopStrip  => "evnobex-appfw-menu-top",
        EvnobexAppFrameworkMenuVariant.BottomBar => "evnobex-appfw-menu-bottom",
        _                                    => "evnobex-appfw-menu-side",
    };

    /// <summary>
    /// Null or empty parameters emit nothing, so the CSS defaults and variables apply. For example,
    /// BackgroundColor="#212529" with Gap="4px" gives "background:#212529;gap:4px;". Values are
    /// appended verbatim.
    /// </summary>
    private string MenuStyle
    {
        get
        {
            var sb = new System.Text.StringBuilder();
            if (!string.IsNullOrEmpty(BackgroundColor)) sb.Append($"background:{BackgroundColor};");
            if (!string.IsNullOrEmpty(TextColor))       sb.Append($"color:{TextColor};");
            if (!string.IsNullOrEmpty(FontFamily))      sb.Append($"font-family:{FontFamily};");
            if (!string.IsNullOrEmpty(FontSize))        sb.Append($"font-size:{FontSize};");
            if (!string.IsNullOrEmpty(FontWeight))      sb.Append($"font-weight:{FontWeight};");
            if (!string.IsNullOrEmpty(Gap))             sb.Append($"gap:{Gap};");
            if (!string.IsNullOrEmpty(Padding))         sb.Append($"padding:{Padding};");
            return sb.ToString();
        }
    }

    /// <summary>Menu-level hover background, used by items that don't set their own.</summary>
    internal string? HoverBackgroundColorResolved => HoverBackgroundColor;
    /// <summary>
    /// When these are null, an active item keeps its own background and text colour.
    /// </summary>
    internal string? ActiveBackgroundColorResolved => ActiveBackgroundColor;
    internal string? ActiveTextColorResolved => ActiveTextColor;

    internal void AddItem(EvnobexAppFrameworkMenuItem item)
    {
        // A repeat registration of the same instance adds no second row and triggers no extra
        // render.
        if (!_items.Contains(item))
        {
            _items.Add(item);
            // Items register during the menu's own render of ChildContent, so the re-render is
            // queued through InvokeAsync rather than run inline. The returned task is discarded.
            _ = InvokeAsync(StateHasChanged);
        }
    }

    internal void RemoveItem(EvnobexAppFrameworkMenuItem item)
    {
        // Remove returns false for an item that was never added, so that case causes no re-render.
        if (_items.Remove(item))
            _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Child rows render inside this menu's list through item.Render(), so a change to an item's
    /// children has to re-render the menu too.
    /// </summary>
    internal void RequestRender() => _ = InvokeAsync(StateHasChanged);
}
