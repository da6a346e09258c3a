/*
 * Turns pointer input on the selected object into live edits and undo commands, and supplies the
 * geometry that the path tools rely on. GetHandleAtPoint and GetPathNodeAtPoint map a point to a
 * handle index or to a bezier anchor or control point. HandlePathNodeDrag then moves that node
 * while the pointer is held, and HandlePathNodeUp or HandleSelectUp run on release. On release,
 * the object is put back to the start-of-drag values held in shared fields, and a command with
 * both states goes to _undoRedo, grouped with mask commands when the layer has a linked mask.
 * ComputePathOffset, RecalcPathBounds and NormalizePathNodes relate node coordinates to the path's
 * X, Y, Width and Height.
 */
using Microsoft.JSInterop;

namespace Evnobex.Components.Tools;

// ══════════════════════════════════════════════════════════════════
//  Hit-testing, drag completion, bezier node manipulation
//  and path geometry helpers.
// ══════════════════════════════════════════════════════════════════

public partial class EvnobexImageEditor
{
    // ── Path node drag / bounding recalculation ──

    private async Task HandlePathNodeDrag(double x, double y)
    {
        // Only a selected path with at least two nodes can be edited, and the drag index must
        // point into the node list; otherwise the pointer move does nothing.
        if (_selectedObject is not PathObject path || path.BezierNodes == null || path.BezierNodes.Count < 2) return;
        if (_pathDragNodeIndex < 0 || _pathDragNodeIndex >= path.BezierNodes.Count) return;

        {
            var node = path.BezierNodes[_pathDragNodeIndex];
            var (ox, oy) = ComputePathOffset(path);
            // The delta is measured from where the drag started, not from the previous move event.
            // New positions are therefore the original coordinate plus this total delta, so small
            // errors do not build up over many events.
            double deltaX = x - _dragStartX;
            double deltaY = y - _dragStartY;

            switch (_pathDragTarget)
            {
                case "anchor":
                    double origAnchorX = _pathDragOrigX + deltaX;
                    double origAnchorY = _pathDragOrigY + deltaY;
                    // The handle shift is the change since the last event, not since the drag
                    // began, because the handles have already followed earlier moves. Example:
                    // original X 100, pointer moved 15 from the start gives anchor 115; if the
                    // node was at 110 after the previous event, the handles shift by 5.
                    double anchorDx = origAnchorX - node.X;
                    double anchorDy = origAnchorY - node.Y;
                    node.X = origAnchorX;
                    node.Y = origAnchorY;
                    // Move both handles with the anchor
                    if (node.Cp1X.HasValue) { node.Cp1X += anchorDx; node.Cp1Y += anchorDy; }
                    if (node.Cp2X.HasValue) { node.Cp2X += anchorDx; node.Cp2Y += anchorDy; }

                    break;

                case "cp1":
                    node.Cp1X = _pathDragOrigX + deltaX;
                    node.Cp1Y = _pathDragOrigY + deltaY;
                    // Mirror cp2 when IsSmooth — same distance from anchor as cp1, opposite angle
                    if (node.IsSmooth && node.Cp2X.HasValue)
                    {
                        // The opposite handle keeps its current length and only turns to sit on
                        // the far side of the anchor. Example: anchor (0,0), cp1 dragged to (3,4),
                        // cp2 length 10 gives direction (-3,-4)/5, so cp2 becomes (-6,-8).
                        double origCp2Dist = Math.Sqrt(Math.Pow(node.Cp2X.Value - node.X, 2) + Math.Pow(node.Cp2Y!.Value - node.Y, 2));
                        double dx2 = node.X - node.Cp1X.Value, dy2 = node.Y - node.Cp1Y!.Value;
                        double dist2 = Math.Sqrt(dx2 * dx2 + dy2 * dy2);
                        // When cp1 lies within 0.001 of the anchor there is no usable direction,
                        // so cp2 is left where it is.
                        if (dist2 > 0.001) { node.Cp2X = node.X + dx2 / dist2 * origCp2Dist; node.Cp2Y = node.Y + dy2 / dist2 * origCp2Dist; }

                    }

                    break;

                case "cp2":
                    node.Cp2X = _pathDragOrigX + deltaX;
                    node.Cp2Y = _pathDragOrigY + deltaY;
                    // Mirror cp1 when IsSmooth — same distance from anchor as cp2, opposite angle
                    if (node.IsSmooth && node.Cp1X.HasValue)
                    {
                        // Same rule as the cp1 case with the roles swapped: cp1 keeps its length
                        // and is placed opposite cp2 across the anchor.
                        double origCp1Dist = Math.Sqrt(Math.Pow(node.Cp1X.Value - node.X, 2) + Math.Pow(node.Cp1Y!.Value - node.Y, 2));
                        double dx1 = node.X - node.Cp2X.Value, dy1 = node.Y - node.Cp2Y!.Value;
                        double dist1 = Math.Sqrt(dx1 * dx1 + dy1 * dy1);
                        // A cp2 lying on the anchor gives no direction, so cp1 is left unchanged.
                        if (dist1 > 0.001) { node.Cp1X = node.X + dx1 / dist1 * origCp1Dist; node.Cp1Y = node.Y + dy1 / dist1 * origCp1Dist; }

                    }

                    break;
            }

            // Redraw on every move so the node follows the pointer; no undo entry is made until
            // HandlePathNodeUp.
            await RenderCanvas(false);
            StateHasChanged();
        }
    }

