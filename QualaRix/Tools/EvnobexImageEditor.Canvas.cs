/*
 * Handles the canvas-level actions of an image editor component. It snaps resize edges to guide
 * points, toggles the grid, and tracks a panel divider drag through JavaScript callbacks. It also
 * creates or resizes the canvas (including multi-format banner templates), opens and imports
 * pictures and project files, handles zoom, inserts library images, and runs layer-panel actions.
 * The methods share the editor document `_doc`, the undo stack `_undoRedo`, `_selectedObject` and
 * the JS module from `GetJsModule`. Document changes come first, then the JS canvases are resized,
 * then `RenderCanvas` redraws. The startup paths call `EnsureJsInitialized` before any JS call.
 */
using Evnobex.Components.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using QualaRix.ServerMonitor;
using Microsoft.JSInterop;

namespace Evnobex.Components.Tools
{
    public partial class EvnobexImageEditor : EvnobexResponsiveComponentBase, IAsyncDisposable
    {
        // ── Grid ──

        private (double nx, double ny, double nw, double nh) SnapResizeEdges(
            double newX, double newY, double newW, double newH,
            bool snapLeft, bool snapTop, bool snapRight, bool snapBottom, Guid excludeId)
        {
            // Candidate guide points are the canvas's left, middle and right (top, middle and
            // bottom for Y). Each visible object other than `excludeId` adds its own
            // left/centre/right and top/middle/bottom too. An edge snaps only when it is less than
            // 5 canvas units from a point. For example, a left edge at 103 next to an object edge
            // at 100 snaps to 100, and the width grows by 3.
            const double gridThreshold = 5;
            var xPts = new List<double> { 0, _doc.CanvasWidth / 2, _doc.CanvasWidth };
            var yPts = new List<double> { 0, _doc.CanvasHeight / 2, _doc.CanvasHeight };
            foreach (var layer in _doc.Layers)
            {
                if (!layer.IsVisible) continue;
                foreach (var obj in layer.Objects)
                {
                    // Objects rotated by more than 0.5 in either direction add no points, and
                    // neither does the object being resized.
                    if (obj.Id == excludeId || Math.Abs(obj.Rotation) > 0.5) continue;
                    xPts.Add(obj.X); xPts.Add(obj.X + obj.Width / 2); xPts.Add(obj.X + obj.Width);
                    yPts.Add(obj.Y); yPts.Add(obj.Y + obj.Height / 2); yPts.Add(obj.Y + obj.Height);
                }
            }
            // These are taken before any snapping. The right and bottom edges are therefore
            // compared from their unsnapped positions, even after the left or top edge has moved.
            double right = newX + newW, bottom = newY + newH;
            double centerX = newX + newW / 2, centerY = newY + newH / 2;

            // Snap each individually-dragged edge
            if (snapLeft)
            {
                double best = double.MaxValue, origX = newX;
                // The distance is measured from the original left edge, so the nearest point
                // within the threshold wins.
                // Moving the left edge adds the same shift to the width, so the right edge stays
                // put.
                foreach (var px in xPts) { double d = Math.Abs(origX - px); if (d < gridThreshold && d < best) { best = d; newW += newX - px; newX = px; } }
            }
            // The right edge snaps by changing only the width, measured from the possibly already
            // snapped left edge. With newX 100, a right edge at 198 and a point at 200, newW
            // becomes 100.
            if (snapRight)
            {
                double best = double.MaxValue;
                foreach (var px in xPts) { double d = Math.Abs(right - px); if (d < gridThreshold && d < best) { best = d; newW = px - newX; } }
            }
            if (snapTop)
            {
                double best = double.MaxValue;
                double origY = newY;
                // Like the left edge, each better match adds the step to the height, so the bottom
                // stays fixed while the top moves.
                foreach (var py in yPts) { double d = Math.Abs(origY - py); if (d < gridThreshold && d < best) { best = d; newH += newY - py; newY = py; } }
            }
            if (snapBottom)
            {
                double best = double.MaxValue;
                // The bottom edge snaps by setting the height from the current top, so `newY` is
                // not changed here.
                foreach (var py in yPts) { double d = Math.Abs(bottom - py); if (d < gridThreshold && d < best) { best = d; newH = py - newY; } }
            }
            // Center-snap: if both sides are being snapped, use centered position
            if (snapLeft && snapRight)
            {
                // Re-derive centerX based on the snapped edges
                centerX = newX + newW / 2;
                // This shifts the whole box so its centre sits on a point, keeping the width. It
                // takes the first point within the threshold in list order, with the canvas points
                // first, not the nearest one. For example, with newX 100, newW 101 and a point at
                // 150, the centre 150.5 shifts by −0.5 and newX becomes 99.5.
                foreach (var px in xPts)
                    if (Math.Abs(centerX - px) < gridThreshold)
                    { double delta = px - centerX; newX += delta; break; }
            }
            if (snapTop && snapBottom)
            {
                centerY = newY + newH / 2;
                // The vertical counterpart moves `newY` and keeps the height, again stopping at
                // the first matching point.
                foreach (var py in yPts)
                    if (Math.Abs(centerY - py) < gridThreshold)
                    { double delta = py - centerY; newY += delta; break; }
            }
            return (newX, newY, newW, newH);
        }
        private async Task ToggleGrid() { _showGrid = !_showGrid; await RenderCanvas(); }
        private async Task OnGridSizeChanged(ChangeEventArgs e)
        {
            // Input that is not an integer is ignored. Parsed values are clamped to 5–500, so "2"
            // becomes 5.
            if (int.TryParse(e.Value?.ToString(), out var val)) { _gridSize = Math.Clamp(val, 5, 500); await RenderCanvas(); }
        }

