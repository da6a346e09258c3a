/*
 * Drives the landing-page editor through bUnit the way a user would: clicking, typing, dragging
 * and pressing keys on its rendered markup, then checking both that markup and the project last
 * reported to the host through `Reported`. Each test renders through the base class's `Editor`
 * helper, sometimes from a named template via `ProjectOf`. Calls that would come from the
 * browser's JS module, such as inline text edits or picked elements, go straight to the component
 * instance inside `cut.InvokeAsync`, so they run on the renderer's dispatcher. JS interop results
 * are stubbed with `Module.Setup` before rendering and checked afterwards with `VerifyInvoke`.
 * Delayed saves are awaited with `WaitForAssertion` and the `Saved` timeout rather than asserted
 * at once.
 */
using AngleSharp.Dom;
using Bunit;
using Evnobex.Components.Animation;
using Evnobex.Components.Common;
using Evnobex.Components.Tools;
using Microsoft.AspNetCore.Components.Web;

namespace QualaRix.Tests.LandingPage;

/// <summary>One test a job of the landing-page builder, worked through its markup as a user does.</summary>
public class LandingPageJobTests : LandingPageTestBase
{
    /// <summary>
    /// The editor's text is read from the textarea's `value` attribute in the rendered markup, not
    /// from its text content. If the attribute is absent, null comes back and the calling assertion
    /// fails.
    /// </summary>
    static string EditorText(IRenderedComponent<EvnobexLandingPage> cut, string textarea) => cut.Find(textarea).GetAttribute("value")!;

    [Fact]
    public async Task Start_offers_the_templates_on_an_empty_project_and_a_template_over_content_asks_first()
    {
        // Stays null until the component calls `OnSaveBptl`, so `saved!` below throws if the save
        // path never ran.
        byte[]? saved = null;
        // `EnableTemplateSelector` is what brings up the startup chooser checked just below.
        var cut = Editor(parameters: p => p.Add(c => c.EnableTemplateSelector, true).Add(c => c.OnSaveBptl, (byte[] b) => saved = b));

        // Only the startup chooser is visible before anything is picked. "Start blank" removes it
        // and leaves a page with no sections, which shows the empty-page hint.
        Assert.Single(cut.FindAll(".evnobex-lp-startup"));
        Button(cut, "Start blank", ".evnobex-lp-startup").Click();
        Assert.Empty(cut.FindAll(".evnobex-lp-startup"));
        Assert.Empty(Shown(cut));
        Assert.Equal("This page is empty. Drag a section here or pick one from the palette.", cut.Find(".evnobex-lp-empty-page").TextContent);

        // A palette click adds a section. `page` captures the shown section ids so later steps can
        // prove whether they changed.
        Palette(cut, "Header").Click();
        var page = Shown(cut);
        Button(cut, "Templates", ".evnobex-lp-menubar").Click();
        TemplateEntry(cut, "Minimal").Click();
        // Applying a template over existing content asks first. Cancel must close the dialogue and
        // leave the sections exactly as they were.
        Assert.Equal("Replace project", cut.Find(".evnobex-dialogue-title").TextContent);
        Button(cut, "Cancel", ".evnobex-dialogue").Click();
        Assert.Empty(cut.FindAll(".evnobex-dialogue"));
        Assert.Equal(page, Shown(cut));

        // Saving first hands the current page to the host, then the template replaces it.
        Button(cut, "Templates", ".evnobex-lp-menubar").Click();
        TemplateEntry(cut, "Minimal").Click();
        // Awaited because the save hands bytes to the host before the template is applied. The
        // next assertion proves the order: the saved project still holds the pre-template section
        // ids.
        await Button(cut, "Save current work & apply template", ".evnobex-dialogue").ClickAsync(new());
        Assert.Equal(page, BptlSerializer.DeserializeProject(saved!)!.Pages[0].Sections.Select(s => s.Id));
        // After the replacement the tree lists the Minimal template's three sections.
        Assert.Equal(["Header", "Content", "Footer"], cut.FindAll(".evnobex-lp-tree-section .evnobex-lp-section-label").Select(l => l.TextContent));
    }

