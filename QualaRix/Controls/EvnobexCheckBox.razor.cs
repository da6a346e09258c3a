/*
 * Draws a checkbox with an optional text label as a Blazor component whose markup is built in
 * code. Parameters choose size, label side, custom color and state. Small computed properties turn
 * those parameters into CSS class names and an inline color style, which the render methods read
 * on every render. BuildRenderTree places the label before or after the box, and both route clicks
 * to HandleClick, which flips Value and then notifies ValueChanged followed by OnClick.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Evnobex.Components.Controls
{
    public class EvnobexCheckBox : ComponentBase
    {
        // ===== Public parameters =====

        [Parameter]
        public bool Enabled { get; set; } = true;
        /// <summary>
        /// Checked state. It pairs with ValueChanged so a parent can bind it two-way, and
        /// HandleClick also rewrites it locally.
        /// </summary>
        [Parameter]
        public bool Value { get; set; }
        [Parameter]
        public EventCallback<bool> ValueChanged { get; set; }
        [Parameter]
        public EventCallback<bool> OnClick { get; set; }
        [Parameter]
        public string Label { get; set; } = string.Empty;
        [Parameter]
        public EvnobexLabelPlacement LabelPlacement { get; set; } = EvnobexLabelPlacement.Right;
        [Parameter]
        public EvnobexComponentSize Size { get; set; } = EvnobexComponentSize.Medium;
        /// <summary>
        /// Custom fill and border color, read only through BoxColorStyle, which accepts hex,
        /// rgb(...) or a known color name and ignores anything else.
        /// </summary>
        [Parameter]
        public string Color { get; set; }
        [Parameter]
        public string CssClass { get; set; } = string.Empty;
        /// <summary>
        /// Unlike Enabled, which removes the control, Disabled keeps it visible but dimmed and
        /// makes HandleClick ignore clicks.
        /// </summary>
        [Parameter]
        public bool Disabled { get; set; }
        /// <summary>
        /// Takes precedence over Value for drawing: when true the box shows a dash and drops the
        /// checked class, whatever Value is.
        /// </summary>
        [Parameter]
        public bool Indeterminate { get; set; }

        // ===== Markup =====

        private const string CheckMarkup =
            "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"white\" stroke-width=\"3\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><polyline points=\"20 6 9 17 4 12\"></polyline></svg>";

        private const string DashMarkup =
            "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"white\" stroke-width=\"3\" stroke-linecap=\"round\"><line x1=\"5\" y1=\"12\" x2=\"19\" y2=\"12\"></line></svg>";

        /// <summary>
        /// Plain CSS rules keyed by the class names the computed properties return; colors, radius
        /// and font sizes fall back to the given defaults when the custom properties are undefined.
        /// </summary>
        private const string StyleMarkup = """
            <style>
                /* ===== Outer container ===== */
                .evnobex-checkbox-outer {
                    display: inline-flex;
                    flex-direction: row;
                    align-items: center;
                    user-select: none;
                }

                /* ===== Vertical layout (Above/Below) ===== */
                .evnobex-checkbox-outer.evnobex-checkbox-vertical {
                    flex-direction: column;
                    align-items: center;
                }

                /* ===== Checkbox box ===== */
                .evnobex-checkbox-box {
                    display: inline-flex;
                    align-items: center;
                    justify-content: center;
                    border: 2px solid var(--evnobex-color-border, #ced4da);
                    border-radius: var(--evnobex-border-radius, 4px);
                    background-color: var(--evnobex-color-bg, #fff);
                    cursor: pointer;
                    transition: background-color var(--evnobex-transition-speed, 0.15s) ease-in-out, border-color var(--evnobex-transition-speed, 0.15s) ease-in-out;
                    flex-shrink: 0;
                }

                .evnobex-checkbox-box svg {
                    width: 100%;
                    height: 100%;
                }

                .evnobex-checkbox-box.checked {
                    background-color: var(--evnobex-color-primary, #0d6efd);
                    border-color: var(--evnobex-color-primary, #0d6efd);
                }

                .evnobex-checkbox-box.indeterminate {
                    background-color: var(--evnobex-color-primary, #0d6efd);
                    border-color: var(--evnobex-color-primary, #0d6efd);
                }

                .evnobex-checkbox-box.disabled {
                    opacity: 0.5;
                    cursor: not-allowed;
                }

                /* ===== Box sizes ===== */
                .evnobex-checkbox-box.evnobex-checkbox-sm {
                    width: 16px;
                    height: 16px;
                }

                .evnobex-checkbox-box.evnobex-checkbox-md {
                    width: 20px;
                    height: 20px;
                }

                .evnobex-checkbox-box.evnobex-checkbox-lg {
                    width: 26px;
                    height: 26px;
                }

                /* ===== Labels ===== */
                .evnobex-checkbox-label {
                    cursor: pointer;
                    color: var(--evnobex-color-text, #212529);
                    line-height: 1.4;
                }

                .evnobex-checkbox-label-right {
                    margin-left: 0.5rem;
                }

                .evnobex-checkbox-label-left {
                    margin-right: 0.5rem;
                }

                .evnobex-checkbox-label-above {
                    margin-bottom: 0.35rem;
                }

                .evnobex-checkbox-label-below {
                    margin-top: 0.35rem;
                }

                .evnobex-checkbox-label.disabled {
                    opacity: 0.5;
                    cursor: not-allowed;
                }

                /* ===== Label sizes ===== */
                .evnobex-checkbox-label-sm {
                    font-size: var(--evnobex-font-size-sm, 0.8rem);
                }

                .evnobex-checkbox-label-md {
                    font-size: var(--evnobex-font-size-md, 0.9rem);
                }

                .evnobex-checkbox-label-lg {
                    font-size: var(--evnobex-font-size-lg, 1.05rem);
                }
            </style>
            """;

        // ===== Computed properties =====

                private string SizeCssClass => Size switch
        {
            EvnobexComponentSize.Small => "evnobex-checkbox-sm",
            EvnobexComponentSize.Medium => "evnobex-checkbox-md",
            EvnobexComponentSize.Large => "evnobex-checkbox-lg",
            _ => "evnobex-checkbox-md"
        };

        /// <summary>
        /// Like the box size class, an unlisted Size falls back to the medium variant, so label and
        /// box pick matching sizes.
        /// </summary>
        private string LabelSizeCssClass => Size switch
        {
            EvnobexComponentSize.Small => "evnobex-checkbox-label-sm",
            EvnobexComponentSize.Medium => "evnobex-checkbox-label-md",
            EvnobexComponentSize.Large => "evnobex-checkbox-label-lg",
            _ => "evnobex-checkbox-label-md"
        };

        /// <summary>
        /// Any unlisted placement gets the right-side margin, matching the parameter's default.
        /// </summary>
        private string LabelPlacementCssClass => LabelPlacement switch
        {
            EvnobexLabelPlacement.Above => "evnobex-checkbox-label-above",
            EvnobexLabelPlacement.Below => "evnobex-checkbox-label-below",
            EvnobexLabelPlacement.Left => "evnobex-checkbox-label-left",
            _ => "evnobex-checkbox-label-right"
        };

        private string CheckedCssClass => (Value && !Indeterminate) ? "checked" : "";
        private string IndeterminateCssClass => Indeterminate ? "indeterminate" : "";
        private string DisabledCssClass => Disabled ? "disabled" : "";
        private string DisabledLabelCssClass => Disabled ? "disabled" : "";

        /// <summary>
        /// Builds an inline style that overrides the stylesheet's primary color only while the box
        /// is filled, that is when checked or indeterminate; an unfilled box keeps its stylesheet
        /// look.
        /// </summary>
        private string BoxColorStyle
        {
            get
            {
                // Show color for both checked AND indeterminate states
                if ((!Value && !Indeterminate) || string.IsNullOrWhiteSpace(Color))
                    return "";

                // Trimmed so that input like " #abc " still passes the hex and prefix checks.
                string value = Color.Trim();

                // Hex colors → normalized to lowercase
                if (value.StartsWith('#'))
                {
                    // Example: "#F0A" lowercases to "#f0a", has length 4 and expands to "#ff00aa",
                    // which passes the six-digit pattern. "#12345" fails the pattern, continues to
                    // the later checks, fails those too and yields "".
                    string normalized = value.ToLowerInvariant();

                    // #rgb → expand to #rrggbb
                    if (normalized.Length == 4)
                        normalized = $"#{normalized[1]}{normalized[1]}{normalized[2]}{normalized[2]}{normalized[3]}{normalized[3]}";

                    // #rrggbb is valid; anything else falls through to the checks below
                    if (normalized.Length == 7 && Regex.IsMatch(normalized, "^#[0-9a-f]{6}$"))
                        return $"background-color: {normalized}; border-color: {normalized}";
                }

                // rgb(...) → accept as-is
                if (value.StartsWith("rgb(", StringComparison.OrdinalIgnoreCase))
                    return $"background-color: {value}; border-color: {value}";

                // .NET KnownColor (e.g. "red", "dodgerblue")
                if (Enum.TryParse<KnownColor>(value, ignoreCase: true, out var knownColor))
                {
                    // Named colors become an rgb(...) string built from the color's channels, so
                    // "DodgerBlue" and "dodgerblue" give the same style.
                    var c = System.Drawing.Color.FromKnownColor(knownColor);
                    return $"background-color: rgb({c.R},{c.G},{c.B}); border-color: rgb({c.R},{c.G},{c.B})";
                }

                // Unrecognized input, such as "rgba(0,0,0,0.5)", which lacks the exact "rgb("
                // prefix, produces no inline style, so the stylesheet's primary color applies.
                return "";
            }
        }

        // ===== Rendering =====

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // With Enabled false, only the style block is rendered; the box and label are absent
            // from the page.
            if (Enabled)
            {
                // Above and Below stack label and box in a column. Above and Left put the label
                // before the box in document order.
                bool vertical = LabelPlacement == EvnobexLabelPlacement.Above || LabelPlacement == EvnobexLabelPlacement.Below;
                bool labelFirst = LabelPlacement == EvnobexLabelPlacement.Above || LabelPlacement == EvnobexLabelPlacement.Left;

                builder.OpenElement(0, "div");
                // CssClass is appended last so callers can add their own classes to the outer
                // container.
                builder.AddAttribute(1, "class", (vertical ? "evnobex-checkbox-outer evnobex-checkbox-vertical " : "evnobex-checkbox-outer ") + CssClass);

                if (labelFirst)
                {
                    // Regions give each RenderLabel call its own sequence-number scope. The two
                    // possible label positions can therefore reuse numbers 0 to 3 without
                    // confusing the renderer's diff.
                    builder.OpenRegion(2);
                    RenderLabel(builder);
                    builder.CloseRegion();
                }

                builder.OpenRegion(3);
                RenderBox(builder);
                builder.CloseRegion();

                if (!labelFirst)
                {
                    builder.OpenRegion(4);
                    RenderLabel(builder);
                    builder.CloseRegion();
                }

                builder.CloseElement();
            }

            // Emitted after the container, even when Enabled is false, so each instance carries
            // its own copy of the stylesheet.
            builder.AddMarkupContent(5, StyleMarkup);
        }

        private void RenderLabel(RenderTreeBuilder builder)
        {
            // When Label is null or empty there is no label element, so only the box stays
            // clickable.
            if (string.IsNullOrEmpty(Label))
                return;

            builder.OpenElement(0, "label");
            builder.AddAttribute(1, "class", $"evnobex-checkbox-label {LabelPlacementCssClass} {LabelSizeCssClass} {DisabledLabelCssClass}");
            // Clicking the label toggles the state just as clicking the box does.
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
            builder.AddContent(3, Label);
            builder.CloseElement();
        }

        private void RenderBox(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // Fragments from the computed properties may be empty, which leaves extra spaces that
            // browsers ignore in class lists.
            builder.AddAttribute(1, "class", $"evnobex-checkbox-box {SizeCssClass} {CheckedCssClass} {IndeterminateCssClass} {DisabledCssClass}");
            builder.AddAttribute(2, "style", BoxColorStyle);
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));

            // The box shows a check, a dash or nothing: indeterminate wins over a true Value, and
            // an unchecked, non-indeterminate box stays empty. Separate sequence numbers 4 and 5
            // let the renderer replace one icon with the other.
            if (Value && !Indeterminate)
                builder.AddMarkupContent(4, CheckMarkup);
            else if (Indeterminate)
                builder.AddMarkupContent(5, DashMarkup);

            builder.CloseElement();
        }

        // ===== Event handlers =====

        private async Task HandleClick()
        {
            // Disabled blocks only the state change; the click handlers stay attached to the label
            // and box.
            if (Disabled)
                return;

            // Toggling leaves Indeterminate unchanged, so while it is true the box keeps showing
            // the dash even as Value flips.
            Value = !Value;
            // ValueChanged is awaited first, so a bound parent holds the new value before OnClick
            // runs; both callbacks receive the same flipped value.
            await ValueChanged.InvokeAsync(Value);
            await OnClick.InvokeAsync(Value);
        }
    }
}
