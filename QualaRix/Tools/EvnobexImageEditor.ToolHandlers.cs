/*
 * Handles the editor's pointer-driven tools: calligraphy strokes, eraser, shapes, text placement
 * and inline editing, crop, freehand and polygon lasso, the liquify modal, undo/redo and history
 * thumbnails. Most tools follow a Start/Continue/End sequence: Continue only draws a transient
 * preview on the canvas overlay through the JS module, and End builds document objects and commits
 * them through _undoRedo so they can be undone, then clears the overlay and re-renders. Drag
 * coordinates, point lists, the _isDragging and _isCreating flags and _selectedObject are shared
 * fields that these steps hand between each other. Pixel work for liquify, erasing and masks
 * happens in JS, while .NET keeps only the image ids that JS registers.
 */
using System.Globalization;
using System.Text.Json;
using Evnobex.Services;
using QualaRix.ServerMonitor;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Evnobex.Components.Tools;

public partial class EvnobexImageEditor
{
    // --- Drawing tools ---

    private async Task ContinueCalligraphyDraw(double x, double y)
    {
        // The point is recorded before the obscured check, so the committed stroke keeps its full
        // path even when the preview is skipped.
        _currentDrawPoints.Add(new PathPoint(x, y));

        // Skip rendering when the affected area is hidden behind an opaque layer above
        if (IsActiveLayerObscured())
            return;

        var module = await GetJsModule();
        // Only X and Y are projected, and the whole list gathered so far is sent on every move.
        var pressures = _currentDrawPoints.Select(p => new { p.X, p.Y }).ToArray();
        await module.InvokeVoidAsync("drawCalligraphyOverlay", _canvasRef, pressures, _drawColor, _drawWidth, _calligraphyNibAngle, _calligraphyNibWidth);
    }

    private async Task EndCalligraphyDraw()
    {
        // Fewer than two points, as from a click without movement, ends the drag without adding an
        // object.
        if (_currentDrawPoints.Count < 2) { _isDragging = false; return; }

        // A separate list is made because _currentDrawPoints is the working buffer for the next
        // stroke.
        var points = new List<PathPoint>(_currentDrawPoints);
        double minX = points.Min(p => p.X), minY = points.Min(p => p.Y);
        double maxX = points.Max(p => p.X), maxY = points.Max(p => p.Y);

        // The box is padded by stroke width times nib width so the broad nib fits; for example,
        // width 4 and nib 2 give pad 8, so points spanning X 100 to 150 produce X = 92 and Width =
        // 66.
        double pad = _drawWidth * _calligraphyNibWidth;

        // The nib angle is stored in Hardness, truncated to int, and the nib width goes into
        // FalloffCurve as text, for example "calligraphy:1.5". The invariant culture keeps '.' as
        // the decimal separator in every locale, and the size floor of 1 keeps the box non-empty.
        var pathObj = new PathObject
        {
            X = minX - pad,
            Y = minY - pad,
            Width = Math.Max(maxX - minX + pad * 2, 1),
            Height = Math.Max(maxY - minY + pad * 2, 1),
            Points = points,
            StrokeColor = _drawColor,
            StrokeWidth = _drawWidth,
            Hardness = (int)_calligraphyNibAngle,
            FalloffCurve = "calligraphy:" + _calligraphyNibWidth.ToString(CultureInfo.InvariantCulture)
        };
        // The ZOrder is set to the current object count, one past the indices already in use when
        // they run 0..n-1.
        pathObj.ZOrder = _doc.ActiveLayer.Objects.Count;

        var cmd = new AddObjectCommand(pathObj, _doc.ActiveLayer.Id);
        // Going through the undo manager makes the stroke one undoable step.
        _undoRedo.Execute(cmd, _doc);
        _doc.ClearSelection();
        pathObj.IsSelected = true;
        _selectedObject = pathObj;
        _selectionMode = _smMove;

        var module = await GetJsModule();
        // The preview is cleared before the committed object is rendered, so the stroke is not
        // shown twice.
        await module.InvokeVoidAsync("clearOverlay", _canvasRef);
        await RenderCanvas();
        _isDragging = false;
        StateHasChanged();
    }

