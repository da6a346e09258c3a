/*
 * Runs the editor's image analysis, merge and flatten operations, its adjustment and curves
 * controls, banner auto-save and recovery, and the snapping used while positioning objects. Pixel
 * work happens in the JS module from GetJsModule, which returns image strings. The C# side wraps
 * each string in a full-canvas ImageObject on a layer and then calls RenderCanvas to redraw. Layer
 * changes go through _undoRedo as commands, except flatten, which clears the history, and
 * adjustment or curve edits, which write to the active layer directly. Panel layout and banner
 * state are saved through JS storage calls, and failures in those calls are ignored.
 */
using System.Text.Json;
using Evnobex.Components.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using static Evnobex.Components.Tools.BpttSerializer;

namespace Evnobex.Components.Tools;

public partial class EvnobexImageEditor : EvnobexResponsiveComponentBase, IAsyncDisposable
{
    // ===== IMAGE ANALYSIS =====
    private async Task ApplyImageAnalysis()
    {
        // The dialog flag is cleared before any await, so the next render hides the dialog even if
        // the JS call fails.
        _showImageAnalysisDialog = false;
        var module = await GetJsModule();

        // The JS side runs the chosen algorithm on the canvas with one options object. It returns
        // a string that is used as an ImageId, or null when nothing was produced. On null the
        // method returns without touching the document or re-rendering.
        string? analysisResult = await module.InvokeAsync<string?>("applyImageAnalysis",
            _canvasRef, _analysisAlgorithm,
            new { sensitivity = _analysisSensitivity, sigma = _analysisSigma,
                  lowThreshold = _analysisLowThreshold, highThreshold = _analysisHighThreshold,
                  threshold = _analysisThreshold, lineWidth = _analysisLineWidth,
                  color = _analysisColor, antiAlias = _analysisAntiAlias },
            (int)_doc.CanvasWidth, (int)_doc.CanvasHeight);

        if (analysisResult == null) return;

        // Mask output is used only when the active layer already has a mask with an id. Otherwise
        // the result becomes a new layer even when "mask" was chosen. Replacing the mask this way
        // is not recorded in the undo stack.
        if (_analysisOutput == "mask" && _doc.ActiveLayer.HasMask && _doc.ActiveLayer.MaskImageId != null)
        {
            _doc.ActiveLayer.MaskImageId = analysisResult;
            await RenderCanvas(skipJsRender: false);
        }
        else
        {
            var imageObj = new ImageObject
            {
                X = 0, Y = 0,
                Width = (double)_doc.CanvasWidth,
                Height = (double)_doc.CanvasHeight,
                ImageId = analysisResult,
                SourceWidth = (int)_doc.CanvasWidth,
                SourceHeight = (int)_doc.CanvasHeight
            };
            // The new layer holds a single image object that covers the whole canvas at its native
            // size.
            var newLayer = new EditorLayer { Name = $"Analysis ({_analysisAlgorithm})", Objects = { imageObj } };
            var cmd = new AddLayerCommand(newLayer);
            // Adding through the undo stack makes the analysis layer undoable. The last layer in
            // the list is then made active.
            _undoRedo.Execute(cmd, _doc);
            _doc.ActiveLayerIndex = _doc.Layers.Count - 1;
            await RenderCanvas(skipJsRender: false);
        }
        StateHasChanged();
    }

    // ===== ADJUSTMENT PANELS =====
    private bool AnyAdjustmentPanelOpen()
    {
        // The analysis dialog counts as an open panel even though it is not tracked in _adjPanels.
        if (_showImageAnalysisDialog) return true;
        return _adjPanels.Values.Any(v => v);
    }

    /// <summary>
    /// The bounds check runs before _doc.ActiveLayer is read, so a stale index returns false
    /// instead of indexing out of range. Preset layers are never editable by the adjustment
    /// methods.
    /// </summary>
    private bool IsActiveLayerEditable()
    {
        return _doc.ActiveLayerIndex >= 0
            && _doc.ActiveLayerIndex < _doc.Layers.Count
            && !_doc.ActiveLayer.IsPreset;
    }

    /// <summary>
    /// The panel name is read through the indexer before it is flipped, so it must already be a key
    /// in _adjPanels.
    /// </summary>
    private void ToggleAdjustmentPanel(string panel)
    {
        _showImageMenu = false;
        _adjPanels[panel] = !_adjPanels[panel];
        // The save is started but not awaited, so the toggle returns at once.
        // SaveAdjustmentPanelState catches its own errors, so nothing is left unobserved.
        _ = SaveAdjustmentPanelState();
    }

