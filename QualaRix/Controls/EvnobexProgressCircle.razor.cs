/*
 * Draws a circular progress indicator as an inline SVG inside a div sized in pixels, showing where
 * Value falls between Min and Max as the visible length of one dashed stroke. The computed
 * properties work out all geometry in a fixed 200-unit viewBox and scale StrokeWidth so the stroke
 * keeps its requested pixel width at any rendered diameter. Colors come from hex strings or
 * KnownColor values, with a fixed default when neither is usable. BuildRenderTree emits the
 * gradient and optional glow filter, a track circle, the progress arc and optional text, and it
 * always appends a style block. OnInitialized subscribes to navigation so the url() references
 * carry the current page URI, and Dispose removes that subscription.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using System.Globalization;
using System.Net;
using QualaRix;

namespace Evnobex.Components.Controls
{
    public class EvnobexProgressCircle : ComponentBase, IDisposable
    {
        /// <summary>
        /// When false, BuildRenderTree skips the div and SVG and emits only the style block, unlike
        /// Disabled, which only adds the "disabled" class.
        /// </summary>
        [Parameter] public bool Enabled { get; set; } = true;
        /// <summary>
        /// Value is clamped into Min..Max before any geometry or label uses it, so values outside
        /// the range draw as an empty or full ring.
        /// </summary>
        [Parameter] public double Value { get; set; }
        [Parameter] public double Min { get; set; }
        [Parameter] public double Max { get; set; } = 100;
        /// <summary>
        /// Takes precedence over Color only when it starts with '#' and is 4 or 7 characters long,
        /// otherwise Color is used.
        /// </summary>
        [Parameter] public string ColorHex { get; set; } = string.Empty;
        [Parameter] public string GradientColorHex { get; set; } = string.Empty;
        [Parameter] public EvnobexComponentSize Size { get; set; } = EvnobexComponentSize.Medium;
        [Parameter] public EvnobexProgressBarCircleStyle CircleStyle { get; set; }
        /// <summary>
        /// Given in CSS pixels of the rendered diameter and converted to viewBox units by
        /// ScaledStrokeWidthValue.
        /// </summary>
        [Parameter] public int StrokeWidth { get; set; } = 10;
        [Parameter] public int? Diameter { get; set; }
        [Parameter] public bool ShowLabel { get; set; } = true;
        [Parameter] public string? HelpText { get; set; }
        [Parameter] public EvnobexProgressCircleHelpTextPosition HelpTextPosition { get; set; }
        [Parameter] public string ValueFormat { get; set; } = "0";
        [Parameter] public string CssClass { get; set; } = string.Empty;
        [Parameter] public bool Disabled { get; set; }

        // KnownColor-based colors
        [Parameter] public System.Drawing.KnownColor? Color { get; set; }
        [Parameter] public System.Drawing.KnownColor? GradientColor { get; set; }

        [Inject] private NavigationManager NavigationManager { get; set; } = default!;
        [Inject] private Microsoft.JSInterop.IJSRuntime JSRuntime { get; set; } = default!;

        // Unique IDs for SVG elements to avoid collisions when multiple circles are rendered
        private string _gradientId = $"evnobex-pc-grad-{Guid.NewGuid():N}";
        private string _filterId = $"evnobex-pc-filter-{Guid.NewGuid():N}";
        /// <summary>
        /// Empty until OnInitialized runs, and then updated on every navigation.
        /// </summary>
        private string _svgBaseUrl = "";

        /// <summary>
        /// Diameter overrides Size, so Size = Small gives 80 px unless Diameter is set.
        /// </summary>
        private int EffectiveDiameter
        {
            get
            {
                if (Diameter.HasValue) return Diameter.Value;
                return Size switch
                {
                    EvnobexComponentSize.Small => 80,
                    EvnobexComponentSize.Large => 160,
                    _ => 120 // Medium / Default
                };
            }
        }

        /// <summary>
        /// All circle and text coordinates use this 200-unit space, and the SVG is stretched to the
        /// div's pixel size by CSS.
        /// </summary>
        private int ViewBoxSize => 200;

        private int Center => ViewBoxSize / 2;

        /// <summary>
        /// The stroke is centred on the circle path, so subtracting one full stroke width leaves
        /// half a stroke between the outer edge and the viewBox edge. With the example below, (200
        /// − 16.667) / 2 gives a radius of 91.667.
        /// </summary>
        private double RadiusValue => (ViewBoxSize - ScaledStrokeWidthValue) / 2.0;

        private string Radius => RadiusValue.ToString("0.###", CultureInfo.InvariantCulture);

        /// <summary>
        /// Converts pixels to viewBox units. With StrokeWidth 10 at the 120 px Medium size, 10 ×
        /// 200 / 120 gives 16.667 units, which renders as 10 px again.
        /// </summary>
        private double ScaledStrokeWidthValue => StrokeWidth * ((double)ViewBoxSize / EffectiveDiameter);

        private string ScaledStrokeWidth => ScaledStrokeWidthValue.ToString("0.###", CultureInfo.InvariantCulture);

        /// <summary>
        /// Used as the dash array, so a single dash is exactly as long as the ring: 2π × 91.667 ≈
        /// 575.958.
        /// </summary>
        private string Circumference => (2.0 * Math.PI * RadiusValue).ToString("0.###", CultureInfo.InvariantCulture);

        private double ClampedValue => Math.Max(Min, Math.Min(Max, Value));

        /// <summary>
        /// The negated comparison gives 0 when Max equals or is below Min, and also when either is
        /// NaN. For example, Min 0, Max 200 and Value 50 give 0.25.
        /// </summary>
        private double FillPercent => !(Max > Min) ? 0 : (ClampedValue - Min) / (Max - Min);

        private string DashOffset
        {
            get
            {
                // Recomputed as a number here because Circumference is already a formatted string.
                var circumferenceValue = 2.0 * Math.PI * RadiusValue;
                // The offset pushes the one dash back by the unfilled share, so only FillPercent
                // of it is visible: 575.958 × (1 − 0.25) ≈ 431.969.
                return (circumferenceValue * (1.0 - FillPercent)).ToString("0.###", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Shows the share of the range, not Value itself, so Min 0, Max 200 and Value 50 display
        /// "25%". ValueFormat is a .NET numeric format applied to the 0–100 figure.
        /// </summary>
        private string LabelText => (FillPercent * 100).ToString(ValueFormat, CultureInfo.InvariantCulture) + "%";

        /// <summary>
        /// Round caps apply only to GradientRing, and all other styles end the arc flat.
        /// </summary>
        private string StrokeLinecap => CircleStyle switch
        {
            EvnobexProgressBarCircleStyle.GradientRing => "round",
            _ => "butt"
        };

        /// <summary>
        /// For GlowRing, the style block also overrides the track stroke with the same color.
        /// </summary>
        private string TrackColor => CircleStyle switch
        {
            EvnobexProgressBarCircleStyle.GlowRing => "rgba(255,255,255,0.15)",
            _ => "#d1d5db"
        };

        private string StyleCssClass => CircleStyle switch
        {
            EvnobexProgressBarCircleStyle.Neumorphic => "evnobex-progress-circle-neumorphic",
            EvnobexProgressBarCircleStyle.GradientRing => "evnobex-progress-circle-gradient",
            EvnobexProgressBarCircleStyle.GlowRing => "evnobex-progress-circle-glow",
            _ => "evnobex-progress-circle-flat"
        };

        private string DisabledCssClass => Disabled ? "disabled" : "";

        /// <summary>
        /// Points at the filter element that BuildRenderTree emits under the same GlowRing
        /// condition, so the reference and the element appear together.
        /// </summary>
        private string GlowFilterStyle => CircleStyle == EvnobexProgressBarCircleStyle.GlowRing
            ? $"filter: url({_svgBaseUrl}#{_filterId})"
            : "";

        /// <summary>
        /// 200 × 0.18 gives a 36-unit label.
        /// </summary>
        private double LabelFontSize => ViewBoxSize * 0.18;

        /// <summary>
        /// 200 × 0.09 gives 18-unit help text.
        /// </summary>
        private double HelpTextFontSize => ViewBoxSize * 0.09;

        private string LabelY
        {
            get
            {
                // With no help text the label sits at the exact centre, 100.
                if (string.IsNullOrEmpty(HelpText))
                    return Center.ToString();

                // When help text is present, position the main label slightly toward the center
                // so the help text has room. When help is below, main label shifts up a bit.
                // When help is above, main label shifts down a bit.
                return HelpTextPosition != EvnobexProgressCircleHelpTextPosition.Above
                    ? (Center - HelpTextFontSize * 0.4).ToString("0.#", CultureInfo.InvariantCulture)
                    : (Center + HelpTextFontSize * 0.4).ToString("0.#", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Any position other than Above places the text below: 100 + 36 × 0.6 gives 121.6, and
        /// Above gives 78.4. LabelY moves the label the opposite way by 18 × 0.4 = 7.2, to 92.8 or
        /// 107.2.
        /// </summary>
        private string HelpTextY
        {
            get
            {
                // Help text sits just outside/above/below the main label
                return HelpTextPosition != EvnobexProgressCircleHelpTextPosition.Above
                    ? (Center + LabelFontSize * 0.6).ToString("0.#", CultureInfo.InvariantCulture)
                    : (Center - LabelFontSize * 0.6).ToString("0.#", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Gets the effective color, resolving ColorHex from hex to RGB or falling back to KnownColor.
        /// </summary>
        private (byte R, byte G, byte B)? EffectiveColorRgb
        {
            // A hex value that starts with '#' but contains non-hex digits makes Convert.ToByte
            // throw a FormatException, and it does not fall back to Color.
            get
            {
                if (!string.IsNullOrEmpty(ColorHex) && ColorHex.StartsWith("#"))
                {
                    // Expand 3-digit hex (#abc → #aabbcc) to 6-digit
                    if (ColorHex.Length == 4)
                    {
                        // For example, "#0af" becomes "#00aaff", which parses to (0, 170, 255).
                        var expanded = $"#{ColorHex[1]}{ColorHex[1]}{ColorHex[2]}{ColorHex[2]}{ColorHex[3]}{ColorHex[3]}";
                        return (
                            Convert.ToByte(expanded.Substring(1, 2), 16),
                            Convert.ToByte(expanded.Substring(3, 2), 16),
                            Convert.ToByte(expanded.Substring(5, 2), 16)
                        );
                    }
                    // Any other length with a leading '#' skips hex parsing and drops through to
                    // the KnownColor check.
                    if (ColorHex.Length == 7)
                    {
                        return (
                            Convert.ToByte(ColorHex.Substring(1, 2), 16),
                            Convert.ToByte(ColorHex.Substring(3, 2), 16),
                            Convert.ToByte(ColorHex.Substring(5, 2), 16)
                        );
                    }
                }

                // A null result makes EffectiveColorCss use its fixed default.
                if (Color.HasValue)
                {
                    var c = System.Drawing.Color.FromKnownColor(Color.Value);
                    return (c.R, c.G, c.B);
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the effective gradient color, resolving GradientColorHex or GradientColor with fallback.
        /// </summary>
        private (byte R, byte G, byte B)? GradientColorRgb
        {
            // Follows the same rules as EffectiveColorRgb for the gradient pair. A null result
            // makes EffectiveGradientColorCss reuse the primary color, so the gradient becomes one
            // solid color.
            get
            {
                if (!string.IsNullOrEmpty(GradientColorHex) && GradientColorHex.StartsWith("#"))
                {
                    if (GradientColorHex.Length == 4)
                    {
                        var expanded = $"#{GradientColorHex[1]}{GradientColorHex[1]}{GradientColorHex[2]}{GradientColorHex[2]}{GradientColorHex[3]}{GradientColorHex[3]}";
                        return (
                            Convert.ToByte(expanded.Substring(1, 2), 16),
                            Convert.ToByte(expanded.Substring(3, 2), 16),
                            Convert.ToByte(expanded.Substring(5, 2), 16)
                        );
                    }
                    if (GradientColorHex.Length == 7)
                    {
                        return (
                            Convert.ToByte(GradientColorHex.Substring(1, 2), 16),
                            Convert.ToByte(GradientColorHex.Substring(3, 2), 16),
                            Convert.ToByte(GradientColorHex.Substring(5, 2), 16)
                        );
                    }
                }

                if (GradientColor.HasValue)
                {
                    var c = System.Drawing.Color.FromKnownColor(GradientColor.Value);
                    return (c.R, c.G, c.B);
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the effective primary color as a CSS rgb() string.
        /// </summary>
        private string EffectiveColorCss => EffectiveColorRgb is { } rgb
            ? $"rgb({rgb.R},{rgb.G},{rgb.B})"
            : "#0d6efd"; // Default Bootstrap primary

        /// <summary>
        /// Gets the effective gradient color as a CSS rgb() string.
        /// </summary>
        private string EffectiveGradientColorCss => GradientColorRgb is { } rgb
            ? $"rgb({rgb.R},{rgb.G},{rgb.B})"
            : EffectiveColorCss;

        protected override void OnInitialized()
        {
            // Captured on initialisation and refreshed on every navigation, without its fragment,
            // so the fragment url() references above use the URI of the current page.
            _svgBaseUrl = StripFragment(NavigationManager.Uri);
            // The handler keeps this instance referenced from NavigationManager until Dispose
            // removes it.
            NavigationManager.LocationChanged += OnLocationChanged;
        }

        private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
        {
            _svgBaseUrl = StripFragment(e.Location);
            // LocationChanged can fire outside the renderer's synchronization context, so the
            // re-render is marshalled through InvokeAsync. The returned task is discarded.
            _ = InvokeAsync(StateHasChanged);
        }

        private static string StripFragment(string uri)
        {
            // Cuts at the first '#', so ".../page#top" becomes ".../page", and a URI without '#'
            // is returned unchanged.
            var index = uri.IndexOf('#');
            return index < 0 ? uri : uri.Substring(0, index);
        }

        public void Dispose()
        {
            NavigationManager.LocationChanged -= OnLocationChanged;
        }

        /// <summary>
        /// The sequence numbers are fixed constants, including inside the conditional branches, so
        /// the renderer's diff can match elements between renders whichever branches run.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            if (Enabled)
            {
                #nullable disable
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", ("evnobex-progress-circle " + StyleCssClass + " " + DisabledCssClass + " " + CssClass));
                // Sets the pixel size that the SVG fills at 100% width and height.
                __builder.AddAttribute(2, "style", ("width: " + EffectiveDiameter + "px; height: " + EffectiveDiameter + "px;"));

                // SVG
                __builder.OpenElement(3, "svg");
                __builder.AddAttribute(4, "viewBox", ("0 0 " + ViewBoxSize + " " + ViewBoxSize));
                __builder.AddAttribute(5, "class", "evnobex-progress-circle-svg");
                __builder.AddAttribute(6, "xmlns", "http://www.w3.org/2000/svg");

                // Defs: gradient and optional glow filter
                __builder.OpenElement(7, "defs");

                // Linear gradient for progress arc
                __builder.OpenElement(8, "linearGradient");
                // The gradient runs diagonally from the top-left to the bottom-right of the arc's
                // bounding box.
                __builder.AddAttribute(9, "id", _gradientId);
                __builder.AddAttribute(10, "x1", "0%");
                __builder.AddAttribute(11, "y1", "0%");
                __builder.AddAttribute(12, "x2", "100%");
                __builder.AddAttribute(13, "y2", "100%");
                __builder.OpenElement(14, "stop");
                __builder.AddAttribute(15, "offset", "0%");
                __builder.AddAttribute(16, "stop-color", EffectiveColorCss);
                __builder.CloseElement();
                __builder.AddMarkupContent(17, "\n                    ");
                __builder.OpenElement(18, "stop");
                __builder.AddAttribute(19, "offset", "100%");
                __builder.AddAttribute(20, "stop-color", EffectiveGradientColorCss);
                __builder.CloseElement();
                __builder.CloseElement();		// linearGradient

                // Glow filter (only for GlowRing)
                if (CircleStyle == EvnobexProgressBarCircleStyle.GlowRing)
                {
                    // Expands the filter region by half the bounding box on each side so the blur
                    // is not clipped at the arc's edge.
                    __builder.OpenElement(21, "filter");
                    __builder.AddAttribute(22, "id", _filterId);
                    __builder.AddAttribute(23, "x", "-50%");
                    __builder.AddAttribute(24, "y", "-50%");
                    __builder.AddAttribute(25, "width", "200%");
                    __builder.AddAttribute(26, "height", "200%");
                    // The blurred copy is merged underneath the unblurred source, which produces
                    // the glow around a sharp arc.
                    __builder.AddMarkupContent(27, "<feGaussianBlur in=\"SourceGraphic\" stdDeviation=\"4\" result=\"blur\"></feGaussianBlur>\n                        ");
                    __builder.AddMarkupContent(28, "<feMerge><feMergeNode in=\"blur\"></feMergeNode>\n                            <feMergeNode in=\"SourceGraphic\"></feMergeNode></feMerge>");
                    __builder.CloseElement();		// filter
                }

                __builder.CloseElement();		// defs

                __builder.AddMarkupContent(29, "\n\n            \n            ");
                // Background track circle
                __builder.OpenElement(30, "circle");
                // The track is a full ring with no dashing, drawn first so the progress arc paints
                // over it.
                __builder.AddAttribute(31, "cx", Center);
                __builder.AddAttribute(32, "cy", Center);
                __builder.AddAttribute(33, "r", Radius);
                __builder.AddAttribute(34, "fill", "none");
                __builder.AddAttribute(35, "stroke", TrackColor);
                __builder.AddAttribute(36, "stroke-width", ScaledStrokeWidth);
                __builder.AddAttribute(37, "class", "evnobex-progress-circle-track");
                __builder.CloseElement();		// circle
                __builder.AddMarkupContent(38, "\n\n            \n            ");
                // Progress arc
                __builder.OpenElement(39, "circle");
                __builder.AddAttribute(40, "cx", Center);
                __builder.AddAttribute(41, "cy", Center);
                __builder.AddAttribute(42, "r", Radius);
                __builder.AddAttribute(43, "fill", "none");
                // The gradient is referenced through the page URI without its fragment plus the
                // per-instance id.
                __builder.AddAttribute(44, "stroke", ("url(" + _svgBaseUrl + "#" + _gradientId + ")"));
                __builder.AddAttribute(45, "stroke-width", ScaledStrokeWidth);
                // Together with DashOffset, this dash array reveals only the filled share of the
                // ring.
                __builder.AddAttribute(46, "stroke-dasharray", Circumference);
                __builder.AddAttribute(47, "stroke-dashoffset", DashOffset);
                __builder.AddAttribute(48, "stroke-linecap", StrokeLinecap);
                // An SVG circle's stroke starts at the 3 o'clock point, so rotating by −90 degrees
                // about the centre makes progress start at 12 o'clock and run clockwise.
                __builder.AddAttribute(49, "transform", "rotate(-90 " + Center + " " + Center + ")");
                __builder.AddAttribute(50, "class", "evnobex-progress-circle-progress");
                // This is an empty string unless CircleStyle is GlowRing.
                __builder.AddAttribute(51, "style", GlowFilterStyle);
                __builder.CloseElement();		// circle

                // Help text and label (rendered inside SVG)
                if (ShowLabel || !string.IsNullOrEmpty(HelpText))
                {
                    // The text goes in as raw markup through MarkupString, so the user text is
                    // HTML-encoded first. The auto baseline puts the text's bottom at HelpTextY,
                    // above the label.
                    if (!string.IsNullOrEmpty(HelpText) && HelpTextPosition == EvnobexProgressCircleHelpTextPosition.Above)
                        __builder.AddContent(52, new MarkupString($"<text x=\"{Center}\" y=\"{HelpTextY}\" text-anchor=\"middle\" dominant-baseline=\"auto\" class=\"evnobex-progress-circle-help-text\" style=\"font-size: {HelpTextFontSize.ToString("0.#", CultureInfo.InvariantCulture)}px\">{WebUtility.HtmlEncode(HelpText)}</text>"));

                    // The central baseline centres the label vertically on LabelY.
                    if (ShowLabel)
                        __builder.AddContent(53, new MarkupString($"<text x=\"{Center}\" y=\"{LabelY}\" text-anchor=\"middle\" dominant-baseline=\"central\" class=\"evnobex-progress-circle-label\" style=\"font-size: {LabelFontSize.ToString("0.#", CultureInfo.InvariantCulture)}px\">{WebUtility.HtmlEncode(LabelText)}</text>"));

                    // The hanging baseline puts the text's top at HelpTextY, so it sits below the
                    // label.
                    if (!string.IsNullOrEmpty(HelpText) && HelpTextPosition == EvnobexProgressCircleHelpTextPosition.Below)
                        __builder.AddContent(54, new MarkupString($"<text x=\"{Center}\" y=\"{HelpTextY}\" text-anchor=\"middle\" dominant-baseline=\"hanging\" class=\"evnobex-progress-circle-help-text\" style=\"font-size: {HelpTextFontSize.ToString("0.#", CultureInfo.InvariantCulture)}px\">{WebUtility.HtmlEncode(HelpText)}</text>"));
                }

                __builder.CloseElement();		// svg
                __builder.CloseElement();		// div
                #nullable restore
            }
            // Emitted even when Enabled is false. The GlowRing rules override the track stroke and
            // the text fills, and the track opacity rules vary by style.
            __builder.AddMarkupContent(55, "<style>\n    .evnobex-progress-circle {\n        display: inline-block;\n        position: relative;\n    }\n\n    .evnobex-progress-circle.disabled {\n        opacity: 0.5;\n    }\n\n    .evnobex-progress-circle-svg {\n        width: 100%;\n        height: 100%;\n    }\n\n    .evnobex-progress-circle-track {\n        opacity: 0.35;\n    }\n\n    .evnobex-progress-circle-progress {\n        transition: stroke-dashoffset 0.3s ease-in-out;\n    }\n\n    .evnobex-progress-circle-label {\n        font-weight: 700;\n        fill: var(--evnobex-color-text, #212529);\n    }\n\n    .evnobex-progress-circle-help-text {\n        font-weight: 400;\n        fill: var(--evnobex-color-text-muted, #6c757d);\n    }\n\n    /* ===== FlatRing ===== */\n    .evnobex-progress-circle-flat .evnobex-progress-circle-track {\n        opacity: 0.3;\n    }\n\n    /* ===== GradientRing ===== */\n    .evnobex-progress-circle-gradient .evnobex-progress-circle-track {\n        opacity: 0.35;\n    }\n\n    /* ===== Neumorphic ===== */\n    .evnobex-progress-circle-neumorphic {\n        border-radius: 50%;\n        background: #f0f0f3;\n        box-shadow:\n            8px 8px 16px rgba(0, 0, 0, 0.1),\n            -8px -8px 16px rgba(255, 255, 255, 0.7),\n            inset 4px 4px 8px rgba(0, 0, 0, 0.05),\n            inset -4px -4px 8px rgba(255, 255, 255, 0.5);\n    }\n\n    .evnobex-progress-circle-neumorphic .evnobex-progress-circle-track {\n        opacity: 0.25;\n    }\n\n    /* ===== GlowRing ===== */\n    .evnobex-progress-circle-glow .evnobex-progress-circle-track {\n        opacity: 0.3;\n        stroke: rgba(255, 255, 255, 0.15);\n    }\n\n    .evnobex-progress-circle-glow .evnobex-progress-circle-label {\n        fill: rgba(255, 255, 255, 0.9);\n    }\n\n    .evnobex-progress-circle-glow .evnobex-progress-circle-help-text {\n        fill: rgba(255, 255, 255, 0.6);\n    }\n</style>");
        }
    }
}
