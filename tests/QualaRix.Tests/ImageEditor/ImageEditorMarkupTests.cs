/*
 * Renders the image editor and uses it through its markup: clicks and changes go to elements found
 * by data attributes, and what the editor sent to the mocked canvas script is checked from the
 * recorded invocations, such as init, resize, render, setActiveTool and downloadBlob. Most tests
 * first confirm the New dialog through Started, then use the menus and panels, or call the canvas
 * handlers directly for drawing. Export and save results reach the page through OnExport and
 * OnSave and are kept in fields. Projects and images come in through the editor's InputFile
 * components, picked by their accept attribute.
 */
using Bunit;
using Evnobex.Components.Common;
using Evnobex.Components.Tools;
using Microsoft.AspNetCore.Components.Forms;

namespace QualaRix.Tests.ImageEditor;

/// <summary>
/// The editor used through its markup: the New dialog, the File and Image menus, the tool palette, the properties,
/// layers and history panels, the dialogs and the phone layout. The canvas script is mocked; what reaches it is read
/// back from its invocations.
/// </summary>
public class ImageEditorMarkupTests : BunitContext
{
    private const string Module = "./_content/QualaRix/js/evnobexImageEditor.js";
    private readonly BunitJSModuleInterop _module;
    /// <summary>
    /// Set by OnExport when an export finishes.
    /// </summary>
    private ImageEditorExportResult? _export;
    /// <summary>
    /// Set by OnSave, which only the callback save mode reaches.
    /// </summary>
    private ImageEditorSaveResult? _saved;

