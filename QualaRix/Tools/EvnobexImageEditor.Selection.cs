/*
 * Provides the editor's selection and object-editing actions: history jumps with mask-bitmap
 * restore, marching-ants selection outlines, select all, color fill, invert selection, snapping,
 * duplicating, extracting to a layer, whole and partial deletion, align/distribute, smart filters,
 * boolean shape operations and a polygon-overlap test. The methods share `_doc`, `_undoRedo`,
 * `_selectedObject`, `_activeSelectionPolygon` and `_isSelectionInverted`. Most document edits go
 * through `_undoRedo.Execute`, often bundled in a `CompositeCommand` so that one undo reverses
 * them together. Pixel work runs in the JS module from `GetJsModule`. Each action usually ends
 * with `RenderCanvas(redraw: false)` and often `StateHasChanged`.
 */
using System.Text.Json;
using Evnobex.Components;
using Evnobex.Components.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Evnobex.Components.Tools;

public partial class EvnobexImageEditor : EvnobexResponsiveComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Uploads a saved mask bitmap under its mask id. A null or empty string returns before any JS
    /// call, so that mask keeps its current pixels. The int array returned by JS is ignored.
    /// </summary>
    private async Task RestoreMaskBitmap(string maskId, string base64)
    {
        if (string.IsNullOrEmpty(base64)) return;
        var js = await GetJsModule();
        await js.InvokeAsync<int[]>("uploadImageFromBase64", maskId, base64);
    }
    /// <summary>
    /// Moves the undo/redo position to `index` and clears the selected object. It then rebuilds
    /// mask bitmaps, because mask painting lives in JS canvases rather than in `_doc`.
    /// </summary>
    private async Task GoToHistoryState(int index)
    {
        _undoRedo.GoToState(index, _doc);
        _selectedObject = null;

        // Restore mask bitmaps to match the target history position.
        // Build a map of maskId -> best base64 from the undo stack (later commands override earlier).
        var maskRestores = new Dictionary<string, string>();
        // Walks the undo stack in order, so a later paint on the same mask overwrites an earlier
        // one. For example, undo entries A1 then A2 on mask "m" leave A2's AfterBase64 for "m".
        for (int i = 0; i < _undoRedo.UndoCount; i++)
        {
            if (_undoRedo.UndoHistory[i] is MaskPaintCommand mc)
                maskRestores[mc.MaskId] = mc.AfterBase64;
        }
        // Masks painted only by commands that are now on the redo stack get the BeforeBase64 of
        // the first such command found for them. That is the state before those undone paints.
        foreach (var cmd in _undoRedo.RedoHistory)
        {
            if (cmd is MaskPaintCommand mc && !maskRestores.ContainsKey(mc.MaskId))
            {
                var undoMatch = _undoRedo.UndoHistory.OfType<MaskPaintCommand>()
                    .FirstOrDefault(c => c.MaskId == mc.MaskId);
                maskRestores[mc.MaskId] = undoMatch?.AfterBase64 ?? mc.BeforeBase64;
            }
        }
        // Every mask the map collected is re-uploaded. Masks with no paint command on either stack
        // are left untouched.
        foreach (var (maskId, base64) in maskRestores)
        {
            await RestoreMaskBitmap(maskId, base64);
        }

        // Re-sync layers to JS
        await SyncAllPresetLayersToJs();
        // Layer sync runs before the render, so the canvas draws with the restored masks and
        // layers.
        await RenderCanvas(redraw: false);
    }
    /// <summary>
    /// Stores the polygon even when no outline is shown. Marching ants start only for a real
    /// polygon of three or more points while `_hideExtras` is off. Otherwise any running ants are
    /// stopped.
    /// </summary>
    private async Task RestoreSelectionPolygon(List<PathPoint>? polygon)
    {
        _activeSelectionPolygon = polygon;
        var js = await GetJsModule();
        if (polygon != null && polygon.Count >= 3 && !_hideExtras)
        {
            var pts = polygon.Select(p => new { x = p.X, y = p.Y }).ToArray();
            await js.InvokeVoidAsync("startMarchingAnts", _canvasRef, pts);
        }
        else
        {
            await js.InvokeVoidAsync("stopMarchingAnts");
        }
    }
    private async Task SelectAll()
    {
        // Four corners in canvas coordinates, clockwise from the origin, cover the whole canvas.
        _activeSelectionPolygon = new List<PathPoint>
        {
            new(0, 0), new(_doc.CanvasWidth, 0), new(_doc.CanvasWidth, _doc.CanvasHeight), new(0, _doc.CanvasHeight)
        };
        // Select all always means a non-inverted selection.
        _isSelectionInverted = false;
        // Show marching ants around entire canvas
        var js = await GetJsModule();
        var pts = _activeSelectionPolygon.Select(p => new { x = p.X, y = p.Y }).ToArray();
        await js.InvokeVoidAsync("startMarchingAnts", _canvasRef, pts);
        StateHasChanged();
    }
    /// <summary>
    /// Fills the active selection polygon with `color` on the active layer's first `ImageObject`. A
    /// layer with no image is flattened into one first, so there are pixels to edit.
    /// </summary>
    private async Task FillSelectionWithColor(string color)
    {
        var layer = _doc.ActiveLayer;
        var imgObj = layer.Objects.OfType<ImageObject>().FirstOrDefault();
        if (imgObj == null)
        {
            // Rasterize vector objects into an image so pixel editing works
            var js2 = await GetJsModule();
            // Objects are serialized in ZOrder so the flattened image keeps their stacking.
            var jsObjs = layer.Objects.OrderBy(o => o.ZOrder).Select(SerializeObject).ToArray();
            var base64 = await js2.InvokeAsync<string?>("flattenLayerToImage",
                _canvasRef, jsObjs, (int)_doc.CanvasWidth, (int)_doc.CanvasHeight);
            // A null or empty flatten result aborts the fill, leaving the layer untouched.
            if (string.IsNullOrEmpty(base64)) return;
            var imageId = Guid.NewGuid().ToString();
            await js2.InvokeVoidAsync("uploadImageFromBase64", imageId, base64);
            imgObj = new ImageObject
            {
                X = 0, Y = 0,
                Width = _doc.CanvasWidth, Height = _doc.CanvasHeight,
                ImageId = imageId,
                SourceWidth = (int)_doc.CanvasWidth,
                SourceHeight = (int)_doc.CanvasHeight
            };
            // Replace all objects with the single flattened image
            var oldObjects = layer.Objects.ToList();
            // Each removal and the final add are separate undo entries, so undoing the
            // rasterization takes one step per original object plus one.
            foreach (var o in oldObjects)
            {
                var rem = new RemoveObjectCommand(o, layer.Id);
                _undoRedo.Execute(rem, _doc);
            }
            var add = new AddObjectCommand(imgObj, layer.Id);
            _undoRedo.Execute(add, _doc);
        }
        // Convert canvas-space polygon to image-local coordinates
        double scaleX = imgObj.Width > 0 ? imgObj.SourceWidth / imgObj.Width : 1.0;
        double scaleY = imgObj.Height > 0 ? imgObj.SourceHeight / imgObj.Height : 1.0;
        // With no active selection this stays null and is passed to JS as null.
        var selPoly = _activeSelectionPolygon?.Select(p => new {
            x = (p.X - imgObj.X) * scaleX,
            y = (p.Y - imgObj.Y) * scaleY
        }).ToArray();
        var js = await GetJsModule();
        // JS returns the pixels from before the fill as base64. A null result records no undo
        // entry.
        var beforeB64 = (await js.InvokeAsync<string>("fillSelectionWithColor", _canvasRef, imgObj.ImageId, color, selPoly));
        if (beforeB64 != null)
        {
            var afterB64 = (await js.InvokeAsync<string>("getImageAsBase64", imgObj.ImageId)) ?? "";
            // The fill is already applied in JS, so the before and after images are recorded with
            // `Push` for undo, keyed to the active layer.
            _undoRedo.Push(new CloneStampCommand(_doc.ActiveLayer.Id, beforeB64, afterB64));
        }
        await RenderCanvas(redraw: false);
        StateHasChanged();
    }
    // --- Invert Selection ---
    private async Task InvertSelection()
    {
        // Since objects are already tracked for marching ants, we invert the selection state
        // for all objects on the active layer.
        _isSelectionInverted = !_isSelectionInverted;

        // Invert which objects are selected: objects outside the old selection become selected
        foreach (var obj in _doc.ActiveLayer.Objects)
        {
            // Flips every object on the active layer, so selected and unselected swap roles.
            obj.IsSelected = !obj.IsSelected;
        }
        var newSelected = _doc.ActiveLayer.Objects.Where(o => o.IsSelected).ToList();

        // The last selected object in layer order becomes the primary selection; none selected
        // leaves it null.
        _selectedObject = newSelected.Count > 0 ? newSelected[^1] : null;

        // Update marching ants to show the inverted area
        var allObjs = _doc.ActiveLayer.Objects;
        // On an empty layer, ants stop and the method returns. The inverted flag has still been
        // toggled above.
        if (allObjs.Count == 0)
        {
            var js = await GetJsModule();
            await js.InvokeVoidAsync("stopMarchingAnts");
            return;
        }
        var polygons = new List<object>();
        // The inverted view draws the canvas border inset by one unit, plus every object outline,
        // as separate polygons in one marching-ants call.
        if (_isSelectionInverted)
        {
            // Show the inverted selection: canvas boundary + all object outlines on canvas
            polygons.Add(new object[] {
                new { x = 1.0, y = 1.0 }, new { x = _doc.CanvasWidth - 1, y = 1.0 },
                new { x = _doc.CanvasWidth - 1, y = _doc.CanvasHeight - 1 }, new { x = 1.0, y = _doc.CanvasHeight - 1 }
            });
            foreach (var obj in allObjs)
            {
                var polygon = GetObjectShapePolygon(obj);
                // Objects for which `GetObjectShapePolygon` returns null get no outline.
                if (polygon != null) polygons.Add(polygon);
            }
        }
        else
        {
            // Normal selection: show selected objects
            foreach (var obj in newSelected)
            {
                var polygon = GetObjectShapePolygon(obj);
                if (polygon != null) polygons.Add(polygon);
            }
        }
        var jsM = await GetJsModule();
        if (polygons.Count > 0)
        {
            await jsM.InvokeVoidAsync("startMarchingAnts", _canvasRef, polygons);
        }
        else
        {
            await jsM.InvokeVoidAsync("stopMarchingAnts");
        }
    }
    // --- Snap Selected Object To ---
    private async Task SnapObjectTo(int col, int row)
    {
        // Places the selected object's box on a 3×3 grid of canvas anchors. Any column or row
        // outside 0–2 keeps the current coordinate on that axis.
        var obj = _selectedObject;
        if (obj == null) return;
        _showSnapToPopup = false;
        // col: 0=left, 1=center, 2=right; row: 0=top, 1=middle, 2=bottom
        // Calculate target X, Y for the object bounding box
        double targetX, targetY;
        switch (col)
        {
            case 0: targetX = 0; break;
            // Centering example: a 1000-wide canvas and a 200-wide object give targetX
            // (1000−200)/2 = 400.
            case 1: targetX = (_doc.CanvasWidth - obj.Width) / 2; break;
            case 2: targetX = _doc.CanvasWidth - obj.Width; break;
            default: targetX = obj.X; break;
        }
        switch (row)
        {
            case 0: targetY = 0; break;
            case 1: targetY = (_doc.CanvasHeight - obj.Height) / 2; break;
            case 2: targetY = _doc.CanvasHeight - obj.Height; break;
            default: targetY = obj.Y; break;
        }
        // When both axes would move by 0.1 or less, no command is created and no undo entry is
        // added. The canvas still re-renders below.
        if (Math.Abs(targetX - obj.X) > 0.1 || Math.Abs(targetY - obj.Y) > 0.1)
        {
            var moveCmd = new MoveObjectCommand(obj.Id, obj.X, obj.Y, targetX, targetY);
            // Move linked clip mask in tandem
            var objLayer = _doc.Layers.FirstOrDefault(l => l.Objects.Contains(obj));
            // A layer whose mask is linked has its mask offset shifted by the same dx/dy. Both
            // changes go in one composite, so one undo restores object and mask together.
            if (objLayer != null && objLayer.HasMask && objLayer.IsMaskLinked)
            {
                var dx = targetX - obj.X;
                var dy = targetY - obj.Y;
                var maskOff = new MaskOffsetCommand(objLayer.Id,
                    objLayer.MaskOffsetX, objLayer.MaskOffsetY,
                    objLayer.MaskOffsetX + dx, objLayer.MaskOffsetY + dy);
                _undoRedo.Execute(new CompositeCommand("Snap", new List<IEditorCommand> { moveCmd, maskOff }), _doc);
            }
            else
            {
                _undoRedo.Execute(moveCmd, _doc);
            }
        }
        await RenderCanvas(redraw: false);
        StateHasChanged();
    }
    // --- Duplicate Selected Object ---
    private async Task DuplicateSelectedObject()
    {
        // Copies the selected object onto its own layer, offset by 10 units on each axis. `ZOrder`
        // is set to the layer's object count, which places it after the existing objects.
        if (_selectedObject == null) return;
        var layer = _doc.Layers.FirstOrDefault(l => l.Objects.Contains(_selectedObject));
        if (layer == null) return;
        // Path points and Bezier nodes are rebuilt as new instances, so editing the copy's
        // geometry does not alter the original's lists. Image copies share the same `ImageId`
        // bitmap. Other properties are assigned directly.
        EditorObject duplicate = _selectedObject switch
        {
            ImageObject img => new ImageObject
            {
                X = img.X + 10, Y = img.Y + 10, Width = img.Width, Height = img.Height,
                Rotation = img.Rotation, Opacity = img.Opacity, ZOrder = layer.Objects.Count,
                ImageId = img.ImageId, SourceWidth = img.SourceWidth, SourceHeight = img.SourceHeight,
                Crop = img.Crop, Brightness = img.Brightness, Contrast = img.Contrast,
                Saturation = img.Saturation, FlipH = img.FlipH, FlipV = img.FlipV,
            },
            ShapeObject shape => new ShapeObject
            {
                X = shape.X + 10, Y = shape.Y + 10, Width = shape.Width, Height = shape.Height,
                Rotation = shape.Rotation, Opacity = shape.Opacity, ZOrder = layer.Objects.Count,
                ShapeType = shape.ShapeType, FillColor = shape.FillColor, StrokeColor = shape.StrokeColor,
                StrokeWidth = shape.StrokeWidth, StrokeAlignment = shape.StrokeAlignment,
                CornerRadius = shape.CornerRadius,
                LineDash = shape.LineDash, ArrowStart = shape.ArrowStart, ArrowEnd = shape.ArrowEnd,
            },
            TextObject txt => new TextObject
            {
                X = txt.X + 10, Y = txt.Y + 10, Width = txt.Width, Height = txt.Height,
                Rotation = txt.Rotation, Opacity = txt.Opacity, ZOrder = layer.Objects.Count,
                Text = txt.Text, FontFamily = txt.FontFamily, FontSize = txt.FontSize,
                FontWeight = txt.FontWeight, FontStyle = txt.FontStyle, Color = txt.Color,
                TextAlign = txt.TextAlign,
                FontUrl = txt.FontUrl,
            },
            PathObject path => new PathObject
            {
                X = path.X + 10, Y = path.Y + 10, Width = path.Width, Height = path.Height,
                Rotation = path.Rotation, Opacity = path.Opacity, ZOrder = layer.Objects.Count,
                Points = path.Points.Select(pt => new PathPoint(pt.X, pt.Y)).ToList(),
                BezierNodes = path.BezierNodes?.Select(n => new BezierNode { X = n.X, Y = n.Y, Cp1X = n.Cp1X, Cp1Y = n.Cp1Y, Cp2X = n.Cp2X, Cp2Y = n.Cp2Y, IsSmooth = n.IsSmooth }).ToList(),
                StrokeColor = path.StrokeColor, StrokeWidth = path.StrokeWidth,
                IsClosed = path.IsClosed, LineCap = path.LineCap, LineJoin = path.LineJoin,
                Hardness = path.Hardness, FalloffCurve = path.FalloffCurve,
            },
            _ => null!,
        };
        // Object types outside the four handled ones produce null, and nothing is added.
        if (duplicate == null) return;
        var cmd = new AddObjectCommand(duplicate, layer.Id);
        _undoRedo.Execute(cmd, _doc);
        _doc.ClearSelection();
        duplicate.IsSelected = true;
        _selectedObject = duplicate;
        // Leaves the copy as the sole selection with move mode active, ready to drag.
        _selectionMode = _smMove;
        await RenderCanvas(redraw: false);
        StateHasChanged();
    }
    // --- Extract Selected Object to Separate Layer ---
    private async Task ExtractToSeparateLayer()
    {
        if (_selectedObject == null) return;
        var sourceLayer = _doc.Layers.FirstOrDefault(l => l.Objects.Contains(_selectedObject));
        // An object that is its layer's only object is not extracted.
        if (sourceLayer == null || sourceLayer.Objects.Count <= 1) return;
        var objToMove = _selectedObject;
        var typeName = objToMove switch { ImageObject => "Image", ShapeObject s => s.ShapeType.ToString(), TextObject => "Text", PathObject => "Path", _ => "Object" };
        // The new layer is named from the object kind and the current layer count, e.g. "Text 3"
        // when the document has three layers.
        var newLayer = new EditorLayer { Name = $"{typeName} {_doc.Layers.Count}" };
        var removeCmd = new RemoveObjectCommand(objToMove, sourceLayer.Id);
        var addLayerCmd = new AddLayerCommand(newLayer);
        var addObjCmd = new AddObjectCommand(objToMove, newLayer.Id);
        // The add-object step comes after the add-layer step that creates its target layer. One
        // undo reverses all three steps.
        var composite = new CompositeCommand("Extract to layer", new List<IEditorCommand> { removeCmd, addLayerCmd, addObjCmd });
        _undoRedo.Execute(composite, _doc);
        _doc.ClearSelection();
        objToMove.IsSelected = true;
        _selectedObject = objToMove;
        await RenderCanvas(redraw: false);
        StateHasChanged();
    }
    /// <summary>
    /// A selection polygon of three or more points takes precedence. It triggers a pixel-level
    /// partial delete and clears the polygon and ants instead of removing whole selected objects.
    /// </summary>
    private async Task DeleteSelected()
    {
        // Partial delete: cut selection out of overlapping objects
        if (_activeSelectionPolygon != null && _activeSelectionPolygon.Count >= 3)
        {
            await PartialDeleteWithPolygon(_activeSelectionPolygon);
            _activeSelectionPolygon = null;
            var js = await GetJsModule();
            await js.InvokeVoidAsync("stopMarchingAnts");
            return;
        }
        // Normal delete: whole objects
        var objsToDelete = _doc.AllSelectedObjects();
        if (objsToDelete.Count == 0) return;
        var cmds = new List<IEditorCommand>();
        foreach (var obj in objsToDelete)
        {
            // `First` throws if a selected object is not in any layer.
            var layer = _doc.Layers.First(l => l.Objects.Contains(obj));
            cmds.Add(new RemoveObjectCommand(obj, layer.Id));
        }
        var composite = new CompositeCommand("Delete selected", cmds);
        // All selected objects are removed in one composite, so a single undo restores them.
        _undoRedo.Execute(composite, _doc);
        _selectedObject = null;
        await RenderCanvas(redraw: false);
    }
    private async Task AlignObjects(AlignmentType alignType)
    {
        var selected = _doc.AllSelectedObjects();
        // Alignment needs at least two selected objects; fewer leaves everything unchanged.
        if (selected.Count < 2) return;
        var cmd = new AlignObjectsCommand(alignType, selected);
        _undoRedo.Execute(cmd, _doc);
        await RenderCanvas(redraw: false);
    }
    private async Task DistributeObjects(DistributionType distType)
    {
        var selected = _doc.AllSelectedObjects();
        // Distribution needs at least three objects, since spacing is set between the outer ones.
        if (selected.Count < 3) return;
        var cmd = new DistributeObjectsCommand(distType, selected);
        _undoRedo.Execute(cmd, _doc);
        await RenderCanvas(redraw: false);
    }
    /// <summary>
    /// Appends a smart filter to the active layer, creating the list on first use. This edits the
    /// layer directly rather than through an undo command.
    /// </summary>
    private async Task AddSmartFilter(string type)
    {
        var layer = _doc.ActiveLayer;
        layer.SmartFilters ??= new List<SmartFilter>();
        // Known filter types get one default parameter each. Any other type string gets an empty
        // parameter set.
        var defaultParams = type switch
        {
            "GaussianBlur" => new Dictionary<string, object> { ["radius"] = 5.0 },
            "Sharpen" => new Dictionary<string, object> { ["amount"] = 50.0 },
            "Noise" => new Dictionary<string, object> { ["amount"] = 20.0 },
            "Sepia" => new Dictionary<string, object> { ["intensity"] = 100.0 },
            "Vignette" => new Dictionary<string, object> { ["strength"] = 50.0 },
            _ => new Dictionary<string, object>()
        };
        layer.SmartFilters.Add(new SmartFilter { Type = type, Parameters = defaultParams });
        await RenderCanvas(redraw: false);
        StateHasChanged();
    }
    /// <summary>
    /// Reads a numeric filter parameter stored as a double, a `JsonElement` (as from deserialized
    /// JSON), or text parsed with invariant culture. For example, "2.5" gives 2.5. A missing key or
    /// unparsable text returns `defaultValue`. `GetDouble` throws for a non-numeric JSON element.
    /// </summary>
    private static double GetSmartFilterParam(SmartFilter filter, string key, double defaultValue)
    {
        if (filter.Parameters.TryGetValue(key, out var val))
        {
            if (val is double d) return d;
            if (val is JsonElement je) return je.GetDouble();
            if (double.TryParse(val?.ToString(), System.Globalization.CultureInfo.InvariantCulture, out var parsed)) return parsed;
        }
        return defaultValue;
    }
    /// <summary>
    /// Finds the path a text object is attached to by comparing the path's Guid in "N" format (32
    /// hex digits, no hyphens) with `AttachedPathId`. It searches layers in order and returns the
    /// first match.
    /// </summary>
    private object? GetAttachedPathData(TextObject text)
    {
        if (string.IsNullOrEmpty(text.AttachedPathId)) return null;
        foreach (var layer in _doc.Layers)
        {
            var path = layer.Objects.OfType<PathObject>().FirstOrDefault(p => p.Id.ToString("N") == text.AttachedPathId);
            if (path == null) continue;
            // Bezier nodes are sent when present; otherwise the plain point list is used. Both
            // shapes carry the closed flag.
            if (path.BezierNodes is { Count: > 0 })
                return new { bezier = path.BezierNodes.Select(n => new { x = n.X, y = n.Y, cp1x = n.Cp1X, cp1y = n.Cp1Y, cp2x = n.Cp2X, cp2y = n.Cp2Y }).ToArray(), closed = path.IsClosed };
            return new { points = path.Points.Select(p => new { x = p.X, y = p.Y }).ToArray(), closed = path.IsClosed };
        }
        return null;
    }
    private async Task ApplyBooleanOperation(BooleanOperation op)
    {
        var selected = _doc.AllSelectedObjects();
        // Only `ShapeObject`s count, and only the first two of them are combined. Any further
        // selected shapes stay unchanged.
        var shapes = selected.Where(o => o is ShapeObject).Cast<ShapeObject>().ToList();
        if (shapes.Count < 2) return;
        var layer = _doc.Layers.FirstOrDefault(l => l.Objects.Contains(shapes[0]));
        if (layer == null) return;
        // If the second shape's layer is not found, its removal is keyed to the first shape's
        // layer.
        var layerB = _doc.Layers.FirstOrDefault(l => l.Objects.Contains(shapes[1])) ?? layer;
        var js = await GetJsModule();
        var shapeAData = SerializeObject(shapes[0]);
        var shapeBData = SerializeObject(shapes[1]);
        var result = await js.InvokeAsync<ClipResult?>("booleanShapeOperation",
            shapeAData, shapeBData, op.ToString().ToLowerInvariant(), (int)_doc.CanvasWidth, (int)_doc.CanvasHeight);
        // A null JS result aborts with no commands executed.
        if (result == null) return;
        var cmds = new List<IEditorCommand>();
        cmds.Add(new RemoveObjectCommand(shapes[0], layer.Id));
        cmds.Add(new RemoveObjectCommand(shapes[1], layerB.Id));
        // The result is a raster image placed on the first shape's layer at its ZOrder. Both
        // source shapes are removed in the same composite, so one undo brings them back.
        var newImg = new ImageObject
        {
            X = result.X, Y = result.Y, Width = result.Width, Height = result.Height,
            ImageId = result.ImageId, SourceWidth = result.SourceWidth, SourceHeight = result.SourceHeight,
            ZOrder = shapes[0].ZOrder, Opacity = 1.0,
        };
        cmds.Add(new AddObjectCommand(newImg, layer.Id));
        var composite = new CompositeCommand($"Boolean {op}", cmds);
        _undoRedo.Execute(composite, _doc);
        _doc.ClearSelection();
        newImg.IsSelected = true;
        _selectedObject = newImg;
        _selectionMode = _smMove;
        await RenderCanvas(redraw: false);
        StateHasChanged();
    }
    // --- Partial Delete ---
    private async Task PartialDeleteWithPolygon(List<PathPoint> polygon)
    {
        var js = await GetJsModule();
        var polyPts = polygon.Select(p => new { x = p.X, y = p.Y }).ToArray();
        // Find all objects that intersect the polygon
        var commands = new List<IEditorCommand>();
        foreach (var layer in _doc.Layers.Where(l => l.IsVisible && !l.IsLocked && !l.IsPreset))
        {
            foreach (var obj in layer.Objects.ToList())
            {
                // This is a cheap bounding-box pre-check, so JS clipping runs only for likely
                // overlaps.
                if (!ObjectIntersectsPolygon(obj, polygon)) continue;
                var objData = SerializeObject(obj);
                var clipResult = await js.InvokeAsync<ClipResult?>("clipObjectWithPolygon",
                    objData, polyPts, (int)_doc.CanvasWidth, (int)_doc.CanvasHeight);
                // Remove the original
                commands.Add(new RemoveObjectCommand(obj, layer.Id));
                // A null clip result leaves only the removal, so the object is deleted entirely. A
                // remainder keeps ZOrder and opacity, with rotation reset to 0.
                if (clipResult != null)
                {
                    // Add back the clipped remainder
                    var remainder = new ImageObject
                    {
                        X = clipResult.X, Y = clipResult.Y, Width = clipResult.Width, Height = clipResult.Height,
                        ImageId = clipResult.ImageId, SourceWidth = clipResult.SourceWidth, SourceHeight = clipResult.SourceHeight,
                        ZOrder = obj.ZOrder, Opacity = obj.Opacity, Rotation = 0,
                    };
                    commands.Add(new AddObjectCommand(remainder, layer.Id));
                }
            }
        }
        // All removals and replacements form one composite, so one undo restores every clipped
        // object. With no hits, nothing is recorded.
        if (commands.Count > 0)
        {
            var composite = new CompositeCommand("Partial delete", commands);
            _undoRedo.Execute(composite, _doc);
        }
        // Selection is cleared even when no object was clipped.
        _selectedObject = null;
        _doc.ClearSelection();
        await RenderCanvas(redraw: false);
    }
    /// <summary>
    /// Tests the object's axis-aligned box, ignoring rotation, against the polygon. It returns true
    /// if any box corner or the box center lies in the polygon, or any polygon vertex lies in the
    /// box (edges inclusive). It also returns true if any polygon edge crosses a box edge, which
    /// catches overlaps where no vertex lies inside the other shape.
    /// </summary>
    private bool ObjectIntersectsPolygon(EditorObject obj, List<PathPoint> polygon)
    {
        // Check if AABB of the object intersects the polygon by testing corners
        var corners = new[]
        {
            new PathPoint(obj.X, obj.Y),
            new PathPoint(obj.X + obj.Width, obj.Y),
            new PathPoint(obj.X, obj.Y + obj.Height),
            new PathPoint(obj.X + obj.Width, obj.Y + obj.Height),
            new PathPoint(obj.X + obj.Width / 2, obj.Y + obj.Height / 2),
        };
        foreach (var corner in corners)
        {
            if (PointInPolygon(corner.X, corner.Y, polygon)) return true;
        }
        // Also check if any polygon corner is inside the object AABB
        foreach (var pt in polygon)
        {
            if (pt.X >= obj.X && pt.X <= obj.X + obj.Width && pt.Y >= obj.Y && pt.Y <= obj.Y + obj.Height) return true;
        }
        // Check edge intersections
        for (int i = 0; i < polygon.Count; i++)
        {
            var a = polygon[i];
            // The modulo closes the polygon: for the last vertex, i+1 wraps to index 0.
            var b = polygon[(i + 1) % polygon.Count];
            if (SegmentsIntersect(a.X, a.Y, b.X, b.Y, obj.X, obj.Y, obj.X + obj.Width, obj.Y) ||
                SegmentsIntersect(a.X, a.Y, b.X, b.Y, obj.X + obj.Width, obj.Y, obj.X + obj.Width, obj.Y + obj.Height) ||
                SegmentsIntersect(a.X, a.Y, b.X, b.Y, obj.X, obj.Y + obj.Height, obj.X + obj.Width, obj.Y + obj.Height) ||
                SegmentsIntersect(a.X, a.Y, b.X, b.Y, obj.X, obj.Y, obj.X, obj.Y + obj.Height))
                return true;
        }
        return false;
    }
}