    private async Task HandlePathNodeUp()
    {
        // An undo entry is built only when a path is still selected and HandlePathNodeDrag's start
        // snapshot exists. The cleanup at the end runs in every case.
        if (_selectedObject is PathObject pathNode && _pathNodeSnapshotNodes != null && pathNode.BezierNodes != null)
        {
            // Skip if nothing actually changed
            double deltaCheck = _pathDragTarget switch
            {
                "cp1" => pathNode.BezierNodes[_pathDragNodeIndex].Cp1X.GetValueOrDefault(),
                "cp2" => pathNode.BezierNodes[_pathDragNodeIndex].Cp2X.GetValueOrDefault(),
                _ => pathNode.BezierNodes[_pathDragNodeIndex].X
            };
            // The same target string that HandlePathNodeDrag used picks which coordinate to
            // compare with the stored original. A missing control point reads as 0.
            double deltaCheckY = _pathDragTarget switch
            {
                "cp1" => pathNode.BezierNodes[_pathDragNodeIndex].Cp1Y.GetValueOrDefault(),
                "cp2" => pathNode.BezierNodes[_pathDragNodeIndex].Cp2Y.GetValueOrDefault(),
                _ => pathNode.BezierNodes[_pathDragNodeIndex].Y
            };
            // A click on a node with no movement leaves both coordinates equal to their originals,
            // and no command is added to the history.
            if (_pathDragOrigX != deltaCheck || _pathDragOrigY != deltaCheckY)
            {
                // Bounds are recalculated first so that the after-state below includes the path's
                // new X, Y, Width and Height as well as its nodes.
                RecalcPathBounds(pathNode);

                // The live nodes are about to be replaced, so the after-state is copied into
                // independent objects first.
                var afterNodes = SnapshotBezierNodes(pathNode.BezierNodes);
                double afterX = pathNode.X, afterY = pathNode.Y, afterW = pathNode.Width, afterH = pathNode.Height;

                // Apply before-state so the undo captures it correctly
                pathNode.BezierNodes = _pathNodeSnapshotNodes.Select(n => new BezierNode
                {
                    X = n.X,
                    Y = n.Y,
                    Cp1X = n.Cp1X,
                    Cp1Y = n.Cp1Y,
                    Cp2X = n.Cp2X,
                    Cp2Y = n.Cp2Y,
                    IsSmooth = n.IsSmooth
                }).ToList();
                // The pre-drag box is restored together with the pre-drag nodes, so the object
                // matches the command's before-state when it is executed.
                pathNode.X = _pathNodeSnapshotX;
                pathNode.Y = _pathNodeSnapshotY;
                pathNode.Width = _pathNodeSnapshotW;
                pathNode.Height = _pathNodeSnapshotH;

                // The command gets both full states: the node lists and the bounding box before
                // and after.
                var moveCmd = new MoveBezierNodeCommand(pathNode.Id, _pathNodeSnapshotNodes, _pathNodeSnapshotX, _pathNodeSnapshotY, _pathNodeSnapshotW, _pathNodeSnapshotH,
                    afterNodes, afterX, afterY, afterW, afterH);
                _undoRedo.Execute(moveCmd, _doc);
            }
        }

        // The drag state is reset whether or not a command was issued. Index -1 and an empty
        // target are the same "nothing" values that GetPathNodeAtPoint returns for a miss.
        _isPathNodeDragging = false;
        _pathDragNodeIndex = -1;
        _pathDragTarget = "";
        _pathNodeSnapshotNodes = null;
        await RenderCanvas(false);
    }

