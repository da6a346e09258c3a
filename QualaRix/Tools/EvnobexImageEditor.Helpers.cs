/*
 * Holds editor helpers for locking banners, picking tools from the mobile picker, pushing preset
 * layer state to the JavaScript module, and cropping the canvas. A preset layer change flips a
 * flag on the layer and then resends every preset layer, because the sync always walks the whole
 * layer list. Cropping first moves the C# document and then tells the JavaScript side to clear the
 * overlay, resize, shift masks and redraw, in that order.
 */
using Microsoft.JSInterop;

namespace Evnobex.Components.Tools;

/// <summary>
/// Preset layers, banner lock, mobile tool picks and applying a crop.
/// </summary>
public partial class EvnobexImageEditor
{
    /// <summary>The active banner of a banner document is locked: only selecting is allowed.</summary>
    private bool IsActiveBannerLocked => IsBannerMode && _bannerTemplate?.ActiveBanner?.IsLocked == true;

    /// <summary>
    /// Flips the lock and schedules an auto-save so that the new state is saved. It then calls
    /// StateHasChanged so that the lock shows in the UI.
    /// </summary>
    private Task ToggleBannerLock(BannerFormat banner)
    {
        banner.IsLocked = !banner.IsLocked;
        ScheduleBannerAutoSave();
        StateHasChanged();
        return Task.CompletedTask;
    }

    private Task SelectMobileToolEntry(ToolDef tool) => SetTool(tool.Tool);

    /// <summary>
    /// The mobile tool grid closes before the tool switch, so the picker is already hidden while
    /// SetTool is awaited.
    /// </summary>
    private async Task SelectMobileGridTool(ToolDef tool)
    {
        _mobileToolGrid = false;
        await SetTool(tool.Tool);
    }

    // ── Preset layers ────────────────────────────────────────────────

    /// <summary>Sends every preset layer's settings, place and state to its JS layer.</summary>
    private async Task SyncAllPresetLayersToJs()
    {
        if (!_jsInitialized) return;
        var js = await GetJsModule();
        // i is the layer's place in the full layer list, not its place among presets, so JS gets
        // positions that match _doc.Layers.
        for (int i = 0; i < _doc.Layers.Count; i++)
        {
            var layer = _doc.Layers[i];
            if (!layer.IsPreset) continue;
            // The id goes out in "N" format, which is 32 hex digits with no hyphens.
            await js.InvokeVoidAsync("syncPresetLayer", _canvasRef, new
            {
                id = layer.Id.ToString("N"),
                index = i,
                type = layer.PresetType.ToString(),
                options = layer.PresetOptions,
                time = layer.PresetTime,
                isAnimating = layer.IsAnimating,
                visible = layer.IsVisible,
                opacity = layer.Opacity
            });
        }
    }

    /// <summary>Rebuilds the JS preset layers, e.g. after their order changed.</summary>
    private async Task ReSyncAllPresetLayers()
    {
        if (!_jsInitialized) return;
        // Disposing first removes every JS preset layer, including any whose index no longer
        // matches. The sync then rebuilds each preset from the current list.
        await (await GetJsModule()).InvokeVoidAsync("disposeAllPresetLayers");
        await SyncAllPresetLayersToJs();
    }

    private async Task TogglePresetAnimation(EditorLayer layer)
    {
        layer.IsAnimating = !layer.IsAnimating;
        await SyncAllPresetLayersToJs();
    }

    private async Task TogglePresetLayerVisibility(EditorLayer layer)
    {
        layer.IsVisible = !layer.IsVisible;
        await SyncAllPresetLayersToJs();
        // Visibility also redraws the canvas, unlike the animation toggle, because a hidden layer
        // has to disappear from the rendered image.
        await RenderCanvas();
    }

    // ── Crop ─────────────────────────────────────────────────────────

    /// <summary>Crops the canvas to the confirmed rectangle: everything shifts so its corner becomes the origin.</summary>
    private async Task ApplyCrop()
    {
        _showCropConfirm = false;
        // Example: a pending rectangle at (50, 20) sized 199.6 x 100.2 gives newW 200, newH 100
        // and offsets (-50, -20), so an object at (60, 30) moves to (10, 10). Sizes that round
        // below 1 become 1.
        int oldW = (int)_doc.CanvasWidth, oldH = (int)_doc.CanvasHeight;
        int newW = Math.Max(1, (int)Math.Round(_pendingCropW)), newH = Math.Max(1, (int)Math.Round(_pendingCropH));
        double offsetX = -_pendingCropX, offsetY = -_pendingCropY;

        foreach (var layer in _doc.Layers)
            foreach (var obj in layer.Objects)
            {
                obj.X += offsetX; obj.Y += offsetY;
                // Path points get the same shift, each one replaced by a new PathPoint.
                if (obj is PathObject pt) pt.Points = pt.Points.Select(p => new PathPoint(p.X + offsetX, p.Y + offsetY)).ToList();
            }
        _doc.CanvasWidth = newW;
        _doc.CanvasHeight = newH;

        var js = await GetJsModule();
        await js.InvokeVoidAsync("clearOverlay", _canvasRef);
        // The canvases are resized before masks are shifted. Each mask gets the old and new sizes
        // and the offset, cast to int, and only layers that have a mask and a mask image id are
        // sent.
        await js.InvokeVoidAsync("resize", _canvasRef, _overlayCanvasRef, newW, newH);
        foreach (var layer in _doc.Layers.Where(l => l.HasMask && !string.IsNullOrEmpty(l.MaskImageId)))
            await js.InvokeVoidAsync("shiftMask", layer.MaskImageId!, (int)offsetX, (int)offsetY, oldW, oldH, newW, newH);
        await RenderCanvas();
    }
}