    private async Task OpenLiquifyModal()
    {
        // There is nothing to liquify on a missing or empty layer, so the modal never opens.
        if (_doc.ActiveLayer == null || _doc.ActiveLayer.Objects.Count == 0) return;
        _showLiquifyModal = true;
        _liquifyShowMesh = false;
        StateHasChanged();
        // The short pause after StateHasChanged gives the renderer time to show the modal, so that
        // _liquifyCanvasRef points at its canvas before JS init.
        await Task.Delay(50);

        var module = await GetJsModule();
        // Objects are sent in ascending ZOrder, wrapped in an object with an Objects property.
        var serializedObjects = new { Objects = _doc.ActiveLayer.Objects.OrderBy(o => o.ZOrder).Select(SerializeObject).ToArray() };
        await module.InvokeVoidAsync("liquifyInit", _liquifyCanvasRef, serializedObjects,
            (int)_doc.CanvasWidth, (int)_doc.CanvasHeight, _liquifyMeshDensity);
    }

    private async Task LiquifyReset()
    {
        var module = await GetJsModule();
        await module.InvokeVoidAsync("liquifyReset", _liquifyCanvasRef, _liquifyMeshDensity);
    }

    private async Task OnLiquifyPointerDown(PointerEventArgs e)
    {
        // Pointer down starts the drag and applies the brush once with identical from and to
        // points, so a click alone deforms in place.
        _isLiquifyDragging = true;
        (double x, double y) = GetLiquifyCanvasCoords(e);
        _liquifyLastX = x;
        _liquifyLastY = y;

        var module = await GetJsModule();
        // The enum name is lower-cased for JS, and strength is turned from a percentage into a
        // fraction, so 50 becomes 0.5.
        await module.InvokeVoidAsync("liquifyBrush", _liquifyCanvasRef, x, y, x, y,
            _liquifyBrushMode.ToString().ToLowerInvariant(), _liquifyBrushSize,
            _liquifyBrushStrength / 100.0, _liquifyShowMesh);
    }

    private async Task OnLiquifyPointerMove(PointerEventArgs e)
    {
        // Moves without a pressed pointer are ignored.
        if (!_isLiquifyDragging) return;
        (double x, double y) = GetLiquifyCanvasCoords(e);

        var module = await GetJsModule();
        // The brush is applied along the segment from the previous pointer position to the current
        // one.
        await module.InvokeVoidAsync("liquifyBrush", _liquifyCanvasRef, _liquifyLastX, _liquifyLastY, x, y,
            _liquifyBrushMode.ToString().ToLowerInvariant(), _liquifyBrushSize,
            _liquifyBrushStrength / 100.0, _liquifyShowMesh);

        // The last position is updated only after the call, so the next segment starts where this
        // one ended.
        _liquifyLastX = x;
        _liquifyLastY = y;
    }

    private void OnLiquifyPointerUp(PointerEventArgs e)
    {
        _isLiquifyDragging = false;
    }

    // Compute canvas coordinates from pointer event offsets relative to the displayed canvas element
    private (double X, double Y) GetLiquifyCanvasCoords(PointerEventArgs e)
    {
        // Offsets are returned unscaled, so they match canvas pixels only while the element is
        // shown at its internal size.
        var relX = e.OffsetX;
        var relY = e.OffsetY;
        return (relX, relY);
    }

    private async Task ApplyLiquify()
    {
        // The modal is closed before applying, so a failed apply below also leaves it closed with
        // the document unchanged.
        _showLiquifyModal = false;

        var module = await GetJsModule();

        // Generate a GUID that both JS and .NET will use as the image ID.
        // JS registers the bitmap under this ID; .NET creates the ImageObject with the same ID.
        var imageId = Guid.NewGuid().ToString("N");

        // The same id is passed to JS and stored on the ImageObject, which links the .NET object
        // to the bitmap that JS registers.
        bool success = await module.InvokeAsync<bool>("liquifyApply", _liquifyCanvasRef, imageId);
        if (!success) return;

        // The result covers the whole canvas from the origin.
        var imageObj = new ImageObject
        {
            ImageId = imageId,
            X = 0, Y = 0,
            Width = _doc.CanvasWidth,
            Height = _doc.CanvasHeight,
            ZOrder = 0
        };

        var layer = _doc.ActiveLayer!;
        var innerCmds = new List<IEditorCommand>();
        // The snapshot with ToList keeps the command list independent of the live collection,
        // which executing these commands changes.
        foreach (var obj in _doc.ActiveLayer!.Objects.ToList())
            innerCmds.Add(new RemoveObjectCommand(obj, layer.Id));
        innerCmds.Add(new AddObjectCommand(imageObj, layer.Id));

        // One composite command lets a single undo remove the liquified image and bring back every
        // original object.
        var compositeCmd = new CompositeCommand("Liquify", innerCmds);
        _undoRedo.Execute(compositeCmd, _doc);
        _doc.ClearSelection();
        _selectedObject = imageObj;
        imageObj.IsSelected = true;
        await RenderCanvas();
        StateHasChanged();
    }

