/*
 * Turns pointer and keyboard events coming from the canvas script into editor actions.
 * OnPointerDown first closes popups, inline text editing and any selection border, moves drawing
 * off preset layers, then starts the active tool's operation. OnPointerMove continues it and
 * OnPointerUp finishes it, each acting only while that tool's in-progress flag is set. The
 * press-time fields written in HandleSelectDown (drag start, object start, mask offsets,
 * multi-selection starts) are what HandleSelectDrag measures every move against. OnKeyDown maps
 * shortcuts to commands, and many of them are blocked while the active banner is locked. OnKeyUp
 * tracks the space key, which switches a fill-image shape drag to moving the image offset.
 */
using Evnobex.Components.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Evnobex.Components.Tools;

public partial class EvnobexImageEditor
{
    [JSInvokable]
    public async Task OnPointerDown(double x, double y, int button, bool shift, bool ctrl = false)
    {
        // Only button 0, the primary button in DOM pointer events, starts anything; other buttons
        // are ignored before any state changes.
        if (button != 0) return;
        if (_canvasPaused) return;
        // While the active banner is locked, only the Select tool may act on a press.
        if (IsActiveBannerLocked && _activeTool != EditorTool.Select) return;

        // Any open dropdown or popup is dismissed by a press on the canvas, even when the tool
        // then does nothing.
        _openThicknessDropdown = null;
        _showSnapToPopup = false;
        _showFalloffDropdown = false;

        // If inline text editor is open, close it first
        if (_isInlineEditing) {
            // The inline-editing state is cleared, the script overlay hidden and the canvas
            // redrawn; the press is not used up and still goes on to the active tool below.
            _isInlineEditing = false;
            _inlineEditingObjId = null;
            await (await GetJsModule()).InvokeVoidAsync("hideInlineTextEditor");
            await RenderCanvas();
        }

        // Close file/export menus when clicking on canvas
        _showExportMenu = false;
        _showFileMenu = false;

        // If a selection border is active, clear it.
        if (_activeSelectionPolygon != null &&
            (_activeTool == EditorTool.Crop || _activeTool == EditorTool.Marquee ||
             _activeTool == EditorTool.MagicWand || _activeTool == EditorTool.Lasso ||
             _activeTool == EditorTool.PolygonalLasso))
        {
            // The inside/outside test must run before the polygon is cleared. A press inside the
            // old border, or any press with Crop or PolygonalLasso, clears the border and then
            // still reaches the tool. A press outside with Marquee, MagicWand or Lasso only clears
            // it.
            bool wasOutside = !PointInPolygon(x, y, _activeSelectionPolygon);
            _activeSelectionPolygon = null;
            _isSelectionInverted = false;
            await (await GetJsModule()).InvokeVoidAsync("stopMarchingAnts");
            if (wasOutside && (_activeTool == EditorTool.Marquee ||
                               _activeTool == EditorTool.MagicWand ||
                               _activeTool == EditorTool.Lasso))
            {
                // Discard the click — don't fall through to perform another select/create action.
                StateHasChanged();
                return;
            }
        }

        // If active layer is a preset, redirect to first editable layer
        if (_doc.ActiveLayer.IsPreset && _activeTool != EditorTool.Select)
        {
            // Non-Select tools never work on a preset layer. With layers [preset, preset, image],
            // index 2 becomes active; if every layer is a preset, the press is dropped without a
            // re-render.
            int firstEditable = _doc.Layers.FindIndex(l => !l.IsPreset);
            if (firstEditable >= 0)
                _doc.ActiveLayerIndex = firstEditable;
            else
                return;
        }

        // A tool with no case here does nothing beyond the StateHasChanged after the switch.
        switch (_activeTool)
        {
            case EditorTool.Select:
                await HandleSelectDown(x, y, shift);
                break;
            case EditorTool.Lasso:
                StartLasso(x, y);
                break;
            case EditorTool.PolygonalLasso:
                await HandlePolyLassoClick(x, y);
                break;
            case EditorTool.Pencil:
            case EditorTool.Eraser:
                StartFreehandDraw(x, y);
                break;
            case EditorTool.CloneStamp:
                await HandleCloneStampDown(x, y, ctrl);
                break;
            case EditorTool.Spray:
                StartSpray(x, y);
                break;
            case EditorTool.Pen:
                await HandlePenClick(x, y);
                break;
            case EditorTool.Calligraphy:
                StartCalligraphyDraw(x, y);
                break;
            case EditorTool.Rectangle:
            case EditorTool.Ellipse:
            case EditorTool.Triangle:
            case EditorTool.Line:
            case EditorTool.Arrow:
                StartShapeCreate(x, y);
                break;
            case EditorTool.Text:
                await PlaceText(x, y);
                break;
            case EditorTool.Crop:
                StartCrop(x, y);
                break;
            case EditorTool.Pan:
                // Only the start point is stored here; the actual movement arrives through
                // OnPanDelta, and OnPointerMove ignores Pan.
                _isPanning = true;
                _panStartX = x;
                _panStartY = y;
                break;
            case EditorTool.PaintBucket:
                await HandlePaintBucket(x, y);
                break;
            case EditorTool.Marquee:
                StartMarqueeSelect(x, y);
                break;
            case EditorTool.EyeDropper:
                await HandleEyeDropper(x, y);
                break;
            case EditorTool.MagicWand:
                await HandleMagicWand(x, y);
                break;
            case EditorTool.Gradient:
                StartGradientDrag(x, y);
                break;
            case EditorTool.WebComponent:
                await PlaceWebComponent(x, y);
                break;
        }
        StateHasChanged();
    }

