/*
 * Tool switching, keyboard nudging, rulers, guides and snapping, colour swatches, the paint
 * bucket, the eye dropper, and the marquee, magic-wand and gradient drags for the image editor
 * component. The methods share the component's fields, such as _selectedObject, _activeTool,
 * _activeSelectionPolygon and the foreground and background colours. Each one pushes the matching
 * state to the JS module from GetJsModule and usually ends with RenderCanvas and StateHasChanged.
 * Nudges and new paint-bucket rectangles go through _undoRedo.Execute, so they can be undone. A
 * paint-bucket recolour of a hit object sets its properties directly.
 */
namespace Evnobex.Components.Tools;

using Evnobex.Components.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

/// <summary>
/// A lightweight image editor.
/// Supports layers, geometric shape/text/path objects, element-level selection,
/// undo/redo and zoom/pan.
/// </summary>
public partial class EvnobexImageEditor : EvnobexResponsiveComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Tests whether segment AB meets segment CD with orientation signs. d1 and d2 tell which side
    /// of line CD points A and B lie on, and d3 and d4 do the same for C and D against AB. Example:
    /// AB (0,0)-(2,2) and CD (0,2)-(2,0) give d1=-4, d2=4, d3=4, d4=-4, so both pairs straddle and
    /// the result is true.
    /// </summary>
    private static bool SegmentsIntersect(double ax, double ay, double bx, double by, double cx, double cy, double dx, double dy)
    {
        double d1 = Cross(cx, cy, dx, dy, ax, ay), d2 = Cross(cx, cy, dx, dy, bx, by), d3 = Cross(ax, ay, bx, by, cx, cy), d4 = Cross(ax, ay, bx, by, dx, dy);
        if (((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) && ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0))) return true;
        // A zero cross product means the point is collinear with the other segment. Touching ends
        // and overlapping collinear segments are then caught by the bounding-box test in
        // OnSegment.
        return (d1 == 0 && OnSegment(cx, cy, dx, dy, ax, ay)) || (d2 == 0 && OnSegment(cx, cy, dx, dy, bx, by))
            || (d3 == 0 && OnSegment(ax, ay, bx, by, cx, cy)) || (d4 == 0 && OnSegment(ax, ay, bx, by, dx, dy));
    }
    /// <summary>
    /// Z component of (A-O)×(B-O). Only its sign is used: it tells which side of line O→A point B
    /// lies on, and zero means the three points are collinear.
    /// </summary>
    private static double Cross(double ox, double oy, double ax, double ay, double bx, double by) => (ax - ox) * (by - oy) - (ay - oy) * (bx - ox);
    /// <summary>
    /// Checks only that R lies inside the inclusive bounding box of P and Q. That is enough here
    /// because SegmentsIntersect calls it only when R is already collinear with PQ.
    /// </summary>
    private static bool OnSegment(double px, double py, double qx, double qy, double rx, double ry) =>
        Math.Min(px,qx) <= rx && rx <= Math.Max(px,qx) && Math.Min(py,qy) <= ry && ry <= Math.Max(py,qy);

    // Keyboard nudge
    private async Task NudgeSelected(double dx, double dy, bool shift)
    {
        if (_selectedObject is null) return;
        // Holding Shift scales the step by 20, so an arrow step of dx=1 moves the object 20 units.
        var mult = shift ? 20 : 1;
        var nx = _selectedObject.X + dx * mult;
        var ny = _selectedObject.Y + dy * mult;
        // The command stores both the old and new positions, so undo can put the object back
        // exactly.
        var moveCmd = new MoveObjectCommand(_selectedObject.Id, _selectedObject.X, _selectedObject.Y, nx, ny);
        // Finds the owning layer by searching every layer's object list for this object.
        var layer = _doc.Layers.FirstOrDefault(l => l.Objects.Contains(_selectedObject));
        // When the layer has a linked mask, the mask offset moves by the same delta. Both commands
        // are wrapped in one composite so a single undo reverts them together.
        if (layer != null && layer.HasMask && layer.IsMaskLinked)
        {
            var oldMX = layer.MaskOffsetX;
            var oldMY = layer.MaskOffsetY;
            var newMX = oldMX + dx * mult;
            var newMY = oldMY + dy * mult;
            var maskCmd = new MaskOffsetCommand(layer.Id, oldMX, oldMY, newMX, newMY);
            var composite = new CompositeCommand("Move", [ moveCmd, maskCmd ]);
            _undoRedo.Execute(composite, _doc);
        }
        else
        {
            _undoRedo.Execute(moveCmd, _doc);
        }
        await RenderCanvas();
        StateHasChanged();
    }
    private async Task SetTool(EditorTool tool)
    {
        // Leaving the Pen tool in the middle of a path commits that path before the tool changes.
        if (_isPenDrawing && tool != EditorTool.Pen)
        {
            await CommitPenPath();
        }
        _activeTool = tool;
        var wasSelected = _selectedObject != null;
        // Any tool other than Select drops the current selection, both in the document and in
        // _selectedObject.
        if (tool != EditorTool.Select && wasSelected)
        {
            _doc.ClearSelection();
            _selectedObject = null;
        }
        if (tool == EditorTool.CloneStamp)
        {
            // Choosing Clone Stamp resets the brush width to 60 each time, replacing any width set
            // before.
            _drawWidth = 60;
        }
        await SyncToolAndCursorToJs();
        // The JS selection info and the canvas are refreshed only if something was selected before
        // the switch. If the new tool is not Select, the sync sends null and the JS side clears
        // its selection display.
        if (wasSelected)
        {
            await SyncSelectedObjectToJs();
            await RenderCanvas();
        }
    }
    private async Task SyncToolAndCursorToJs()
    {
        var js = await GetJsModule();
        // The JS side only knows the tools named here. Every other tool, such as Pencil, the shape
        // tools, Text or Crop, is sent as "draw".
        var toolName = _activeTool switch
        {
            EditorTool.Select => "select",
            EditorTool.Pan => "pan",
            EditorTool.Gradient => "gradient",
            EditorTool.Marquee => "marquee",
            EditorTool.Lasso => "lasso",
            EditorTool.PolygonalLasso => "polyLasso",
            EditorTool.MagicWand => "magicWand",
            _ => "draw"
        };
        var cursor = GetToolCursor();
        await js.InvokeVoidAsync("setActiveTool", _canvasRef, toolName, cursor);
    }
    private async Task SyncSelectedObjectToJs()
    {
        var js = await GetJsModule();
        // Object geometry and selection mode are sent only while the Select tool is active. In all
        // other cases null is sent so the JS side shows no selection.
        if (_selectedObject != null && _activeTool == EditorTool.Select)
        {
            await js.InvokeVoidAsync("setSelectedObjectInfo",
                _canvasRef,
                new
                {
                    x = _selectedObject.X,
                    y = _selectedObject.Y,
                    width = _selectedObject.Width,
                    height = _selectedObject.Height,
                    rotation = _selectedObject.Rotation,
                    selectionMode = _selectionMode
                });
        }
        else
        {
            await js.InvokeVoidAsync("setSelectedObjectInfo", _canvasRef, null);
        }
    }
    private async Task ToggleHideExtras()
    {
        _hideExtras = !_hideExtras;
        // Remembers which object was selected when extras were hidden, so ClearHideExtrasIfNeeded
        // can keep them hidden while that same object stays selected.
        _hideExtrasObject = _hideExtras ? _selectedObject : null;
        var js = await GetJsModule();
        if (_hideExtras)
        {
            await js.InvokeVoidAsync("stopMarchingAnts");
            await js.InvokeVoidAsync("setSelectedObjectInfo", _canvasRef, null);
        }
        else
        {
            // When extras come back, the marching ants restart only for a selection polygon with
            // at least three points.
            if (_activeSelectionPolygon != null && _activeSelectionPolygon.Count >= 3)
            {
                var ptsArr = _activeSelectionPolygon.Select(p => new { x = p.X, y = p.Y }).ToArray();
                await js.InvokeVoidAsync("startMarchingAnts", _canvasRef, ptsArr);
            }
            await SyncSelectedObjectToJs();
        }
        await RenderCanvas();
        StateHasChanged();
    }
    private void ClearHideExtrasIfNeeded(EditorObject? newSelection = null)
    {
        // Hidden extras come back whenever the new selection is null or a different instance.
        // Reference equality is used, so an equal-looking copy also counts as different.
        if (!_hideExtras) return;
        if (newSelection != null && ReferenceEquals(newSelection, _hideExtrasObject)) return;
        _hideExtras = false;
        _hideExtrasObject = null;
    }
    // Rulers
    private async Task ToggleRulers()
    {
        _showRulers = !_showRulers;
        // The render is queued first and Task.Yield gives it a chance to run, so the ruler element
        // references exist before drawRulers uses them.
        StateHasChanged();
        if (_showRulers)
        {
            await Task.Yield();
            await UpdateRulers();
        }
    }
    private async Task UpdateRulers()
    {
        // Does nothing until the JS module has been initialised or while rulers are hidden.
        if (!_showRulers || !_jsInitialized) return;
        var js = await GetJsModule();
        await js.InvokeVoidAsync("drawRulers", _rulerHRef, _rulerVRef,
            _doc.CanvasWidth, _doc.CanvasHeight, _zoom, _panX, _panY, 0, 0);
    }
    // Guides
    private void AddGuide(bool isHorizontal, double position)
    {
        _guides.Add(new EditorGuide { IsHorizontal = isHorizontal, Position = position });
    }
    private void ClearAllGuides() => _guides.Clear();
    private async Task RenderGuides()
    {
        // Does nothing with no guides or before JS is initialised. The guide list is sent as plain
        // objects with short property names for the JS side.
        if (_guides.Count == 0 || !_jsInitialized) return;
        var js = await GetJsModule();
        var guideData = _guides.Select(g => new { isH = g.IsHorizontal, pos = g.Position, color = g.Color }).ToArray();
        await js.InvokeVoidAsync("renderGuides", _canvasRef, guideData, _doc.CanvasWidth, _doc.CanvasHeight);
    }
    private double SnapToGuides(double value, bool horizontal)
    {
        // Snaps within 5 units inclusive, and only to guides of the requested orientation. The
        // first matching guide in list order wins, not the nearest one. Example: value 103 with a
        // guide at 100 returns 100.
        if (!_snapEnabled || _guides.Count == 0) return value;
        foreach (var g in _guides)
        {
            if (g.IsHorizontal != horizontal) continue;
            if (Math.Abs(g.Position - value) <= 5) return g.Position;
        }
        return value;
    }
    private (double x, double y) SnapObjectToGuides(double x, double y, double w, double h)
    {
        if (!_snapEnabled || _guides.Count == 0) return (x, y);
        var snappedX = x;
        var snappedY = y;
        // Vertical guides (IsHorizontal false) adjust x. For each guide the left edge, the centre
        // and the right edge are tried in that order, and the first hit ends the search. Example:
        // x=48, w=100, guide at 100: the left edge is 52 away, the centre at 98 is 2 away, so x
        // becomes 50.
        foreach (var g in _guides.Where(g => !g.IsHorizontal))
        {
            if (Math.Abs(x - g.Position) <= 5) { snappedX = g.Position; break; }
            if (Math.Abs(x + w / 2 - g.Position) <= 5) { snappedX = g.Position - w / 2; break; }
            if (Math.Abs(x + w - g.Position) <= 5) { snappedX = g.Position - w; break; }
        }
        // Horizontal guides adjust y the same way, through the top, middle and bottom edges. The
        // two axes snap on their own, so an object can snap on one axis only.
        foreach (var g in _guides.Where(g => g.IsHorizontal))
        {
            if (Math.Abs(y - g.Position) <= 5) { snappedY = g.Position; break; }
            if (Math.Abs(y + h / 2 - g.Position) <= 5) { snappedY = g.Position - h / 2; break; }
            if (Math.Abs(y + h - g.Position) <= 5) { snappedY = g.Position - h; break; }
        }
        return (snappedX, snappedY);
    }
    /// <summary>
    /// Returns true when any visible preset layer comes after the active layer in the layer list.
    /// It returns false when there is no active layer (negative index).
    /// </summary>
    private bool IsActiveLayerObscured()
    {
        var activeIdx = _doc.ActiveLayerIndex;
        if (activeIdx < 0) return false;
        for (var i = activeIdx + 1; i < _doc.Layers.Count; i++)
        {
            if (_doc.Layers[i] is { IsPreset: true, IsVisible: true }) return true;
        }
        return false;
    }
    private string GetToolCursor()
    {
        // The Pan cursor changes while a pan is in progress, and Select uses whatever cursor
        // _smMove currently holds. Tools not listed get a crosshair.
        return _activeTool switch
        {
            EditorTool.Pan => _isPanning ? "grabbing" : "grab",
            EditorTool.Select => _smMove,
            EditorTool.Lasso or EditorTool.PolygonalLasso or EditorTool.MagicWand => "crosshair",
            EditorTool.Text => "text",
            EditorTool.ColorPicker => "crosshair",
            EditorTool.PaintBucket => "pointer",
            EditorTool.EyeDropper => "crosshair",
            EditorTool.Marquee => "crosshair",
            EditorTool.Gradient => "crosshair",
            EditorTool.WebComponent => "copy",
            _ => "crosshair"
        };
    }
    private void BuildToolList()
    {
        // These seven tools are always built. The drawing tools below are added only when
        // EnableDrawingTools is set.
        _availableTools =
        [
            new ToolDef(EditorTool.Pan, "Pan (H)", "<svg width='18' height='18' viewBox='0 0 24 24' fill='none' stroke='currentColor' stroke-width='2'><path d='M18 11V6a2 2 0 00-4 0v5'/><path d='M14 10V4a2 2 0 00-4 0v6'/><path d='M10 10.5V5a2 2 0 00-4 0v9'/><path d='M18 11a2 2 0 014 0v3a8 8 0 01-8 8h-2c-2.76 0-3.89-1.85-5-3L4 15'/></svg>"),
            new ToolDef(EditorTool.Select, "Move (S)", "<svg width='18' height='18' viewBox='0 0 24 24' fill='none' stroke='currentColor' stroke-width='2' stroke-linecap='round' stroke-linejoin='round'><path d='M12 2l3 3h-2v5h5v-2l3 3-3 3v-2h-5v5h2l-3 3-3-3h2v-5H5v2l-3-3 3-3v2h5V5H8l3-3z'/></svg>"),
            new ToolDef(EditorTool.Lasso, "Lasso (W)", "<svg width='18' height='18' viewBox='0 0 24 24' fill='none' stroke='currentColor' stroke-width='2'><path d='M12 2C6.48 2 2 5.58 2 10c0 3.07 2.15 5.74 5.33 7.15-.22 1.33-.93 2.48-1.83 3.35a.5.5 0 00.35.85c2.36 0 4.33-1.16 5.56-2.72.19.01.39.02.59.02 5.52 0 10-3.58 10-8S17.52 2 12 2z' stroke-dasharray='4 2'/></svg>"),
            new ToolDef(EditorTool.PolygonalLasso, "Polygonal Lasso (Shift+W)", "<svg width='18' height='18' viewBox='0 0 24 24' fill='none' stroke='currentColor' stroke-width='2'><polygon points='4,18 8,4 18,6 20,16 12,20' stroke-dasharray='4 2'/></svg>"),
            new ToolDef(EditorTool.Marquee, "Marquee (M)", "<svg width='18' height='18' viewBox='0 0 24 24' fill='none' stroke='currentColor' stroke-width='2' stroke-dasharray='3 2'><rect x='3' y='3' width='18' height='18'/></svg>"),
            new ToolDef(EditorTool.MagicWand, "Magic Wand (Q)", "<svg width='18' height='18' viewBox='0 0 24 24' fill='none' stroke='currentColor' stroke-width='2'><path d='M15 4l-1 1 4 4 1-1a2.83 2.83 0 0 0-4-4z'/><path d='M14 5L3 16l4 4 11-11'/><path d='M9 15l-4-4'/><circle cx='19' cy='19' r='.8' fill='currentColor' stroke='none'/><circle cx='21' cy='15' r='.8' fill='currentColor' stroke='none'/><circle cx='15' cy='21' r='.8' fill='currentColor' stroke='none'/></svg>"),
            new ToolDef(EditorTool.Crop, "Crop (C)", "<svg width='18' height='18' viewBox='0 0 24 24' fill='none' stroke='currentColor' stroke-width='2'><path d='M6 2v14a2 2 0 002 2h14'/><path d='M18 22V8a2 2 0 00-2-2H2'/></svg>"),
        ];
        if (EnableDrawingTools)
        {
            _availableTools.Add(new ToolDef(EditorTool.Pencil, "Pencil (P)", "<svg width='18' height='18' viewBox='0 0 24 24' fill='none' stroke='currentColor' stroke-width='2'><path d='M12 19l7-7 3 3-7 7-3-3z'/><path d='M18 13l-1.5-7.5L2 2l3.5 14.5L13 18l5-5z'/></svg>"));
            _availableTools.Add(new ToolDef(EditorTool.Eraser, "Eraser (D)", "<svg width='18' height='18' viewBox='0 0 24 24' fill='none' stroke='currentColor' stroke-width='2'><path d='M20 20H7L3 16c-1-1-1-2.5 0-3.5l9-9c1-1 2.5-1 3.5 0l7 7c1 1 1 2.5 0 3.5L16 20'/></svg>"));
            _availableTools.Add(new ToolDef(EditorTool.PaintBucket, "Paint Bucket (F)", "<svg width='18' height='18' viewBox='0 0 24 24' fill='none' stroke='currentColor' stroke-width='2'><path d='M19 11l-8-8-8.6 8.6a2 2 0 000 2.8l5.2 5.2a2 2 0 002.8 0L19 11z'/><path d='M5 2l5 5'/><path d='M20 14c.5.5 1 2 0 3s-2 .5-3 0'/></svg>"));
            _availableTools.Add(new ToolDef(EditorTool.EyeDropper, "Eye Dropper (I)", "<svg width='18' height='18' viewBox='0 0 24 24' fill='none' stroke='currentColor' stroke-width='2'><path d='M2 22l1-1h3l9-9'/><path d='M15 12l-1.5-1.5L20 4l1.5 1.5-6.5 6.5z'/><circle cx='21' cy='3' r='1'/></svg>"));
            _availableTools.Add(new ToolDef(EditorTool.CloneStamp, "Clone Stamp (J)", "<svg width='18' height='18' viewBox='0 0 24 24' fill='none' stroke='currentColor' stroke-width='2'><circle cx='12' cy='12' r='3'/><path d='M12 2v4'/><path d='M12 18v4'/><path d='M2 12h4'/><path d='M18 12h4'/><circle cx='12' cy='12' r='9' stroke-dasharray='4 2'/></svg>"));
            _availableTools.Add(new ToolDef(EditorTool.Spray, "Spray (Y)", "<svg width='18' height='18' viewBox='0 0 24 24' fill='none' stroke='currentColor' stroke-width='2'><circle cx='5' cy='4' r='1' fill='currentColor'/><circle cx='8' cy='2' r='1' fill='currentColor'/><circle cx='11' cy='4' r='1' fill='currentColor'/><circle cx='7' cy='6' r='1' fill='currentColor'/><circle cx='10' cy='7' r='1' fill='currentColor'/><rect x='6' y='10' width='6' height='12' rx='1'/><path d='M9 10V7'/></svg>"));
            // Text needs EnableTextTool as well as EnableDrawingTools.
            if (EnableTextTool)
            {
                _availableTools.Add(new ToolDef(EditorTool.Text, "Text (T)", "<svg width='18' height='18' viewBox='0 0 24 24' fill='none' stroke='currentColor' stroke-width='2'><polyline points='4 7 4 4 20 4 20 7'/><line x1='9.5' y1='20' x2='14.5' y2='20'/><line x1='12' y1='4' x2='12' y2='20'/></svg>"));
            }
            _availableTools.Add(new ToolDef(EditorTool.Pen, "Pen (N)", "<svg width='18' height='18' viewBox='0 0 24 24' fill='none' stroke='currentColor' stroke-width='2'><path d='M12 19l7-7 3 3-7 7H12v-3z'/><path d='M18 13l-1.5-7.5L2 2l3.5 14.5L13 18l5-5z'/><circle cx='9' cy='9' r='2' fill='currentColor'/></svg>"));
            _availableTools.Add(new ToolDef(EditorTool.Calligraphy, "Calligraphy (K)", "<svg width='18' height='18' viewBox='0 0 24 24' fill='none' stroke='currentColor' stroke-width='2'><path d='M6 20Q10 16 12 10T18 2'/><path d='M4 22l2-2'/><line x1='16' y1='4' x2='20' y2='2' stroke-width='3'/></svg>"));
            _availableTools.Add(new ToolDef(EditorTool.Rectangle, "Box (B)", "<svg width='18' height='18' viewBox='0 0 24 24' fill='none' stroke='currentColor' stroke-width='2'><rect x='3' y='3' width='18' height='18' rx='2'/></svg>"));
            _availableTools.Add(new ToolDef(EditorTool.Ellipse, "Ellipse (E)", "<svg width='18' height='18' viewBox='0 0 24 24' fill='none' stroke='currentColor' stroke-width='2'><ellipse cx='12' cy='12' rx='10' ry='8'/></svg>"));
            _availableTools.Add(new ToolDef(EditorTool.Triangle, "Triangle (R)", "<svg width='18' height='18' viewBox='0 0 24 24' fill='none' stroke='currentColor' stroke-width='2'><polygon points='12,3 22,21 2,21'/></svg>"));
            _availableTools.Add(new ToolDef(EditorTool.Line, "Line (L)", "<svg width='18' height='18' viewBox='0 0 24 24' fill='none' stroke='currentColor' stroke-width='2'><line x1='4' y1='20' x2='20' y2='4'/></svg>"));
            _availableTools.Add(new ToolDef(EditorTool.Arrow, "Arrow (A)", "<svg width='18' height='18' viewBox='0 0 24 24' fill='none' stroke='currentColor' stroke-width='2'><line x1='5' y1='12' x2='19' y2='12'/><polyline points='12 5 19 12 12 19'/></svg>"));
        }
        if (EnableDrawingTools)
        {
            // Gradient depends on the same flag as the block above, but because it is added in its
            // own block it always lands last in the list.
            _availableTools.Add(new ToolDef(EditorTool.Gradient, "Gradient (G)", "<svg width='18' height='18' viewBox='0 0 24 24' fill='none' stroke='currentColor' stroke-width='2'><rect x='3' y='3' width='18' height='18' rx='2'/><defs><linearGradient id='grd'><stop offset='0%' stop-color='currentColor'/><stop offset='100%' stop-color='currentColor' stop-opacity='0'/></linearGradient></defs><rect x='5' y='5' width='14' height='14' fill='url(#grd)' stroke='none'/></svg>"));
        }

        // An empty EnabledTools array means no filtering. Otherwise only built tools that are in
        // the array remain, in their built order; listed tools that were never built are not
        // added.
        if (EnabledTools.Length > 0)
        {
            var allowed = new HashSet<EditorTool>(EnabledTools);
            _availableTools = [.. _availableTools.Where(t => allowed.Contains(t.Tool))];
        }
    }
    private static string GetBrushDotStyle(double size, int hardness, double maxDiam)
    {
        // The diameter is clamped to maxDiam and then raised to at least 2, so a maxDiam below 2
        // still yields 2.
        var d = Math.Max(2, Math.Min(size, maxDiam));
        // Hardness is clamped to 0–100 and mapped to the solid-colour stop of the radial gradient.
        // Example: hardness 50 puts the stop at 30%, and 100 puts it at 60%.
        var blurCenter = (int)(Math.Clamp(hardness, 0, 100) * 0.6);
        // Invariant culture keeps a dot as the decimal separator in the CSS whatever the current
        // culture is, so 12.5 is written as "12.5px".
        return $"width:{d.ToString(System.Globalization.CultureInfo.InvariantCulture)}px;" +
            $"height:{d.ToString(System.Globalization.CultureInfo.InvariantCulture)}px;" +
            $"border-radius:50%;" +
            $"background:radial-gradient(circle,#cdd6f4 {blurCenter}%,transparent 100%);" +
            $"flex-shrink:0;";
    }
    /// <summary>
    /// Any curve name other than "ease-in" or "ease-out" falls back to the linear icon, and
    /// GetFalloffLabel below falls back to "Linear" the same way.
    /// </summary>
    private static string GetFalloffCurveSvg(string curve) => curve switch
    {
        "ease-in" => "<svg width='20' height='20' viewBox='0 0 20 20'><path d='M2 18 Q2 2 18 2' fill='none' stroke='#89b4fa' stroke-width='2'/></svg>",
        "ease-out" => "<svg width='20' height='20' viewBox='0 0 20 20'><path d='M2 18 Q18 18 18 2' fill='none' stroke='#89b4fa' stroke-width='2'/></svg>",
        _ => "<svg width='20' height='20' viewBox='0 0 20 20'><line x1='2' y1='18' x2='18' y2='2' stroke='#89b4fa' stroke-width='2'/></svg>"
    };
    private static string GetFalloffLabel(string curve) => curve switch
    {
        "ease-in" => "Ease In",
        "ease-out" => "Ease Out",
        _ => "Linear"
    };
    /// <summary>
    /// Clicking the open dropdown's id closes it, and any other id switches to that dropdown.
    /// </summary>
    private void ToggleThicknessDropdown(string id) => _openThicknessDropdown = _openThicknessDropdown == id ? null : id;
    private void SwapForeBackColors()
    {
        var tmp = _backgroundColor;
        _backgroundColor = _foregroundColor;
        _foregroundColor = tmp;
        // The drawing colour always follows the foreground after a swap or reset.
        _drawColor = _foregroundColor;
    }
    private void ResetForeBackColors()
    {
        _foregroundColor = "#000000";
        _backgroundColor = "#ffffff";
        _drawColor = _foregroundColor;
    }
    // Paint bucket
    private async Task HandlePaintBucket(double x, double y)
    {
        var hit = _doc.HitTest(x, y);
        // Clicking empty canvas adds a filled rectangle to the active layer instead of recolouring
        // an object. Preset layers are left untouched.
        if (hit == null)
        {
            var layer = _doc.ActiveLayer;
            if (layer.IsPreset) return;
            var bx = 0.0; var by = 0.0; var bw = _doc.CanvasWidth; var bh = _doc.CanvasHeight;
            // With a selection polygon of three or more points, the rectangle covers the polygon's
            // bounding box rather than its exact shape. Without one it covers the whole canvas.
            if (_activeSelectionPolygon != null && _activeSelectionPolygon.Count >= 3)
            {
                bx = _activeSelectionPolygon.Min(p => p.X);
                by = _activeSelectionPolygon.Min(p => p.Y);
                bw = _activeSelectionPolygon.Max(p => p.X) - bx;
                bh = _activeSelectionPolygon.Max(p => p.Y) - by;
            }
            var shapeObj = new ShapeObject
            {
                ShapeType = ShapeType.Rectangle,
                X = bx, Y = by, Width = bw, Height = bh,
                FillColor = _foregroundColor,
                StrokeWidth = 0,
                StrokeColor = "transparent",
                ZOrder = layer.Objects.Count
            };
            var cmd = new AddObjectCommand(shapeObj, layer.Id);
            _undoRedo.Execute(cmd, _doc);
            await RenderCanvas();
            StateHasChanged();
            return;
        }
        // Shapes take the colour as fill, text as its colour and paths as stroke. Other object
        // types keep their colours but are still selected below.
        switch (hit)
        {
            case ShapeObject s: s.FillColor = _foregroundColor; break;
            case TextObject t: t.Color = _foregroundColor; break;
            case PathObject p: p.StrokeColor = _foregroundColor; break;
        }
        _doc.ClearSelection();
        hit.IsSelected = true;
        _selectedObject = hit;
        await RenderCanvas();
        StateHasChanged();
    }
    // Eye dropper: canvas-based, uses the JS module via the canvas ref
    private async Task HandleEyeDropper(double x, double y)
    {
        var js = await GetJsModule();
        var hex = await js.InvokeAsync<string>("getPixelColor", _canvasRef, x, y);
        // An empty or null result from getPixelColor leaves both colours unchanged.
        if (!string.IsNullOrEmpty(hex))
        {
            _foregroundColor = hex;
            _drawColor = hex;
            StateHasChanged();
        }
    }
    // Marquee (rect) selection
    private void StartMarqueeSelect(double x, double y)
    {
        // Both corners start at the press point, so a click without movement describes a zero-size
        // rectangle.
        _isMarqueeSelecting = true;
        _marqueeStartX = x;
        _marqueeStartY = y;
        _marqueeEndX = x;
        _marqueeEndY = y;
    }
    private async Task ContinueMarqueeSelect(double x, double y)
    {
        // The last drag position is saved here because EndMarqueeSelect takes its end corner from
        // these fields, not from its own arguments.
        _dragLastX = x;
        _dragLastY = y;
        _marqueeEndX = x;
        _marqueeEndY = y;
        var js = await GetJsModule();
        // The rectangle is normalised so the drag can go in any direction. Example: start (50,40)
        // and cursor (10,90) give x=10, y=40, w=40, h=50.
        var rx = Math.Min(_marqueeStartX, x);
        var ry = Math.Min(_marqueeStartY, y);
        var rw = Math.Abs(x - _marqueeStartX);
        var rh = Math.Abs(y - _marqueeStartY);
        await js.InvokeVoidAsync("drawOverlayRect", _canvasRef, rx, ry, rw, rh);
    }
    private async Task EndMarqueeSelect(double x, double y)
    {
        _isMarqueeSelecting = false;
        var endX = _dragLastX;
        var endY = _dragLastY;
        _marqueeEndX = endX;
        _marqueeEndY = endY;
        var rx = Math.Min(_marqueeStartX, endX);
        var ry = Math.Min(_marqueeStartY, endY);
        var rw = Math.Abs(endX - _marqueeStartX);
        var rh = Math.Abs(endY - _marqueeStartY);
        // A rectangle under 2 units in either dimension counts as a click. The previous selection
        // is kept and the overlay is not cleared.
        if (rw < 2 || rh < 2) return;
        // The four corners go clockwise from top-left in canvas coordinates and become the active
        // selection polygon.
        _activeSelectionPolygon = [
            new PathPoint(rx, ry),
            new PathPoint(rx + rw, ry),
            new PathPoint(rx + rw, ry + rh),
            new PathPoint(rx, ry + rh),
        ];
        var pts = _activeSelectionPolygon.Select(p => new { x = p.X, y = p.Y }).ToArray();
        var js = await GetJsModule();
        await js.InvokeVoidAsync("clearOverlay", _canvasRef);
        await js.InvokeVoidAsync("startMarchingAnts", _canvasRef, pts);
    }
    // Magic wand selection
    private async Task HandleMagicWand(double x, double y)
    {
        var js = await GetJsModule();
        // Rescales the 0–255 tolerance slider onto a 0–441 range before passing it to JS. Example:
        // 32 becomes about 55.3.
        var scaledTolerance = _magicWandTolerance * 441.0 / 255.0;
        var result = await js.InvokeAsync<double[][]>(
            "magicWandSelect", _canvasRef, x, y, scaledTolerance, _magicWandContiguous);
        // With no result, or fewer than three points, the current selection is left unchanged.
        if (result == null || result.Length < 3) return;
        _activeSelectionPolygon = result.Select(p => new PathPoint(p[0], p[1])).ToList();
        // A new wand selection is never inverted, even if the previous selection was.
        _isSelectionInverted = false;
        var pts = _activeSelectionPolygon.Select(p => new { x = p.X, y = p.Y }).ToArray();
        await js.InvokeVoidAsync("clearOverlay", _canvasRef);
        await js.InvokeVoidAsync("startMarchingAnts", _canvasRef, pts);
        StateHasChanged();
    }
    // Gradient drag
    private void StartGradientDrag(double x, double y)
    {
        // Start and end both begin at the press point, and ContinueGradientDrag moves only the
        // end.
        _isGradientDragging = true;
        _gradientStartX = x;
        _gradientStartY = y;
        _gradientEndX = x;
        _gradientEndY = y;
    }
    private async Task ContinueGradientDrag(double x, double y)
    {
        _dragLastX = x;
        _dragLastY = y;
        _gradientEndX = x;
        _gradientEndY = y;
        var js = await GetJsModule();
        // The preview line runs from the drag start to the cursor and is drawn on the overlay with
        // the foreground and background colours.
        await js.InvokeVoidAsync("drawOverlayLine", _canvasRef,
            _gradientStartX, _gradientStartY, x, y, _foregroundColor, _backgroundColor);
    }
}