    [Fact]
    public async Task Edit_content_inline_and_with_each_kind_of_field_editor_and_the_preview_and_host_follow()
    {
        // The tuple indices rely on business-landing's section order (header, features,
        // image-text) and on the header's third element being its button.
        var project = ProjectOf("business-landing");
        var sections = project.Pages[0].Sections;
        var (header, features, imageText) = (sections[0], sections[1], sections[2]);
        var (heading, button, card, image) = (header.SubComponents[0], header.SubComponents[2], features.SubComponents[0], imageText.SubComponents[0]);
        var cut = Editor(project);
        // Looks up the element with the same id in the project reported to the host, so the
        // assertions below check the host's copy rather than the editor's own objects.
        LandingPageSubComponent Host(LandingPageSubComponent sc) => Reported!.Pages[0].Sections.SelectMany(s => s.SubComponents).Single(c => c.Id == sc.Id);

        // A section's own field edited inline, as the JS module reports it.
        await cut.InvokeAsync(() => cut.Instance.OnInlineTextChanged(features.Id, "heading", "Why Northwind", null));
        Assert.Equal("Why Northwind", Section(cut, features.Id).QuerySelector("h2[data-field-key=heading]")!.TextContent);
        Assert.Equal("Why Northwind", Reported!.Pages[0].Sections[1].Fields.Single(f => f.Key == "heading").Value);

        // A text element: a plain text field, a number slider, a dropdown and a colour.
        SelectInTree(cut, header, heading);
        // The field editors are looked up inside the opened group, so the group has to be open
        // first.
        OpenGroup(cut, "Content");
        cut.Find("[data-field=css_class] input").Input("lead");
        cut.Find("[data-field=shadow_x] input[type=range]").Input("5");
        // `Choose` is awaited because the dropdown and colour editors complete asynchronously.
        await Choose(cut, cut.Find("[data-field=shadow_enabled]"), "True");
        await Choose(cut, cut.Find("[data-field=shadow_color]"), "#ff0000");
        Assert.Contains("lead", Element(cut, heading.Id).ClassList);
        // The 5px offset comes from the slider. The 2px y offset and 4px blur are the element's
        // unchanged values for fields this test never touches.
        Assert.EndsWith(";text-shadow:5px 2px 4px #ff0000", Element(cut, heading.Id).GetAttribute("style"));
        // All four field values are compared as one tuple against the host's copy of the heading.
        Assert.Equal(("lead", "5", "True", "#ff0000"), (Value(Host(heading), "css_class"), Value(Host(heading), "shadow_x"),
            Value(Host(heading), "shadow_enabled"), Value(Host(heading), "shadow_color")));

        // A card's textarea, an image URL (whose size the browser is asked for) and a button's link.
        SelectInTree(cut, features, card);
        cut.Find("[data-field=description] textarea").Input("Ships in a day.");
        Assert.Equal("Ships in a day.", Element(cut, card.Id).QuerySelector("[data-field-key=description]")!.TextContent);
        SelectInTree(cut, imageText, image);
        cut.Find("[data-field=src] input").Input("https://cdn.example.com/team.png");
        Assert.Equal("https://cdn.example.com/team.png", Element(cut, image.Id).QuerySelector("img")!.GetAttribute("src"));
        // Setting an image URL also asks the JS module for the image's natural size, with the URL
        // as the first argument.
        Assert.Equal("https://cdn.example.com/team.png", Module.VerifyInvoke("getImageNaturalDimensions").Arguments[0]);
        SelectInTree(cut, header, button);
        OpenGroup(cut, "Link");
        // `Change` raises the select's change event. The URL field is then filled into the same
        // Link group.
        Field(cut, "Link Type").QuerySelector("select")!.Change("External");
        Field(cut, "URL").QuerySelector("input")!.Change("https://example.com/signup");
        Assert.Equal(("External", "https://example.com/signup"), (Value(Host(button), "link_type"), Value(Host(button), "link_url")));
    }

