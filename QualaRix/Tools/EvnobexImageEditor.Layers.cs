/*
 * Handles the editor's layer panel: colour-channel toggles and thumbnails, the layer and mask
 * context menus, layer groups, layer masks, delete confirmation, drag reordering, Ctrl-click
 * selection of a layer's objects, inline renaming, and property edits for the selected object or
 * shape. Adding, removing, merging and reordering layers go through _undoRedo.Execute as commands
 * against _doc. Groups, mask fields and object or shape properties are changed directly on the
 * model instead. Most handlers finish by calling RenderCanvas, and JS work always goes through
 * GetJsModule. The handlers share state in _selectedLayerIndices, _doc.ActiveLayerIndex,
 * _selectedObject and the context-menu flags and coordinates.
 */
using Evnobex.Components.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Globalization;
using System.Xml.Linq;

namespace Evnobex.Components.Tools
{
  public partial class EvnobexImageEditor : EvnobexResponsiveComponentBase, IAsyncDisposable
    {
        #region Channels & Context Menus

        // Channel toggle
        private async Task ToggleChannel(string channel)
        {
            // A channel string other than R, G, B or A matches no case, so no flag changes, but
            // the canvas is still re-rendered.
            switch (channel)
            {
                case "R": _channelR = !_channelR; break;
                case "G": _channelG = !_channelG; break;
                case "B": _channelB = !_channelB; break;
                case "A": _channelA = !_channelA; break;
            }
            await RenderCanvas();
        }


        // ─── Channel thumbnails (one per channel: R, G, B, A) ───

        private async Task GenerateChannelThumbnails()
        {
            // Before the JS module is ready nothing is requested, and the previous thumbnail
            // strings stay in place.
            if (!_jsInitialized) return;
            var js = await GetJsModule();
            var result = await js.InvokeAsync<string[]>("generateChannelThumbnails", _canvasRef, 28);
            // The result is only applied when exactly four strings come back, taken in R, G, B, A
            // order; a null or differently sized array leaves all four thumbnails unchanged.
            if (result != null && result.Length == 4)
            {
                _channelThumbR = result[0];
                _channelThumbG = result[1];
                _channelThumbB = result[2];
                _channelThumbA = result[3];
                StateHasChanged();
            }
        }

        // ─── Layer context menu ───
        private void OnLayerContextMenu(int index, MouseEventArgs e)
        {
            // If this layer isn't already selected, select it alone
            if (!_selectedLayerIndices.Contains(index))
            {
                // Right-clicking an unselected layer replaces the whole multi-selection with it,
                // while right-clicking a layer that is already selected keeps the selection, so
                // Delete and Merge act on every selected layer.
                _selectedLayerIndices.Clear();
                _selectedLayerIndices.Add(index);
                _doc.ActiveLayerIndex = index;
            }
            // The clicked index is stored separately from the selection because Release Shared
            // Asset acts on this exact layer; the client coordinates position the menu.
            _layerContextMenuIndex = index;
            _layerContextMenuX = e.ClientX;
            _layerContextMenuY = e.ClientY;
            _showLayerContextMenu = true;
        }

        private async Task ContextMenuNewLayer()
        {
            _showLayerContextMenu = false;
            // The name counts from the current layer count, so with 3 layers the new one is "Layer
            // 4"; after deletions, names can repeat.
            var layer = new EditorLayer { Name = $"Layer {_doc.Layers.Count + 1}" };
            _undoRedo.Execute(new AddLayerCommand(layer), _doc);
            // The selection is rebuilt from whatever active index the add command leaves behind.
            _selectedLayerIndices.Clear();
            _selectedLayerIndices.Add(_doc.ActiveLayerIndex);
            await RenderCanvas();
        }

        private async Task ContextMenuDuplicate()
        {
            _showLayerContextMenu = false;
            // Duplication acts on the active layer, which is the clicked layer only when the click
            // replaced the selection; otherwise it is whichever selected layer was already active.
            await DuplicateActiveLayer();
            _selectedLayerIndices.Clear();
            _selectedLayerIndices.Add(_doc.ActiveLayerIndex);
            StateHasChanged();
        }