    /// <summary>
    /// No button or pause check is made on moves; each tool reacts only if its flag was set by an
    /// earlier press, so plain hovering changes nothing except _lastShift.
    /// </summary>
    [JSInvokable]
    public async Task OnPointerMove(double x, double y, object[] batchedPoints, bool shift = false)
    {
        _lastShift = shift;
        switch (_activeTool)
        {
            case EditorTool.Select:
                // A path-node drag takes precedence because HandleSelectDown sets
                // _isPathNodeDragging and returns without setting _isDragging.
                if (_isPathNodeDragging) await HandlePathNodeDrag(x, y);
                else if (_isDragging) await HandleSelectDrag(x, y, shift);
                break;
            case EditorTool.Lasso:
                if (_isLassoing) await ContinueLasso(x, y);
                break;
            case EditorTool.PolygonalLasso:
                if (_isPolyLassoing) await ContinuePolyLasso(x, y);
                break;
            case EditorTool.Pencil:
            case EditorTool.Eraser:
                if (_isDragging) await ContinueFreehandDraw(x, y);
                break;
            case EditorTool.CloneStamp:
                if (_isDragging) await ContinueCloneStamp(x, y);
                break;
            case EditorTool.Spray:
                if (_isDragging) await ContinueSpray(x, y);
                break;
            case EditorTool.Pen:
                // Pen priority: an existing node being dragged, then a new node's handle drag,
                // then a preview segment while a path is open.
                if (_isPathNodeDragging) await HandlePathNodeDrag(x, y);
                else if (_isPenDragging) await ContinuePenDrag(x, y);
                else if (_isPenDrawing) await DrawPenPreview(x, y);
                break;
            case EditorTool.Calligraphy:
                if (_isDragging) await ContinueCalligraphyDraw(x, y);
                break;
            case EditorTool.Rectangle:
            case EditorTool.Ellipse:
            case EditorTool.Triangle:
            case EditorTool.Line:
            case EditorTool.Arrow:
                if (_isCreating) await ContinueShapeCreate(x, y, shift);
                break;
            case EditorTool.Crop:
                if (_isCreating) await ContinueCrop(x, y);
                break;
            case EditorTool.Marquee:
                if (_isMarqueeSelecting) await ContinueMarqueeSelect(x, y);
                break;
            case EditorTool.Gradient:
                if (_isGradientDragging) await ContinueGradientDrag(x, y);
                break;
            case EditorTool.Pan:
                break;
        }
    }

    /// <summary>
    /// Relative deltas add up into the pan offset only between a Pan press and the next release;
    /// for example deltas (5,-2) then (3,1) shift the view by (8,-1).
    /// </summary>
    [JSInvokable]
    public async Task OnPanDelta(double dx, double dy)
    {
        if (_isPanning)
        {
            _panX += dx;
            _panY += dy;
            if (_showRulers) await UpdateRulers();
            StateHasChanged();
        }
    }