    private void CancelLiquify()
    {
        _showLiquifyModal = false;
        StateHasChanged();
    }

    private async Task ApplyEraserToLayer(EditorLayer layer)
    {
        var module = await GetJsModule();

        // An empty layer has nothing to erase, so only the drag and the preview are ended.
        if (layer.Objects.Count == 0)
        {
            _isDragging = false;
            await module.InvokeVoidAsync("clearOverlay", _canvasRef);
            return;
        }

        var objects = layer.Objects.OrderBy(o => o.ZOrder).Select(SerializeObject).ToArray();
        var points = _currentDrawPoints.Select(p => new { p.X, p.Y }).ToArray();
        // The eraser radius is three times the draw width, so width 5 erases within 15 pixels.
        var radius = _drawWidth * 3;

        var result = await module.InvokeAsync<EraserResult?>(
            "applyEraserToLayer", objects, points, radius, (int)_doc.CanvasWidth, (int)_doc.CanvasHeight, _eraserFeather);

        await module.InvokeVoidAsync("clearOverlay", _canvasRef);

        var newObjects = new List<EditorObject>();
        // A null result leaves newObjects empty, so the layer is replaced with no objects.
        if (result != null)
        {
            newObjects.Add(new ImageObject
            {
                X = result.X, Y = result.Y, Width = result.Width, Height = result.Height,
                ImageId = result.ImageId, ZOrder = 0
            });
        }

        // The layer is addressed by its index, and all its objects are replaced by at most one
        // flattened image in a single undoable step.
        var cmd = new ReplaceLayerObjectsCommand(_doc.Layers.IndexOf(layer), newObjects, "Eraser");
        _undoRedo.Execute(cmd, _doc);
        _selectedObject = null;
        _doc.ClearSelection();
        await RenderCanvas();
        _isDragging = false;
        StateHasChanged();
    }

    // --- Shape creation ---
    private void StartShapeCreate(double x, double y)
    {
        _isCreating = true;
        _dragStartX = x; _dragStartY = y;
        // The last position starts at the drag origin, so an End with no move sees zero size and
        // is discarded.
        _dragLastX = x; _dragLastY = y;
    }

