/*
 * Renders one clickable element by hand in BuildRenderTree: an anchor in HttpLink mode, otherwise
 * a plain button, optionally wrapped in a span with the animated-border classes. The computed
 * properties turn the enum parameters into CSS classes and inline styles. Colours are passed as
 * CSS custom properties, so the variant stylesheet rules decide how they are used. The text span
 * sits between two optional icon slots, and IconPosition picks which slot is filled.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Evnobex.Components.Controls;

/// <summary>
/// A button with text and an optional icon. In HttpLink mode it renders a link styled as a button;
/// in TextOnly mode a button without background or border.
/// </summary>
public class EvnobexButton : ComponentBase
{
    [Parameter] public string? Text { get; set; }

    /// <summary>Icon CSS classes, e.g. "bi bi-upload", rendered as an &lt;i&gt; element.</summary>
    [Parameter] public string? Icon { get; set; }
    [Parameter] public EvnobexButtonIconPosition IconPosition { get; set; } = EvnobexButtonIconPosition.Left;
    [Parameter] public EvnobexButtonVariant Variant { get; set; } = EvnobexButtonVariant.Filled;
    [Parameter] public EvnobexComponentSize Size { get; set; } = EvnobexComponentSize.Medium;
    [Parameter] public EvnobexButtonMode Mode { get; set; } = EvnobexButtonMode.Button;
    [Parameter] public EvnobexButtonTextStyle TextStyle { get; set; } = EvnobexButtonTextStyle.Normal;

    /// <summary>Background (Filled) or border (Outlined, Soft) colour, any CSS colour.</summary>
    [Parameter] public string? ButtonBaseColor { get; set; }
    [Parameter] public string? ButtonFontColor { get; set; }

    /// <summary>Link target in HttpLink mode.</summary>
    [Parameter] public string? Href { get; set; }
    [Parameter] public bool OpenInNewTab { get; set; }

    /// <summary>Wraps the button in an animated border of the given AnimationMode.</summary>
    [Parameter] public bool AnimatedBorder { get; set; }
    [Parameter] public EvnobexButtonAnimationMode AnimationMode { get; set; } = EvnobexButtonAnimationMode.Circle;
    [Parameter] public string CssClass { get; set; } = string.Empty;
    [Parameter] public EventCallback OnClick { get; set; }

    /// <summary>
    /// Any size other than Small or Large, including Medium, falls back to the medium class.
    /// </summary>
    private string SizeClass => Size switch
    {
        EvnobexComponentSize.Small => "evnobex-button-sm",
        EvnobexComponentSize.Large => "evnobex-button-lg",
        _ => "evnobex-button-md",
    };

    /// <summary>
    /// TextOnly ignores Variant. The other modes add a class built from the lower-cased Variant
    /// name, so Filled gives "evnobex-button-filled", and HttpLink also adds the link class in
    /// front.
    /// </summary>
    private string ModeClass => Mode switch
    {
        EvnobexButtonMode.TextOnly => "evnobex-button-textonly",
        EvnobexButtonMode.HttpLink => "evnobex-button-link evnobex-button-" + Variant.ToString().ToLowerInvariant(),
        _ => "evnobex-button-" + Variant.ToString().ToLowerInvariant(),
    };

    /// <summary>The colours as CSS variables read by the variant rules, or null when none is set.</summary>
    private string? ColorStyle =>
        string.IsNullOrEmpty(ButtonBaseColor) && string.IsNullOrEmpty(ButtonFontColor) ? null :
        (string.IsNullOrEmpty(ButtonBaseColor) ? "" : $"--evnobex-button-base: {ButtonBaseColor}; ") +
        (string.IsNullOrEmpty(ButtonFontColor) ? "" : $"--evnobex-button-font: {ButtonFontColor};");

    /// <summary>
    /// Returns null for Normal, so the text span's style attribute is left out.
    /// </summary>
    private string? TextStyleCss => TextStyle switch
    {
        EvnobexButtonTextStyle.Bold => "font-weight: 700;",
        EvnobexButtonTextStyle.Italic => "font-style: italic;",
        EvnobexButtonTextStyle.BoldAndItalic => "font-weight: 700; font-style: italic;",
        _ => null,
    };

    /// <summary>
    /// Sequence numbers are fixed literals, one per call site, so Blazor's diff can match elements
    /// across renders even when the conditional branches switch on or off.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The wrapper span is opened before the element and closed after it, so the two
        // AnimatedBorder checks must stay paired.
        if (AnimatedBorder)
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "evnobex-button-anim-wrapper evnobex-button-anim-" + AnimationMode.ToString().ToLowerInvariant());
        }

        if (Mode == EvnobexButtonMode.HttpLink)
        {
            builder.OpenElement(2, "a");
            builder.AddAttribute(3, "href", Href);
            // rel="noopener noreferrer" goes with target="_blank" so the opened page gets no
            // window.opener handle and no referrer.
            if (OpenInNewTab)
            {
                builder.AddAttribute(4, "target", "_blank");
                builder.AddAttribute(5, "rel", "noopener noreferrer");
            }
        }
        else
        {
            // type="button" stops the element from submitting an enclosing form when clicked.
            builder.OpenElement(6, "button");
            builder.AddAttribute(7, "type", "button");
        }
        // With Size Large, Variant Outlined, Mode Button and an empty CssClass this gives
        // "evnobex-button evnobex-button-outlined evnobex-button-lg". TrimEnd drops the space left
        // by the empty CssClass.
        builder.AddAttribute(8, "class", $"evnobex-button {ModeClass} {SizeClass} {CssClass}".TrimEnd());
        // ColorStyle is null when neither colour is set, and Blazor then leaves the attribute out.
        // With only ButtonFontColor "red" set, the style is "--evnobex-button-font: red;".
        builder.AddAttribute(9, "style", ColorStyle);
        // The click callback is attached in link mode too, so OnClick runs alongside the link
        // navigation.
        builder.AddAttribute(10, "onclick", OnClick);

        // An icon renders only when Icon is non-empty. The Left and Right checks match different
        // enum values, so at most one icon appears.
        if (!string.IsNullOrEmpty(Icon) && IconPosition == EvnobexButtonIconPosition.Left)
        {
            builder.OpenElement(11, "i");
            builder.AddAttribute(12, "class", "evnobex-button-icon " + Icon);
            builder.AddAttribute(13, "aria-hidden", "true");
            builder.CloseElement();
        }
        // An empty Text renders no span at all, leaving an icon-only button.
        if (!string.IsNullOrEmpty(Text))
        {
            builder.OpenElement(14, "span");
            builder.AddAttribute(15, "class", "evnobex-button-text");
            builder.AddAttribute(16, "style", TextStyleCss);
            builder.AddContent(17, Text);
            builder.CloseElement();
        }
        if (!string.IsNullOrEmpty(Icon) && IconPosition == EvnobexButtonIconPosition.Right)
        {
            builder.OpenElement(18, "i");
            builder.AddAttribute(19, "class", "evnobex-button-icon " + Icon);
            builder.AddAttribute(20, "aria-hidden", "true");
            builder.CloseElement();
        }
        // Closes whichever of the anchor or the button was opened above.
        builder.CloseElement();

        if (AnimatedBorder)
        {
            builder.CloseElement();
        }
    }
}