        private async Task ContextMenuDelete()
        {
            _showLayerContextMenu = false;
            // Out-of-range and preset indices are dropped, and the rest are kept in descending
            // order, so the Take below keeps the highest indices.
            var toDelete = _selectedLayerIndices
                .OrderByDescending(i => i)
                .Where(i => i >= 0 && i < _doc.Layers.Count && !_doc.Layers[i].IsPreset)
                .ToList();
            var userLayerCount = _doc.Layers.Count(l => !l.IsPreset);
            // At least one non-preset layer must survive: with 3 user layers all selected,
            // toDelete [2,1,0] becomes [2,1] and layer 0 stays. With a single user layer, Take(0)
            // empties the list and nothing is deleted.
            if (toDelete.Count >= userLayerCount)
                toDelete = toDelete.Take(userLayerCount - 1).ToList();
            if (toDelete.Count == 0)
                return;
            var commands = new List<IEditorCommand>();
            foreach (var idx in toDelete)
                commands.Add(new RemoveLayerCommand(_doc.Layers[idx].Id));
            // All removals go to _undoRedo as one command entry named "Delete layers".
            var composite = new CompositeCommand("Delete layers", commands);
            _undoRedo.Execute(composite, _doc);
            // The selected object may have belonged to a removed layer, so it is cleared.
            _selectedObject = null;
            _selectedLayerIndices.Clear();
            _selectedLayerIndices.Add(_doc.ActiveLayerIndex);
            await RenderCanvas();
        }

        private async Task ContextMenuAddMask()
        {
            _showLayerContextMenu = false;
            await AddLayerMask();
        }

        private async Task ContextMenuReleaseSharedAsset()
        {
            _showLayerContextMenu = false;
            // Releasing only applies in banner mode, when a template and an active banner exist
            // and the stored menu index is still in range.
            if (_bannerTemplate == null)
                return;

            var banner = _bannerTemplate.ActiveBanner;
            if (banner == null || _layerContextMenuIndex < 0 || _layerContextMenuIndex >= _doc.Layers.Count)
                return;

            var layer = _doc.Layers[_layerContextMenuIndex];
            // The lookup matches an attached reference in the active banner whose shared asset's
            // layer has the same Id as the clicked layer; a reference whose asset is missing
            // yields null and does not match.
            var layerRef = banner.LayerRefs.FirstOrDefault(r =>
                !r.IsDetached &&
                _bannerTemplate.SharedAssets.FirstOrDefault(sa => sa.Id == r.SharedAssetId)?.Layer.Id == layer.Id);
            if (layerRef == null)
                return;

            var sharedAsset = _bannerTemplate.SharedAssets.FirstOrDefault(a => a.Id == layerRef.SharedAssetId);
            if (sharedAsset == null)
                return;

            // The reference is marked detached and given its own clone of the shared layer, then
            // the document is rebuilt for the banner before rendering.
            layerRef.IsDetached = true;
            layerRef.DetachedLayer = CloneLayer(sharedAsset.Layer);

            RebuildBannerDocument(banner);
            await RenderCanvas();
        }

        // ─── Mask context menu ───
        private void OnMaskContextMenu(int layerIndex, MouseEventArgs e)
        {
            // The mask menu keeps its own layer index and position, independent of the layer menu
            // state.
            _maskContextMenuLayerIndex = layerIndex;
            _maskContextMenuX = e.ClientX;
            _maskContextMenuY = e.ClientY;
            _showMaskContextMenu = true;
        }

        private async Task ToggleMaskEnabled(EditorLayer layer)
        {
            _showMaskContextMenu = false;
            // Only visibility flips; the mask image and its offsets are kept.
            layer.IsMaskVisible = !layer.IsMaskVisible;
            await RenderCanvas();
            StateHasChanged();
        }

        private async Task DeleteMask(EditorLayer layer)
        {
            _showMaskContextMenu = false;
            // The layer is reset to a no-mask state, including visibility and offsets. Unlike
            // DeleteLayerMask, no removeImage call is made on the JS side.
            layer.HasMask = false;
            layer.IsMaskActive = false;
            layer.IsMaskVisible = true;
            layer.MaskImageId = null;
            layer.MaskThumbnailDataUrl = null;
            layer.MaskOffsetX = 0;
            layer.MaskOffsetY = 0;
            await RenderCanvas();
            StateHasChanged();
        }