    private async Task ContinueShapeCreate(double x, double y, bool shift = false)
    {
        _dragLastX = x; _dragLastY = y;
        // The last position is stored before the obscured check, so End still uses the newest
        // point when the preview is skipped.
        if (IsActiveLayerObscured()) return;

        var module = await GetJsModule();
        // The preview snaps the same way EndShapeCreate does, so the preview matches the committed
        // shape.
        double snapX = Snap(x), snapY = Snap(y);
        double snapStartX = Snap(_dragStartX), snapStartY = Snap(_dragStartY);

        // Unlisted tools fall back to a rectangle preview.
        string type = _activeTool switch
        {
            EditorTool.Rectangle => "rectangle",
            EditorTool.Ellipse => "ellipse",
            EditorTool.Triangle => "triangle",
            EditorTool.Line => "line",
            EditorTool.Arrow => _asArrow,
            _ => "rectangle"
        };

        double rx, ry, rw, rh;
        // Lines and arrows keep a signed width and height to preserve direction; for example,
        // dragging from (100,100) to (60,80) gives w = -40 and h = -20.
        if (type == "line" || type == _asArrow)
        {
            rx = snapStartX; ry = snapStartY;
            rw = snapX - snapStartX; rh = snapY - snapStartY;
        }
        else
        {
            // Other shapes are normalised to a top-left corner with positive size.
            rx = Math.Min(snapStartX, snapX);
            ry = Math.Min(snapStartY, snapY);
            rw = Math.Abs(snapX - snapStartX);
            rh = Math.Abs(snapY - snapStartY);
            // Shift makes a square from the larger side, anchored at the start corner; for
            // example, start (100,100) and pointer (70,140) give rw = 30 and rh = 40, so s = 40,
            // rx = 60 and ry = 100.
            if (shift)
            {
                double s = Math.Max(rw, rh);
                rw = s; rh = s;
                if (snapX < snapStartX) rx = snapStartX - s;
                if (snapY < snapStartY) ry = snapStartY - s;
            }
        }

        // Lines and arrows are drawn at least 2 pixels wide; other shapes use the stroke width as
        // set.
        double drawStroke = (type == "line" || type == _asArrow) ? Math.Max(_strokeWidth, 2) : _strokeWidth;
        await module.InvokeVoidAsync("drawOverlayShape", _canvasRef, type, rx, ry, rw, rh,
            _foregroundColor, _strokeColor, drawStroke, _lineBrushType);
    }

    private async Task EndShapeCreate(double x, double y)
    {
        // Use the last drag position for endpoints (pointerup position may differ on some browsers)
        double ex = Snap(_dragLastX), ey = Snap(_dragLastY);
        // The start is snapped here exactly as in the preview, so the committed geometry equals
        // what was last shown.
        double snapStartX = Snap(_dragStartX), snapStartY = Snap(_dragStartY);
        // Unlisted tools fall back to a rectangle, matching the preview.
        var shapeType = _activeTool switch
        {
            EditorTool.Rectangle => ShapeType.Rectangle,
            EditorTool.Ellipse => ShapeType.Ellipse,
            EditorTool.Triangle => ShapeType.Triangle,
            EditorTool.Line => ShapeType.Line,
            EditorTool.Arrow => ShapeType.Arrow,
            _ => ShapeType.Rectangle
        };
        double x2 = ex, y2 = ey;

        double sx, sy, sw, sh;
        if (shapeType == ShapeType.Line || shapeType == ShapeType.Arrow)
        {
            sx = snapStartX; sy = snapStartY;
            sw = x2 - snapStartX; sh = y2 - snapStartY;
        }
        else
        {
            sx = Math.Min(snapStartX, x2);
            sy = Math.Min(snapStartY, y2);
            sw = Math.Abs(x2 - snapStartX);
            sh = Math.Abs(y2 - snapStartY);
            // This method takes no shift argument, so the square constraint comes from the
            // _lastShift field.
            if (_lastShift)
            {
                double s = Math.Max(sw, sh);
                sw = s; sh = s;
                if (x2 < snapStartX) sx = snapStartX - s;
                if (y2 < snapStartY) sy = snapStartY - s;
            }
        }

        // Only when both sides are under 3 pixels is the gesture treated as a click and dropped; a
        // 2×50 rectangle is kept. Abs is needed because line sizes can be negative.
        if (Math.Abs(sw) < 3 && Math.Abs(sh) < 3)
        {
            _isCreating = false;
            return;
        }

        var activeLayer = _doc.ActiveLayer;
        // With an active mask the shape is painted into the mask bitmap in black, with its
        // position shifted by the mask offset, and no object is created.
        if (activeLayer.HasMask && activeLayer.IsMaskActive && !string.IsNullOrEmpty(activeLayer.MaskImageId))
        {
            var module = await GetJsModule();
            var maskId = activeLayer.MaskImageId;
            // Base64 snapshots are taken before and after painting so undo and redo can restore
            // the mask bitmap; a null read becomes an empty string.
            var beforeB64 = await module.InvokeAsync<string>("getImageAsBase64", maskId) ?? "";
            double mox = activeLayer.MaskOffsetX, moy = activeLayer.MaskOffsetY;
            await module.InvokeVoidAsync("paintShapeToMask", maskId, shapeType.ToString(),
                sx - mox, sy - moy, sw, sh, "#000000", _strokeWidth,
                (int)_doc.CanvasWidth, (int)_doc.CanvasHeight);
            var afterB64 = await module.InvokeAsync<string>("getImageAsBase64", maskId) ?? "";
            // The command is recorded with Push after JS has already painted, rather than through
            // Execute.
            _undoRedo.Push(new MaskPaintCommand("Shape to mask", maskId, beforeB64) { AfterBase64 = afterB64 });
            await module.InvokeVoidAsync("clearOverlay", _canvasRef);
            await RenderCanvas();
            return;
        }

        // The stroke width follows the same 2-pixel minimum for lines and arrows as the preview.
        var shape = new ShapeObject
        {
            X = sx, Y = sy, Width = sw, Height = sh,
            ShapeType = shapeType,
            FillColor = _foregroundColor,
            StrokeColor = _strokeColor,
            StrokeWidth = shapeType == ShapeType.Line || shapeType == ShapeType.Arrow ? Math.Max(_strokeWidth, 2) : _strokeWidth,
            StrokeAlignment = _strokeAlignment,
            LineDash = _lineBrushType,
            ArrowStart = shapeType == ShapeType.Arrow ? _arrowStartStyle : _asNone,
            ArrowEnd = shapeType == ShapeType.Arrow ? _arrowEndStyle : _asArrow
        };
        // In banner mode with sync editing on, the shape goes through the shared-asset helper;
        // otherwise it is added to the active layer as a normal undoable command.
        if (IsBannerMode && _bannerTemplate?.SyncEditing == true)
        {
            await AddObjectAsBannerSharedAsset(shape, shapeType.ToString());
        }
        else
        {
            shape.ZOrder = _doc.ActiveLayer.Objects.Count;
            var cmd = new AddObjectCommand(shape, _doc.ActiveLayer.Id);
            _undoRedo.Execute(cmd, _doc);
        }
        _doc.ClearSelection();
        shape.IsSelected = true;
        _selectedObject = shape;
        _selectionMode = _smMove;
        // After one shape is created the tool switches back to Select.
        await SetTool(EditorTool.Select);
        var m = await GetJsModule();
        await m.InvokeVoidAsync("clearOverlay", _canvasRef);
        await RenderCanvas();
        StateHasChanged();
    }

