using Bunit;
using Evnobex.Components.Common;
using Evnobex.Components.Controls;
using Evnobex.Components.Tools;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace QualaRix.Tests.LandingPage;

/// <summary>Building and showing a page with <see cref="EvnobexLandingPage"/>: sections, elements, history, styling, settings and images.</summary>
public class LandingPageEditingTests : LandingPageTestBase
{
    [Fact]
    public async Task Every_section_of_a_page_renders_its_content_and_view_mode_drops_editor_handles_and_hidden_items()
    {
        var project = ProjectOf("business-landing");
        var sections = project.Pages[0].Sections;
        sections.Add(LandingPageTemplates.CreateCustomSection(7));
        var cards = sections.Single(s => s.SectionType == LandingPageSectionType.Features).SubComponents;
        cards[1].IsVisible = false;
        cards[2].IsEditorHidden = true;
        var cut = Editor(project);

        var edit = new Dictionary<LandingPageSectionType, string>();
        foreach (var section in sections)
            edit[section.SectionType] = (await Fragment(cut, "RenderSection", section)).Markup;
        Assert.Contains("<h1>Grow your business with Northwind</h1>", edit[LandingPageSectionType.Header]);
        Assert.Contains("evnobex-lp-imagetext-grid layout-right", edit[LandingPageSectionType.ImageText]);
        Assert.Contains("\"We cut our order handling time in half within the first month.\"", edit[LandingPageSectionType.Testimonials]);
        Assert.Contains("<li>500 orders a month</li>", edit[LandingPageSectionType.Pricing]);
        Assert.Contains("href=\"mailto:sales@northwind.example\"", edit[LandingPageSectionType.Contact]);
        Assert.Contains($"© {DateTime.UtcNow.Year} Northwind. All rights reserved.", edit[LandingPageSectionType.Footer]);
        Assert.Contains("<h2>Custom HTML</h2>", edit[LandingPageSectionType.Custom]);

        var features = await Fragment(cut, "RenderSection", sections[1]);
        Assert.Equal("Why teams choose Northwind", features.Find("h2[data-field-key=heading]").TextContent);
        Assert.Equal(2, features.FindAll(".evnobex-lp-feature-card").Count); // the editor-hidden card never shows
        Assert.NotEmpty(features.FindAll(".evnobex-lp-drag-handle"));
        var header = await Fragment(cut, "RenderSection", sections[0]);
        Assert.Equal("javascript:void(0)", header.Find("a.evnobex-button").GetAttribute("href")); // links stay put while editing

        await Call(cut, "SetMode", LandingPageMode.View);
        Assert.Equal(LandingPageMode.View, cut.Instance.Mode);
        Module.VerifyInvoke("disposeInlineEditing");
        Module.VerifyInvoke("initObservationTracking");
        features = await Fragment(cut, "RenderSection", sections[1]);
        Assert.Single(features.FindAll(".evnobex-lp-feature-card"));
        Assert.Empty(features.FindAll(".evnobex-lp-drag-handle"));
        Assert.Equal("#pricing", (await Fragment(cut, "RenderSection", sections[0])).Find("a.evnobex-button").GetAttribute("href"));
    }

