/*
 * Turns the sections of a landing-page document into Blazor render fragments and builds the scoped
 * CSS for the page's theme. RenderSection dispatches on the section type to one renderer per type.
 * The card-style renderers (features, testimonials, pricing) draw their own grid of cards and then
 * hand the section to RenderSubComponents. The carousel renderer keeps each section's slide index
 * and play state in per-section lookups, and can fill a slide with another open tab's page by
 * calling RenderSection again. Visibility works the same way in every renderer: editor-hidden
 * items are always skipped, and items marked invisible are dropped only in View mode.
 */
using QualaRix.ServerMonitor;
using Evnobex.Components.Animation;
using Evnobex.Components.Common;
using Evnobex.Components.Image;
using Evnobex.Components.Theming;
using Evnobex.Entities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Text;

namespace Evnobex.Components.Tools;

/// <summary>
/// A block-based landing page builder and renderer. Supports view, edit, and preview modes
/// with full section/sub-component CRUD, drag-and-drop reordering, and serialization.
/// </summary>
public partial class EvnobexLandingPage : EvnobexResponsiveComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Returns a CSS block that sets the theme's custom properties on the given selector. "Dark"
    /// and "Nord" come from the demo theme generator with its scope renamed; every other name,
    /// including null, gets the fixed light palette below.
    /// </summary>
    private static string BuildBuiltInThemeCss(string selector, string themeName)
    {
        // Plain string patterns, so the match is case-sensitive: "dark" falls through to the light
        // palette.
        if (themeName is "Dark" or "Nord")
        {
            // Built-in Evnobex demo themes already generate scoped variables.
            // Reuse them by applying the class selector, then swapping your scoping class.
            var temporaryScope = "evnobex-lp-theme-tmp";
            // The demo generator scopes its rules to the id selector "#evnobex-lp-theme-tmp".
            // Replacing that exact token lets any selector string take its place, and text without
            // the token comes back unchanged.
            return EvnobexDemoThemes.GetComponentScopedCss(temporaryScope, themeName).Replace("#" + temporaryScope, selector);
        }

        // Light (Default) — hardcoded standard light colors
        var sb = new System.Text.StringBuilder();

        // One rule on the selector itself sets every color variable, plus the background and text
        // color, so all content inside the scope inherits them.
        sb.Append(selector).AppendLine(" {");
        sb.AppendLine("  --evnobex-color-primary: #0d6efd;");
        sb.AppendLine("  --evnobex-color-secondary: #6c757d;");
        sb.AppendLine("  --evnobex-color-success: #198754;");
        sb.AppendLine("  --evnobex-color-danger: #dc3545;");
        sb.AppendLine("  --evnobex-color-warning: #ffc107;");
        sb.AppendLine("  --evnobex-color-info: #0dcaf0;");
        sb.AppendLine("  --evnobex-color-text: #212529;");
        sb.AppendLine("  --evnobex-color-text-muted: #6c757d;");
        sb.AppendLine("  --evnobex-color-bg: #ffffff;");
        sb.AppendLine("  --evnobex-color-bg-light: #f8f9fa;");
        sb.AppendLine("  --evnobex-color-border: #dee2e6;");
        sb.AppendLine("  --evnobex-color-border-focus: #86b7fe;");
        sb.AppendLine("  --evnobex-color-disabled-bg: #e9ecef;");
        sb.AppendLine("  --evnobex-color-disabled-text: #6c757d;");
        sb.AppendLine("  --evnobex-color-track-bg: #dee2e6;");
        sb.AppendLine("  --evnobex-color-body-bg: #ffffff;");
        sb.AppendLine("  --evnobex-color-body: #212529;");
        sb.AppendLine("  --evnobex-focus-shadow: rgba(13,110,253,0.25);");
        sb.AppendLine("  --evnobex-color-hover-bg: #e9ecef;");
        sb.AppendLine("  --evnobex-color-selected-bg: #e2e6ea;");
        sb.AppendLine("  --evnobex-color-active-bg: #d3d7db;");
        sb.AppendLine("  --evnobex-color-primary-hover: #0b5ed7;");
        sb.AppendLine("  --evnobex-color-danger-bg: #f8d7da;");
        sb.AppendLine("  --evnobex-color-surface: #f8f9fa;");
        sb.AppendLine("  --evnobex-color-surface-alt: #f8f9fa;");
        sb.AppendLine("  --evnobex-color-surface-hover: #e9ecef;");
        sb.AppendLine("  --evnobex-color-primary-light: #e2e6ea;");
        sb.AppendLine("  background-color: #ffffff;");
        sb.AppendLine("  color: #212529;");
        sb.AppendLine("}");

        // Target children that use .evnobex scope
        sb.Append(selector).AppendLine(" .evnobex-carousel-arrow,");
        sb.Append(selector).AppendLine(" .evnobex-carousel-dot {");
        // A custom property declared on an element wins over the value it would inherit. These
        // four are re-declared on the arrow and dot elements so they resolve to the light values
        // there, even if an element between them and the scoped root sets the same variables.
        sb.AppendLine("  --evnobex-color-bg: #ffffff;");
        sb.AppendLine("  --evnobex-color-text: #212529;");
        sb.AppendLine("  --evnobex-color-border: #dee2e6;");
        sb.AppendLine("  --evnobex-color-primary: #0d6efd;");
        sb.AppendLine("}");

        // The result is the root rule followed by the arrow/dot rule, each line ending in a
        // newline, ready to be placed inside a style element.
        return sb.ToString();
    }

    /// <summary>
    /// Builds scoped CSS from a custom theme's color tokens.
    /// </summary>
    private static string BuildCustomThemeCss(string selector, LandingPageContentTheme theme)
    {
        // Each token is copied into the CSS as written; nothing is escaped or checked. A null
        // token interpolates as an empty string, giving a declaration such as
        // "--evnobex-color-primary: ;".
        var sb = new System.Text.StringBuilder();
        sb.Append(selector).AppendLine(" {");
        sb.AppendLine($"  --evnobex-color-primary: {theme.Primary};");
        sb.AppendLine($"  --evnobex-color-text: {theme.TextColor};");
        sb.AppendLine($"  --evnobex-color-text-muted: {theme.TextMuted};");
        sb.AppendLine($"  --evnobex-color-bg: {theme.Background};");
        sb.AppendLine($"  --evnobex-color-bg-light: {theme.Surface};");
        sb.AppendLine($"  --evnobex-color-border: {theme.Border};");
        sb.AppendLine($"  --evnobex-color-hover-bg: {theme.HoverBg};");
        // Only seven tokens feed these twelve variables: Background also fills body-bg, Surface
        // fills bg-light and both surface variables, and HoverBg fills hover-bg and surface-hover.
        sb.AppendLine($"  --evnobex-color-body-bg: {theme.Background};");
        sb.AppendLine($"  --evnobex-color-body: {theme.TextColor};");
        sb.AppendLine($"  --evnobex-color-surface: {theme.Surface};");
        sb.AppendLine($"  --evnobex-color-surface-alt: {theme.Surface};");
        sb.AppendLine($"  --evnobex-color-surface-hover: {theme.HoverBg};");
        sb.AppendLine($"  background-color: {theme.Background};");
        sb.AppendLine($"  color: {theme.TextColor};");
        sb.AppendLine("}");

        // CustomCss goes after the generated rule, so at equal specificity its declarations
        // override the ones above. Empty or whitespace-only CSS is left out.
        if (!string.IsNullOrWhiteSpace(theme.CustomCss))
            sb.AppendLine(theme.CustomCss);

        return sb.ToString();
    }

    // ── Built-in renderers ────────────────────────────────────────────────────

    private string GetFieldValue(LandingPageSection section, string key) =>
        section.Fields.FirstOrDefault(f => f.Key == key)?.Value ?? "";

    /// <summary>
    /// This and GetFieldValue return the Value of the first field whose key matches exactly
    /// (case-sensitive). With a missing key or a null Value they return "", so callers can test the
    /// result with IsNullOrWhiteSpace and never see null.
    /// </summary>
    private string GetSubFieldValue(LandingPageSubComponent sc, string key) =>
        sc.Fields.FirstOrDefault(f => f.Key == key)?.Value ?? "";

    /// <summary>Add an inline background-color style attribute on a card element.</summary>
    private void AddCardBackgroundAttrs(RenderTreeBuilder builder, ref int seq, LandingPageSubComponent sc)
    {
        // Only a non-blank value adds the attribute. The shared counter is passed by ref, so the
        // next attribute the caller adds gets the number after this one.
        var bgColor = GetSubFieldValue(sc, "background_color");
        if (!string.IsNullOrWhiteSpace(bgColor))
        {
            builder.AddAttribute(seq++, "style", $"background-color:{bgColor}");
        }
    }

    /// <summary>Returns an inline abstract illustration that mirrors the preview layout.</summary>
    private RenderFragment RenderTemplateThumbnail(LandingPageTemplate t) => builder =>
    {
        // Template ids are matched exactly. Any other id, including a custom template's, gets the
        // generic illustration.
        var svg = t.Id switch
        {
            "business-landing" => BusinessLandingThumb,
            "product-showcase" => ProductShowcaseThumb,
            "portfolio" => PortfolioThumb,
            "minimal" => MinimalThumb,
            "recruitment" => RecruitmentThumb,
            "presentation" => PresentationThumb,
            _ => GenericThumb
        };
        // The thumbnail string is inserted as raw markup, not as encoded text.
        builder.AddMarkupContent(0, svg);
    };

    /// <summary>
    /// Custom and any unlisted section type both go to RenderCustom, so a new enum value still
    /// renders something.
    /// </summary>
    private RenderFragment RenderSection(LandingPageSection section) => section.SectionType switch
    {
        LandingPageSectionType.Header => RenderHeader(section),
        LandingPageSectionType.Features => RenderFeatures(section),
        LandingPageSectionType.Content => RenderContent(section),
        LandingPageSectionType.ImageText => RenderImageText(section),
        LandingPageSectionType.Testimonials => RenderTestimonials(section),
        LandingPageSectionType.Pricing => RenderPricing(section),
        LandingPageSectionType.Contact => RenderContact(section),
        LandingPageSectionType.Footer => RenderFooter(section),
        LandingPageSectionType.Carousel => RenderCarousel(section),
        LandingPageSectionType.Custom => RenderCustom(section),
        _ => RenderCustom(section)
    };

    private RenderFragment RenderHeader(LandingPageSection s) => builder =>
    {
        // The header has no fields of its own; its sub-components are wrapped in the hero
        // container.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "evnobex-lp-hero-inner");
        builder.AddContent(2, RenderSubComponents(s));
        builder.CloseElement();
    };

    private RenderFragment RenderFeatures(LandingPageSection s) => builder =>
    {
        // The heading h2 is written even when the value is blank. The data-field-key attribute
        // marks it as the "heading" field.
        var heading = GetFieldValue(s, "heading");
        builder.OpenElement(0, "h2");
        builder.AddAttribute(1, "data-field-key", "heading");
        builder.AddContent(2, heading);
        builder.CloseElement();
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "evnobex-lp-features-grid");
        // Sequence numbers 0–4 are fixed for the heading and grid; the card loop carries on from 5
        // with one running counter.
        int seq = 5;
        foreach (var sc in s.SubComponents.OrderBy(c => c.Order))
        {
            // Editor-hidden cards are never drawn. Invisible ones are skipped only in View, so
            // Edit and Preview still show them.
            if (sc.IsEditorHidden) continue;
            if (!sc.IsVisible && Mode == LandingPageMode.View) continue;
            var title = GetSubFieldValue(sc, "title");
            var desc = GetSubFieldValue(sc, "description");
            // A card with both title and description blank is skipped in every mode.
            if (string.IsNullOrWhiteSpace(title) && string.IsNullOrWhiteSpace(desc)) continue;
            builder.OpenElement(seq++, "div");
            builder.AddAttribute(seq++, "class", "evnobex-lp-feature-card");
            builder.AddAttribute(seq++, "data-subcomponent-id", sc.Id);
            builder.AddAttribute(seq++, "data-tracking-id", sc.TrackingId);
            // Card attributes have to be added before the drag handle and child elements are
            // written, because attributes attach to the element that is currently open.
            AddCardBackgroundAttrs(builder, ref seq, sc);
            // The drag handle markup appears only in Edit mode.
            if (Mode == LandingPageMode.Edit)
                builder.AddMarkupContent(seq++, DragHandleMarkup);
            builder.OpenElement(seq++, "div");
            builder.AddAttribute(seq++, "class", "evnobex-lp-text-block evnobex-lp-text-block--feature-title");
            builder.AddAttribute(seq++, "data-field-key", "title");
            builder.AddContent(seq++, title);
            builder.CloseElement();
            builder.OpenElement(seq++, "div");
            builder.AddAttribute(seq++, "class", "evnobex-lp-text-block evnobex-lp-text-block--feature-desc");
            builder.AddAttribute(seq++, "data-field-key", "description");
            builder.AddContent(seq++, desc);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        // After the grid closes, the same section is passed to RenderSubComponents, so its
        // sub-components are rendered again below the cards.
        builder.AddContent(seq++, RenderSubComponents(s));
    };

    private RenderFragment RenderContent(LandingPageSection s) => builder =>
    {
        builder.AddContent(0, RenderSubComponents(s));
    };

    private RenderFragment RenderImageText(LandingPageSection s) => builder =>
    {
        var layoutField = GetFieldValue(s, "layout");
        // Only "Right" (any case) adds the layout-right class. Any other value, or a missing
        // field, leaves the grid with its default layout.
        var layoutClass = layoutField.Equals("Right", StringComparison.OrdinalIgnoreCase) ? "layout-right" : "";
        // Only sub-components with no parent id take part. Nested ones are left to whatever
        // renders their parent.
        var topLevel = s.SubComponents.Where(sc => string.IsNullOrEmpty(sc.ParentSubComponentId)).ToList();
        var imgItems = topLevel.Where(sc => sc.SubComponentType == "Image").ToList();
        var textItems = topLevel.Where(sc => sc.SubComponentType != "Image").ToList();
        builder.OpenElement(0, "div");
        // When layoutClass is empty the class string ends in a trailing space, which has no effect
        // on the CSS.
        builder.AddAttribute(1, "class", $"evnobex-lp-imagetext-grid {layoutClass}");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "evnobex-lp-imagetext-img-col");
        // With no Image item, a grey placeholder block at least 200px tall holds the image column
        // open.
        if (imgItems.Count > 0)
        {
            builder.AddContent(4, RenderSubComponentsList(s, imgItems));
        }
        else
        {
            builder.AddMarkupContent(4, "<div class=\"evnobex-lp-imagetext-img\" style=\"background:#ddd;min-height:200px;border-radius:8px;\"></div>");
        }
        builder.CloseElement();
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "evnobex-lp-imagetext-text-col");
        // Every top-level item that is not an Image goes to the text column, even when that list
        // is empty.
        builder.AddContent(7, RenderSubComponentsList(s, textItems));
        builder.CloseElement();
        builder.CloseElement();
    };

    private RenderFragment RenderTestimonials(LandingPageSection s) => builder =>
    {
        var heading = GetFieldValue(s, "heading");
        builder.OpenElement(0, "h2");
        builder.AddAttribute(1, "data-field-key", "heading");
        builder.AddContent(2, heading);
        builder.CloseElement();
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "evnobex-lp-testimonials-grid");
        int seq = 5;
        foreach (var sc in s.SubComponents.OrderBy(c => c.Order))
        {
            if (sc.IsEditorHidden) continue;
            if (!sc.IsVisible && Mode == LandingPageMode.View) continue;
            var quote = GetSubFieldValue(sc, "quote");
            var author = GetSubFieldValue(sc, "author");
            // A testimonial without a quote is skipped; a blank author still renders an empty
            // author block.
            if (string.IsNullOrWhiteSpace(quote)) continue;
            builder.OpenElement(seq++, "div");
            builder.AddAttribute(seq++, "class", "evnobex-lp-testimonial");
            builder.AddAttribute(seq++, "data-subcomponent-id", sc.Id);
            builder.AddAttribute(seq++, "data-tracking-id", sc.TrackingId);
            AddCardBackgroundAttrs(builder, ref seq, sc);
            if (Mode == LandingPageMode.Edit)
                builder.AddMarkupContent(seq++, DragHandleMarkup);
            builder.OpenElement(seq++, "div");
            builder.AddAttribute(seq++, "class", "evnobex-lp-text-block evnobex-lp-text-block--testimonial-quote");
            builder.AddAttribute(seq++, "data-field-key", "quote");
            // The quote is wrapped in literal double quote characters. AddContent encodes it as
            // text, so quotes inside the value show as typed.
            builder.AddContent(seq++, "\"" + quote + "\"");
            builder.CloseElement();
            builder.OpenElement(seq++, "div");
            builder.AddAttribute(seq++, "class", "evnobex-lp-text-block evnobex-lp-text-block--testimonial-author");
            builder.AddAttribute(seq++, "data-field-key", "author");
            builder.AddContent(seq++, author);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddContent(seq++, RenderSubComponents(s));
    };

    private RenderFragment RenderPricing(LandingPageSection s) => builder =>
    {
        var heading = GetFieldValue(s, "heading");
        builder.OpenElement(0, "h2");
        builder.AddAttribute(1, "data-field-key", "heading");
        builder.AddContent(2, heading);
        builder.CloseElement();
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "evnobex-lp-pricing-grid");
        int seq = 5;
        foreach (var sc in s.SubComponents.OrderBy(c => c.Order))
        {
            if (sc.IsEditorHidden) continue;
            if (!sc.IsVisible && Mode == LandingPageMode.View) continue;
            var name = GetSubFieldValue(sc, "name");
            var price = GetSubFieldValue(sc, "price");
            var features = GetSubFieldValue(sc, "features");
            // A pricing card needs a name to appear; a blank price or feature list still renders
            // empty blocks.
            if (string.IsNullOrWhiteSpace(name)) continue;
            builder.OpenElement(seq++, "div");
            builder.AddAttribute(seq++, "class", "evnobex-lp-pricing-card");
            builder.AddAttribute(seq++, "data-subcomponent-id", sc.Id);
            builder.AddAttribute(seq++, "data-tracking-id", sc.TrackingId);
            AddCardBackgroundAttrs(builder, ref seq, sc);
            if (Mode == LandingPageMode.Edit)
                builder.AddMarkupContent(seq++, DragHandleMarkup);
            builder.OpenElement(seq++, "div");
            builder.AddAttribute(seq++, "class", "evnobex-lp-text-block evnobex-lp-text-block--pricing-name");
            builder.AddAttribute(seq++, "data-field-key", "name");
            builder.AddContent(seq++, name);
            builder.CloseElement();
            builder.OpenElement(seq++, "div");
            builder.AddAttribute(seq++, "class", "evnobex-lp-text-block evnobex-lp-text-block--pricing-price");
            builder.AddAttribute(seq++, "data-field-key", "price");
            builder.AddContent(seq++, price);
            builder.CloseElement();
            // Features are one per line. Splitting on '\n' and trimming each part also strips a
            // trailing '\r': "Fast\r\nSecure" gives "Fast" and "Secure". A line holding only
            // spaces is not empty before trimming, so it becomes an empty list item.
            var featureItems = features.Split('\n', StringSplitOptions.RemoveEmptyEntries)
                .Select(f => $"<li>{System.Web.HttpUtility.HtmlEncode(f.Trim())}</li>");
            var featureHtml = string.Join("", featureItems);
            // The list is added as raw markup, so each feature is HTML-encoded first. The name and
            // price above go through AddContent, which encodes them already.
            builder.AddMarkupContent(seq++, $"<ul class=\"evnobex-lp-text-block evnobex-lp-text-block--pricing-features\" data-field-key=\"features\">{featureHtml}</ul>");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddContent(seq++, RenderSubComponents(s));
    };

    private RenderFragment RenderContact(LandingPageSection s) => builder =>
    {
        // Contact and footer sections have no layout of their own and render only their
        // sub-components.
        builder.AddContent(0, RenderSubComponents(s));
    };

    private RenderFragment RenderFooter(LandingPageSection s) => builder =>
    {
        builder.AddContent(0, RenderSubComponents(s));
    };

    /// <summary>
    /// Renders a carousel section: a full-width <see cref="EvnobexCarousel"/> with one slide per
    /// visible item, plus optional playback controls. The current index and playing state
    /// are read per section so they persist across re-renders.
    /// </summary>
    private RenderFragment RenderCarousel(LandingPageSection s) => builder =>
    {
        var heading = GetFieldValue(s, "heading");
        // Unlike the card sections, the carousel's heading element is left out entirely when the
        // heading is blank.
        if (!string.IsNullOrWhiteSpace(heading))
        {
            builder.OpenElement(0, "h2");
            builder.AddAttribute(1, "data-field-key", "heading");
            builder.AddContent(2, heading);
            builder.CloseElement();
        }

        // A section with no stored settings falls back to a default settings object instead of
        // failing on null.
        var cs = s.CarouselSettings ?? new LandingPageCarouselSettings();
        var sectionId = s.Id;
        // Only carousel items are slides; the section's other elements render below it. Editor-hidden
        // items never appear. Items marked invisible are dropped only in View, so Edit and Preview
        // still show them.
        var visibleItems = s.SubComponents
            .OrderBy(c => c.Order)
            .Where(c => c.SubComponentType == "CarouselItem" && !c.IsEditorHidden && (c.IsVisible || Mode != LandingPageMode.View))
            .ToList();
        // slideCount is never below 1, so the upper clamp bound is never negative. With 3 slides a
        // stored index of 5 becomes 2 and -1 becomes 0; with no slides it becomes 0.
        var slideCount = Math.Max(1, visibleItems.Count);
        var safeSelected = Math.Clamp(GetCarouselIndex(sectionId), 0, slideCount - 1);
        // The play state is read per section, with the section's settings passed along.
        var playing = GetCarouselIsPlaying(sectionId, cs);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "evnobex-lp-carousel-wrap");
        // Keyboard and mouse-wheel input on the wrap advance the slide.
        // tabindex=0 lets the wrap accept keyboard focus.
        var wrapStyle = "position:relative;outline:none;";
        // Keyboard and wheel navigation, and focusability, exist only when playback controls are
        // shown and the page is not in Edit. Each handler gets the section id, slide count and
        // loop flag captured at render time.
        if (cs.ShowPlaybackControls && Mode != LandingPageMode.Edit)
        {
            builder.AddAttribute(5, "tabindex", 0);
            builder.AddAttribute(50, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e =>
                OnCarouselKeyDown(e, sectionId, slideCount, cs.Loop)));
            builder.AddAttribute(51, "onwheel", EventCallback.Factory.Create<WheelEventArgs>(this, e =>
                OnCarouselWheel(e, sectionId, slideCount, cs.Loop)));
            // preventDefault keeps the page from scrolling while the wheel advances slides.
            builder.AddEventPreventDefaultAttribute(52, "onwheel", true);
        }
        // The style is set in every mode, after any event attributes and before the carousel
        // component opens, while the wrap element is still taking attributes.
        builder.AddAttribute(53, "style", wrapStyle);

        // The carousel's attribute numbers (6–19) sit between the wrap's 5 and the event
        // attributes' 50–53. Each stays fixed on every render, whatever branch runs.
        builder.OpenComponent<EvnobexCarousel>(6);
        builder.AddAttribute(7, "Width", "100%");
        builder.AddAttribute(8, "Height", cs.CarouselHeight);
        builder.AddAttribute(9, "AutoPlay", playing);
        builder.AddAttribute(10, "AutoPlayInterval", cs.AutoPlayInterval);
        builder.AddAttribute(11, "Loop", cs.Loop);
        builder.AddAttribute(12, "ShowArrows", cs.ShowArrows);
        builder.AddAttribute(13, "ShowPagination", cs.ShowPagination);
        builder.AddAttribute(14, "TransitionSpeed", cs.TransitionSpeed);
        builder.AddAttribute(15, "PauseOnHover", cs.PauseOnHover);
        builder.AddAttribute(16, "Frameless", true);
        // The clamped index goes to the carousel, and index changes come back through
        // OnCarouselIndexChanged for this section.
        builder.AddAttribute(17, "SelectedIndex", safeSelected);
        builder.AddAttribute(18, "SelectedIndexChanged", EventCallback.Factory.Create<int>(this, idx =>
            OnCarouselIndexChanged(sectionId, idx)));
        builder.AddAttribute(19, "ChildContent", (RenderFragment)(inner =>
        {
            // Item sequence numbers restart at 0 inside this child fragment, because each fragment
            // has its own sequence space.
            int seq = 0;
            foreach (var item in visibleItems)
            {
                inner.OpenComponent<EvnobexCarouselItem>(seq++);
                inner.AddAttribute(seq++, "ChildContent", (RenderFragment)(slide => RenderCarouselSlide(slide, item)));
                inner.CloseComponent();
            }
        }));
        builder.CloseComponent();

        // Playback controls use the same condition as the keyboard and wheel handlers and start at
        // sequence 30, inside the wrap after the carousel.
        if (cs.ShowPlaybackControls && Mode != LandingPageMode.Edit)
        {
            RenderCarouselPlaybackControls(builder, 30, sectionId, cs, slideCount, safeSelected, playing);
        }

        builder.CloseElement(); // .evnobex-lp-carousel-wrap

        // Non-slide sub-components are rendered after the wrap closes.
        builder.AddContent(40, RenderSubComponents(s));
    };

    private void RenderCarouselSlide(RenderTreeBuilder slide, LandingPageSubComponent item)
    {
        // Missing fields come back as "", so an item with no image URL still renders an img
        // element with an empty src.
        string linkedSlug = GetSubFieldValue(item, "linked_page_slug");
        string imgUrl = GetSubFieldValue(item, "imageUrl");
        string alt = GetSubFieldValue(item, "altText");
        string caption = GetSubFieldValue(item, "caption");

        // A linked page renders its sections as the slide content.
        if (!string.IsNullOrWhiteSpace(linkedSlug))
        {
            // The slug is compared with every open tab ignoring case, and the first match wins.
            // With no match the item falls back to the image path below.
            var child = _tabs.FirstOrDefault(t => string.Equals(t.Document.Metadata.Slug, linkedSlug, StringComparison.OrdinalIgnoreCase));
            if (child != null)
            {
                slide.OpenElement(0, "div");
                slide.AddAttribute(1, "class", "evnobex-lp-carousel-linked-page");
                slide.AddAttribute(2, "data-subcomponent-id", item.Id);
                slide.AddAttribute(3, "style", "width:100%;height:100%;overflow:auto;");
                int cSeq = 4;
                // The linked page's sections go through RenderSection with the same ordering and
                // visibility rules as a top-level page, so a linked page can hold its own
                // carousel.
                foreach (var section in child.Document.Sections.OrderBy(x => x.Order))
                {
                    if (section.IsEditorHidden) continue;
                    if (!section.IsVisible && Mode == LandingPageMode.View) continue;
                    slide.AddContent(cSeq++, RenderSection(section));
                }
                slide.CloseElement();
                // Returning here skips the image and the caption, so a linked-page slide shows
                // only that page.
                return;
            }
        }

        // Image effect settings are stored under the "imageUrl" field key. No settings, an Effect
        // of "None" (any case), or a name that is no EvnobexEffect gives the plain image with
        // object-fit cover.
        var imgSettings = item.ImageSettings?.GetValueOrDefault("imageUrl");
        // TryParse ignores case, so "fade" and "Fade" both match. An unknown name fails the parse
        // and takes the plain-image branch.
        if (imgSettings != null && Enum.TryParse<EvnobexEffect>(imgSettings.Effect, ignoreCase: true, out var effect) && effect != EvnobexEffect.None)
        {
            slide.OpenComponent<EvnobexAnimationEffect>(0);
            slide.AddAttribute(1, "Effect", effect);
            slide.AddAttribute(2, "Color", imgSettings.EffectColor);
            slide.AddAttribute(3, "Speed", imgSettings.EffectSpeed);
            slide.AddAttribute(4, "Width", "100%");
            slide.AddAttribute(5, "Height", "100%");
            slide.AddAttribute(6, "ChildContent", (RenderFragment)(inner2 =>
            {
                inner2.OpenElement(0, "img");
                inner2.AddAttribute(1, "src", imgUrl);
                inner2.AddAttribute(2, "alt", alt);
                // Inside the effect wrapper, object-fit comes from the image settings instead of
                // the fixed cover used by the plain image.
                inner2.AddAttribute(3, "style", $"width:100%;height:100%;object-fit:{imgSettings.ObjectFit};");
                inner2.AddAttribute(4, "data-subcomponent-id", item.Id);
                inner2.AddAttribute(5, "data-image-field-key", "imageUrl");
                inner2.AddAttribute(6, "data-tracking-id", item.TrackingId);
                inner2.CloseElement();
            }));
            slide.CloseComponent();
        }
        else
        {
            // Both branches tag the img with the same subcomponent id, image field key and
            // tracking id, so it is identified the same way with or without an effect.
            slide.OpenElement(0, "img");
            slide.AddAttribute(1, "src", imgUrl);
            slide.AddAttribute(2, "alt", alt);
            slide.AddAttribute(3, "style", "width:100%;height:100%;object-fit:cover;");
            slide.AddAttribute(4, "data-subcomponent-id", item.Id);
            slide.AddAttribute(5, "data-image-field-key", "imageUrl");
            slide.AddAttribute(6, "data-tracking-id", item.TrackingId);
            slide.CloseElement();
        }

        // The caption starts at sequence 10 so its numbers never overlap the image branches' 0–6,
        // and it is drawn after the image only when it is not blank.
        if (!string.IsNullOrWhiteSpace(caption))
        {
            slide.OpenElement(10, "div");
            slide.AddAttribute(11, "class", "evnobex-lp-text-block evnobex-lp-text-block--carousel-caption evnobex-lp-carousel-caption");
            slide.AddAttribute(12, "data-field-key", "caption");
            slide.AddAttribute(13, "data-subcomponent-id", item.Id);
            slide.AddAttribute(14, "data-tracking-id", item.TrackingId);
            slide.AddContent(16, caption);
            slide.CloseElement();
        }
    }
}
