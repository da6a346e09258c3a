/*
 * Holds the editor's handlers for the properties panel, export and saving. Each property handler
 * first checks that _selectedObject is the right kind of object, then changes that object and
 * redraws through RenderCanvas with markDirty false. The font picker opens in JavaScript with a
 * DotNetObjectReference and reports back through the JSInvokable methods, which share the
 * _loadedWebFonts cache of family-to-URL entries. SVG export is built in C# from the document
 * model, while raster export reads the canvas through JavaScript after clearing selections. The
 * save paths share _loadedFileName, _loadedFileId and _hasFileHandle, so that a later Save reuses
 * what an earlier Save As chose.
 */
namespace Evnobex.Components.Tools
{
    using Evnobex.Components.Common;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Forms;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.JSInterop;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;

    public partial class EvnobexImageEditor : EvnobexResponsiveComponentBase, IAsyncDisposable
    {

        // ── DOM references ────────────────────────────────────────────────────
        // ── Selection state ───────────────────────────────────────────────────
        private string _strokeAlignment = "center";
        /// <summary>
        /// These three fields hold the toolbar's current choice. The setters below update them even
        /// when no matching shape is selected.
        /// </summary>
        private string _lineBrushType = "solid";
        private string _arrowStartStyle = "none";
        private string _arrowEndStyle = "arrow";

        // ── Banner / utility state ────────────────────────────────────────────

        // ── File-menu & file-system state ─────────────────────────────────────

        // ── Selection outline cache (browser-traced path) ─────────────────────
        // ── Font picker state ──────────────────────────────────────────


        [Parameter] public SaveBehaviour SaveBehaviour { get; set; }

        // ── Document ──────────────────────────────────────────────────────────
        private string _saveAsFileName = "";

        /// <summary>
        /// Raised when the user saves the work file while the save behaviour is set to return a callback event.
        /// The result contains either a BPTI project or a BPTT banner template.
        /// </summary>
        [Parameter] public EventCallback<ImageEditorSaveResult> OnSave { get; set; }

        /// <summary>
        /// Controls the hosting mode of the editor.
        /// Standalone: Standard behavior, handles its own native browser downloads.
        /// EmbeddedHost: Notifies the parent application via <see cref="OnHostSave"/> instead of downloading.
        /// </summary>
        [Parameter] public EditorHostMode HostMode { get; set; } = EditorHostMode.Standalone;

        /// <summary>
        /// If true, hides the "Save As..." file system functions and enforces standard Save.
        /// </summary>
        [Parameter] public bool DisableSaveAs { get; set; } = false;

        /// <summary>
        /// Raised when the user saves the document while in <see cref="EditorHostMode.EmbeddedHost"/> mode.
        /// </summary>
        [Parameter] public EventCallback<ImageEditorHostSaveResult> OnHostSave { get; set; }

        /// <summary>An embedding host's .bpti document, opened in place of the New dialog.</summary>
        [Parameter] public byte[]? PreloadBptiData { get; set; }

        /// <summary>An embedding host's picture as a data: URL, opened as a document of its size when there is no .bpti.</summary>
        [Parameter] public string? PreloadImageDataUrl { get; set; }

        /// <summary>Raised when the user picks an export format (PNG, JPEG, WebP or SVG).</summary>
        [Parameter] public EventCallback<ImageEditorExportResult> OnExport { get; set; }

        /// <summary>
        /// Optional Google Fonts API key, passed to the font picker.
        /// </summary>
        [Parameter] public string GoogleFontsApiKey { get; set; } = null;




        /// <summary>
        /// True for either of the two banner app modes. The save methods use it to choose between
        /// the .bptt template format and the .bpti project format.
        /// </summary>
        private bool IsBannerMode
        {
            get { return _doc.AppMode == AppMode.DesktopBanner || _doc.AppMode == AppMode.SocialBanner; }
        }




        /// <summary>
        /// A null value falls back to _bsSolid. The selected shape is changed and redrawn only when
        /// it is a ShapeObject.
        /// </summary>
        private async Task SetToolbarLineDash(string val)
        {
            _lineBrushType = val ?? _bsSolid;
            if (_selectedObject is ShapeObject s)
            {
                s.LineDash = _lineBrushType;
                await RenderCanvas(markDirty: false);
            }
        }

        /// <summary>
        /// A null alignment becomes "center", the same as this field's starting value.
        /// </summary>
        private async Task SetToolbarStrokeAlignment(string val)
        {
            _strokeAlignment = val ?? "center";
            if (_selectedObject is ShapeObject s)
            {
                s.StrokeAlignment = _strokeAlignment;
                await RenderCanvas(markDirty: false);
            }
        }

