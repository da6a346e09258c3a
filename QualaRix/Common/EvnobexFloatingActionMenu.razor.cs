/*
 * Renders a fixed-position round button that shows or hides a menu of caller-supplied content, and
 * emits its own style block on every render. A single private open flag drives the markup. A click
 * on the button flips it. A click on the full-screen backdrop, or Escape pressed on the button or
 * the menu, clears it. Each change re-renders through the event callbacks bound to this component.
 * The cascaded device class chooses the menu's form: a full-width sheet fixed to the bottom of the
 * viewport on mobile, otherwise a panel anchored beside the button in the corner chosen by
 * Position.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Evnobex.Components.Common;

/// <summary>
/// Floating action button that opens a device-aware popover menu:
/// a bottom-sheet on mobile, an anchored popup on tablet and desktop.
/// </summary>
public partial class EvnobexFloatingActionMenu : ComponentBase
{
    /// <summary>
    /// Stays null until an ancestor cascades a value under this exact name, and while null the
    /// render method outputs only the style block.
    /// </summary>
    [CascadingParameter(Name = "EvnobexDeviceClass")] public EvnobexDeviceClass? DeviceClass { get; set; }

    /// <summary>
    /// Rendered unchanged inside the role="menu" container; this component adds no item markup or
    /// focus movement of its own.
    /// </summary>
    [Parameter] public RenderFragment ChildContent { get; set; }
    [Parameter] public EvnobexFloatingActionMenuPosition Position { get; set; }

    /// <summary>Bootstrap-compatible Bootstrap Icons class string.</summary>
    [Parameter] public string Icon { get; set; } = "bi bi-three-dots";

    /// <summary>Accessible label for the FAB button.</summary>
    [Parameter] public string Label { get; set; } = "";

    /// <summary>
    /// Appended to the root div after the corner class, so caller rules can target the same element
    /// that carries the fixed positioning.
    /// </summary>
    [Parameter] public string CssClass { get; set; } = "";

    /// <summary>
    /// The backdrop (z-index 1042) sits just below the root (1043), so it catches clicks outside
    /// the button and menu. The popup offset calc(3.25rem + 0.75rem) is the button's 3.25rem height
    /// plus a 0.75rem gap. The popover is hidden by opacity 0 and pointer-events none rather than
    /// by removal, which lets the 220ms transform and opacity transitions run both ways.
    /// </summary>
    private const string StyleMarkup =
        "<style>\n" +
        "    /* ── Backdrop ────────────────────────────────────────────────────────── */\n" +
        "    .evnobex-fam-backdrop {\n" +
        "        position: fixed;\n" +
        "        inset: 0;\n" +
        "        z-index: 1042;\n" +
        "    }\n" +
        "\n" +
        "    /* ── Root anchor ─────────────────────────────────────────────────────── */\n" +
        "    .evnobex-fam-root {\n" +
        "        position: fixed;\n" +
        "        z-index: 1043;\n" +
        "    }\n" +
        "\n" +
        "    .evnobex-fam-pos-br { bottom: 1.25rem; right: 1.25rem; }\n" +
        "    .evnobex-fam-pos-bl { bottom: 1.25rem; left: 1.25rem;  }\n" +
        "    .evnobex-fam-pos-tr { top: 1.25rem;    right: 1.25rem; }\n" +
        "    .evnobex-fam-pos-tl { top: 1.25rem;    left: 1.25rem;  }\n" +
        "\n" +
        "    /* ── FAB button ──────────────────────────────────────────────────────── */\n" +
        "    .evnobex-fam-fab {\n" +
        "        width: 3.25rem;\n" +
        "        height: 3.25rem;\n" +
        "        border-radius: 50%;\n" +
        "        border: none;\n" +
        "        background-color: var(--evnobex-color-primary, #0d6efd);\n" +
        "        color: #fff;\n" +
        "        display: flex;\n" +
        "        align-items: center;\n" +
        "        justify-content: center;\n" +
        "        font-size: 1.25rem;\n" +
        "        cursor: pointer;\n" +
        "        box-shadow: 0 4px 12px rgba(0, 0, 0, 0.22);\n" +
        "        transition: transform 220ms ease-out, background-color 220ms ease-out;\n" +
        "        position: relative;\n" +
        "        z-index: 1;\n" +
        "    }\n" +
        "\n" +
        "    .evnobex-fam-fab:hover {\n" +
        "        background-color: var(--evnobex-color-primary-hover, #0b5ed7);\n" +
        "    }\n" +
        "\n" +
        "    .evnobex-fam-fab--open {\n" +
        "        transform: rotate(45deg);\n" +
        "    }\n" +
        "\n" +
        "    /* ── Popover shared ──────────────────────────────────────────────────── */\n" +
        "    .evnobex-fam-popover {\n" +
        "        position: absolute;\n" +
        "        background-color: var(--evnobex-color-bg, #fff);\n" +
        "        border: 1px solid var(--evnobex-color-border, #dee2e6);\n" +
        "        border-radius: var(--evnobex-border-radius-lg, 0.75rem);\n" +
        "        box-shadow: 0 8px 32px rgba(0, 0, 0, 0.18);\n" +
        "        overflow: hidden;\n" +
        "        pointer-events: none;\n" +
        "        opacity: 0;\n" +
        "        transition: transform 220ms ease-out, opacity 220ms ease-out;\n" +
        "    }\n" +
        "\n" +
        "    .evnobex-fam-popover--open {\n" +
        "        pointer-events: all;\n" +
        "        opacity: 1;\n" +
        "    }\n" +
        "\n" +
        "    /* ── Tablet popover: slides up from the FAB ──────────────────────────── */\n" +
        "    .evnobex-fam-popover--popup {\n" +
        "        bottom: calc(3.25rem + 0.75rem);  /* above FAB */\n" +
        "        right: 0;\n" +
        "        min-width: 200px;\n" +
        "        max-width: 280px;\n" +
        "        transform: translateY(12px);\n" +
        "    }\n" +
        "\n" +
        "    .evnobex-fam-popover--popup.evnobex-fam-popover--open {\n" +
        "        transform: translateY(0);\n" +
        "    }\n" +
        "\n" +
        "    /* Position override for left-anchored FABs */\n" +
        "    .evnobex-fam-pos-bl .evnobex-fam-popover--popup,\n" +
        "    .evnobex-fam-pos-tl .evnobex-fam-popover--popup {\n" +
        "        right: auto;\n" +
        "        left: 0;\n" +
        "    }\n" +
        "\n" +
        "    /* Position override for top-anchored FABs */\n" +
        "    .evnobex-fam-pos-tr .evnobex-fam-popover--popup,\n" +
        "    .evnobex-fam-pos-tl .evnobex-fam-popover--popup {\n" +
        "        bottom: auto;\n" +
        "        top: calc(3.25rem + 0.75rem);\n" +
        "        transform: translateY(-12px);\n" +
        "    }\n" +
        "\n" +
        "    .evnobex-fam-pos-tr .evnobex-fam-popover--popup.evnobex-fam-popover--open,\n" +
        "    .evnobex-fam-pos-tl .evnobex-fam-popover--popup.evnobex-fam-popover--open {\n" +
        "        transform: translateY(0);\n" +
        "    }\n" +
        "\n" +
        "    /* ── Mobile: bottom-sheet style popover ──────────────────────────────── */\n" +
        "    .evnobex-fam-popover--sheet {\n" +
        "        position: fixed;\n" +
        "        left: 0;\n" +
        "        right: 0;\n" +
        "        bottom: 0;\n" +
        "        max-height: 55vh;\n" +
        "        overflow-y: auto;\n" +
        "        border-radius: var(--evnobex-border-radius-lg, 0.75rem) var(--evnobex-border-radius-lg, 0.75rem) 0 0;\n" +
        "        transform: translateY(100%);\n" +
        "    }\n" +
        "\n" +
        "    .evnobex-fam-popover--sheet.evnobex-fam-popover--open {\n" +
        "        transform: translateY(0);\n" +
        "    }\n" +
        "</style>";

    /// <summary>
    /// Any value not matched here, including BottomRight, falls through to the bottom-right class;
    /// for example TopLeft yields "evnobex-fam-pos-tl", which the styles use to pin the root
    /// 1.25rem from the top and left edges and to flip the popup below and to the right of the
    /// button.
    /// </summary>
    private string PositionCss => Position switch
    {
        EvnobexFloatingActionMenuPosition.BottomLeft => "evnobex-fam-pos-bl",
        EvnobexFloatingActionMenuPosition.TopRight   => "evnobex-fam-pos-tr",
        EvnobexFloatingActionMenuPosition.TopLeft    => "evnobex-fam-pos-tl",
        _ => "evnobex-fam-pos-br"
    };

    /// <summary>
    /// On mobile the root is padded by the bottom safe-area inset, falling back to 0 where the
    /// environment variable is undefined; other classes get an empty style attribute.
    /// </summary>
    private string RootStyle => DeviceClass == EvnobexDeviceClass.Mobile
        ? "padding-bottom: env(safe-area-inset-bottom, 0);"
        : "";

    /// <summary>
    /// Starts false, so the menu is closed on first render.
    /// </summary>
    private bool _isOpen;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Until a device class has been cascaded, no button or popover is rendered, only the style
        // block. This keeps a phone from briefly showing the desktop popup before the viewport is
        // measured.
        if (DeviceClass.HasValue)
        {
            // The backdrop exists only while open, so no invisible layer blocks the page when the
            // menu is closed.
            if (_isOpen)
            {
                // Sequence numbers are fixed per position in this method, so the backdrop
                // appearing or disappearing does not shift the numbers of the root, button or
                // popover that follow.
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "evnobex-fam-backdrop");
                builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
                builder.CloseElement();
            }

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "evnobex-fam-root " + PositionCss + " " + CssClass);
            builder.AddAttribute(5, "style", RootStyle);

            builder.OpenElement(6, "button");
            // The open modifier rotates the icon 45 degrees, so the default three-dots icon turns
            // while the menu is open.
            builder.AddAttribute(7, "class", "evnobex-fam-fab " + (_isOpen ? "evnobex-fam-fab--open" : ""));
            builder.AddAttribute(8, "type", "button");
            // A null or empty Label falls back to "Open menu", so the icon-only button always has
            // an accessible name.
            builder.AddAttribute(9, "aria-label", string.IsNullOrEmpty(Label) ? "Open menu" : Label);
            // The string "true" or "false" is written out rather than a bool, so the attribute is
            // present in both states.
            builder.AddAttribute(10, "aria-expanded", _isOpen ? "true" : "false");
            builder.AddAttribute(11, "aria-haspopup", "true");
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Toggle));
            builder.AddAttribute(13, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleFabKeyDown));
            builder.OpenElement(14, "i");
            builder.AddAttribute(15, "class", Icon);
            builder.AddAttribute(16, "aria-hidden", "true");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(17, "\n\n        ");

            // The popover stays in the tree while closed so its CSS transition can animate; the
            // open class alone makes it visible and clickable.
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class",
                "evnobex-fam-popover "
                + (DeviceClass == EvnobexDeviceClass.Mobile ? "evnobex-fam-popover--sheet" : "evnobex-fam-popover--popup")
                + " "
                + (_isOpen ? "evnobex-fam-popover--open" : ""));
            builder.AddAttribute(20, "role", "menu");
            builder.AddAttribute(21, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandlePopoverKeyDown));
            builder.AddContent(22, ChildContent);
            builder.CloseElement();

            builder.CloseElement();
        }

        // Added after the conditional block, so the styles are present even before a device class
        // arrives.
        builder.AddMarkupContent(23, StyleMarkup);
    }

    /// <summary>
    /// Drives the flag only; the re-render comes from the event callback created with this
    /// component as receiver.
    /// </summary>
    private void Toggle() => _isOpen = !_isOpen;
    private void Close() => _isOpen = false;

    private void HandleFabKeyDown(KeyboardEventArgs e)
    {
        // Keys other than Escape are ignored, and Escape on an already closed menu leaves it
        // closed.
        if (e.Key == "Escape") _isOpen = false;
    }

    private void HandlePopoverKeyDown(KeyboardEventArgs e)
    {
        // Handles Escape pressed while focus is inside the menu content, closing it the same way
        // as Escape on the button.
        if (e.Key == "Escape") _isOpen = false;
    }
}