    // ── Drag completion ──
    private async Task HandleSelectUp(double x, double y)
    {
        // Without a selection nothing was being dragged, so the JS snapshot and overlay clearing
        // below is skipped as well.
        if (_selectedObject == null)
            return;

        // Drag snapshots held by the JS module are cleared before any branch runs, whichever
        // handle was used.
        await (await GetJsModule()).InvokeVoidAsync("clearDragSnapshots", _canvasRef);

        // Handles 9 and 10 are line endpoints from GetHandleAtPoint. A change of less than 0.1 in
        // every one of X, Y, Width and Height counts as no change.
        if (_dragHandle is 9 or 10)
        {
            // Line endpoint handles moved the whole object — revert to original position
            // then restore Width/Height for undo
            var curX = _selectedObject.X;
            var curY = _selectedObject.Y;
            var curW = _selectedObject.Width;
            var curH = _selectedObject.Height;

            if (Math.Abs(curX - _dragObjStartX) > 0.1 || Math.Abs(curY - _dragObjStartY) > 0.1 ||
                Math.Abs(curW - _dragObjStartW) > 0.1 || Math.Abs(curH - _dragObjStartH) > 0.1)
            {
                // The start box is put back, and the current box goes into the command as its
                // after-state.
                _selectedObject.X = _dragObjStartX;
                _selectedObject.Y = _dragObjStartY;
                _selectedObject.Width = _dragObjStartW;
                _selectedObject.Height = _dragObjStartH;

                var cmd = new ResizeObjectCommand(
                    _selectedObject.Id,
                    _dragObjStartX, _dragObjStartY, _dragObjStartW, _dragObjStartH,
                    curX, curY, curW, curH);
                _undoRedo.Execute(cmd, _doc);
            }
        }
        else if (_dragHandle is not (-1 or 8))
        {
            var resizeX = _selectedObject.X;
            var resizeY = _selectedObject.Y;
            var resizeW = _selectedObject.Width;
            var resizeH = _selectedObject.Height;

            // Capture after-state of bezier nodes BEFORE reverting (for composite undo)
            List<BezierNode>? afterResizeNodes = null;
            // The nodes are captured only if a resize snapshot was taken for this path. Resizing a
            // path changes its nodes as well as its box, so both need undo data.
            if (_selectedObject is PathObject resPathAfter && resPathAfter.BezierNodes != null && _pathResizeSnapshotNodes != null)
                afterResizeNodes = SnapshotBezierNodes(resPathAfter.BezierNodes);

            var resizeCmd = new ResizeObjectCommand(
                _selectedObject.Id,
                _dragObjStartX, _dragObjStartY, _dragObjStartW, _dragObjStartH,
                resizeX, resizeY, resizeW, resizeH);

            // Revert before-state on screen so the command restores it correctly
            _selectedObject.X = _dragObjStartX;
            _selectedObject.Y = _dragObjStartY;
            _selectedObject.Width = _dragObjStartW;
            _selectedObject.Height = _dragObjStartH;
            if (_selectedObject is PathObject resPathRevert && _pathResizeSnapshotNodes != null)
            {
                // The before-state nodes are restored as fresh copies, so later edits to the live
                // path cannot change the stored snapshot list.
                resPathRevert.BezierNodes = _pathResizeSnapshotNodes.Select(n => new BezierNode
                {
                    X = n.X,
                    Y = n.Y,
                    Cp1X = n.Cp1X,
                    Cp1Y = n.Cp1Y,
                    Cp2X = n.Cp2X,
                    Cp2Y = n.Cp2Y
                }).ToList();
            }

            var commands = new List<IEditorCommand> { resizeCmd };

            // Composite with bezier node command if path
            if (afterResizeNodes != null && _pathResizeSnapshotNodes != null)
                commands.Add(new MoveBezierNodeCommand(_selectedObject.Id, _pathResizeSnapshotNodes, _dragObjStartX, _dragObjStartY, _dragObjStartW, _dragObjStartH, afterResizeNodes, resizeX, resizeY, resizeW, resizeH));

            // The snapshot has been handed to the command, so it is cleared to keep a later drag
            // from reusing it.
            _pathResizeSnapshotNodes = null;

            // If layer has mask, offset mask by the same delta and transform mask bitmap
            if (_dragObjectLayer?.HasMask == true && _dragObjectLayer.IsMaskLinked &&
                !string.IsNullOrEmpty(_dragObjectLayer.MaskImageId))
            {
                // The mask follows the top-left corner of the box. Example: X going from 100 to
                // 120 moves the mask offset from its start value to start + 20.
                double maskDeltaX = resizeX - _dragObjStartX;
                double maskDeltaY = resizeY - _dragObjStartY;

                // Offset the mask
                if (Math.Abs(maskDeltaX) > 0.01 || Math.Abs(maskDeltaY) > 0.01)
                {
                    // The offset is reset to its start value so that the MaskOffsetCommand begins
                    // from its before-state.
                    _dragObjectLayer.MaskOffsetX = _dragMaskStartOffsetX;
                    _dragObjectLayer.MaskOffsetY = _dragMaskStartOffsetY;
                    commands.Add(new MaskOffsetCommand(_dragObjectLayer.Id,
                        _dragMaskStartOffsetX, _dragMaskStartOffsetY,
                        _dragMaskStartOffsetX + maskDeltaX, _dragMaskStartOffsetY + maskDeltaY));
                }

                // Scale mask bitmap to match the new object bounds
                double scaleX = _dragObjStartW > 0.1 ? resizeW / _dragObjStartW : 1.0;
                // Scale is the new size over the start size. Example: width 200 to 300 gives
                // scaleX 1.5. A start size of 0.1 or less uses 1.0 so the division never uses a
                // near-zero size.
                double scaleY = (_dragObjStartH > 0.1) ? resizeH / _dragObjStartH : 1.0;
                // The bitmap is transformed only when either axis scales by more than 0.001.
                if (Math.Abs(scaleX - 1.0) > 0.001 || Math.Abs(scaleY - 1.0) > 0.001)
                {
                    var jsm = await GetJsModule();
                    // Base64 images taken before and after the JS transform give MaskPaintCommand
                    // its before-state and after-state pixels. A null result becomes an empty
                    // string.
                    string beforeB64 = await jsm.InvokeAsync<string>("getImageAsBase64", _dragObjectLayer.MaskImageId) ?? "";
                    // Pivot is the object's original top-left corner in mask space
                    double pivotX = _dragObjStartX - _dragMaskStartOffsetX;
                    // The pivot is the original top-left corner minus the mask's start offset, which puts
                    // it in mask-bitmap coordinates. Example: X 100, offset 30 gives pivotX
                    // 70.
                    double pivotY = _dragObjStartY - _dragMaskStartOffsetY;
                    // The angle argument is 0, so the bitmap is only scaled about the pivot. The
                    // canvas size is passed as whole pixels.
                    await jsm.InvokeVoidAsync("transformMaskBitmap",
                        _dragObjectLayer.MaskImageId,
                        scaleX, scaleY, 0.0, pivotX, pivotY,
                        (int)_doc.CanvasWidth, (int)_doc.CanvasHeight);
                    string afterB64 = await jsm.InvokeAsync<string>("getImageAsBase64", ($"{_dragObjectLayer!.MaskImageId}")) ?? "";
                    commands.Add(new MaskPaintCommand("Scale mask", _dragObjectLayer.MaskImageId!, beforeB64)
                    { AfterBase64 = afterB64 });
                }
            }

            // A composite is used only when mask or node commands were added, so a plain resize is
            // recorded as a single command.
            if (commands.Count > 1)
                _undoRedo.Execute(new CompositeCommand("Resize", commands), _doc);
            else
                _undoRedo.Execute(resizeCmd, _doc);
        }
        else if (_dragHandle == 8 && Math.Abs(_selectedObject.Rotation - _dragObjStartW) > 0.1)
        {
            var newRotation = _selectedObject.Rotation;
            var oldRotation = _dragObjStartW; // dragStartW holds original rotation

            // Rotation is put back to its old value so that the command starts from its
            // before-state, as in the other branches.
            _selectedObject.Rotation = oldRotation; // revert before-state

            var rotCmd = new RotateObjectCommand(
                _selectedObject.Id,
                oldRotation,
                newRotation);

            var commands = new List<IEditorCommand> { rotCmd };

            // If layer has mask, rotate mask bitmap too
            if (_dragObjectLayer?.HasMask == true && _dragObjectLayer.IsMaskLinked &&
                !string.IsNullOrEmpty(_dragObjectLayer.MaskImageId))
            {
                var jsm2 = await GetJsModule();
                string beforeB64 = await jsm2.InvokeAsync<string>("getImageAsBase64", _dragObjectLayer.MaskImageId) ?? "";
                // This value is the rotation change in degrees (new minus old), and it is passed
                // as the angle argument of transformMaskBitmap.
                double scaleDelta = newRotation - oldRotation;
                // pivot = object center in mask space
                double pivotX = _selectedObject.X + _selectedObject.Width / 2.0 - _dragObjectLayer.MaskOffsetX;
                double pivotY = _selectedObject.Y + _selectedObject.Height / 2.0 - _dragObjectLayer.MaskOffsetY;
                // Scale is passed as 1.0 on both axes, so only the rotation is applied.
                await jsm2.InvokeVoidAsync("transformMaskBitmap",
                    _dragObjectLayer.MaskImageId,
                    1.0, 1.0, scaleDelta, pivotX, pivotY,
                    (int)_doc.CanvasWidth, (int)_doc.CanvasHeight);
                string afterB64 = await jsm2.InvokeAsync<string>("getImageAsBase64", _dragObjectLayer.MaskImageId) ?? "";
                commands.Add(new MaskPaintCommand("Rotate mask", _dragObjectLayer.MaskImageId, beforeB64)
                { AfterBase64 = afterB64 });
            }

            // As with resize, a composite is made only when a mask command was added.
            if (commands.Count > 1)
                _undoRedo.Execute(new CompositeCommand("Rotate", commands), _doc);
            else
                _undoRedo.Execute(rotCmd, _doc);
        }
        else if (_dragHandle == -1)
        {
            var moveX = _selectedObject.X;
            var moveY = _selectedObject.Y;
            // Both axes use the 0.1 threshold, so a plain click on the body makes no command.
            var moved = Math.Abs(moveX - _dragObjStartX) > 0.1 || Math.Abs(moveY - _dragObjStartY) > 0.1;

            if (moved)
            {
                var moveCommands = new List<IEditorCommand>();

                // Primary object
                _selectedObject.X = _dragObjStartX;
                _selectedObject.Y = _dragObjStartY;
                // The primary object was just put back to its start, and its command records the
                // move from start to the released position.
                moveCommands.Add(new MoveObjectCommand(
                    _selectedObject.Id, _dragObjStartX, _dragObjStartY, moveX, moveY));

                // Multi-move: move all captured objects by same delta
                if (_dragMultiStarts != null)
                {
                    // Every other captured object moves by the primary object's delta. Example:
                    // primary moved from 100 to 140 means an object that started at 10 goes to 50.
                    double deltaX = moveX - _dragObjStartX;
                    double deltaY = moveY - _dragObjStartY;
                    foreach (var kvp in _dragMultiStarts)
                    {
                        var (id, (origX, origY)) = kvp;
                        // The primary object may also be in the captured set, and it already has a
                        // command.
                        if (id == _selectedObject.Id) continue; // already handled
                        // Objects are looked up by id across all layers. An id that no longer
                        // exists is skipped.
                        var o = _doc.Layers.SelectMany(l => l.Objects).FirstOrDefault(o2 => o2.Id == id);
                        if (o == null) continue;
                        double newX = origX + deltaX, newY = origY + deltaY;
                        // Each object is reset to its captured start so that its command starts
                        // from its before-state.
                        o.X = origX;
                        o.Y = origY;
                        moveCommands.Add(new MoveObjectCommand(id, origX, origY, newX, newY));
                    }
                }
                // If layer has mask, also move the mask bitmap
                if (_dragObjectLayer?.HasMask == true && _dragObjectLayer.IsMaskLinked)
                {
                    // These are the target mask offsets: the start offset plus the object's
                    // movement. Example: start offset 30 and X moving from 100 to 140 gives 70.
                    double deltaX = _dragMaskStartOffsetX + (moveX - _dragObjStartX);
                    double deltaY = _dragMaskStartOffsetY + (moveY - _dragObjStartY);
                    _dragObjectLayer.MaskOffsetX = _dragMaskStartOffsetX;
                    _dragObjectLayer.MaskOffsetY = _dragMaskStartOffsetY;
                    moveCommands.Add(new MaskOffsetCommand(_dragObjectLayer.Id,
                        _dragMaskStartOffsetX, _dragMaskStartOffsetY,
                        deltaX, deltaY));
                }

                if (moveCommands.Count > 1)
                    _undoRedo.Execute(new CompositeCommand("Move", moveCommands), _doc);
                else
                    _undoRedo.Execute(moveCommands[0], _doc);
            }

            // The multi-move set is cleared whether or not anything moved, so the next drag starts
            // empty.
            _dragMultiStarts = null;
        }

        // The overlay is cleared before the final redraw for every drag outcome that reaches this
        // point.
        await (await GetJsModule()).InvokeVoidAsync("clearOverlay", _canvasRef);
        await RenderCanvas(false);
    }