    [Fact]
    public void Lay_out_by_dragging_from_the_palette_and_in_the_tree_hiding_deleting_renaming_and_sizing_a_grid()
    {
        var project = ProjectOf("minimal");
        var (header, content, footer) = (project.Pages[0].Sections[0], project.Pages[0].Sections[1], project.Pages[0].Sections[2]);
        var text = content.SubComponents[0];
        var cut = Editor(project);
        // Reads the section labels in tree order after each layout step.
        string[] Labels() => [.. cut.FindAll(".evnobex-lp-tree-section .evnobex-lp-section-label").Select(l => l.TextContent)];

        // A section dragged onto the page or onto a section is appended; an element dragged onto a section joins it.
        Palette(cut, "Features").DragStart();
        cut.Find(".evnobex-lp-page-content").Drop();
        Palette(cut, "Contact").DragStart();
        Section(cut, header.Id).Drop();
        Assert.Equal(["Header", "Content", "Footer", "Features", "Contact"], Labels());
        Palette(cut, "Button").DragStart();
        Section(cut, content.Id).Drop();
        // The editor works on the very project object it was given, so the newly dropped button is
        // the last entry of `content.SubComponents`.
        var added = content.SubComponents[^1];
        Assert.Equal("Click Here", Element(cut, added.Id).TextContent.Trim());

        // A row of the layout tree dragged onto another moves its section there.
        TreeRow(cut, footer.Id).DragStart();
        TreeRow(cut, header.Id).DragOver();
        Assert.Contains("evnobex-lp-drop-target", TreeRow(cut, header.Id).ClassName);
        TreeRow(cut, header.Id).Drop();
        Assert.Equal(["Footer", "Header", "Content", "Features", "Contact"], Labels());

        // Hiding an element keeps it in the editor, marked in the tree; deleting it asks first.
        SelectInTree(cut, content, added);
        Button(TreeRow(cut, text.Id), "Show or hide on the page").Click();
        Assert.Contains("hidden-section", TreeRow(cut, text.Id).ClassName);
        Assert.Single(cut.FindAll($"[data-subcomponent-id='{text.Id}']"));
        // The toolbar's Delete acts on the selected element, the added button, and names it in the
        // confirmation. Cancel must leave it in place.
        Button(cut, "Delete", ".evnobex-lp-object-toolbar").Click();
        Assert.Equal("Delete the element \"Click Here\"?", cut.Find(".evnobex-dialogue p").TextContent);
        Button(cut, "Cancel", ".evnobex-dialogue").Click();
        Assert.Single(cut.FindAll($"[data-subcomponent-id='{added.Id}']"));
        Button(cut, "Delete", ".evnobex-lp-object-toolbar").Click();
        Button(cut, "Delete", ".evnobex-dialogue").Click();
        Assert.Empty(cut.FindAll($"[data-subcomponent-id='{added.Id}']"));
        // Once the selected element is gone, its parent section carries the selection.
        Assert.Contains("selected", TreeRow(cut, content.Id).ClassName); // the section takes the selection

        // Renaming by double-click, committed with Enter.
        TreeRow(cut, header.Id).QuerySelector(".evnobex-lp-section-label")!.DoubleClick();
        cut.Find(".evnobex-lp-tree .evnobex-lp-rename-input").Input("Hero");
        cut.Find(".evnobex-lp-tree .evnobex-lp-rename-input").KeyDown(new KeyboardEventArgs { Key = "Enter" });
        Assert.Equal("Hero", Labels()[1]);
        Assert.Equal("⭐ Hero", Section(cut, header.Id).QuerySelector(".evnobex-lp-section-overlay")!.TextContent);

        // A dropped grid takes its columns, gap and width from the object toolbar's popovers.
        Palette(cut, "Grid").DragStart();
        Section(cut, content.Id).Drop();
        var grid = content.SubComponents[^1];
        // Each pair opens one toolbar popover and sets its range slider. The find takes the first
        // range input under the toolbar's popover.
        foreach (var (popover, value) in new[] { ("Columns", "3"), ("Gap", "2"), ("Width", "80") })
        {
            Button(cut, popover, ".evnobex-lp-object-toolbar").Click();
            cut.Find(".evnobex-lp-object-toolbar .evnobex-lp-fmt-popover input[type=range]").Input(value);
        }
        // Three columns in a single row render three cells. The gap is written in rem and the
        // width in percent.
        Assert.Equal(3, Element(cut, grid.Id).QuerySelectorAll(".evnobex-lp-grid-cell").Length);
        Assert.Contains(";gap:2rem;width:80%;", Element(cut, grid.Id).GetAttribute("style"));
        // Read from the editor's own grid object, which the popovers change in place.
        Assert.Equal(("3", "2", "80"), (Value(grid, "columns"), Value(grid, "gap"), Value(grid, "width")));
    }