    [Fact]
    public async Task A_grid_lays_its_cells_out_with_normalised_widths_and_takes_dropped_text_button_and_image_elements()
    {
        var cut = Editor(ProjectOf("recruitment"));
        var roles = Doc(cut).Sections.Single(s => s.TrackingId == "open-roles");
        var grid = roles.SubComponents.Single(c => c.SubComponentType == "Grid");
        grid.Fields.Single(f => f.Key == "column_widths").Value = "30,30";

        var html = await Fragment(cut, "RenderSection", roles);
        var gridEl = html.Find($"[data-subcomponent-id='{grid.Id}']");
        Assert.Contains("grid-template-columns:50fr 50fr", gridEl.GetAttribute("style"));
        Assert.Equal("true", gridEl.GetAttribute("data-grid-resize"));
        Assert.Single(gridEl.QuerySelectorAll(".evnobex-lp-grid-resize-handle"));
        var cells = gridEl.QuerySelectorAll(".evnobex-lp-grid-cell");
        Assert.Equal(["0", "1", "2", "3"], cells.Select(c => c.GetAttribute("data-cell-index")));
        Assert.Equal("Senior Backend Engineer", cells[0].QuerySelector("h3")!.TextContent);
        Assert.Equal("Apply", cells[0].QuerySelector("a.evnobex-button")!.TextContent);

        // The column resize handles report new widths; an unchanged value records nothing.
        await Call(cut, "UpdateGridColumnWidths", grid.Id, "25,75");
        await Call(cut, "UpdateGridColumnWidths", grid.Id, "25,75");
        Assert.Equal(["Change Column Widths"], History(cut).History.Select(c => c.Description));
        Assert.Contains("grid-template-columns:25fr 75fr", (await Fragment(cut, "RenderSection", roles)).Find($"[data-subcomponent-id='{grid.Id}']").GetAttribute("style"));

        // Palette drops on cell 1: text and image land in the cell, a grid is refused; undo takes the last one out.
        foreach (var type in new[] { LandingPageComponentType.Text, LandingPageComponentType.Grid, LandingPageComponentType.Image })
        {
            Set(cut, "_paletteDragType", "element");
            Set(cut, "_paletteDragComponentType", type);
            await Call(cut, "OnPaletteDropOnGridCell", roles, grid.Id, 1);
        }
        var dropped = roles.SubComponents.Where(c => c.ParentSubComponentId == grid.Id && c.CellIndex == 1).Skip(2).ToList();
        Assert.Equal(["Text", "Image"], dropped.Select(c => c.SubComponentType));
        Assert.Equal(dropped[1].Id, Get<string>(cut, "_selectedComponentId"));
        await Call(cut, "OnKeyDown", "z", true, false);
        Assert.DoesNotContain(dropped[1], roles.SubComponents);
        Assert.Equal(roles.SubComponents.Count, Reported!.Pages[0].Sections.Single(s => s.Id == roles.Id).SubComponents.Count);

        // The JS drag path moves an element into a cell of the grid; a grid can never go into a cell.
        var heading = roles.SubComponents[0];
        await Call(cut, "MoveSubComponentToCell", heading.Id, roles.Id, grid.Id, 3);
        await Call(cut, "MoveSubComponentToCell", grid.Id, roles.Id, grid.Id, 0);
        Assert.Equal((grid.Id, 3, 10), (heading.ParentSubComponentId, heading.CellIndex, heading.Order)); // after the cell's last element
        Assert.Null(grid.ParentSubComponentId);
    }