    // --- Text ---
    private async Task PlaceText(double x, double y)
    {
        // Single-click on existing text → edit it in place
        if (_doc.HitTest(x, y) is TextObject existingText)
        {
            _doc.ClearSelection();
            existingText.IsSelected = true;
            _selectedObject = existingText;
            await StartInlineTextEdit(existingText);
            StateHasChanged();
            return;
        }

        // Single-click on empty canvas → create new text and immediately edit
        var text = new TextObject
        {
            X = Snap(x), Y = Snap(y), Width = 200, Height = 40,
            Text = "Text", FontSize = 24, Color = _foregroundColor
        };
        if (IsBannerMode && _bannerTemplate?.SyncEditing == true)
        {
            await AddObjectAsBannerSharedAsset(text, "Text");
        }
        else
        {
            // ZOrder 0 fits because the text is placed on a new layer of its own.
            text.ZOrder = 0;
            var cmd = CreateObjectOnNewLayer(text, "Text");
            _undoRedo.Execute(cmd, _doc);
        }
        _doc.ClearSelection();
        text.IsSelected = true;
        _selectedObject = text;
        // Auto-fit text opens in move mode and fixed-size text opens in transform mode.
        _selectionMode = text.AutoFitText ? _smMove : _smTransform;
        await SetTool(EditorTool.Select);
        await RenderCanvas();
        await StartInlineTextEdit(text);
    }

    [JSInvokable]
    public async Task OnDoubleClick(double x, double y)
    {
        // Double clicks act only when the hit object is text.
        if (_doc.HitTest(x, y) is TextObject textObj)
        {
            _doc.ClearSelection();
            textObj.IsSelected = true;
            _selectedObject = textObj;
            await StartInlineTextEdit(textObj);
            StateHasChanged();
        }
    }

