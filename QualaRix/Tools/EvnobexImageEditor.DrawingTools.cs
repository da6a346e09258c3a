/*
 * Handles pointer-driven editing on the canvas: resizing the selected object by one of eight
 * handles, freehand brush and eraser strokes (including painting on layer masks), clone stamping,
 * spray painting, and building Bezier paths with the pen tool. Each tool runs in a start,
 * continue, end sequence. The start step sets _isDragging or the pen flags and seeds
 * _currentDrawPoints or _penNodes. Continue steps append points and redraw a preview on the
 * overlay through the JS module. The end step commits the result to _undoRedo, clears the overlay
 * and re-renders: bitmap edits done in JS are recorded with before/after base64 snapshots via
 * Push, while new objects go through Execute.
 */
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Evnobex.Components.Tools
{
    public partial class EvnobexImageEditor : Evnobex.Components.Common.EvnobexResponsiveComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// Recomputes the selected object's bounds from the bounds captured at drag start
        /// (_dragObjStart*) plus dx, dy. Because every result is rebuilt from that snapshot, dx and
        /// dy must be the total pointer offset since the drag began, not a per-move delta. Left and
        /// top handles move their edge while the opposite right or bottom edge stays fixed.
        /// </summary>
        private void ApplyResizeHandles(double dx, double dy, bool constrainAspect = false)
        {
            if (_selectedObject == null) return;

            var right = _dragObjStartX + _dragObjStartW;
            var bottom = _dragObjStartY + _dragObjStartH;
            // Width over height, for example 200x100 gives 2. A zero start height falls back to
            // 1.0. A zero start width gives 0, which turns off the aspect constraint below through
            // the aspect > 0 test.
            var aspect = _dragObjStartH != 0 ? _dragObjStartW / _dragObjStartH : 1.0;

            double newX = _dragObjStartX;
            double newY = _dragObjStartY;
            double newW = _dragObjStartW;
            double newH = _dragObjStartH;

            // Handles: 0=TL,1=TC,2=TR,3=ML,4=MR,5=BL,6=BC,7=BR
            switch (_dragHandle)
            {
                // Top-left moves both the X and Y edges and keeps right and bottom. Example with
                // start (10,20,100,50), dx=5, dy=-10 and Snap changing nothing: newX=15, newY=10,
                // newW=110-15=95, newH=70-10=60.
                case 0:
                    newX = Snap(_dragObjStartX + dx);
                    newY = Snap(_dragObjStartY + dy);
                    newW = right - newX;
                    newH = bottom - newY;
                    break;
                case 1:
                    newY = Snap(_dragObjStartY + dy);
                    newH = bottom - newY;
                    break;
                case 2:
                    newY = Snap(_dragObjStartY + dy);
                    // Right-side handles snap the right edge itself, then measure the width back
                    // from the unchanged X.
                    newW = Snap(right + dx) - newX;
                    newH = bottom - newY;
                    break;
                case 3:
                    newX = Snap(_dragObjStartX + dx);
                    newW = right - newX;
                    break;
                case 4:
                    newW = Snap(right + dx) - newX;
                    break;
                case 5:
                    newX = Snap(_dragObjStartX + dx);
                    newW = right - newX;
                    newH = Snap(bottom + dy) - newY;
                    break;
                case 6:
                    newH = Snap(bottom + dy) - newY;
                    break;
                case 7:
                    newW = Snap(right + dx) - newX;
                    newH = Snap(bottom + dy) - newY;
                    break;
            }

            // Shift held: keep the original aspect ratio
            if (constrainAspect && aspect > 0)
            {
                // Edge handles derive the other dimension from the one being dragged and keep the
                // object centred on that axis. Example: aspect 2, start X=10, W=100, bottom
                // dragged to newH=60 gives newW=120 and newX=10+(100-120)/2=0.
                switch (_dragHandle)
                {
                    case 1:
                    case 6:
                        newW = newH * aspect;
                        newX = _dragObjStartX + (_dragObjStartW - newW) / 2;
                        break;
                    case 3:
                    case 4:
                        newH = newW / aspect;
                        newY = _dragObjStartY + (_dragObjStartH - newH) / 2;
                        break;
                    default:
                        var heightFromWidth = newW / aspect;
                        var widthFromHeight = newH * aspect;
                        // On corners the axis the pointer moved further along drives the size, and
                        // the other dimension is derived from it. When the derived edge is top or
                        // left, the position is recomputed so the opposite edge stays anchored.
                        if (Math.Abs(dx) >= Math.Abs(dy))
                        {
                            newH = heightFromWidth;
                            if (_dragHandle is 0 or 2) newY = bottom - newH;
                        }
                        else
                        {
                            newW = widthFromHeight;
                            if (_dragHandle is 0 or 5) newX = right - newW;
                        }
                        break;
                }
            }

            // These flags tell SnapResizeEdges which edges are live and may be snapped. They also
            // decide below whether a clamped size pulls the position back.
            bool movesLeft = _dragHandle is 0 or 3 or 5;
            bool movesTop = _dragHandle is >= 0 and <= 2;
            bool movesRight = _dragHandle is 2 or 4 or 7;
            bool movesBottom = _dragHandle is >= 5 and <= 7;

            (newX, newY, newW, newH) = SnapResizeEdges(newX, newY, newW, newH, movesLeft, movesTop, movesRight, movesBottom, _selectedObject.Id);

            // Width and height are held to a minimum of 5. With a left or top handle the position
            // is moved so the far edge stays put. Example: right=110, top-left dragged past it
            // gives newW=5 and newX=105.
            if (newW < 5)
            {
                newW = 5;
                if (movesLeft) newX = right - 5;
            }
            if (newH < 5)
            {
                newH = 5;
                if (movesTop) newY = bottom - 5;
            }

            _selectedObject.X = newX;
            _selectedObject.Y = newY;
            _selectedObject.Width = newW;
            _selectedObject.Height = newH;

            // Scale bezier nodes of a path relative to the snapshot taken at drag start
            if (_selectedObject is PathObject path && path.BezierNodes != null && _pathResizeSnapshotNodes != null
                && _dragObjStartW > 0 && _dragObjStartH > 0)
            {
                // Path nodes are scaled from the snapshot taken at drag start, not from their
                // current values, so repeated calls during one drag do not compound. The start W/H
                // > 0 guard above prevents division by zero. Each point maps as newOrigin + (old -
                // startOrigin) * scale. Example: start X=10, W=100, new X=0, W=200 puts a node at
                // x=60 to 0+50*2=100.
                var scaleX = newW / _dragObjStartW;
                var scaleY = newH / _dragObjStartH;
                // If the live and snapshot node lists differ in length, only the shorter count is
                // updated.
                for (int i = 0; i < path.BezierNodes.Count && i < _pathResizeSnapshotNodes.Count; i++)
                {
                    var src = _pathResizeSnapshotNodes[i];
                    var dst = path.BezierNodes[i];
                    dst.X = newX + (src.X - _dragObjStartX) * scaleX;
                    dst.Y = newY + (src.Y - _dragObjStartY) * scaleY;
                    if (src.Cp1X.HasValue)
                    {
                        dst.Cp1X = newX + (src.Cp1X.Value - _dragObjStartX) * scaleX;
                        // The Y control value is read as set whenever its X partner is set.
                        dst.Cp1Y = newY + (src.Cp1Y!.Value - _dragObjStartY) * scaleY;
                    }
                    if (src.Cp2X.HasValue)
                    {
                        dst.Cp2X = newX + (src.Cp2X.Value - _dragObjStartX) * scaleX;
                        dst.Cp2Y = newY + (src.Cp2Y!.Value - _dragObjStartY) * scaleY;
                    }
                }
            }
        }

        /// <summary>
        /// Builds, but does not run, a two-step command: add a new layer, then add obj to it.
        /// Undoing it as one unit removes both. The name uses the layer count before the new layer
        /// exists, so with two layers it becomes "&lt;typeName&gt; 2".
        /// </summary>
        private CompositeCommand CreateObjectOnNewLayer(EditorObject obj, string typeName)
        {
            var newLayer = new EditorLayer { Name = $"{typeName} {_doc.Layers.Count}" };
            var addLayerCmd = new AddLayerCommand(newLayer);
            var addObjCmd = new AddObjectCommand(obj, newLayer.Id);
            return new CompositeCommand($"Add {typeName}", new List<IEditorCommand> { addLayerCmd, addObjCmd });
        }

        // =====================================================================
        // FREEHAND DRAW
        // =====================================================================
        private void StartFreehandDraw(double x, double y)
        {
            // Resets the shared point buffer so each stroke starts with only its first point.
            _isDragging = true;
            _currentDrawPoints.Clear();
            _currentDrawPoints.Add(new PathPoint(x, y));
        }

        /// <summary>
        /// Appends the point, then redraws the whole stroke so far as an overlay preview. Nothing
        /// is committed here.
        /// </summary>
        private async Task ContinueFreehandDraw(double x, double y)
        {
            _currentDrawPoints.Add(new PathPoint(x, y));
            // The point is still recorded when the active layer is obscured; only the preview is
            // skipped.
            if (IsActiveLayerObscured()) return;
            var activeLayer = _doc.ActiveLayer;
            // On an active mask the preview is translucent red with hardness 100 and no falloff
            // argument, whichever tool is active. The eraser still uses its tripled width.
            if (activeLayer.HasMask && activeLayer.IsMaskActive && !string.IsNullOrEmpty(activeLayer.MaskImageId))
            {
                var module0 = await GetJsModule();
                await module0.InvokeVoidAsync("drawOverlayPath", _canvasRef,
                    _currentDrawPoints.Select(p => new { x = p.X, y = p.Y }).ToArray(),
                    "rgba(255,0,0,0.4)", _activeTool == EditorTool.Eraser ? _drawWidth * 3 : _drawWidth, 100);
                return;
            }
            var module = await GetJsModule();
            // The eraser previews in the document background colour at three times the brush
            // width. Its hardness is 100 minus the feather value, so a feather of 30 previews at
            // 70.
            var drawColor = _activeTool == EditorTool.Eraser ? _doc.BackgroundColor : _drawColor;
            await module.InvokeVoidAsync("drawOverlayPath", _canvasRef,
                _currentDrawPoints.Select(p => new { x = p.X, y = p.Y }).ToArray(),
                drawColor,
                _activeTool == EditorTool.Eraser ? _drawWidth * 3 : _drawWidth,
                _activeTool == EditorTool.Eraser ? 100 - _eraserFeather : _brushHardness, _brushFalloffCurve);
        }

        private async Task EndFreehandDraw()
        {
            // Strokes of fewer than two points are dropped without committing anything.
            if (_currentDrawPoints.Count < 2) { _isDragging = false; return; }

            var activeLayer = _doc.ActiveLayer;
            if (activeLayer.HasMask && activeLayer.IsMaskActive && !string.IsNullOrEmpty(activeLayer.MaskImageId))
            {
                var module = await GetJsModule();
                // The mask is captured before painting so the undo command can restore it. A null
                // result is stored as an empty string.
                string beforeB64 = await module.InvokeAsync<string>("getImageAsBase64", activeLayer.MaskImageId) ?? "";
                // On the mask the eraser paints white and the brush paints black. Points are
                // shifted into mask coordinates by the mask offset: (120,80) with offset (20,10)
                // becomes (100,70).
                var color = _activeTool == EditorTool.Eraser ? "#ffffff" : "#000000";
                var width = _activeTool == EditorTool.Eraser ? _drawWidth * 3 : _drawWidth;
                var mox = activeLayer.MaskOffsetX;
                var moy = activeLayer.MaskOffsetY;
                await module.InvokeVoidAsync("paintToMask", activeLayer.MaskImageId,
                    _currentDrawPoints.Select(p => new { x = p.X - mox, y = p.Y - moy }).ToArray(),
                    color, width,
                    (int)_doc.CanvasWidth, (int)_doc.CanvasHeight,
                    _activeTool == EditorTool.Eraser ? 100 : _brushHardness,
                    _activeTool == EditorTool.Eraser ? "linear" : _brushFalloffCurve);

                string afterB64 = await module.InvokeAsync<string>("getImageAsBase64", activeLayer.MaskImageId) ?? "";
                var cmd = new MaskPaintCommand(_activeTool == EditorTool.Eraser ? "Erase mask" : "Paint mask", activeLayer.MaskImageId, beforeB64) { AfterBase64 = afterB64 };
                // Push rather than Execute, since paintToMask has already changed the mask image
                // in JS.
                _undoRedo.Push(cmd);

                await module.InvokeVoidAsync("clearOverlay", _canvasRef);
                await RenderCanvas();
                _isDragging = false;
                return;
            }

            // On an unmasked layer the eraser hands the rest of the stroke to ApplyEraserToLayer
            // instead of creating a path object.
            if (_activeTool == EditorTool.Eraser)
            {
                await ApplyEraserToLayer(activeLayer);
                return;
            }

            // Simplified with tolerance 1.5 before measuring bounds, so the bounding box matches
            // the points actually stored.
            var simplified = SimplifyPath(_currentDrawPoints, 1.5);

            // Bounds come from the simplified points. Width and height are held to at least 1, so
            // a perfectly straight horizontal or vertical stroke still has a non-zero box.
            var minX = simplified.Min(p => p.X);
            var minY = simplified.Min(p => p.Y);
            var maxX = simplified.Max(p => p.X);
            var maxY = simplified.Max(p => p.Y);

            var pathObj = new PathObject
            {
                X = minX,
                Y = minY,
                Width = Math.Max(maxX - minX, 1),
                Height = Math.Max(maxY - minY, 1),
                Points = simplified,
                StrokeColor = _drawColor,
                StrokeWidth = _drawWidth,
                Hardness = _brushHardness,
                FalloffCurve = _brushFalloffCurve,
            };
            // A ZOrder equal to the current object count places the new path above everything
            // already on the layer.
            pathObj.ZOrder = _doc.ActiveLayer.Objects.Count;

            var cmd2 = new AddObjectCommand(pathObj, _doc.ActiveLayer.Id);
            _undoRedo.Execute(cmd2, _doc);

            // The committed path becomes the sole selection and the editor switches to move mode,
            // so the next drag moves it.
            _doc.ClearSelection();
            pathObj.IsSelected = true;
            _selectedObject = pathObj;
            _selectionMode = _smMove;

            var module2 = await GetJsModule();
            await module2.InvokeVoidAsync("clearOverlay", _canvasRef);

            await RenderCanvas();
            _isDragging = false;
            StateHasChanged();
        }

        // =====================================================================
        // CLONE STAMP
        // =====================================================================
        private async Task HandleCloneStampDown(double x, double y, bool ctrl)
        {
            // Ctrl-click only sets the sampling source and marks it on the overlay. A plain click
            // starts a stroke only once a source exists; otherwise it does nothing.
            if (ctrl)
            {
                _cloneHasSource = true;
                _cloneSourceX = x;
                _cloneSourceY = y;
                var module = await GetJsModule();
                await module.InvokeVoidAsync("drawCloneSourceIndicator", _canvasRef, x, y, _drawWidth);
            }
            else if (_cloneHasSource)
            {
                // The source-minus-destination offset is fixed for the whole stroke. Example:
                // source (50,50) and click (200,120) give (-150,-70), so a later point (210,130)
                // samples from (60,60).
                _cloneOffsetX = _cloneSourceX - x;
                _cloneOffsetY = _cloneSourceY - y;
                _isDragging = true;
                _currentDrawPoints.Clear();
                _currentDrawPoints.Add(new PathPoint(x, y));
            }
        }

        private async Task ContinueCloneStamp(double x, double y)
        {
            _currentDrawPoints.Add(new PathPoint(x, y));
            var module = await GetJsModule();
            // The sample point is the pointer plus the fixed offset. Only a preview is drawn until
            // EndCloneStamp.
            var (sx, sy) = (x + _cloneOffsetX, y + _cloneOffsetY);
            await module.InvokeVoidAsync("drawCloneStampPreview", _canvasRef, x, y, sx, sy, _drawWidth);
        }

        private async Task EndCloneStamp()
        {
            if (_currentDrawPoints.Count < 1 || !_cloneHasSource) { _isDragging = false; return; }

            var module = await GetJsModule();
            var destLayer = _doc.ActiveLayer;
            // An empty layer has no pixels to clone onto, so the stroke is abandoned and the
            // preview cleared.
            if (destLayer.Objects.Count == 0) { _isDragging = false; await module.InvokeVoidAsync("clearOverlay", _canvasRef); return; }

            ImageObject? imgObj;
            // The first ImageObject on the layer is painted in place. Otherwise the layer's
            // objects, in ZOrder order, are flattened into one canvas-sized bitmap that replaces
            // them.
            var existingImg = destLayer.Objects.OfType<ImageObject>().FirstOrDefault();
            if (existingImg != null)
            {
                imgObj = existingImg;
            }
            else
            {
                var layerObjs = destLayer.Objects.OrderBy(o => o.ZOrder).Select(SerializeObject).ToArray();
                var flattenedBase64 = await module.InvokeAsync<string?>("flattenLayerToImage", _canvasRef,
                    layerObjs, (int)_doc.CanvasWidth, (int)_doc.CanvasHeight);
                // If flattening yields no image, the stroke ends with nothing recorded.
                if (flattenedBase64 == null) { _isDragging = false; return; }

                // The "N" format gives 32 hex digits with no hyphens, so each flattened layer gets
                // a distinct image id.
                var imageId = $"clone-layer-{Guid.NewGuid():N}";
                await module.InvokeVoidAsync("uploadImageFromBase64", imageId, flattenedBase64);

                imgObj = new ImageObject
                {
                    ImageId = imageId,
                    Width = _doc.CanvasWidth,
                    Height = _doc.CanvasHeight,
                };
                // The replacement is a history step of its own, so undo brings the objects back.
                _undoRedo.Execute(new ReplaceLayerObjectsCommand(_doc.Layers.IndexOf(destLayer), [imgObj], "Clone stamp"), _doc);
            }

            var pts = _currentDrawPoints.Select(p => new { x = p.X, y = p.Y }).ToArray();
            // The same image is passed as both clone source and destination. The JS call returns
            // the pre-paint snapshot; null means no undo step is recorded.
            string? beforeB64 = await module.InvokeAsync<string?>("cloneStampPaint",
                _canvasRef, imgObj.ImageId, imgObj.ImageId, pts, _cloneOffsetX, _cloneOffsetY, _drawWidth,
                _brushHardness, _cloneOpacity, _brushFalloffCurve);

            if (beforeB64 != null)
            {
                string afterB64 = await module.InvokeAsync<string>("getImageAsBase64", imgObj.ImageId) ?? "";
                // When the layer was flattened first, this is a second history entry after the
                // replacement, so two undos restore the original objects.
                var cmd = new CloneStampCommand(destLayer.Id, beforeB64, afterB64);
                _undoRedo.Push(cmd);
            }

            await module.InvokeVoidAsync("clearOverlay", _canvasRef);
            await RenderCanvas();
            _isDragging = false;
            StateHasChanged();
        }

        // =====================================================================
        // SPRAY PAINT
        // =====================================================================
        private void StartSpray(double x, double y)
        {
            // Spray starts by dropping any selection so the stroke is not treated as acting on a
            // selected object.
            if (_selectedObject != null) { _doc.ClearSelection(); _selectedObject = null; }
            _isDragging = true;
            _currentDrawPoints.Clear();
            _currentDrawPoints.Add(new PathPoint(x, y));
        }

        private async Task ContinueSpray(double x, double y)
        {
            _currentDrawPoints.Add(new PathPoint(x, y));
            var module = await GetJsModule();
            var pts = _currentDrawPoints.Select(p => new { x = p.X, y = p.Y }).ToArray();
            await module.InvokeVoidAsync("drawSprayOverlay", _canvasRef, pts, _drawColor,
                _sprayRadius, _sprayDensity, _sprayGrainSize, _sprayFeather);
        }

        private async Task EndSpray()
        {
            // The _isDragging check makes a repeated end call a no-op, because the flag is cleared
            // right after.
            if (!_isDragging || _currentDrawPoints.Count < 1) { _isDragging = false; return; }
            _isDragging = false;

            // The object keeps its own copy because the shared buffer is cleared and reused by the
            // next stroke.
            var pointsCopy = _currentDrawPoints.ToList();
            _currentDrawPoints.Clear();

            // Bounds grow by the spray radius on every side. Points spanning x 100 to 140 with
            // radius 20 give X=80 and Width=80.
            var minX = pointsCopy.Min(p => p.X) - _sprayRadius;
            var minY = pointsCopy.Min(p => p.Y) - _sprayRadius;
            var maxX = pointsCopy.Max(p => p.X) + _sprayRadius;
            var maxY = pointsCopy.Max(p => p.Y) + _sprayRadius;

            // Spray settings are packed into path fields: radius in StrokeWidth, density in
            // Hardness, and grain and feather in FalloffCurve as "spray:grain:feather". The
            // "spray" prefix is how spray paths are counted below.
            var sprayObj = new PathObject
            {
                X = minX, Y = minY,
                Width = Math.Max(maxX - minX, 1), Height = Math.Max(maxY - minY, 1),
                Points = pointsCopy,
                StrokeColor = _drawColor,
                StrokeWidth = _sprayRadius,
                Hardness = _sprayDensity,
                FalloffCurve = $"spray:{_sprayGrainSize}:{_sprayFeather}",
            };

            var layer = _doc.ActiveLayer;
            // The before and after counts only feed the console log line.
            int srayCountBefore = layer.Objects.Count(o => o is PathObject p && p.FalloffCurve?.StartsWith("spray") == true);
            sprayObj.ZOrder = layer.Objects.Count;
            var addCmd = new AddObjectCommand(sprayObj, layer.Id);
            _undoRedo.Execute(addCmd, _doc);
            int sprayCountAfter = layer.Objects.Count(o => o is PathObject p && p.FalloffCurve?.StartsWith("spray") == true);
            int totalAfter = layer.Objects.Count;

            Console.WriteLine($"[EvnobexImageEditor] EndSpray: layer '{layer.Name}' spray objects {srayCountBefore} → {sprayCountAfter}, total objects: {totalAfter}, new spray ID: {sprayObj.Id:N}");

            _doc.ClearSelection();
            sprayObj.IsSelected = true;
            _selectedObject = sprayObj;
            _selectionMode = _smMove;

            var module = await GetJsModule();
            await module.InvokeVoidAsync("clearOverlay", _canvasRef);
            await RenderCanvas();
            StateHasChanged();
        }

        // =====================================================================
        // PEN TOOL
        // =====================================================================
        private async Task HandlePenClick(double x, double y)
        {
            // When not already drawing, a pen click on a selected path with at least two nodes
            // first hit-tests its nodes and handles. A hit starts a node drag instead of adding a
            // node.
            if (!_isPenDrawing && _selectedObject is PathObject selPath && selPath.BezierNodes != null && selPath.BezierNodes.Count >= 2)
            {
                var (nodeIdx, handleName) = GetPathNodeAtPoint(x, y, selPath);
                if (nodeIdx >= 0)
                {
                    NormalizePathNodes(selPath);
                    _isPathNodeDragging = true;
                    _pathDragNodeIndex = nodeIdx;
                    _pathDragTarget = handleName;
                    _dragStartX = x;
                    _dragStartY = y;
                    var node = selPath.BezierNodes[nodeIdx];
                    // Grabbing a control handle that has no value starts from the node's own
                    // anchor coordinates.
                    _pathDragOrigX = handleName == "cp1" ? (node.Cp1X ?? node.X)
                                    : handleName == "cp2" ? (node.Cp2X ?? node.X)
                                    : node.X;
                    _pathDragOrigY = handleName == "cp1" ? (node.Cp1Y ?? node.Y)
                                    : handleName == "cp2" ? (node.Cp2Y ?? node.Y)
                                    : node.Y;
                    // Nodes and bounds are snapshotted so the drag can be computed from, and
                    // reverted to, the state at grab time.
                    _pathNodeSnapshotNodes = SnapshotBezierNodes(selPath.BezierNodes);
                    _pathNodeSnapshotX = selPath.X;
                    _pathNodeSnapshotY = selPath.Y;
                    _pathNodeSnapshotW = selPath.Width;
                    _pathNodeSnapshotH = selPath.Height;
                    return;
                }
            }

            // With three or more nodes, a click within 8 screen pixels of the first node closes
            // the path. 8 / _zoom converts that to document units, so at zoom 2 the radius is 4.
            if (_isPenDrawing && _penNodes.Count >= 3)
            {
                var first = _penNodes[0];
                if (Math.Sqrt((x - first.X) * (x - first.X) + (y - first.Y) * (y - first.Y)) < 8 / _zoom)
                {
                    await CommitPenPath(closed: true);
                    return;
                }
            }

            // Otherwise a corner node is appended and a drag begins that can pull out its handles.
            _isPenDrawing = true;

            var newNode = new BezierNode { X = x, Y = y, IsSmooth = false };
            _penNodes.Add(newNode);

            _isPenDragging = true;
            _penDragStartX = x;
            _penDragStartY = y;
            _penDragNode = newNode;

            await DrawPenPreview(x, y);
        }

        private async Task ContinuePenDrag(double x, double y)
        {
            if (_penDragNode == null) return;

            // Moving more than 3 screen pixels from the node makes it smooth, with cp2 at the
            // pointer and cp1 mirrored. Node (100,100) with pointer (110,95) gives cp2 (110,95)
            // and cp1 (90,105). Coming back inside the threshold makes it a corner again with no
            // handles.
            var dx = x - _penDragNode.X;
            var dy = y - _penDragNode.Y;
            if (Math.Sqrt(dx * dx + dy * dy) > 3 / _zoom)
            {
                _penDragNode.IsSmooth = true;
                _penDragNode.Cp2X = x;
                _penDragNode.Cp2Y = y;
                _penDragNode.Cp1X = _penDragNode.X - dx;
                _penDragNode.Cp1Y = _penDragNode.Y - dy;
            }
            else
            {
                _penDragNode.IsSmooth = false;
                _penDragNode.Cp1X = null; _penDragNode.Cp1Y = null;
                _penDragNode.Cp2X = null; _penDragNode.Cp2Y = null;
            }

            await DrawPenPreview(x, y);
        }

        /// <summary>
        /// Ends only the handle drag. The node stays in _penNodes and the path stays open for more
        /// clicks.
        /// </summary>
        private void EndPenDrag()
        {
            _isPenDragging = false;
            _penDragNode = null;
        }

        /// <summary>
        /// The overlay is cleared and every node redrawn each time, plus a rubber-band segment to
        /// the pointer.
        /// </summary>
        private async Task DrawPenPreview(double x, double y)
        {
            var module = await GetJsModule();
            await module.InvokeVoidAsync("clearOverlay", _canvasRef);

            var nodes = _penNodes.Select(n => new
            {
                x = n.X,
                y = n.Y,
                cp1x = n.Cp1X,
                cp1y = n.Cp1Y,
                cp2x = n.Cp2X,
                cp2y = n.Cp2Y,
                isSmooth = n.IsSmooth
            }).ToArray();

            await module.InvokeVoidAsync("drawPenPreview", _canvasRef,
                nodes,                    // Array
                x, y,                     // Preview rubber-band endpoint
                _drawColor, _drawWidth);  // Style
        }

        private async Task CommitPenPath(bool closed = false)
        {
            // A path needs at least two nodes; anything shorter is discarded as a cancel.
            if (_penNodes.Count < 2)
            {
                await CancelPenPath();
                return;
            }

            var minX = _penNodes.Min(n => n.X);
            var minY = _penNodes.Min(n => n.Y);
            var maxX = _penNodes.Max(n => n.X);
            var maxY = _penNodes.Max(n => n.Y);

            // Control points widen the box too, so it encloses the whole control polygon, not just
            // the anchors.
            foreach (var n in _penNodes)
            {
                if (n.Cp1X.HasValue) { minX = Math.Min(minX, n.Cp1X.Value); maxX = Math.Max(maxX, n.Cp1X.Value); }
                if (n.Cp1Y.HasValue) { minY = Math.Min(minY, n.Cp1Y.Value); maxY = Math.Max(maxY, n.Cp1Y.Value); }
                if (n.Cp2X.HasValue) { minX = Math.Min(minX, n.Cp2X.Value); maxX = Math.Max(maxX, n.Cp2X.Value); }
                if (n.Cp2Y.HasValue) { minY = Math.Min(minY, n.Cp2Y.Value); maxY = Math.Max(maxY, n.Cp2Y.Value); }
            }

            // BezierNodes gets its own list because _penNodes is cleared once the command has run.
            // Points is left empty, since a pen path is defined only by its nodes.
            var pathObj = new PathObject
            {
                X = minX,
                Y = minY,
                Width = Math.Max(maxX - minX, 1),
                Height = Math.Max(maxY - minY, 1),
                BezierNodes = _penNodes.ToList(),
                Points = new List<PathPoint>(),
                StrokeColor = _drawColor,
                StrokeWidth = _drawWidth,
                IsClosed = closed,
                LineCap = "round",
                LineJoin = "round",
            };

            pathObj.ZOrder = _doc.ActiveLayer.Objects.Count;

            var cmd = new AddObjectCommand(pathObj, _doc.ActiveLayer.Id);
            _undoRedo.Execute(cmd, _doc);

            _doc.ClearSelection();
            pathObj.IsSelected = true;
            _selectedObject = pathObj;
            _selectionMode = _smMove;
            // Resets the pen state so the next click starts a fresh path.
            _isPenDrawing = false;
            _isPenDragging = false;
            _penNodes.Clear();

            var module = await GetJsModule();
            await module.InvokeVoidAsync("clearOverlay", _canvasRef);

            await RenderCanvas();
            StateHasChanged();
        }

        /// <summary>
        /// Discards every pending node and any active handle drag without adding anything to
        /// history.
        /// </summary>
        private async Task CancelPenPath()
        {
            _isPenDrawing = false;
            _isPenDragging = false;
            _penNodes.Clear();
            _penDragNode = null;
            var module = await GetJsModule();
            await module.InvokeVoidAsync("clearOverlay", _canvasRef);
            StateHasChanged();
        }

        /// <summary>
        /// Calligraphy strokes start the same way as freehand ones: dragging on, with a buffer
        /// holding only the first point.
        /// </summary>
        private void StartCalligraphyDraw(double x, double y)
        {
            _isDragging = true;
            _currentDrawPoints.Clear();
            _currentDrawPoints.Add(new PathPoint(x, y));
        }
    }
}