        /// <summary>
        /// isStart picks which end of the arrow is set, and null falls back to _asNone for the
        /// start or _asArrow for the end. The toolbar field is updated for any selection, but a
        /// shape only takes the style when its ShapeType is Arrow.
        /// </summary>
        private async Task SetToolbarArrowStyle(bool isStart, string val)
        {
            if (isStart) _arrowStartStyle = val ?? _asNone;
            else _arrowEndStyle = val ?? _asArrow;

            // Other shape types, such as Line, are left unchanged even though the toolbar field
            // was updated above.
            if (_selectedObject is ShapeObject s && s.ShapeType == ShapeType.Arrow)
            {
                if (isStart) s.ArrowStart = val ?? _asNone;
                else s.ArrowEnd = val ?? _asArrow;
                await RenderCanvas(markDirty: false);
            }
        }



        // ── Shape fill image handlers ─────────────────────────────────────────

        private async Task OnShapeFillImageImport(InputFileChangeEventArgs e)
        {
            // A fill image can only be attached to a shape, so any other selection, or none,
            // ignores the upload.
            if (!(_selectedObject is ShapeObject shape))
            {
                return;
            }

            IBrowserFile file = e.File;
            if (file == null || !file.ContentType.StartsWith("image/"))
            {
                return;
            }

            // A file larger than MaxImageFileSize makes this read throw, as Blazor's
            // OpenReadStream enforces that limit.
            Stream stream = file.OpenReadStream(MaxImageFileSize);
            await using (stream)
            using (MemoryStream ms = new MemoryStream())
            {
                // The whole file is buffered in memory because the JavaScript call below takes the
                // bytes as one array.
                await stream.CopyToAsync(ms);
                byte[] bytes = ms.ToArray();

                IJSObjectReference js = await GetJsModule();
                // A fresh GUID in "N" format (32 hex digits, no dashes) names the image on the
                // JavaScript side. The shape stores only this id, not the bytes.
                string imageId = Guid.NewGuid().ToString("N");
                // uploadImage returns the image's natural size as [width, height], which the
                // cover-fit below depends on.
                int[] dims = await js.InvokeAsync<int[]>("uploadImage", imageId, bytes);

                shape.FillImageId = imageId;
                shape.FillImageSourceWidth = dims[0];
                shape.FillImageSourceHeight = dims[1];
                double scaleX = shape.Width / dims[0];
                double scaleY = shape.Height / dims[1];
                // Taking the larger of the two ratios makes the image cover the whole shape. For
                // example, a 300x200 shape with a 100x100 image gives ratios 3 and 2, so the scale
                // is 3 and the image is drawn at 300x300.
                shape.FillImageScale = Math.Max(scaleX, scaleY);
                // Centres the scaled image, so the overflow is split equally on both sides.
                // Continuing the example, the X offset is (300-300)/2=0 and the Y offset is
                // (200-300)/2=-50.
                shape.FillImageOffsetX = (shape.Width - (dims[0] * shape.FillImageScale)) / 2.0;
                shape.FillImageOffsetY = (shape.Height - (dims[1] * shape.FillImageScale)) / 2.0;

                // The component is re-rendered first, and Task.Yield gives that render a chance to
                // run before the canvas is drawn. A final StateHasChanged then refreshes the panel
                // again.
                await InvokeAsync(StateHasChanged);
                await Task.Yield();
                await RenderCanvas(markDirty: false);
                StateHasChanged();
            }
        }

        /// <summary>
        /// This only has an effect once a fill image is attached. The slider value is parsed with
        /// the invariant culture, so "0.5" reads the same under any UI culture.
        /// </summary>
        private async Task SetShapeFillImageScale(ChangeEventArgs e)
        {
            if (_selectedObject is ShapeObject shape && !string.IsNullOrEmpty(shape.FillImageId))
            {
                if (double.TryParse(e.Value?.ToString(), System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture, out double sv))
                {
                    // The scale is floored at 0.01, so 0 or a negative value becomes 0.01 instead
                    // of collapsing or mirroring the image.
                    shape.FillImageScale = Math.Max(0.01, sv);
                    await RenderCanvas(markDirty: false);
                }
            }
        }

        /// <summary>
        /// Re-runs the cover-fit from the import handler, using the stored source size instead of a
        /// fresh upload. This discards any manual scale or offset, for example after the shape has
        /// been resized.
        /// </summary>
        private async Task FitShapeFillImage()
        {
            if (_selectedObject is ShapeObject shape && !string.IsNullOrEmpty(shape.FillImageId))
            {
                double scaleX = shape.Width / shape.FillImageSourceWidth;
                double scaleY = shape.Height / shape.FillImageSourceHeight;
                shape.FillImageScale = Math.Max(scaleX, scaleY);
                shape.FillImageOffsetX = (shape.Width - (shape.FillImageSourceWidth * shape.FillImageScale)) / 2.0;
                shape.FillImageOffsetY = (shape.Height - (shape.FillImageSourceHeight * shape.FillImageScale)) / 2.0;
                await RenderCanvas(markDirty: false);
            }
        }

