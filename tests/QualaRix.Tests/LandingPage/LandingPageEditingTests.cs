using AngleSharp.Dom;
using Bunit;
using Evnobex.Components.Common;
using Evnobex.Components.Tools;
using Microsoft.AspNetCore.Components.Web;

namespace QualaRix.Tests.LandingPage;

/// <summary>Building and showing a page with <see cref="EvnobexLandingPage"/>: sections, elements, history, styling, settings and images.</summary>
public class LandingPageEditingTests : LandingPageTestBase
{
    [Fact]
    public void Every_section_of_a_page_renders_its_content_and_view_mode_drops_editor_handles_and_hidden_items()
    {
        var project = ProjectOf("business-landing");
        var sections = project.Pages[0].Sections;
        sections.Add(LandingPageTemplates.CreateCustomSection(7));
        var features = sections.Single(s => s.SectionType == LandingPageSectionType.Features);
        features.SubComponents[1].IsVisible = false;
        features.SubComponents[2].IsEditorHidden = true;
        var header = sections[0];
        var cut = Editor(project);

        string Html(LandingPageSectionType type) => Section(cut, sections.Single(s => s.SectionType == type).Id).InnerHtml;
        Assert.Equal(sections.Select(s => s.Id), Shown(cut));
        Assert.Contains("<h1>Grow your business with Northwind</h1>", Html(LandingPageSectionType.Header));
        Assert.Contains("evnobex-lp-imagetext-grid layout-right", Html(LandingPageSectionType.ImageText));
        Assert.Contains("\"We cut our order handling time in half within the first month.\"", Html(LandingPageSectionType.Testimonials));
        Assert.Contains("<li>500 orders a month</li>", Html(LandingPageSectionType.Pricing));
        Assert.Contains("href=\"mailto:sales@northwind.example\"", Html(LandingPageSectionType.Contact));
        Assert.Contains($"© {DateTime.UtcNow.Year} Northwind. All rights reserved.", Html(LandingPageSectionType.Footer));
        Assert.Contains("<h2>Custom HTML</h2>", Html(LandingPageSectionType.Custom));

        Assert.Equal("Why teams choose Northwind", Section(cut, features.Id).QuerySelector("h2[data-field-key=heading]")!.TextContent);
        Assert.Equal(2, Section(cut, features.Id).QuerySelectorAll(".evnobex-lp-feature-card").Length); // the editor-hidden card never shows
        Assert.NotEmpty(Section(cut, features.Id).QuerySelectorAll(".evnobex-lp-drag-handle"));
        Assert.Equal("javascript:void(0)", Section(cut, header.Id).QuerySelector("a.evnobex-button")!.GetAttribute("href")); // links stay put while editing

        Button(cut, "View", ".evnobex-lp-toolbar").Click();
        Assert.Contains("evnobex-lp-mode-view", cut.Find(".evnobex-lp").ClassName);
        Module.VerifyInvoke("disposeInlineEditing");
        Module.VerifyInvoke("initObservationTracking");
        Assert.Single(Section(cut, features.Id).QuerySelectorAll(".evnobex-lp-feature-card"));
        Assert.Empty(cut.FindAll(".evnobex-lp-drag-handle, .evnobex-lp-section-overlay, .evnobex-lp-tree"));
        Assert.Equal("#pricing", Section(cut, header.Id).QuerySelector("a.evnobex-button")!.GetAttribute("href"));
    }