    // ── Hit-test helpers ──────────────────────────────────────────
    private int GetHandleAtPoint(double px, double py, EditorObject obj)
    {
        // A hit needs the point within 10 of a handle on both axes, which makes a 20 by 20 square.
        const double grabR = 10.0; // screen px

        double ox = obj.X;
        double oy = obj.Y;
        double ow = obj.Width;
        double oh = obj.Height;

        // Line/Arrow handles — always locked to the bounding box corners
        bool isLine = obj is ShapeObject s && s.ShapeType is ShapeType.Line or ShapeType.Arrow;
        if (isLine)
        {
            // Endpoint 1 at the top-left corner
            if (Math.Abs(px - ox) < grabR && Math.Abs(py - oy) < grabR) return 9;
            // Endpoint 2 at the bottom-right corner
            if (Math.Abs(px - (ox + ow)) < grabR && Math.Abs(py - (oy + oh)) < grabR) return 10;
            return -1;
        }

        double cx = obj.X + obj.Width / 2.0;  // rotation center for shapes
        double cy = obj.Y + obj.Height / 2.0;

        // Rotate the HIT POINT into the object's local frame (inverse rotation).
        // This lets us do axis-aligned hit tests regardless of rotation.
        double hpx = px, hpy = py;
        if (Math.Abs(obj.Rotation) > 0.01)
        {
            // This is the inverse rotation about the box centre. Example: at 90 degrees, a point
            // 10 right of the centre maps to 10 above it, which is where the unrotated top-middle
            // lies.
            double rad = -obj.Rotation * Math.PI / 180.0;
            double dx = px - cx, dy = py - cy;
            hpx = cx + dx * Math.Cos(rad) - dy * Math.Sin(rad);
            hpy = cy + dx * Math.Sin(rad) + dy * Math.Cos(rad);
        }

        // Rotation handle sits 25 px ABOVE the BOUNDING BOX TOP EDGE, not the shape center.
        double rnx = cx, rny = oy - 25;
        // The rotation handle is tested before the resize handles, so it wins where their squares
        // overlap on small boxes.
        if (Math.Abs(hpx - rnx) < grabR && Math.Abs(hpy - rny) < grabR)
            return 8;

        // Indices 0 to 7 run left to right and top to bottom: 0, 1 and 2 along the top, 3 and 4 on
        // the left and right middles, 5, 6 and 7 along the bottom. HandleSelectUp treats all of
        // them as resize handles.
        var h = new[] {
            new[] { ox, oy }, new[] { ox + ow / 2, oy }, new[] { ox + ow, oy },
            new[] { ox, oy + oh / 2 },               new[] { ox + ow, oy + oh / 2 },
            new[] { ox, oy + oh }, new[] { ox + ow / 2, oy + oh }, new[] { ox + ow, oy + oh },
        };
        // The first matching index wins. For a box narrower than 20, the corner therefore takes
        // precedence over the nearby middle handle.
        for (int i = 0; i < h.Length; i++)
            if (Math.Abs(hpx - h[i][0]) < grabR && Math.Abs(hpy - h[i][1]) < grabR)
                return i;
        return -1;
    }

