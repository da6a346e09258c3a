/*
 * Renders an on/off switch as a Blazor component whose markup is built by hand on the
 * RenderTreeBuilder: an outer flex container, a clickable track holding a thumb, and an optional
 * label placed by LabelPlacement. Value, Size and Disabled become CSS classes that the embedded
 * stylesheet turns into thumb offsets, track widths and colors, and a custom Color becomes an
 * inline background only while the switch is on. Clicks on the track or on an external label go
 * through HandleClick, which flips the local Value and then raises ValueChanged and OnClick, in
 * that order. The component subscribes to the cascaded app state's CultureChanged in OnInitialized
 * and unsubscribes in Dispose, re-rendering whenever the culture changes.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Evnobex.Components.Common;
using System.Drawing;
using System.Text.RegularExpressions;

namespace Evnobex.Components.Controls
{
    /// <summary>
    /// A fully customizable switch component with configurable size, label placement, and color.
    /// Features a sliding thumb animation and smooth color transitions.
    /// </summary>
    public class EvnobexSwitch : ComponentBase, IDisposable
    {
        // ========================================
        // BLOCK 1.5: Root Application State & Parameters
        // ========================================
        [CascadingParameter] public EvnobexRootComponentBase? EvnobexAppState { get; set; }

        /// <summary>
        /// Culture provider cascaded from EvnobexRootPanel. When present, overrides EvnobexAppState.T().
        /// </summary>
        [CascadingParameter] public EvnobexCultureState? CultureState { get; set; }

        /// <summary>
        /// Resolves a translation key. Checks cascaded CultureState first, then EvnobexAppState, then fallback.
        /// </summary>
        private string L(string key, string fallback)
            => CultureState?.T(key)
               ?? EvnobexAppState?.T(key)
               ?? fallback;

        /// <summary>
        /// Runs once per component instance, after the first set of parameters has been assigned,
        /// so the cascaded app state is already available here.
        /// </summary>
        protected override void OnInitialized()
        {
            // With no cascaded app state, nothing is subscribed, and Dispose's matching null check
            // then has nothing to remove.
            if (EvnobexAppState != null)
            {
                // Only EvnobexAppState is subscribed. The handler is attached once, to the instance
                // cascaded at initialisation.
                EvnobexAppState.CultureChanged += OnCultureChanged;
            }
        }

        /// <summary>
        /// The handler ignores the event's details and only asks for a re-render, so labels
        /// resolved through the culture providers are drawn again for the new culture.
        /// </summary>
        private void OnCultureChanged()
        {
            // The event may be raised outside the renderer's synchronization context, so
            // StateHasChanged is dispatched through InvokeAsync rather than called directly.
            InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// The renderer calls this when the component leaves the render tree.
        /// </summary>
        public void Dispose()
        {
            if (EvnobexAppState != null)
            {
                // Removing the handler stops the app state's event from keeping this component
                // alive and from asking a removed component to re-render.
                EvnobexAppState.CultureChanged -= OnCultureChanged;
            }
        }

        // ========================================
        // Common Parameters
        // ========================================
        /// <summary>
        /// When false, the component renders nothing but its styles.
        /// </summary>
        [Parameter] public bool Enabled { get; set; } = true;

        /// <summary>
        /// The size of the switch and its label.
        /// </summary>
        [Parameter] public EvnobexComponentSize Size { get; set; } = EvnobexComponentSize.Medium;

        /// <summary>
        /// Additional CSS class for the component.
        /// </summary>
        [Parameter] public string CssClass { get; set; } = string.Empty;

        // ========================================
        // BLOCK 3: EvnobexSwitch-Specific Parameters
        // ========================================
        /// <summary>
        /// The current on/off state of the switch.
        /// </summary>
        [Parameter] public bool Value { get; set; }

        /// <summary>
        /// Callback invoked when the switch is toggled. Provides the new value.
        /// </summary>
        [Parameter] public EventCallback<bool> ValueChanged { get; set; }

        /// <summary>
        /// Callback invoked when the switch is clicked. Provides the new (after toggle) state.
        /// </summary>
        [Parameter] public EventCallback<bool> OnClick { get; set; }

        /// <summary>
        /// The label text displayed near the switch.
        /// </summary>
        [Parameter] public string? Label { get; set; }

        /// <summary>Determines if a non-empty label exists.</summary>
        private bool HasLabel => !string.IsNullOrWhiteSpace(Label);

        /// <summary>Returns user-provided label or empty string.</summary>
        private string EffectiveLabel => Label ?? "";

        /// <summary>
        /// Where the label is placed relative to the switch. Unlisted placements render the label on the right.
        /// </summary>
        [Parameter] public EvnobexLabelPlacement LabelPlacement { get; set; }

        /// <summary>
        /// The active (ON) track color. Accepts hex ("#28a745"), rgb() ("rgb(40,167,69)") or named colors ("green").
        /// Overrides the default theme primary color when set.
        /// </summary>
        [Parameter] public string? Color { get; set; }

        /// <summary>
        /// When true, the switch is disabled and non-interactive.
        /// </summary>
        [Parameter] public bool Disabled { get; set; }

        // ========================================
        // Code Block #3 - Regular methods
        // ========================================
        private string SizeCssClass =>
            Size == EvnobexComponentSize.Small ? "evnobex-switch-sm" :
            Size == EvnobexComponentSize.Large ? "evnobex-switch-lg" :
            "evnobex-switch-md";

        /// <summary>
        /// Inside labels combine these classes with evnobex-switch-inside-label, and the stylesheet
        /// uses that pair to pick smaller fonts than for external labels.
        /// </summary>
        private string LabelSizeCssClass =>
            Size == EvnobexComponentSize.Small ? "evnobex-switch-label-sm" :
            Size == EvnobexComponentSize.Large ? "evnobex-switch-label-lg" :
            "evnobex-switch-label-md";

        /// <summary>
        /// Adds "active" to the track so the stylesheet paints it with the theme primary color; an
        /// inline TrackColorStyle, when present, overrides that color.
        /// </summary>
        private string ActiveCssClass =>
            Value ? "active" : "";

        /// <summary>
        /// Only styles the track; the click is actually blocked by the Disabled check in
        /// HandleClick.
        /// </summary>
        private string DisabledCssClass =>
            Disabled ? "disabled" : "";

        /// <summary>
        /// Selects one of the per-size thumb offsets in the stylesheet, e.g. a Medium switch moves
        /// its thumb from left 1px to left 21px when turned on.
        /// </summary>
        private string ThumbPositionCssClass =>
            Value ? "on" : "off";

        /// <summary>
        /// Moves the inside label to the side opposite the thumb: when on the thumb is at the
        /// right, so the text sits at the left, and the reverse when off.
        /// </summary>
        private string InsideLabelPositionCssClass =>
            Value ? "inside-on" : "inside-off";

        /// <summary>
        /// Generates inline style for active track background color when a custom Color is set.
        /// Only applies inline style when the switch is ON (active state).
        /// </summary>
        private string TrackColorStyle
        {
            // Produces either an empty string or one "background-color: ..." declaration, checked
            // in the order hex, rgb(), named color; anything that matches none of them yields an
            // empty string, so the theme color shows.
            get
            {
                // While off, no inline color is emitted, so the track falls back to the
                // stylesheet's track background instead of staying colored.
                if (!Value || string.IsNullOrWhiteSpace(Color))
                    return "";

                // Leading and trailing spaces are removed so that " #0F8 " or " red " still match
                // the checks below.
                var color = Color.Trim();

                // Hex color: #RGB or #RRGGBB
                if (color.StartsWith('#'))
                {
                    // Lowercasing lets the regex test only a-f, so "#ABCDEF" and "#abcdef" are
                    // both accepted and emitted in lowercase.
                    var hex = color.ToLowerInvariant();
                    // Short form is widened by doubling each digit, e.g. "#0F8" lowercases to
                    // "#0f8" and becomes "#00ff88".
                    if (hex.Length == 4) // #RGB
                    {
                        // Indexes 1 to 3 are the three digits after '#'; the result always has
                        // length 7.
                        hex = $"#{hex[1]}{hex[1]}{hex[2]}{hex[2]}{hex[3]}{hex[3]}";
                    }
                    // Lengths other than 4 or 7 (such as "#12345" or an eight-digit "#rrggbbaa")
                    // and non-hex digits fail here and fall through; they do not start with "rgb("
                    // and cannot parse as a color name, so they end in an empty string.
                    if (hex.Length == 7 && Regex.IsMatch(hex, "^#[0-9a-f]{6}$"))
                    {
                        // The emitted value is the normalized six-digit form, never the caller's
                        // raw text.
                        return $"background-color: {hex}";
                    }
                }

                // rgb(...)
                if (color.StartsWith("rgb(", StringComparison.OrdinalIgnoreCase))
                {
                    // Only the "rgb(" prefix is checked and the caller's text is passed through
                    // unchanged, so its contents are left for the browser to judge; "rgba(...)"
                    // does not match this prefix and ends in an empty string.
                    return $"background-color: {color}";
                }

                // Named CSS color — use C# Color's own KnownColor enum
                if (Enum.TryParse<KnownColor>(color, true, out var known))
                {
                    // KnownColor is parsed case-insensitively, so "Green", "green" and "GREEN" all
                    // match; the enum also lists system colors such as "Control", which are
                    // accepted the same way.
                    var named = System.Drawing.Color.FromKnownColor(known);
                    // Named colors are emitted as rgb() from the resolved components rather than
                    // as the name, e.g. "green" gives "background-color: rgb(0,128,0)".
                    return $"background-color: rgb({named.R},{named.G},{named.B})";
                }

                // Unrecognized input leaves the style attribute empty, so the class-based color
                // applies.
                return "";
            }
        }

        /// <summary>Toggles the switch state and invokes callbacks.</summary>
        private async Task HandleClick()
        {
            // A disabled switch neither changes state nor raises either callback, even though the
            // click handlers stay attached to the track and labels.
            if (Disabled)
                return;

            // The parameter is flipped locally so the switch re-renders at once; if the parent
            // passes a fixed Value and re-renders, Blazor assigns the parent's value again and
            // overwrites this one.
            Value = !Value;
            // ValueChanged runs first so a two-way binding has taken the new value before OnClick
            // observes it; both receive the value after the toggle, e.g. false becomes true and
            // both get true.
            await ValueChanged.InvokeAsync(Value);
            // Each callback is awaited in turn, so an OnClick handler starts only after the
            // ValueChanged handler has finished; an unset callback does nothing.
            await OnClick.InvokeAsync(Value);
        }

        // ========================================
        // Render tree
        // ========================================
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Both class strings below are shared by every placement except Inside, which builds
            // its own track class so that it can add the wider inside-track class.
            if (Enabled)
            {
                // Example: Size Large, Value true, Disabled false gives "evnobex-switch-track
                // evnobex-switch-lg active " with an empty slot for the disabled class, which the
                // browser ignores.
                var trackClass = $"evnobex-switch-track {SizeCssClass} {ActiveCssClass} {DisabledCssClass}";
                // The thumb's class only carries on or off; its size comes from the size class on
                // the enclosing track through descendant selectors in the stylesheet.
                var thumbClass = $"evnobex-switch-thumb {ThumbPositionCssClass}";

                // ------------------------------------
                // LabelPlacement: Above
                // Label sits above the switch track.
                // ------------------------------------
                if (LabelPlacement == EvnobexLabelPlacement.Above)
                {
                    // Each placement uses its own range of sequence numbers (0-11, 12-23, 24-35,
                    // 36-46, 47-58), so when LabelPlacement changes, the renderer's diff sees
                    // different frames and rebuilds the subtree instead of patching unrelated
                    // elements.
                    __builder.OpenElement(0, "div");
                    __builder.AddAttribute(1, "class", "evnobex-switch-outer evnobex-switch-outer-vertical");
                    // A null, empty or whitespace-only Label renders no label element at all,
                    // leaving just the track in the column.
                    if (HasLabel)
                    {
                        __builder.OpenElement(2, "label");
                        __builder.AddAttribute(3, "class", $"evnobex-switch-label evnobex-switch-label-above {LabelSizeCssClass}");
                        // Clicking the label toggles the switch as well, through the same handler
                        // as the track.
                        __builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
                        __builder.AddContent(5, EffectiveLabel);
                        __builder.CloseElement();
                    }
                    __builder.OpenElement(6, "div");
                    __builder.AddAttribute(7, "class", trackClass);
                    __builder.AddAttribute(8, "style", TrackColorStyle);
                    __builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
                    __builder.OpenElement(10, "div");
                    __builder.AddAttribute(11, "class", thumbClass);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                // ------------------------------------
                // LabelPlacement: Below
                // Label sits below the switch track.
                // ------------------------------------
                else if (LabelPlacement == EvnobexLabelPlacement.Below)
                {
                    // Same structure as Above, but the track is emitted before the label, so the
                    // column places the label underneath.
                    __builder.OpenElement(12, "div");
                    __builder.AddAttribute(13, "class", "evnobex-switch-outer evnobex-switch-outer-vertical");
                    __builder.OpenElement(14, "div");
                    __builder.AddAttribute(15, "class", trackClass);
                    __builder.AddAttribute(16, "style", TrackColorStyle);
                    __builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
                    __builder.OpenElement(18, "div");
                    __builder.AddAttribute(19, "class", thumbClass);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    if (HasLabel)
                    {
                        __builder.OpenElement(20, "label");
                        __builder.AddAttribute(21, "class", $"evnobex-switch-label evnobex-switch-label-below {LabelSizeCssClass}");
                        __builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
                        __builder.AddContent(23, EffectiveLabel);
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }
                // ------------------------------------
                // LabelPlacement: Left
                // Label sits to the left of the switch.
                // ------------------------------------
                else if (LabelPlacement == EvnobexLabelPlacement.Left)
                {
                    // Same as Above except that the container is a row, so a label emitted before
                    // the track sits to its left.
                    __builder.OpenElement(24, "div");
                    __builder.AddAttribute(25, "class", "evnobex-switch-outer evnobex-switch-outer-horizontal");
                    if (HasLabel)
                    {
                        __builder.OpenElement(26, "label");
                        __builder.AddAttribute(27, "class", $"evnobex-switch-label evnobex-switch-label-left {LabelSizeCssClass}");
                        __builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
                        __builder.AddContent(29, EffectiveLabel);
                        __builder.CloseElement();
                    }
                    __builder.OpenElement(30, "div");
                    __builder.AddAttribute(31, "class", trackClass);
                    __builder.AddAttribute(32, "style", TrackColorStyle);
                    __builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
                    __builder.OpenElement(34, "div");
                    __builder.AddAttribute(35, "class", thumbClass);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                // ------------------------------------
                // LabelPlacement: Inside
                // Label text appears inside the switch track, positioned next to the thumb.
                // ------------------------------------
                else if (LabelPlacement == EvnobexLabelPlacement.Inside)
                {
                    // Unlike the other placements, the label is placed within the track element
                    // itself, so it shares the track's click handler and needs none of its own.
                    __builder.OpenElement(36, "div");
                    __builder.AddAttribute(37, "class", "evnobex-switch-outer evnobex-switch-outer-horizontal");
                    __builder.OpenElement(38, "div");
                    // The wider inside-track class is added only when there is a label; without
                    // one the track keeps its normal width and thumb offsets, e.g. a Medium track
                    // stays 46px wide with the thumb at 21px when on.
                    __builder.AddAttribute(39, "class", $"evnobex-switch-track {(HasLabel ? "evnobex-switch-track-inside" : "")} {SizeCssClass} {ActiveCssClass} {DisabledCssClass}");
                    __builder.AddAttribute(40, "style", TrackColorStyle);
                    __builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
                    if (HasLabel)
                    {
                        // A span is used instead of a label and gets no click handler; the
                        // stylesheet sets pointer-events to none on it, so clicks on the text
                        // reach the track.
                        __builder.OpenElement(42, "span");
                        __builder.AddAttribute(43, "class", $"evnobex-switch-inside-label {InsideLabelPositionCssClass} {LabelSizeCssClass}");
                        __builder.AddContent(44, EffectiveLabel);
                        __builder.CloseElement();
                    }
                    // The thumb is emitted after the label, so it is later in document order and
                    // is drawn over the text where the two overlap.
                    __builder.OpenElement(45, "div");
                    __builder.AddAttribute(46, "class", thumbClass);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                // ------------------------------------
                // LabelPlacement: Right (Default)
                // Label sits to the right of the switch.
                // ------------------------------------
                else
                {
                    // Any LabelPlacement value not matched above, including Right, lands here: the
                    // track comes first and the label follows to its right.
                    __builder.OpenElement(47, "div");
                    __builder.AddAttribute(48, "class", "evnobex-switch-outer evnobex-switch-outer-horizontal");
                    __builder.OpenElement(49, "div");
                    __builder.AddAttribute(50, "class", trackClass);
                    __builder.AddAttribute(51, "style", TrackColorStyle);
                    __builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
                    __builder.OpenElement(53, "div");
                    __builder.AddAttribute(54, "class", thumbClass);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    if (HasLabel)
                    {
                        __builder.OpenElement(55, "label");
                        __builder.AddAttribute(56, "class", $"evnobex-switch-label evnobex-switch-label-right {LabelSizeCssClass}");
                        __builder.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
                        __builder.AddContent(58, EffectiveLabel);
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }
            }

            // The style block is emitted on every render, even when Enabled is false. Each
            // inside-track ON offset equals the normal ON offset plus the extra track width: Small
            // 15 + (52 - 34) = 33, Medium 21 + (66 - 46) = 41, Large 30 + (84 - 62) = 52. Resizing
            // a track or thumb therefore means adjusting the matching .on offsets in both groups,
            // or the thumb stops short of or overshoots the track end.
            __builder.AddMarkupContent(59, """
                <style>
                    /* ===== Outer containers ===== */
                    .evnobex-switch-outer {
                        display: inline-flex;
                        user-select: none;
                    }

                    .evnobex-switch-outer-horizontal {
                        flex-direction: row;
                        align-items: center;
                    }

                    .evnobex-switch-outer-vertical {
                        flex-direction: column;
                        align-items: flex-start;
                    }

                    /* ===== Track (the pill-shaped background) ===== */
                    .evnobex-switch-track {
                        position: relative;
                        display: inline-flex;
                        align-items: center;
                        border-radius: var(--evnobex-border-radius-pill, 9999px);
                        background-color: var(--evnobex-color-track-bg, #ced4da);
                        border: 1px solid var(--evnobex-color-border, #ced4da);
                        cursor: pointer;
                        transition: background-color 0.2s ease-in-out, border-color 0.2s ease-in-out;
                        flex-shrink: 0;
                    }

                    .evnobex-switch-track.active {
                        background-color: var(--evnobex-color-primary, #0d6efd);
                    }

                    .evnobex-switch-track.disabled {
                        opacity: 0.5;
                        cursor: not-allowed;
                    }

                    /* ===== Track sizes ===== */
                    .evnobex-switch-track.evnobex-switch-sm {
                        width: 34px;
                        height: 20px;
                    }

                    .evnobex-switch-track.evnobex-switch-md {
                        width: 46px;
                        height: 26px;
                    }

                    .evnobex-switch-track.evnobex-switch-lg {
                        width: 62px;
                        height: 34px;
                    }

                    /* ===== Thumb (the draggable circle) ===== */
                    .evnobex-switch-thumb {
                        position: absolute;
                        background-color: var(--evnobex-switch-thumb-bg, #fff);
                        border-radius: 50%;
                        box-shadow: 0 1px 3px rgba(0, 0, 0, 0.3);
                        transition: left 0.2s ease-in-out;
                    }

                    /* Thumb sizes matching each track size */
                    .evnobex-switch-sm .evnobex-switch-thumb {
                        width: 16px;
                        height: 16px;
                        top: 1px;
                    }

                    .evnobex-switch-md .evnobex-switch-thumb {
                        width: 22px;
                        height: 22px;
                        top: 1px;
                    }

                    .evnobex-switch-lg .evnobex-switch-thumb {
                        width: 28px;
                        height: 28px;
                        top: 2px;
                    }

                    /* Thumb position: OFF (left) */
                    .evnobex-switch-sm .evnobex-switch-thumb.off {
                        left: 1px;
                    }

                    .evnobex-switch-md .evnobex-switch-thumb.off {
                        left: 1px;
                    }

                    .evnobex-switch-lg .evnobex-switch-thumb.off {
                        left: 2px;
                    }

                    /* Thumb position: ON (right) */
                    .evnobex-switch-sm .evnobex-switch-thumb.on {
                        left: 15px;
                    }

                    .evnobex-switch-md .evnobex-switch-thumb.on {
                        left: 21px;
                    }

                    .evnobex-switch-lg .evnobex-switch-thumb.on {
                        left: 30px;
                    }

                    /* ===== External labels ===== */
                    .evnobex-switch-label {
                        cursor: pointer;
                        color: var(--evnobex-color-text, #212529);
                        line-height: 1.4;
                    }

                    .evnobex-switch-label-right {
                        margin-left: 0.5rem;
                    }

                    .evnobex-switch-label-left {
                        margin-right: 0.5rem;
                    }

                    .evnobex-switch-label-above {
                        margin-bottom: 0.25rem;
                    }

                    .evnobex-switch-label-below {
                        margin-top: 0.25rem;
                    }

                    .evnobex-switch-label.disabled {
                        opacity: 0.5;
                        cursor: not-allowed;
                    }

                    /* Label sizes */
                    .evnobex-switch-label-sm {
                        font-size: var(--evnobex-font-size-sm, 0.8rem);
                    }

                    .evnobex-switch-label-md {
                        font-size: var(--evnobex-font-size-md, 0.9rem);
                    }

                    .evnobex-switch-label-lg {
                        font-size: var(--evnobex-font-size-lg, 1.05rem);
                    }

                    /* ===== Inside label ===== */
                    .evnobex-switch-track-inside {
                        justify-content: flex-start;
                    }

                    /* Inside label needs wider tracks to fit text */
                    .evnobex-switch-track-inside.evnobex-switch-sm {
                        width: 52px;
                    }

                    .evnobex-switch-track-inside.evnobex-switch-md {
                        width: 66px;
                    }

                    .evnobex-switch-track-inside.evnobex-switch-lg {
                        width: 84px;
                    }

                    .evnobex-switch-inside-label {
                        position: absolute;
                        color: #fff;
                        font-weight: 600;
                        pointer-events: none;
                        transition: left 0.2s ease-in-out, right 0.2s ease-in-out;
                        white-space: nowrap;
                    }

                    .evnobex-switch-inside-label.evnobex-switch-label-sm {
                        font-size: 0.6rem;
                    }

                    .evnobex-switch-inside-label.evnobex-switch-label-md {
                        font-size: 0.7rem;
                    }

                    .evnobex-switch-inside-label.evnobex-switch-label-lg {
                        font-size: 0.8rem;
                    }

                    /* Inside label position: when ON, label is on the left side next to track start */
                    .evnobex-switch-inside-label.inside-on {
                        left: 6px;
                        right: auto;
                    }

                    /* Inside label position: when OFF, label is on the right side */
                    .evnobex-switch-inside-label.inside-off {
                        right: 6px;
                        left: auto;
                    }

                    /* Inside label OFF state uses muted color */
                    .evnobex-switch-track:not(.active) .evnobex-switch-inside-label {
                        color: var(--evnobex-color-text-muted, #495057);
                    }

                    /* Inside thumb OFF */
                    .evnobex-switch-track-inside.evnobex-switch-sm .evnobex-switch-thumb.off {
                        left: 1px;
                    }

                    .evnobex-switch-track-inside.evnobex-switch-md .evnobex-switch-thumb.off {
                        left: 1px;
                    }

                    .evnobex-switch-track-inside.evnobex-switch-lg .evnobex-switch-thumb.off {
                        left: 2px;
                    }

                    /* Inside thumb ON */
                    .evnobex-switch-track-inside.evnobex-switch-sm .evnobex-switch-thumb.on {
                        left: 33px;
                    }

                    .evnobex-switch-track-inside.evnobex-switch-md .evnobex-switch-thumb.on {
                        left: 41px;
                    }

                    .evnobex-switch-track-inside.evnobex-switch-lg .evnobex-switch-thumb.on {
                        left: 52px;
                    }
                </style>
                """);
        }
    }
}