    [Fact]
    public async Task Sections_reorder_delete_and_hide_through_the_history_which_the_keyboard_undoes_and_redoes()
    {
        var cut = Editor(ProjectOf("minimal"));
        var doc = Doc(cut);
        var (header, content, footer) = (doc.Sections[0], doc.Sections[1], doc.Sections[2]);

        await Call(cut, "OnSectionReordered", footer.Id, header.Id, true);
        Assert.Equal([footer, header, content], doc.Sections);
        Assert.Equal([0, 1, 2], doc.Sections.Select(s => s.Order));
        Assert.Equal([footer.Id, header.Id, content.Id], Reported!.Pages[0].Sections.Select(s => s.Id));

        await Call(cut, "ConfirmDeleteSection", header);
        Assert.True(Get<bool>(cut, "_showSectionDeleteDialogue"));
        await Call(cut, "OnSectionDeleteDialogueClosed", new EvnobexDialogueResult { Reason = EvnobexDialogueCloseReason.Yes });
        await Call(cut, "ToggleSectionVisibility", content);
        Assert.Equal([footer, content], doc.Sections);
        Assert.Equal([0, 1], doc.Sections.Select(s => s.Order));
        Assert.False(content.IsVisible);

        await Call(cut, "OnKeyDown", "z", true, false);
        await Call(cut, "OnKeyDown", "z", true, false);
        Assert.Equal([footer, header, content], doc.Sections);
        Assert.True(content.IsVisible);
        await Call(cut, "OnKeyDown", "z", false, false); // without Ctrl nothing happens
        await Call(cut, "OnKeyDown", "y", true, false);
        Assert.Equal([footer, content], doc.Sections);
        await Call(cut, "OnKeyDown", "z", true, true);
        Assert.False(content.IsVisible);
        Assert.Equal(["Move section Footer", "Delete section Header", "Change Visible"], History(cut).History.Select(c => c.Description));

        // Shortcuts wait while a dialog is open; restoring goes back to the start.
        await Call(cut, "OpenNewPagePopup");
        await Call(cut, "OnKeyDown", "z", true, false);
        Assert.False(content.IsVisible);
        Set(cut, "_showNewPagePopup", false);
        await Call(cut, "OnRestoreClick");
        Assert.Equal([header, content, footer], doc.Sections);
        Assert.True(content.IsVisible);
    }

    [Fact]
    public async Task Palette_adds_sections_and_elements_and_move_up_and_down_follow_the_order()
    {
        var cut = Editor();
        Assert.Empty(Doc(cut).Sections);
        await Call(cut, "AddSectionFromPalette", LandingPageComponentType.Pricing);
        await Call(cut, "AddSection", LandingPageSectionType.Contact);
        var (pricing, contact) = (Doc(cut).Sections[0], Doc(cut).Sections[1]);
        Assert.Equal([0, 1], Doc(cut).Sections.Select(s => s.Order));
        Assert.Equal("Contact", contact.Label);

        await Call(cut, "SelectComponent", pricing.Id);
        await Call(cut, "AddSubComponentFromPalette", LandingPageComponentType.PricingTier);
        var tier = pricing.SubComponents[^1];
        Assert.Equal(("PricingTier", 3, tier.Id), (tier.SubComponentType, tier.Order, Get<string>(cut, "_selectedComponentId")));
        Assert.True((bool)(await Call(cut, "CanMoveSelectedUp"))!);
        Assert.False((bool)(await Call(cut, "CanMoveSelectedDown"))!);
        await Call(cut, "MoveSelectedUp");
        Assert.Equal(tier, pricing.SubComponents[2]);
        Assert.Equal([0, 1, 2, 3], pricing.SubComponents.Select(c => c.Order));

        await Call(cut, "SelectComponent", contact.Id);
        await Call(cut, "MoveSelectedUp");
        Assert.Equal([contact, pricing], Doc(cut).Sections);
        Assert.False((bool)(await Call(cut, "CanMoveSelectedUp"))!);
    }

    [Fact]
    public async Task Inline_edits_and_the_property_panel_change_fields_and_the_alignment_group_sets_the_choice()
    {
        var cut = Editor(ProjectOf("minimal"));
        var header = Doc(cut).Sections[0];
        var heading = header.SubComponents[0];

        await Call(cut, "OnInlineTextChanged", header.Id, "content", "<h1>New<div class=\"evnobex-lp-drag-handle\" title=\"x\">::</div> title</h1>", heading.Id);
        Assert.Equal("<h1>New title</h1>", Value(heading, "content"));
        await Call(cut, "OnFieldSelected", header.Id, "content", heading.Id);
        Assert.Equal((header.Id, heading.Id), (Get<string>(cut, "_selectedSectionId"), Get<string>(cut, "_selectedComponentId")));

        var alignment = heading.Fields.Single(f => f.Key == "alignment");
        var editor = await Fragment(cut, "RenderFieldEditor", alignment, heading.Id);
        var buttons = editor.FindAll(".evnobex-lp-align-group button");
        Assert.Equal(["bi-text-left", "bi-text-center", "bi-text-right"], buttons.Select(b => b.QuerySelector("i")!.ClassList.Last()));
        Assert.Contains("evnobex-button-filled", buttons[1].ClassName); // Center is the current choice
        await buttons[2].ClickAsync(new MouseEventArgs());
        Assert.Equal("Right", alignment.Value);

        // A rich-text field edited as plain text keeps its tag.
        var content = heading.Fields.Single(f => f.Key == "content");
        var textArea = (await Fragment(cut, "RenderFieldEditor", content, heading.Id)).FindComponent<EvnobexTextArea>();
        await textArea.InvokeAsync(() => textArea.Instance.ValueChanged.InvokeAsync("Welcome"));
        Assert.Equal("<h1>Welcome</h1>", content.Value);
        Assert.Equal("<h1>Welcome</h1>", Value(Reported!.Pages[0].Sections[0].SubComponents[0], "content"));
    }