        // ── Resizable divider between canvas and bottom panels ──

        private async Task OnDividerPointerDown(PointerEventArgs e)
        {
            // The starting pointer Y and panel height are stored so that each drag callback
            // computes the height from the drag start rather than adding up small steps.
            _isDividerDragging = true;
            _dividerStartY = e.ClientY;
            _dividerStartHeight = _layersHeight;
            var js = await GetJsModule();
            // Start tracking — JS listens on document for pointermove/pointerup, calls back .NET
            await js.InvokeVoidAsync("startDividerDrag", _dividerRef, DotNetObjectReference.Create(this));
        }

        /// <summary>
        /// Called from JavaScript during the drag. Moving the pointer up lowers clientY, which
        /// raises the height; the result is clamped to 60–500. With a start Y of 400, a start
        /// height of 200 and a pointer at 350, the height becomes 250. The re-render goes through
        /// `InvokeAsync` because the call does not start from a Blazor event handler.
        /// </summary>
        [JSInvokable]
        public void OnDividerDrag(double clientY)
        {
            // Move callbacks that arrive after the drag has ended are dropped.
            if (!_isDividerDragging) return;
            double delta = _dividerStartY - clientY;
            _layersHeight = Math.Clamp(_dividerStartHeight + delta, 60, 500);
            InvokeAsync(StateHasChanged);
        }

        [JSInvokable]
        public void OnDividerDragEnd()
        {
            // Clearing the flag makes any later `OnDividerDrag` call a no-op.
            _isDividerDragging = false;
            InvokeAsync(StateHasChanged);
        }

        // ── Dialogs ──

        private void OpenNewImageDialog() { _newWidth = 800; _newHeight = 600; _newImageName = ""; _newBgColor = "#ffffff"; _newBgTransparent = false; _showNewCanvasDialog = true; }
        /// <summary>
        /// Closes the new-canvas dialog and marks the document ready before JS is initialised. It
        /// then branches: banner mode builds a template, and a document with content opens a new
        /// tab. Otherwise the current document is reset to one empty layer at the new size.
        /// </summary>
        private async Task ApplyNewCanvas()
        {
            _showNewCanvasDialog = false;
            _documentReady = true;
            await EnsureJsInitialized();

            if (IsBannerMode)
            {
                await ApplyNewBannerTemplate();
                return;
            }

            // If the active tab has content, create a new tab instead of overwriting
            bool hasContent = _doc.Layers.Count > 1 || _doc.Layers.Any(l => l.Objects.Count > 0);
            if (hasContent && _tabs.Count >= 1) { await CreateNewTab(); return; }

            // Otherwise resize in-place
            _doc.CanvasWidth = Math.Clamp(_newWidth, 1, 8192);
            _doc.CanvasHeight = Math.Clamp(_newHeight, 1, 8192);
            _doc.BackgroundColor = _newBgTransparent ? "transparent" : _newBgColor;
            var activeTab = _tabs.FirstOrDefault(t => t.Id == _activeTabId);
            // The tab is renamed only when a non-blank name was typed, and the name is trimmed.
            if (activeTab != null && !string.IsNullOrWhiteSpace(_newImageName)) activeTab.Name = _newImageName.Trim();
            _newImageName = "";
            if (_jsInitialized)
            {
                var js = await GetJsModule();
                // Preset layers are torn down on the JS side first. Their Ids come from
                // `_doc.Layers`, which is cleared just below, so this order matters.
                foreach (var pl in _doc.Layers.Where(l => l.IsPreset)) { await js.InvokeVoidAsync("destroyPresetLayer", pl.Id.ToString("N")); }
            }
            _doc.Layers.Clear();
            _doc.Layers.Add(new EditorLayer { Name = "Layer 1" });
            // A fresh undo stack keeps undo from reaching objects of the discarded layers. The
            // Select tool and layer 0 become active.
            _doc.ActiveLayerIndex = 0; _selectedObject = null; _undoRedo = new UndoRedoStack(); _activeTool = EditorTool.Select;
            if (_jsInitialized)
            {
                var js = await GetJsModule();
                // The main and overlay canvases are resized with the size cast to int.
                await js.InvokeVoidAsync("resize", _canvasRef, _overlayCanvasRef, (int)_doc.CanvasWidth, (int)_doc.CanvasHeight);
                await RenderCanvas();
            }
        }