    private async Task StartInlineTextEdit(TextObject textObj)
    {
        // The editing flags are set before the render below.
        _isInlineEditing = true;
        _inlineEditingObjId = textObj.Id;
        await RenderCanvas();
        var module = await GetJsModule();
        // The id is sent in "N" format, 32 hex digits without hyphens, and _dotNetRef lets JS call
        // back the [JSInvokable] methods of this component.
        await module.InvokeVoidAsync("showInlineTextEditor",
            _canvasRef,
            textObj.Id.ToString("N"),
            textObj.X, textObj.Y, textObj.Width, textObj.Height,
            textObj.Text, textObj.FontFamily, textObj.FontSize, textObj.FontWeight, textObj.FontStyle,
            textObj.Color, textObj.TextAlign,
            _dotNetRef,
            textObj.AutoFitText);
    }

    [JSInvokable]
    public async Task OnInlineTextChanged(string text, double newHeight)
    {
        // Edits apply to _selectedObject rather than being looked up by _inlineEditingObjId.
        if (_selectedObject is TextObject textObj)
        {
            textObj.Text = text;
            // Height only grows: a 40-pixel box with a reported 64 becomes 64, while a reported 30
            // leaves it at 40. Auto-fit boxes keep their height.
            if (!textObj.AutoFitText && newHeight > textObj.Height)
                textObj.Height = newHeight;
            await RenderCanvas();
            StateHasChanged();
        }
    }

    [JSInvokable]
    public async Task OnInlineTextCommit(string text, double newHeight)
    {
        if (_selectedObject is TextObject textObj)
        {
            textObj.Text = text;
            if (!textObj.AutoFitText && newHeight > textObj.Height)
                textObj.Height = newHeight;
            // Committing ends the editing state; no undo command is recorded here.
            _isInlineEditing = false;
            _inlineEditingObjId = null;
            await RenderCanvas();
            StateHasChanged();
        }
    }

    // --- Crop ---
    // Captures the pointer-down position as the crop origin.
    private void StartCrop(double x, double y)
    {
        _isCreating = true;
        _dragStartX = x; _dragStartY = y;
    }

    // Draws the crop overlay: always starts at the origin corner (_dragStartX/_dragStartY),
    // sizes to the drag point, drags do not move an existing rect.
    private async Task ContinueCrop(double x, double y)
    {
        _dragLastX = x; _dragLastY = y;
        // The rectangle is normalised, so dragging up or left still gives a positive size.
        double cx = Math.Min(_dragStartX, x), cy = Math.Min(_dragStartY, y);
        double cw = Math.Abs(x - _dragStartX), ch = Math.Abs(y - _dragStartY);
        var module = await GetJsModule();
        await module.InvokeVoidAsync("drawOverlayCropRegion", _canvasRef, cx, cy, cw, ch, _doc.CanvasWidth, _doc.CanvasHeight);
    }

    private async Task EndCrop(double x, double y)
    {
        double ex = _dragLastX, ey = _dragLastY;
        // The left and top edges are clamped at 0, and the sizes, held in x2 and y2, are cut at
        // the canvas edge. For example, on an 800-wide canvas a drag from 750 to 900 gives x1 =
        // 750 and x2 = min(150, 50) = 50.
        double x1 = Math.Max(0, Math.Min(_dragStartX, ex));
        double y1 = Math.Max(0, Math.Min(_dragStartY, ey));
        double x2 = Math.Min(Math.Abs(ex - _dragStartX), _doc.CanvasWidth - x1);
        double y2 = Math.Min(Math.Abs(ey - _dragStartY), _doc.CanvasHeight - y1);

        // Crops smaller than 10 pixels on either side are discarded.
        if (x2 < 10 || y2 < 10)
        {
            var module = await GetJsModule();
            await module.InvokeVoidAsync("clearOverlay", _canvasRef);
            return;
        }

        // The crop is not applied here; the values wait for the confirmation dialog.
        _pendingCropX = x1;
        _pendingCropY = y1;
        _pendingCropW = x2;
        _pendingCropH = y2;
        _showCropConfirm = true;
        StateHasChanged();
    }

    private async Task CancelCrop()
    {
        _showCropConfirm = false;
        var module = await GetJsModule();
        await module.InvokeVoidAsync("clearOverlay", _canvasRef);
    }