    [Fact]
    public async Task Css_of_elements_goes_into_the_page_css_undoably_and_the_editors_highlight_their_scope()
    {
        var cut = Editor(ProjectOf("minimal"));
        var doc = Doc(cut);
        var sel = $"[data-subcomponent-id=\"{doc.Sections[1].SubComponents[0].Id}\"]";

        await Call(cut, "ApplyElementCssProperty", sel, "width", "50%");
        await Call(cut, "ApplyElementCssProperty", sel, "width", "60%");
        await Call(cut, "ApplyElementCssProperty", sel, "color", "red");
        Assert.Equal($"{sel} {{\nwidth: 60%;\n  color: red;\n}}", doc.GlobalCss);
        await Call(cut, "OnKeyDown", "z", true, false);
        Assert.Equal($"{sel} {{\nwidth: 60%;\n}}", doc.GlobalCss);

        // The page CSS editor shows page and section CSS under marker comments, and saving it splits them back.
        doc.Sections[0].CustomCss = ".hero { padding: 0; }";
        await Call(cut, "OnSidebarCssClick");
        var text = Get<string>(cut, "_cssEditorContent");
        Assert.StartsWith("/* ── Page CSS", text);
        Set(cut, "_cssEditorContent", text.Replace(".hero { padding: 0; }", ".hero { padding: 8px; }"));
        await Call(cut, "SaveCssEditorContent");
        Assert.Equal(".hero { padding: 8px; }", doc.Sections[0].CustomCss);

        // With nothing selected the page block is lit and the section block dimmed; selecting the section turns that round.
        string[] Selectors(IRenderedComponent<IComponent> tokens) => [.. tokens.FindAll(".evnobex-lp-tok-selector").Select(s => s.ClassName!)];
        var text2 = Get<string>(cut, "_cssEditorContent");
        Assert.Equal(["evnobex-lp-tok-selector", "evnobex-lp-tok-selector evnobex-lp-tok-dimmed"], Selectors(await Fragment(cut, "RenderCssTokens", text2)));
        Set(cut, "_selectedSection", doc.Sections[0]);
        Assert.Equal(["evnobex-lp-tok-selector evnobex-lp-tok-dimmed", "evnobex-lp-tok-selector"], Selectors(await Fragment(cut, "RenderCssTokens", text2)));

        // A page background image: the chosen CSS values reach the preview style.
        doc.Background = new LandingPageBackgroundConfig { Enabled = true, Mode = LandingPageBackgroundMode.Image, ImageUrl = "bg.png", BackgroundSize = "contain", BackgroundRepeat = "repeat-x" };
        Assert.Equal("background-image:url('bg.png');background-size:contain;background-position:center;background-repeat:repeat-x;background-attachment:scroll;",
            await Call(cut, "GetPreviewBackgroundStyle"));
    }