        private async Task MergeSelectedLayers()
        {
            _showLayerContextMenu = false;
            // Only valid, non-preset selected layers count, sorted ascending so indices[0] becomes
            // the target whose settings the merged layer takes.
            var indices = _selectedLayerIndices
                .Where(i => i >= 0 && i < _doc.Layers.Count && !_doc.Layers[i].IsPreset)
                .OrderBy(i => i)
                .ToList();
            if (indices.Count < 2)
                return; // Need at least 2 to merge
            var targetIndex = indices[0]; // Topmost (lowest index)
            var targetLayer = _doc.Layers[targetIndex];
            var mergedName = "Merged";
            var allObjects = new List<EditorObject>();
            foreach (var idx in indices)
            {
                var layer = _doc.Layers[idx];
                // Objects are concatenated layer by layer, each layer in its own ZOrder, then
                // renumbered. Example: layer 1 holds Z {5,2} and layer 3 holds Z {0}; the order
                // becomes Z2, Z5, then layer 3's Z0, renumbered 0, 1, 2.
                allObjects.AddRange(layer.Objects.OrderBy(o => o.ZOrder));
            }
            // The renumbering changes the same object instances that move into the merged layer.
            for (int i = 0; i < allObjects.Count; i++)
                allObjects[i].ZOrder = i;
            // Only opacity, blend mode and group come from the target layer, and the merged layer
            // is always created visible.
            var merged = new EditorLayer
            {
                Name = mergedName,
                Opacity = targetLayer.Opacity,
                IsVisible = true,
                BlendMode = targetLayer.BlendMode,
                GroupId = targetLayer.GroupId,
            };
            merged.Objects.AddRange(allObjects);
            var commands = new List<IEditorCommand>();
            // Removals run from the highest index down, then the add comes last, all in one
            // command entry. Where the merged layer lands is left to AddLayerCommand, hence the
            // IndexOf lookup afterwards.
            foreach (var idx in indices.OrderByDescending(i => i))
                commands.Add(new RemoveLayerCommand(_doc.Layers[idx].Id));
            commands.Add(new AddLayerCommand(merged));
            var composite = new CompositeCommand("Merge layers", commands);
            _undoRedo.Execute(composite, _doc);
            // Select the new merged layer
            var newIndex = _doc.Layers.IndexOf(merged);
            // If the merged layer is not found, IndexOf returns -1 and the active index stays as
            // the commands left it.
            if (newIndex >= 0)
                _doc.ActiveLayerIndex = newIndex;
            _selectedLayerIndices.Clear();
            _selectedLayerIndices.Add(_doc.ActiveLayerIndex);
            _selectedObject = null;
            await RenderCanvas();
        }

        #endregion




        #region Layer Group Methods
        private void AddLayerGroup()
        {
            // The group goes straight into _doc.Groups without a command, named from the count, so
            // with 2 groups it becomes "Group 3".
            var group = new EditorLayerGroup { Name = $"Group {_doc.Groups.Count + 1}" };
            _doc.Groups.Add(group);

        }

        private void ToggleGroupVisibility(EditorLayerGroup group)
        {
            group.IsVisible = !group.IsVisible;
            // The group's new visibility overwrites each member layer's own flag, so hiding and
            // then showing a group makes every member visible, even one that was hidden before.
            foreach (var layer in _doc.Layers.Where(l => l.GroupId == group.Id))
                layer.IsVisible = group.IsVisible;
            // The method is synchronous, so the render is started without awaiting it.
            _ = RenderCanvas();
        }

        private void DeleteGroup(EditorLayerGroup group)
        {
            // Member layers are ungrouped, not deleted, before the group itself is removed.
            foreach (var layer in _doc.Layers.Where(l => l.GroupId == group.Id))
                layer.GroupId = null;
            _doc.Groups.Remove(group);
        }

        private async Task StartGroupRename(EditorLayerGroup group)
        {
            // The editing Id is set and a render is requested, then the method yields before the
            // focus call, giving the rename input a chance to render and bind _groupRenameInput.
            // Any focus error is swallowed.
            _editingGroupId = group.Id;
            StateHasChanged();
            await Task.Yield();
            try { var js = await GetJsModule(); await js.InvokeVoidAsync("focusElement", _groupRenameInput); }
            catch { }
        }