    public ImageEditorMarkupTests()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        _module = JSInterop.SetupModule(Module);
    }

    /// <summary>
    /// Download is the default, so Save writes the file through downloadBlob rather than the OnSave
    /// callback.
    /// </summary>
    private IRenderedComponent<EvnobexImageEditor> RenderEditor(SaveBehaviour save = SaveBehaviour.Download) =>
        Render<EvnobexImageEditor>(p => p
            .Add(e => e.SaveBehaviour, save)
            .Add(e => e.OnExport, r => _export = r)
            .Add(e => e.OnSave, r => _saved = r));

    /// <summary>Creates the document from the New dialog, as a user does first.</summary>
    private async Task<IRenderedComponent<EvnobexImageEditor>> Started(SaveBehaviour save = SaveBehaviour.Download)
    {
        var cut = RenderEditor(save);
        // With its fields left unchanged, the dialog makes an 800 × 600 canvas, the size later
        // tests count on.
        await cut.Find("[data-dialog=new] [data-action=create]").ClickAsync(new());
        return cut;
    }

    /// <summary>
    /// The handler runs on the renderer's dispatcher, so the state it changes is rendered before
    /// the await returns.
    /// </summary>
    private static Task Canvas(IRenderedComponent<EvnobexImageEditor> cut, Func<EvnobexImageEditor, Task> action) =>
        cut.InvokeAsync(() => action(cut.Instance));

    /// <summary>
    /// B picks the rectangle tool; a single move then takes the box from the first corner to the
    /// second.
    /// </summary>
    private static async Task DrawBox(IRenderedComponent<EvnobexImageEditor> cut, double x1, double y1, double x2, double y2)
    {
        await Canvas(cut, e => e.OnKeyDown("b", false, false, false));
        await Canvas(cut, e => e.OnPointerDown(x1, y1, 0, false));
        await Canvas(cut, e => e.OnPointerMove(x2, y2, [], false));
        await Canvas(cut, e => e.OnPointerUp(x2, y2));
    }

    /// <summary>
    /// Rows come in displayed order, top of the stack first.
    /// </summary>
    private static IReadOnlyList<string> LayerRows(IRenderedComponent<EvnobexImageEditor> cut) =>
        cut.FindAll(".evnobex-ie-layer-row").Select(r => r.GetAttribute("data-layer")!).ToList();

    /// <summary>
    /// The second argument of the last render call is the scene the editor sent.
    /// </summary>
    private static object?[] LastRender(BunitJSModuleInterop module) => module.Invocations["render"].Last().Arguments.ToArray();

    [Fact]
    public async Task The_new_dialog_starts_the_canvas_at_the_size_given_and_closes()
    {
        var cut = RenderEditor();
        // The canvas is not initialised until the New dialog is confirmed.
        Assert.Empty(_module.Invocations["init"]);

        await cut.Find("[data-field=new-width]").ChangeAsync(new() { Value = "640" });
        await cut.Find("[data-field=new-height]").ChangeAsync(new() { Value = "420" });
        await cut.Find("[data-dialog=new] [data-action=create]").ClickAsync(new());

        Assert.Single(_module.Invocations["init"]);
        var resize = _module.Invocations["resize"].Last();
        // Arguments 2 and 3 of resize are the width and height typed in the dialog.
        Assert.Equal((640, 420), ((int)resize.Arguments[2]!, (int)resize.Arguments[3]!));
        Assert.Empty(cut.FindAll("[data-dialog=new]"));
        Assert.Equal("640 × 420", cut.Find("[data-field=canvas-size]").TextContent);
        // The first dialog offers no Cancel: there is no document behind it yet.
        await cut.Find("[data-menu=file]").ClickAsync(new());
        await cut.Find("[data-action=new]").ClickAsync(new());
        Assert.NotNull(cut.Find("[data-dialog=new] [data-action=cancel]"));
    }

    [Fact]
    public async Task A_new_image_over_a_document_with_content_opens_in_a_new_tab()
    {
        var cut = await Started();
        // An added layer counts as content, so the next New opens a tab instead of replacing this
        // document.
        await cut.Find("[data-action=add-layer]").ClickAsync(new());

        await cut.Find("[data-menu=file]").ClickAsync(new());
        await cut.Find("[data-action=new]").ClickAsync(new());
        await cut.Find("[data-field=new-name]").ChangeAsync(new() { Value = "Poster" });
        await cut.Find("[data-dialog=new] [data-action=create]").ClickAsync(new());

        // The first document keeps its default name, and the new tab takes the name typed in the
        // dialog.
        Assert.Equal(["Untitled 1", "Poster"], cut.FindAll(".evnobex-ie-tab").Select(t => t.GetAttribute("data-tab")));
        Assert.Equal("Poster", cut.Find(".evnobex-ie-tab.active").GetAttribute("data-tab"));
        // The new tab starts with a single layer of its own, not the two layers of the first
        // document.
        Assert.Equal(["Layer 1"], LayerRows(cut));
    }

    [Fact]
    public async Task A_dragged_box_is_sent_to_the_canvas_and_its_width_can_be_edited_in_the_properties()
    {
        var cut = await Started();
        await DrawBox(cut, 100, 100, 300, 200);

        // The scene's type is not known here, so its layers property is read by reflection; the
        // box sits on the one layer.
        var layers = (object[])LastRender(_module)[1]!.GetType().GetProperty("layers")!.GetValue(LastRender(_module)[1])!;
        Assert.Single(layers);
        // The width shown is 300 − 100 from the drag.
        Assert.Equal("200", cut.Find("[data-prop=width]").GetAttribute("value"));

        await cut.Find("[data-prop=width]").ChangeAsync(new() { Value = "250" });
        await Canvas(cut, e => e.OnKeyDown("Escape", false, false, false));
        // x 340 lies outside the original box, which ends at 300, but inside the widened one,
        // which ends at 350. The click therefore hits only if the width change reached the object.
        await Canvas(cut, e => e.OnPointerDown(340, 150, 0, false));
        await Canvas(cut, e => e.OnPointerUp(340, 150));
        Assert.Equal("250", cut.Find("[data-prop=width]").GetAttribute("value"));
    }

    [Fact]
    public async Task Tool_buttons_switch_the_tool_and_tell_the_canvas()
    {
        var cut = await Started();
        await cut.Find(".evnobex-ie-tool[data-tool=Ellipse]").ClickAsync(new());

        Assert.Contains("active", cut.Find(".evnobex-ie-tool[data-tool=Ellipse]").ClassList);
        Assert.Equal("Ellipse", cut.Find(".evnobex-ie-options").GetAttribute("data-options"));
        // The ellipse tool is sent to the script as draw mode.
        Assert.Equal("draw", _module.Invocations["setActiveTool"].Last().Arguments[1]);

        await cut.Find(".evnobex-ie-tool[data-tool=Pan]").ClickAsync(new());
        // Pan sends pan and grab as the two tool arguments.
        Assert.Equal(("pan", "grab"), ((string)_module.Invocations["setActiveTool"].Last().Arguments[1]!, (string)_module.Invocations["setActiveTool"].Last().Arguments[2]!));
    }

    [Fact]
    public async Task The_tool_keys_highlight_their_tool_in_the_palette()
    {
        var cut = await Started();
        // Key presses switch the tool just as the palette buttons do, and the palette follows.
        await Canvas(cut, e => e.OnKeyDown("e", false, false, false));
        Assert.Equal("Ellipse", cut.Find(".evnobex-ie-tool.active").GetAttribute("data-tool"));
        await Canvas(cut, e => e.OnKeyDown("b", false, false, false));
        Assert.Equal("Rectangle", cut.Find(".evnobex-ie-tool.active").GetAttribute("data-tool"));
    }

    [Fact]
    public async Task The_image_library_replaces_the_selected_picture_or_adds_the_chosen_ones_fitted_each_its_own_undo_step()
    {
        // Every fetched library URL yields the same bytes, and every upload reports a 1600 × 900
        // image.
        JSInterop.SetupModule("./_content/QualaRix/js/evnobexImageLibrary.js").Setup<byte[]>("fetchImageAsBytes", _ => true).SetResult([1, 2, 3]);
        _module.Setup<int[]>("uploadImage", _ => true).SetResult([1600, 900]);
        var cut = await Started();
        // The library items are given after the document exists, through a second render with new
        // parameters.
        cut.Render(p => p.Add(e => e.ImageLibraryItems, [new() { Url = "a.png" }, new() { Url = "b.png" }]));
        // Opens the library from the File menu, clicks the items at the given indexes and
        // confirms.
        async Task Choose(params int[] picks)
        {
            await cut.Find("[data-menu=file]").ClickAsync(new());
            await cut.Find("[data-action=library]").ClickAsync(new());
            foreach (var i in picks) await cut.FindAll("[data-dialog=library] .evnobex-il-item")[i].ClickAsync(new());
            await cut.Find("[data-dialog=library] .evnobex-il-btn-primary").ClickAsync(new());
        }
        // Saves through the download path and decodes the last downloaded work file.
        async Task<List<string>> SavedImages()
        {
            await cut.Find("[data-menu=file]").ClickAsync(new());
            await cut.Find("[data-action=save]").ClickAsync(new());
            var doc = BpttSerializer.DeserializeBpti((byte[])_module.Invocations["downloadBlob"].Last().Arguments[0]!)!;
            // 1600×900 fits 80 % of the 800×600 canvas at 640×360.
            Assert.All(doc.Layers.SelectMany(l => l.Objects), o => Assert.Equal((80, 120, 640, 360), (o.X, o.Y, o.Width, o.Height)));
            return doc.Layers.SelectMany(l => l.Objects).Select(o => o.ImageId!).ToList();
        }
        // The first argument of the nth uploadImage call is the id the editor gave that picture.
        string Uploaded(int nth) => (string)_module.Invocations["uploadImage"][nth].Arguments[0]!;

        await Choose(0, 1);
        Assert.Equal([Uploaded(0), Uploaded(1)], await SavedImages());

        // The click at the canvas centre selects the top picture, so the single pick that follows
        // replaces it.
        await Canvas(cut, e => e.OnPointerDown(400, 300, 0, false));
        await Canvas(cut, e => e.OnPointerUp(400, 300));
        await Choose(0);
        // The dialog closes once the choice is confirmed.
        Assert.Empty(cut.FindAll("[data-dialog=library]"));
        Assert.Equal([Uploaded(0), Uploaded(2)], await SavedImages());

        await cut.Find("[data-action=undo]").ClickAsync(new());
        Assert.Equal([Uploaded(0)], await SavedImages());
        await cut.Find("[data-action=undo]").ClickAsync(new());
        Assert.Empty(await SavedImages());
    }

    [Fact]
    public async Task Text_is_edited_in_place_and_the_committed_text_shows_in_the_properties()
    {
        var cut = await Started();
        await cut.Find(".evnobex-ie-tool[data-tool=Text]").ClickAsync(new());
        // A press with the text tool opens the inline editor in the browser.
        await Canvas(cut, e => e.OnPointerDown(50, 60, 0, false));

        Assert.Single(_module.Invocations["showInlineTextEditor"]);
        await Canvas(cut, e => e.OnInlineTextCommit("Hello there", 40));
        Assert.Equal("Hello there", cut.Find("[data-prop=text]").GetAttribute("value"));
        // The text goes onto a new layer on top of the stack, and that layer becomes the selected
        // one.
        Assert.Equal(["Text 1", "Layer 1"], LayerRows(cut));
    }

    [Fact]
    public async Task Layers_are_added_renamed_hidden_faded_and_reordered_by_drag()
    {
        var cut = await Started();
        await cut.Find("[data-action=add-layer]").ClickAsync(new());
        Assert.Equal(["Layer 2", "Layer 1"], LayerRows(cut));

        // A double click on the name opens the rename field.
        await cut.Find(".evnobex-ie-layer-row[data-layer='Layer 2'] .evnobex-ie-layer-name").DoubleClickAsync(new());
        await cut.Find("[data-field=layer-rename]").ChangeAsync(new() { Value = "Sky" });
        Assert.Equal(["Sky", "Layer 1"], LayerRows(cut));

        await cut.Find(".evnobex-ie-layer-row[data-layer=Sky] [data-action=visibility]").ClickAsync(new());
        // A hidden layer's visibility button shows the empty circle.
        Assert.Equal("○", cut.Find(".evnobex-ie-layer-row[data-layer=Sky] [data-action=visibility]").TextContent);

        // The opacity field acts on the active layer, Sky, and its row shows the value as a
        // percentage.
        await cut.Find("[data-field=layer-opacity]").ChangeAsync(new() { Value = "40" });
        Assert.Equal("40%", cut.Find(".evnobex-ie-layer-row[data-layer=Sky] .evnobex-ie-layer-opacity").TextContent);

        // Dragging the bottom row onto the top one moves it to the top of the stack.
        await cut.Find(".evnobex-ie-layer-row[data-layer='Layer 1']").DragStartAsync(new());
        await cut.Find(".evnobex-ie-layer-row[data-layer=Sky]").DropAsync(new());
        Assert.Equal(["Layer 1", "Sky"], LayerRows(cut));
    }

    [Fact]
    public async Task Deleting_a_layer_asks_first_and_the_last_layer_cannot_be_deleted()
    {
        var cut = await Started();
        // With one layer, the delete button is disabled.
        Assert.True(cut.Find("[data-action=delete-layer]").HasAttribute("disabled"));
        await cut.Find("[data-action=add-layer]").ClickAsync(new());

        await cut.Find("[data-action=delete-layer]").ClickAsync(new());
        // The confirmation names the layer that will go, which is the active one just added.
        Assert.Equal("Layer 2", cut.Find("[data-dialog=delete-layer] p").TextContent);
        // Nothing is removed until the dialog is confirmed.
        Assert.Equal(2, LayerRows(cut).Count);
        await cut.Find("[data-action=confirm-delete]").ClickAsync(new());
        Assert.Equal(["Layer 1"], LayerRows(cut));
    }

    [Fact]
    public async Task A_mask_is_created_in_the_browser_and_a_click_on_its_thumbnail_makes_it_the_paint_target()
    {
        var cut = await Started();
        await cut.Find("[data-action=add-mask]").ClickAsync(new());

        var create = Assert.Single(_module.Invocations["createMask"]);
        // The second argument of createMask is the new mask's id, which starts with "mask_".
        Assert.StartsWith("mask_", (string)create.Arguments[1]!);
        var mask = cut.Find(".evnobex-ie-layer-row [data-action=mask]");
        Assert.DoesNotContain("target", mask.ClassList);
        // A click on the thumbnail makes the mask the target that painting goes to.
        await mask.ClickAsync(new());
        Assert.Contains("target", cut.Find(".evnobex-ie-layer-row [data-action=mask]").ClassList);

        await cut.Find("[data-action=delete-mask]").ClickAsync(new());
        Assert.Empty(cut.FindAll(".evnobex-ie-layer-row [data-action=mask]"));
    }

    [Fact]
    public async Task The_history_lists_each_step_and_a_click_goes_back_to_it()
    {
        var cut = await Started();
        await DrawBox(cut, 10, 10, 110, 110);
        await DrawBox(cut, 200, 10, 300, 110);
        await cut.Find("[data-action=history]").ClickAsync(new());

        // State 0 is the new document, and each drawn box adds one state.
        Assert.Equal(["0", "1", "2"], cut.FindAll(".evnobex-ie-history-item").Select(i => i.GetAttribute("data-state")!));
        Assert.Equal("2", cut.Find(".evnobex-ie-history-item.current").GetAttribute("data-state"));

        await cut.Find(".evnobex-ie-history-item[data-state='1']").ClickAsync(new());
        Assert.Equal("1", cut.Find(".evnobex-ie-history-item.current").GetAttribute("data-state"));
        // States after the current one are kept and marked as redo until a new step replaces them.
        Assert.Contains("redo", cut.Find(".evnobex-ie-history-item[data-state='2']").ClassList);
        Assert.False(cut.Find("[data-action=redo]").HasAttribute("disabled"));
    }

    [Fact]
    public async Task Save_downloads_the_work_file_and_export_hands_the_png_to_the_page_and_downloads_it()
    {
        // The export returns three bytes, so the callback's data length can be checked.
        _module.Setup<byte[]>("exportCanvas", _ => true).SetResult([1, 2, 3]);
        var cut = await Started();

        await cut.Find("[data-menu=file]").ClickAsync(new());
        await cut.Find("[data-action=save]").ClickAsync(new());
        var download = _module.Invocations["downloadBlob"].Last();
        // The work file is downloaded as project.bpti with a generic binary content type.
        Assert.Equal(("project.bpti", "application/octet-stream"), ((string)download.Arguments[1]!, (string)download.Arguments[2]!));
        var doc = BpttSerializer.DeserializeBpti((byte[])download.Arguments[0]!);
        Assert.Equal((800.0, 600.0), (doc!.CanvasWidth, doc.CanvasHeight));

        await cut.Find("[data-menu=file]").ClickAsync(new());
        await cut.Find("[data-action=export]").ClickAsync(new());
        await cut.Find("[data-export=Png]").ClickAsync(new());
        // A single export both reaches the page through OnExport and downloads the same file name.
        Assert.Equal(("export.png", "image/png", 3), (_export!.FileName, _export.MimeType, _export.Data.Length));
        Assert.Equal("export.png", _module.Invocations["downloadBlob"].Last().Arguments[1]);
    }

    [Fact]
    public async Task Save_as_in_callback_mode_asks_for_a_name_and_hands_the_file_to_the_page()
    {
        var cut = await Started(SaveBehaviour.ReturnAsCallbackEvent);
        await cut.Find("[data-menu=file]").ClickAsync(new());
        await cut.Find("[data-action=save-as]").ClickAsync(new());

        await cut.Find("[data-field=save-name]").ChangeAsync(new() { Value = "Holiday" });
        await cut.Find("[data-dialog=save-as] [data-action=save]").ClickAsync(new());
        // In callback mode the typed name gets the .bpti extension, the first save is marked new,
        // and nothing is downloaded.
        Assert.Equal(("Holiday.bpti", ".bpti", true), (_saved!.FileName, _saved.FileExtension, _saved.IsNew));
        Assert.Empty(_module.Invocations["downloadBlob"]);
    }

    [Fact]
    public async Task An_opened_project_replaces_the_document_and_its_images_go_to_the_browser()
    {
        var source = new EditorDocument { CanvasWidth = 300, CanvasHeight = 200 };
        source.AddLayer("Back").Objects.Add(new ImageObject { ImageId = "photo", Width = 300, Height = 200 });
        source.AddLayer("Front");
        // The project is built from a real editor document, so the test sees what the serializer
        // writes.
        var bpti = BpttSerializer.BuildBptiDocument(source, "1.0.0", new());
        // The picture's data is stored under its id, the same id the image object refers to.
        bpti.Images["photo"] = "iVBORw0KGgo=";
        var cut = RenderEditor();

        // The startup input is the New dialog's, so a project opens before any document exists.
        InputOf(cut, ".bpti", startup: true).UploadFiles(InputFileContent.CreateFromBinary(BpttSerializer.SerializeBptiToBytes(bpti), "trip.bpti"));

        // Back was added first and so sits at the bottom of the stack.
        cut.WaitForAssertion(() => Assert.Equal(["Front", "Back"], LayerRows(cut)));
        Assert.Equal("300 × 200", cut.Find("[data-field=canvas-size]").TextContent);
        // Each stored picture is sent to the browser with its id and base64 data.
        Assert.Equal(["photo", "iVBORw0KGgo="], _module.Invocations["uploadImageFromBase64"].Single().Arguments);
        // Opening a project closes the New dialog.
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll("[data-dialog=new]")));
    }

    [Fact]
    public async Task A_banner_duplicated_before_the_active_one_opens_its_copy()
    {
        var template = new BannerTemplate();
        template.Banners.AddRange([new BannerFormat { Name = "A", Width = 300, Height = 250 }, new BannerFormat { Name = "B", Width = 728, Height = 90 },
            new BannerFormat { Name = "C", Width = 160, Height = 600 }]);
        var cut = RenderEditor();
        InputOf(cut, ".bptt", startup: true).UploadFiles(InputFileContent.CreateFromBinary(
            BpttSerializer.SerializeBpttToBytes(BpttSerializer.BuildBpttDocument(template, "1.0.0")), "set.bptt"));
        cut.WaitForAssertion(() => Assert.Equal(3, cut.FindAll(".evnobex-ie-banner").Count));

        // The third banner is made active before the second one is duplicated.
        await cut.FindAll(".evnobex-ie-banner")[2].ClickAsync(new());
        await cut.FindAll(".evnobex-ie-banner button[title=Duplicate]")[1].ClickAsync(new());

        Assert.Equal("B (copy)", cut.Find(".evnobex-ie-banner.active span").TextContent);
        // The copy becomes active and the canvas takes its 728 × 90 size.
        Assert.Equal("728 × 90", cut.Find("[data-field=canvas-size]").TextContent);
    }

    [Fact]
    public async Task An_imported_image_becomes_a_layer_named_after_the_file_scaled_into_the_canvas()
    {
        _module.Setup<int[]>("uploadImage", _ => true).SetResult([1600, 900]);
        var cut = await Started();

        // The menu's image input is used, so the picture goes into the document already open.
        InputOf(cut, "image/*", startup: false).UploadFiles(InputFileContent.CreateFromBinary([1, 2, 3], "beach.png", contentType: "image/png"));

        cut.WaitForAssertion(() => Assert.Equal(["beach", "Layer 1"], LayerRows(cut)));
        // Worked: 1600 × 900 fills the 800-wide canvas as 800 × 450, centred at y (600 − 450) / 2
        // = 75.
        Assert.Equal(("0", "75", "800", "450"), (cut.Find("[data-prop=x]").GetAttribute("value"), cut.Find("[data-prop=y]").GetAttribute("value"),
            cut.Find("[data-prop=width]").GetAttribute("value"), cut.Find("[data-prop=height]").GetAttribute("value")));
    }

    [Fact]
    public async Task Resizing_the_canvas_from_the_image_menu_resizes_it_in_the_browser()
    {
        var cut = await Started();
        await cut.Find("[data-menu=image]").ClickAsync(new());
        await cut.Find("[data-action=resize]").ClickAsync(new());
        await cut.Find("[data-field=resize-width]").ChangeAsync(new() { Value = "1000" });
        await cut.Find("[data-field=resize-height]").ChangeAsync(new() { Value = "500" });
        // The new size reaches the browser through resize and the size label.
        await cut.Find("[data-action=apply-resize]").ClickAsync(new());

        var resize = _module.Invocations["resize"].Last();
        Assert.Equal((1000, 500), ((int)resize.Arguments[2]!, (int)resize.Arguments[3]!));
        Assert.Equal("1000 × 500", cut.Find("[data-field=canvas-size]").TextContent);
    }

    [Fact]
    public async Task A_crop_waits_for_confirmation_and_then_shrinks_the_canvas()
    {
        var cut = await Started();
        await cut.Find(".evnobex-ie-tool[data-tool=Crop]").ClickAsync(new());
        // Worked: a drag from (100, 50) to (500, 350) marks a 400 × 300 area.
        await Canvas(cut, e => e.OnPointerDown(100, 50, 0, false));
        await Canvas(cut, e => e.OnPointerMove(500, 350, [], false));
        await Canvas(cut, e => e.OnPointerUp(500, 350));

        Assert.Contains("400 × 300", cut.Find("[data-dialog=crop]").TextContent);
        // The canvas keeps its size until the crop is applied.
        Assert.Equal("800 × 600", cut.Find("[data-field=canvas-size]").TextContent);
        await cut.Find("[data-action=apply-crop]").ClickAsync(new());
        Assert.Equal("400 × 300", cut.Find("[data-field=canvas-size]").TextContent);
        Assert.Empty(cut.FindAll("[data-dialog=crop]"));
    }

    [Fact]
    public async Task On_a_phone_the_tool_strip_and_the_layers_and_menu_sheets_show()
    {
        // The cascaded device class puts the editor in its phone layout.
        var cut = Render<EvnobexImageEditor>(p => p.AddCascadingValue("EvnobexDeviceClass", EvnobexDeviceClass.Mobile));
        await cut.Find("[data-dialog=new] [data-action=create]").ClickAsync(new());

        Assert.Empty(cut.FindAll(".evnobex-ie-toolbar"));
        // The desktop toolbar gives way to a strip of nine tool items.
        Assert.Equal(9, cut.FindAll(".evnobex-ie-mobile-tool-item").Count);
        await cut.Find("[data-action=mobile-layers]").ClickAsync(new());
        Assert.Contains("Layer 1", cut.Find("[data-sheet=layers]").TextContent);
        await cut.Find("[data-action=mobile-kebab]").ClickAsync(new());
        Assert.Contains("Export as PNG", cut.Find("[data-sheet=kebab]").TextContent);
    }

    /// <summary>The menus' hidden file inputs come first; the New dialog's own come after them.</summary>
    private static IRenderedComponent<InputFile> InputOf(IRenderedComponent<EvnobexImageEditor> cut, string accept, bool startup)
    {
        var inputs = cut.FindComponents<InputFile>().Where(i => Equals(i.Instance.AdditionalAttributes?["accept"], accept)).ToList();
        return startup ? inputs.Last() : inputs.First();
    }
}