        /// <summary>
        /// Builds a banner template with one shared Background asset and one banner format per
        /// selected preset key. It then loads the first banner into the editor and resets
        /// selection, undo history and tool.
        /// </summary>
        private async Task ApplyNewBannerTemplate()
        {
            // With no presets chosen nothing is built, although the dialog has already been closed
            // by the caller.
            if (_selectedBannerPresets.Count == 0) return;

            var presets = BannerFormatPreset.GetPresets();
            _bannerTemplate = new BannerTemplate();

            // Create a background shared asset
            var bgAsset = new SharedAsset
            {
                Name = "Background",
                Layer = new EditorLayer { Name = "Background" }
            };
            _bannerTemplate.SharedAssets.Add(bgAsset);

            string bgColor = _newBgTransparent ? "transparent" : _newBgColor;

            foreach (var key in _selectedBannerPresets)
            {
                // Keys take the form name|width|height, for example "Box|300|250". A key without
                // exactly three parts, or with a non-integer size, is skipped.
                var parts = key.Split('|');
                if (parts.Length != 3) continue;
                string name = parts[0];
                if (!int.TryParse(parts[1], out int w) || !int.TryParse(parts[2], out int h)) continue;

                // The preset list is used only to find the category. A name and size pair with no
                // match becomes `BannerCategory.Custom`.
                var preset = presets.FirstOrDefault(p => p.Name == name && p.Width == w && p.Height == h);
                var format = new BannerFormat
                {
                    Name = name,
                    Width = w,
                    Height = h,
                    Category = preset?.Category ?? BannerCategory.Custom,
                    BackgroundColor = bgColor
                };

                // Each banner gets a ref to the background asset
                format.LayerRefs.Add(new BannerLayerRef
                {
                    SharedAssetId = bgAsset.Id,
                    ZOrder = 0
                });

                _bannerTemplate.Banners.Add(format);
            }

            // If every key was skipped, `Banners` stays empty and the null check below leaves
            // `_doc` unchanged.
            _bannerTemplate.ActiveBannerIndex = 0;
            // Clearing the choices lets the dialog start empty next time.
            _selectedBannerPresets.Clear();

            // Load the active banner into the editor document
            var active = _bannerTemplate.ActiveBanner;
            if (active != null) RebuildBannerDocument(active);

            _selectedObject = null;
            _undoRedo = new UndoRedoStack();
            _activeTool = EditorTool.Select;

            if (_jsInitialized)
            {
                var js = await GetJsModule();
                await js.InvokeVoidAsync("resize", _canvasRef, _overlayCanvasRef, (int)_doc.CanvasWidth, (int)_doc.CanvasHeight);
                await RenderCanvas();
            }
            StateHasChanged();
        }
        /// <summary>
        /// Row 1, column 1 is the middle-centre anchor, so a resize spreads any change evenly on
        /// both sides.
        /// </summary>
        private void OpenResizeDialog() { _resizeWidth = (int)_doc.CanvasWidth; _resizeHeight = (int)_doc.CanvasHeight; _resizeAnchorRow = 1; _resizeAnchorCol = 1; _showResizeDialog = true; }
        /// <summary>
        /// Row 0 maps to Top and 1 to Middle, and any other value maps to Bottom. Columns map
        /// likewise to Left, Center and Right, so (2, 0) gives "Bottom Left".
        /// </summary>
        private static string GetAnchorLabel(int row, int col)
        {
            string v = row == 0 ? "Top" : row == 1 ? "Middle" : "Bottom";
            string h = col == 0 ? "Left" : col == 1 ? "Center" : "Right";
            return $"{v} {h}";
        }

