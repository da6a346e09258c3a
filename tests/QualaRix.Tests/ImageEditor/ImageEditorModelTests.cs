/*
 * Tests the editor's document model without rendering anything. Commands run through UndoRedoStack
 * against an EditorDocument, and each test checks both what a command changed and what undo, redo
 * or GoToState restore. OneLayer and Box build the smallest document and shapes. The layers hold
 * these same instances, so the assertions read exactly the objects the commands changed.
 */
using Evnobex.Components.Tools;

namespace QualaRix.Tests.ImageEditor;

/// <summary>The document, its hit testing and the history the editor's commands go through.</summary>
public class ImageEditorModelTests
{
    private static (EditorDocument Doc, EditorLayer Layer) OneLayer()
    {
        var doc = new EditorDocument();
        return (doc, doc.AddLayer("Layer 1"));
    }

    private static ShapeObject Box(double x, double y, double w, double h, int z = 0) =>
        new() { X = x, Y = y, Width = w, Height = h, ZOrder = z };

    [Fact]
    public void GoToState_undoes_and_redoes_to_a_state_and_a_new_command_drops_what_could_be_redone()
    {
        var (doc, layer) = OneLayer();
        var box = Box(0, 0, 10, 10);
        var history = new UndoRedoStack();
        history.Execute(new AddObjectCommand(box, layer.Id), doc);
        history.Execute(new MoveObjectCommand(box.Id, 0, 0, 20, 30), doc);
        history.Execute(new RotateObjectCommand(box.Id, 0, 45), doc);

        history.GoToState(1, doc);
        // Going back to state 1 keeps only the add, so the box is at (0,0) with no rotation.
        Assert.Equal((1, 0.0, 0.0, 0.0), (history.UndoCount, box.X, box.Y, box.Rotation));
        // The redo history lists the undone steps in the order they would be redone.
        Assert.Equal(["Move", "Rotate"], history.RedoHistory.Select(c => c.Description));

        // A state past the end goes to the last one, 3, so the move and rotate are back.
        history.GoToState(99, doc);
        Assert.Equal((3, 20.0, 30.0, 45.0), (history.UndoCount, box.X, box.Y, box.Rotation));

        history.GoToState(0, doc);
        Assert.Empty(layer.Objects);
        // At state 0 there is nothing left to undo, and Undo returns null.
        Assert.Null(history.Undo(doc));

        history.Redo(doc);
        // Redo puts the box back, then a new command clears everything that could still have been
        // redone.
        history.Execute(new ResizeObjectCommand(box.Id, 0, 0, 10, 10, 5, 5, 50, 50), doc);
        Assert.Empty(history.RedoHistory);
        Assert.Null(history.Redo(doc));
        Assert.Equal(["Add shape", "Resize"], history.UndoHistory.Select(c => c.Description));
    }

    [Fact]
    public void A_composite_undoes_in_reverse_so_an_object_moved_to_a_new_layer_returns_to_its_place()
    {
        var (doc, source) = OneLayer();
        var a = Box(0, 0, 10, 10);
        var b = Box(20, 0, 10, 10);
        source.Objects.AddRange([a, b]);
        var target = new EditorLayer { Name = "A" };
        var history = new UndoRedoStack();

        // The steps run in order: remove a from the source, add the layer, which becomes active at
        // index 1, then put a on it.
        history.Execute(new CompositeCommand("Extract", [new RemoveObjectCommand(a, source.Id), new AddLayerCommand(target), new AddObjectCommand(a, target.Id)]), doc);
        Assert.Equal((1, 2), (doc.ActiveLayerIndex, doc.Layers.Count));
        Assert.Equal([b], source.Objects);

        // Undo runs the three steps in reverse, so a returns to its old place before b and the
        // layer is removed, leaving index 0 active.
        history.Undo(doc);
        Assert.Equal([a, b], source.Objects);
        Assert.Equal((0, 1), (doc.ActiveLayerIndex, doc.Layers.Count));
    }

    [Fact]
    public void Removing_and_reordering_layers_keep_the_active_layer_and_undo_restores_the_index()
    {
        var doc = new EditorDocument();
        var bottom = doc.AddLayer("bottom");
        var middle = doc.AddLayer("middle");
        var top = doc.AddLayer("top");
        var history = new UndoRedoStack();

        // Removing bottom keeps top active, even though top's index drops from 2 to 1.
        history.Execute(new RemoveLayerCommand(bottom.Id), doc);
        Assert.Same(top, doc.ActiveLayer);
        // Moving index 1 to index 0 puts top below middle, and top stays active.
        history.Execute(new ReorderLayerCommand(1, 0), doc);
        Assert.Equal([top, middle], doc.Layers);
        Assert.Same(top, doc.ActiveLayer);

        history.Undo(doc);
        // Two undos restore both the original order and top as the active layer.
        history.Undo(doc);
        Assert.Equal([bottom, middle, top], doc.Layers);
        Assert.Same(top, doc.ActiveLayer);
    }