    [Fact]
    public async Task A_grid_lays_its_cells_out_with_normalised_widths_and_takes_dropped_text_button_and_image_elements()
    {
        var project = ProjectOf("recruitment");
        var roles = project.Pages[0].Sections.Single(s => s.TrackingId == "open-roles");
        var grid = roles.SubComponents.Single(c => c.SubComponentType == "Grid");
        grid.Fields.Single(f => f.Key == "column_widths").Value = "30,30";
        var cut = Editor(project);

        var gridEl = Element(cut, grid.Id);
        Assert.Contains("grid-template-columns:50fr 50fr", gridEl.GetAttribute("style"));
        Assert.Equal("true", gridEl.GetAttribute("data-grid-resize"));
        Assert.Single(gridEl.QuerySelectorAll(".evnobex-lp-grid-resize-handle"));
        var cells = gridEl.QuerySelectorAll(".evnobex-lp-grid-cell");
        Assert.Equal(["0", "1", "2", "3"], cells.Select(c => c.GetAttribute("data-cell-index")));
        Assert.Equal("Senior Backend Engineer", cells[0].QuerySelector("h3")!.TextContent);
        Assert.Equal("Apply", cells[0].QuerySelector("a.evnobex-button")!.TextContent);

        // The column resize handles report new widths; an unchanged value records nothing.
        await cut.InvokeAsync(() => cut.Instance.UpdateGridColumnWidths(grid.Id, "25,75"));
        await cut.InvokeAsync(() => cut.Instance.UpdateGridColumnWidths(grid.Id, "25,75"));
        Button(cut, "History", ".evnobex-lp-toolbar").Click();
        Assert.Equal(["Start", "Change Column Widths"], cut.FindAll(".evnobex-lp-history-item").Select(i => i.TextContent));
        Assert.Contains("grid-template-columns:25fr 75fr", Element(cut, grid.Id).GetAttribute("style"));

        // Palette drops on cell 1: text and image land in the cell, a grid is refused; undo takes the last one out.
        IElement Cell(int i) => cut.Find($"[data-grid-id='{grid.Id}'][data-cell-index='{i}']");
        foreach (var type in new[] { "Text", "Grid", "Image" })
        {
            Palette(cut, type).DragStart();
            Cell(1).Drop();
        }
        var dropped = roles.SubComponents.Where(c => c.ParentSubComponentId == grid.Id && c.CellIndex == 1).Skip(2).ToList();
        Assert.Equal(["Text", "Image"], dropped.Select(c => c.SubComponentType));
        Assert.Equal(["evnobex-lp-text-block", "evnobex-lp-image-block"], Cell(1).QuerySelectorAll("[data-subcomponent-id]").Skip(2).Select(e => e.ClassName));
        Assert.Equal(dropped[1].Id, cut.Find(".evnobex-lp-object-toolbar").GetAttribute("data-for")); // the new image is selected
        await Key(cut, "z");
        Assert.Empty(Cell(1).QuerySelectorAll(".evnobex-lp-image-block"));
        Assert.DoesNotContain(dropped[1], Reported!.Pages[0].Sections.Single(s => s.Id == roles.Id).SubComponents);

        // The JS drag path moves an element into a cell of the grid; a grid can never go into a cell.
        var heading = roles.SubComponents[0];
        await cut.InvokeAsync(() => cut.Instance.MoveSubComponentToCell(heading.Id, roles.Id, grid.Id, 3));
        await cut.InvokeAsync(() => cut.Instance.MoveSubComponentToCell(grid.Id, roles.Id, grid.Id, 0));
        Assert.Equal(heading.Id, Cell(3).QuerySelectorAll("[data-subcomponent-id]").Last().GetAttribute("data-subcomponent-id"));
        Assert.Equal((grid.Id, 3, 10), (heading.ParentSubComponentId, heading.CellIndex, heading.Order)); // after the cell's last element
        Assert.Empty(cut.FindAll($".evnobex-lp-grid-cell [data-subcomponent-id='{grid.Id}']"));
    }