        /// <summary>
        /// Changes the canvas size while keeping content pinned to the chosen anchor. It does this
        /// by moving every object, and then each layer mask, by the growth the anchor assigns to
        /// the left and top.
        /// </summary>
        private async Task ApplyResize()
        {
            _showResizeDialog = false;
            int oldW = (int)_doc.CanvasWidth, oldH = (int)_doc.CanvasHeight;
            int newW = Math.Clamp(_resizeWidth, 1, 8192), newH = Math.Clamp(_resizeHeight, 1, 8192);

            // Left/top anchors give 0, right/bottom anchors give the whole change, and centre
            // anchors give half. Going from 800 to 1000 wide gives 0, 200 or 100; shrinking gives
            // negative offsets.
            double offsetX = _resizeAnchorCol == 0 ? 0 : _resizeAnchorCol == 2 ? (newW - oldW) : (newW - oldW) / 2.0;
            double offsetY = _resizeAnchorRow == 0 ? 0 : _resizeAnchorRow == 2 ? (newH - oldH) : (newH - oldH) / 2.0;
            _doc.CanvasWidth = newW; _doc.CanvasHeight = newH;

            if (Math.Abs(offsetX) > 0.001 || Math.Abs(offsetY) > 0.001)
            {
                foreach (var layer in _doc.Layers)
                    foreach (var obj in layer.Objects)
                    {
                        obj.X += offsetX; obj.Y += offsetY;
                        // Path points are rebuilt as new shifted lists, in addition to moving the
                        // object's X/Y.
                        if (obj is PathObject pt) pt.Points = pt.Points.Select(p => new PathPoint(p.X + offsetX, p.Y + offsetY)).ToList();
                    }
            }

            var js = await GetJsModule();
            await js.InvokeVoidAsync("resize", _canvasRef, _overlayCanvasRef, newW, newH);

            // Mask offsets are cast to int, which truncates toward zero. An odd growth such as
            // 800→801 with centre anchoring moves objects by 0.5 but masks by 0.
            if (Math.Abs(offsetX) > 0.001 || Math.Abs(offsetY) > 0.001)
                foreach (var layer in _doc.Layers.Where(l => l.HasMask && !string.IsNullOrEmpty(l.MaskImageId)))
                    await js.InvokeVoidAsync("shiftMask", layer.MaskImageId!, (int)offsetX, (int)offsetY, oldW, oldH, newW, newH);

            await RenderCanvas();
        }
        /// <summary>
        /// Opens the hidden file picker through JS, but only after the input's element reference
        /// exists.
        /// </summary>
        private async Task TriggerImportFile() { if (_importFileInput?.Element is { } el) { var js = await GetJsModule(); await js.InvokeVoidAsync("clickElement", _importFileInput.Element); } }

        private async Task OnStartupImportImage(InputFileChangeEventArgs e)
        {
            var file = e.File;
            if (file == null || !file.ContentType.StartsWith("image/")) return;
            await using var stream = file.OpenReadStream(maxAllowedSize: MaxImageFileSize);
            using var ms = new MemoryStream(); await stream.CopyToAsync(ms); byte[] bytes = ms.ToArray();
            _showNewCanvasDialog = false; _documentReady = true; await EnsureJsInitialized();
            // `uploadImage` returns the decoded size, and `PlaceImageAsDocument` reads its first
            // two entries as width and height.
            var js = await GetJsModule(); string imageId = Guid.NewGuid().ToString("N"); var dims = await js.InvokeAsync<int[]>("uploadImage", imageId, bytes);
            // The layer and tab name is the file name without its extension, or "Image" when the
            // name is empty.
            await PlaceImageAsDocument(imageId, dims, string.IsNullOrEmpty(file.Name) ? "Image" : System.IO.Path.GetFileNameWithoutExtension(file.Name), js);
        }

        /// <summary>Opens a picture given as a data: URL as the document, at the picture's size.</summary>
        private async Task OpenImageAsDocument(string dataUrl, string name, IJSObjectReference js)
        {
            // The picture is decoded on the JS side straight from the data URL, then placed the
            // same way as a file picked at startup.
            string imageId = Guid.NewGuid().ToString("N"); var dims = await js.InvokeAsync<int[]>("uploadImageFromBase64", imageId, dataUrl);
            await PlaceImageAsDocument(imageId, dims, name, js);
        }