    /// <summary>Returns (nodeIndex, nodeType) for a hit on a PathObject's bezier nodes. nodeIndex = -1 if none hit.
    /// Handle screen positions are computed using the path offset so they work correctly
    /// regardless of whether nodes have been normalized or not.</summary>
    private (int nodeIndex, string nodeType) GetPathNodeAtPoint(double px, double py, PathObject path)
    {
        // With fewer than two nodes nothing can be hit, and the same (-1, "") as a miss is
        // returned.
        if (path.BezierNodes == null || path.BezierNodes.Count < 2) return (-1, "");
        // The node hit area is the point within 8 on both axes, so it is smaller than the 10 used
        // for object handles.
        const double nodeR = 8.0;

        // Adding the offset turns stored node coordinates into canvas positions. No rotation is
        // applied to path nodes here.
        var (offX, offY) = ComputePathOffset(path);

        // Check handles first (they're usually closer to the anchor)
        for (int i = 0; i < path.BezierNodes.Count; i++)
        {
            // All control points of all nodes are tested before any anchor, so a handle lying on
            // top of an anchor is the one that gets grabbed. Within a node, cp1 is tested before
            // cp2, and the lower node index wins.
            var node = path.BezierNodes[i];
            if (node.Cp1X.HasValue && node.Cp1Y.HasValue)
            {
                if (Math.Abs(px - (node.Cp1X.Value + offX)) < nodeR &&
                    Math.Abs(py - (node.Cp1Y.Value + offY)) < nodeR)
                    return (i, "cp1");
            }
            if (node.Cp2X.HasValue && node.Cp2Y.HasValue)
            {
                if (Math.Abs(px - (node.Cp2X.Value + offX)) < nodeR &&
                    Math.Abs(py - (node.Cp2Y.Value + offY)) < nodeR)
                    return (i, "cp2");
            }
        }

        // Then check anchors
        for (int i = 0; i < path.BezierNodes.Count; i++)
        {
            // Anchors are tested only after no control point matched, again with the lowest index
            // first.
            var node = path.BezierNodes[i];
            if (Math.Abs(px - (node.X + offX)) < nodeR &&
                Math.Abs(py - (node.Y + offY)) < nodeR)
                return (i, "anchor");
        }

        return (-1, "");
    }