    [Fact]
    public async Task Sections_reorder_delete_and_hide_through_the_history_which_the_keyboard_undoes_and_redoes()
    {
        var project = ProjectOf("minimal");
        var (header, content, footer) = (project.Pages[0].Sections[0], project.Pages[0].Sections[1], project.Pages[0].Sections[2]);
        var cut = Editor(project);

        await cut.InvokeAsync(() => cut.Instance.OnSectionReordered(footer.Id, header.Id, true));
        Assert.Equal([footer.Id, header.Id, content.Id], Shown(cut));
        Assert.Equal([footer.Id, header.Id, content.Id], Reported!.Pages[0].Sections.Select(s => s.Id));
        Assert.Equal([0, 1, 2], Reported.Pages[0].Sections.Select(s => s.Order));

        TreeRow(cut, header.Id).QuerySelector(".evnobex-lp-trash-btn")!.Click();
        Assert.Equal("Delete the section \"Header\"?", cut.Find(".evnobex-dialogue p").TextContent);
        Button(cut, "Delete", ".evnobex-dialogue").Click();
        Button(TreeRow(cut, content.Id), "Show or hide on the page").Click();
        Assert.Equal([footer.Id, content.Id], Shown(cut));
        Assert.Equal([0, 1], Reported.Pages[0].Sections.Select(s => s.Order));
        Assert.Contains("evnobex-lp-section-hidden", Section(cut, content.Id).ClassName);
        Assert.Empty(cut.FindAll(".evnobex-dialogue"));

        await Key(cut, "z");
        await Key(cut, "z");
        Assert.Equal([footer.Id, header.Id, content.Id], Shown(cut));
        Assert.DoesNotContain("evnobex-lp-section-hidden", Section(cut, content.Id).ClassName);
        await cut.InvokeAsync(() => cut.Instance.OnKeyDown("z", false, false)); // without Ctrl nothing happens
        await Key(cut, "y");
        Assert.Equal([footer.Id, content.Id], Shown(cut));
        await Key(cut, "z", shift: true);
        Assert.False(content.IsVisible);
        Button(cut, "History", ".evnobex-lp-toolbar").Click();
        Assert.Equal(["Start", "Move section Footer", "Delete section Header", "Change Visible"], cut.FindAll(".evnobex-lp-history-item").Select(i => i.TextContent));

        // Shortcuts wait while a dialog is open; restoring goes back to the start.
        Button(cut, "New Page…", ".evnobex-lp-tabs").Click();
        await Key(cut, "z");
        Assert.False(content.IsVisible);
        Button(cut, "Cancel", ".evnobex-lp-new-page").Click();
        Button(cut, "Start", ".evnobex-lp-history").Click();
        Assert.Equal([header.Id, content.Id, footer.Id], Shown(cut));
        Assert.DoesNotContain("evnobex-lp-section-hidden", Section(cut, content.Id).ClassName);
    }

    [Fact]
    public void Palette_adds_sections_and_elements_and_move_up_and_down_follow_the_order()
    {
        var cut = Editor();
        Assert.Empty(Shown(cut));
        Palette(cut, "Pricing").Click();
        Button(cut, "+ Add Section", ".evnobex-lp-toolbar").Click();
        Button(cut, "✉ Contact", ".evnobex-lp-toolbar .evnobex-lp-menu-dropdown").Click();
        var (pricing, contact) = (Reported!.Pages[0].Sections[0], Reported.Pages[0].Sections[1]);
        Assert.Equal([pricing.Id, contact.Id], Shown(cut));
        Assert.Equal([0, 1], Reported.Pages[0].Sections.Select(s => s.Order));
        Assert.Equal("Contact", TreeRow(cut, contact.Id).QuerySelector(".evnobex-lp-section-label")!.TextContent);

        Assert.Contains("disabled", Palette(cut, "Pricing Tier").ClassName); // the contact section is selected
        TreeRow(cut, pricing.Id).Click();
        Palette(cut, "Pricing Tier").Click();
        var tier = pricing.SubComponents[^1];
        Assert.Equal(("PricingTier", 3), (tier.SubComponentType, tier.Order));
        Assert.Equal(tier.Id, cut.Find(".evnobex-lp-object-toolbar").GetAttribute("data-for"));
        Assert.False(Button(cut, "Move up", ".evnobex-lp-toolbar").HasAttribute("disabled"));
        Assert.True(Button(cut, "Move down", ".evnobex-lp-toolbar").HasAttribute("disabled"));
        Button(cut, "Move up", ".evnobex-lp-object-toolbar").Click();
        Assert.Equal(tier.Id, Section(cut, pricing.Id).QuerySelectorAll(".evnobex-lp-pricing-card")[2].GetAttribute("data-subcomponent-id"));
        Assert.Equal([0, 1, 2, 3], pricing.SubComponents.Select(c => c.Order));

        TreeRow(cut, contact.Id).Click();
        Button(cut, "Move up", ".evnobex-lp-sidebar-actions").Click();
        Assert.Equal([contact.Id, pricing.Id], Shown(cut));
        Assert.True(Button(cut, "Move up", ".evnobex-lp-toolbar").HasAttribute("disabled"));
    }

