/*
 * Drives the image editor in embedded-host mode the way its canvas script would, calling its key
 * and pointer handlers directly with canvas units. The document is read back by pressing Ctrl+S
 * and deserializing the work file handed to OnHostSave. Each test builds objects with tool keys
 * and drags, then asserts on the saved objects' types and geometry and on undo and redo. Script
 * calls whose results the editor uses, such as flattening, clone painting or clipping, are given
 * set results on the mocked module; other calls get loose-mode defaults.
 */
using Bunit;
using Evnobex.Components.Tools;

namespace QualaRix.Tests.ImageEditor;

/// <summary>
/// The editor driven as its canvas script drives it: pointer and key callbacks in canvas units. The document is read
/// back from the work file an embedded editor hands its host on Ctrl+S.
/// </summary>
public class ImageEditorCanvasTests : BunitContext
{
    private const string Module = "./_content/QualaRix/js/evnobexImageEditor.js";
    private readonly BunitJSModuleInterop _module;
    private readonly IRenderedComponent<EvnobexImageEditor> _cut;
    /// <summary>
    /// Set by OnHostSave each time Ctrl+S is pressed, and read by Save.
    /// </summary>
    private ImageEditorHostSaveResult? _saved;

    public ImageEditorCanvasTests()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        _module = JSInterop.SetupModule(Module);
        _cut = Render<EvnobexImageEditor>(p => p
            .Add(e => e.HostMode, EditorHostMode.EmbeddedHost)
            .Add(e => e.OnHostSave, r => _saved = r));
    }

    private EvnobexImageEditor Editor => _cut.Instance;
    private Task Key(string key, bool ctrl = false, bool shift = false) => _cut.InvokeAsync(() => Editor.OnKeyDown(key, ctrl, shift, false));
    private Task Down(double x, double y) => _cut.InvokeAsync(() => Editor.OnPointerDown(x, y, 0, false));
    private Task Move(double x, double y, bool shift = false) => _cut.InvokeAsync(() => Editor.OnPointerMove(x, y, [], shift));
    private Task Up(double x, double y) => _cut.InvokeAsync(() => Editor.OnPointerUp(x, y));

    /// <summary>
    /// Only one move is sent between down and up, so the shape runs straight from the first point
    /// to the second.
    /// </summary>
    private async Task Drag(double x1, double y1, double x2, double y2, bool shift = false)
    {
        await Down(x1, y1);
        await Move(x2, y2, shift);
        await Up(x2, y2);
    }

    /// <summary>
    /// A click at the point picks the object there, then Ctrl+T shows its transform handles for the
    /// next drag.
    /// </summary>
    private async Task SelectForTransform(double x, double y)
    {
        await Down(x, y);
        await Up(x, y);
        await Key("t", ctrl: true);
    }

    /// <summary>
    /// The host callback has run by the time the Ctrl+S invoke completes, so the file can be read
    /// straight away.
    /// </summary>
    private async Task<BptiDocument> Save()
    {
        await Key("s", ctrl: true);
        Assert.NotNull(_saved);
        return BpttSerializer.DeserializeBpti(_saved!.BptiData);
    }

    /// <summary>
    /// Objects from every layer are flattened into one list, in layer order.
    /// </summary>
    private static List<BptiObject> Objects(BptiDocument doc) => doc.Layers.SelectMany(l => l.Objects).ToList();

    [Fact]
    public async Task A_dragged_box_becomes_a_rectangle_that_undo_removes_and_redo_brings_back()
    {
        // B picks the rectangle tool.
        await Key("b");
        await Drag(100, 100, 300, 200);

        var rect = Assert.Single(Objects(await Save()));
        Assert.Equal(("shape", "Rectangle"), (rect.Type, rect.ShapeType));
        // Worked: 300 − 100 gives a width of 200 and 200 − 100 gives a height of 100, with the
        // first point as the top-left corner.
        Assert.Equal((100, 100, 200, 100), (rect.X, rect.Y, rect.Width, rect.Height));
        Assert.Equal(("center", "solid"), (rect.StrokeAlignment, rect.LineDash));

        // Ctrl+Z undoes and Ctrl+Y redoes, each by one history step.
        await Key("z", ctrl: true);
        Assert.Empty(Objects(await Save()));
        await Key("y", ctrl: true);
        Assert.Single(Objects(await Save()));
    }

    [Fact]
    public async Task Shapes_under_three_units_are_not_made_and_shift_makes_a_square_from_the_longer_side()
    {
        await Key("e");
        // A 2 × 1 drag is under three units, so no ellipse is added.
        await Drag(50, 50, 52, 51);
        Assert.Empty(Objects(await Save()));

        await Key("e");
        // Worked: dx is −60 and dy is 30, so the longer side makes a 60 square. It grows left and
        // down from (100, 100), giving x 40 and y 100.
        await Drag(100, 100, 40, 130, shift: true);
        var ellipse = Assert.Single(Objects(await Save()));
        Assert.Equal((40, 100, 60, 60), (ellipse.X, ellipse.Y, ellipse.Width, ellipse.Height));
    }

    [Fact]
    public async Task The_rotation_handle_turns_the_object_and_a_rotated_object_is_hit_where_it_is_drawn()
    {
        await Key("b");
        await Drag(100, 100, 300, 200);
        // Ctrl+R switches the selected box to rotation, which shows the handle dragged next.
        await Key("r", ctrl: true);
        // The handle sits 25 above the top edge's middle; dragging it to the right of the centre turns by 90°.
        await Drag(200, 75, 300, 150);
        // The rotation is compared to six decimal places.
        Assert.Equal(90, Assert.Single(Objects(await Save())).Rotation, 6);

        // Turned, the 200×100 box covers x 150–250 and y 50–250: (120, 150) misses it, (200, 60) hits it.
        await Key("Escape");
        // (120, 150) lies inside the unturned box but outside the turned one, so nothing is
        // selected and Delete leaves the box.
        await Down(120, 150);
        await Up(120, 150);
        await Key("Delete");
        Assert.Single(Objects(await Save()));

        // (200, 60) lies above the unturned box but inside the turned one, so the click selects it
        // and Delete removes it.
        await Down(200, 60);
        await Up(200, 60);
        await Key("Delete");
        Assert.Empty(Objects(await Save()));
    }

    [Fact]
    public async Task Corner_handles_resize_keep_the_aspect_with_shift_and_never_go_below_five()
    {
        await Key("b");
        await Drag(100, 100, 300, 200);
        await Key("t", ctrl: true);

        // Worked: the bottom-right corner moves by 50 and 60, so 200 × 100 becomes 250 × 160 with
        // the top-left corner fixed.
        await Drag(300, 200, 350, 260);
        var rect = Assert.Single(Objects(await Save()));
        Assert.Equal((250, 160), (rect.Width, rect.Height));

        // Saving clears the selection for the snapshot, so the box is picked again for each handle drag.
        await SelectForTransform(200, 150);
        // Shift keeps 250:160; the axis dragged further (here y) drives the size.
        await Drag(350, 260, 360, 300, shift: true);
        rect = Assert.Single(Objects(await Save()));
        // Worked: dx is 10 and dy is 40, so the height drives: 160 + 40 = 200, and the width
        // follows as 200 × 250 / 160 = 312.5.
        Assert.Equal((312.5, 200), (rect.Width, rect.Height));

        // Dragging the top-left corner past the bottom-right one stops at 5, with the far edges fixed.
        await SelectForTransform(200, 150);
        await Drag(100, 100, 600, 600);
        rect = Assert.Single(Objects(await Save()));
        // Worked: the right edge stays at 100 + 312.5 = 412.5 and the bottom at 100 + 200 = 300,
        // so the 5-unit minimum puts the corner at (407.5, 295).
        Assert.Equal((407.5, 295, 5, 5), (rect.X, rect.Y, rect.Width, rect.Height));

        // One undo restores the size from before the last handle drag, so each drag is a single
        // history step.
        await Key("z", ctrl: true);
        rect = Assert.Single(Objects(await Save()));
        Assert.Equal((100, 100, 312.5, 200), (rect.X, rect.Y, rect.Width, rect.Height));
    }

    [Fact]
    public async Task A_pencil_stroke_is_simplified_to_its_corners()
    {
        // P picks the pencil tool.
        await Key("p");
        await Down(10, 10);
        // Points along a line (one 1 off it, within the 1.5 tolerance) drop out; the corner stays.
        foreach (var (x, y) in new[] { (30.0, 10.0), (50, 11), (70, 10), (100, 10), (100, 30), (100, 50) })
            await Move(x, y);
        await Up(100, 50);

        var path = Assert.Single(Objects(await Save()));
        Assert.Equal("path", path.Type);
        Assert.Equal(new PathPoint[] { new(10, 10), new(100, 10), new(100, 50) }, path.Points!);
        // The bounds span the kept points: x 10 to 100 and y 10 to 50.
        Assert.Equal((10, 10, 90, 40), (path.X, path.Y, path.Width, path.Height));
    }

    [Fact]
    public async Task A_clone_stroke_on_a_layer_of_shapes_flattens_it_into_an_image_and_undo_brings_the_shapes_back()
    {
        // Both calls return non-null ids, so the editor goes on to flatten the layer and paint
        // instead of stopping.
        _module.Setup<string?>("flattenLayerToImage", _ => true).SetResult("flat");
        _module.Setup<string?>("cloneStampPaint", _ => true).SetResult("before");
        await Key("b");
        await Drag(100, 100, 200, 200);
        // J picks the clone tool. The Ctrl-click at (10, 10) comes before the stroke that paints.
        await Key("j");
        await _cut.InvokeAsync(() => Editor.OnPointerDown(10, 10, 0, false, ctrl: true));
        await Drag(50, 50, 80, 80);
        // The rectangle's layer now holds a single image in place of the shape.
        Assert.Equal("image", Assert.Single(Objects(await Save())).Type);

        // The first undo takes back the painted pixels, the second the flattening.
        await Key("z", ctrl: true);
        await Key("z", ctrl: true);
        Assert.Equal("shape", Assert.Single(Objects(await Save())).Type);
    }

    [Fact]
    public async Task A_text_click_opens_inline_editing_on_a_new_layer_and_the_commit_sets_its_text()
    {
        // T picks the text tool, and the press opens inline editing without a drag.
        await Key("t");
        await Down(40, 60);

        var show = _module.VerifyInvoke("showInlineTextEditor");
        // After the first two arguments come the click point, a 200 × 40 box and the placeholder
        // "Text".
        Assert.Equal(new object?[] { 40.0, 60.0, 200.0, 40.0, "Text" }, show.Arguments.Skip(2).Take(5).ToArray());
        await _cut.InvokeAsync(() => Editor.OnInlineTextCommit("Hello", 72));

        var doc = await Save();
        Assert.Equal(["Layer 1", "Text 1"], doc.Layers.Select(l => l.Name));
        var text = Assert.Single(doc.Layers[1].Objects);
        // The committed height becomes the object's height, while the font size keeps its default
        // of 24.
        Assert.Equal(("Hello", 24.0, 72.0), (text.Text, text.FontSize!.Value, text.Height));
    }

    [Fact]
    public async Task Delete_with_a_lasso_selection_cuts_only_the_objects_it_crosses_into_their_remainders()
    {
        // The clip returns a 50 × 100 remainder at (100, 100), the part of the first box left of
        // the lasso.
        _module.Setup<ClipResult?>("clipObjectWithPolygon", _ => true)
            .SetResult(new ClipResult { X = 100, Y = 100, Width = 50, Height = 100, ImageId = "rest", SourceWidth = 50, SourceHeight = 100 });
        await Key("b");
        await Drag(100, 100, 200, 200);
        await Key("b");
        // The second box, from 400 to 500, lies clear of the lasso.
        await Drag(400, 100, 500, 200);

        // A lasso over the right half of the first box: its centre is outside, so no object is selected by it.
        await Key("w");
        // W picks the lasso. The polygon runs (160, 80), (250, 80), (250, 220), (160, 220), so the
        // first box's centre (150, 150) lies outside it.
        await Down(160, 80);
        foreach (var (x, y) in new[] { (250.0, 80.0), (250, 220), (160, 220) })
            await Move(x, y);
        await Up(160, 220);
        await Key("Delete");

        var objects = Objects(await Save());
        // Ordered by x, the remainder at 100 comes before the untouched box at 400.
        Assert.Equal(["image", "shape"], objects.OrderBy(o => o.X).Select(o => o.Type));
        var rest = objects.Single(o => o.Type == "image");
        Assert.Equal(("rest", 50.0, 100.0), (rest.ImageId, rest.Width, rest.Height));
        // Only the first box crosses the lasso, so only it is clipped.
        Assert.Single(_module.Invocations["clipObjectWithPolygon"]);

        await Key("z", ctrl: true);
        // One undo restores the whole cut, bringing back both original shapes.
        Assert.Equal(["shape", "shape"], Objects(await Save()).Select(o => o.Type));
    }
}