        /// <summary>
        /// Sizes the canvas to the picture and puts it at 0,0 covering the whole canvas on the
        /// active layer. It adds the picture through the undo stack and renames the active layer
        /// and tab. Other layers are left as they are.
        /// </summary>
        private async Task PlaceImageAsDocument(string imageId, int[] dims, string name, IJSObjectReference js)
        {
            _doc.CanvasWidth = dims[0]; _doc.CanvasHeight = dims[1];
            await js.InvokeVoidAsync("resize", _canvasRef, _overlayCanvasRef, dims[0], dims[1]);
            var imgObj = new ImageObject { ImageId = imageId, SourceWidth = dims[0], SourceHeight = dims[1], Width = dims[0], Height = dims[1], ZOrder = 0 };
            var layer = _doc.ActiveLayer; layer.Name = name;
            var cmd = new AddObjectCommand(imgObj, layer.Id); _undoRedo.Execute(cmd, _doc);
            var tab = _tabs.FirstOrDefault(t => t.Id == _activeTabId); if (tab != null) tab.Name = layer.Name;
            await RenderCanvas(); StateHasChanged();
        }
        private async Task OnStartupLoadBptt(InputFileChangeEventArgs e)
        {
            // The file name and a fresh file Id are recorded, and `_hasFileHandle` is reset.
            _loadedFileName = e.File.Name; _loadedFileId = Guid.NewGuid().ToString("N");
            _hasFileHandle = false;
            var file = e.File; if (file == null) return;
            byte[] data;
            try { await using var stream = file.OpenReadStream(maxAllowedSize: MaxProjectFileSize); using var ms = new MemoryStream(); await stream.CopyToAsync(ms); data = ms.ToArray(); }
            catch (IOException) { return; }
            _showNewCanvasDialog = false; _documentReady = true; await EnsureJsInitialized(); await LoadBpttFromBytes(data);
        }

        private async Task OnStartupLoadBpti(InputFileChangeEventArgs e)
        {
            _loadedFileName = e.File.Name; _loadedFileId = Guid.NewGuid().ToString("N");
            _hasFileHandle = false;
            var file = e.File; if (file == null) return;
            byte[] data;
            try { await using var stream = file.OpenReadStream(maxAllowedSize: MaxProjectFileSize); using var ms = new MemoryStream(); await stream.CopyToAsync(ms); data = ms.ToArray(); }
            catch (IOException) { return; }
            // This follows the same steps as the .bptt loader but passes the bytes to
            // `LoadBptiFromBytes`.
            _showNewCanvasDialog = false; _documentReady = true; await EnsureJsInitialized(); await LoadBptiFromBytes(data);
        }

        /// <summary>
        /// Imports a picture onto a new layer (or a shared banner asset under synced editing),
        /// scaled down to fit and centred. The import is then selected.
        /// </summary>
        private async Task OnImportFile(InputFileChangeEventArgs e)
        {
            var file = e.File; if (file == null || !file.ContentType.StartsWith("image/")) return;
            await using var stream = file.OpenReadStream(maxAllowedSize: MaxImageFileSize);
            using var ms = new MemoryStream(); await stream.CopyToAsync(ms); byte[] bytes = ms.ToArray();
            var js = await GetJsModule(); string imageId = Guid.NewGuid().ToString("N"); var dims = await js.InvokeAsync<int[]>("uploadImage", imageId, bytes);
            var imgObj = new ImageObject { ImageId = imageId, SourceWidth = dims[0], SourceHeight = dims[1], Width = dims[0], Height = dims[1], ZOrder = _doc.ActiveLayer.Objects.Count };
            // Only larger pictures are scaled, by the smaller ratio, which keeps the aspect ratio.
            // A 1600×1200 picture on an 800×600 canvas gets 0.5 and becomes 800×600.
            if (imgObj.Width > _doc.CanvasWidth || imgObj.Height > _doc.CanvasHeight)
            { double sc = Math.Min(_doc.CanvasWidth / imgObj.Width, _doc.CanvasHeight / imgObj.Height); imgObj.Width *= sc; imgObj.Height *= sc; }
            imgObj.X = (_doc.CanvasWidth - imgObj.Width) / 2; imgObj.Y = (_doc.CanvasHeight - imgObj.Height) / 2;
            var imgFileName = file.Name;
            // Without a file name the layer is called "Image N", where N is the current layer
            // count plus one.
            var baseName = string.IsNullOrEmpty(imgFileName) ? $"Image {_doc.Layers.Count + 1}" : System.IO.Path.GetFileNameWithoutExtension(imgFileName);
            if (IsBannerMode && _bannerTemplate is { SyncEditing: true })
            {
                await AddObjectAsBannerSharedAsset(imgObj, baseName);
            }
            else
            {
                var newLayer = new EditorLayer { Name = baseName };
                var addLayerCmd = new AddLayerCommand(newLayer);
                var addObjCmd = new AddObjectCommand(imgObj, newLayer.Id);
                // Wrapping both steps in one composite command means a single undo removes both
                // the layer and the picture.
                var compCmd = new CompositeCommand("Import image", new List<IEditorCommand> { addLayerCmd, addObjCmd });
                _undoRedo.Execute(compCmd, _doc);
            }
            _doc.ClearSelection(); imgObj.IsSelected = true; _selectedObject = imgObj;
            await RenderCanvas(); StateHasChanged();
        }