    [Fact]
    public async Task Inline_edits_and_the_property_panel_change_fields_and_the_alignment_group_sets_the_choice()
    {
        var project = ProjectOf("minimal");
        var header = project.Pages[0].Sections[0];
        var heading = header.SubComponents[0];
        var cut = Editor(project);

        await cut.InvokeAsync(() => cut.Instance.OnInlineTextChanged(header.Id, "content", "<h1>New<div class=\"evnobex-lp-drag-handle\" title=\"x\">::</div> title</h1>", heading.Id));
        Assert.Equal("New title", Element(cut, heading.Id).QuerySelector("h1")!.TextContent);
        Assert.Equal("<h1>New title</h1>", Value(Reported!.Pages[0].Sections[0].SubComponents[0], "content"));
        await cut.InvokeAsync(() => cut.Instance.OnFieldSelected(header.Id, "content", heading.Id));
        Assert.Equal(heading.Id, cut.Find(".evnobex-lp-object-toolbar").GetAttribute("data-for"));
        Assert.Equal("Heading", cut.Find(".evnobex-lp-props .evnobex-lp-detail-header span").TextContent);

        OpenGroup(cut, "Content");
        var buttons = cut.FindAll("[data-field=alignment] .evnobex-lp-align-group button");
        Assert.Equal(["bi-text-left", "bi-text-center", "bi-text-right"], buttons.Select(b => b.QuerySelector("i")!.ClassList.Last()));
        Assert.Contains("evnobex-button-filled", buttons[1].ClassName); // Center is the current choice
        buttons[2].Click();
        Assert.StartsWith("text-align:right", Element(cut, heading.Id).GetAttribute("style"));
        Assert.Contains("evnobex-button-filled", cut.FindAll("[data-field=alignment] .evnobex-lp-align-group button")[2].ClassName);

        // A rich-text field edited as plain text keeps its tag.
        cut.Find("[data-field=content] textarea").Input("Welcome");
        Assert.Equal("<h1>Welcome</h1>", Value(Reported.Pages[0].Sections[0].SubComponents[0], "content"));
        Assert.Equal("Welcome", Element(cut, heading.Id).QuerySelector("h1")!.TextContent);
    }