        private void OnGroupDragStart(Guid groupId) => _dragGroupId = groupId;

        private async Task OnGroupDrop(Guid targetGroupId)
        {
            // Only a dragged layer is acted on: it joins the target group directly, without a
            // command. A group dropped on a group just clears _dragGroupId.
            if (_dragLayerIndex >= 0 && _dragLayerIndex < _doc.Layers.Count)
            {
                _doc.Layers[_dragLayerIndex].GroupId = targetGroupId;
                // The drag index is reset so that a later drop cannot reuse it.
                _dragLayerIndex = -1;
                await RenderCanvas();
            }
            _dragGroupId = null;
        }
        #endregion

        #region ~ L4.0 Selection Tools (Mask Workflow)
        /// <summary>
        /// Adds a white (fully visible) mask to the active layer.
        /// The layer's existing objects are left untouched.
        /// </summary>
        private async Task AddLayerMask()
        {
            var layer = _doc.ActiveLayer;
            // A layer that already has a mask, or a preset layer, is left untouched.
            if (layer.HasMask || layer.IsPreset)
                return;
            // Create the mask: white = fully visible
            layer.HasMask = true;
            layer.IsMaskActive = false;
            layer.IsMaskVisible = true;
            // The Id is formatted as 32 hex digits without hyphens, so a given layer always gets
            // the same mask id, also when a mask is added again.
            string maskId = $"mask_{layer.Id:N}";
            layer.MaskImageId = maskId;
            var js = await GetJsModule();
            // The canvas size is cast to int for the JS call, which drops any fractional part.
            await js.InvokeVoidAsync("createMask", _canvasRef, maskId,
                (int)_doc.CanvasWidth, (int)_doc.CanvasHeight, "white");
            // Thumbnails are refreshed instead of re-rendering the canvas; because HasMask and
            // MaskImageId are now set, this also produces the mask thumbnail.
            await UpdateLayerThumbnails();
            StateHasChanged();
        }

        private async Task DeleteLayerMask()
        {
            var layer = _doc.ActiveLayer;
            if (!layer.HasMask)
                return;
            // The JS image is only removed when an id is present; the flags are cleared either
            // way.
            if (!string.IsNullOrEmpty(layer.MaskImageId))
            {
                var js = await GetJsModule();
                await js.InvokeVoidAsync("removeImage", layer.MaskImageId);
            }
            // IsMaskVisible and the mask offsets are left as they were, unlike in DeleteMask.
            layer.HasMask = false;
            layer.IsMaskActive = false;
            layer.MaskImageId = null;
            layer.MaskThumbnailDataUrl = null;
            await RenderCanvas();
            StateHasChanged();
        }

        private async Task UpdateLayerThumbnails()
        {
            if (!_jsInitialized)
                return;
            var js = await GetJsModule();
            // Pass layer adjustments directly to the thumbnail renderer
            foreach (var layer in _doc.Layers.Where(l => !l.IsPreset))
            {
                // Objects are serialized in ZOrder, so the thumbnail draws them in stacking order.
                var objs = layer.Objects.OrderBy(o => o.ZOrder).Select(o => SerializeObject(o)).ToArray();
                // The anonymous object takes its property names from the layer members and is only
                // sent when HasAdjustments is true; otherwise null is passed.
                var adj = layer.HasAdjustments ? new
                {
                    layer.AdjBrightness, layer.AdjContrast, layer.AdjCyanRed,
                    layer.AdjMagentaGreen, layer.AdjYellowBlue, layer.AdjHue,
                    layer.AdjSaturation, layer.AdjLightness,
                    layer.AdjInvert, layer.AdjGrayscale,
                    layer.AdjGrayscaleMethod
                } : null;
                // Each layer costs one awaited JS round trip, plus one more when it has a mask,
                // all run one after another.
                layer.ThumbnailDataUrl = await js.InvokeAsync<string>(
                    "renderLayerThumbnail", _canvasRef, objs, (int)_doc.CanvasWidth, (int)_doc.CanvasHeight, 28, 28, adj);
                if (layer.HasMask && !string.IsNullOrEmpty(layer.MaskImageId))
                    layer.MaskThumbnailDataUrl =
                        await js.InvokeAsync<string>("renderMaskThumbnail", layer.MaskImageId, 28, 28);
            }
        }
        #endregion