        /// <summary>
        /// Zoom moves in steps of 0.25 up to 5.0. Zooming out stops at 0.1, so from 0.25 it lands
        /// on 0.1 and the next zoom in gives 0.35. `ZoomFit` resets zoom to 1.0 and clears the pan.
        /// </summary>
        private void ZoomIn() => _zoom = Math.Min(_zoom + 0.25, 5.0);
        private void ZoomOut() => _zoom = Math.Max(_zoom - 0.25, 0.1);
        private void ZoomFit() { _zoom = 1.0; _panX = 0; _panY = 0; }
        private void ToggleFullScreen() => _isFullScreen = !_isFullScreen;
        /// <summary>
        /// This flag records whether an image object was selected on opening. It later decides
        /// between replacing that image and adding new ones.
        /// </summary>
        private void OpenImageLibrary() { _libraryForSelectedObject = _selectedObject is ImageObject; _showImageLibrary = true; }
        private void CloseImageLibrary() => _showImageLibrary = false;
        private async Task OnEditorLibraryImageChosen(ImageLibrarySelection selection)
        {
            _showImageLibrary = false;
            // A missing JS module or an empty selection ends the call after the dialog closes.
            if (_jsModule == null || selection.SelectedItems.Count == 0) return;
            // A separate library module is imported for fetching bytes on every call and released
            // in the finally block.
            var ilModule = await JSRuntime.InvokeAsync<IJSObjectReference>("import", "./_content/QualaRix/js/evnobexImageLibrary.js");
            try
            {
                // Single-select override mode: replace selected image in place
                if (_libraryForSelectedObject && _selectedObject is ImageObject imgObj)
                {
                    var item = selection.SelectedItems[0];
                    byte[] imgBytes = await ilModule.InvokeAsync<byte[]>("fetchImageAsBytes", item.Url);
                    var newImageId = Guid.NewGuid().ToString("N");
                    int[]? dims = await _jsModule.InvokeAsync<int[]>("uploadImage", newImageId, imgBytes);
                    imgObj.ImageId = newImageId;
                    if (dims != null && dims.Length >= 2) { imgObj.SourceWidth = dims[0]; imgObj.SourceHeight = dims[1]; }
                    await RenderCanvas();
                    StateHasChanged();
                    return;
                }

                // Multi-select: add each selected image to the current layer with default offsets
                foreach (var item in selection.SelectedItems)
                {
                    byte[] imgBytes = await ilModule.InvokeAsync<byte[]>("fetchImageAsBytes", item.Url);
                    var newImageId = Guid.NewGuid().ToString("N");
                    int[]? dims = await _jsModule.InvokeAsync<int[]>("uploadImage", newImageId, imgBytes);
                    // If the decoded size is missing, 400×300 is assumed.
                    int w = dims?.Length >= 2 ? dims[0] : 400;
                    int h = dims?.Length >= 2 ? dims[1] : 300;
                    // The picture fits inside 80% of the canvas and is never scaled up. For a
                    // 2000×1000 picture on an 800×600 canvas, the scale is min(1, 0.32, 0.48) =
                    // 0.32, giving 640×320 at X 80 and Y 140.
                    double scale = Math.Min(1, Math.Min(_doc.CanvasWidth * 0.8 / w, _doc.CanvasHeight * 0.8 / h));
                    var newImg = new ImageObject { ImageId = newImageId, SourceWidth = w, SourceHeight = h, X = (_doc.CanvasWidth - w * scale) / 2, Y = (_doc.CanvasHeight - h * scale) / 2, Width = w * scale, Height = h * scale };
                    _doc.ActiveLayer.Objects.Add(newImg);
                    // The object is already added to the layer above, so the command is handed to
                    // `Push` rather than `Execute`.
                    _undoRedo.Push(new AddObjectCommand(newImg, _doc.ActiveLayer.Id));
                }
                await RenderCanvas();
                StateHasChanged();
            }
            finally
            {
                await ilModule.DisposeAsync();
            }
        }