    [Fact]
    public async Task Style_a_section_and_a_picked_element_in_the_css_tab_a_theme_a_background_and_the_selected_section_html()
    {
        var project = ProjectOf("minimal");
        var (header, content) = (project.Pages[0].Sections[0], project.Pages[0].Sections[1]);
        // An attribute selector for the first element of the content section. It is passed to the
        // picker callback below as the picked element.
        var sel = $"[data-subcomponent-id=\"{content.SubComponents[0].Id}\"]";
        // The style template stub answers only when the third argument is "Section". The
        // inner-HTML stub answers only for calls whose second argument mentions the content
        // section's id.
        Module.Setup<string>("getElementStyleTemplate", i => (string)i.Arguments[2]! == "Section").SetResult("section {\n  padding: 64px 0;\n}");
        Module.Setup<string>("getElementInnerHtml", i => ((string)i.Arguments[1]!).Contains(content.Id)).SetResult("<h2>What it is</h2>");
        var cut = Editor(project);
        // The root element's id is what the JS calls receive and what the theme CSS is scoped
        // under.
        var editorId = cut.Find(".evnobex-lp").Id;

        // The CSS tab follows the section selected in the tree, with its computed styles.
        Button(cut, "CSS", ".evnobex-lp-panel-tabs").Click();
        TreeRow(cut, header.Id).Click();
        // Waits, because the CSS text arrives only after the asynchronous style-template call.
        cut.WaitForAssertion(() => Assert.StartsWith("/* ── Section: Header", EditorText(cut, ".evnobex-lp-css-textarea")));
        Assert.Contains("padding: 64px 0;", EditorText(cut, ".evnobex-lp-css-textarea"));

        // An element picked in the preview gets rules of its own, saved a moment after typing.
        Button(cut, "Pick Element", ".evnobex-lp-css-picker-bar").Click();
        Assert.Equal(editorId, Module.VerifyInvoke("initCssPicker").Arguments[0]);
        // Simulates the JS module reporting a picked element: its selector and the id of the
        // section holding it.
        await cut.InvokeAsync(() => cut.Instance.OnCssElementPicked(sel, content.Id));
        Assert.Equal(sel, cut.Find(".evnobex-lp-css-selector-preview").TextContent);
        cut.WaitForAssertion(() => Assert.StartsWith($"/* ── Element: {sel} ── */", EditorText(cut, ".evnobex-lp-css-textarea")));
        // The typed text keeps the scope header line and adds one rule for the picked element.
        cut.Find(".evnobex-lp-css-textarea").Input($"/* ── Element: {sel} ── */\n{sel} {{ color: teal; }}");
        // The rule reaches the host's page CSS only after the save delay, so the assertion is
        // retried within the `Saved` timeout.
        cut.WaitForAssertion(() => Assert.Contains($"\n{sel} {{ color: teal; }}\n", Reported?.Pages[0].GlobalCss ?? ""), Saved);
        // The second style element carries the page CSS. The first carries the theme, scoped under
        // the editor id, as checked just below.
        Assert.Contains($"{sel} {{ color: teal; }}", cut.FindAll("style")[1].TextContent);

        // A content theme from the toolbar, and an animated page background with its colour.
        cut.Find(".evnobex-lp-toolbar select").Change("Dark");
        Assert.Equal("Dark", Reported!.Pages[0].ContentThemeId);
        Assert.Contains($"#{editorId} .evnobex-lp-preview", cut.FindAll("style")[0].TextContent);
        PageSettings(cut, "Background");
        // Turning the page background on starts it animated. "Animated" is then switched off and a
        // colour chosen.
        Toggle(cut, "Page background");
        Assert.True(cut.FindComponent<EvnobexBackground>().Instance.Animated);
        Toggle(cut, "Animated");
        await Choose(cut, Field(cut, "Background colour"), "#112233");
        var background = cut.FindComponent<EvnobexBackground>().Instance;
        Assert.Equal((false, "#112233"), (background.Animated, background.BackgroundColor));
        // After the pause the changes are one undo step, which brings back the settings from before them.
        await Task.Delay(700);
        await Key(cut, "z");
        Assert.True(cut.FindComponent<EvnobexBackground>().Instance.Animated);

        // The HTML tab edits the section of the picked element: the edit becomes that section's override until reset.
        Button(cut, "HTML", ".evnobex-lp-panel-tabs").Click();
        cut.WaitForAssertion(() => Assert.Equal("<h2>What it is</h2>", EditorText(cut, ".evnobex-lp-html-textarea")));
        cut.Find(".evnobex-lp-html-textarea").Input("<h2>What it does</h2>");
        // The edit becomes content's override after the save delay. The header section stays
        // without one.
        cut.WaitForAssertion(() => Assert.Equal("What it does", Section(cut, content.Id).QuerySelector("h2")!.TextContent), Saved);
        Assert.Equal("", header.HtmlOverride ?? "");
        Button(cut, "Reset to structured").Click();
        cut.WaitForAssertion(() => Assert.Equal("What it is", Section(cut, content.Id).QuerySelector("h2")!.TextContent));
        // After reset, the host's copy of content holds an empty override again.
        Assert.Equal("", Reported.Pages[0].Sections[1].HtmlOverride);
    }