        #region Layer Operations

        // Delete-layer confirmation modal
        private void ConfirmDeleteLayer(EditorLayer layer)
        {
            // Deleting happens in two steps: this stores the layer and opens the modal, and
            // ExecuteDeleteLayer acts once the user confirms.
            _layerToDelete = layer;
            _showDeleteLayerConfirm = true;
        }

        private async Task ExecuteDeleteLayer()
        {
            // The modal is closed even when no layer is pending.
            _showDeleteLayerConfirm = false;
            if (_layerToDelete == null)
                return;
            // For preset layers, stop the video before removing
            if (_layerToDelete.IsPreset)
            {
                var js = await GetJsModule();
                // The Guid in "N" format identifies the preset on the JS side, and its saved speed
                // entry is dropped with it.
                await js.InvokeVoidAsync("destroyPresetLayer", _layerToDelete.Id.ToString("N"));
                _presetSavedSpeeds.Remove(_layerToDelete.Id);
            }
            // Unlike ContextMenuDelete, there is no check that a user layer remains, and preset
            // layers can be removed here.
            var cmd = new RemoveLayerCommand(_layerToDelete.Id);
            _undoRedo.Execute(cmd, _doc);
            _selectedObject = null;
            _layerToDelete = null;
            await RenderCanvas();
        }

        private void OnLayerDragStart(int index) => _dragLayerIndex = index;

        private async Task OnLayerDrop(int targetIndex)
        {
            _dropTargetIndex = -1;
            // The drop target is cleared first, so it is reset even when nothing is dragged or a
            // layer is dropped onto itself.
            if (_dragLayerIndex < 0 || _dragLayerIndex == targetIndex)
                return;
            // The reorder goes through the undo stack, and preset layers are re-synced after the
            // render.
            var cmd = new ReorderLayerCommand(_dragLayerIndex, targetIndex);
            _undoRedo.Execute(cmd, _doc);
            _dragLayerIndex = -1;
            await RenderCanvas();
            await ReSyncAllPresetLayers();
        }

        // ─── Selection mode toggles ───

        private async Task ToggleTransformMode()
        {
            // Toggling cycles between "transform" and "move": from "rotate" this switches to
            // "transform", and from "transform" back to "move".
            _selectionMode = _selectionMode == "transform" ? "move" : "transform";
            await RenderCanvas();
        }

        private async Task ToggleRotateMode()
        {
            _selectionMode = _selectionMode == "rotate" ? "move" : "rotate";
            await RenderCanvas();
        }

        // ─── Layer thumbnail click — ctrl = select all content objects in layer ───

        private async Task OnLayerThumbClick(EditorLayer layer, MouseEventArgs e)
        {

            // Any thumbnail click leaves mask-active state, even without a modifier key.
            layer.IsMaskActive = false; // Selecting a layer exits mask-active state

            // Ctrl, or Meta on macOS, must be held to select the layer's content, and a layer with
            // no objects is ignored.
            if (!e.CtrlKey && !e.MetaKey)
                return;

            if (layer.Objects.Count == 0)
                return;


            {
                // If the layer is not in the document, the layer selection is left alone, but its
                // objects are still selected below.
                var idx = _doc.Layers.IndexOf(layer);
                if (idx >= 0)
                {
                    _doc.ActiveLayerIndex = idx;
                    _selectedLayerIndices.Clear();
                    _selectedLayerIndices.Add(idx);
                }
            }
            // Clear all existing selections
            _doc.ClearSelection();

            // Select every object in this layer
            foreach (var obj in layer.Objects)
                obj.IsSelected = true;

            // The last object in list order, not the highest ZOrder, becomes the selected object.
            _selectedObject = layer.Objects.LastOrDefault();
            // The tool switches to Select and is synced to JS, so the new selection can be acted
            // on.
            if (_activeTool != EditorTool.Select)
            {
                _activeTool = EditorTool.Select;
                await SyncToolAndCursorToJs();
            }

            // Build per-object shape polygons for precise marching-ants
            var polygons = new List<object>();
            // Objects without a polygon are skipped; if none remain, the method returns without
            // starting the marching ants or rendering.
            foreach (var obj in layer.Objects)
            {
                var pts = GetObjectShapePolygon(obj);
                if (pts != null)
                    polygons.Add(pts);
            }
            if (polygons.Count == 0)
                return;
            var js = await GetJsModule();
            await js.InvokeVoidAsync("startMarchingAnts", _canvasRef, polygons);
            await RenderCanvas();
        }