    /// <summary>
    /// Ends whichever operation the active tool has in progress. _isDragging, _isCreating and
    /// _isPanning are then reset for every tool, but the path-node and pen-drag flags are not reset
    /// here, so only their own end handlers clear them.
    /// </summary>
    [JSInvokable]
    public async Task OnPointerUp(double x, double y)
    {
        // PolygonalLasso has no case: releasing does not close it, and it stays open across
        // clicks. Escape in OnKeyDown is one way to clear it.
        switch (_activeTool)
        {
            case EditorTool.Select:
                if (_isPathNodeDragging) await HandlePathNodeUp();
                else if (_isDragging) await HandleSelectUp(x, y);
                break;
            case EditorTool.Lasso:
                if (_isLassoing) await EndLasso();
                break;
            case EditorTool.Pencil:
            case EditorTool.Eraser:
                if (_isDragging) await EndFreehandDraw();
                break;
            case EditorTool.CloneStamp:
                if (_isDragging) await EndCloneStamp();
                break;
            case EditorTool.Spray:
                if (_isDragging) await EndSpray();
                break;
            case EditorTool.Pen:
                if (_isPathNodeDragging) await HandlePathNodeUp();
                else if (_isPenDragging) EndPenDrag();
                break;
            case EditorTool.Calligraphy:
                if (_isDragging) await EndCalligraphyDraw();
                break;
            case EditorTool.Rectangle:
            case EditorTool.Ellipse:
            case EditorTool.Triangle:
            case EditorTool.Line:
            case EditorTool.Arrow:
                if (_isCreating) await EndShapeCreate(x, y);
                break;
            case EditorTool.Crop:
                if (_isCreating) await EndCrop(x, y);
                break;
            case EditorTool.Marquee:
                if (_isMarqueeSelecting) await EndMarqueeSelect(x, y);
                break;
            case EditorTool.Gradient:
                if (_isGradientDragging) await EndGradientDrag(x, y);
                break;
        }
        _isDragging = false;
        _isCreating = false;
        _isPanning = false;
        StateHasChanged();
    }

    [JSInvokable]
    public async Task OnPointerHover(double x, double y)
    {
        // Moves with no button held only update the open polygonal lasso, so its trailing segment
        // follows the pointer between clicks.
        if (_activeTool == EditorTool.PolygonalLasso && _isPolyLassoing)
            await ContinuePolyLasso(x, y);
    }

    [JSInvokable]
    public void OnKeyUp(string key)
    {
        // Releasing space also ends a fill-image offset drag, so further movement in the same drag
        // moves the whole object again.
        if (key == " ")
        {
            _isSpaceHeld = false;
            _isFillImageDragging = false;
        }
    }