        // ── Layers ──

        private async Task AddNewLayer()
        {
            // The default name uses the layer count plus one, so names can repeat after layers are
            // removed.
            var cmd = new AddLayerCommand(new EditorLayer { Name = $"Layer {_doc.Layers.Count + 1}" });
            _undoRedo.Execute(cmd, _doc);
            await RenderCanvas();
        }

        /// <summary>
        /// A Shift-click selects the range of layers between the active layer and the clicked one,
        /// without changing the active layer; an active layer of 2 and a click on 5 selects 2, 3, 4
        /// and 5. A Ctrl-click on a non-preset layer activates it and selects all of its objects.
        /// Any other click just activates the layer.
        /// </summary>
        private async Task OnLayerClick(int index, MouseEventArgs e)
        {
            // Moving to a different layer clears the hide-extras state.
            if (_hideExtras && index != _doc.ActiveLayerIndex) ClearHideExtrasIfNeeded(null);
            // Shift acts only when there is already a layer selection; otherwise the click falls
            // through to the Ctrl or plain branch.
            if (e.ShiftKey && _selectedLayerIndices.Count > 0)
            {
                int start = _doc.ActiveLayerIndex;
                int min = Math.Min(start, index);
                int max = Math.Max(start, index);
                _selectedLayerIndices.Clear();
                for (int i = min; i <= max; i++) _selectedLayerIndices.Add(i);
            }
            else if (e.CtrlKey && !_doc.Layers[index].IsPreset)
            {
                _doc.ActiveLayerIndex = index;
                _selectedLayerIndices.Clear();
                _selectedLayerIndices.Add(index);
                _doc.ClearSelection();
                foreach (var obj in _doc.ActiveLayer.Objects) obj.IsSelected = true;
                // With every object selected, the last one becomes `_selectedObject`, or null when
                // the layer is empty.
                _selectedObject = _doc.ActiveLayer.Objects.LastOrDefault();
            }
            else
            {
                _doc.ActiveLayerIndex = index;
                _selectedLayerIndices.Clear();
                _selectedLayerIndices.Add(index);
                // Preset layers hold no editable objects here, so any object selection is dropped.
                if (_doc.ActiveLayer.IsPreset)
                    _selectedObject = null;
            }
            await RenderCanvas();
        }

        /// <summary>
        /// Does the same as a plain click, but leaves the multi-selection alone and does not
        /// redraw.
        /// </summary>
        private void SelectLayer(int index)
        {
            _doc.ActiveLayerIndex = index;
            if (_doc.ActiveLayer.IsPreset)
                _selectedObject = null;
        }
        /// <summary>
        /// The last remaining layer cannot be removed. `MoveLayerUp` and `MoveLayerDown` swap the
        /// active layer with its higher- or lower-index neighbour, stop at the ends, and re-sync
        /// preset layers after the redraw.
        /// </summary>
        private async Task RemoveActiveLayer() { if (_doc.Layers.Count <= 1) return; var cmd = new RemoveLayerCommand(_doc.ActiveLayer.Id); _undoRedo.Execute(cmd, _doc); await RenderCanvas(); }
        private async Task MoveLayerUp() { if (_doc.ActiveLayerIndex >= _doc.Layers.Count - 1) return; var cmd = new ReorderLayerCommand(_doc.ActiveLayerIndex, _doc.ActiveLayerIndex + 1); _undoRedo.Execute(cmd, _doc); await RenderCanvas(); await ReSyncAllPresetLayers(); }
        private async Task MoveLayerDown() { if (_doc.ActiveLayerIndex <= 0) return; var cmd = new ReorderLayerCommand(_doc.ActiveLayerIndex, _doc.ActiveLayerIndex - 1); _undoRedo.Execute(cmd, _doc); await RenderCanvas(); await ReSyncAllPresetLayers(); }