        /// <summary>
        /// Clears the id and resets the offsets to 0 and the scale to 1.0. The stored source width
        /// and height are left as they are.
        /// </summary>
        private async Task RemoveShapeFillImage()
        {
            if (_selectedObject is ShapeObject shape)
            {
                shape.FillImageId = null;
                shape.FillImageOffsetX = 0;
                shape.FillImageOffsetY = 0;
                shape.FillImageScale = 1.0;
                await RenderCanvas(markDirty: false);
            }
        }

        // ── Text property handlers ────────────────────────────────────────────

        private async Task SetTextContent(ChangeEventArgs e)
        {
            // A null value becomes an empty string, so the text is never null after this handler
            // runs.
            if (_selectedObject is TextObject text)
            {
                text.Text = e.Value?.ToString() ?? "";
                await RenderCanvas(markDirty: false);
            }
        }

        /// <summary>
        /// Opening the picker needs a selected TextObject, because its current FontFamily is passed
        /// so the picker can show it.
        /// </summary>
        private async Task OpenFontPicker()
        {
            if (!(_selectedObject is TextObject text))
            {
                return;
            }
            IJSObjectReference js = await GetJsModule();

            // getElementScreenRect returns [x, y, width, height]
            double[] rect = await js.InvokeAsync<double[]>("getElementScreenRect", _fontPickerAnchor);
            // Converts the [x, y, width, height] rect into edges. For example, [100, 50, 120, 30]
            // gives left 100, top 50, right 220 and bottom 80.
            var anchorRect = new { left = rect[0], top = rect[1], bottom = rect[1] + rect[3], right = rect[0] + rect[2] };

            // The previous reference is disposed before a new one is created, so only one .NET
            // reference from the picker stays live at a time.
            _fontPickerDotNetRef?.Dispose();
            _fontPickerDotNetRef = DotNetObjectReference.Create(this);

            await js.InvokeVoidAsync("showFontPicker",
                anchorRect,
                text.FontFamily,
                _fontPickerDotNetRef,
                GoogleFontsApiKey,
                _containerRef);
        }

        private async Task OnFontTriggerKeyDown(KeyboardEventArgs e)
        {
            // Arrow keys, Enter and Space all open the picker from the trigger element. Other keys
            // are ignored.
            if (e.Key == "ArrowDown" || e.Key == "ArrowUp" || e.Key == "Enter" || e.Key == " ")
            {
                await OpenFontPicker();
            }
        }

        /// <summary>
        /// Called from JS when the user highlights a font (keyboard arrow or mouse hover).
        /// Applies the font live without closing the picker.
        /// </summary>
        [JSInvokable]
        public async Task OnFontPickerPreview(string family, bool isGeneric)
        {
            // If the selection is no longer text, for example because it changed while the picker
            // was open, the callback does nothing.
            if (!(_selectedObject is TextObject text))
            {
                return;
            }

            text.FontFamily = family;

            // Generic families need no download, so their URL is cleared.
            if (isGeneric)
            {
                text.FontUrl = null;
            }
            else
            {
                // Fonts already in the cache reuse the stored URL. Only unseen families go to
                // JavaScript to be loaded.
                if (_loadedWebFonts.TryGetValue(family, out string url))
                {
                    text.FontUrl = url;
                }
                else
                {
                    IJSObjectReference js = await GetJsModule();
                    // The load asks for weight 700 only when FontWeight is exactly "bold". Every
                    // other value, such as "normal" or "600", requests 400.
                    FontLoadResult result = await js.InvokeAsync<FontLoadResult>("loadGoogleFont", family, text.FontWeight == "bold" ? "700" : "400");
                    // A failed load or an empty URL leaves FontUrl as it was before this preview,
                    // and nothing is cached.
                    if (result.Success && !string.IsNullOrEmpty(result.Url))
                    {
                        _loadedWebFonts[family] = result.Url;
                        text.FontUrl = result.Url;
                    }
                }
            }

            await RenderCanvas(markDirty: false);
            StateHasChanged();
        }