        // Returns the outline polygon for one object (handles rotation, paths)
        private object[]? GetObjectShapePolygon(EditorObject obj)
        {
            // Rotation is about the bounding-box centre, and degrees are converted to radians.
            double cx = obj.X + obj.Width / 2;
            double cy = obj.Y + obj.Height / 2;
            double rad = obj.Rotation * Math.PI / 180.0;

            // Rotate a canvas point around the object center
            (double rx, double ry) Rot(double px, double py)
            {
                // This is the standard 2D rotation about the centre. Example: at 90°, the point
                // (cx+10, cy) maps to (cx, cy+10).
                double dx = px - cx, dy = py - cy;
                return (dx * Math.Cos(rad) - dy * Math.Sin(rad) + cx,
                        dx * Math.Sin(rad) + dy * Math.Cos(rad) + cy);
            }

            // Ellipse — 32-sample polyline ring
            if (obj is ShapeObject shp && shp.ShapeType == ShapeType.Ellipse)
            {
                // The ellipse is sampled at 32 angles, 11.25° apart, using the half-width and
                // half-height as radii, and each sample is rotated.
                var pts = new object[32];
                double r = obj.Width / 2, ry = obj.Height / 2;
                for (int i = 0; i < 32; i++)
                {
                    double t = i * 2 * Math.PI / 32;
                    double ex = cx + r * Math.Cos(t), ey = cy + ry * Math.Sin(t);
                    var (rx, ry2) = Rot(ex, ey);
                    pts[i] = new { x = rx, y = ry2 };
                }
                return pts;
            }

            // Triangle — three rotated corners
            if (obj is ShapeObject shp2 && shp2.ShapeType == ShapeType.Triangle)
            {
                // The triangle's corners are top-centre, bottom-right and bottom-left, each
                // rotated about the centre.
                var (ax, ay) = Rot(obj.X + obj.Width / 2, obj.Y);
                var (bx, by) = Rot(obj.X + obj.Width, obj.Y + obj.Height);
                var (qx, qy) = Rot(obj.X, obj.Y + obj.Height);
                return new object[] { new { x = ax, y = ay }, new { x = bx, y = by }, new { x = qx, y = qy } };
            }

            // Paths — the positions of their nodes or points
            if (obj is PathObject path)
            {
                // Bezier nodes take priority when there are more than one, then plain points. Path
                // points are returned unrotated, and a path with at most one point falls through
                // to the rectangle case.
                if (path.BezierNodes?.Count > 1)
                    return path.BezierNodes.Select(n => (object)new { x = n.X, y = n.Y }).ToArray();
                if (path.Points.Count > 1)
                    return path.Points.Select(p => (object)new { x = p.X, y = p.Y }).ToArray();
            }

            // Default — rotated bounding rectangle (4 corners); other shapes always get one
            if (obj is ShapeObject || (obj.Width > 0 && obj.Height > 0))
            {
                var (ax, ay) = Rot(obj.X, obj.Y);
                var (bx, by) = Rot(obj.X + obj.Width, obj.Y);
                var (cx2, cy2) = Rot(obj.X + obj.Width, obj.Y + obj.Height);
                var (dx2, dy2) = Rot(obj.X, obj.Y + obj.Height);
                return new object[] { new { x = ax, y = ay }, new { x = bx, y = by }, new { x = cx2, y = cy2 }, new { x = dx2, y = dy2 } };
            }
            return null;
        }

        // ─── Layer rename inline ───

        private async Task StartLayerRename(EditorLayer layer)
        {
            _editingLayerId = layer.Id;
            StateHasChanged();
            await Task.Yield();
            try { var js = await GetJsModule(); await js.InvokeVoidAsync("focusElement", _layerRenameInput); }
            catch { }
        }