    [Fact]
    public async Task Css_of_elements_goes_into_the_page_css_undoably_and_the_editors_highlight_their_scope()
    {
        var project = ProjectOf("minimal");
        var header = project.Pages[0].Sections[0];
        header.CustomCss = ".hero { padding: 0; }";
        var cut = Editor(project);
        var sel = $"[data-subcomponent-id=\"{project.Pages[0].Sections[1].SubComponents[0].Id}\"]";

        await cut.InvokeAsync(() => cut.Instance.ApplyElementCssProperty(sel, "width", "50%"));
        await cut.InvokeAsync(() => cut.Instance.ApplyElementCssProperty(sel, "width", "60%"));
        await cut.InvokeAsync(() => cut.Instance.ApplyElementCssProperty(sel, "color", "red"));
        Assert.Equal($"{sel} {{\nwidth: 60%;\n  color: red;\n}}", Reported!.Pages[0].GlobalCss);
        Assert.Contains($".evnobex-lp-page-content {{ {sel} {{", cut.FindAll("style")[1].TextContent);
        await Key(cut, "z");
        Assert.Equal($"{sel} {{\nwidth: 60%;\n}}", Reported.Pages[0].GlobalCss);

        // The page CSS editor shows page and section CSS under marker comments, page lit and section dimmed while
        // nothing is selected; typing saves after a pause and splits the text back.
        Button(cut, "CSS", ".evnobex-lp-panel-tabs").Click();
        var text = cut.Find(".evnobex-lp-css-textarea").GetAttribute("value")!;
        Assert.StartsWith("/* ── Page CSS", text);
        Assert.Equal(["evnobex-lp-tok-selector", "evnobex-lp-tok-selector evnobex-lp-tok-dimmed"],
            cut.FindAll(".evnobex-lp-highlight-pre .evnobex-lp-tok-selector").Select(s => s.ClassName));
        cut.Find(".evnobex-lp-css-textarea").Input(text.Replace(".hero { padding: 0; }", ".hero { padding: 8px; }"));
        cut.WaitForAssertion(() => Assert.Equal(".hero { padding: 8px; }", Reported.Pages[0].Sections[0].CustomCss), Saved);
        Assert.Contains(".hero { padding: 8px; }", Section(cut, header.Id).QuerySelector("style")!.TextContent);

        // A page background image: the chosen CSS values reach the preview style.
        PageSettings(cut, "Background");
        Toggle(cut, "Page background");
        Button(cut, "Image", ".evnobex-lp-page-settings").Click();
        Field(cut, "Image URL").QuerySelector("input")!.Input("bg.png");
        await Choose(cut, Field(cut, "Size"), "contain");
        await Choose(cut, Field(cut, "Repeat"), "repeat-x");
        Assert.Equal("background-image:url('bg.png');background-size:contain;background-position:center;background-repeat:repeat-x;background-attachment:scroll;",
            cut.Find(".evnobex-lp-page-content").GetAttribute("style"));

        // A block still missing its closing brace, as while typing, runs to the end of the page CSS.
        project.Pages[0].GlobalCss = $"{sel} {{ color: red;";
        var typing = Editor(project);
        await typing.InvokeAsync(() => typing.Instance.ApplyElementCssProperty(sel, "width", "50%"));
        Assert.Equal($"{sel} {{\ncolor: red;\n  width: 50%;\n}}", Reported!.Pages[0].GlobalCss);
    }