        /// <summary>
        /// Called from JS when the user commits the font pick (Enter key or mouse click).
        /// </summary>
        [JSInvokable]
        public async Task OnFontPickerSelect(string family, bool isGeneric)
        {
            // Unlike preview, select always sets FontUrl from the cache after a load attempt, so a
            // failed load leaves FontUrl null.
            if (!(_selectedObject is TextObject text))
            {
                return;
            }

            text.FontFamily = family;

            if (isGeneric)
            {
                text.FontUrl = null;
            }
            else
            {
                // A family already in the cache is not loaded again. The load request is the same
                // as in preview.
                if (!_loadedWebFonts.ContainsKey(family))
                {
                    IJSObjectReference js = await GetJsModule();
                    FontLoadResult result = await js.InvokeAsync<FontLoadResult>("loadGoogleFont", family, text.FontWeight == "bold" ? "700" : "400");
                    if (result.Success && !string.IsNullOrEmpty(result.Url))
                    {
                        _loadedWebFonts[family] = result.Url;
                    }
                }
                // A cache miss here means the load failed, so the text falls back to no font URL.
                text.FontUrl = _loadedWebFonts.TryGetValue(family, out string token) ? token : null;
            }

            await RenderCanvas(markDirty: false);
            StateHasChanged();
        }

        /// <summary>
        /// Called from JS when the user manually selects a local font file.
        /// </summary>
        [JSInvokable]
        public async Task OnFontPickerManualLoad(string name, string url)
        {
            // The name is cached even when no text is selected, so picking the same name later
            // reuses this URL.
            _loadedWebFonts[name] = url;

            if (_selectedObject is TextObject text)
            {
                text.FontFamily = name;
                text.FontUrl = url;
                await RenderCanvas(markDirty: false);
            }
            // Called outside the if, so the panel refreshes even when only the cache changed.
            StateHasChanged();
        }

        private async Task SetTextSize(ChangeEventArgs e)
        {
            // Parsing uses the current culture here, unlike the fill-scale slider. Input that
            // fails to parse is ignored.
            if (_selectedObject is TextObject text && double.TryParse(e.Value?.ToString(), out double val))
            {
                // The size is floored at 8, so an entry of 4 becomes 8.
                text.FontSize = Math.Max(8, val);
                await RenderCanvas(markDirty: false);
            }
        }

        private async Task SetTextColor(ChangeEventArgs e)
        {
            if (_selectedObject is TextObject text)
            {
                // A null value falls back to "#000".
                text.Color = e.Value?.ToString() ?? "#000";
                await RenderCanvas(markDirty: false);
            }
        }

        private async Task SetTextWeight(ChangeEventArgs e)
        {
            if (_selectedObject is TextObject text)
            {
                // Stored as given. Only the exact value "bold" maps to weight 700 when a web font
                // is loaded.
                text.FontWeight = e.Value?.ToString() ?? "normal";
                await RenderCanvas(markDirty: false);
            }
        }

        // ── Path property handlers ────────────────────────────────────────────

        private async Task SetPathStroke(ChangeEventArgs e)
        {
            if (_selectedObject is PathObject path)
            {
                // A null value falls back to "#000".
                path.StrokeColor = e.Value?.ToString() ?? "#000";
                await RenderCanvas(markDirty: false);
            }
        }

        private async Task SetPathStrokeWidth(ChangeEventArgs e)
        {
            // The parsed width is stored without clamping. Input that fails to parse is ignored.
            if (_selectedObject is PathObject path && double.TryParse(e.Value?.ToString(), out double val))
            {
                path.StrokeWidth = val;
                await RenderCanvas(markDirty: false);
            }
        }

        // ── Image property handlers ───────────────────────────────────────────

        private async Task SetImageBrightness(ChangeEventArgs e)
        {
            // Brightness, contrast and saturation are each stored as parsed with no range check,
            // and input that fails to parse is ignored.
            if (_selectedObject is ImageObject img && double.TryParse(e.Value?.ToString(), out double val))
            {
                img.Brightness = val;
                await RenderCanvas(markDirty: false);
            }
        }

        private async Task SetImageContrast(ChangeEventArgs e)
        {
            if (_selectedObject is ImageObject img && double.TryParse(e.Value?.ToString(), out double val))
            {
                img.Contrast = val;
                await RenderCanvas(markDirty: false);
            }
        }

        private async Task SetImageSaturation(ChangeEventArgs e)
        {
            if (_selectedObject is ImageObject img && double.TryParse(e.Value?.ToString(), out double val))
            {
                img.Saturation = val;
                await RenderCanvas(markDirty: false);
            }
        }

        private async Task FlipImage(bool horizontal)
        {
            if (_selectedObject is ImageObject img)
            {
                // Each call toggles one axis, so two horizontal flips restore the original.
                if (horizontal) img.FlipH = !img.FlipH;
                else img.FlipV = !img.FlipV;
                await RenderCanvas(markDirty: false);
            }
        }

        // ── Export ────────────────────────────────────────────────────────────