        // Commit the new name on change
        private void CommitLayerRename(EditorLayer layer, ChangeEventArgs e)
        {
            // The value is trimmed. Empty or whitespace input keeps the old name, but the method
            // still leaves edit mode.
            var val = e.Value?.ToString()?.Trim();
            if (!string.IsNullOrEmpty(val))
            {
                layer.Name = val;
                // Also update SharedAsset name if this is a banner shared layer
                if (IsBannerMode && _bannerTemplate != null)
                {
                    // The shared asset is matched by reference to this exact layer instance.
                    var sa = _bannerTemplate.SharedAssets.FirstOrDefault(a => a.Layer == layer);
                    if (sa != null)
                        sa.Name = val;
                }
            }
            _editingLayerId = null;
        }

        private void OnLayerRenameKey(EditorLayer layer, KeyboardEventArgs e)
        {
            // Escape only ends editing, leaving the name unchanged; other keys are ignored here.
            if (e.Key == "Escape")
                _editingLayerId = null;
        }

        private async Task SetObjectX(ChangeEventArgs e)
        {
            // The value is parsed with the current culture, and unparseable input is ignored.
            if (_selectedObject == null || !double.TryParse(e.Value?.ToString(), out var x))
                return;

            // The change is passed on to the mask. Example: X going from 100 to 130 gives dx = 30,
            // so a linked mask's X offset grows by 30.
            var dx = x - _selectedObject.X;
            _selectedObject.X = x;

            // Move the linked mask of the object's layer along
            UpdateLinkedMaskOffset(_selectedObject, dx, 0);

            await RenderCanvas();
        }

        private async Task SetObjectY(ChangeEventArgs e)
        {
            if (_selectedObject == null || !double.TryParse(e.Value?.ToString(), out var y))
                return;

            var dy = y - _selectedObject.Y;
            _selectedObject.Y = y;

            UpdateLinkedMaskOffset(_selectedObject, 0, dy);

            await RenderCanvas();
        }

        private async Task SetObjectWidth(ChangeEventArgs e)
        {
            if (_selectedObject == null)
                return;
            if (double.TryParse(e.Value?.ToString(), out var w))
            {
                // Width is at least 1, so 0 or -5 becomes 1.
                _selectedObject.Width = Math.Max(1, w);
                await RenderCanvas();
            }
        }

        private async Task SetObjectHeight(ChangeEventArgs e)
        {
            if (_selectedObject == null)
                return;
            if (double.TryParse(e.Value?.ToString(), out var h))
            {
                _selectedObject.Height = Math.Max(1, h);
                await RenderCanvas();
            }
        }

        private async Task SetObjectRotation(ChangeEventArgs e)
        {
            if (_selectedObject == null)
                return;
            if (double.TryParse(e.Value?.ToString(), out var r))
            {
                // Rotation is stored as entered, with no wrapping to 0–360.
                _selectedObject.Rotation = r;
                await RenderCanvas();
            }
        }

        private async Task SetObjectOpacity(ChangeEventArgs e)
        {
            if (_selectedObject == null)
                return;
            // The invariant culture parses "0.5" the same in every locale, and the clamp turns 1.5
            // into 1 and -0.2 into 0.
            if (double.TryParse(e.Value?.ToString(), System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out var op))
            {
                _selectedObject.Opacity = Math.Clamp(op, 0, 1);
                await RenderCanvas();
            }
        }

        // Shifts the mask of the object's layer when the mask is linked to it
        private void UpdateLinkedMaskOffset(EditorObject obj, double dx, double dy)
        {
            // Moves below 0.01 on both axes leave the mask offset unchanged.
            if (Math.Abs(dx) < 0.01 && Math.Abs(dy) < 0.01)
                return;
            // The first layer containing the object is used, and only a mask that is present and
            // linked is shifted.
            var layer = _doc.Layers.FirstOrDefault(l => l.Objects.Contains(obj));
            if (layer != null && layer.HasMask && layer.IsMaskLinked)
            {
                layer.MaskOffsetX += dx;
                layer.MaskOffsetY += dy;
            }
        }

        #endregion
        #region MAIN Shape Properties
        private async Task SetShapeFill(ChangeEventArgs e)
        {
            if (_selectedObject is ShapeObject shape)
            {
                // A null value sets the fill to null, unlike stroke, which falls back to "#000".
                shape.FillColor = e.Value?.ToString();
                await RenderCanvas();
            }
        }