        /// <summary>
        /// Preset layers are not duplicated. Other layers get a new layer with " copy" added to the
        /// name, their listed settings and adjustments, and fresh copies of their objects, added
        /// through the undo stack.
        /// </summary>
        private async Task DuplicateActiveLayer()
        {
            var original = _doc.ActiveLayer;
            if (original.IsPreset) return;
            var copy = new EditorLayer
            {
                Name = original.Name + " copy",
                Opacity = original.Opacity,
                IsVisible = original.IsVisible,
                IsLocked = original.IsLocked,
                BlendMode = original.BlendMode,
                IsMaskLinked = original.IsMaskLinked,
                MaskOffsetX = original.MaskOffsetX,
                MaskOffsetY = original.MaskOffsetY,
                AdjBrightness = original.AdjBrightness,
                AdjContrast = original.AdjContrast,
                AdjCyanRed = original.AdjCyanRed,
                AdjMagentaGreen = original.AdjMagentaGreen,
                AdjYellowBlue = original.AdjYellowBlue,
                AdjHue = original.AdjHue,
                AdjSaturation = original.AdjSaturation,
                AdjLightness = original.AdjLightness,
                AdjInvert = original.AdjInvert,
                AdjGrayscale = original.AdjGrayscale,
                AdjGrayscaleMethod = original.AdjGrayscaleMethod
            };
            foreach (var obj in original.Objects)
            {
                // Each known object type is rebuilt with its own fields. Any other type gives null
                // and is left out of the copy.
                EditorObject? clone = obj switch
                {
                    ShapeObject s => new ShapeObject { ShapeType = s.ShapeType, FillColor = s.FillColor, StrokeColor = s.StrokeColor, StrokeWidth = s.StrokeWidth, StrokeAlignment = s.StrokeAlignment, CornerRadius = s.CornerRadius, LineDash = s.LineDash, ArrowStart = s.ArrowStart, ArrowEnd = s.ArrowEnd },
                    TextObject t => new TextObject { Text = t.Text, FontFamily = t.FontFamily, FontSize = t.FontSize, FontWeight = t.FontWeight, FontStyle = t.FontStyle, Color = t.Color, TextAlign = t.TextAlign, FontUrl = t.FontUrl },
                    PathObject p => new PathObject { Points = new List<PathPoint>(p.Points), BezierNodes = p.BezierNodes?.Select(n => new BezierNode { X = n.X, Y = n.Y, Cp1X = n.Cp1X, Cp1Y = n.Cp1Y, Cp2X = n.Cp2X, Cp2Y = n.Cp2Y, IsSmooth = n.IsSmooth }).ToList(), StrokeColor = p.StrokeColor, StrokeWidth = p.StrokeWidth, IsClosed = p.IsClosed, LineCap = p.LineCap, LineJoin = p.LineJoin, Hardness = p.Hardness, FalloffCurve = p.FalloffCurve },
                    ImageObject i => new ImageObject { ImageId = i.ImageId, SourceWidth = i.SourceWidth, SourceHeight = i.SourceHeight, Crop = i.Crop, Brightness = i.Brightness, Contrast = i.Contrast, Saturation = i.Saturation, FlipH = i.FlipH, FlipV = i.FlipV },
                    _ => null
                };
                if (clone != null)
                {
                    // The shared placement, opacity, lock and z-order values are copied after the
                    // type-specific fields.
                    clone.X = obj.X; clone.Y = obj.Y; clone.Width = obj.Width; clone.Height = obj.Height; clone.Rotation = obj.Rotation;
                    clone.Opacity = obj.Opacity; clone.IsLocked = obj.IsLocked; clone.ZOrder = obj.ZOrder;
                    copy.Objects.Add(clone);
                }
            }
            var cmd = new AddLayerCommand(copy); _undoRedo.Execute(cmd, _doc);
            await RenderCanvas();
        }

        private async Task ToggleLayerVisibility(EditorLayer layer)
        {
            // Preset layers go through their own visibility toggle, which returns before the plain
            // flag flip and redraw.
            if (layer.IsPreset)
            {
                await TogglePresetLayerVisibility(layer);
                return;
            }
            layer.IsVisible = !layer.IsVisible; await RenderCanvas(); StateHasChanged();
        }

        private async Task SwitchToChannelsTab()
        {
            _layersPanelTab = "channels";
            // Thumbnails are generated each time the Channels tab opens.
            await GenerateChannelThumbnails();
        }
    }
}