    /// <summary>
    /// One if/else chain, where the first matching branch wins, so order matters. Ctrl+Backspace
    /// with a selection border fills it with the background colour; without a border it reaches the
    /// plain Delete/Backspace branch. Copy, Ctrl+H, save, Enter, Escape, space and tool letters
    /// ignore the banner lock.
    /// </summary>
    [JSInvokable]
    public async Task OnKeyDown(string key, bool ctrl, bool shift, bool alt)
    {
        // The held flag is set before the chain so a space press also reaches the animation branch
        // further down.
        if (key == " ") _isSpaceHeld = true;
        bool locked = IsActiveBannerLocked;
        // Key values are compared case-sensitively: Ctrl+Shift+Z reports "Z", matches no branch
        // and does nothing.
        if (ctrl && key == "z")
        {
            if (!locked) { await Undo(); StateHasChanged(); }
        }
        else if (ctrl && key == "y")
        {
            if (!locked) { await Redo(); StateHasChanged(); }
        }
        else if (ctrl && key == "h")
        {
            await ToggleHideExtras();
        }
        else if (ctrl && key == "a")
        {
            if (!locked) await SelectAll();
        }
        else if (ctrl && key == "c")
        {
            await CopySelection();
            StateHasChanged();
        }
        else if (ctrl && key == "v")
        {
            if (!locked) { await PasteSelection(); StateHasChanged(); }
        }
        else if (ctrl && key == "j")
        {
            if (!locked) { await DuplicateActiveLayer(); StateHasChanged(); }
        }
        else if (ctrl && key == "s")
        {
            // Ctrl+S saves in place when a file name is known or the editor is embedded in a host;
            // otherwise it opens Save As. With EnableSave off it does nothing.
            if (EnableSave)
            {
                if (_loadedFileName != null || HostMode == EditorHostMode.EmbeddedHost)
                    await HandleSave();
                else
                    await HandleSaveAs();
            }
        }
        else if (ctrl && shift && key == "I")
        {
            // Shift turns the key into uppercase "I", which is why this branch compares against
            // "I".
            if (!locked) { await InvertSelection(); await RenderCanvas(); StateHasChanged(); }
        }
        else if (ctrl && key == "t" && _selectedObject is not ShapeObject { ShapeType: ShapeType.Line or ShapeType.Arrow })
        {
            // Toggles between transform and move mode. The condition is also true when nothing is
            // selected; a selected Line or Arrow skips it, because those shapes use only endpoint
            // handles 9 and 10.
            if (!locked) { _selectionMode = _selectionMode == _smTransform ? _smMove : _smTransform; await RenderCanvas(); StateHasChanged(); }
        }
        else if (ctrl && key == "r" && _selectedObject != null && _selectedObject is not ShapeObject { ShapeType: ShapeType.Line or ShapeType.Arrow })
        {
            // Unlike Ctrl+T, this needs a selected object; pressing it again returns to move mode.
            if (!locked) { _selectionMode = _selectionMode == _smRotate ? _smMove : _smRotate; await RenderCanvas(); StateHasChanged(); }
        }
        else if (ctrl && key == "Backspace" && _activeSelectionPolygon != null)
        {
            if (!locked) await FillSelectionWithColor(_backgroundColor);
        }
        else if (key == "Delete" || key == "Backspace")
        {
            // Reached only when the Ctrl+Backspace branch above did not match.
            if (!locked) { await DeleteSelected(); StateHasChanged(); }
        }
        else if (key == "Enter")
        {
            // Enter only commits an open pen path; in any other state it does nothing.
            if (_isPenDrawing) { await CommitPenPath(); StateHasChanged(); }
        }
        else if (key == "Escape")
        {
            // An open pen path takes Escape alone and keeps the current selection. Otherwise an
            // open polygonal lasso is dropped and its overlay cleared, and then every kind of
            // selection is cleared.
            if (_isPenDrawing) { await CancelPenPath(); StateHasChanged(); return; }
            if (_isPolyLassoing)
            {
                _isPolyLassoing = false;
                _polyLassoPoints.Clear();
                await (await GetJsModule()).InvokeVoidAsync("clearOverlay", _canvasRef);
            }
            ClearHideExtrasIfNeeded();
            _doc.ClearSelection();
            _selectedObject = null;
            _isSelectionInverted = false;
            _activeSelectionPolygon = null;
            await (await GetJsModule()).InvokeVoidAsync("stopMarchingAnts");
            await RenderCanvas();
            StateHasChanged();
        }
        else if (key == "ArrowLeft")
        {
            // Steps by one unit; shift is passed through to NudgeSelected unchanged.
            if (!locked) await NudgeSelected(-1, 0, shift);
        }
        else if (key == "ArrowRight")
        {
            if (!locked) await NudgeSelected(1, 0, shift);
        }
        else if (key == "ArrowUp")
        {
            if (!locked) await NudgeSelected(0, -1, shift);
        }
        else if (key == "ArrowDown")
        {
            if (!locked) await NudgeSelected(0, 1, shift);
        }
        else if (key == " ")
        {
            // Space with no modifier comes here; it only toggles the preview when the active layer
            // is an animation effect.
            if (_doc.ActiveLayer.IsAnimationEffect)
            {
                await TogglePresetAnimation(_doc.ActiveLayer);
                StateHasChanged();
            }
        }
        else if (!ctrl && !alt)
        {
            // Letters are lowercased, so Shift+P still picks Pencil; W is the exception, where
            // shift picks MagicWand instead of Lasso. Ctrl or Alt combinations not caught above do
            // nothing, and unmatched keys still trigger a re-render.
            switch (key.ToLowerInvariant())
            {
                case "s": await SetTool(EditorTool.Select); break;
                case "p": await SetTool(EditorTool.Pencil); break;
                case "d": await SetTool(EditorTool.Eraser); break;
                case "b": await SetTool(EditorTool.Rectangle); break;
                case "e": await SetTool(EditorTool.Ellipse); break;
                case "r": await SetTool(EditorTool.Triangle); break;
                case "l": await SetTool(EditorTool.Line); break;
                case "a": await SetTool(EditorTool.Arrow); break;
                case "t": await SetTool(EditorTool.Text); break;
                case "c": await SetTool(EditorTool.Crop); break;
                case "h": await SetTool(EditorTool.Pan); break;
                case "g": await SetTool(EditorTool.Gradient); break;
                case "w": await SetTool(shift ? EditorTool.MagicWand : EditorTool.Lasso); break;
                case "f": await SetTool(EditorTool.PaintBucket); break;
                case "m": await SetTool(EditorTool.Marquee); break;
                case "i": await SetTool(EditorTool.EyeDropper); break;
                case "j": await SetTool(EditorTool.CloneStamp); break;
                case "y": await SetTool(EditorTool.Spray); break;
                case "n": await SetTool(EditorTool.Pen); break;
                case "k": await SetTool(EditorTool.Calligraphy); break;
                case "q": await SetTool(EditorTool.MagicWand); break;
                case "x": SwapForeBackColors(); break;
            }
            StateHasChanged();
        }
    }