    [Fact]
    public async Task Page_settings_keep_the_last_page_a_page_clamp_popup_sizes_and_link_menus_to_anchors_and_pages()
    {
        var project = ProjectOf("business-landing");
        project.BaseUrl = "/site/";
        var popup = Template("gdpr-popup").Document!;
        project.Pages.Add(popup);
        project.Pages.Add(new LandingPageDocument { Metadata = { Title = "About", Slug = "about" } });
        var doc = project.Pages[0];
        var pricing = doc.Sections.Single(s => s.SectionType == LandingPageSectionType.Pricing);
        var testimonials = doc.Sections.Single(s => s.SectionType == LandingPageSectionType.Testimonials);
        testimonials.Label = "Pricing";
        var cut = Editor(project);

        PageSettings(cut, "General");
        Field(cut, "Page behaviour").QuerySelector("select")!.Change("Popup");
        Assert.Equal(LandingPageBehavior.Popup, doc.Behavior); // another page remains
        Field(cut, "Size unit").QuerySelector("select")!.Change("%");
        Assert.Equal((100.0, 100.0), (doc.PopupWidth, doc.PopupHeight));
        Assert.Equal("100%", Field(cut, "Width").QuerySelector(".evnobex-lp-slider-value")!.TextContent);
        Field(cut, "Page behaviour").QuerySelector("select")!.Change("Page");

        // Menu items: an anchor picked in the preview gets a new tracking id; pages link by slug, popups open in place.
        OpenGroup(cut, "Menu");
        Field(cut, "Layout").QuerySelector("select")!.Change("Top menu");
        Button(cut, "+ Add item").Click();
        Button(cut, "+ Add item").Click();
        var (anchor, page) = (doc.Menu.Items[0], doc.Menu.Items[1]);
        await cut.InvokeAsync(() => cut.Instance.OnMenuAnchorPicked(anchor.Id, testimonials.Id, "", ""));
        IElement Link(int i) => cut.FindAll("nav.evnobex-lp-menu-top .evnobex-lp-menu-item a")[i];
        Assert.Equal(("pricing-2", testimonials.Id), (anchor.LinkTarget, anchor.LinkedComponentId));
        Assert.Equal(("#pricing-2", "pricing-2"), (Link(0).GetAttribute("href"), Section(cut, testimonials.Id).Id));
        IElement PageItem() => cut.FindAll(".evnobex-lp-menu-item-editor")[1];
        PageItem().QuerySelector("select")!.Change("Page");
        PageItem().QuerySelectorAll("select")[1].Change("about");
        Assert.Equal("/site/about.html", Link(1).GetAttribute("href"));
        PageItem().QuerySelectorAll("select")[1].Change("cookie-consent");
        Assert.Equal("javascript:void(0)", Link(1).GetAttribute("href"));
        Link(1).Click();
        Assert.Equal(popup.Metadata.Title, cut.Find(".evnobex-lp-popup-preview .evnobex-lp-popup-header span").TextContent);
        Button(cut, "Close", ".evnobex-lp-popup-preview").Click();
        Assert.Empty(cut.FindAll(".evnobex-lp-popup-preview"));
        Assert.Equal("Item 2", Link(1).TextContent.Trim());
        Assert.Equal("pricing", pricing.TrackingId);

        // The About page borrows this menu, and its own entry is the highlighted one.
        PageItem().QuerySelectorAll("select")[1].Change("about");
        cut.FindAll(".evnobex-lp-tab")[2].Click();
        PageSettings(cut, "Menu");
        var source = Field(cut, "Menu").QuerySelector("select")!;
        Assert.Equal(["Configure on this page", "Inherit from: (untitled page)"], source.QuerySelectorAll("option").Select(o => o.TextContent));
        source.Change("Inherit from: (untitled page)");
        Assert.Equal(["", "active"], cut.FindAll("nav.evnobex-lp-menu-top .evnobex-lp-menu-item").Select(li => li.ClassName!.Replace("evnobex-lp-menu-item", "").Trim()));
        Assert.Equal(doc.Id, project.Pages[2].Menu.MenuSourcePageId);
    }

    [Fact]
    public void A_javascript_button_link_adds_a_function_stub_to_the_top_script_and_renames_it_with_the_link()
    {
        var project = ProjectOf("minimal");
        var header = project.Pages[0].Sections[0];
        var button = header.SubComponents.Single(c => c.SubComponentType == "Button");
        var cut = Editor(project);
        SelectInTree(cut, header, button);
        OpenGroup(cut, "Link");

        Field(cut, "Link Type").QuerySelector("select")!.Change("JavaScript");
        Assert.Equal("", Field(cut, "URL").QuerySelector("input")!.GetAttribute("value"));
        Field(cut, "URL").QuerySelector("input")!.Change("openSignup(event)");
        var top = project.Pages[0].Scripts!.TopJs!;
        Assert.StartsWith(LandingPageScriptConfig.BuildDefaultTopJs().TrimEnd(), top);
        Assert.Contains("\n\nfunction openSignup(event) {", top);
        Assert.Equal("Added function stub 'openSignup' to Top JS", cut.Find(".evnobex-lp-toast").TextContent);

        // The stub is filled in the JavaScript editor; renaming the link renames the function and keeps its body.
        PageSettings(cut, "Custom JavaScript");
        Button(cut, "Open JavaScript editor…").Click();
        cut.FindAll(".evnobex-lp-js-editor textarea")[0].Input(top.Replace("console.log", "window.open('/signup'); console.log"));
        Button(cut, "Close", ".evnobex-lp-js-editor").Click();
        Button(cut, "Selection", ".evnobex-lp-props-tabs").Click();
        Field(cut, "URL").QuerySelector("input")!.Change("startSignup");
        top = project.Pages[0].Scripts!.TopJs!;
        Assert.Contains("function startSignup(event) {\n    // Auto-generated stub for button JavaScript link.\n    window.open('/signup');", top);
        Assert.DoesNotContain("function openSignup", top);

        Button(cut, "View", ".evnobex-lp-toolbar").Click();
        Assert.Equal("javascript:startSignup", Element(cut, button.Id).QuerySelector("a.evnobex-button")!.GetAttribute("href"));
    }

