/*
 * Extends the image editor component with object and layer copying, banner shared-layer linking,
 * banner format preset lists, selection-polygon editing, clipboard copy and paste, content-aware
 * fill, and the handling of AI chat context and results. Almost every edit is wrapped in a command
 * and passed to _undoRedo.Execute against _doc, then followed by RenderCanvas and, where the UI
 * must refresh, StateHasChanged. Pixel work (region copy, fill, canvas export, image upload) runs
 * in the JavaScript module from GetJsModule, and C# keeps only image ids and sizes. Clipboard
 * fields, the active selection polygon and the AI mode fields are component state shared between
 * these methods and the markup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Evnobex.Ai.Abstractions;
using Evnobex.Components.Common;
using Evnobex.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;

namespace Evnobex.Components.Tools
{
    public partial class EvnobexImageEditor : EvnobexResponsiveComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// Builds a new object of the same concrete type by copying its type-specific properties,
        /// then the properties common to every EditorObject. Points and Options are copied with
        /// ToList, so the clone gets its own list and editing its points or options leaves the
        /// source unchanged. Id and IsSelected are not assigned here. A subtype not handled in the
        /// switch throws InvalidOperationException.
        /// </summary>
        private EditorObject CloneObject(EditorObject source)
        {
            EditorObject clone = source switch
            {
                ImageObject src => new ImageObject
                {
                    ImageId = src.ImageId, SourceWidth = src.SourceWidth, SourceHeight = src.SourceHeight,
                    Crop = src.Crop, Brightness = src.Brightness, Contrast = src.Contrast, Saturation = src.Saturation,
                    FlipH = src.FlipH, FlipV = src.FlipV,
                },
                ShapeObject src => new ShapeObject
                {
                    ShapeType = src.ShapeType, FillColor = src.FillColor, StrokeColor = src.StrokeColor,
                    StrokeWidth = src.StrokeWidth, StrokeAlignment = src.StrokeAlignment, CornerRadius = src.CornerRadius,
                    LineDash = src.LineDash, ArrowStart = src.ArrowStart, ArrowEnd = src.ArrowEnd,
                    FillImageId = src.FillImageId, FillImageOffsetX = src.FillImageOffsetX, FillImageOffsetY = src.FillImageOffsetY,
                    FillImageScale = src.FillImageScale, FillImageSourceWidth = src.FillImageSourceWidth, FillImageSourceHeight = src.FillImageSourceHeight,
                },
                TextObject src => new TextObject
                {
                    Text = src.Text, FontFamily = src.FontFamily, FontSize = src.FontSize, FontWeight = src.FontWeight,
                    FontStyle = src.FontStyle, Color = src.Color, TextAlign = src.TextAlign, FontUrl = src.FontUrl,
                    AttachedPathId = src.AttachedPathId, PathTextOffset = src.PathTextOffset, PathTextReverse = src.PathTextReverse,
                },
                PathObject src => new PathObject
                {
                    Points = src.Points.ToList(), StrokeColor = src.StrokeColor, StrokeWidth = src.StrokeWidth,
                    IsClosed = src.IsClosed, LineCap = src.LineCap, LineJoin = src.LineJoin,
                    Hardness = src.Hardness, FalloffCurve = src.FalloffCurve,
                },
                WebComponentObject src => new WebComponentObject
                {
                    ComponentType = src.ComponentType, Label = src.Label, Placeholder = src.Placeholder,
                    Value = src.Value, BackgroundColor = src.BackgroundColor, BorderColor = src.BorderColor,
                    TextColor = src.TextColor, AccentColor = src.AccentColor, BorderWidth = src.BorderWidth,
                    BorderRadius = src.BorderRadius, BorderStyle = src.BorderStyle, FontSize = src.FontSize,
                    Progress = src.Progress, IsChecked = src.IsChecked,
                    Options = src.Options.ToList(), SelectedIndex = src.SelectedIndex,
                },
                _ => throw new InvalidOperationException($"Unknown EditorObject type: {source.GetType().Name}")
            };
            // Common geometry and state are copied after the switch, so each case only has to list
            // its own properties.
            clone.X = source.X;
            clone.Y = source.Y;
            clone.Width = source.Width;
            clone.Height = source.Height;
            clone.Rotation = source.Rotation;
            clone.Opacity = source.Opacity;
            clone.IsLocked = source.IsLocked;
            clone.ZOrder = source.ZOrder;
            return clone;
        }

        private void SyncSharedAssetChange(EditorLayer editedLayer)
        {
            if (_bannerTemplate == null || !_bannerTemplate.SyncEditing) return;
            var linked = _bannerTemplate.SharedAssets.FirstOrDefault(a => a.Layer.Id == editedLayer.Id);
        }

        private async Task AddObjectAsBannerSharedAsset(EditorObject obj, string name)
        {
            // Does nothing when no banner template is loaded. Otherwise the object becomes the
            // only content of a new layer, and that layer is wrapped in a named shared asset.
            if (_bannerTemplate == null) return;
            var layer = new EditorLayer { Name = name };
            obj.ZOrder = 0;
            layer.Objects.Add(obj);
            var asset = new SharedAsset { Name = name, Layer = layer };
            // RebuildBannerDocument is passed to the command as a callback, so the banner document
            // is rebuilt both when the command runs and when it is undone or redone.
            var cmd = new BannerAddSharedAssetCommand(_bannerTemplate, asset, "Add " + name, RebuildBannerDocument);
            _undoRedo.Execute(cmd, _doc);
        }

        private void DetachLayerFromShared(int layerIndex)
        {
            if (_bannerTemplate == null) return;
            var banner = _bannerTemplate.ActiveBanner;
            // Out-of-range indexes and a missing active banner return quietly without any change.
            if (banner == null || layerIndex < 0 || layerIndex >= banner.LayerRefs.Count) return;
            var refEntry = banner.LayerRefs[layerIndex];
            // Detaching twice would replace the local copy and lose its edits, so an already
            // detached entry is left alone.
            if (refEntry.IsDetached) return;
            var shared = _bannerTemplate.SharedAssets.FirstOrDefault(a => a.Id == refEntry.SharedAssetId);
            if (shared == null) return;
            refEntry.IsDetached = true;
            // The banner now gets its own deep copy of the shared layer, so later edits to this
            // banner stop reaching the shared asset and the other banners.
            refEntry.DetachedLayer = CloneLayer(shared.Layer);
            StateHasChanged();
        }

        private void ReattachLayerToShared(int layerIndex)
        {
            if (_bannerTemplate == null) return;
            var banner = _bannerTemplate.ActiveBanner;
            if (banner == null || layerIndex < 0 || layerIndex >= banner.LayerRefs.Count) return;
            var refEntry = banner.LayerRefs[layerIndex];
            // Reattaching clears DetachedLayer, which discards any local edits so the banner shows
            // the shared layer again. Entries that are not detached are left unchanged.
            if (!refEntry.IsDetached) return;
            refEntry.IsDetached = false;
            refEntry.DetachedLayer = null;
            StateHasChanged();
        }

        private async Task AddSharedAsset(string name = "New Layer")
        {
            // Unlike AddObjectAsBannerSharedAsset, this adds the asset and the reference directly,
            // without an undo command.
            if (_bannerTemplate == null) return;
            var asset = new SharedAsset { Name = name, Layer = new EditorLayer { Name = name } };
            _bannerTemplate.SharedAssets.Add(asset);
            // Add a reference entry to the current banner
            var banner = _bannerTemplate.ActiveBanner;
            if (banner != null)
            {
                banner.LayerRefs.Add(new BannerLayerRef
                {
                    SharedAssetId = asset.Id,
                    ZOrder = banner.LayerRefs.Count,
                });
                // The document is rebuilt first, because the resize that follows reads
                // _doc.CanvasWidth and CanvasHeight. JavaScript calls are skipped until the JS
                // side is initialized.
                RebuildBannerDocument(banner);
                if (_jsInitialized)
                {
                    await (await GetJsModule()).InvokeVoidAsync("resize",
                        _canvasRef, _overlayCanvasRef, (int)_doc.CanvasWidth, (int)_doc.CanvasHeight);
                    await RenderCanvas();
                }
            }
            StateHasChanged();
        }

        private List<BannerFormatPreset> GetFilteredPresets()
        {
            var presets = GetAllBannerPresets();
            // The category filter holds an enum name or "All". Enum.Parse throws if the string is
            // neither.
            if (_bannerCategoryFilter != "All")
            {
                var cat = Enum.Parse<BannerCategory>(_bannerCategoryFilter);
                presets = presets.Where(p => p.Category == cat).ToList();
            }
            if (!string.IsNullOrWhiteSpace(_bannerPresetSearch))
            {
                // The search is trimmed and matched as a case-insensitive substring of the preset
                // name. A blank search keeps every preset.
                var search = _bannerPresetSearch.Trim();
                presets = presets.Where(p => p.Name.Contains(search, StringComparison.OrdinalIgnoreCase)).ToList();
            }
            return presets;
        }

        private List<BannerFormatPreset> GetAllBannerPresets()
        {
            // In ReplaceDefaults mode a non-empty custom list is returned as is, not copied. In
            // that mode an empty or null list falls back to the built-in presets.
            if (BannerTemplateFormatsMode == BannerFormatsMode.ReplaceDefaults
                && BannerTemplateFormats != null
                && BannerTemplateFormats.Count > 0)
            {
                return BannerTemplateFormats;
            }

            // Otherwise the custom formats are appended after the built-in presets from
            // GetPresets.
            var presets = BannerFormatPreset.GetPresets();
            if (BannerTemplateFormats != null && BannerTemplateFormats.Count > 0)
            {
                presets.AddRange(BannerTemplateFormats);
            }

            return presets;
        }

        private List<BannerFormatPreset> GetFilteredNewBannerPresets()
        {
            // Same filtering as GetFilteredPresets, but it uses the separate category and search
            // fields of the new-banner picker, so the two lists filter independently.
            var presets = GetAllBannerPresets();
            if (_bannerNewCategoryFilter != "All")
            {
                var cat = Enum.Parse<BannerCategory>(_bannerNewCategoryFilter);
                presets = presets.Where(p => p.Category == cat).ToList();
            }
            if (!string.IsNullOrWhiteSpace(_bannerNewSearch))
            {
                var search = _bannerNewSearch.Trim();
                presets = presets.Where(p => p.Name.Contains(search, StringComparison.OrdinalIgnoreCase)).ToList();
            }
            return presets;
        }

        private void ToggleBannerPresetSelection(string key)
        {
            // Remove returns false when the key is absent, and then the key is added. Each call
            // therefore flips whether the preset is selected.
            if (!_selectedBannerPresets.Remove(key))
                _selectedBannerPresets.Add(key);
        }

        private async Task ApplyExpandContract()
        {
            _showExpandContractDialog = false;
            // A polygon needs at least 3 points. Anything less returns after the dialog is closed,
            // and nothing is recorded.
            if (_activeSelectionPolygon == null || _activeSelectionPolygon.Count < 3) return;
            var oldPolygon = _activeSelectionPolygon;
            // The pixel amount is at least 1. The sign turns the same distance into outward
            // movement for expand and inward movement for contract.
            var px = Math.Max(1, _expandContractPx);
            var sign = _expandContractMode == _ecExpand ? 1.0 : -1.0;
            // The centre is the plain average of the vertices, not the area centroid.
            double cx = 0, cy = 0;
            foreach (var p in oldPolygon) { cx += p.X; cy += p.Y; }
            cx /= oldPolygon.Count; cy /= oldPolygon.Count;
            var newPolygon = new List<PathPoint>();
            foreach (var p in oldPolygon)
            {
                var dx = p.X - cx; var dy = p.Y - cy;
                var dist = Math.Sqrt(dx * dx + dy * dy);
                if (dist < 0.001) { newPolygon.Add(p); continue; }
                // Each vertex moves along the line from the centre by px. For example, with the
                // centre at (0,0), a vertex at (10,0) and px=5, expand gives scale 15/10=1.5, so
                // (15,0). Contract gives 5/10=0.5, so (5,0). Contracting by 20 gives -1, which is
                // clamped to 0, so the vertex collapses onto the centre. A vertex within 0.001 of
                // the centre is kept unchanged, which avoids dividing by zero.
                var scale = (dist + sign * px) / dist;
                if (scale < 0) scale = 0;
                newPolygon.Add(new PathPoint(cx + dx * scale, cy + dy * scale));
            }
            // The command records both polygons so that undo can restore the old selection. The
            // field is updated after Execute.
            var cmd = new SelectionChangeCommand(
                _expandContractMode == _ecExpand ? $"Expand selection {px}px" : $"Contract selection {px}px",
                oldPolygon, newPolygon);
            _undoRedo.Execute(cmd, _doc);
            _activeSelectionPolygon = newPolygon;
            // Marching ants are redrawn only when the editor extras are visible.
            if (!_hideExtras)
            {
                var pts = newPolygon.Select(p => new { x = p.X, y = p.Y }).ToArray();
                await (await GetJsModule()).InvokeVoidAsync("startMarchingAnts", _canvasRef, pts);
            }
            StateHasChanged();
        }

        private async Task CopySelection()
        {
            _showImageMenu = false;
            // The clipboard holds one kind of content at a time: pixels of a region, cloned
            // objects, or a whole layer. Each branch nulls the other kinds, and PasteSelection
            // checks them in a fixed order.
            if (_activeSelectionPolygon != null && _activeSelectionPolygon.Count >= 3)
            {
                // Copy visible-pixels inside the selection to the in-memory clipboard.
                _clipboardObjects = null;
                _clipboardLayer = null;
                var polyPts = _activeSelectionPolygon.Select(p => new { x = p.X, y = p.Y }).ToArray();
                // The JS side copies the visible pixels inside the polygon into an image and
                // returns its id, size and position. If it returns null, the clipboard image
                // fields are left as they were.
                var result = await (await GetJsModule()).InvokeAsync<ClipboardResult>(
                    "copyRegionToImage", _canvasRef, polyPts, (int)_doc.CanvasWidth, (int)_doc.CanvasHeight);
                if (result != null)
                {
                    _clipboardImageId = result.ImageId;
                    _clipboardWidth = result.Width;
                    _clipboardHeight = result.Height;
                    _clipboardX = result.X;
                    _clipboardY = result.Y;
                }
            }
            else
            {
                // No selection active; copy selected objects (or the whole active layer if none are selected).
                var selected = _doc.AllSelectedObjects();
                if (selected.Count > 0)
                {
                    _clipboardImageId = null;
                    _clipboardLayer = null;
                    // Objects are cloned at copy time, so later edits to the originals do not
                    // change what gets pasted.
                    _clipboardObjects = selected.Select(CloneObject).ToList();
                }
                else if (_doc.ActiveLayer.Objects.Count > 0)
                {
                    // No selection — copy the entire active layer
                    _clipboardImageId = null;
                    _clipboardObjects = null;
                    // When nothing is selected but the active layer has objects, a clone of the
                    // whole layer is stored. When the layer is empty too, the clipboard is left
                    // unchanged.
                    _clipboardLayer = CloneLayer(_doc.ActiveLayer);
                }
            }
        }

        private async Task PasteSelection()
        {
            _showImageMenu = false;
            // The paste order is objects first, then layer, then image id. Copy clears the other
            // kinds, so normally only one applies.
            if (_clipboardObjects != null && _clipboardObjects.Count > 0)
            {
                // Paste objects — create a new layer with cloned copies
                var newObjects = _clipboardObjects.Select(CloneObject).ToList();
                // A 10-pixel offset keeps the pasted copies from sitting exactly on top of their
                // originals.
                foreach (var obj in newObjects) { obj.X += 10; obj.Y += 10; }

                var newLayer = new EditorLayer { Name = "Pasted" };
                newLayer.Objects.AddRange(newObjects);
                var addCmd = new AddLayerCommand(newLayer);
                _undoRedo.Execute(addCmd, _doc);
                // The last layer is made active and the new objects are selected. The last one
                // becomes _selectedObject, and the tool switches to move mode so the paste can be
                // dragged at once.
                _doc.ActiveLayerIndex = _doc.Layers.Count - 1;
                _doc.ClearSelection();
                _isSelectionInverted = false;
                foreach (var obj in newObjects) obj.IsSelected = true;
                _selectedObject = newObjects[^1];
                _selectionMode = _smMove;
                await RenderCanvas();
                StateHasChanged();
            }
            else if (_clipboardLayer != null)
            {
                // In-memory clipboard copied entire layer
                var newLayer = CloneLayer(_clipboardLayer);
                // The pasted layer keeps the copied layer's name with a " (copy)" suffix. Its
                // topmost-listed object, if any, becomes the selection.
                newLayer.Name = _clipboardLayer.Name + " (copy)";
                var addCmd = new AddLayerCommand(newLayer);
                _undoRedo.Execute(addCmd, _doc);
                _doc.ActiveLayerIndex = _doc.Layers.Count - 1;
                _doc.ClearSelection();
                _isSelectionInverted = false;
                _selectedObject = newLayer.Objects.LastOrDefault();
                if (_selectedObject != null) _selectedObject.IsSelected = true;
                await RenderCanvas();
                StateHasChanged();
            }
            else if (_clipboardImageId != null)
            {
                // Paste image - create a new layer with an ImageObject
                var pasteImg = new ImageObject
                {
                    X = _clipboardX,
                    Y = _clipboardY,
                    Width = _clipboardWidth,
                    Height = _clipboardHeight,
                    ImageId = _clipboardImageId,
                    SourceWidth = _clipboardWidth,
                    SourceHeight = _clipboardHeight,
                };
                var newLayer = new EditorLayer { Name = "Pasted", Objects = { pasteImg } };
                var addCmd = new AddLayerCommand(newLayer);
                _undoRedo.Execute(addCmd, _doc);
                _doc.ActiveLayerIndex = _doc.Layers.Count - 1;
                _doc.ClearSelection();
                _isSelectionInverted = false;
                pasteImg.IsSelected = true;
                _selectedObject = pasteImg;
                _selectionMode = _smMove;
                await RenderCanvas();
                StateHasChanged();
            }
        }

        private async Task ContentAwareFill()
        {
            // Needs a selection of at least 3 points and a non-empty active layer. Otherwise it
            // returns without calling JavaScript.
            if (_activeSelectionPolygon == null || _activeSelectionPolygon.Count < 3) return;
            if (_doc.ActiveLayer.Objects.Count == 0) return;

            var js = await GetJsModule();
            // Objects are serialized in ZOrder order, so the JS side composites them bottom to
            // top.
            var objectsJson = _doc.ActiveLayer.Objects.OrderBy(o => o.ZOrder).Select(SerializeObject).ToArray();
            var polyPts = _activeSelectionPolygon.Select(p => new { x = p.X, y = p.Y }).ToArray();
            // The result id is created here and passed to JS, which stores the filled pixels under
            // it. The ImageObject below refers to that same id. A false result leaves the document
            // unchanged.
            var resultImageId = Guid.NewGuid().ToString("N");
            var ok = await js.InvokeAsync<bool>("contentAwareFill",
                _canvasRef, objectsJson, polyPts, (int)_doc.CanvasWidth, (int)_doc.CanvasHeight, resultImageId);
            if (!ok) return;

            // Create a result ImageObject with the computed pixels and replace layer objects.
            var resultImg = new ImageObject
            {
                ImageId = resultImageId,
                X = 0,
                Y = 0,
                Width = _doc.CanvasWidth,
                Height = _doc.CanvasHeight,
                ZOrder = 0,
            };
            var layer = _doc.ActiveLayer;
            var cmds = new List<IEditorCommand>();
            // The loop runs over a ToList snapshot, because the remove commands change
            // layer.Objects when they execute.
            foreach (var old in layer.Objects.ToList())
                cmds.Add(new RemoveObjectCommand(old, layer.Id));
            cmds.Add(new AddObjectCommand(resultImg, layer.Id));
            // Removing all old objects and adding the result are grouped in one composite command,
            // so a single undo restores the original layer.
            var composite = new CompositeCommand("Content-Aware Fill", cmds);
            _undoRedo.Execute(composite, _doc);
            _doc.ClearSelection();
            _selectedObject = resultImg;
            resultImg.IsSelected = true;
            // The selection is cleared after the fill, and the marching ants are stopped so no
            // outline of the consumed region stays on screen.
            _activeSelectionPolygon = null;
            await js.InvokeVoidAsync("stopMarchingAnts");
            await RenderCanvas();
            StateHasChanged();
        }
        private void OpenImageAnalysisDialog()
        {
            // Closes the image menu before showing the analysis dialog, so the two are never open
            // together.
            _showImageMenu = false;
            _showImageAnalysisDialog = true;
        }

        // ---------------- AI Chat ----------------

        [Parameter]
        public EvnobexAiVendorKeys AiKeys { get; set; } = default!;

        /// <summary>Open the AI chat: as a full-screen page with the canvas paused on mobile,
        /// otherwise as the tablet chat.</summary>
        private void OpenMobileAiChat()
        {
            // On mobile the chat takes over the screen, and _canvasPaused is set along with it. On
            // other device classes only the tablet chat flag is set.
            if (DeviceClass == Common.EvnobexDeviceClass.Mobile)
            {
                _mobileAiChat = true;
                _canvasPaused = true;
            }
            else _tabletAiChat = true;
        }

        // Compact mobile tool switcher: returns the first 8 matching tools in tool order.
        private IEnumerable<ToolDef> _mobileToolEntries =>
            _availableTools.Where(t => t.Tool is EditorTool.Pan or EditorTool.Select or EditorTool.Crop or EditorTool.Pencil or EditorTool.Eraser or EditorTool.EyeDropper or EditorTool.Text or EditorTool.Rectangle).Take(8);

        /// <summary>
        /// The order of these labels has to match the mode names, because ParseAiLayerContext maps
        /// a chosen label back by comparing it with the same localized strings.
        /// </summary>
        private List<string> _aiLayerContextOptions => new()
        {
            L("ImageEditor_AiChat_LayerContext_All", "All layers"),
            L("ImageEditor_AiChat_LayerContext_Selected", "Selected layer only"),
            L("ImageEditor_AiChat_LayerContext_Each", "Each layer separately"),
        };

        private List<string> _aiResultTargetOptions => new()
        {
            L("ImageEditor_AiChat_ResultTarget_NewLayer", "New layer"),
            L("ImageEditor_AiChat_ResultTarget_Merge", "Merge into selected"),
        };

        /// <summary>
        /// Display and Parse must use the same keys and default texts. An unrecognized label parses
        /// as All, and any unlisted mode displays as All.
        /// </summary>
        private string AiLayerContextDisplay(AiLayerContextMode m) => m switch
        {
            AiLayerContextMode.SelectedOnly => L("ImageEditor_AiChat_LayerContext_Selected", "Selected layer only"),
            AiLayerContextMode.EachSeparately => L("ImageEditor_AiChat_LayerContext_Each", "Each layer separately"),
            _ => L("ImageEditor_AiChat_LayerContext_All", "All layers"),
        };

        private AiLayerContextMode ParseAiLayerContext(string display) =>
            display == L("ImageEditor_AiChat_LayerContext_Selected", "Selected layer only") ? AiLayerContextMode.SelectedOnly :
            display == L("ImageEditor_AiChat_LayerContext_Each", "Each layer separately") ? AiLayerContextMode.EachSeparately :
            AiLayerContextMode.All;

        private string AiResultTargetDisplay(AiResultTargetMode m) => m switch
        {
            AiResultTargetMode.MergeIntoSelected => L("ImageEditor_AiChat_ResultTarget_Merge", "Merge into selected"),
            _ => L("ImageEditor_AiChat_ResultTarget_NewLayer", "New layer"),
        };

        /// <summary>
        /// Any label other than the merge label parses as NewLayer, including an empty one.
        /// </summary>
        private AiResultTargetMode ParseAiResultTarget(string display) =>
            display == L("ImageEditor_AiChat_ResultTarget_Merge", "Merge into selected") ? AiResultTargetMode.MergeIntoSelected :
            AiResultTargetMode.NewLayer;

        private async Task HandleAiTextResponse(string text)
        {
            // Merging happens only when the user chose merge and the current selection is a text
            // object. In every other case the text goes onto a new layer.
            if (_aiResultTarget == AiResultTargetMode.MergeIntoSelected && _selectedObject is TextObject to)
            {
                await MergeTextIntoSelectedLayer(to, text);
            }
            else
            {
                await PlaceTextResultAsLayer(text);
            }
        }

        private async Task HandleAiImageResponse(AiImage image)
        {
            // An image merges only into a selected image object. Otherwise it is placed as a new
            // layer.
            if (_aiResultTarget == AiResultTargetMode.MergeIntoSelected && _selectedObject is ImageObject)
            {
                await MergeImageIntoSelectedLayer(image);
            }
            else
            {
                await PlaceImageResultAsLayer(image);
            }
        }

        /// <summary>
        /// Collects the PNG images sent to the AI as context, according to _aiLayerContextMode.
        /// Exports that return null or no bytes are skipped, so the list can be empty.
        /// </summary>
        private async Task<List<(byte[] Bytes, string MimeType)>> BuildLayerContext()
        {
            var module = await GetJsModule();
            var result = new List<(byte[] Bytes, string MimeType)>();

            switch (_aiLayerContextMode)
            {
                case AiLayerContextMode.All:
                {
                    // In All mode the canvas is exported once, as it is currently shown.
                    var bytes = await module.InvokeAsync<byte[]>("exportCanvas", _canvasRef, "png", 0.92);
                    if (bytes != null && bytes.Length > 0)
                        result.Add((bytes, "image/png"));
                    break;
                }
                case AiLayerContextMode.SelectedOnly:
                {
                    if (_doc.ActiveLayer != null)
                    {
                        var bytes = await RasterizeLayerWithTempHide(_doc.ActiveLayer.Id);
                        if (bytes != null && bytes.Length > 0)
                            result.Add((bytes, "image/png"));
                    }
                    break;
                }
                case AiLayerContextMode.EachSeparately:
                {
                    // Only visible layers are sent, one image each, in _doc.Layers order. Each one
                    // costs two canvas renders inside RasterizeLayerWithTempHide.
                    var layers = _doc.Layers.Where(l => l.IsVisible).ToList();
                    foreach (var layer in layers)
                    {
                        var bytes = await RasterizeLayerWithTempHide(layer.Id);
                        if (bytes != null && bytes.Length > 0)
                            result.Add((bytes, "image/png"));
                    }
                    break;
                }
            }
            return result;
        }

        private async Task<byte[]?> RasterizeLayerWithTempHide(Guid layerId)
        {
            // The visibility of every layer is saved first, so it can be restored exactly
            // afterwards.
            var saved = _doc.Layers.Select(l => (l, l.IsVisible)).ToList();
            try
            {
                foreach (var (l, _) in saved)
                    l.IsVisible = (l.Id == layerId);
                // Thumbnails are not updated during these temporary renders, so the layer panel
                // does not show the one-layer state.
                await RenderCanvas(updateThumbnails: false);
                var module = await GetJsModule();
                return await module.InvokeAsync<byte[]>("exportCanvas", _canvasRef, "png", 0.92);
            }
            finally
            {
                // The finally block restores visibility and renders again even when the export
                // throws, so the user's canvas always comes back.
                foreach (var (l, wasVisible) in saved)
                    l.IsVisible = wasVisible;
                await RenderCanvas(updateThumbnails: false);
            }
        }

        private async Task PlaceTextResultAsLayer(string text)
        {
            // The text box is inset 10% from the top-left corner and spans 80% of the canvas
            // width, with a fixed height of 80. For example, a 1000×500 canvas gives x=100, y=50,
            // width=800.
            var x = _doc.CanvasWidth * 0.1;
            var y = _doc.CanvasHeight * 0.1;
            var w = _doc.CanvasWidth * 0.8;
            var obj = new TextObject
            {
                X = x,
                Y = y,
                Width = w,
                Height = 80,
                Text = text,
                FontSize = 24,
                Color = _foregroundColor,
                ZOrder = 0,
            };
            var composite = CreateObjectOnNewLayer(obj, "AI Text");
            _undoRedo.Execute(composite, _doc);
            await RenderCanvas();
        }

        /// <summary>
        /// The JS upload registers the bytes under a new id and returns the image's pixel size as
        /// [width, height].
        /// </summary>
        private async Task PlaceImageResultAsLayer(AiImage image)
        {
            var module = await GetJsModule();
            var imageId = Guid.NewGuid().ToString("N");
            var dims = await module.InvokeAsync<int[]>("uploadImage", imageId, image.Bytes);
            var obj = new ImageObject
            {
                ImageId = imageId,
                SourceWidth = dims[0],
                SourceHeight = dims[1],
                Width = dims[0],
                Height = dims[1],
                ZOrder = 0,
            };
            // Fit within canvas if larger
            if (obj.Width > _doc.CanvasWidth || obj.Height > _doc.CanvasHeight)
            {
                var scale = Math.Min(_doc.CanvasWidth / obj.Width, _doc.CanvasHeight / obj.Height);
                obj.Width *= scale;
                obj.Height *= scale;
            }
            obj.X = (_doc.CanvasWidth - obj.Width) / 2;
            obj.Y = (_doc.CanvasHeight - obj.Height) / 2;
            var composite = CreateObjectOnNewLayer(obj, "AI Image");
            _undoRedo.Execute(composite, _doc);
            await RenderCanvas();
        }

        /// <summary>
        /// The change goes through a property command holding the old text, so undo restores it.
        /// The setter ignores objects that are not TextObject.
        /// </summary>
        private async Task MergeTextIntoSelectedLayer(TextObject target, string text)
        {
            var oldText = target.Text;
            var cmd = new ModifyPropertyCommand<string>(
                target.Id, "Text", oldText, text,
                (obj, value) => { if (obj is TextObject to) to.Text = value; });
            _undoRedo.Execute(cmd, _doc);
            await RenderCanvas();
        }

        private async Task MergeImageIntoSelectedLayer(AiImage image)
        {
            // The type is checked again here because the selection can change while the AI call is
            // awaited. If the selection is no longer an image, the image is added as a new layer
            // instead.
            if (_selectedObject is not ImageObject)
            {
                await PlaceImageResultAsLayer(image);
                return;
            }
            var module = await GetJsModule();
            var imageId = Guid.NewGuid().ToString("N");
            var dims = await module.InvokeAsync<int[]>("uploadImage", imageId, image.Bytes);
            var obj = new ImageObject
            {
                ImageId = imageId,
                SourceWidth = dims[0],
                SourceHeight = dims[1],
                Width = dims[0],
                Height = dims[1],
                X = (_doc.CanvasWidth - dims[0]) / 2,
                Y = (_doc.CanvasHeight - dims[1]) / 2,
                ZOrder = 0,
            };
            // Fit within canvas if larger
            if (obj.Width > _doc.CanvasWidth || obj.Height > _doc.CanvasHeight)
            {
                var scale = Math.Min(_doc.CanvasWidth / obj.Width, _doc.CanvasHeight / obj.Height);
                obj.Width *= scale;
                obj.Height *= scale;
                obj.X = (_doc.CanvasWidth - obj.Width) / 2;
                obj.Y = (_doc.CanvasHeight - obj.Height) / 2;
            }
            // Every object on the active layer is replaced by the single new image. The command is
            // given the active layer's index, not the layer of the selected object.
            var cmd = new ReplaceLayerObjectsCommand(_doc.ActiveLayerIndex,
                new List<EditorObject> { obj }, "Replace layer with AI image");
            _undoRedo.Execute(cmd, _doc);
            await RenderCanvas();
        }
    }
}