    /// <summary>
    /// Compute the offset that, added to bezier node coordinates, moves them onto the path's bbox origin:
    ///   offset = path.X - min(all node.X, Cp1X, Cp2X), likewise for Y.
    /// </summary>
    private static (double offX, double offY) ComputePathOffset(PathObject path)
    {
        // Null or single-node lists give (0,0), which callers such as NormalizePathNodes read as
        // "no shift".
        if (path.BezierNodes == null || path.BezierNodes.Count < 2) return (0, 0);

        // The minimum covers anchors and every control point that is present, matching the extent
        // that RecalcPathBounds uses. Example: path.X 50 with the smallest node X of 10 gives offX
        // 40.
        double minX = double.MaxValue, minY = double.MaxValue;
        foreach (var n in path.BezierNodes)
        {
            if (n.X < minX) minX = n.X;
            if (n.Y < minY) minY = n.Y;
            if (n.Cp1X.HasValue && n.Cp1X.Value < minX) minX = n.Cp1X.Value;
            if (n.Cp1Y.HasValue && n.Cp1Y.Value < minY) minY = n.Cp1Y.Value;
            if (n.Cp2X.HasValue && n.Cp2X.Value < minX) minX = n.Cp2X.Value;
            if (n.Cp2Y.HasValue && n.Cp2Y.Value < minY) minY = n.Cp2Y.Value;
        }

        return (path.X - minX, path.Y - minY);
    }