    [Fact]
    public async Task Page_settings_set_seo_keep_the_only_page_a_page_and_build_a_left_menu_scripts_and_a_consent_popup()
    {
        // The URL check is stubbed to succeed, which produces the "reachable" line below.
        Module.Setup<bool>("validateScriptUrl", _ => true).SetResult(true);
        var project = ProjectOf("minimal");
        var doc = project.Pages[0];
        var details = doc.Sections[1];
        var cut = Editor(project);

        PageSettings(cut, "SEO");
        // The page title becomes the tab label. Slug and description go to the host's metadata.
        Field(cut, "Title").QuerySelector("input")!.Input("Launch");
        Field(cut, "Slug").QuerySelector("input")!.Input("launch");
        Field(cut, "Description").QuerySelector("input")!.Input("All about the launch.");
        Assert.Equal(["Launch"], Tabs(cut));
        Assert.Equal(("launch", "All about the launch."), (Reported!.Pages[0].Metadata.Slug, Reported.Pages[0].Metadata.Description));

        OpenGroup(cut, "General");
        // With only one page, switching it to Popup is refused. Its behaviour stays Page, a hint
        // explains why and no popup stage appears.
        Field(cut, "Page behaviour").QuerySelector("select")!.Change("Popup");
        Assert.Equal(LandingPageBehavior.Page, doc.Behavior);
        Assert.Equal("The last page of a project cannot become a popup.", cut.Find(".evnobex-lp-page-settings .evnobex-lp-editor-hint").TextContent);
        Assert.Empty(cut.FindAll(".evnobex-lp-popup-stage"));

        // A left menu: an anchor picked in the preview, and an external link.
        OpenGroup(cut, "Menu");
        Field(cut, "Layout").QuerySelector("select")!.Change("Left menu");
        // Two empty menu items are added. The first gets an anchor and the second an external
        // link.
        Button(cut, "+ Add item").Click();
        Button(cut, "+ Add item").Click();
        IElement ItemEditor(int i) => cut.FindAll(".evnobex-lp-menu-item-editor")[i];
        // Picking starts the browser's anchor picker with the item's id as its second argument.
        // The preview carries the picking class until a pick is reported.
        await Button(ItemEditor(0), "Pick a section or element on the page").ClickAsync(new());
        Assert.Equal(doc.Menu.Items[0].Id, Module.VerifyInvoke("initAnchorPicker").Arguments[1]);
        Assert.Contains("evnobex-lp-picking", cut.Find(".evnobex-lp-preview").ClassName);
        // Reports a pick of the whole content section: item id, section id, an empty element part
        // and the tracking id "details", which becomes the href "#details".
        await cut.InvokeAsync(() => cut.Instance.OnMenuAnchorPicked(doc.Menu.Items[0].Id, details.Id, "", "details"));
        Assert.DoesNotContain("evnobex-lp-picking", cut.Find(".evnobex-lp-preview").ClassName);
        Assert.Equal("→ Content", ItemEditor(0).QuerySelector(".evnobex-lp-editor-hint")!.TextContent);
        ItemEditor(1).QuerySelector("select")!.Change("External URL");
        // In the second item's editor, the second row holds the URL input.
        ItemEditor(1).QuerySelectorAll(".evnobex-lp-row")[1].QuerySelector("input")!.Input("https://example.com");
        Assert.Equal(["#details", "https://example.com"], cut.FindAll("nav.evnobex-lp-menu-left a").Select(a => a.GetAttribute("href")));
        // With the header placed above the menu, the first section moves into the frame header and
        // the page content keeps the other two.
        Toggle(cut, "Header above the menu");
        Assert.Equal(doc.Sections[0].Id, cut.Find(".evnobex-lp-frame-header [data-section-id]").GetAttribute("data-section-id"));
        Assert.Equal([details.Id, doc.Sections[2].Id], cut.FindAll(".evnobex-lp-page-content [data-section-id]").Select(s => s.GetAttribute("data-section-id")));

        // Custom JavaScript: a header script the browser checks, and the bottom script.
        OpenGroup(cut, "Custom JavaScript");
        Button(cut, "Open JavaScript editor…").Click();
        // A script URL is typed and added to the header script list, then checked through the
        // stubbed validation.
        cut.Find(".evnobex-lp-js-editor .evnobex-lp-row input").Input("https://cdn.example.com/widget.js");
        Button(cut, "Add", ".evnobex-lp-js-editor").Click();
        await Button(cut, "Check", ".evnobex-lp-script-list").ClickAsync(new());
        Assert.Equal("✓ https://cdn.example.com/widget.js — reachable", cut.Find(".evnobex-lp-js-validation").TextContent);
        // The second textarea of the script editor is the bottom script.
        cut.FindAll(".evnobex-lp-js-editor textarea")[1].Input("console.log('bottom');");
        Assert.Equal(["https://cdn.example.com/widget.js"], cut.FindAll(".evnobex-lp-script-list code").Select(c => c.TextContent));
        Assert.Equal(["https://cdn.example.com/widget.js"], Reported.Pages[0].Scripts!.HeaderScripts);
        Assert.Equal("console.log('bottom');", Reported.Pages[0].Scripts!.BottomJs);
        Button(cut, "Close", ".evnobex-lp-js-editor").Click();
        // The last hint in page settings summarises the scripts. It is checked after the editor
        // closes.
        Assert.Equal("1 header script(s); top and bottom scripts.", cut.FindAll(".evnobex-lp-page-settings .evnobex-lp-editor-hint").Last().TextContent);

        // A popup page can be a consent popup, which the File menu then exports.
        Button(cut, "New Page…", ".evnobex-lp-tabs").Click();
        TemplateEntry(cut, "Empty popup").Click();
        Button(cut, "Create new page", ".evnobex-lp-new-page").Click();
        PageSettings(cut, "General");
        Toggle(cut, "GDPR consent popup");
        // Turning on consent defaults the popup's display to a bottom banner and marks the host's
        // page as GDPR. The File menu then offers the module export.
        Assert.Equal("Bottom banner", Field(cut, "Shown as").QuerySelector("select")!.GetAttribute("value"));
        Assert.True(Reported.Pages[1].IsGdpr);
        Button(cut, "File", ".evnobex-lp-menubar").Click();
        Assert.Contains(cut.FindAll(".evnobex-lp-menu-dropdown button"), b => b.TextContent == "Export GDPR Module (.js)");
    }