    [Fact]
    public async Task Saving_from_the_image_editor_embeds_the_image_and_its_source_undoably_and_refuses_sources_over_25_mib()
    {
        var project = ProjectOf("business-landing");
        var section = project.Pages[0].Sections.Single(s => s.SectionType == LandingPageSectionType.ImageText);
        var image = section.SubComponents[0];
        var oldSrc = Value(image, "src");
        var cut = Editor(project);
        SelectInTree(cut, section, image);
        OpenGroup(cut, "Content");

        var imageEditorModule = JSInterop.SetupModule("./_content/QualaRix/js/evnobexImageEditor.js");
        imageEditorModule.Setup<int[]>("uploadImageFromBase64", _ => true).SetResult([640, 360]);
        Button(cut, "Edit image…", "[data-field=src]").Click();
        Assert.Single(cut.FindAll(".evnobex-lp-image-editor-popup"));
        // The field's picture (an SVG data URL) opens in the editor in place of its New dialog.
        var editor = cut.FindComponent<EvnobexImageEditor>();
        var preload = (string)imageEditorModule.VerifyInvoke("uploadImageFromBase64").Arguments[1]!;
        Assert.StartsWith("<svg", System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(preload["data:image/svg+xml;base64,".Length..])));
        Assert.Empty(editor.FindAll("[data-dialog=new]"));

        await editor.InvokeAsync(() => editor.Instance.OnHostSave.InvokeAsync(new ImageEditorHostSaveResult([1, 2, 3], [4, 5], "image/png", 640, 360, "hero.bpti", "f1")));
        var img = Element(cut, image.Id).QuerySelector("img")!;
        Assert.Equal(("data:image/png;base64,BAU=", "width:640px;height:360px;object-fit:cover;"), (img.GetAttribute("src"), img.GetAttribute("style")));
        Assert.Equal([1, 2, 3], image.ImageSettings!["src"].BptiSource);
        Assert.Empty(cut.FindAll(".evnobex-lp-image-editor-popup"));
        Button(cut, "History", ".evnobex-lp-toolbar").Click();
        Assert.Equal("Edit image", cut.FindAll(".evnobex-lp-history-item")[^1].TextContent);

        await Key(cut, "z");
        Assert.Equal(oldSrc, Element(cut, image.Id).QuerySelector("img")!.GetAttribute("src"));
        Assert.Null(image.ImageSettings["src"].BptiSource);