    /// <summary>
    /// Recalculate bounding box from all bezier node endpoints/handles.
    /// Call after any node position change.
    /// </summary>
    private static void RecalcPathBounds(PathObject path)
    {
        // Only an empty or null node list is skipped, so a single node still sets the bounds.
        if (path.BezierNodes == null || path.BezierNodes.Count < 1) return;

        double minX = double.MaxValue, minY = double.MaxValue;
        double maxX = double.MinValue, maxY = double.MinValue;

        foreach (var node in path.BezierNodes)
        {
            minX = Math.Min(minX, node.X);
            minY = Math.Min(minY, node.Y);
            maxX = Math.Max(maxX, node.X);
            maxY = Math.Max(maxY, node.Y);
            if (node.Cp1X.HasValue) { minX = Math.Min(minX, node.Cp1X.Value); maxX = Math.Max(maxX, node.Cp1X.Value); }
            if (node.Cp1Y.HasValue) { minY = Math.Min(minY, node.Cp1Y.Value); maxY = Math.Max(maxY, node.Cp1Y.Value); }
            if (node.Cp2X.HasValue) { minX = Math.Min(minX, node.Cp2X.Value); maxX = Math.Max(maxX, node.Cp2X.Value); }
            if (node.Cp2Y.HasValue) { minY = Math.Min(minY, node.Cp2Y.Value); maxY = Math.Max(maxY, node.Cp2Y.Value); }
        }

        path.X = minX;
        path.Y = minY;
        // Width and Height never drop below 1. Example: one node at (5,5) with no handles gives X
        // 5, Y 5 and a 1 by 1 box.
        path.Width = Math.Max(maxX - minX, 1);
        path.Height = Math.Max(maxY - minY, 1);
    }