    [Fact]
    public void Pages_are_duplicated_created_with_a_theme_renamed_switched_and_closed_and_a_multi_page_template_opens_its_pages()
    {
        var project = ProjectOf("minimal");
        // A known title and slug let the tab labels and the derived copy slug be predicted.
        project.Pages[0].Metadata = new LandingPageMetadata { Title = "Home", Slug = "home" };
        var cut = Editor(project);
        var home = Shown(cut);

        // Duplicating opens the copy. It shows three sections whose ids share none with the
        // original, and its slug gets "-copy" appended.
        Button(cut.FindAll(".evnobex-lp-tab")[0], "Duplicate").Click();
        Assert.Equal(["Home", "Home (Copy)"], Tabs(cut));
        Assert.Equal(3, Shown(cut).Length);
        Assert.Empty(home.Intersect(Shown(cut))); // the copy is shown, with ids of its own
        Assert.Equal("home-copy", Reported!.Pages[1].Metadata.Slug);

        Button(cut, "New Page…", ".evnobex-lp-tabs").Click();
        // The theme chosen in the new-page form is stored on the new page.
        cut.Find(".evnobex-lp-new-page select").Change("Dark");
        Button(cut, "Create new page", ".evnobex-lp-new-page").Click();
        Assert.Equal(["Home", "Home (Copy)", "Untitled Page"], Tabs(cut));
        Assert.Equal("Dark", Reported.Pages[2].ContentThemeId);
        // Captured while the new page is active. It is asserted later, after other pages have been
        // shown.
        var themeShown = cut.Find(".evnobex-lp-toolbar select").GetAttribute("value");

        // Renaming by double-click: a page without a slug gets one from its new title.
        cut.FindAll(".evnobex-lp-tab")[2].DoubleClick();
        cut.Find(".evnobex-lp-tab .evnobex-lp-rename-input").Input("Our Team");
        cut.Find(".evnobex-lp-tab .evnobex-lp-rename-input").KeyDown(new KeyboardEventArgs { Key = "Enter" });
        Assert.Equal(("Our Team", "our-team"), (Tabs(cut)[2], Reported.Pages[2].Metadata.Slug));

        // Switching back to the first tab shows the original section ids again.
        cut.FindAll(".evnobex-lp-tab")[0].Click();
        Assert.Equal(home, Shown(cut));
        // Closing the middle tab leaves two tabs, and the first remains active.
        Button(cut.FindAll(".evnobex-lp-tab")[1], "Close").Click();
        Assert.Equal(["Home", "Our Team"], Tabs(cut));
        Assert.Equal("Home", cut.Find(".evnobex-lp-tab.active .evnobex-lp-tab-title").TextContent);

        Assert.Equal("Dark", themeShown); // the new page shows the theme chosen for it

        // A multi-page template starts a project of its own, one tab per page.
        Button(cut, "New Page…", ".evnobex-lp-tabs").Click();
        TemplateEntry(cut, "Presentation").Click();
        Button(cut, "Create new page", ".evnobex-lp-new-page").Click();
        Assert.Equal(["Presentation", "The problem", "Our solution", "Next steps"], Tabs(cut));
    }

    [Fact]
    public async Task A_burst_of_typing_is_one_undo_step_and_a_pending_edit_is_undone_at_once()
    {
        var project = ProjectOf("business-landing");
        var (header, features) = (project.Pages[0].Sections[0], project.Pages[0].Sections[1]);
        var cut = Editor(project);
        // Reads the features heading from the preview, so undo and redo are checked as rendered.
        string Heading() => Section(cut, features.Id).QuerySelector("h2[data-field-key=heading]")!.TextContent;
        var before = Heading();
        // The history panel is opened so its step labels can be read.
        Button(cut, "History", ".evnobex-lp-toolbar").Click();
        string[] Steps() => [.. cut.FindAll(".evnobex-lp-history-item").Select(s => s.TextContent)];

        // Two inline changes to the same field in quick succession are merged into one "Change
        // Heading" step once the save delay passes.
        await cut.InvokeAsync(() => cut.Instance.OnInlineTextChanged(features.Id, "heading", "Why", null));
        await cut.InvokeAsync(() => cut.Instance.OnInlineTextChanged(features.Id, "heading", "Why Northwind", null));
        cut.WaitForAssertion(() => Assert.Equal(["Start", "Change Heading"], Steps()), Saved);
        // One undo goes back past both changes, and one redo brings back the final text.
        await Key(cut, "z");
        Assert.Equal(before, Heading());
        await Key(cut, "y");
        Assert.Equal("Why Northwind", Heading());

        // Undo right after a property-panel edit makes it its own step first, then undoes it.
        SelectInTree(cut, header, header.SubComponents[0]);
        OpenGroup(cut, "Content");
        // The edit is still pending when Ctrl+Z is pressed. It is first recorded as its own step,
        // then undone: the field returns to empty and the step stays listed.
        cut.Find("[data-field=css_class] input").Input("lead");
        await Key(cut, "z");
        Assert.Equal("", Value(header.SubComponents[0], "css_class"));
        Assert.Equal(["Start", "Change Heading", "Change CSS Class"], Steps());
    }

    [Fact]
    public void Undo_and_redo_from_the_toolbar_and_the_history_panel_going_back_to_any_step()
    {
        var cut = Editor(ProjectOf("minimal"));
        IElement Undo() => Button(cut, "Undo (Ctrl+Z)", ".evnobex-lp-toolbar");
        IElement Redo() => Button(cut, "Redo (Ctrl+Y)", ".evnobex-lp-toolbar");
        // Nothing has happened yet, so both buttons start disabled.
        Assert.True(Undo().HasAttribute("disabled") && Redo().HasAttribute("disabled"));

        // Each click appends one section, taking Minimal's three sections to six.
        foreach (var section in new[] { "Features", "Pricing", "Contact" })
            Palette(cut, section).Click();
        // Undo removes the last addition. Redo then becomes enabled, and after redoing it is
        // disabled again.
        Undo().Click();
        Assert.Equal(5, Shown(cut).Length);
        Assert.False(Redo().HasAttribute("disabled"));
        Redo().Click();
        Assert.Equal(6, Shown(cut).Length);
        Assert.True(Redo().HasAttribute("disabled"));

        Button(cut, "History", ".evnobex-lp-toolbar").Click();
        IElement[] Steps() => [.. cut.FindAll(".evnobex-lp-history-item")];
        // The history lists the start state and one step per added section.
        Assert.Equal(["Start", "Add section Features", "Add section Pricing", "Add section Contact"], Steps().Select(s => s.TextContent));
        // Clicking a step restores the state after that step, which is four sections. The later
        // steps are marked undone and that step active.
        Steps()[1].Click();
        Assert.Equal(4, Shown(cut).Length);
        Assert.Equal(["active", "undone", "undone"], Steps().Skip(1).Select(s => s.ClassList.Last()));
        Assert.Equal(4, Reported!.Pages[0].Sections.Count);
        // The report count before going back to the start state lets the next jump be shown as
        // exactly one more host report.
        var reports = Reports;
        Button(cut, "Start", ".evnobex-lp-history").Click();
        Assert.Equal(3, Shown(cut).Length);
        Assert.Equal(reports + 1, Reports); // the host hears of the restored page as of any other step
    }