    // --- Lasso select ---
    private void StartLasso(double x, double y)
    {
        _isLassoing = true;
        // Any previous lasso path is cleared first.
        _lassoPoints.Clear();
        _lassoPoints.Add(new PathPoint(x, y));
    }

    private async Task ContinueLasso(double x, double y)
    {
        _lassoPoints.Add(new PathPoint(x, y));
        var module = await GetJsModule();
        var pts = _lassoPoints.Select(p => new { p.X, p.Y }).ToArray();
        await module.InvokeVoidAsync("drawOverlayLasso", _canvasRef, pts, false);
    }

    private async Task EndLasso()
    {
        _isLassoing = false;
        // Fewer than three points cannot enclose an area, so the gesture just clears the preview.
        if (_lassoPoints.Count < 3)
        {
            var module = await GetJsModule();
            await module.InvokeVoidAsync("clearOverlay", _canvasRef);
            return;
        }

        // Objects are chosen by their centres, and the polygon is kept as the active selection
        // with a marching-ants outline.
        SelectObjectsInPolygon(_lassoPoints);
        _activeSelectionPolygon = new List<PathPoint>(_lassoPoints);
        var jsModule = await GetJsModule();
        var pts = _lassoPoints.Select(p => new { p.X, p.Y }).ToArray();
        await jsModule.InvokeVoidAsync("startMarchingAnts", _canvasRef, pts);
        await RenderCanvas();
        StateHasChanged();
    }

    // --- Polygon lasso ---
    private async Task HandlePolyLassoClick(double x, double y)
    {
        // The first click starts a new polygon with that point.
        if (!_isPolyLassoing)
        {
            _isPolyLassoing = true;
            _polyLassoPoints.Clear();
            _polyLassoPoints.Add(new PathPoint(x, y));
        }
        else
        {
            // Check if clicking on the first point to close
            var first = _polyLassoPoints[0];
            // A click within 12 pixels of the first point closes the polygon once it has at least
            // three points; for example, first (100,100) and click (108,106) give a distance of
            // 10, which closes it.
            double dist = Math.Sqrt(Math.Pow(x - first.X, 2) + Math.Pow(y - first.Y, 2));
            if (dist < 12 && _polyLassoPoints.Count >= 3)
            {
                await EndPolyLasso();
                return;
            }
            _polyLassoPoints.Add(new PathPoint(x, y));
            var module = await GetJsModule();
            var pts = _polyLassoPoints.Select(p => new { p.X, p.Y }).ToArray();
            await module.InvokeVoidAsync("drawOverlayLasso", _canvasRef, pts, false);
        }
    }

    private async Task ContinuePolyLasso(double x, double y)
    {
        if (!_isPolyLassoing || _polyLassoPoints.Count == 0) return;
        var module = await GetJsModule();
        // The cursor is appended as a rubber-band vertex for the preview only and is not stored.
        var allPts = _polyLassoPoints.Append(new PathPoint(x, y)).Select(p => new { p.X, p.Y }).ToArray();
        // Show closing indicator when cursor is near start
        var first = _polyLassoPoints[0];
        // The closing indicator uses the same 12-pixel and three-point rule as the click handler.
        bool closing = Math.Sqrt(Math.Pow(x - first.X, 2) + Math.Pow(y - first.Y, 2)) < 12 && _polyLassoPoints.Count >= 3;
        await module.InvokeVoidAsync("drawOverlayLasso", _canvasRef, allPts, closing);
    }

    private async Task EndPolyLasso()
    {
        _isPolyLassoing = false;
        if (_polyLassoPoints.Count < 3)
        {
            var module = await GetJsModule();
            await module.InvokeVoidAsync("clearOverlay", _canvasRef);
            return;
        }
        // The end step mirrors EndLasso, but with the polygon's clicked vertices.
        SelectObjectsInPolygon(_polyLassoPoints);
        _activeSelectionPolygon = new List<PathPoint>(_polyLassoPoints);
        var jsModule = await GetJsModule();
        var pts = _polyLassoPoints.Select(p => new { p.X, p.Y }).ToArray();
        await jsModule.InvokeVoidAsync("startMarchingAnts", _canvasRef, pts);
        await RenderCanvas();
        StateHasChanged();
    }

