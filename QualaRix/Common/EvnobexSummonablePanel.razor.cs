/*
 * Renders one piece of child content in one of three ways. On desktop it is an inline side panel;
 * on other device classes it is a fixed overlay, as a right-hand drawer for Tablet and a bottom
 * sheet otherwise. The device class comes from ForcedDeviceClass, then the cascaded value, then
 * Desktop. IsOpen works with IsOpenChanged as a two-way pair: the close button, a backdrop click
 * and the Escape key all go through ClosePanel, which sets it false and reports false. A shared
 * style block is emitted after the panel on every render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Evnobex.Components.Common;

public class EvnobexSummonablePanel : ComponentBase, IDisposable
{
    [Parameter] public bool IsOpen { get; set; } = true;
    [Parameter] public string Title { get; set; } = "";

    // Desktop: inline panel
    [Parameter] public int DesktopWidthPx { get; set; } = 320;

    // Tablet: drawer
    [Parameter] public int TabletDrawerWidthPx { get; set; } = 360;

    // Mobile: bottom sheet
    [Parameter] public string MobileSheetHeight { get; set; } = "75vh";

    [Parameter] public bool ShowCloseButton { get; set; } = true;
    [Parameter] public string CssClass { get; set; } = "";

    [CascadingParameter(Name = "EvnobexDeviceClass")]
    public EvnobexDeviceClass? DeviceClass { get; set; }

    // Optional - can force a device class regardless of cascaded value
    [Parameter] public EvnobexDeviceClass? ForcedDeviceClass { get; set; }

    /// <summary>
    /// Forced wins over cascaded, so a cascaded Tablet with ForcedDeviceClass Desktop gives
    /// Desktop. With neither set, the panel is Desktop.
    /// </summary>
    private EvnobexDeviceClass EffectiveDeviceClass =>
        ForcedDeviceClass ?? DeviceClass ?? EvnobexDeviceClass.Desktop;

    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Only ClosePanel invokes this, and only with false; nothing here reports an opening.
    /// </summary>
    [Parameter]
    public EventCallback<bool> IsOpenChanged { get; set; }

    /// <summary>
    /// CSS z-index for the overlay panel; its backdrop uses ZIndex - 1.
    /// Override per instance to stack a second EvnobexSummonablePanel above a first one,
    /// for example EvnobexThemeBuilder's sheet-on-sheet pattern.
    /// </summary>
    [Parameter] public int ZIndex { get; set; } = 1041;

    /// <summary>
    /// The default 320 gives "width: 320px;".
    /// </summary>
    private string DesktopStyle => $"width: {DesktopWidthPx}px;";

    /// <summary>
    /// Only Tablet gets the drawer; every other non-desktop class falls through to the bottom
    /// sheet.
    /// </summary>
    private string OverlayPanelCss => EffectiveDeviceClass == EvnobexDeviceClass.Tablet
        ? "evnobex-sp-overlay evnobex-sp-drawer"
        : "evnobex-sp-overlay evnobex-sp-sheet";

    /// <summary>
    /// The sheet height is inserted as written, so it must carry its CSS unit, as the default 75vh
    /// does.
    /// </summary>
    private string OverlayStyle => EffectiveDeviceClass == EvnobexDeviceClass.Tablet
        ? $"width: {TabletDrawerWidthPx}px;"
        : $"height: {MobileSheetHeight};";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Desktop mode renders no header, backdrop or key handling. Title, ShowCloseButton, ZIndex
        // and the tablet and mobile sizes have no effect here.
        if (EffectiveDeviceClass == EvnobexDeviceClass.Desktop)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "evnobex-sp-desktop " + CssClass);
            builder.AddAttribute(2, "style", DesktopStyle);
            // Blazor omits a boolean attribute whose value is false, so hidden appears only while
            // closed and the content stays mounted either way.
            builder.AddAttribute(3, "hidden", !IsOpen);
            builder.AddContent(4, ChildContent);
            builder.CloseElement();
        }
        else
        {
            // The backdrop exists only while open, and removing it on close means its fade-in
            // animation replays each time the panel opens.
            if (IsOpen)
            {
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "evnobex-sp-backdrop");
                // The backdrop sits one below the panel, so the default 1041 puts it at 1040,
                // beneath the overlay but above anything with a lower z-index.
                builder.AddAttribute(7, "style", $"z-index: {ZIndex - 1};");
                builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleBackdropClick));
                builder.CloseElement();
            }

            // The overlay stays rendered while closed so the CSS transform transition can slide it
            // in and out. evnobex-sp-open switches the transform to 0.
            builder.OpenElement(9, "div");
            // An empty open-state slot or CssClass only leaves extra spaces, which a class list
            // ignores.
            builder.AddAttribute(10, "class", $"{OverlayPanelCss} {(IsOpen ? "evnobex-sp-open" : "")} {CssClass}");
            builder.AddAttribute(11, "style", $"z-index: {ZIndex}; {OverlayStyle}");
            // Keydown only reaches this handler while focus is inside the overlay, and nothing
            // here moves focus there.
            builder.AddAttribute(12, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
            // The overlay is focusable only while open, so the closed, off-screen overlay is
            // skipped by tab navigation.
            builder.AddAttribute(13, "tabindex", IsOpen ? 0 : -1);
            builder.AddAttribute(14, "role", "dialog");
            builder.AddAttribute(15, "aria-modal", "true");
            builder.AddAttribute(16, "aria-label", Title);

            // The header appears if either part is wanted. With only the close button, the title
            // span is still rendered, empty.
            if (ShowCloseButton || !string.IsNullOrEmpty(Title))
            {
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "evnobex-sp-header");
                builder.OpenElement(19, "span");
                builder.AddAttribute(20, "class", "evnobex-sp-title");
                builder.AddContent(21, Title);
                builder.CloseElement();
                if (ShowCloseButton)
                {
                    builder.OpenElement(22, "button");
                    builder.AddAttribute(23, "class", "evnobex-sp-close-btn");
                    builder.AddAttribute(24, "type", "button");
                    builder.AddAttribute(25, "aria-label", "Close");
                    builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePanel));
                    // The inline SVG draws two crossing diagonal lines as the close icon and takes
                    // the button's colour through currentColor.
                    builder.AddMarkupContent(27,
                        "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" width=\"18\" height=\"18\">" +
                        "<line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\"></line>\n                            " +
                        "<line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\"></line></svg>");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // ChildContent is rendered whether or not the panel is open, so child components keep
            // their state while closed. Switching between desktop and overlay mode renders it at a
            // different sequence position, which rebuilds those components.
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "evnobex-sp-body");
            builder.AddContent(30, ChildContent);
            builder.CloseElement();
            builder.CloseElement();
        }

        // Every instance emits this block on every render, and its rules are global rather than
        // scoped to this component.
        builder.AddMarkupContent(31, PanelStyles);
    }

    /// <summary>
    /// The drawer and sheet start translated fully off-screen by 100% of their own size and slide
    /// in through the 220ms transform transition.
    /// </summary>
    private const string PanelStyles =
        "<style>\n" +
        "    /* ── Desktop inline panel ────────────────────────────────────────────── */\n" +
        "    .evnobex-sp-desktop {\n" +
        "        background-color: var(--evnobex-color-bg, #fff);\n" +
        "        border: 1px solid var(--evnobex-color-border, #dee2e6);\n" +
        "        border-radius: var(--evnobex-border-radius, 0.25rem);\n" +
        "        overflow: auto;\n" +
        "    }\n" +
        "\n" +
        "    /* ── Backdrop ────────────────────────────────────────────────────────── */\n" +
        "    /* z-index is configurable via the ZIndex parameter (defaults to 1041 for the\n" +
        "       overlay and ZIndex-1 for the backdrop). This lets a consumer stack a\n" +
        "       second EvnobexSummonablePanel above a first (e.g. EvnobexThemeBuilder's\n" +
        "       sheet-on-sheet pattern) by passing ZIndex=\"1051\" on the second instance. */\n" +
        "    .evnobex-sp-backdrop {\n" +
        "        position: fixed;\n" +
        "        inset: 0;\n" +
        "        background-color: rgba(0, 0, 0, 0.4);\n" +
        "        animation: evnobex-sp-backdrop-in 220ms ease-out;\n" +
        "    }\n" +
        "\n" +
        "    @keyframes evnobex-sp-backdrop-in {\n" +
        "        from { opacity: 0; }\n" +
        "        to   { opacity: 1; }\n" +
        "    }\n" +
        "\n" +
        "    /* ── Shared overlay panel ────────────────────────────────────────────── */\n" +
        "    .evnobex-sp-overlay {\n" +
        "        position: fixed;\n" +
        "        background-color: var(--evnobex-color-bg, #fff);\n" +
        "        border: 1px solid var(--evnobex-color-border, #dee2e6);\n" +
        "        box-shadow: 0 8px 32px rgba(0, 0, 0, 0.18);\n" +
        "        display: flex;\n" +
        "        flex-direction: column;\n" +
        "        overflow: hidden;\n" +
        "        transition: transform 220ms ease-out;\n" +
        "    }\n" +
        "\n" +
        "    /* ── Tablet: right drawer ────────────────────────────────────────────── */\n" +
        "    .evnobex-sp-drawer {\n" +
        "        top: 0;\n" +
        "        right: 0;\n" +
        "        bottom: 0;\n" +
        "        transform: translateX(100%);\n" +
        "    }\n" +
        "\n" +
        "    .evnobex-sp-drawer.evnobex-sp-open {\n" +
        "        transform: translateX(0);\n" +
        "    }\n" +
        "\n" +
        "    /* ── Mobile: bottom sheet ────────────────────────────────────────────── */\n" +
        "    .evnobex-sp-sheet {\n" +
        "        left: 0;\n" +
        "        right: 0;\n" +
        "        bottom: 0;\n" +
        "        border-bottom-left-radius: 0;\n" +
        "        border-bottom-right-radius: 0;\n" +
        "        border-top-left-radius: var(--evnobex-border-radius-lg, 0.75rem);\n" +
        "        border-top-right-radius: var(--evnobex-border-radius-lg, 0.75rem);\n" +
        "        transform: translateY(100%);\n" +
        "    }\n" +
        "\n" +
        "    .evnobex-sp-sheet.evnobex-sp-open {\n" +
        "        transform: translateY(0);\n" +
        "    }\n" +
        "\n" +
        "    /* ── Header bar ──────────────────────────────────────────────────────── */\n" +
        "    .evnobex-sp-header {\n" +
        "        display: flex;\n" +
        "        align-items: center;\n" +
        "        justify-content: space-between;\n" +
        "        padding: 0.75rem 1rem;\n" +
        "        border-bottom: 1px solid var(--evnobex-color-border, #dee2e6);\n" +
        "        background-color: var(--evnobex-color-bg-alt, var(--evnobex-color-bg, #f8f9fa));\n" +
        "        flex-shrink: 0;\n" +
        "    }\n" +
        "\n" +
        "    .evnobex-sp-title {\n" +
        "        font-weight: 600;\n" +
        "        font-size: var(--evnobex-font-size-md, 1rem);\n" +
        "        color: var(--evnobex-color-text, #212529);\n" +
        "        overflow: hidden;\n" +
        "        text-overflow: ellipsis;\n" +
        "        white-space: nowrap;\n" +
        "    }\n" +
        "\n" +
        "    .evnobex-sp-close-btn {\n" +
        "        display: flex;\n" +
        "        align-items: center;\n" +
        "        justify-content: center;\n" +
        "        border: none;\n" +
        "        background: transparent;\n" +
        "        cursor: pointer;\n" +
        "        color: var(--evnobex-color-text-muted, #6c757d);\n" +
        "        padding: 0.25rem;\n" +
        "        border-radius: var(--evnobex-border-radius, 0.25rem);\n" +
        "        flex-shrink: 0;\n" +
        "        transition: color 220ms ease-out, background-color 220ms ease-out;\n" +
        "    }\n" +
        "\n" +
        "    .evnobex-sp-close-btn:hover {\n" +
        "        color: var(--evnobex-color-text, #212529);\n" +
        "        background-color: var(--evnobex-color-hover-bg, #f0f0f0);\n" +
        "    }\n" +
        "\n" +
        "    /* ── Body ────────────────────────────────────────────────────────────── */\n" +
        "    .evnobex-sp-body {\n" +
        "        flex: 1 1 auto;\n" +
        "        overflow-y: auto;\n" +
        "        overflow-x: hidden;\n" +
        "    }\n" +
        "</style>";

    /// <summary>
    /// Matches only the exact key name Escape; other keys do nothing.
    /// </summary>
    private async Task HandleKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Escape")
            await ClosePanel();
    }

    /// <summary>
    /// A backdrop click closes the panel the same way the button does.
    /// </summary>
    private async Task HandleBackdropClick()
    {
        await ClosePanel();
    }

    private async Task ClosePanel()
    {
        // IsOpen is set locally first so this component renders closed right after the event, even
        // if no parent handles IsOpenChanged.
        IsOpen = false;
        // An unassigned IsOpenChanged completes without effect, so an unbound panel simply closes
        // itself.
        await IsOpenChanged.InvokeAsync(false);
    }

    public void Dispose()
    {
        // Nothing to unsubscribe from yet; kept as extension point
    }
}