    private void CloseAdjustmentPanel(string panel)
    {
        _adjPanels[panel] = false;
        _ = SaveAdjustmentPanelState();
    }

    /// <summary>
    /// Writes the panel map and the four section-expanded flags as one JSON string through the JS
    /// savePanelState call. LoadAdjustmentPanelState reads back the same five keys. Any failure,
    /// including loading the module, is ignored.
    /// </summary>
    private async Task SaveAdjustmentPanelState()
    {
        try
        {
            var module = await GetJsModule();
            var state = new Dictionary<string, object>
            {
                ["panels"] = _adjPanels,
                ["analysisExpanded"] = _adjAnalysisExpanded,
                ["bcExpanded"] = _adjBcExpanded,
                ["cbExpanded"] = _adjCbExpanded,
                ["satExpanded"] = _adjSatExpanded
            };
            await module.InvokeVoidAsync("savePanelState", JsonSerializer.Serialize(state));
        }
        catch { }
    }

    /// <summary>
    /// A null or empty stored string leaves every current value unchanged. Missing properties also
    /// keep their current values.
    /// </summary>
    private async Task LoadAdjustmentPanelState()
    {
        try
        {
            var module = await GetJsModule();
            var json = await module.InvokeAsync<string?>("loadPanelState");
            if (string.IsNullOrEmpty(json)) return;

            var root = JsonSerializer.Deserialize<JsonElement>(json);

            if (root.TryGetProperty("panels", out var panels))
            {
                // Only names already in _adjPanels are restored, so stored entries for panels that
                // no longer exist are dropped. A non-boolean value makes GetBoolean throw. The
                // catch then leaves every value read before it applied and every value after it
                // unchanged.
                foreach (var prop in panels.EnumerateObject())
                {
                    if (_adjPanels.ContainsKey(prop.Name))
                        _adjPanels[prop.Name] = prop.Value.GetBoolean();
                }
            }
            if (root.TryGetProperty("analysisExpanded", out var analysisExpanded))
                _adjAnalysisExpanded = analysisExpanded.GetBoolean();
            if (root.TryGetProperty("bcExpanded", out var bcExpanded))
                _adjBcExpanded = bcExpanded.GetBoolean();
            if (root.TryGetProperty("cbExpanded", out var cbExpanded))
                _adjCbExpanded = cbExpanded.GetBoolean();
            if (root.TryGetProperty("satExpanded", out var satExpanded))
                _adjSatExpanded = satExpanded.GetBoolean();
        }
        catch { }
    }

    // ===== BANNER AUTO-SAVE =====
    private void ScheduleBannerAutoSave()
    {
        // Auto-save runs only in banner mode with a template loaded and the JS side initialized.
        // Calls made outside that state are dropped without scheduling anything.
        if (!IsBannerMode || _bannerTemplate == null || !_jsInitialized) return;

        // This is a debounce. Each call cancels the pending timer and starts a new 2-second wait,
        // so only the last call in a burst saves. For example, calls at 0 s and 1.5 s produce one
        // save at about 3.5 s.
        _bannerAutoSaveCts?.Cancel();
        _bannerAutoSaveCts = new CancellationTokenSource();
        var token = _bannerAutoSaveCts.Token;

        // The delay runs on the thread pool. InvokeAsync moves the save back onto the component's
        // dispatcher before it touches component state. Cancelling during the delay throws
        // TaskCanceledException, which is caught.
        _ = Task.Run(async () =>
        {
            try
            {
                await Task.Delay(2000, token);
                // This catches a cancel that arrives after the delay has already finished.
                if (!token.IsCancellationRequested)
                    await InvokeAsync(SaveBannerStateToStorage);
            }
            catch (TaskCanceledException) { }
        });
    }

    /// <summary>
    /// The BPTT bytes are stored as UTF-8 text. RecoverBannerState turns that text back into bytes
    /// for LoadBpttFromBytes.
    /// </summary>
    private async Task SaveBannerStateToStorage()
    {
        try
        {
            // This re-check matters because the save can run up to two seconds after it was
            // scheduled, when the template or JS state may have changed.
            if (_bannerTemplate == null || !_jsInitialized) return;
            byte[] bytes = await BuildBpttBytes();
            string json = System.Text.Encoding.UTF8.GetString(bytes);
            var module = await GetJsModule();
            await module.InvokeVoidAsync("saveBannerState", json);
        }
        catch { }
    }