        // ── Cancel-aware shape color wrappers (call from color picker @onchange) ──
        private async Task SetShapeFillCommit(ChangeEventArgs e)
        {
            if (_selectedObject is ShapeObject shape)
            {
                shape.FillColor = e.Value?.ToString();
                // Committing clears the captured colour, so a later revert does nothing.
                _colorBeforeEdit = null;
                await RenderCanvas();
            }
        }

        /// <summary>
        /// Restores the fill color captured before editing, if any.
        /// </summary>
        private async Task RevertShapeFill(ShapeObject shape)
        {
            // _colorBeforeEdit is one field shared by the fill and stroke reverts, and a revert
            // only happens when a colour was captured.
            if (_colorBeforeEdit != null)
            {
                shape.FillColor = _colorBeforeEdit;
                _colorBeforeEdit = null;
                await RenderCanvas();
            }
        }

        private async Task SetShapeStroke(ChangeEventArgs e)
        {
            if (_selectedObject is ShapeObject shape)
            {
                shape.StrokeColor = e.Value?.ToString() ?? "#000";
                await RenderCanvas();
            }
        }

        private async Task SetShapeStrokeCommit(ChangeEventArgs e)
        {
            if (_selectedObject is ShapeObject shape)
            {
                shape.StrokeColor = e.Value?.ToString() ?? "#000";
                _colorBeforeEdit = null;
                await RenderCanvas();
            }
        }

        private async Task RevertShapeStroke(ShapeObject shape)
        {
            if (_colorBeforeEdit != null)
            {
                shape.StrokeColor = _colorBeforeEdit;
                _colorBeforeEdit = null;
                await RenderCanvas();
            }
        }

        private async Task SetShapeStrokeWidth(ChangeEventArgs e)
        {
            if (_selectedObject is ShapeObject shape)
            {
                if (double.TryParse(e.Value?.ToString(), out var w))
                {
                    // Stroke width is clamped at 0, while object width and height are clamped at
                    // 1.
                    shape.StrokeWidth = Math.Max(0, w);
                    await RenderCanvas();
                }
            }
        }

        private async Task SetShapeCornerRadius(ChangeEventArgs e)
        {
            if (_selectedObject is ShapeObject shape)
            {
                if (double.TryParse(e.Value?.ToString(), out var r))
                {
                    // The corner radius is stored as parsed, with no clamping.
                    shape.CornerRadius = r;
                    await RenderCanvas();
                }
            }
        }

        // Stroke dash pattern (solid by default)
        private async Task SetShapeLineDash(ChangeEventArgs e)
        {
            if (_selectedObject is ShapeObject shape)
            {
                // A null value falls back to _bsSolid.
                shape.LineDash = e.Value?.ToString() ?? _bsSolid;
                await RenderCanvas();
            }
        }

        private async Task SetShapeStrokeAlignment(ChangeEventArgs e)
        {
            if (_selectedObject is ShapeObject shape)
            {
                shape.StrokeAlignment = e.Value?.ToString() ?? "center";
                await RenderCanvas();
            }
        }

        private async Task SetToolbarStrokeWidth(double val)
        {
            // The toolbar value is stored and the thickness dropdown closed even with no shape
            // selected; a selected shape also takes the width.
            _strokeWidth = val;
            _openThicknessDropdown = null;
            // Apply brush thickness to selected vector shape
            if (_selectedObject is ShapeObject shape)
            {
                shape.StrokeWidth = val;
                await RenderCanvas();
            }
        }

        private async Task SetToolbarStrokeColor(string? val)
        {
            // A null value keeps the current colour, which is then applied to a selected shape.
            _strokeColor = val ?? _strokeColor;
            if (_selectedObject is ShapeObject shape)
            {
                shape.StrokeColor = _strokeColor;
                await RenderCanvas();
            }
        }

        private async Task SetToolbarShapeFill(string? val)
        {
            _foregroundColor = val ?? _foregroundColor;
            _drawColor = _foregroundColor; // keep drawColor in sync as well
            if (_selectedObject is ShapeObject shape)
            {
                shape.FillColor = _foregroundColor;
                await RenderCanvas();
            }
        }
        #endregion
    }
}