    [Fact]
    public async Task Page_settings_keep_the_last_page_a_page_clamp_popup_sizes_and_link_menus_to_anchors_and_pages()
    {
        var project = ProjectOf("business-landing");
        project.BaseUrl = "/site/";
        var popup = LandingPageTemplates.GetAll().Single(t => t.Id == "gdpr-popup").Document!;
        project.Pages.Add(popup);
        project.Pages.Add(new LandingPageDocument { Metadata = { Title = "About", Slug = "about" } });
        var cut = Editor(project);
        var doc = Doc(cut);

        await Call(cut, "OnPageBehaviorChanged", "Popup");
        Assert.Equal(LandingPageBehavior.Popup, doc.Behavior); // another page remains
        await Call(cut, "OnPageBehaviorChanged", "Page");
        await Call(cut, "OnPopupSizeUnitChanged", "%");
        Assert.Equal((100.0, 100.0), (doc.PopupWidth, doc.PopupHeight));

        // Menu items: an anchor picked in the preview gets a new tracking id; pages link by slug, popups open in place.
        await Call(cut, "OnPageLayoutChanged", "Top menu");
        await Call(cut, "AddMenuItem");
        await Call(cut, "AddMenuItem");
        var (anchor, page) = (doc.Menu.Items[0], doc.Menu.Items[1]);
        var pricing = doc.Sections.Single(s => s.SectionType == LandingPageSectionType.Pricing);
        var testimonials = doc.Sections.Single(s => s.SectionType == LandingPageSectionType.Testimonials);
        testimonials.Label = "Pricing";
        await Call(cut, "OnMenuAnchorPicked", anchor.Id, testimonials.Id, "", "");
        Assert.Equal(("pricing-2", testimonials.Id, "pricing-2"), (anchor.LinkTarget, anchor.LinkedComponentId, testimonials.TrackingId));
        Assert.Equal("#pricing-2", await Call(cut, "ResolveMenuItemHref", anchor));
        await Call(cut, "OnMenuItemLinkTypeChanged", page, "Page");
        await Call(cut, "OnMenuItemLinkTargetChanged", page, "about");
        Assert.Equal("/site/about.html", await Call(cut, "ResolveMenuItemHref", page));
        await Call(cut, "OnMenuItemLinkTargetChanged", page, "cookie-consent");
        Assert.Equal("javascript:void(0)", await Call(cut, "ResolveMenuItemHref", page));
        await Call(cut, "OnMenuItemClicked", page);
        Assert.Same(popup, Get<LandingPageDocument>(cut, "_popupPreviewDoc"));
        Assert.Equal("Item 2", page.Label);
        Assert.Equal("pricing", pricing.TrackingId);

        // The About page borrows this menu.
        var aboutTab = Get<List<LandingPageTab>>(cut, "_tabs")[2];
        await Call(cut, "SwitchTab", aboutTab.Id);
        Assert.Equal(["Configure on this page", "Inherit from: (untitled page)"], (List<string>)(await Call(cut, "MenuSourceOptions"))!);
        await Call(cut, "OnMenuSourceChanged", "Inherit from: (untitled page)");
        Assert.Equal(LandingPageLayout.TopMenu, ((LandingPageMenuConfig)(await Call(cut, "EffectiveMenu"))!).Layout);
        Assert.True((bool)(await Call(cut, "IsMenuItemActive", new LandingPageMenuItem { LinkType = MenuLinkType.Page, LinkTarget = "about" }))!);
    }

