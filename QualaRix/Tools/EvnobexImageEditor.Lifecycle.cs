using Microsoft.JSInterop;

namespace Evnobex.Components.Tools;

/// <summary>
/// Lifecycle, the JS module, canvas rendering and the object and layer payloads sent to the canvas.
/// </summary>
public partial class EvnobexImageEditor
{
    private const string JsModulePath = "./_content/QualaRix/js/evnobexImageEditor.js";

    /// <summary>Looks the key up in <see cref="CultureState"/>, then in <see cref="EvnobexAppState"/>; the fallback when neither has it.</summary>
    private string L(string key, string fallback)
    {
        var resolved = CultureState?.T(key) ?? EvnobexAppState?.T(key) ?? key;
        return resolved != key ? resolved : fallback;
    }

    protected override void OnInitialized()
    {
        if (_doc.Layers.Count == 0) _doc.AddLayer("Layer 1");
        _tabCounter = 1;
        var tab = new EditorTab { Name = $"Untitled {_tabCounter}", Document = _doc, UndoRedo = _undoRedo };
        _tabs.Add(tab);
        _activeTabId = tab.Id;
        // The editor opens on the New dialog, which also offers opening and importing files.
        OpenNewImageDialog();
    }

    /// <summary>The tool list follows the tool parameters.</summary>
    protected override void OnParametersSet() => BuildToolList();

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender) return;
        _firstRenderComplete = true;
        var js = await GetJsModule();
        _hasFileSystemAccess = await js.InvokeAsync<bool>("hasFileSystemAccess");
        await LoadAdjustmentPanelState();
        // A banner template autosaved in this browser is offered for recovery.
        if (!string.IsNullOrEmpty(await LoadBannerStateFromStorage()))
        {
            _showNewCanvasDialog = false;
            _showBannerRecoveryDialog = true;
        }
        // A host's own document or picture opens in place of the New dialog.
        if (PreloadBptiData is { Length: > 0 } || !string.IsNullOrEmpty(PreloadImageDataUrl))
        {
            _isPreloaded = true;
            _showNewCanvasDialog = false; _documentReady = true; await EnsureJsInitialized();
            if (PreloadBptiData is { Length: > 0 } bpti) await LoadBptiFromBytes(bpti);
            else await OpenImageAsDocument(PreloadImageDataUrl!, "Image", js);
        }
        StateHasChanged();
    }

    private async Task<IJSObjectReference> GetJsModule() =>
        _jsModule ??= await JSRuntime.InvokeAsync<IJSObjectReference>("import", JsModulePath);

    /// <summary>
    /// Starts the canvas in JS once. The canvas is shown when a document is ready, so the component renders first
    /// to put it in the page.
    /// </summary>
    private async Task EnsureJsInitialized()
    {
        if (_jsInitialized) return;
        StateHasChanged();
        await Task.Yield();
        var js = await GetJsModule();
        _dotNetRef ??= DotNetObjectReference.Create(this);
        await js.InvokeVoidAsync("init", _canvasRef, _overlayCanvasRef, (int)_doc.CanvasWidth, (int)_doc.CanvasHeight, _dotNetRef, IsDemoHost());
        _jsInitialized = true;
        await SyncToolAndCursorToJs();
        await UpdateRulers();
    }

    /// <summary>True on the public demo site, where the canvas runs in demo mode.</summary>
    private bool IsDemoHost()
    {
        try
        {
            var host = new Uri(NavigationManager.BaseUri).Host.ToLowerInvariant();
            return host.Contains("demo-host.example") || host.Contains("product-site.example");
        }
        catch (UriFormatException) { return false; }
    }

    public async ValueTask DisposeAsync()
    {
        _bannerAutoSaveCts?.Cancel();
        _bannerAutoSaveCts?.Dispose();
        _bannerAutoSaveCts = null;
        if (_jsModule != null)
        {
            try
            {
                if (_jsInitialized) await _jsModule.InvokeVoidAsync("dispose", _canvasRef);
                await _jsModule.DisposeAsync();
            }
            catch (JSDisconnectedException) { }
        }
        _dotNetRef?.Dispose();
        _fontPickerDotNetRef?.Dispose();
    }

    /// <summary>
    /// Draws the document on the canvas and refreshes what depends on it.
    /// <paramref name="updateThumbnails"/>: refresh layer, history and channel thumbnails (and banner thumbnails after a change);
    /// <paramref name="isDraggingShape"/>: a drag frame, drawn over the snapshots taken at drag start, no thumbnails;
    /// <paramref name="markDirty"/>: the document changed, so a banner template is autosaved;
    /// <paramref name="redraw"/>: re-render the component afterwards;
    /// <paramref name="skipJsRender"/>: leave the canvas itself as it is.
    /// </summary>
    private async Task RenderCanvas(bool updateThumbnails = true, bool isDraggingShape = false, bool markDirty = true,
        bool redraw = true, bool skipJsRender = false)
    {
        if (_jsInitialized)
        {
            var js = await GetJsModule();
            if (!skipJsRender)
            {
                await js.InvokeVoidAsync("render", _canvasRef, new
                {
                    layers = BuildRenderLayers(skipObjectId: false),
                    canvasWidth = _doc.CanvasWidth,
                    canvasHeight = _doc.CanvasHeight,
                    backgroundColor = _doc.BackgroundColor,
                    zoom = _zoom,
                    panX = _panX,
                    panY = _panY,
                    showGrid = _showGrid,
                    gridSize = _gridSize,
                    channels = new { r = _channelR, g = _channelG, b = _channelB, a = _channelA },
                    isDraggingShape,
                    draggedObjectId = isDraggingShape ? _selectedObject?.Id.ToString("N") : null
                });
                // Handles and guides follow the document unless extras are hidden.
                if (_hideExtras)
                {
                    await js.InvokeVoidAsync("setSelectedObjectInfo", _canvasRef, null);
                }
                else
                {
                    await SyncSelectedObjectToJs();
                    await RenderGuides();
                }
            }
            if (updateThumbnails && !isDraggingShape)
            {
                await UpdateLayerThumbnails();
                await CaptureHistoryThumbnail();
                if (_layersPanelTab == "channels") await GenerateChannelThumbnails();
                if (markDirty && IsBannerMode) await UpdateActiveBannerThumbnail();
            }
        }
        if (markDirty && !isDraggingShape) ScheduleBannerAutoSave();
        if (redraw) StateHasChanged();
    }

    /// <summary>
    /// The layers as the canvas draws them, bottom first, in the shape <c>mergeLayers</c> also takes, plus each layer's
    /// id and whether it is a preset layer (drawn by its own JS layer). With <paramref name="skipObjectId"/> the selected
    /// object is left out.
    /// </summary>
    private object[] BuildRenderLayers(bool skipObjectId) => _doc.Layers.Select(layer => (object)new
    {
        id = layer.Id.ToString("N"),
        isPreset = layer.IsPreset,
        visible = layer.IsVisible,
        opacity = layer.Opacity,
        composite = BpttSerializer.BlendModeToComposite(layer.BlendMode),
        children = layer.Objects
            .Where(o => !(skipObjectId && ReferenceEquals(o, _selectedObject)))
            .OrderBy(o => o.ZOrder).Select(SerializeObject).ToArray(),
        hasMask = layer.HasMask && layer.IsMaskVisible,
        maskImageId = layer.MaskImageId,
        maskOffsetX = layer.MaskOffsetX,
        maskOffsetY = layer.MaskOffsetY,
        adjustments = layer.AdjustmentsEnabled && layer.HasAdjustments ? BpttSerializer.SerializeAdjustments(layer) : null,
        effects = layer.AdjustmentsEnabled && layer.Effects?.HasAnyEnabled == true ? BpttSerializer.SerializeLayerEffects(layer.Effects) : null,
        smartFilters = layer.AdjustmentsEnabled
            ? layer.SmartFilters?.Where(f => f.Enabled).Select(f => new
            {
                type = f.Type,
                parameters = f.Parameters,
                opacity = f.Opacity,
                blendMode = f.BlendMode
            }).ToArray()
            : null
    }).ToArray();

    /// <summary>The index in <see cref="BuildRenderLayers"/> of the layer holding the object, or -1.</summary>
    private int ComputeDraggedLayerIndex(EditorObject obj) => _doc.Layers.FindIndex(l => l.Objects.Contains(obj));

    /// <summary>
    /// An object as the canvas draws it: <see cref="BpttSerializer.SerializeObjectForJs"/>, with the text's font URL,
    /// the path it follows and whether it is being edited in place, and the web component's id.
    /// </summary>
    private object SerializeObject(EditorObject obj) => obj switch
    {
        TextObject t => new
        {
            type = "text",
            id = t.Id.ToString("N"),
            x = t.X, y = t.Y, width = t.Width, height = t.Height,
            rotation = t.Rotation, opacity = t.Opacity,
            skewX = t.SkewX, skewY = t.SkewY,
            isLocked = false, dragMode = "move",
            text = t.Text,
            fontFamily = t.FontFamily,
            fontSize = t.FontSize,
            fontWeight = t.FontWeight,
            fontStyle = t.FontStyle,
            color = t.Color,
            textAlign = t.TextAlign,
            fontUrl = t.FontUrl,
            letterSpacing = 0,
            underline = false,
            textShadow = (object?)null,
            autoFitText = t.AutoFitText,
            attachedPath = GetAttachedPathData(t),
            pathTextOffset = t.PathTextOffset,
            pathTextReverse = t.PathTextReverse,
            isEditing = _isInlineEditing && _inlineEditingObjId == t.Id
        },
        WebComponentObject w => new
        {
            type = "webcomponent",
            id = w.Id.ToString("N"),
            x = w.X, y = w.Y, width = w.Width, height = w.Height,
            rotation = w.Rotation, opacity = w.Opacity,
            skewX = w.SkewX, skewY = w.SkewY,
            isLocked = false, dragMode = "move",
            componentType = w.ComponentType.ToString(),
            label = w.Label,
            placeholder = w.Placeholder,
            value = w.Value,
            backgroundColor = w.BackgroundColor,
            borderColor = w.BorderColor,
            textColor = w.TextColor,
            accentColor = w.AccentColor,
            borderWidth = w.BorderWidth,
            borderRadius = w.BorderRadius,
            borderStyle = w.BorderStyle,
            fontSize = w.FontSize,
            progress = w.Progress,
            isChecked = w.IsChecked,
            options = w.Options.ToArray(),
            selectedIndex = w.SelectedIndex
        },
        _ => BpttSerializer.SerializeObjectForJs(obj)
    };
}
