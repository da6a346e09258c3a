/*
 * Checks the landing-page model without rendering anything: the built-in templates and their
 * fields, the undo/redo stack applying commands to a `LandingPageDocument`, `.bptl` round trips
 * and rejection of other bytes, migration of flat section fields into elements, and the HTML and
 * CSS highlighting tokenizers. Projects are compared by serialising both sides to camel-case JSON,
 * so equality means every serialised property matches. Each test builds its own templates,
 * document and stack, since `GetAll` returns new objects with new ids on every call.
 */
using System.IO.Compression;
using System.Text.Json;
using Evnobex.Components.Tools;

namespace QualaRix.Tests.LandingPage;

/// <summary>The landing-page model the builder rests on: templates, history, .bptl files, highlighting and the GDPR/script helpers.</summary>
public class LandingPageModelTests
{
    /// <summary>
    /// Camel-case naming only affects the JSON text. Both sides of a comparison go through the same
    /// options.
    /// </summary>
    static readonly JsonSerializerOptions Camel = new() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };

    /// <summary>
    /// Compares objects by their serialised form instead of by reference.
    /// </summary>
    static string Json(object value) => JsonSerializer.Serialize(value, Camel);

    /// <summary>
    /// Throws when the key is missing or appears twice, so a lookup also proves the key is unique.
    /// </summary>
    static string Value(LandingPageSubComponent sc, string key) => sc.Fields.Single(f => f.Key == key).Value;

    [Fact]
    public void Built_in_templates_cover_every_section_type_with_the_fields_their_renderers_read()
    {
        // Templates are returned in this fixed order. Only the two popup templates have Popup
        // behaviour.
        var templates = LandingPageTemplates.GetAll();
        Assert.Equal(["business-landing", "product-showcase", "portfolio", "minimal", "recruitment", "presentation", "empty-popup", "gdpr-popup"],
            templates.Select(t => t.Id));
        Assert.Equal(["empty-popup", "gdpr-popup"], templates.Where(t => t.Behavior == LandingPageBehavior.Popup).Select(t => t.Id));

        // `Distinct` works on the section objects themselves. It drops the repeats that `Concat`
        // brings in when a multi-page template's `Sections` is its first page's list.
        var sections = templates.SelectMany(t => t.Sections.Concat(t.Pages.SelectMany(p => p.Sections))).Distinct().ToList();
        // Every section type except the free-form Custom one appears in a template; the palette builds all of them.
        Assert.Equal(Enum.GetValues<LandingPageSectionType>().Except([LandingPageSectionType.Custom]).Order(),
            sections.Select(s => s.SectionType).Distinct().Order());
        // Each section type is parsed into a component type of the same name, so every section
        // type needs a matching component type. The section built from it gets order 4 and its
        // type name as label.
        foreach (var type in Enum.GetValues<LandingPageSectionType>())
        {
            var section = LandingPageTemplates.CreateSectionFromType(Enum.Parse<LandingPageComponentType>(type.ToString()), 4);
            Assert.Equal((type, 4, type.ToString()), (section.SectionType, section.Order, section.Label));
        }

        // Section fields and element fields as the renderers and the property panel use them.
        foreach (var s in sections.Where(s => s.SectionType is LandingPageSectionType.Features or LandingPageSectionType.Testimonials
                     or LandingPageSectionType.Pricing or LandingPageSectionType.Carousel))
            Assert.False(string.IsNullOrWhiteSpace(s.Fields.Single(f => f.Key == "heading").Value));
        // For each element type, the exact field keys in the order the template builds them.
        var keys = new Dictionary<string, string[]>
        {
            ["Text"] = ["content", "alignment", "css_class", "text_bold", "text_italic", "text_underline", "shadow_enabled", "shadow_x", "shadow_y", "shadow_blur", "shadow_color"],
            ["Image"] = ["src", "alt", "css_class", "object_fit"],
            ["Button"] = ["text", "link_type", "link_url", "link_page_slug", "open_in_new_tab", "animated_border", "base_color", "font_color", "css_class", "icon", "variant", "size", "text_style", "icon_position", "animation_mode", "alignment"],
            ["Grid"] = ["columns", "rows", "column_widths", "gap", "width", "alignment", "show_borders", "css_class"],
            ["FeatureCard"] = ["title", "description", "background_color"],
            ["TestimonialCard"] = ["quote", "author", "background_color"],
            ["PricingTier"] = ["name", "price", "features", "background_color"],
            ["CarouselItem"] = ["imageUrl", "altText", "caption", "linked_page_slug"],
        };
        var subs = sections.SelectMany(s => s.SubComponents).ToList();
        // Exactly these element types appear across all templates, and each element's keys match
        // the table in order.
        Assert.Equal(keys.Keys.Order(), subs.Select(c => c.SubComponentType).Distinct().Order());
        foreach (var sc in subs)
            Assert.Equal(keys[sc.SubComponentType], sc.Fields.Select(f => f.Key));
        // Every dropdown's current value is one of its own options.
        Assert.All(subs.SelectMany(c => c.Fields).Where(f => f.FieldType == LandingPageFieldType.Dropdown),
            f => Assert.Contains(f.Value, f.DropdownOptions!));

        // The recruitment roles sit in the cells of a 2 x 2 grid of the same section.
        var roles = templates.Single(t => t.Id == "recruitment").Sections.Single(s => s.TrackingId == "open-roles");
        var grid = roles.SubComponents.Single(c => c.SubComponentType == "Grid");
        // Eight elements sit under the grid, two in each of cells 0 to 3, which is the 2 x 2
        // layout.
        Assert.Equal([0, 0, 1, 1, 2, 2, 3, 3], roles.SubComponents.Where(c => c.ParentSubComponentId == grid.Id).Select(c => c.CellIndex));

        // Every call builds new objects with new ids.
        Assert.NotEqual(templates[0].Sections[0].Id, LandingPageTemplates.GetAll()[0].Sections[0].Id);
        Assert.Equal(sections.Count, sections.Select(s => s.Id).Distinct().Count());
    }

    [Fact]
    public void The_presentation_is_a_multi_page_template_whose_carousel_shows_its_slides_and_whose_slides_borrow_its_menu()
    {
        var presentation = LandingPageTemplates.GetAll().Single(t => t.Id == "presentation");
        Assert.True(presentation.IsMultiPage);
        var overview = presentation.Pages[0];
        var slides = presentation.Pages.Skip(1).ToList();
        Assert.Equal(3, slides.Count);
        // Every slide takes its menu from the overview page, which carries a top menu.
        Assert.All(slides, s => Assert.Equal(overview.Id, s.Menu.MenuSourcePageId));
        Assert.Equal(LandingPageLayout.TopMenu, overview.Menu.Layout);
        // The menu's first target is the overview's own slug, followed by the slide slugs in
        // order.
        Assert.Equal(["presentation", .. slides.Select(s => s.Metadata.Slug)], overview.Menu.Items.Select(i => i.LinkTarget));

        var carousel = overview.Sections.Single(s => s.SectionType == LandingPageSectionType.Carousel);
        Assert.True(carousel.CarouselSettings!.ShowPlaybackControls);
        // Each carousel item links to the slide with the same position.
        Assert.Equal(slides.Select(s => s.Metadata.Slug), carousel.SubComponents.Select(c => Value(c, "linked_page_slug")));
        // The template's `Sections` is the very list of its first page.
        Assert.Same(overview.Sections, presentation.Sections);
    }

    [Fact]
    public void The_consent_template_is_a_ready_popup_whose_only_default_category_is_necessary_and_locked()
    {
        var gdpr = LandingPageTemplates.GetAll().Single(t => t.Id == "gdpr-popup");
        var doc = gdpr.Document!;
        // The consent template is a popup page flagged as GDPR, with slug "cookie-consent" and
        // three buttons.
        Assert.Equal((LandingPageBehavior.Popup, true, "cookie-consent"), (doc.Behavior, doc.IsGdpr, doc.Metadata.Slug));
        Assert.Equal(["Accept all", "Reject all", "Customize"],
            doc.Sections[0].SubComponents.Where(c => c.SubComponentType == "Button").Select(c => Value(c, "text")));

        var categories = GdprPopupSettings.DefaultCategories();
        Assert.Equal([GdprConsentCategory.Necessary, GdprConsentCategory.Functional, GdprConsentCategory.Analytics, GdprConsentCategory.Marketing],
            categories.Select(c => c.Category));
        // Among the four default categories, only Necessary is enabled by default or locked.
        Assert.Equal([GdprConsentCategory.Necessary], categories.Where(c => c.DefaultEnabled || c.Locked).Select(c => c.Category).Distinct());
        Assert.All(categories, c => Assert.False(string.IsNullOrWhiteSpace(c.Description)));
        Assert.Equal(("evnobex-consent-v1", "evnobex-consent-changed"), (doc.Gdpr!.StorageKey, doc.Gdpr.ConsentEventName));
    }

    /// <summary>
    /// A bare URL is returned unchanged. A script tag gives its `src` whatever the letter case, the
    /// quoting or the extra attributes. An inline script or a blank entry gives null.
    /// </summary>
    [Theory]
    [InlineData("https://cdn.example.com/a.js", "https://cdn.example.com/a.js")]
    [InlineData("  <script src=\"https://cdn.example.com/b.js\" async></script> ", "https://cdn.example.com/b.js")]
    [InlineData("<SCRIPT defer SRC='https://cdn.example.com/c.js'></SCRIPT>", "https://cdn.example.com/c.js")]
    [InlineData("<script src=https://cdn.example.com/d.js></script>", "https://cdn.example.com/d.js")]
    [InlineData("<script>alert(1)</script>", null)]
    [InlineData("   ", null)]
    public void A_header_script_entry_gives_its_url(string entry, string? url) =>
        Assert.Equal(url, LandingPageScriptConfig.ExtractScriptUrl(entry));

    [Fact]
    public void History_undoes_redoes_goes_to_a_state_and_a_new_change_drops_what_could_be_redone()
    {
        // The header is created at order 0 and the footer at order 1.
        var doc = new LandingPageDocument { Sections = [LandingPageTemplates.CreateHeaderSection(0), LandingPageTemplates.CreateFooterSection(1)] };
        var (header, footer) = (doc.Sections[0], doc.Sections[1]);
        var features = LandingPageTemplates.CreateFeaturesSection(2);
        var history = new LpUndoRedoStack();

        // Adding at index 1 gives header, features, footer. Moving index 0 to 2 then gives
        // features, footer, header, with orders renumbered 0, 1, 2.
        history.Execute(new LpAddSectionCommand(features, 1), doc);
        history.Execute(new LpReorderSectionCommand(0, 2, header.Label), doc);
        history.Execute(new LpChangeGlobalCssCommand("", "body { margin: 0; }"), doc);
        Assert.Equal([features, footer, header], doc.Sections);
        Assert.Equal([0, 1, 2], doc.Sections.Select(s => s.Order));

        // State 1 is the document after the first command only. The reorder and the CSS change are
        // undone, and `CurrentIndex` counts the commands applied.
        history.GoToState(1, doc);
        Assert.Equal([header, features, footer], doc.Sections);
        Assert.Equal(("", 1), (doc.GlobalCss, history.CurrentIndex));
        // The first undo removes features. The second finds nothing left and changes nothing.
        history.Undo(doc);
        history.Undo(doc); // nothing left to undo
        Assert.Equal([header, footer], doc.Sections);
        // An index past the end goes to the last state, 3, with all three commands applied.
        history.GoToState(99, doc);
        Assert.Equal(("body { margin: 0; }", 3), (doc.GlobalCss, history.CurrentIndex));

        history.GoToState(1, doc);
        var visible = header.IsVisible;
        // The property command reads and writes through the getter and setter it is given.
        // Executing it at state 1 drops the two commands that could have been redone.
        history.Execute(new LpChangePropertyCommand<bool>("Visible", visible, !visible, () => header.IsVisible, v => header.IsVisible = v), doc);
        // Redo does nothing, and the history keeps only the two commands left.
        history.Redo(doc); // dropped: nothing to redo
        Assert.Equal(["Add section Features", "Change Visible"], history.History.Select(c => c.Description));
        Assert.False(header.IsVisible);
        history.Undo(doc);
        Assert.True(header.IsVisible);
    }

    [Fact]
    public void Removing_a_grid_takes_its_cell_elements_along_and_undo_puts_everything_back_in_place()
    {
        var roles = LandingPageTemplates.GetAll().Single(t => t.Id == "recruitment").Sections.Single(s => s.TrackingId == "open-roles");
        var doc = new LandingPageDocument { Sections = [roles] };
        var before = roles.SubComponents.ToList();
        var grid = before.Single(c => c.SubComponentType == "Grid");
        var history = new LpUndoRedoStack();

        // Removing the grid also removes the elements in its cells, leaving only the first
        // element, the heading.
        history.Execute(new LpRemoveSubComponentCommand(roles.Id, grid), doc);
        Assert.Equal([before[0]], roles.SubComponents);
        // Undo puts back the same objects in their former order.
        history.Undo(doc);
        Assert.Equal(before, roles.SubComponents);

        // Moving by rank renumbers Order and the list; undo moves back.
        history.Execute(new LpReorderSubComponentCommand(roles.Id, 0, 1, "Heading"), doc);
        Assert.Equal([grid, before[0]], roles.SubComponents.Take(2));
        Assert.Equal(Enumerable.Range(0, before.Count), roles.SubComponents.Select(c => c.Order));
        history.Undo(doc);
        Assert.Equal(before, roles.SubComponents);
    }

    [Fact]
    public void Field_image_theme_and_replace_commands_set_and_restore_the_document()
    {
        // The image-text section's first element is its image. The document starts with theme
        // "Nord".
        var doc = new LandingPageDocument { Sections = [LandingPageTemplates.CreateImageTextSection(0)], ContentThemeId = "Nord" };
        var old = doc.Sections.ToList();
        var image = doc.Sections[0].SubComponents[0];
        var history = new LpUndoRedoStack();
        var settings = new LandingPageImageSettings { BptiSource = [1, 2, 3] };

        // The field change and the settings change form one composite step with one description.
        history.Execute(new LpCompositeCommand("Edit image", [
            new LpChangeFieldValueCommand(image.Id, "src", "Image", Value(image, "src"), "data:image/png;base64,AAA="),
            new LpChangeImageSettingsCommand(image.Id, "src", new LandingPageImageSettings(), settings)], "LandingPage_Hist_EditImage"), doc);
        Assert.Equal("data:image/png;base64,AAA=", Value(image, "src"));
        Assert.Equal([1, 2, 3], image.ImageSettings!["src"].BptiSource);
        // The document's image settings are a distinct object from the one passed in, though they
        // hold the same bytes.
        Assert.NotSame(settings, image.ImageSettings["src"]);

        var replacement = new List<LandingPageSection> { LandingPageTemplates.CreateContentSection(0, "About") };
        // Replacing the sections and then changing the theme are two further steps on the same
        // document.
        history.Execute(new LpReplaceDocumentCommand("Apply template", doc, replacement, "minimal", null, "Dark"), doc);
        history.Execute(new LpChangeThemeCommand("Dark", null, "Light", "body{}"), doc);
        Assert.Equal(replacement, doc.Sections);
        Assert.Equal("Light", doc.ContentThemeId);

        // Going back to state 0 undoes all three steps. The original sections and theme return,
        // the settings lose their bytes and `src` returns to its SVG data URI.
        history.GoToState(0, doc);
        Assert.Equal(old, doc.Sections);
        Assert.Equal("Nord", doc.ContentThemeId);
        Assert.Null(image.ImageSettings["src"].BptiSource);
        Assert.StartsWith("data:image/svg+xml,", Value(image, "src"));
    }

    [Fact]
    public void A_project_survives_a_bptl_round_trip_and_bytes_that_are_no_bptl_give_null()
    {
        var templates = LandingPageTemplates.GetAll();
        // The project mixes a multi-page template's pages with the consent page. The grid section,
        // cell settings, background and image settings are added below, so the round trip covers
        // them too.
        var project = new LandingPageProject
        {
            Name = "Launch",
            BaseUrl = "/site",
            Pages = [.. templates.Single(t => t.Id == "presentation").Pages, templates.Single(t => t.Id == "gdpr-popup").Document!],
        };
        var grid = templates.Single(t => t.Id == "recruitment").Sections.Single(s => s.TrackingId == "open-roles");
        // Cell settings are keyed by cell index, here 3.
        grid.SubComponents[1].CellSettings = new() { [3] = new LandingPageCellSettings { Display = "flex", BackgroundColor = "#eee" } };
        project.Pages[0].Sections.Add(grid);
        project.Pages[0].Background = new LandingPageBackgroundConfig { Enabled = true, Colors = ["#fff", "#000"] };
        project.Pages[0].Sections[0].ImageSettings = new() { ["src"] = new LandingPageImageSettings { BptiSource = [9, 8, 7], Effect = "Rain" } };

        var bytes = BptlSerializer.Serialize(project);
        // A `.bptl` file is a ZIP archive, so it starts with the ZIP signature "PK".
        Assert.Equal("PK", System.Text.Encoding.ASCII.GetString(bytes, 0, 2));
        var back = BptlSerializer.DeserializeProject(bytes);
        // Deserialising gives back a project with the same JSON as the original.
        Assert.Equal(Json(project), Json(back!));

        // Random bytes, bare project JSON, a ZIP without `project.json` and a `project.json` with
        // cut-off JSON each give null rather than an exception.
        Assert.Null(BptlSerializer.DeserializeProject([1, 2, 3]));
        Assert.Null(BptlSerializer.DeserializeProject(System.Text.Encoding.UTF8.GetBytes(Json(project))));
        Assert.Null(BptlSerializer.DeserializeProject(Zip(("other.json", "{}"))));
        Assert.Null(BptlSerializer.DeserializeProject(Zip(("project.json", "{ \"pages\": [ "))));
    }

    /// <summary>
    /// Builds an in-memory ZIP with one text entry per pair, for feeding hand-made archives to the
    /// deserializer.
    /// </summary>
    static byte[] Zip(params (string Name, string Text)[] entries)
    {
        // `leaveOpen` keeps the stream usable after the archive is disposed. The archive must be
        // disposed before `ToArray` so its central directory is written.
        using var ms = new MemoryStream();
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, leaveOpen: true))
            foreach (var (name, text) in entries)
            {
                // Each writer is disposed before the next entry is created, since an archive in
                // Create mode allows one open entry at a time.
                using var w = new StreamWriter(zip.CreateEntry(name).Open());
                w.Write(text);
            }
        return ms.ToArray();
    }

    [Fact]
    public void Old_flat_fields_become_the_elements_their_sections_render()
    {
        var header = new LandingPageSection
        {
            SectionType = LandingPageSectionType.Header,
            Fields =
            [
                new() { Key = "title", Value = "Fish & Chips" },
                new() { Key = "subtitle", Value = "<p class=\"x\">Fresh</p>" },
                new() { Key = "imageUrl", Value = "https://img.example/a.png" },
                new() { Key = "text", Value = "" },
                new() { Key = "bgColor", Value = "#000" },
            ],
        };
        // The title becomes an HTML-encoded h1 text element, the subtitle is kept as given HTML,
        // the image URL becomes an image element's `src` and the empty text makes no element.
        // `bgColor` stays a section field.
        LandingPageTemplates.MigrateFlatFieldsToSubComponents(header);
        Assert.Equal(["bgColor"], header.Fields.Select(f => f.Key));
        Assert.Equal(["Text", "Text", "Image"], header.SubComponents.Select(c => c.SubComponentType));
        Assert.Equal(["<h1>Fish &amp; Chips</h1>", "<p class=\"x\">Fresh</p>"], header.SubComponents.Take(2).Select(c => Value(c, "content")));
        Assert.Equal("https://img.example/a.png", Value(header.SubComponents[2], "src"));
        Assert.Equal([0, 1, 2], header.SubComponents.Select(c => c.Order));

        // Sections that already have elements, and the types rendered from their own fields, stay as they are.
        var features = LandingPageTemplates.CreateFeaturesSection(0);
        var json = Json(features);
        LandingPageTemplates.MigrateFlatFieldsToSubComponents(features);
        var custom = new LandingPageSection { SectionType = LandingPageSectionType.Custom, Fields = [new() { Key = "body", Value = "<b>x</b>" }] };
        LandingPageTemplates.MigrateFlatFieldsToSubComponents(custom);
        Assert.Equal(json, Json(features));
        Assert.Empty(custom.SubComponents);
    }

    /// <summary>
    /// Tokenizing loses nothing: the token texts joined back give the input, even with an
    /// unterminated attribute value or comment, or empty input. No token is empty.
    /// </summary>
    [Theory]
    [InlineData("<!DOCTYPE html>\n<div class=\"a\" data-x='1' hidden><!-- note -->Hi &amp; <b>bye</b> a < b</div><br/><img src=x alt=\"y\" />")]
    [InlineData("<p unterminated=\"value")]
    [InlineData("<!-- open comment")]
    [InlineData("")]
    public void Html_tokens_join_back_to_the_input(string html)
    {
        var tokens = EvnobexLandingPageTokenizers.TokenizeHtml(html).ToList();
        Assert.Equal(html, string.Concat(tokens.Select(t => t.Text)));
        Assert.DoesNotContain(tokens, t => t.Text.Length == 0);
    }

    [Fact]
    public void Html_tokens_mark_tags_attributes_values_and_comments()
    {
        // A tag's opening and its `>` are separate tag tokens. The spaces between attributes are
        // text, and the comment is one token.
        var tokens = EvnobexLandingPageTokenizers.TokenizeHtml("<a href=\"#x\" hidden>Go</a><!-- c -->").Select(t => (t.TokenType, t.Text));
        Assert.Equal([("tag", "<a"), ("text", " "), ("attr", "href"), ("punct", "="), ("value", "\"#x\""), ("text", " "), ("attr", "hidden"),
            ("tag", ">"), ("text", "Go"), ("tag", "</a"), ("tag", ">"), ("comment", "<!-- c -->")], tokens);
    }

    /// <summary>
    /// Lossless as well for CSS: media queries, semicolons inside quoted URLs, an unclosed block,
    /// an unterminated comment and empty input all join back to the input.
    /// </summary>
    [Theory]
    [InlineData("/* ── Page CSS ── */\nbody { margin: 0; color: red }\n@media (max-width: 600px) { .a:hover { background: url(\"x;y.png\") } }\n/* note */")]
    [InlineData("a { color: red")]
    [InlineData("/* unterminated")]
    [InlineData("")]
    public void Css_tokens_join_back_to_the_input(string css) =>
        Assert.Equal(css, string.Concat(EvnobexLandingPageTokenizers.TokenizeCss(css).Select(t => t.Text)));

    [Fact]
    public void Css_tokens_mark_the_editor_scope_labels_selectors_properties_and_values()
    {
        // A "Section:" header comment is a scope label, while the element marker comment stays an
        // ordinary comment. Text tokens, including the spaces around the colon, are filtered out
        // before comparing.
        var css = "/* ── Section: Hero ── */\n.hero h1 { font-size : 2rem; }\n/* ═══ evnobex-element: .x ═══ */";
        var tokens = EvnobexLandingPageTokenizers.TokenizeCss(css).Where(t => t.TokenType != "text").Select(t => (t.TokenType, t.Text));
        Assert.Equal([("scope-label", "/* ── Section: Hero ── */"), ("selector", ".hero h1"), ("punct", "{"), ("property", "font-size"),
            ("punct", ":"), ("value", "2rem"), ("punct", ";"), ("punct", "}"), ("comment", "/* ═══ evnobex-element: .x ═══ */")], tokens);
    }
}