        Button(cut, "Edit image…", "[data-field=src]").Click();
        editor = cut.FindComponent<EvnobexImageEditor>();
        await editor.InvokeAsync(() => editor.Instance.OnHostSave.InvokeAsync(new ImageEditorHostSaveResult(new byte[25 * 1024 * 1024 + 1], [4], "image/png", 1, 1, null, "f2")));
        Assert.Equal(oldSrc, Value(image, "src"));
        Assert.Contains("over the 25 MB limit", (string)Module.Invocations["showAlert"][^1].Arguments[0]!);
        Assert.Single(cut.FindAll(".evnobex-lp-image-editor-popup"));
    }

    [Fact]
    public void Carousel_slides_show_linked_pages_and_the_playback_controls_step_through_them()
    {
        var pages = Template("presentation").Pages;
        var carousel = pages[0].Sections.Single(s => s.SectionType == LandingPageSectionType.Carousel);
        // A slide without a linked page shows its image; an effect that is no EvnobexEffect leaves the image plain.
        var slide = carousel.SubComponents[0];
        slide.Fields.Single(f => f.Key == "linked_page_slug").Value = "";
        slide.ImageSettings = new() { ["imageUrl"] = new LandingPageImageSettings { Effect = "grayscale" } };
        var cut = Editor(new LandingPageProject { Pages = pages }, p => p.Add(c => c.Mode, LandingPageMode.View));

        Assert.Equal(["Our solution", "Next steps"], Section(cut, carousel.Id).QuerySelectorAll(".evnobex-lp-carousel-linked-page h2").Select(h => h.TextContent));
        Assert.StartsWith("data:image/svg+xml,", Element(cut, slide.Id).GetAttribute("src"));
        string Counter() => cut.Find(".evnobex-lp-carousel-playback-counter").TextContent;
        Assert.Equal("1 / 3", Counter());
        cut.FindAll(".evnobex-lp-carousel-playback-btn")[1].Click(); // previous wraps around
        Assert.Equal("3 / 3", Counter());
        cut.Find(".evnobex-lp-carousel-wrap").KeyDown(new KeyboardEventArgs { Key = "Home" });
        cut.Find(".evnobex-lp-carousel-wrap").Wheel(new WheelEventArgs { DeltaY = 120 });
        cut.Find(".evnobex-lp-carousel-wrap").Wheel(new WheelEventArgs { DeltaY = 120 }); // within 350 ms: ignored
        Assert.Equal("2 / 3", Counter());
    }

    [Fact]
    public async Task The_mobile_edit_sheet_edits_the_selected_element_and_the_toolbar_opens_one_sheet_at_a_time()
    {
        var project = ProjectOf("minimal");
        var header = project.Pages[0].Sections[0];
        var heading = header.SubComponents[0];
        var cut = Editor(project, device: EvnobexDeviceClass.Mobile);
        IElement Sheet(string title) => cut.Find($".evnobex-sp-overlay[aria-label='{title}']");

        Assert.Equal("Tap an element in the preview to edit.", Sheet("Edit").QuerySelector(".evnobex-lp-editor-hint")!.TextContent);
        await cut.InvokeAsync(() => cut.Instance.OnFieldSelected(header.Id, "content", heading.Id));
        Button(cut, "Edit", ".evnobex-lp-mobile-toolbar").Click();
        Assert.Contains("evnobex-sp-open", Sheet("Edit").ClassName);
        Assert.Equal(("Heading", "Text"), (Sheet("Edit").QuerySelector(".evnobex-lp-detail-header span")!.TextContent, Sheet("Edit").QuerySelector(".evnobex-lp-props-type")!.TextContent));
        var rows = Sheet("Edit").QuerySelectorAll(".evnobex-lp-field");
        Assert.Equal(["Tracking ID", "Content", "Alignment"], rows.Take(3).Select(r => r.QuerySelector("label")!.TextContent));
        rows[1].QuerySelector("input")!.Input("<h1>Hello phone</h1>");
        Assert.Equal("Hello phone", Element(cut, heading.Id).QuerySelector("h1")!.TextContent);
        Sheet("Edit").QuerySelector("input[type=range]")!.Input("7");
        Assert.Equal("7", Value(Reported!.Pages[0].Sections[0].SubComponents[0], "shadow_x"));

        Button(cut, "Add Section", ".evnobex-lp-mobile-toolbar").Click();
        Button(cut, "Save", ".evnobex-lp-mobile-toolbar").Click();
        Assert.Equal(["Save"], cut.FindAll(".evnobex-sp-open").Select(s => s.GetAttribute("aria-label")));
        Button(cut, "Preview", ".evnobex-lp-mobile-toolbar").Click(); // preview closes the sheets
        Assert.Empty(cut.FindAll(".evnobex-sp-open"));
        Assert.Contains("active", Button(cut, "Preview", ".evnobex-lp-mobile-toolbar").ClassName);
        Assert.Contains("evnobex-lp-mobile-preview", cut.Find(".evnobex-lp").ClassName);
    }
}