    [Fact]
    public async Task A_javascript_button_link_adds_a_function_stub_to_the_top_script_and_renames_it_with_the_link()
    {
        var cut = Editor(ProjectOf("minimal"));
        var header = Doc(cut).Sections[0];
        var button = header.SubComponents.Single(c => c.SubComponentType == "Button");
        await Call(cut, "SelectComponent", button.Id);

        await Call(cut, "OnButtonLinkTypeChanged", "JavaScript");
        Assert.Equal("", Value(button, "link_url"));
        await Call(cut, "OnButtonLinkTargetChanged", "openSignup(event)");
        var top = Doc(cut).Scripts!.TopJs!;
        Assert.StartsWith(LandingPageScriptConfig.BuildDefaultTopJs().TrimEnd(), top);
        Assert.Contains("\n\nfunction openSignup(event) {", top);
        Assert.Equal("Added function stub 'openSignup' to Top JS", Get<string>(cut, "_notificationMessage"));

        Doc(cut).Scripts!.TopJs = top.Replace("console.log", "window.open('/signup'); console.log");
        await Call(cut, "OnButtonLinkTargetChanged", "startSignup");
        top = Doc(cut).Scripts!.TopJs!;
        Assert.Contains("function startSignup(event) {\n    // Auto-generated stub for button JavaScript link.\n    window.open('/signup');", top);
        Assert.DoesNotContain("function openSignup", top);

        await Call(cut, "SetMode", LandingPageMode.View);
        var html = await Fragment(cut, "RenderSection", header);
        Assert.Equal("javascript:startSignup", html.Find("a.evnobex-button").GetAttribute("href"));
    }

    [Fact]
    public async Task Saving_from_the_image_editor_embeds_the_image_and_its_source_undoably_and_refuses_sources_over_25_mib()
    {
        var cut = Editor(ProjectOf("business-landing"));
        var image = Doc(cut).Sections.Single(s => s.SectionType == LandingPageSectionType.ImageText).SubComponents[0];
        var oldSrc = Value(image, "src");

        await Call(cut, "OpenImageEditorFor", image, "src");
        Assert.True(Get<bool>(cut, "_showImageEditorPopup"));
        Assert.Equal("image/svg+xml", Get<string>(cut, "_imageEditorPreloadMime")); // the data URL is decoded for the editor
        Assert.StartsWith("<svg", System.Text.Encoding.UTF8.GetString(Get<byte[]>(cut, "_imageEditorPreloadRaster")));

        await Call(cut, "OnImageEditorHostSave", new ImageEditorHostSaveResult([1, 2, 3], [4, 5], "image/png", 640, 360, "hero.bpti", "f1"));
        Assert.Equal("data:image/png;base64,BAU=", Value(image, "src"));
        Assert.Equal([1, 2, 3], image.ImageSettings!["src"].BptiSource);
        Assert.Equal((640, 360), (image.ImageWidthPx, image.ImageHeightPx));
        Assert.False(Get<bool>(cut, "_showImageEditorPopup"));
        Assert.Equal("Edit image", History(cut).History[^1].Description);

        await Call(cut, "OnKeyDown", "z", true, false);
        Assert.Equal(oldSrc, Value(image, "src"));
        Assert.Null(image.ImageSettings["src"].BptiSource);

        await Call(cut, "OpenImageEditorFor", image, "src");
        await Call(cut, "OnImageEditorHostSave", new ImageEditorHostSaveResult(new byte[25 * 1024 * 1024 + 1], [4], "image/png", 1, 1, null, "f2"));
        Assert.Equal(oldSrc, Value(image, "src"));
        Assert.Contains("over the 25 MB limit", (string)Module.Invocations["showAlert"][^1].Arguments[0]!);
        Assert.True(Get<bool>(cut, "_showImageEditorPopup"));
    }

