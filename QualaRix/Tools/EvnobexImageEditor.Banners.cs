/*
 * Handles several editor actions: finishing a gradient drag into either the active mask or a new
 * full-canvas image object, copying, pasting and placing web component mock-ups, zoom from an
 * input or Ctrl+wheel, layer grouping, document tabs and banner templates. Tabs work by copying
 * the editor's working fields (document, undo stack, selection, grid, zoom, pan) into an EditorTab
 * when leaving it and back when entering it. Banners are formats held by one BannerTemplate. Each
 * banner keeps layer references that either follow a shared asset or hold a detached clone, and
 * _doc is rebuilt from the template whenever the active banner or its attachment changes. Canvas
 * drawing goes through the JS module from GetJsModule, and a canvas size change calls its resize
 * before RenderCanvas.
 */
using System.Text.RegularExpressions;
using Evnobex.Components.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Evnobex.Components.Tools
{
    public partial class EvnobexImageEditor : EvnobexResponsiveComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// Ends a gradient drag. The end point comes from the last tracked drag position
        /// (_dragLastX/_dragLastY), not from the x and y arguments. The gradient is then either
        /// painted into the active mask, with a snapshot pushed for undo, or rendered as a new
        /// canvas-sized image object added through an undoable command.
        /// </summary>
        private async System.Threading.Tasks.Task EndGradientDrag(double x, double y)
        {
            // Dragging stops first, so even a drag too short to count leaves drag mode.
            _isGradientDragging = false;
            
            var curX = _dragLastX;
            var curY = _dragLastY;
            _gradientEndX = curX;
            _gradientEndY = curY;

            // A drag under 2 units on both axes counts as a click. For example, start (10,10) and
            // end (11,11) give dx=1 and dy=1, so it returns before the overlay is cleared and
            // nothing is drawn.
            var dx = Math.Abs(curX - _gradientStartX);
            var dy = Math.Abs(curY - _gradientStartY);
            if (dx < 2 && dy < 2)
            {
                // Too small, no gradient
                return;
            }

            var js = await GetJsModule();
            await js.InvokeVoidAsync("clearOverlay", _canvasRef);

            // Determine target: mask or image
            if (_doc.ActiveLayer.HasMask && _doc.ActiveLayer.IsMaskActive)
            {
                // Apply gradient to the mask image
                var maskId = _doc.ActiveLayer.MaskImageId!;
                
                // Convert document-space coords to mask-local coords
                var maskOffX = _doc.ActiveLayer.MaskOffsetX;
                // Mask coordinates are document coordinates minus the mask offset. For example, a
                // start of (120,80) with offset (20,30) is sent as (100,50).
                var maskOffY = _doc.ActiveLayer.MaskOffsetY;
                
                // A null result becomes an empty string, so the undo command always gets a string
                // snapshot.
                var beforeB64 = await js.InvokeAsync<string>("getImageAsBase64", maskId) ?? "";
                
                await js.InvokeVoidAsync(
                    "renderGradientToMask",
                    _canvasRef,
                    maskId,
                    _gradientStartX - maskOffX, _gradientStartY - maskOffY,
                    _gradientEndX - maskOffX, _gradientEndY - maskOffY,
                    _foregroundColor, _backgroundColor,
                    _gradientType,
                    (int)_doc.CanvasWidth, (int)_doc.CanvasHeight);
                
                var afterB64 = await js.InvokeAsync<string>("getImageAsBase64", maskId) ?? "";
                // Push rather than Execute, because the JS call has already changed the mask. The
                // command only records the before and after images for undo and redo.
                _undoRedo.Push(new MaskPaintCommand("Gradient to mask", maskId, beforeB64) { AfterBase64 = afterB64 });
                await RenderCanvas();
                StateHasChanged();
                // Returning here keeps the mask path from also creating an image object below.
                return;
            }

            // Apply gradient as a new image on the active layer
            var imageId = Guid.NewGuid().ToString();

            // Get selection polygon if active, as {x, y} points like every polygon sent to JS
            var selectionPolygon = _activeSelectionPolygon?.Select(p => new { x = p.X, y = p.Y }).ToArray();
            // A freehand selection polygon takes priority. Only without one is the bounding box of
            // the selected objects used as a clip rectangle. With neither, null is passed on.
            if (selectionPolygon == null)
            {
                // Check for object-based selection
                var selectedObjs = _doc.ActiveLayer.Objects.Where(o => o.IsSelected).ToList();
                if (selectedObjs.Count > 0)
                {
                    // Bounding box of all selected objects. For example, objects at (10,20) sized
                    // 30x40 and at (50,5) sized 10x10 give minX 10, minY 5, maxX max(40,60)=60 and
                    // maxY max(60,15)=60. The four corners go in order top-left, top-right,
                    // bottom-right, bottom-left.
                    var minX = selectedObjs.Min(o => o.X);
                    var minY = selectedObjs.Min(o => o.Y);
                    var maxX = selectedObjs.Max(o => o.X + o.Width);
                    var maxY = selectedObjs.Max(o => o.Y + o.Height);
                    selectionPolygon = [new { x = minX, y = minY }, new { x = maxX, y = minY }, new { x = maxX, y = maxY }, new { x = minX, y = maxY }];
                }
            }

            await js.InvokeVoidAsync("renderGradientToImage", imageId,
                _gradientStartX, _gradientStartY, _gradientEndX, _gradientEndY,
                _foregroundColor, _backgroundColor, _gradientType,
                (int)_doc.CanvasWidth, (int)_doc.CanvasHeight,
                selectionPolygon);

            // The image spans the whole canvas from the origin. Its ZOrder equals the current
            // object count on the layer, and its source size is the canvas size truncated to int.
            var cmd = new AddObjectCommand(new ImageObject
            {
                X = 0, Y = 0,
                Width = _doc.CanvasWidth, Height = _doc.CanvasHeight,
                ImageId = imageId,
                SourceWidth = (int)_doc.CanvasWidth,
                SourceHeight = (int)_doc.CanvasHeight,
                ZOrder = _doc.ActiveLayer.Objects.Count
            }, _doc.ActiveLayer.Id);

            // Adding through the undo stack's Execute lets the new gradient image be undone as one
            // step.
            _undoRedo.Execute(cmd, _doc);
            await RenderCanvas();
            StateHasChanged();
        }

        // Web component style copy/paste
        private void CopyWebComponentStyle()
        {
            // Does nothing unless the selected object is a web component. The clipboard keeps the
            // eight style values until the next copy.
            if (_selectedObject is not WebComponentObject wco) return;
            _wcStyleClipboard = new WebComponentStyle(
                wco.BackgroundColor, wco.BorderColor, wco.TextColor, wco.AccentColor,
                wco.BorderWidth, wco.BorderRadius, wco.BorderStyle, wco.FontSize);
        }

        private async Task PasteWebComponentStyle()
        {
            // Needs both a selected web component and an earlier copy. Otherwise the call returns
            // without change.
            if (_selectedObject is not WebComponentObject wco || _wcStyleClipboard is null) return;
            wco.BackgroundColor = _wcStyleClipboard.BackgroundColor;
            wco.BorderColor = _wcStyleClipboard.BorderColor;
            wco.TextColor = _wcStyleClipboard.TextColor;
            wco.AccentColor = _wcStyleClipboard.AccentColor;
            wco.BorderWidth = _wcStyleClipboard.BorderWidth;
            wco.BorderRadius = _wcStyleClipboard.BorderRadius;
            wco.BorderStyle = _wcStyleClipboard.BorderStyle;
            wco.FontSize = _wcStyleClipboard.FontSize;
            await RenderCanvas();
        }

        /// <summary>
        /// Values that don't parse as a WebComponentType leave the current type unchanged.
        /// </summary>
        private void OnWebComponentTypeChanged(ChangeEventArgs e)
        {
            if (Enum.TryParse<WebComponentType>(e.Value?.ToString(), out var wt))
            {
                _webComponentType = wt;
            }
        }

        private async Task PlaceWebComponent(double x, double y)
        {
            var (defaultW, defaultH) = GetDefaultWebComponentSize(_webComponentType);
            // Every type starts with the same neutral colours, border and font size. The label
            // comes from the _webComponentLabels indexer, so the type must have an entry there.
            var wc = new WebComponentObject
            {
                X = x, Y = y, Width = defaultW, Height = defaultH,
                ComponentType = _webComponentType,
                Label = _webComponentLabels[_webComponentType],
                BackgroundColor = "#ffffff",
                BorderColor = "#cccccc",
                TextColor = "#333333",
                AccentColor = "#3b82f6",
                BorderWidth = 1,
                BorderRadius = 4,
                FontSize = 14,
            };
            // Per-type overrides of placeholder, label, options, value or checked state. Types
            // without a case keep the defaults set above.
            switch (_webComponentType)
            {
                case WebComponentType.Input:
                    wc.Placeholder = "Enter text..."; break;
                case WebComponentType.Textarea:
                    wc.Placeholder = "Enter text..."; break;
                case WebComponentType.Checkbox:
                    wc.Label = "Checkbox"; wc.IsChecked = false; break;
                case WebComponentType.Switch:
                    wc.Label = "Toggle"; wc.IsChecked = true; break;
                case WebComponentType.Slider:
                    wc.Progress = 50; break;
                case WebComponentType.ProgressBar:
                    wc.Progress = 65; break;
                case WebComponentType.Dropdown:
                    wc.Placeholder = "Select..."; wc.Options = ["Option 1", "Option 2", "Option 3"]; break;
                case WebComponentType.Tab:
                    wc.Options = ["Tab 1", "Tab 2", "Tab 3"]; wc.SelectedIndex = 0; break;
                case WebComponentType.Chip:
                    wc.Label = "Chip"; break;
                case WebComponentType.DateSelector:
                    wc.Value = "2026-03-11"; break;
                case WebComponentType.TimeSelector:
                    wc.Value = "12:00"; break;
                case WebComponentType.DateRangeSelector:
                    wc.Value = "2026-03-01 – 2026-03-11"; break;
                case WebComponentType.DateTimeSelector:
                    wc.Value = "2026-03-11 12:00"; break;
                case WebComponentType.Upload:
                    wc.Label = "Drop files here or click to upload"; break;
                case WebComponentType.Image:
                    wc.Label = "Image placeholder"; break;
                case WebComponentType.Map:
                    wc.Label = "Map"; break;
                case WebComponentType.Icon:
                    wc.Label = "★"; wc.FontSize = 32; break;
                case WebComponentType.ColorSelector:
                    wc.Value = "#3b82f6"; break;
            }
            var layer = _doc.ActiveLayer;
            // The new component's ZOrder is one more than the number of objects already on the
            // layer.
            wc.ZOrder = layer.Objects.Count + 1;
            var cmd = new AddObjectCommand(wc, layer.Id);
            _undoRedo.Execute(cmd, _doc);
            // After the add, only the new component is selected and the Select tool is active, so
            // it can be moved right away.
            _doc.ClearSelection();
            wc.IsSelected = true;
            _selectedObject = wc;
            _selectionMode = _smMove;
            _activeTool = EditorTool.Select;
            await RenderCanvas();
        }

        /// <summary>
        /// Default size in canvas units per component type. Any type not listed falls back to
        /// 200x36.
        /// </summary>
        private static (double w, double h) GetDefaultWebComponentSize(WebComponentType type) => type switch
        {
            WebComponentType.Checkbox => (160, 28),
            WebComponentType.Input => (220, 36),
            WebComponentType.Textarea => (240, 100),
            WebComponentType.Slider => (220, 28),
            WebComponentType.Switch => (52, 28),
            WebComponentType.Tab => (300, 36),
            WebComponentType.DateSelector => (180, 36),
            WebComponentType.TimeSelector => (140, 36),
            WebComponentType.DateRangeSelector => (260, 36),
            WebComponentType.Dropdown => (200, 36),
            WebComponentType.DateTimeSelector => (220, 36),
            WebComponentType.Icon => (48, 48),
            WebComponentType.Map => (300, 200),
            WebComponentType.ProgressBar => (220, 20),
            WebComponentType.ColorSelector => (48, 36),
            WebComponentType.Upload => (260, 120),
            WebComponentType.Image => (200, 150),
            WebComponentType.Chip => (80, 28),
            _ => (200, 36)
        };

        private async System.Threading.Tasks.Task OnZoomInputChanged(ChangeEventArgs e)
        {
            // Accepts whole percentages from 10 to 500. For example, "150" becomes a zoom of 1.5.
            // Non-numeric or out-of-range input leaves the zoom as it was.
            if (int.TryParse(e.Value?.ToString(), out var val) && val >= 10 && val <= 500)
            {
                _zoom = val / 100.0;
                if (_showRulers) await UpdateRulers();
            }
        }

        /// <summary>
        /// Called from JS for wheel events. Only a Ctrl+wheel zooms, by 0.1 per event within 0.1 to
        /// 5.0, the same range as the zoom input. For example, 4.95 zoomed in becomes min(5.05,
        /// 5.0) = 5.0. A deltaY of zero counts as zooming out.
        /// </summary>
        [JSInvokable]
        public async Task OnWheel(double deltaY, bool ctrl)
        {
            if (!ctrl) return;
            if (deltaY < 0)
                _zoom = Math.Min(_zoom + 0.1, 5.0);
            else
                _zoom = Math.Max(_zoom - 0.1, 0.1);
            if (_showRulers) await UpdateRulers();
            // InvokeAsync runs StateHasChanged on the component's dispatcher, since this method is
            // entered from a JS callback.
            await InvokeAsync(StateHasChanged);
        }

        private async System.Threading.Tasks.Task SetArrowEndStyle(ShapeObject shape, bool isStart, ChangeEventArgs e)
        {
            // A missing value falls back to _asNone. The isStart flag picks which end of the shape
            // gets the style.
            var style = e.Value?.ToString() ?? _asNone;
            if (isStart) shape.ArrowStart = style;
            else shape.ArrowEnd = style;
            await RenderCanvas();
        }

        /// <summary>
        /// Needs at least two selected layers. The context menu closes even when grouping is
        /// refused. The group name counts existing groups, so with 2 groups the new one is "Group
        /// 3".
        /// </summary>
        private void GroupSelectedLayers()
        {
            _showLayerContextMenu = false;
            if (_selectedLayerIndices.Count < 2) return;
            var group = new EditorLayerGroup { Name = $"Group {_doc.Groups.Count + 1}" };
            _doc.Groups.Add(group);
            foreach (var idx in _selectedLayerIndices)
            {
                // Indices outside the layer list are skipped, and each valid layer gets the new
                // group's Id.
                if (idx >= 0 && idx < _doc.Layers.Count)
                    _doc.Layers[idx].GroupId = group.Id;
            }
            _selectedLayerIndices.Clear();
            StateHasChanged();
        }

        /// <summary>
        /// Mirror of RestoreTabState. Both must list the same fields, or a field stays with
        /// whichever tab set it last instead of following each tab.
        /// </summary>
        private void SaveTabState(EditorTab tab)
        {
            tab.Document = _doc;
            tab.UndoRedo = _undoRedo;
            tab.SelectedObject = _selectedObject;
            tab.SelectionMode = _selectionMode;
            tab.ActiveSelectionPolygon = _activeSelectionPolygon;
            tab.ShowGrid = _showGrid;
            tab.SnapToGrid = _snapToGrid;
            tab.GridSize = _gridSize;
            tab.Zoom = _zoom;
            tab.PanX = _panX;
            tab.PanY = _panY;
            tab.ShowHistory = _showHistory;
        }

        private void RestoreTabState(EditorTab tab)
        {
            _doc = tab.Document;
            _undoRedo = tab.UndoRedo;
            _selectedObject = tab.SelectedObject;
            _selectionMode = tab.SelectionMode;
            _activeSelectionPolygon = tab.ActiveSelectionPolygon;
            _showGrid = tab.ShowGrid;
            _snapToGrid = tab.SnapToGrid;
            _gridSize = tab.GridSize;
            _zoom = tab.Zoom;
            _panX = tab.PanX;
            _panY = tab.PanY;
            _showHistory = tab.ShowHistory;
        }

        /// <summary>
        /// If the target tab is the active one, nothing happens. If the target is not found, the
        /// current tab's state is still saved but nothing is switched. The canvas is resized and
        /// redrawn only once JS is initialised.
        /// </summary>
        private async System.Threading.Tasks.Task SwitchTab(Guid tabId)
        {
            if (tabId == _activeTabId) return;

            // Save current tab
            var currentTab = _tabs.FirstOrDefault(t => t.Id == _activeTabId);
            if (currentTab is not null)
                SaveTabState(currentTab);

            // Switch to new tab
            var newTab = _tabs.FirstOrDefault(t => t.Id == tabId);
            if (newTab is null) return;

            _activeTabId = tabId;
            RestoreTabState(newTab);

            if (_jsInitialized)
            {
                var js = await GetJsModule();
                await js.InvokeVoidAsync("resize", _canvasRef, _overlayCanvasRef,
                    (int)_doc.CanvasWidth, (int)_doc.CanvasHeight);
                await RenderCanvas();
            }

            StateHasChanged();
        }

        /// <summary>
        /// Scrolls the tab strip element by 150 in the negative direction. ScrollTabsRight uses
        /// +150.
        /// </summary>
        private async System.Threading.Tasks.Task ScrollTabsLeft()
        {
            var js = await GetJsModule();
            await js.InvokeVoidAsync("scrollElement", _tabScrollRef, -150);
        }

        private async System.Threading.Tasks.Task ScrollTabsRight()
        {
            var js = await GetJsModule();
            await js.InvokeVoidAsync("scrollElement", _tabScrollRef, 150);
        }

        /// <summary>
        /// First step of closing a tab: only the target is remembered and a confirmation is shown.
        /// ConfirmCloseTab does the actual close.
        /// </summary>
        private void RequestCloseTab(Guid tabId)
        {
            _closeTabTargetId = tabId;
            _showCloseTabConfirm = true;
        }

        private async System.Threading.Tasks.Task ConfirmCloseTab()
        {
            _showCloseTabConfirm = false;
            if (_closeTabTargetId.HasValue)
            {
                await CloseTab(_closeTabTargetId.Value);
            }
            // The target is cleared whether or not a close ran, so a later confirmation can't
            // reuse it.
            _closeTabTargetId = null;
        }

        /// <summary>
        /// The last remaining tab is never closed. When the active tab closes, the tab now at its
        /// old index, or the new last one, becomes active. For example, with [A,B,C] and C active,
        /// closing C leaves [A,B] and min(2,1)=1 selects B.
        /// </summary>
        private async System.Threading.Tasks.Task CloseTab(Guid tabId)
        {
            if (_tabs.Count <= 1) return;

            var tab = _tabs.FirstOrDefault(t => t.Id == tabId);
            if (tab is null) return;

            var idx = _tabs.IndexOf(tab);
            _tabs.Remove(tab);

            if (tabId == _activeTabId)
            {
                var newIdx = Math.Min(idx, _tabs.Count - 1);
                await SwitchTab(_tabs[newIdx].Id);
            }
        }

        /// <summary>
        /// Saves the current tab, then creates and activates a tab with one layer. The size is
        /// clamped to 1 through 8192 on each side, and the background is either "transparent" or
        /// the chosen colour. The counter grows on every creation, so default names like "Untitled
        /// 3" aren't reused after tabs close.
        /// </summary>
        private async System.Threading.Tasks.Task CreateNewTab()
        {
            // Save current tab first
            var currentTab = _tabs.FirstOrDefault(t => t.Id == _activeTabId);
            if (currentTab is not null)
                SaveTabState(currentTab);

            _tabCounter++;
            var newDoc = new EditorDocument();
            newDoc.AddLayer("Layer 1");
            newDoc.CanvasWidth = Math.Clamp(_newWidth, 1, 8192);
            newDoc.CanvasHeight = Math.Clamp(_newHeight, 1, 8192);
            newDoc.BackgroundColor = _newBgTransparent ? "transparent" : _newBgColor;

            var name = string.IsNullOrWhiteSpace(_newImageName) ? $"Untitled {_tabCounter}" : _newImageName.Trim();
            // The name input is cleared so the next new tab doesn't reuse the name.
            _newImageName = "";
            var newTab = new EditorTab
            {
                Name = name,
                Document = newDoc,
                UndoRedo = new UndoRedoStack()
            };
            _tabs.Add(newTab);
            _activeTabId = newTab.Id;
            // Restoring from the new tab loads its own initial grid, zoom and pan values into the
            // editor fields.
            RestoreTabState(newTab);
            _selectedObject = null;
            _undoRedo = newTab.UndoRedo;
            _activeTool = EditorTool.Select;

            if (_jsInitialized)
            {
                var js = await GetJsModule();
                await js.InvokeVoidAsync("resize", _canvasRef, _overlayCanvasRef,
                    (int)_doc.CanvasWidth, (int)_doc.CanvasHeight);
                await RenderCanvas();
            }

            StateHasChanged();
        }

        // ================================================================
        // BANNER METHODS
        // ================================================================

        private void RebuildBannerDocument(BannerFormat banner)
        {
            // Without a template nothing is rebuilt. The current tab is pointed at the new
            // document so that a later SaveTabState or tab switch keeps it.
            if (_bannerTemplate is null) return;
            _doc = _bannerTemplate.BuildDocumentForBanner(banner);
            // Update the current tab document reference
            var currentTab = _tabs.FirstOrDefault(t => t.Id == _activeTabId);
            if (currentTab is not null)
                currentTab.Document = _doc;
        }

        private void InitBannerTemplate()
        {
            // Replaces any existing template with a fresh BannerTemplate.
            _bannerTemplate = new BannerTemplate();
        }

        // ------------------------------------------------------------------
        // Banner thumbnail rendering
        // ------------------------------------------------------------------

        private async System.Threading.Tasks.Task UpdateActiveBannerThumbnail()
        {
            // Renders a thumbnail for each banner in the template, not just the active one. It
            // does nothing until JS is initialised.
            if (_bannerTemplate is null || !_jsInitialized) return;
            var js = await GetJsModule();
            foreach (var banner in _bannerTemplate.Banners)
                await UpdateSingleBannerThumbnail(js, banner);
        }

        /// <summary>
        /// Builds the banner's document from the template and sends its layers to JS as plain
        /// objects with camelCase keys. The JS module draws them at the banner's size, scales the
        /// result to the thumbnail box, and returns a data URL.
        /// </summary>
        private async System.Threading.Tasks.Task UpdateSingleBannerThumbnail(IJSObjectReference js, BannerFormat banner)
        {
            // Layers are flattened into objects with lowercase blend-mode names, and objects are
            // sorted by ZOrder for drawing.
            var layerData = _bannerTemplate!.BuildDocumentForBanner(banner).Layers.Select(l => new {
                isVisible = l.IsVisible,
                opacity = l.Opacity,
                blendMode = l.BlendMode.ToString().ToLowerInvariant(),
                objects = l.Objects.OrderBy(o => o.ZOrder).Select(o => (object)SerializeObject(o)).ToArray()
            }).ToArray();
            // The height is floored at 1, so a zero height can't divide by zero.
            var ratio = (double)banner.Width / Math.Max(banner.Height, 1);
            int thumbW, thumbH;
            // Fits the thumbnail in a 100-wide by 200-tall box while keeping the ratio. For
            // example, 1200x628 gives ratio 1.911, so width 100 and height (int)(100/1.911) = 52.
            // A 300x600 banner gives ratio 0.5, so height 200 and width 100.
            if (ratio >= 1) { thumbW = Math.Min(100, banner.Width); thumbH = (int)(thumbW / ratio); }
            else { thumbH = Math.Min(200, banner.Height); thumbW = (int)(thumbH * ratio); }
            // Catches tall-but-nearly-square banners. For example, 540x600 has ratio 0.9, so
            // height 200 gives width 180. That is capped to width 100 with height (int)(100/0.9) =
            // 111.
            if (thumbW > 100) { thumbW = 100; thumbH = (int)(thumbW / ratio); }
            if (thumbH > 200) { thumbH = 200; thumbW = (int)(thumbH * ratio); }
            // Truncation can reach 0 for extreme ratios. For example, 1000x1 gives height
            // (int)(100/1000) = 0, which becomes 1.
            thumbW = Math.Max(thumbW, 1); thumbH = Math.Max(thumbH, 1);
            var url = await js.InvokeAsync<string>(
                "renderBannerThumbnail", _canvasRef, layerData,
                banner.Width, banner.Height, thumbW, thumbH, banner.BackgroundColor);
            banner.ThumbnailDataUrl = url;
        }

        // ------------------------------------------------------------------
        // Banner CRUD methods
        // ------------------------------------------------------------------

        private async Task SwitchBanner(int index)
        {
            // An out-of-range or already-active index does nothing. Thumbnails are refreshed
            // before leaving the current banner.
            if (_bannerTemplate is null || index < 0 || index >= _bannerTemplate.Banners.Count) return;
            if (index == _bannerTemplate.ActiveBannerIndex) return;

            // Ensure banner thumbnails are up to date
            await UpdateActiveBannerThumbnail();

            // Save tab state
            var currentTab = _tabs.FirstOrDefault(t => t.Id == _activeTabId);
            if (currentTab is not null) SaveTabState(currentTab);

            _bannerTemplate.ActiveBannerIndex = index;
            var newBanner = _bannerTemplate.Banners[index];

            // Without sync editing, detach all still-attached layers of the new banner
            if (!_bannerTemplate.SyncEditing)
            {
                // With sync editing off, each still-attached layer of the banner being entered
                // gets a clone of its shared asset's layer and becomes detached, so edits stay
                // local to this banner. References whose asset isn't found stay attached.
                foreach (var layerRef in newBanner.LayerRefs)
                {
                    if (!layerRef.IsDetached)
                    {
                        var asset = _bannerTemplate.SharedAssets.FirstOrDefault(a => a.Id == layerRef.SharedAssetId);
                        if (asset is not null)
                        {
                            layerRef.IsDetached = true;
                            layerRef.DetachedLayer = CloneLayer(asset.Layer);
                        }
                    }
                }
            }

            // Always rebuild the document for the newly-active banner
            ClearHideExtrasIfNeeded();
            // The document is always rebuilt for the new banner. Selection and undo history are
            // then reset, so undo can't reach edits made on another banner.
            RebuildBannerDocument(newBanner);
            _selectedObject = null;
            _undoRedo = new UndoRedoStack();

            if (_jsInitialized)
            {
                var js = await GetJsModule();
                await js.InvokeVoidAsync("resize", _canvasRef, _overlayCanvasRef,
                    (int)_doc.CanvasWidth, (int)_doc.CanvasHeight);
                // Resize comes first so the preset layer sync and the redraw work at the new
                // banner's canvas size.
                await SyncAllPresetLayersToJs();
                await RenderCanvas();
            }

            StateHasChanged();
        }

        private async Task AddBannerFromPreset(BannerFormatPreset preset)
        {
            if (_bannerTemplate is null) return;
            _showBannerPresetPicker = false;

            var newBanner = new BannerFormat
            {
                Name = preset.Name,
                Width = preset.Width,
                Height = preset.Height,
                Category = preset.Category
            };
            // The new banner gets one attached reference per shared asset, with ZOrder equal to
            // the asset's position in SharedAssets. It is then appended and made active.
            for (var i = 0; i < _bannerTemplate.SharedAssets.Count; i++)
            {
                newBanner.LayerRefs.Add(new BannerLayerRef
                {
                    SharedAssetId = _bannerTemplate.SharedAssets[i].Id,
                    ZOrder = i
                });
            }

            _bannerTemplate.Banners.Add(newBanner);
            await SwitchBanner(_bannerTemplate.Banners.Count - 1);
        }

        private async Task AddCustomBanner()
        {
            if (_bannerTemplate is null) return;
            _showBannerPresetPicker = false;

            // A custom banner starts at 800x600 and is built the same way as a preset banner.
            var newBanner = new BannerFormat
            {
                Name = "Custom",
                Width = 800,
                Height = 600,
                Category = BannerCategory.Custom
            };
            for (var i = 0; i < _bannerTemplate.SharedAssets.Count; i++)
            {
                newBanner.LayerRefs.Add(new BannerLayerRef
                {
                    SharedAssetId = _bannerTemplate.SharedAssets[i].Id,
                    ZOrder = i
                });
            }

            _bannerTemplate.Banners.Add(newBanner);
            await SwitchBanner(_bannerTemplate.Banners.Count - 1);
        }

        private async Task DuplicateBanner(int index)
        {
            if (_bannerTemplate is null || index < 0 || index >= _bannerTemplate.Banners.Count) return;
            var src = _bannerTemplate.Banners[index];
            // The copy takes the source's size, background, attachment state and every override. A
            // detached layer is cloned through CloneLayer, so the copy gets its own layer instance
            // instead of the source's.
            var copy = new BannerFormat
            {
                Name = src.Name + " (copy)",
                Width = src.Width,
                Height = src.Height,
                Category = src.Category,
                BackgroundColor = src.BackgroundColor,
                LayerRefs = src.LayerRefs.Select(r => new BannerLayerRef
                {
                    SharedAssetId = r.SharedAssetId,
                    ZOrder = r.ZOrder,
                    IsDetached = r.IsDetached,
                    OverrideX = r.OverrideX,
                    OverrideY = r.OverrideY,
                    OverrideWidth = r.OverrideWidth,
                    OverrideHeight = r.OverrideHeight,
                    OverrideOpacity = r.OverrideOpacity,
                    OverrideVisible = r.OverrideVisible,
                    DetachedLayer = r.DetachedLayer is not null ? CloneLayer(r.DetachedLayer) : null
                }).ToList()
            };

            // The copy is placed directly after its source. An active banner after the source moves
            // up one place, so its index does too.
            _bannerTemplate.Banners.Insert(index + 1, copy);
            // For example, with [A,B,C] and C active at 2, duplicating A inserts at 1, giving
            // [A,A',B,C], and the active index becomes 3. When the source itself is active, the
            // index stays put, because the source keeps its place.
            if (index < _bannerTemplate.ActiveBannerIndex) _bannerTemplate.ActiveBannerIndex++;
            await SwitchBanner(index + 1);
        }

        private async Task RemoveBanner(int index)
        {
            // At least one banner always remains.
            if (_bannerTemplate is null || _bannerTemplate.Banners.Count <= 1) return;
            _bannerTemplate.Banners.RemoveAt(index);
            // Removing a banner before the active one only shifts the index; the same banner stays shown.
            var active = _bannerTemplate.ActiveBannerIndex;
            if (index < active) { _bannerTemplate.ActiveBannerIndex = active - 1; return; }
            if (index > active) return;
            // The active banner went, so the one now in its place (or the new last one) is shown. The index is cleared
            // first because SwitchBanner does nothing for the index that is already active.
            _bannerTemplate.ActiveBannerIndex = -1;
            // For example, with [A,B,C] and C active at 2, removing C leaves [A,B], and min(2,1)=1
            // makes B active.
            await SwitchBanner(Math.Min(index, _bannerTemplate.Banners.Count - 1));
        }

        private void ToggleSyncEditing()
        {
            if (_bannerTemplate is null) return;
            var wasSyncing = _bannerTemplate.SyncEditing;
            _bannerTemplate.SyncEditing = !_bannerTemplate.SyncEditing;

            // Exactly one branch runs here, since the flag was just flipped. The newly active
            // banner's document is rebuilt inside either helper.
            if (wasSyncing && !_bannerTemplate.SyncEditing)
            {
                // Switching OFF sync → auto-detach current banner (edits make sense locally)
                AutoDetachCurrentBanner();
            }
            else if (!wasSyncing && _bannerTemplate.SyncEditing)
            {
                // Switching ON sync → auto-reattach current banner (restore shared version)
                AutoReattachCurrentBanner();
            }
            StateHasChanged();
        }

        /// <summary>
        /// Detach all attached layers of the current banner so its edits are independent.
        /// </summary>
        private void AutoDetachCurrentBanner()
        {
            if (_bannerTemplate is null) return;
            var banner = _bannerTemplate.ActiveBanner;
            if (banner is null) return;
            // References whose shared asset no longer exists are left attached. The document is
            // rebuilt afterwards so the canvas shows the detached copies.
            foreach (var layerRef in banner.LayerRefs)
            {
                if (!layerRef.IsDetached)
                {
                    var asset = _bannerTemplate.SharedAssets.FirstOrDefault(a => a.Id == layerRef.SharedAssetId);
                    if (asset is not null)
                    {
                        layerRef.IsDetached = true;
                        layerRef.DetachedLayer = CloneLayer(asset.Layer);
                    }
                }
            }
            RebuildBannerDocument(banner);
        }

        /// <summary>
        /// Reattach all detached layers of the current banner back to their shared source.
        /// </summary>
        private void AutoReattachCurrentBanner()
        {
            if (_bannerTemplate is null) return;
            var banner = _bannerTemplate.ActiveBanner;
            if (banner is null) return;
            foreach (var layerRef in banner.LayerRefs)
            {
                if (layerRef.IsDetached)
                {
                    // Reattaching drops the detached layer, so any edits made to it while detached
                    // are discarded in favour of the shared asset's layer.
                    layerRef.IsDetached = false;
                    layerRef.DetachedLayer = null;
                }
            }
            RebuildBannerDocument(banner);
        }

        private void CommitBannerRename(BannerFormat banner, ChangeEventArgs e)
        {
            // Surrounding whitespace is trimmed, so "  Hero  " becomes "Hero". An empty or blank
            // value keeps the old name. Edit mode ends either way.
            var val = e.Value?.ToString()?.Trim();
            if (!string.IsNullOrEmpty(val))
                banner.Name = val;
            _editingBannerId = null;
        }

        private void OnBannerRenameKey(KeyboardEventArgs e)
        {
            // Escape leaves rename mode without committing. All other keys are ignored here.
            if (e.Key == "Escape")
                _editingBannerId = null;
        }

        /// <summary>
        /// Builds a new layer that copies the display, lock, blend, mask and adjustment settings,
        /// and clones each object through CloneObject. The mask id is copied as is, so both layers
        /// name the same mask image. Members not assigned here keep whatever a new EditorLayer
        /// starts with.
        /// </summary>
        private EditorLayer CloneLayer(EditorLayer source) => new()
        {
            Name = source.Name,
            Opacity = source.Opacity,
            IsVisible = source.IsVisible,
            IsLocked = source.IsLocked,
            BlendMode = source.BlendMode,
            HasMask = source.HasMask,
            MaskImageId = source.MaskImageId,
            IsMaskLinked = source.IsMaskLinked,
            PresetType = source.PresetType,
            AdjBrightness = source.AdjBrightness,
            AdjContrast = source.AdjContrast,
            AdjCyanRed = source.AdjCyanRed,
            AdjMagentaGreen = source.AdjMagentaGreen,
            AdjYellowBlue = source.AdjYellowBlue,
            AdjHue = source.AdjHue,
            AdjSaturation = source.AdjSaturation,
            AdjLightness = source.AdjLightness,
            AdjInvert = source.AdjInvert,
            AdjGrayscale = source.AdjGrayscale,
            AdjGrayscaleMethod = source.AdjGrayscaleMethod,
            Objects = source.Objects.Select(CloneObject).ToList()
        };
    }
}