    /// <summary>
    /// Shift all bezier node coordinates so their bounding box starts at path.X/Y.
    /// path.X/Y are left unchanged.
    /// </summary>
    private static void NormalizePathNodes(PathObject path)
    {
        // The early return also covers null or single-node lists, because ComputePathOffset gives
        // (0,0) for them, so the null-forgiving dereference below is not reached in those cases.
        var (offX, offY) = ComputePathOffset(path);
        if (offX == 0 && offY == 0) return;

        foreach (var node in path.BezierNodes!)
        {
            node.X += offX;
            node.Y += offY;
            // The Y of each control point is shifted only when its X is present; adding to a null
            // Y leaves it null.
            if (node.Cp1X.HasValue) { node.Cp1X += offX; node.Cp1Y += offY; }
            if (node.Cp2X.HasValue) { node.Cp2X += offX; node.Cp2Y += offY; }
        }
    }

    /// <summary>
    /// Deep copies are returned, so an undo snapshot does not change when the live nodes are edited
    /// afterwards. IsSmooth is copied along with every coordinate.
    /// </summary>
    private static List<BezierNode> SnapshotBezierNodes(List<BezierNode> nodes)
    {
        return nodes.Select(n => new BezierNode
        {
            X = n.X,
            Y = n.Y,
            Cp1X = n.Cp1X,
            Cp1Y = n.Cp1Y,
            Cp2X = n.Cp2X,
            Cp2Y = n.Cp2Y,
            IsSmooth = n.IsSmooth
        }).ToList();
    }
}