    [Fact]
    public async Task Carousel_slides_show_linked_pages_and_the_playback_controls_step_through_them()
    {
        var presentation = LandingPageTemplates.GetAll().Single(t => t.Id == "presentation");
        var cut = Editor(new LandingPageProject { Pages = presentation.Pages }, p => p.Add(c => c.Mode, LandingPageMode.View));
        var carousel = Doc(cut).Sections.Single(s => s.SectionType == LandingPageSectionType.Carousel);

        var html = await Fragment(cut, "RenderSection", carousel);
        Assert.Equal(["The problem", "Our solution", "Next steps"],
            html.FindAll(".evnobex-lp-carousel-linked-page h2").Select(h => h.TextContent));
        Assert.Equal("1 / 3", html.Find(".evnobex-lp-carousel-playback-counter").TextContent);
        await html.FindAll(".evnobex-lp-carousel-playback-btn")[1].ClickAsync(new MouseEventArgs()); // previous wraps around
        html = await Fragment(cut, "RenderSection", carousel);
        Assert.Equal("3 / 3", html.Find(".evnobex-lp-carousel-playback-counter").TextContent);
        await html.Find(".evnobex-lp-carousel-wrap").KeyDownAsync(new KeyboardEventArgs { Key = "Home" });
        await html.Find(".evnobex-lp-carousel-wrap").WheelAsync(new WheelEventArgs { DeltaY = 120 });
        await html.Find(".evnobex-lp-carousel-wrap").WheelAsync(new WheelEventArgs { DeltaY = 120 }); // within 350 ms: ignored
        html = await Fragment(cut, "RenderSection", carousel);
        Assert.Equal("2 / 3", html.Find(".evnobex-lp-carousel-playback-counter").TextContent);

        // A slide without a linked page shows its image; an effect that is no EvnobexEffect leaves the image plain.
        var slide = carousel.SubComponents[0];
        slide.Fields.Single(f => f.Key == "linked_page_slug").Value = "";
        slide.ImageSettings = new() { ["imageUrl"] = new LandingPageImageSettings { Effect = "grayscale" } };
        html = await Fragment(cut, "RenderSection", carousel);
        Assert.StartsWith("data:image/svg+xml,", html.Find($"img[data-subcomponent-id='{slide.Id}']").GetAttribute("src"));
    }

    [Fact]
    public async Task The_mobile_edit_sheet_edits_the_selected_element_and_the_toolbar_opens_one_sheet_at_a_time()
    {
        var cut = Editor(ProjectOf("minimal"));
        var header = Doc(cut).Sections[0];
        var heading = header.SubComponents[0];

        var empty = await Fragment(cut, "MobileEditPanelContent");
        Assert.Equal("Tap an element in the preview to edit.", empty.Find(".evnobex-lp-editor-hint").TextContent);

        await Call(cut, "OnFieldSelected", header.Id, "content", heading.Id);
        var sheet = await Fragment(cut, "MobileEditPanelContent");
        Assert.Equal(("Heading", "Text"), (sheet.Find(".evnobex-lp-detail-header span").TextContent, sheet.Find(".evnobex-lp-props-type").TextContent));
        var labels = sheet.FindAll(".evnobex-lp-field-label").Select(l => l.TextContent).ToList();
        Assert.Equal(["Tracking ID", "Content", "Alignment"], labels.Take(3));
        var inputs = sheet.FindComponents<EvnobexTextInput>();
        await inputs[1].InvokeAsync(() => inputs[1].Instance.ValueChanged.InvokeAsync("<h1>Hello phone</h1>"));
        Assert.Equal("<h1>Hello phone</h1>", Value(heading, "content"));
        var slider = sheet.FindComponents<EvnobexSlider>().First();
        await slider.InvokeAsync(() => slider.Instance.ValueChanged.InvokeAsync(7));
        Assert.Equal("7", Value(heading, "shadow_x"));

        var toolbar = await Fragment(cut, "MobileToolbar");
        await toolbar.FindAll("button")[0].ClickAsync(new MouseEventArgs());
        await toolbar.FindAll("button")[4].ClickAsync(new MouseEventArgs());
        Assert.Equal((false, true), (Get<bool>(cut, "_mobileSectionsPanelOpen"), Get<bool>(cut, "_mobileSavePanelOpen")));
        await toolbar.FindAll("button")[5].ClickAsync(new MouseEventArgs()); // preview closes the sheets
        Assert.Equal((true, false), (Get<bool>(cut, "_showPreview"), Get<bool>(cut, "_mobileSavePanelOpen")));
    }
}