        private async Task ExportAs(ExportFormat format)
        {
            // Both menus are closed first, whichever format is chosen.
            _showExportMenu = false;
            _showFileMenu = false;

            // SVG is built from the document model, not from the canvas, so it skips the selection
            // clearing that raster export needs.
            if (format == ExportFormat.Svg)
            {
                byte[] svgBytes = ExportSvg();
                ImageEditorExportResult result = new ImageEditorExportResult(
                    svgBytes, "image/svg+xml", format, (int)_doc.CanvasWidth, (int)_doc.CanvasHeight, "export.svg");
                // OnExport is raised before the download, and the download happens whether or not
                // the host handles the event.
                await OnExport.InvokeAsync(result);
                IJSObjectReference js = await GetJsModule();
                await js.InvokeVoidAsync("downloadBlob", svgBytes, result.FileName, result.MimeType);
                return;
            }

            // Raster (PNG / JPEG / WebP) – use JS export
            string formatStr = format switch
            {
                ExportFormat.Jpeg => "jpeg",
                ExportFormat.WebP => "webp",
                _ => "png",
            };

            // The selection must be cleared before exportCanvas reads the canvas, or handles and
            // marching ants would appear in the image.
            await ClearSelectionsForRasterExport();

            IJSObjectReference js2 = await GetJsModule();
            // The format maps to "jpeg", "webp" or "png" (the default for any other format). 0.92
            // is the quality passed to JavaScript.
            byte[] data = await js2.InvokeAsync<byte[]>("exportCanvas", _canvasRef, formatStr, 0.92);
            // The MIME type and file extension use the same mapping as formatStr, so all three
            // agree.
            string mimeType = format switch { ExportFormat.Jpeg => "image/jpeg", ExportFormat.WebP => "image/webp", _ => "image/png" };
            string ext = format switch { ExportFormat.Jpeg => "jpg", ExportFormat.WebP => "webp", _ => "png" };
            ImageEditorExportResult exportResult = new ImageEditorExportResult(
                data, mimeType, format, (int)_doc.CanvasWidth, (int)_doc.CanvasHeight, "export." + ext);
            await OnExport.InvokeAsync(exportResult);
            await js2.InvokeVoidAsync("downloadBlob", data, exportResult.FileName, mimeType);
        }

        /// <summary>
        /// Batch-exports every banner in the active template as a PNG and
        /// bundles them into a single ZIP file named "banners.zip".
        /// File names follow the pattern <c>{name}_{width}x{height}.png</c>.
        /// </summary>
        private async Task DownloadAllBannersAsZip()
        {
            // Does nothing when there is no template or the JavaScript module has not been
            // initialised.
            if (_bannerTemplate == null || !_jsInitialized)
            {
                return;
            }

            IJSObjectReference js = await GetJsModule();

            // leaveOpen true keeps the MemoryStream usable after the ZipArchive is disposed. The
            // archive must be disposed before ToArray, because disposal is what writes the ZIP's
            // central directory.
            using (MemoryStream ms = new MemoryStream())
            {
                using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, leaveOpen: true))
                {
                    // Each banner gets its own document from the template. Its layers are sent as
                    // plain objects holding visibility, opacity, the lowercased blend mode name,
                    // and objects serialized in ZOrder order.
                    foreach (BannerFormat banner in _bannerTemplate.Banners)
                    {
                        // Serialise each banner as if it were the active document
                        var layerData = _bannerTemplate.BuildDocumentForBanner(banner).Layers
                            .Select(l => new
                            {
                                vis = l.IsVisible,
                                op = l.Opacity,
                                blend = l.BlendMode.ToString().ToLowerInvariant(),
                                objects = l.Objects.OrderBy(o => o.ZOrder).Select(o => SerializeObject(o)).ToArray()
                            })
                            .ToArray();

                        // Renders the banner off-screen at its own size and background, using the
                        // editor canvas element as the reference.
                        byte[] png = await js.InvokeAsync<byte[]>(
                            "exportBannerAsPng", _canvasRef, layerData, banner.Width, banner.Height, banner.BackgroundColor);

                        // Characters invalid in file names become underscores, so a banner named
                        // "Hero/Top" at 728x90 becomes "Hero_Top_728x90.png".
                        string safeName = string.Join("_", banner.Name.Split(Path.GetInvalidFileNameChars()));
                        string entryName = $"{safeName}_{banner.Width}x{banner.Height}.png";

                        // Fastest compression is used because PNG data is already compressed.
                        ZipArchiveEntry entry = zip.CreateEntry(entryName, CompressionLevel.Fastest);
                        using (Stream entryStream = entry.Open())
                        {
                            await entryStream.WriteAsync(png);
                        }
                    }
                }