    private void SelectObjectsInPolygon(List<PathPoint> polygon)
    {
        _doc.ClearSelection();
        _selectedObject = null;
        // Only objects on the active layer are tested, and the loop variable is an object, not a
        // layer. Each object whose centre lies inside is selected, and _selectedObject ends as the
        // last match in list order.
        foreach (var layer in _doc.ActiveLayer.Objects)
        {
            double cx = layer.X + layer.Width / 2, cy = layer.Y + layer.Height / 2;
            if (PointInPolygon(cx, cy, polygon))
            {
                layer.IsSelected = true;
                _selectedObject = layer;
            }
        }
    }

    /// <summary>
    /// This is an even-odd ray cast: a ray from the point to the right flips inside for each edge
    /// it crosses. The division is safe because the condition needs yi and yj on opposite sides of
    /// py. For example, the square (0,0),(10,0),(10,10),(0,10) with point (5,5) is crossed only by
    /// the x = 10 edge, so the point is inside. An empty polygon returns false.
    /// </summary>
    private static bool PointInPolygon(double px, double py, List<PathPoint> polygon)
    {
        bool inside = false;
        int n = polygon.Count;
        int j = n - 1;
        for (int i = 0; i < n; i++)
        {
            double xi = polygon[i].X, yi = polygon[i].Y;
            double xj = polygon[j].X, yj = polygon[j].Y;
            if (((yi > py) != (yj > py)) && (px < (xj - xi) * (py - yi) / (yj - yi) + xi))
                inside = !inside;
            j = i;
        }
        return inside;
    }

    // --- Undo/Redo ---
    private async Task Undo()
    {
        // The command returned by Undo decides which JS-held state must be restored; the type
        // checks fail when it returns nothing.
        var cmd = _undoRedo.Undo(_doc);
        _selectedObject = null;
        // Selection polygons, mask bitmaps and painted layer pixels live in JS, so they are restored from the command:
        // old and before state on undo, new and after state on redo.
        if (cmd is SelectionChangeCommand selCmd)
            await RestoreSelectionPolygon(selCmd.OldPolygon);
        if (cmd is MaskPaintCommand mpc)
            await RestoreMaskBitmap(mpc.MaskId, mpc.BeforeBase64);
        // The clone-stamp bitmap is written back into the first image object of the command's
        // layer.
        if (cmd is CloneStampCommand csc && _doc.Layers.FirstOrDefault(l => l.Id == csc.LayerId)?.Objects.OfType<ImageObject>().FirstOrDefault() is { } painted)
            await RestoreMaskBitmap(painted.ImageId, csc.BeforeBase64);
        // Preset layers are synced to JS after every undo, before the render.
        await SyncAllPresetLayersToJs();
        await RenderCanvas();
    }

    private async Task Redo()
    {
        var cmd = _undoRedo.Redo(_doc);
        _selectedObject = null;
        if (cmd is SelectionChangeCommand selCmd)
            await RestoreSelectionPolygon(selCmd.NewPolygon);
        if (cmd is MaskPaintCommand mpc)
            await RestoreMaskBitmap(mpc.MaskId, mpc.AfterBase64);
        // Redo mirrors Undo but writes the after snapshots.
        if (cmd is CloneStampCommand csc && _doc.Layers.FirstOrDefault(l => l.Id == csc.LayerId)?.Objects.OfType<ImageObject>().FirstOrDefault() is { } painted)
            await RestoreMaskBitmap(painted.ImageId, csc.AfterBase64);
        await SyncAllPresetLayersToJs();
        await RenderCanvas();
    }

    // --- History thumbnails ---

    // Captures a thumbnail of the current canvas state and stores it at the
    // current stack slot.
    private async Task CaptureHistoryThumbnail()
    {
        var module = await GetJsModule();
        // The thumbnail slot is keyed by the current UndoCount and overwrites any earlier
        // thumbnail at that count.
        int idx = _undoRedo.UndoCount;
        // The thumbnail is captured at 48×36, and a null result leaves the slot unchanged.
        string? thumb = await module.InvokeAsync<string?>("captureCanvasThumbnail", _canvasRef, 48, 36);
        if (thumb != null)
            _historyThumbnails[idx] = thumb;
    }
}