    [Fact]
    public void Hit_testing_takes_the_topmost_visible_object_turned_by_its_rotation_and_lines_by_distance()
    {
        var (doc, lower) = OneLayer();
        var under = Box(0, 0, 100, 100, z: 5);
        lower.Objects.Add(under);
        var upper = doc.AddLayer("Upper");
        var rotated = Box(100, 100, 200, 100);
        rotated.Rotation = 90;
        var line = new ShapeObject { ShapeType = ShapeType.Line, X = 0, Y = 300, Width = 100, Height = -100, StrokeWidth = 2 };
        upper.Objects.AddRange([rotated, line]);

        // Turned by 90° the 200×100 box covers x 150–250, y 50–250.
        Assert.Same(rotated, doc.HitTest(200, 60));
        // (120,150) is inside the unturned box, which spans x 100–300 and y 100–200, but outside
        // the turned one.
        Assert.Null(doc.HitTest(120, 150));
        // The line runs from (0,300) to (100,200): 4 units either side of it count.
        Assert.Same(line, doc.HitTest(52, 250));
        // (56,256) is (56 + 256 − 300) / √2 ≈ 8.5 from the line, while (52,250) is only about 1.4
        // from it.
        Assert.Null(doc.HitTest(56, 256));

        var cover = Box(0, 0, 100, 100);
        upper.Objects.Add(cover);
        // The upper layer wins over under, even though under has the higher ZOrder, so layer order
        // is decided first.
        Assert.Same(cover, doc.HitTest(50, 50));
        upper.IsVisible = false;
        // Objects on a hidden layer are skipped, so the hit falls through to the lower layer.
        Assert.Same(under, doc.HitTest(50, 50));
    }

    [Fact]
    public void Align_and_distribute_use_the_selection_bounds_and_undo_puts_the_objects_back()
    {
        var (doc, _) = OneLayer();
        var a = Box(0, 0, 10, 10);
        var b = Box(50, 40, 30, 10);
        var c = Box(200, 20, 20, 10);
        var history = new UndoRedoStack();

        history.Execute(new AlignObjectsCommand(AlignmentType.Right, [a, b, c]), doc);
        // The selection's right edge is 200 + 20 = 220, and each object moves so its right edge
        // lands there: 220 − 10, 220 − 30 and 220 − 20.
        Assert.Equal([210.0, 190.0, 200.0], new[] { a.X, b.X, c.X });
        history.Undo(doc);

        // 0–220 holds 60 of width, so the two gaps are 80 each.
        history.Execute(new DistributeObjectsCommand(DistributionType.Horizontal, [c, a, b]), doc);
        // Objects are ordered by position, not by list order: a stays at 0, b goes to 10 + 80 = 90
        // and c stays at 200.
        Assert.Equal([0.0, 90.0, 200.0], new[] { a.X, b.X, c.X });
        history.Execute(new AlignObjectsCommand(AlignmentType.CenterV, [a, b, c]), doc);
        // The selection spans y 0 to 50 (b's 40 + 10), so the centre is 25, and each 10-high
        // object moves to y 20.
        Assert.Equal([20.0, 20.0, 20.0], new[] { a.Y, b.Y, c.Y });

        // Going to state 0 undoes the distribute and the align, after the earlier undo of the
        // right align.
        history.GoToState(0, doc);
        Assert.Equal([(0.0, 0.0), (50.0, 40.0), (200.0, 20.0)], new[] { (a.X, a.Y), (b.X, b.Y), (c.X, c.Y) });
    }

    [Fact]
    public void Replacing_a_layers_objects_and_moving_path_nodes_are_undone_to_the_exact_before_state()
    {
        var (doc, layer) = OneLayer();
        var old = Box(0, 0, 10, 10);
        layer.Objects.Add(old);
        var path = new PathObject { BezierNodes = [new() { X = 0, Y = 0 }, new() { X = 10, Y = 0, Cp1X = 5, Cp1Y = -5, IsSmooth = true }] };
        layer.Objects.Add(path);
        var history = new UndoRedoStack();
        var image = new ImageObject { ImageId = "flat" };

        // Index 0 picks the layer, and its whole object list is swapped in one undoable step.
        history.Execute(new ReplaceLayerObjectsCommand(0, [image], "Eraser"), doc);
        Assert.Equal([image], layer.Objects);
        history.Undo(doc);
        Assert.Equal([old, path], layer.Objects);

        var before = path.BezierNodes!;
        var after = new List<BezierNode> { new() { X = 0, Y = 0 }, new() { X = 30, Y = 10, Cp1X = 25, Cp1Y = 5, IsSmooth = true } };
        history.Execute(new MoveBezierNodeCommand(path.Id, before, 0, -5, 10, 5, after, 0, 0, 30, 10), doc);
        // Changing the caller's list after Execute doesn't reach the path, as the next check
        // shows, so the command keeps its own nodes.
        after[1].X = 999;
        Assert.Equal((30.0, 30.0), (path.BezierNodes![1].X, path.Width));
        history.Undo(doc);
        // Undo restores the earlier nodes together with the earlier bounds passed to the command,
        // here Y = −5.
        Assert.Equal((10.0, -5.0, true), (path.BezierNodes![1].X, path.Y, path.BezierNodes[1].IsSmooth));
    }
}