    [Fact]
    public async Task View_and_preview_skip_hidden_items_follow_menu_links_and_popups_size_the_device_go_full_screen_and_show_help()
    {
        // Full-screen toggling is stubbed to succeed so the editor sets its full-screen class.
        Module.Setup<bool>("toggleFullscreen", _ => true).SetResult(true);
        var project = ProjectOf("minimal");
        var doc = project.Pages[0];
        var (header, footer) = (doc.Sections[0], doc.Sections[2]);
        var subheading = header.SubComponents[1];
        // A hidden section and a hidden element are set before rendering so the view modes can be
        // shown to skip them.
        footer.IsVisible = false;
        subheading.IsVisible = false;
        doc.Menu.Layout = LandingPageLayout.TopMenu;
        // Two page links and an external link. "offer" names a page added below as a popup.
        doc.Menu.Items.AddRange([
            new() { Label = "About", LinkType = MenuLinkType.Page, LinkTarget = "about", Order = 0 },
            new() { Label = "Offer", LinkType = MenuLinkType.Page, LinkTarget = "offer", Order = 1 },
            new() { Label = "Docs", LinkType = MenuLinkType.External, LinkTarget = "https://docs.example.com", Order = 2 }]);
        project.Pages.Add(new LandingPageDocument { Metadata = { Title = "About", Slug = "about" } });
        // The popup page borrows the empty popup template's sections, whose heading reads "Popup
        // title".
        project.Pages.Add(new LandingPageDocument { Behavior = LandingPageBehavior.Popup, Metadata = { Title = "Offer", Slug = "offer" }, Sections = Template("empty-popup").Sections });
        var cut = Editor(project);
        IElement[] Links() => [.. cut.FindAll("nav .evnobex-lp-menu-item a")];
        Assert.Equal(3, Shown(cut).Length); // editing shows what is hidden

        Button(cut, "View", ".evnobex-lp-toolbar").Click();
        // View mode drops the hidden footer and the hidden subheading.
        Assert.Equal([header.Id, doc.Sections[1].Id], Shown(cut));
        Assert.Empty(cut.FindAll($"[data-subcomponent-id='{subheading.Id}']"));
        // A page link becomes its slug plus ".html", a link to a popup page becomes a script
        // no-op, and an external link is kept as is.
        Assert.Equal(["about.html", "javascript:void(0)", "https://docs.example.com"], Links().Select(a => a.GetAttribute("href")));
        // Following the popup link shows it as a modal. Clicking the overlay closes it.
        Links()[1].Click();
        Assert.Contains("evnobex-lp-popup-modal", cut.Find(".evnobex-lp-popup-preview").ClassName);
        Assert.Equal("Popup title", cut.Find(".evnobex-lp-popup-preview h2").TextContent);
        cut.Find(".evnobex-lp-popup-preview").Click();
        Assert.Empty(cut.FindAll(".evnobex-lp-popup-preview"));

        Button(cut, "Preview", ".evnobex-lp-toolbar").Click();
        // In Preview every menu link opens in a new tab, and the editor's menubar, tabs and side
        // panels are gone.
        Assert.Equal(["_blank", "_blank", "_blank"], Links().Select(a => a.GetAttribute("target")));
        Assert.Empty(cut.FindAll(".evnobex-lp-menubar, .evnobex-lp-tabs, .evnobex-lp-left-panel, .evnobex-lp-right-panel"));
        Button(cut, "Tablet", ".evnobex-lp-devices").Click();
        Assert.Single(cut.FindAll(".evnobex-lp-device-tablet"));
        await Button(cut, "Full screen (Ctrl+Shift+F)", ".evnobex-lp-toolbar").ClickAsync(new());
        Assert.Contains("evnobex-lp-fullscreen", cut.Find(".evnobex-lp").ClassName);

        Button(cut, "Help", ".evnobex-lp-toolbar").Click();
        Assert.Equal("Keyboard Shortcuts", cut.Find(".evnobex-lp-help-dialog .evnobex-dialogue-title").TextContent);
        // The shortcuts table has ten rows.
        Assert.Equal(10, cut.FindAll(".evnobex-lp-help-table tr").Count);
        Button(cut, "Close", ".evnobex-lp-help-dialog").Click();
        // Back in Edit mode the menubar returns, and its Help menu opens the GDPR guide.
        Button(cut, "Edit", ".evnobex-lp-toolbar").Click();
        Button(cut, "Help", ".evnobex-lp-menubar").Click();
        Button(cut, "How to configure GDPR", ".evnobex-lp-menu-dropdown").Click();
        Assert.Equal("How to configure GDPR", cut.Find(".evnobex-lp-help-dialog .evnobex-dialogue-title").TextContent);
        Assert.Contains("Export GDPR Module (.js)", cut.Find(".evnobex-lp-help-dialog .evnobex-lp-help-list").TextContent);
    }