    /// <summary>
    /// Press priority for the Select tool: a path node or control point (move mode, two or more
    /// Bézier nodes), then Line/Arrow endpoint handles, then resize or rotate handles in transform
    /// or rotate mode, and finally a hit test. Each of the first three returns as soon as it
    /// matches.
    /// </summary>
    private async Task HandleSelectDown(double x, double y, bool shift)
    {
        _isFillImageDragging = false;

        // If the selected object is a path, check for node/control-point handle first.
        if (_selectionMode == _smMove && _selectedObject is PathObject selectedPath
            && selectedPath.BezierNodes is { Count: >= 2 })
        {
            // A negative index means no node or control-point handle lies under the pointer.
            var (nodeIdx, nodeTarget) = GetPathNodeAtPoint(x, y, selectedPath);
            if (nodeIdx >= 0)
            {
                // Normalisation runs before the original coordinates and node snapshot are read,
                // so both reflect the normalised nodes.
                NormalizePathNodes(selectedPath);
                _isPathNodeDragging = true;
                _pathDragNodeIndex = nodeIdx;
                _pathDragTarget = nodeTarget;
                _dragStartX = x;
                _dragStartY = y;
                var n = selectedPath.BezierNodes[nodeIdx];
                // A missing control point falls back to its node's anchor; for target "cp1" with
                // Cp1X null, the drag starts from n.X.
                _pathDragOrigX = nodeTarget switch { "cp1" => n.Cp1X ?? n.X, "cp2" => n.Cp2X ?? n.X, _ => n.X };
                _pathDragOrigY = nodeTarget switch { "cp1" => n.Cp1Y ?? n.Y, "cp2" => n.Cp2Y ?? n.Y, _ => n.Y };
                // Copies of the nodes and the path's bounds at press time are kept in fields for
                // the later node-drag and release handlers.
                _pathNodeSnapshotNodes = SnapshotBezierNodes(selectedPath.BezierNodes);
                _pathNodeSnapshotX = selectedPath.X;
                _pathNodeSnapshotY = selectedPath.Y;
                _pathNodeSnapshotW = selectedPath.Width;
                _pathNodeSnapshotH = selectedPath.Height;
                return;
            }
        }

        // Check handles on selected shape first (before hit test)
        if (_selectedObject is ShapeObject { ShapeType: ShapeType.Line or ShapeType.Arrow })
        {
            // For lines and arrows, only handles 9 and 10 count, whatever the selection mode; any
            // other result falls through to the hit test, and the else-if keeps these shapes out
            // of the resize/rotate branch.
            _dragHandle = GetHandleAtPoint(x, y, _selectedObject);
            if (_dragHandle is 9 or 10)
            {
                _isDragging = true;
                _dragStartX = x;
                _dragStartY = y;
                _dragObjStartX = _selectedObject.X;
                _dragObjStartY = _selectedObject.Y;
                _dragObjStartW = _selectedObject.Width;
                _dragObjStartH = _selectedObject.Height;
                return;
            }
        }
        else if (_selectedObject != null && _selectionMode != _smMove)
        {
            _dragHandle = GetHandleAtPoint(x, y, _selectedObject);
            // Transform mode accepts handles 0–7 and rotate mode only handle 8; in rotate mode a
            // press on handle 3 falls through to the hit test.
            if (_dragHandle >= 0 && ((_selectionMode == _smTransform && _dragHandle <= 7) || (_selectionMode == _smRotate && _dragHandle == 8)))
            {
                _isDragging = true;
                _dragStartX = x;
                _dragStartY = y;
                _dragObjStartX = _selectedObject.X;
                _dragObjStartY = _selectedObject.Y;
                // For the rotation handle, this field holds the starting rotation rather than the
                // width.
                _dragObjStartW = _dragHandle == 8 ? _selectedObject.Rotation : _selectedObject.Width;
                _dragObjStartH = _selectedObject.Height;
                // The layer and its mask offset at this press, for the linked mask handled on release.
                _dragObjectLayer = _doc.Layers.FirstOrDefault(l => l.Objects.Contains(_selectedObject));
                _dragMaskStartOffsetX = _dragObjectLayer?.MaskOffsetX ?? 0;
                _dragMaskStartOffsetY = _dragObjectLayer?.MaskOffsetY ?? 0;
                _pathResizeSnapshotNodes = _selectedObject is PathObject resizePath && resizePath.BezierNodes is not null
                    ? SnapshotBezierNodes(resizePath.BezierNodes) : null;
                // Snapshot layer content for fast resize rendering (skip for text resize and multi-select)
                if (!(_selectedObject is TextObject && _dragHandle >= 0 && _dragHandle <= 7) && _doc.AllSelectedObjects().Count <= 1)
                {
                    int dragLayerIdx = ComputeDraggedLayerIndex(_selectedObject);
                    if (dragLayerIdx >= 0)
                    {
                        var renderLayers = BuildRenderLayers(skipObjectId: false);
                        var jsSnap = await GetJsModule();
                        await jsSnap.InvokeVoidAsync("captureDragSnapshots", _canvasRef, renderLayers,
                            (int)_doc.CanvasWidth, (int)_doc.CanvasHeight, _doc.BackgroundColor,
                            _selectedObject.Id.ToString("N"), dragLayerIdx);
                    }
                }
                return;
            }
        }

        // Hit test for object selection
        var hit = _doc.HitTest(x, y);
        if (hit != null)
        {
            ClearHideExtrasIfNeeded(hit);
            // Shift toggles membership. Deselecting makes the last remaining selected object
            // primary, or null when none remain.
            if (shift)
            {
                if (hit.IsSelected)
                {
                    hit.IsSelected = false;
                    var remaining = _doc.AllSelectedObjects();
                    _selectedObject = remaining.Count > 0 ? remaining[^1] : null;
                }
                else
                {
                    hit.IsSelected = true;
                    _selectedObject = hit;
                }
            }
            else
            {
                // Pressing an object that is already selected keeps the whole multi-selection so
                // it can be dragged together; pressing an unselected one replaces it.
                if (!hit.IsSelected)
                {
                    _doc.ClearSelection();
                    hit.IsSelected = true;
                }
                _selectedObject = hit;
            }
            // Text without auto-fit opens in transform mode with resize handles; everything else
            // opens in move mode.
            _selectionMode = hit is TextObject { AutoFitText: false } ? _smTransform : _smMove;
            _isDragging = true;
            _dragHandle = -1; // whole-object move
            _dragStartX = x;
            _dragStartY = y;
            // After shift-deselecting the last object, _selectedObject is null, so the start falls
            // back to the hit object's position.
            _dragObjStartX = _selectedObject?.X ?? hit.X;
            _dragObjStartY = _selectedObject?.Y ?? hit.Y;
            var allSelected = _doc.AllSelectedObjects();
            // Press-time positions of every selected object, so each move can offset them all from
            // their starts.
            if (allSelected.Count > 1)
            {
                _dragMultiStarts = new Dictionary<Guid, (double X, double Y)>();
                foreach (var o in allSelected)
                    _dragMultiStarts[o.Id] = (o.X, o.Y);
            }
            else
            {
                _dragMultiStarts = null;
            }
            // The owning layer and its mask offset at press time, for moving a linked mask along
            // with the object.
            _dragObjectLayer = _doc.Layers.FirstOrDefault(l => l.Objects.Contains(_selectedObject ?? hit));
            _dragMaskStartOffsetX = _dragObjectLayer?.MaskOffsetX ?? 0;
            _dragMaskStartOffsetY = _dragObjectLayer?.MaskOffsetY ?? 0;
            // Auto-select makes the hit object's layer active. In Group mode it also selects every
            // layer with the same GroupId; with layers 0, 2 and 3 in one group and a hit on layer
            // 2, layer 2 becomes active and {0, 2, 3} are selected.
            if (_autoSelect)
            {
                for (int li = 0; li < _doc.Layers.Count; li++)
                {
                    if (_doc.Layers[li].Objects.Contains(hit))
                    {
                        _doc.ActiveLayerIndex = li;
                        if (_autoSelectMode == "Group" && _doc.Layers[li].GroupId is { } gId)
                        {
                            _selectedLayerIndices.Clear();
                            var gIdVal = gId;
                            for (int gi = 0; gi < _doc.Layers.Count; gi++)
                                if (_doc.Layers[gi].GroupId == gIdVal)
                                    _selectedLayerIndices.Add(gi);
                        }
                        break;
                    }
                }
            }
        }
        else
        {
            // A press on empty canvas clears every kind of selection and the marching-ants border.
            ClearHideExtrasIfNeeded();
            _doc.ClearSelection();
            _selectedObject = null;
            _isSelectionInverted = false;
            _activeSelectionPolygon = null;
            await (await GetJsModule()).InvokeVoidAsync("stopMarchingAnts");
        }

        // Snapshot layer content for fast drag rendering
        if (_selectedObject != null)
        {
            // Only a single-object selection gets the fast drag snapshot; multi-selection drags
            // render normally.
            var allSel = _doc.AllSelectedObjects();
            if (allSel.Count <= 1)
            {
                int dragLayerIdx = ComputeDraggedLayerIndex(_selectedObject);
                if (dragLayerIdx >= 0)
                {
                    var renderLayers = BuildRenderLayers(skipObjectId: false);
                    var jsSnap = await GetJsModule();
                    await jsSnap.InvokeVoidAsync("captureDragSnapshots", _canvasRef, renderLayers,
                        (int)_doc.CanvasWidth, (int)_doc.CanvasHeight, _doc.BackgroundColor,
                        _selectedObject.Id.ToString("N"), dragLayerIdx);
                }
            }
        }

        await RenderCanvas();
    }