    /// <summary>
    /// Returns null both when nothing is stored and when the JS call fails, so callers cannot tell
    /// the two apart.
    /// </summary>
    private async Task<string?> LoadBannerStateFromStorage()
    {
        try
        {
            var module = await GetJsModule();
            return await module.InvokeAsync<string?>("loadBannerState");
        }
        catch
        {
            return null;
        }
    }

    private async Task ClearBannerStateFromStorage()
    {
        try
        {
            var module = await GetJsModule();
            await module.InvokeVoidAsync("clearBannerState");
        }
        catch { }
    }

    /// <summary>
    /// The document is marked ready and the JS side is initialized before the stored state is
    /// loaded into it. When nothing is stored, the current document stays as it is, but the
    /// recovery dialog still closes.
    /// </summary>
    private async Task RecoverBannerState()
    {
        _documentReady = true;
        await EnsureJsInitialized();
        var json = await LoadBannerStateFromStorage();
        if (!string.IsNullOrEmpty(json))
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(json);
            await LoadBpttFromBytes(bytes);
        }
        _showBannerRecoveryDialog = false;
        StateHasChanged();
    }

    private async Task StartFreshBanner()
    {
        // The pending auto-save is cancelled first. Otherwise a delayed save could write the old
        // banner back into storage after it has been cleared below.
        _bannerAutoSaveCts?.Cancel();
        _bannerAutoSaveCts?.Dispose();
        _bannerAutoSaveCts = null;
        await ClearBannerStateFromStorage();
        _showBannerRecoveryDialog = false;

        // Each JS dispose call has its own try, so a failure in one does not skip the other. The
        // .NET reference is recreated before init re-creates the canvas at 800×600. The init call
        // is not wrapped and can throw.
        if (_jsInitialized)
        {
            var module = await GetJsModule();
            try
            {
                await module.InvokeVoidAsync("disposeAllPresetLayers");
            }
            catch { }
            try
            {
                await module.InvokeVoidAsync("dispose", _canvasRef);
            }
            catch { }

            _dotNetRef?.Dispose();
            _dotNetRef = DotNetObjectReference.Create(this);
            bool isDemo = IsDemoHost();
            await module.InvokeVoidAsync("init", _canvasRef, _overlayCanvasRef, 800, 600, _dotNetRef, isDemo);
        }

        // The document, undo history and selections are all replaced. The active tab is pointed at
        // the new document so the tab and the editor share the same instance.
        InitBannerTemplate();
        _doc = new EditorDocument();
        _doc.AddLayer("Background");
        _undoRedo = new UndoRedoStack();
        _selectedObject = null;
        _selectedBannerPresets.Clear();

        var tab = _tabs.FirstOrDefault(t => t.Id == _activeTabId);
        if (tab != null)
        {
            tab.Document = _doc;
            tab.Name = "Banner";
        }

        _showNewCanvasDialog = true;
        StateHasChanged();
    }

    // ===== ADJUSTMENTS =====
    private async Task SetLayerAdjustment(Action<EditorLayer> setter)
    {
        // The setter changes the active layer in place without an undo entry. Non-editable layers
        // are left alone and the call returns silently.
        if (!IsActiveLayerEditable()) return;
        setter(_doc.ActiveLayer);
        await RenderCanvas(skipJsRender: false);
    }

    private async Task ResetLayerAdjustment(Action<EditorLayer> resetter)
    {
        // Unlike SetLayerAdjustment, this also forces a component re-render so that reset controls
        // show their new values.
        if (!IsActiveLayerEditable()) return;
        resetter(_doc.ActiveLayer);
        await RenderCanvas(skipJsRender: false);
        StateHasChanged();
    }

    // ===== CURVES EDITOR =====
    private (double x, double y) CurvesEventToSvg(Microsoft.AspNetCore.Components.Web.PointerEventArgs e)
    {
        // Converts pointer offsets in rendered SVG pixels into 0–255 curve space, with y flipped
        // because SVG y grows downward. For example, a 128-pixel-wide SVG clicked at OffsetX 64
        // gives x = 128. A 128-pixel-tall SVG clicked at OffsetY 32 gives y = 256 − 64 = 192. At
        // OffsetY 0 the value 256 clamps to 255.
        double scaleX = 256.0 / _curvesSvgWidth;
        double scaleY = 256.0 / _curvesSvgHeight;
        double x = Math.Clamp(e.OffsetX * scaleX, 0, 255);
        double y = Math.Clamp(256 - (e.OffsetY * scaleY), 0, 255);
        return (x, y);
    }

    private List<CurvePoint> GetOrCreateCurvePoints()
    {
        var layer = _doc.ActiveLayer;
        // Any channel value other than "r", "g" or "b" selects the composite RGB curve. A null
        // list is created and stored on the layer.
        var pts = _curvesChannel switch
        {
            "r" => layer.AdjCurvesR ??= new List<CurvePoint>(),
            "g" => layer.AdjCurvesG ??= new List<CurvePoint>(),
            "b" => layer.AdjCurvesB ??= new List<CurvePoint>(),
            _ => layer.AdjCurvesRgb ??= new List<CurvePoint>()
        };
        // An empty curve is seeded with identity endpoints (0,0) and (255,255), so the first click
        // on a fresh curve leaves three points.
        if (pts.Count == 0)
        {
            pts.Add(new CurvePoint { X = 0, Y = 0 });
            pts.Add(new CurvePoint { X = 255, Y = 255 });
        }
        return pts;
    }

    private async Task CurvesPointerDown(Microsoft.AspNetCore.Components.Web.PointerEventArgs e)
    {
        // Clicking empty curve space adds a point and starts dragging it.
        if (!IsActiveLayerEditable()) return;
        // Refresh SVG dimensions in case layout changed since last mousedown
        try
        {
            // The SVG size is refreshed because CurvesEventToSvg scales by it. If the JS call
            // fails, returns fewer than two values or returns non-positive sizes, the previous
            // size is kept. A null _jsModule throws here and is caught the same way.
            var dims = await _jsModule!.InvokeAsync<double[]>("getElementDimensions", _curvesSvgRef);
            if (dims != null && dims.Length >= 2 && dims[0] > 0 && dims[1] > 0)
            {
                _curvesSvgWidth = dims[0];
                _curvesSvgHeight = dims[1];
            }
        }
        catch { }

        var (x, y) = CurvesEventToSvg(e);
        var pts = GetOrCreateCurvePoints();
        var newPt = new CurvePoint { X = x, Y = y };
        // The point is appended without sorting. BuildCurveSplinePath sorts by X each time it
        // draws.
        pts.Add(newPt);
        _curvesDragPoint = newPt;
        _curvesDragActive = true;
        // Only the SVG re-renders here. The layer canvas is redrawn on pointer up.
        StateHasChanged();
    }

    private async Task CurvesPointPointerDown(Microsoft.AspNetCore.Components.Web.PointerEventArgs e, CurvePoint pt)
    {
        if (!IsActiveLayerEditable()) return;

        // Double-click removes the point
        if (e.Detail >= 2)
        {
            CurvesRemovePointSync(pt);
            await RenderCanvas(skipJsRender: false);
            StateHasChanged();
            return;
        }

        // Refresh SVG dimensions in case layout changed
        try
        {
            var dims = await _jsModule!.InvokeAsync<double[]>("getElementDimensions", _curvesSvgRef);
            if (dims != null && dims.Length >= 2 && dims[0] > 0 && dims[1] > 0)
            {
                _curvesSvgWidth = dims[0];
                _curvesSvgHeight = dims[1];
            }
        }
        catch { }

        _curvesDragPoint = pt;
        _curvesDragActive = true;
        StateHasChanged();
    }

    /// <summary>
    /// While dragging, only the point and the SVG update. A point may be dragged past its
    /// neighbours, because order is recomputed by X when drawing.
    /// </summary>
    private void CurvesPointerMove(Microsoft.AspNetCore.Components.Web.PointerEventArgs e)
    {
        if (!_curvesDragActive || _curvesDragPoint == null) return;
        var (x, y) = CurvesEventToSvg(e);
        _curvesDragPoint.X = x;
        _curvesDragPoint.Y = y;
        StateHasChanged();
    }

    private async Task CurvesPointerUp(Microsoft.AspNetCore.Components.Web.PointerEventArgs e)
    {
        // Ending a drag renders the canvas once with the final curve. A pointer up without an
        // active drag does nothing.
        if (_curvesDragActive)
        {
            _curvesDragActive = false;
            _curvesDragPoint = null;
            await RenderCanvas(skipJsRender: false);
            StateHasChanged();
        }
    }

    /// <summary>
    /// Removes the point from the current channel's list and ends any drag. A list left empty is
    /// set to null, which GetOrCreateCurvePoints later re-seeds with identity endpoints. Endpoints
    /// can be removed like any other point.
    /// </summary>
    private void CurvesRemovePointSync(CurvePoint pt)
    {
        var layer = _doc.ActiveLayer;
        var pts = _curvesChannel switch
        {
            "r" => layer.AdjCurvesR,
            "g" => layer.AdjCurvesG,
            "b" => layer.AdjCurvesB,
            _ => layer.AdjCurvesRgb
        };
        pts?.Remove(pt);
        if (pts?.Count == 0)
        {
            switch (_curvesChannel)
            {
                case "r": layer.AdjCurvesR = null; break;
                case "g": layer.AdjCurvesG = null; break;
                case "b": layer.AdjCurvesB = null; break;
                default: layer.AdjCurvesRgb = null; break;
            }
        }
        _curvesDragPoint = null;
        _curvesDragActive = false;
    }

    private async Task CurvesRemovePoint(CurvePoint pt)
    {
        CurvesRemovePointSync(pt);
        await RenderCanvas(skipJsRender: false);
        StateHasChanged();
    }

    /// <summary>
    /// Builds the SVG path for the curve display as a monotone cubic Hermite spline
    /// (Fritsch–Carlson) written as cubic Bézier segments. The monotone form keeps the drawn curve
    /// from overshooting between points.
    /// </summary>
    private string BuildCurveSplinePath(List<CurvePoint> points)
    {
        var sorted = points.OrderBy(p => p.X).ToList();
        // Fewer than two points gives an empty path, and exactly two give a straight line. F is a
        // local function declared below; C# allows it to be used before its declaration.
        if (sorted.Count < 2) return "";

        if (sorted.Count == 2)
        {
            return $"M {F(sorted[0].X)} {F(256 - sorted[0].Y)} L {F(sorted[1].X)} {F(256 - sorted[1].Y)}";
        }

        int n = sorted.Count;
        double[] x = sorted.Select(p => p.X).ToArray();
        // Y values are flipped into SVG coordinates here, so every later step works in SVG space.
        double[] y = sorted.Select(p => 256 - p.Y).ToArray();

        string F(double v) => v.ToString("F1", System.Globalization.CultureInfo.InvariantCulture);

        double[] dx = new double[n - 1];
        double[] dy = new double[n - 1];
        double[] m = new double[n];

        for (int i = 0; i < n - 1; i++)
        {
            dx[i] = x[i + 1] - x[i];
            dy[i] = y[i + 1] - y[i];
        }

        double[] delta = new double[n - 1];
        for (int i = 0; i < n - 1; i++)
            delta[i] = dx[i] == 0 ? 0 : dy[i] / dx[i];

        // End tangents use the adjacent secant slope, and interior tangents average the two
        // secants around them.
        m[0] = delta[0];
        for (int i = 1; i < n - 1; i++)
            m[i] = (delta[i - 1] + delta[i]) / 2;
        m[n - 1] = delta[n - 2];

        for (int i = 0; i < n - 1; i++)
        {
            // On a flat segment both tangents are zeroed so the curve cannot bulge above or below
            // the flat run.
            if (Math.Abs(delta[i]) < 1e-10)
            {
                m[i] = 0;
                m[i + 1] = 0;
                continue;
            }
            double alpha = m[i] / delta[i];
            double beta = m[i + 1] / delta[i];
            double norm = Math.Sqrt(alpha * alpha + beta * beta);
            // Tangents are rescaled when (alpha, beta) lies outside a circle of radius 3, which
            // keeps the segment monotone. For example, with delta = 1, m[i] = 4 and m[i+1] = 0,
            // the norm is 4, so m[i] becomes 3 while m[i+1] stays 0.
            if (norm > 3)
            {
                m[i] = 3 * alpha / norm * delta[i];
                m[i + 1] = 3 * beta / norm * delta[i];
            }
        }

        var sb = new System.Text.StringBuilder();
        sb.Append($"M {F(x[0])} {F(y[0])}");
        for (int i = 0; i < n - 1; i++)
        {
            // Each Hermite segment becomes a Bézier curve with control points one third of dx
            // along the x axis, offset by tangent × dx/3. For example, dx = 30 and m = 2 put the
            // first control point 10 right of and 20 below the start in SVG y.
            double seg = dx[i] / 3.0;
            double cp1x = x[i] + seg;
            double cp1y = y[i] + m[i] * seg;
            double cp2x = x[i + 1] - seg;
            double cp2y = y[i + 1] - m[i + 1] * seg;
            sb.Append($" C {F(cp1x)} {F(cp1y)}, {F(cp2x)} {F(cp2y)}, {F(x[i + 1])} {F(y[i + 1])}");
        }

        return sb.ToString();
    }

    private void SetCurvesChannel(string channel)
    {
        _curvesChannel = channel;
    }

    /// <summary>
    /// Copies the preset's size, hardness and falloff into the current brush settings and closes
    /// the library.
    /// </summary>
    private void ApplyBrushPreset(BrushPreset preset)
    {
        _drawWidth = preset.Size;
        _brushHardness = preset.Hardness;
        _brushFalloffCurve = preset.FalloffCurve;
        _showBrushLibrary = false;
    }

    private async Task CurvesReset()
    {
        // All four channel curves are cleared, not only the one on screen.
        if (!IsActiveLayerEditable()) return;
        var layer = _doc.ActiveLayer;
        layer.AdjCurvesRgb = null;
        layer.AdjCurvesR = null;
        layer.AdjCurvesG = null;
        layer.AdjCurvesB = null;
        await RenderCanvas(skipJsRender: false);
        StateHasChanged();
    }

    // ===== IMAGE OPERATIONS =====
    private async Task FlattenImage()
    {
        _showImageMenu = false;
        var module = await GetJsModule();
        // JS composites the canvas into a base64 PNG string. On null the layers are left
        // untouched.
        var pngB64 = await module.InvokeAsync<string?>("flattenImage", _canvasRef, (int)_doc.CanvasWidth, (int)_doc.CanvasHeight);
        if (pngB64 == null) return;

        // Preset layers are kept and placed first. Every other layer is replaced by one
        // full-canvas "Flattened" layer.
        var presetLayers = _doc.Layers.Where(l => l.IsPreset).ToList();
        _doc.Layers.Clear();

        foreach (var pl2 in presetLayers)
            _doc.Layers.Add(pl2);

        var flatLayer = new EditorLayer { Name = "Flattened" };
        flatLayer.Objects.Add(new ImageObject
        {
            X = 0, Y = 0, Width = (double)_doc.CanvasWidth, Height = (double)_doc.CanvasHeight,
            ImageId = pngB64, SourceWidth = (int)_doc.CanvasWidth, SourceHeight = (int)_doc.CanvasHeight
        });
        _doc.Layers.Add(flatLayer);
        _doc.ActiveLayerIndex = _doc.Layers.Count - 1;
        _selectedObject = null;
        // The flatten is not recorded as a command, and the history is cleared.
        _undoRedo.Clear();
        await RenderCanvas(skipJsRender: false);
        StateHasChanged();
    }

    private async Task MergeDown()
    {
        _showLayerContextMenu = false;
        _showImageMenu = false;
        int layerIdx = _doc.ActiveLayerIndex;
        EditorLayer layer = _doc.ActiveLayer;

        // "Below" means a lower index. The loop skips preset layers to find the nearest non-preset
        // layer. If none is found, nothing changes.
        if (layer.IsPreset) return;

        int belowIdx = -1;
        for (int i = layerIdx - 1; i >= 0; i--)
        {
            if (!_doc.Layers[i].IsPreset)
            {
                belowIdx = i;
                break;
            }
        }
        if (belowIdx < 0) return;

        EditorLayer belowLayer = _doc.Layers[belowIdx];

        var module = await GetJsModule();
        // JS renders just these two layers, lower index first, onto a transparent background.
        var mergeLayers = BuildRenderLayersForSubset([belowLayer, layer]);
        string? mergedPng = await module.InvokeAsync<string?>("mergeLayers",
            _canvasRef, mergeLayers, (int)_doc.CanvasWidth, (int)_doc.CanvasHeight, "transparent");
        if (mergedPng == null) return;

        // Only the lower layer's name, opacity, blend mode and group are copied. The mask and
        // adjustment fields of both source layers are not carried over to the new layer.
        var mergedLayer = new EditorLayer
        {
            Name = belowLayer.Name,
            Opacity = belowLayer.Opacity,
            BlendMode = belowLayer.BlendMode,
            GroupId = belowLayer.GroupId,
            IsVisible = true
        };
        mergedLayer.Objects.Add(new ImageObject
        {
            X = 0, Y = 0,
            Width = (double)_doc.CanvasWidth,
            Height = (double)_doc.CanvasHeight,
            ImageId = mergedPng,
            SourceWidth = (int)_doc.CanvasWidth,
            SourceHeight = (int)_doc.CanvasHeight
        });

        // One composite command means a single undo restores both layers and removes the merged
        // one.
        var commands = new List<IEditorCommand>
        {
            new RemoveLayerCommand(layer.Id),
            new RemoveLayerCommand(belowLayer.Id),
            new AddLayerCommand(mergedLayer)
        };
        var composite = new CompositeCommand("Merge down", commands);
        _undoRedo.Execute(composite, _doc);

        // The merged layer is moved to the lower layer's old index if the add placed it elsewhere,
        // with the index clamped to the list end. This move is made directly on the document, not
        // through the undo stack.
        int mergedIdx = _doc.Layers.IndexOf(mergedLayer);
        if (mergedIdx != belowIdx && mergedIdx >= 0)
        {
            _doc.MoveLayer(mergedIdx, Math.Min(belowIdx, _doc.Layers.Count - 1));
        }

        _doc.ActiveLayerIndex = _doc.Layers.IndexOf(mergedLayer);
        _selectedLayerIndices.Clear();
        _selectedLayerIndices.Add(_doc.ActiveLayerIndex);
        _selectedObject = null;
        await RenderCanvas(skipJsRender: false);
        StateHasChanged();
    }

    private async Task MergeVisibleLayers()
    {
        _showLayerContextMenu = false;
        _showImageMenu = false;

        // Hidden and preset layers stay as they are. With fewer than two candidate layers the
        // method returns without merging.
        var visibleLayers = _doc.Layers.Where(l => l.IsVisible && !l.IsPreset).ToList();
        if (visibleLayers.Count < 2) return;

        var module = await GetJsModule();
        var mergeLayers = BuildRenderLayersForSubset(visibleLayers);
        string? mergedPng = await module.InvokeAsync<string?>("mergeLayers",
            _canvasRef, mergeLayers, (int)_doc.CanvasWidth, (int)_doc.CanvasHeight, "transparent");
        if (mergedPng == null) return;

        // The lowest-index visible layer supplies the merged layer's opacity, blend mode and
        // group.
        var topLayer = visibleLayers[0];

        var mergedLayer = new EditorLayer
        {
            Name = "Merged Visible",
            Opacity = topLayer.Opacity,
            BlendMode = topLayer.BlendMode,
            GroupId = topLayer.GroupId,
            IsVisible = true
        };
        mergedLayer.Objects.Add(new ImageObject
        {
            X = 0, Y = 0,
            Width = (double)_doc.CanvasWidth,
            Height = (double)_doc.CanvasHeight,
            ImageId = mergedPng,
            SourceWidth = (int)_doc.CanvasWidth,
            SourceHeight = (int)_doc.CanvasHeight
        });

        var commands = new List<IEditorCommand>();
        // Layers are removed from the highest index to the lowest. The lowest original index is
        // where the merged layer ends up.
        var idxList = visibleLayers.Select(l => _doc.Layers.IndexOf(l)).OrderByDescending(i => i).ToList();
        foreach (int idx in idxList)
            commands.Add(new RemoveLayerCommand(_doc.Layers[idx].Id));

        commands.Add(new AddLayerCommand(mergedLayer));
        var mergedInsertIdx = idxList.Min();
        var composite = new CompositeCommand("Merge visible", commands);
        _undoRedo.Execute(composite, _doc);

        int newMergedIdx = _doc.Layers.IndexOf(mergedLayer);
        if (newMergedIdx != mergedInsertIdx && newMergedIdx >= 0)
        {
            _doc.MoveLayer(newMergedIdx, Math.Min(mergedInsertIdx, _doc.Layers.Count - 1));
        }

        _doc.ActiveLayerIndex = _doc.Layers.IndexOf(mergedLayer);
        _selectedLayerIndices.Clear();
        _selectedLayerIndices.Add(_doc.ActiveLayerIndex);
        _selectedObject = null;
        await RenderCanvas(skipJsRender: false);
        StateHasChanged();
    }

    /// <summary>
    /// Builds the plain objects the JS renderer reads, one per non-preset layer and in the order
    /// given. Objects within a layer are sorted by ZOrder. The mask is sent only when it is also
    /// visible. Adjustments, effects and filters are sent only when the layer's AdjustmentsEnabled
    /// flag is set, and only enabled filters are included.
    /// </summary>
    private object[] BuildRenderLayersForSubset(IEnumerable<EditorLayer> layers)
    {
        var result = new List<object>();
        foreach (var layer in layers)
        {
            if (layer.IsPreset) continue;
            var objects = new List<object>();
            foreach (var obj in layer.Objects.OrderBy(o => o.ZOrder))
                objects.Add(SerializeObject(obj));
            result.Add(new
            {
                visible = layer.IsVisible,
                opacity = layer.Opacity,
                composite = BlendModeToComposite(layer.BlendMode),
                children = objects,
                hasMask = layer.HasMask && layer.IsMaskVisible,
                maskImageId = layer.MaskImageId,
                maskOffsetX = layer.MaskOffsetX,
                maskOffsetY = layer.MaskOffsetY,
                adjustments = layer.AdjustmentsEnabled && layer.HasAdjustments ? SerializeAdjustments(layer) : null,
                effects = layer.AdjustmentsEnabled && (layer.Effects?.HasAnyEnabled ?? false) ? SerializeLayerEffects(layer.Effects) : null,
                smartFilters = layer.AdjustmentsEnabled ? layer.SmartFilters?.Where(f => f.Enabled).Select(f => new
                {
                    type = f.Type,
                    parameters = f.Parameters,
                    opacity = f.Opacity,
                    blendMode = f.BlendMode
                }).ToArray() : null
            });
        }
        return result.ToArray();
    }

    // ===== HELPERS =====
    private double Snap(double v) => _snapToGrid && _gridSize >= 5
        ? Math.Round(v / _gridSize) * _gridSize : v;

    /// <summary>
    /// Snaps an object's left, centre and right (and top, middle and bottom) to canvas and object
    /// guides within 5 units. The two axes snap independently, and the closest guide wins, with
    /// ties going to the first one found. For example, with objX 97, objW 100 and canvas width 400,
    /// the right edge 197 is 3 from 400/2, so snapX becomes 100.
    /// </summary>
    private (double snapX, double snapY) SnapToEdges(double objX, double objY, double objW, double objH, Guid excludeId)
    {
        const double threshold = 5.0;

        double snapX = objX, snapY = objY;
        double bestH = double.MaxValue, bestV = double.MaxValue;

        double[] objXs = [objX, objX + objW / 2, objX + objW];
        double[] objYs = [objY, objY + objH / 2, objY + objH];

        double[] canvasXs = [0, _doc.CanvasWidth / 2, _doc.CanvasWidth];
        double[] canvasYs = [0, _doc.CanvasHeight / 2, _doc.CanvasHeight];

        foreach (var ox in objXs)
            foreach (var cx in canvasXs)
            {
                double dist = Math.Abs(ox - cx);
                if (dist < threshold && dist < bestH) { bestH = dist; snapX = objX + (cx - ox); }
            }

        foreach (var oy in objYs)
            foreach (var cy in canvasYs)
            {
                double dist = Math.Abs(oy - cy);
                if (dist < threshold && dist < bestV) { bestV = dist; snapY = objY + (cy - oy); }
            }

        // Objects on every visible layer are checked, preset layers included.
        foreach (var layer in _doc.Layers)
        {
            if (!layer.IsVisible) continue;
            foreach (var obj in layer.Objects)
            {
                // The excluded id keeps an object from snapping to itself. Objects rotated by more
                // than 0.5 are skipped.
                if (obj.Id == excludeId || Math.Abs(obj.Rotation) > 0.5) continue;

                double[] otherXs = [obj.X, obj.X + obj.Width / 2, obj.X + obj.Width];
                double[] otherYs = [obj.Y, obj.Y + obj.Height / 2, obj.Y + obj.Height];

                foreach (var ox in objXs)
                    foreach (var ow in otherXs)
                    {
                        double dist = Math.Abs(ox - ow);
                        if (dist < threshold && dist < bestH) { bestH = dist; snapX = objX + (ow - ox); }
                    }

                foreach (var oy in objYs)
                    foreach (var ow in otherYs)
                    {
                        double dist = Math.Abs(oy - ow);
                        if (dist < threshold && dist < bestV) { bestV = dist; snapY = objY + (ow - oy); }
                    }
            }
        }

        return (snapX, snapY);
    }
}