    [Fact]
    public async Task On_a_phone_the_sheets_list_and_move_sections_show_their_html_and_css_and_save_the_project()
    {
        byte[]? saved = null;
        var exports = new List<LandingPageExportResult>();
        var project = ProjectOf("minimal");
        var (header, content, footer) = (project.Pages[0].Sections[0], project.Pages[0].Sections[1], project.Pages[0].Sections[2]);
        // The inner-HTML stub answers only for the content section. The export stub returns a
        // minimal page.
        Module.Setup<string>("getElementInnerHtml", i => ((string)i.Arguments[1]!).Contains(content.Id)).SetResult("<div><h2>What it is</h2></div>");
        Module.Setup<string?>("exportFullHtml", _ => true).SetResult("<html></html>");
        // The mobile device class switches the editor to its phone layout of toolbar and sheets.
        var cut = Editor(project, p => p.Add(c => c.OnSaveBptl, (byte[] b) => saved = b).Add(c => c.OnExport, (LandingPageExportResult r) => exports.Add(r)),
            EvnobexDeviceClass.Mobile);
        IElement Sheet(string title) => cut.Find($".evnobex-sp-overlay[aria-label='{title}']");
        IElement Tool(string title) => Button(cut, title, ".evnobex-lp-mobile-toolbar");
        Assert.Empty(cut.FindAll(".evnobex-lp-menubar, .evnobex-lp-left-panel, .evnobex-lp-right-panel"));

        // The sections sheet: a tap selects a section and closes the sheet, the arrows move it, the bin asks first.
        Tool("Add Section").Click();
        Assert.Equal(["Header", "Content", "Footer"], Sheet("Sections").QuerySelectorAll(".evnobex-lp-section-label").Select(l => l.TextContent));
        // Tapping the second item selects content and closes the sheet. After reopening, "Move up"
        // moves the selected section to the top.
        Sheet("Sections").QuerySelectorAll(".evnobex-lp-section-item")[1].Click();
        Assert.Empty(cut.FindAll(".evnobex-sp-open"));
        Tool("Add Section").Click();
        Button(Sheet("Sections"), "Move up").Click();
        Assert.Equal([content.Id, header.Id, footer.Id], Shown(cut));
        // The third bin belongs to footer. Deleting it asks first, and the top-bar Undo brings it
        // back in place.
        Sheet("Sections").QuerySelectorAll(".evnobex-lp-trash-btn")[2].Click();
        Button(cut, "Delete", ".evnobex-dialogue").Click();
        Assert.Equal([content.Id, header.Id], Shown(cut));
        Button(cut, "Undo", ".evnobex-lp-mobile-topbar").Click();
        Assert.Equal([content.Id, header.Id, footer.Id], Shown(cut));

        // The edit sheet holds the selected section's tracking id; the HTML and CSS sheets show that section.
        Tool("Edit").Click();
        // The edit sheet shows the selected section's tracking id.
        Assert.Equal("details", Sheet("Edit").QuerySelector("input")!.GetAttribute("value"));
        Tool("HTML").Click();
        // The HTML sheet indents the fetched inner HTML by two spaces per level.
        cut.WaitForAssertion(() => Assert.Equal("<div>\n  <h2>What it is</h2>\n</div>", Sheet("HTML").QuerySelector("textarea")!.GetAttribute("value")));
        Tool("CSS").Click();
        Assert.StartsWith("/* ── Section: Content", Sheet("CSS").QuerySelector("textarea")!.GetAttribute("value"));
        // Opening the CSS sheet closes the HTML sheet, so only one sheet is open.
        Assert.Equal(["CSS"], cut.FindAll(".evnobex-sp-open").Select(s => s.GetAttribute("aria-label")));

        // The save sheet hands the project to the host and exports the page, closing after each.
        Tool("Save").Click();
        await Button(Sheet("Save"), "Save .bptl").ClickAsync(new());
        // The saved bytes hold the sections in their moved order.
        Assert.Equal([content.Id, header.Id, footer.Id], BptlSerializer.DeserializeProject(saved!)!.Pages[0].Sections.Select(s => s.Id));
        Assert.Empty(cut.FindAll(".evnobex-sp-open"));
        Tool("Save").Click();
        await Button(Sheet("Save"), "Export Current Page as HTML").ClickAsync(new());
        Assert.Equal("landing-page.html", exports.Single().FileName);
        Assert.Empty(cut.FindAll(".evnobex-sp-open"));
    }
}