    /// <summary>
    /// Every move measures from the press point, so the position is always the press-time start
    /// plus the total pointer delta, and small moves do not pile up rounding or snapping drift.
    /// </summary>
    private async Task HandleSelectDrag(double x, double y, bool shift = false)
    {
        if (_selectedObject == null) return;

        // Move the fill image offset while space is held
        if (_selectedObject is ShapeObject fillImgShape && !string.IsNullOrEmpty(fillImgShape.FillImageId))
        {
            // With a fill image, holding space turns the drag into an image offset move measured
            // from the moment space was first seen. Space seen at pointer (100,50) with offset
            // (0,0), then pointer at (110,45), gives offset (10,-5).
            if (_isFillImageDragging || _isSpaceHeld)
            {
                if (!_isFillImageDragging)
                {
                    _isFillImageDragging = true;
                    _fillImageDragStartX = x;
                    _fillImageDragStartY = y;
                    _fillImageDragStartOffsetX = fillImgShape.FillImageOffsetX;
                    _fillImageDragStartOffsetY = fillImgShape.FillImageOffsetY;
                }
                fillImgShape.FillImageOffsetX = _fillImageDragStartOffsetX + (x - _fillImageDragStartX);
                fillImgShape.FillImageOffsetY = _fillImageDragStartOffsetY + (y - _fillImageDragStartY);
                await RenderCanvas();
                return;
            }
        }

        double dx = x - _dragStartX;
        double dy = y - _dragStartY;

        // The start point moves while width and height shrink by the same amount, keeping the end
        // fixed: X 10, W 100, dx 20 (unsnapped) gives X 30, W 80, end still at 110.
        if (_dragHandle == 9) // line start handle
        {
            _selectedObject.X = Snap(_dragObjStartX + dx);
            _selectedObject.Y = Snap(_dragObjStartY + dy);
            _selectedObject.Width = _dragObjStartW - (_selectedObject.X - _dragObjStartX);
            _selectedObject.Height = _dragObjStartH - (_selectedObject.Y - _dragObjStartY);
        }
        else if (_dragHandle == 10) // line end handle
        {
            _selectedObject.Width = Snap(_dragObjStartW + dx);
            _selectedObject.Height = Snap(_dragObjStartH + dy);
        }
        else if (_dragHandle == -1) // whole-object move
        {
            // Snapping runs in sequence: grid snap first, then edge snap on that result, then
            // guide snap on that.
            double snappedX = Snap(_dragObjStartX + dx);
            double snappedY = Snap(_dragObjStartY + dy);
            var (edgeSnappedX, edgeSnappedY) = SnapToEdges(snappedX, snappedY, _selectedObject.Width, _selectedObject.Height, _selectedObject.Id);
            var (guideSnappedX, guideSnappedY) = SnapObjectToGuides(edgeSnappedX, edgeSnappedY, _selectedObject.Width, _selectedObject.Height);
            _selectedObject.X = guideSnappedX;
            _selectedObject.Y = guideSnappedY;

            // Concurrent move for multi-selection
            if (_dragMultiStarts != null)
            {
                // The other objects move by the primary's final snapped delta, not the raw pointer
                // delta, so they keep their spacing; they are not snapped on their own. Lookup
                // tries the active layer first, then all layers.
                double moveDeltaX = guideSnappedX - _dragObjStartX;
                double moveDeltaY = guideSnappedY - _dragObjStartY;
                foreach (var (id, start) in _dragMultiStarts)
                {
                    if (id == _selectedObject.Id) continue;
                    var other = _doc.ActiveLayer.Objects.FirstOrDefault(o => o.Id == id)
                             ?? _doc.Layers.SelectMany(l => l.Objects).FirstOrDefault(o => o.Id == id);
                    if (other != null)
                    {
                        other.X = start.X + moveDeltaX;
                        other.Y = start.Y + moveDeltaY;
                    }
                }
            }

            // Move linked mask when layer content moves
            if (_dragObjectLayer is { HasMask: true, IsMaskLinked: true })
            {
                // The linked mask follows the object's snapped displacement from its press-time
                // offset.
                _dragObjectLayer.MaskOffsetX = _dragMaskStartOffsetX + (guideSnappedX - _dragObjStartX);
                _dragObjectLayer.MaskOffsetY = _dragMaskStartOffsetY + (guideSnappedY - _dragObjStartY);
            }
        }
        else if (_dragHandle == 8) // rotation
        {
            // The angle is absolute, taken from the current centre; adding 90 makes a pointer
            // straight above the centre give 0: atan2(-d, 0) is -90°, plus 90 is 0, and a pointer
            // to the right gives 90.
            double cx = _selectedObject.X + _selectedObject.Width / 2;
            double cy = _selectedObject.Y + _selectedObject.Height / 2;
            double angle = Math.Atan2(y - cy, x - cx) * 180 / Math.PI + 90;
            _selectedObject.Rotation = angle;
        }
        else
        {
            // Any other handle (0–7) is a resize, which ApplyResizeHandles applies using the total
            // delta and shift.
            ApplyResizeHandles(dx, dy, shift);

            // Move linked mask when layer content is resized
            if (_dragObjectLayer is { HasMask: true, IsMaskLinked: true })
            {
                // After a resize, the mask follows however far the object's top-left corner moved.
                _dragObjectLayer.MaskOffsetX = _dragMaskStartOffsetX + (_selectedObject.X - _dragObjStartX);
                _dragObjectLayer.MaskOffsetY = _dragMaskStartOffsetY + (_selectedObject.Y - _dragObjStartY);
            }
        }

        await RenderCanvas(isDraggingShape: true);

        // Draw distance indicators during drag
        if (_showEdgeDistances && _selectedObject != null && _dragHandle == -1)
        {
            var js = await GetJsModule();
            await js.InvokeVoidAsync("drawEdgeDistances", _canvasRef,
                _selectedObject.X, _selectedObject.Y, _selectedObject.Width, _selectedObject.Height,
                _doc.CanvasWidth, _doc.CanvasHeight);
        }

        StateHasChanged();
    }
}