                byte[] zipBytes = ms.ToArray();
                await js.InvokeVoidAsync("downloadBlob", zipBytes, "banners.zip", "application/zip");
            }
        }

        // ── Serialisation – SVG export ─────────────────────────────────────────

        private byte[] ExportSvg()
        {
            StringBuilder sb = new StringBuilder();
            // Canvas size is truncated to an integer, so a width of 1280.7 becomes 1280.
            // Attributes use single quotes throughout.
            sb.AppendLine($"<svg xmlns='http://www.w3.org/2000/svg' width='{(int)_doc.CanvasWidth}' height='{(int)_doc.CanvasHeight}'>");
            // A full-size rectangle paints the document background beneath all layers.
            sb.AppendLine($"  <rect width='100%' height='100%' fill='{_doc.BackgroundColor}'/>");

            // Hidden layers are left out entirely. Each visible layer becomes a group that carries
            // its opacity.
            foreach (EditorLayer layer in _doc.Layers.Where(l => l.IsVisible))
            {
                sb.AppendLine($"  <g opacity='{layer.Opacity.ToString(CultureInfo.InvariantCulture)}'>");
                foreach (EditorObject obj in layer.Objects.OrderBy(o => o.ZOrder))
                {
                    // Rotation is about the object's centre. For an object with X 10 and Width 40,
                    // the centre X is 30. No transform is written when rotation is 0.
                    string xform = obj.Rotation == 0 ? "" :
                        $" transform='rotate({obj.Rotation.ToString(CultureInfo.InvariantCulture)} " +
                        $"{(obj.X + obj.Width / 2).ToString(CultureInfo.InvariantCulture)} " +
                        $"{(obj.Y + obj.Height / 2).ToString(CultureInfo.InvariantCulture)})'";
                    // Opacity is written only when it is below 1.0, so fully opaque objects get no
                    // attribute.
                    string oAttr = obj.Opacity < 1.0 ? " opacity='" + obj.Opacity.ToString(CultureInfo.InvariantCulture) + "'" : "";

                    // Objects matching no case below, including image objects, other shape types
                    // and paths with fewer than two points, write nothing.
                    switch (obj)
                    {
                        case ShapeObject s when s.ShapeType == ShapeType.Rectangle:
                            sb.AppendLine($"    <rect x='{S(s.X)}' y='{S(s.Y)}' width='{S(s.Width)}' height='{S(s.Height)}' rx='{S(s.CornerRadius)}' fill='{s.FillColor ?? _asNone}' stroke='{s.StrokeColor}' stroke-width='{S(s.StrokeWidth)}'{xform}{oAttr}/>");
                            break;
                        case ShapeObject s when s.ShapeType == ShapeType.Ellipse:
                            // Converts the bounding box to centre and radii. X 10 with Width 40
                            // gives cx 30 and rx 20.
                            sb.AppendLine($"    <ellipse cx='{S(s.X + s.Width / 2)}' cy='{S(s.Y + s.Height / 2)}' rx='{S(s.Width / 2)}' ry='{S(s.Height / 2)}' fill='{s.FillColor ?? _asNone}' stroke='{s.StrokeColor}' stroke-width='{S(s.StrokeWidth)}'{xform}{oAttr}/>");
                            break;
                        case ShapeObject s when s.ShapeType == ShapeType.Line || s.ShapeType == ShapeType.Arrow:
                            // Runs from the box's top-left corner to its bottom-right corner.
                            // Arrows use the same line, since ArrowStart and ArrowEnd are not read
                            // here.
                            sb.AppendLine($"    <line x1='{S(s.X)}' y1='{S(s.Y)}' x2='{S(s.X + s.Width)}' y2='{S(s.Y + s.Height)}' stroke='{s.StrokeColor}' stroke-width='{S(s.StrokeWidth)}'{xform}{oAttr}/>");
                            break;
                        case TextObject t:
                            // SVG places text by its baseline, so y is moved down by one font
                            // size; for example, Y 20 with size 16 gives y 36.
                            // SecurityElement.Escape encodes characters such as < and & in the
                            // text.
                            sb.AppendLine($"    <text x='{S(t.X)}' y='{S(t.Y + t.FontSize)}' font-family='{t.FontFamily}' font-size='{S(t.FontSize)}' font-weight='{t.FontWeight}' fill='{t.Color}'{xform}{oAttr}>{System.Security.SecurityElement.Escape(t.Text)}</text>");
                            break;
                        case PathObject p when p.Points.Count >= 2:
                            // Points are joined as one move followed by line segments. For
                            // example, (0,0), (10,5) and (20,0) on a closed path give "M0,0 L10,5
                            // L20,0 Z".
                            string d2 = "M" + S(p.Points[0].X) + "," + S(p.Points[0].Y);
                            for (int i = 1; i < p.Points.Count; i++)
                                d2 += " L" + S(p.Points[i].X) + "," + S(p.Points[i].Y);
                            if (p.IsClosed) d2 += " Z";
                            sb.AppendLine($"    <path d='{d2}' fill='none' stroke='{p.StrokeColor}' stroke-width='{S(p.StrokeWidth)}' stroke-linecap='{p.LineCap}' stroke-linejoin='{p.LineJoin}'{xform}{oAttr}/>");
                            break;
                    }
                }
                sb.AppendLine("  </g>");
            }
            sb.AppendLine("</svg>");
            // The markup is returned as UTF-8 bytes, ready for the export event and the download.
            return Encoding.UTF8.GetBytes(sb.ToString());
        }

        /// <summary>
        /// Formats numbers with the invariant culture, so 1.5 is written as "1.5" and not "1,5"
        /// under cultures that use a decimal comma.
        /// </summary>
        private static string S(double v) => v.ToString(CultureInfo.InvariantCulture);


        /// <summary>
        /// Clears any object selection and selection outline (stopping the marching ants)
        /// and re-renders the canvas, so that selection markers don't appear in raster exports.
        /// </summary>
        private async Task ClearSelectionsForRasterExport()
        {
            // Either an object selection or a selection polygon triggers clearing. When there is
            // neither, the method returns without redrawing.
            bool hadObjSel = _doc.AllSelectedObjects().Any();
            bool hadPolySel = _activeSelectionPolygon != null;
            if (!hadObjSel && !hadPolySel)
            {
                return;
            }
            _doc.ClearSelection();
            _selectedObject = null;
            _activeSelectionPolygon = null;
            IJSObjectReference js = await GetJsModule();
            // The marching-ants animation runs in JavaScript, so clearing the C# polygon alone
            // would not stop it.
            await js.InvokeVoidAsync("stopMarchingAnts");
            await RenderCanvas(markDirty: false);
        }

        /// <summary>
        /// "Save" – for standalone/browser hosts, writes back to the currently opened file handle or immediately downloads a new
        /// work file with the original filename. For embedded host modes, sends the binary payload back via OnHostSave.
        /// </summary>
        private async Task HandleSave()
        {
            // Choose the extension and build the work file based on mode
            string ext = IsBannerMode ? ".bptt" : ".bpti";
            // The template format is used only when banner mode has a loaded template. Otherwise a
            // .bpti project is built.
            byte[] bytes = IsBannerMode && _bannerTemplate != null
                ? await BuildBpttBytes()
                : await BuildBptiBytes();
            string mime = "application/octet-stream";

            // ── Embedded Host Intercept ───────────────────────────────────────
            if (HostMode == EditorHostMode.EmbeddedHost && OnHostSave.HasDelegate)
            {
                // Clear selection arcs before taking snapshot
                await ClearSelectionsForRasterExport();
                // The host gets the work file and a full-quality PNG snapshot together. The
                // snapshot is taken after selections are cleared.
                IJSObjectReference js = await GetJsModule();
                byte[] pngData = await js.InvokeAsync<byte[]>("exportCanvas", _canvasRef, "png", 1.0);

                // When no file id is loaded, a fresh one is made for this call only, and
                // _loadedFileId stays null.
                await OnHostSave.InvokeAsync(new ImageEditorHostSaveResult(
                    workFileData: bytes,
                    pngSnapshotData: pngData,
                    pngMimeType: "image/png",
                    width: (int)_doc.CanvasWidth,
                    height: (int)_doc.CanvasHeight,
                    fileName: _loadedFileName,
                    fileId: _loadedFileId ?? Guid.NewGuid().ToString("N")
                ));
                // Returns here, so the callback and download paths below never run for an embedded
                // host that has a handler. Without a handler, the save falls through to them.
                return;
            }
            // ── Standard Logic ────────────────────────────────────────────────

            if (SaveBehaviour == SaveBehaviour.ReturnAsCallbackEvent)
            {
                // IsNew is false here, in contrast to Save As completion, which reports a new
                // file.
                await OnSave.InvokeAsync(new ImageEditorSaveResult
                {
                    Data = bytes,
                    FileName = _loadedFileName ?? (IsBannerMode ? "template.bptt" : "project.bpti"),
                    FileId = _loadedFileId ?? Guid.NewGuid().ToString("N"),
                    IsNew = false,
                    FileExtension = ext
                });
            }
            else
            {
                IJSObjectReference js = await GetJsModule();
                // A file handle from an earlier picker save is tried first, so the save needs no
                // dialog.
                if (_hasFileHandle)
                {
                    bool saved = await js.InvokeAsync<bool>("saveToFileHandle", bytes);
                    if (!saved)
                    {
                        // Handle lost (e.g. page reload) – fall back to download
                        _hasFileHandle = false;
                    }
                    else
                    {
                        // Returns before the download below, so a successful handle write produces
                        // no second copy.
                        return; // Silent save succeeded
                    }
                }
                // Reached when there is no handle or the handle write failed. Because the flag was
                // cleared above, later saves also download.
                string dlName = _loadedFileName ?? (IsBannerMode ? "template.bptt" : "project.bpti");
                await js.InvokeVoidAsync("downloadBlob", bytes, dlName, mime);
            }
        }

        /// <summary>
        /// "Save as…" – uses the File System Access API on supported browsers to show a native
        /// save-file dialog (enables silent re-saves afterwards).
        /// Falls back to a Blazor name-entry dialog on other browsers.
        /// </summary>
        private async Task HandleSaveAs()
        {
            // When Save As is disabled, the call becomes a plain Save.
            if (DisableSaveAs)
            {
                await HandleSave();
                return;
            }

            string ext = IsBannerMode ? ".bptt" : ".bpti";
            string mime = "application/octet-stream";
            // The current file's stem, such as "photo" from "photo.bpti", is suggested. Otherwise
            // "template" or "project" is used.
            string defaultStem = _loadedFileName != null
                ? Path.GetFileNameWithoutExtension(_loadedFileName)
                : (IsBannerMode ? "template" : "project");

            // In callback mode the native picker is never used. The user always names the file in
            // the Blazor dialog.
            if (SaveBehaviour == SaveBehaviour.ReturnAsCallbackEvent)
            {
                _saveAsFileName = defaultStem;
                _showSaveAsDialog = true;
                StateHasChanged();
                return;
            }

            IJSObjectReference js = await GetJsModule();

            if (_hasFileSystemAccess)
            {
                byte[] bytes = IsBannerMode && _bannerTemplate != null
                    ? await BuildBpttBytes()
                    : await BuildBptiBytes();

                string suggestedName = defaultStem + ext;
                string desc = IsBannerMode ? "Banner Template" : "Image Project";

                // The picker receives the bytes together with the name, description, extension and
                // MIME type. It returns the chosen name, or null when cancelled.
                string chosenName = await js.InvokeAsync<string>(
                    "saveAsWithPicker", bytes, suggestedName, desc, ext, mime);

                if (chosenName != null)
                {
                    // File System Access API succeeded – remember the handle for future silent saves
                    _loadedFileName = chosenName;
                    // An existing file id is kept, so the host sees the same id across renames.
                    if (_loadedFileId == null) _loadedFileId = Guid.NewGuid().ToString("N");
                    _hasFileHandle = true;
                    StateHasChanged();
                }
                // If null the user cancelled – do nothing
            }
            else
            {
                // Fallback: show Blazor name-entry dialog then plain-link download
                _saveAsFileName = defaultStem;
                _showSaveAsDialog = true;
                StateHasChanged();
            }
        }

        private async Task CompleteSaveAsDownload()
        {
            _showSaveAsDialog = false;
            string ext = IsBannerMode ? ".bptt" : ".bpti";
            // The name is trimmed, and invalid file-name characters become underscores. For
            // example, "a/b" becomes "a_b" and blank input becomes "untitled", before the
            // extension is added.
            string raw = _saveAsFileName.Trim();
            string safeName = string.Join("_", raw.Split(Path.GetInvalidFileNameChars()));
            string fileName = (string.IsNullOrWhiteSpace(safeName) ? "untitled" : safeName) + ext;

            byte[] bytes = IsBannerMode && _bannerTemplate != null
                ? await BuildBpttBytes()
                : await BuildBptiBytes();

            if (SaveBehaviour == SaveBehaviour.ReturnAsCallbackEvent)
            {
                _loadedFileName = fileName;
                // Callback mode always makes a new id and reports IsNew true, since Save As
                // creates a separate file.
                _loadedFileId = Guid.NewGuid().ToString("N");
                await OnSave.InvokeAsync(new ImageEditorSaveResult
                {
                    Data = bytes,
                    FileName = fileName,
                    FileId = _loadedFileId,
                    IsNew = true,
                    FileExtension = ext
                });
            }
            else
            {
                _loadedFileName = fileName;
                // In download mode an existing id is kept. No file handle is set, so the next Save
                // downloads again.
                if (_loadedFileId == null) _loadedFileId = Guid.NewGuid().ToString("N");
                IJSObjectReference js = await GetJsModule();
                await js.InvokeVoidAsync("downloadBlob", bytes, fileName, "application/octet-stream");
            }
            StateHasChanged();
        }
    }
}
