/*
 * Adds offline map-tile storage to a cascading parent map. The user draws a rectangle, picks a
 * zoom range, sees a tile and byte estimate, and starts a download. A JavaScript module performs
 * the download and keeps the saved areas, which are listed in a panel and drawn on the map as
 * dashed outlines. OnInitialized registers an adapter plugin with the map; when the map reports it
 * is initialized, InitializePlugin imports the module, passes it a .NET reference and loads the
 * stored areas. The module calls back OnSelectionCompleteJs and OnDownloadProgressJs, which set
 * the state fields that BuildRenderTree reads. ConfirmSelection writes area metadata once before
 * the download and again after it.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Evnobex.Components.Common;

namespace Evnobex.Components.Controls;

/// <summary>
/// Implements IAsyncDisposable because teardown has to await shape removal on the map and calls
/// into the JS module.
/// </summary>
public class EvnobexMapOfflineStorage : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Assigned by dependency injection before any lifecycle method runs, so the null-forgiving
    /// default is never read.
    /// </summary>
    [Inject] IJSRuntime JSRuntime { get; set; } = null!;

    /// <summary>
    /// Read only by BuildRenderTree: when false, no controls are rendered, but the JS module is
    /// still initialized and saved-area outlines are still drawn.
    /// </summary>
    [Parameter] public bool Enabled { get; set; } = true;
    /// <summary>
    /// When false, ShowSavedAreaOutlines returns before touching any shapes, so no outlines are
    /// added and any already drawn are left in place.
    /// </summary>
    [Parameter] public bool ShowSavedAreas { get; set; } = true;
    /// <summary>
    /// Width of the initial zoom range around the zoom at which the selection finished. With zoom
    /// 12 and offset 2 the range is 10–14; with zoom 1 the lower end is clamped to the provider
    /// minimum, giving 0–3.
    /// </summary>
    [Parameter] public int ZoomRangeOffset { get; set; } = 2;
    /// <summary>
    /// An estimate above this limit shows a warning, disables the Download button, and makes
    /// ConfirmSelection return without saving anything.
    /// </summary>
    [Parameter] public int MaxTilesPerDownload { get; set; } = 5000;
    /// <summary>
    /// Raised after the second metadata save, carrying the final byte count and completion flag
    /// returned by the download.
    /// </summary>
    [Parameter] public EventCallback<EvnobexOfflineArea> OnAreaSaved { get; set; }
    /// <summary>
    /// Raised only when the removed id was present in the local list of saved areas.
    /// </summary>
    [Parameter] public EventCallback<EvnobexOfflineArea> OnAreaRemoved { get; set; }
    /// <summary>
    /// Raised for every progress report from the JS module, including the final report and any
    /// error report.
    /// </summary>
    [Parameter] public EventCallback<EvnobexOfflineDownloadProgress> OnDownloadProgress { get; set; }
    /// <summary>
    /// The two selection colors are sent to the JS module only inside the init call.
    /// </summary>
    [Parameter] public string SelectionStrokeColor { get; set; } = "#1976d2";
    [Parameter] public string SelectionFillColor { get; set; } = "rgba(25,118,210,0.15)";
    /// <summary>
    /// The two saved-area colors are applied when AddSavedAreaOutline builds each outline polygon.
    /// </summary>
    [Parameter] public string SavedAreaStrokeColor { get; set; } = "#4caf50";
    [Parameter] public string SavedAreaFillColor { get; set; } = "rgba(76,175,80,0.1)";

    /// <summary>
    /// Without a parent map no plugin is registered, so the JS module is never loaded and only the
    /// style block is rendered.
    /// </summary>
    [CascadingParameter] public EvnobexMap? ParentMap { get; set; }
    [CascadingParameter] public EvnobexRootComponentBase? EvnobexAppState { get; set; }
    [CascadingParameter] public EvnobexCultureState? CultureState { get; set; }

    /// <summary>
    /// Returns the first non-null translation, asking the culture state first and the root app
    /// state second, and falls back to the literal text when neither provides one.
    /// </summary>
    private string L(string key, string fallback) =>
        CultureState?.T(key) ?? EvnobexAppState?.T(key) ?? fallback;

    /// <summary>
    /// The id is "evnobex-offline-" plus 32 hex digits and is unique per instance; the adapter reports
    /// it as PluginId.
    /// </summary>
    private string _pluginId = $"evnobex-offline-{Guid.NewGuid():N}";
    /// <summary>
    /// Null until InitializePlugin imports the module; most public and JS-facing methods return
    /// early while it is null.
    /// </summary>
    private IJSObjectReference? _jsModule;
    /// <summary>
    /// Created once and handed to the JS module so it can call the JSInvokable methods; disposed in
    /// DisposeAsync.
    /// </summary>
    private DotNetObjectReference<EvnobexMapOfflineStorage>? _dotNetRef;
    /// <summary>
    /// Kept so that the same instance can be unregistered from the map during disposal.
    /// </summary>
    private OfflineStoragePlugin? _pluginAdapter;
    /// <summary>
    /// Set only after the JS init call has completed; it gates all rendered controls and
    /// StartSelection.
    /// </summary>
    private bool _mapReady;

    // Selection state
    private bool _selectionMode;
    /// <summary>
    /// True while the confirmation panel is shown; the panel also needs _selectedBounds to be
    /// non-null.
    /// </summary>
    private bool _showConfirmation;
    /// <summary>
    /// Corners of the drawn rectangle. Cleared by CancelSelection, which hides the confirmation
    /// panel.
    /// </summary>
    private EvnobexLatLngBounds? _selectedBounds;
    private int _selectedZoom;
    /// <summary>
    /// Reset to empty after each completed selection; a blank or whitespace name is replaced by a
    /// numbered default in ConfirmSelection.
    /// </summary>
    private string _areaName = "";
    /// <summary>
    /// The zoom range being confirmed, kept within the provider's zoom limits by
    /// OnSelectionCompleteJs and AdjustZoom.
    /// </summary>
    private int _confirmMinZoom;
    private int _confirmMaxZoom;
    /// <summary>
    /// Both estimate values come from the module's calculateTileInfo call.
    /// </summary>
    private int _estimatedTileCount;
    private long _estimatedBytes;

    // Download state
    private bool _downloading;
    private string? _downloadingAreaId;
    /// <summary>
    /// Progress numbers shown by the progress bar. They start from the estimate and are overwritten
    /// by each JS progress report.
    /// </summary>
    private int _downloadProgress;
    private int _downloadTotal;

    // Saved areas state
    private List<EvnobexOfflineArea> _savedAreas = new();
    /// <summary>
    /// Toggled by the panel button; each time the panel opens, the saved areas are reloaded from
    /// the JS module.
    /// </summary>
    private bool _panelOpen;
    /// <summary>
    /// The sum of BytesStored over the local list, recomputed after every reload and every removal.
    /// </summary>
    private long _totalStorageUsed;
    /// <summary>
    /// Id of the single row that currently shows Delete and Cancel. Clicking another row's trash
    /// icon moves the confirmation to that row.
    /// </summary>
    private string? _deleteConfirmId;

    // Tracking outline shapes for saved areas
    private readonly Dictionary<string, string> _areaShapeIds = new();

    // ── Rendering ──

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Until the JS module is initialized no interactive controls are drawn, so no handler can
        // run against a missing module.
        if (Enabled && _mapReady)
        {
            if (_selectionMode)
                RenderSelectionHint(builder);

            // Both checks are needed because the confirmation panel reads the selected bounds.
            if (_showConfirmation && _selectedBounds is not null)
                RenderConfirmPanel(builder);

            if (_downloading)
                RenderProgressBar(builder);

            // The toggle button is always present once the map is ready; only the panel itself
            // depends on _panelOpen.
            RenderPanelToggle(builder);

            if (_panelOpen)
                RenderPanel(builder);
        }

        // The style block is emitted on every render, even when Enabled is false or the map is not
        // ready. Its sequence number, 174, lies outside the ranges used by the render helpers.
        builder.AddMarkupContent(174, OfflineStorageStyles);
    }

    /// <summary>
    /// Banner shown while the user is drawing; its Cancel button leaves selection mode through
    /// CancelSelection.
    /// </summary>
    private void RenderSelectionHint(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "evnobex-offline-selection-hint");
        builder.OpenElement(2, "span");
        builder.AddContent(3, L("Map_DrawSelection", "Draw a rectangle to select area"));
        builder.CloseElement();
        builder.OpenElement(5, "button");
        builder.AddAttribute(6, "type", "button");
        builder.AddAttribute(7, "class", "evnobex-offline-cancel-btn");
        builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelSelection));
        builder.AddContent(9, L("Cancel", "Cancel"));
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Shows the name field, the zoom range controls, the tile and byte estimate, and the Cancel
    /// and Download buttons for the rectangle just drawn.
    /// </summary>
    private void RenderConfirmPanel(RenderTreeBuilder builder)
    {
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "evnobex-offline-confirm-panel");
        // Stops click propagation so clicks inside the panel do not reach handlers on the map
        // behind it.
        builder.AddEventStopPropagationAttribute(12, "onclick", true);

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "evnobex-offline-confirm-header");
        builder.AddContent(15, L("Map_ConfirmOfflineArea", "Save Offline Area"));
        builder.CloseElement();

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "evnobex-offline-confirm-body");

        // Name field
        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "evnobex-offline-field");
        builder.OpenElement(21, "label");
        builder.AddContent(22, L("Map_AreaName", "Name (optional)"));
        builder.CloseElement();
        builder.OpenElement(24, "input");
        builder.AddAttribute(25, "type", "text");
        builder.AddAttribute(26, "class", "evnobex-offline-input");
        builder.AddAttribute(27, "placeholder", L("Map_AreaNamePlaceholder", "e.g. City Center"));
        // These lines and the following two are the hand-written form of @bind: the value is
        // formatted, onchange writes _areaName, and SetUpdatesAttributeName tells the renderer
        // that the element itself updates "value".
        builder.AddAttribute(28, "value", BindConverter.FormatValue(_areaName));
        builder.AddAttribute(29, "onchange", EventCallback.Factory.CreateBinder(this, value => _areaName = value, _areaName));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        // Zoom range picker
        var providerMin = ParentMap?.TileProvider?.MinZoom ?? 0;
        var providerMax = ParentMap?.TileProvider?.MaxZoom ?? 19;
        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "evnobex-offline-zoom-picker");
        builder.OpenElement(33, "label");
        builder.AddContent(34, L("Map_ZoomRange", "Zoom range"));
        builder.CloseElement();
        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "evnobex-offline-zoom-controls");
        builder.OpenElement(38, "button");
        builder.AddAttribute(39, "type", "button");
        builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AdjustZoom(-1)));
        // The minus button only lowers the minimum zoom and is disabled once that reaches the
        // provider minimum.
        builder.AddAttribute(41, "disabled", _confirmMinZoom <= providerMin);
        builder.AddMarkupContent(42, "−");
        builder.CloseElement();
        builder.OpenElement(44, "span");
        builder.AddContent(45, _confirmMinZoom);
        builder.AddMarkupContent(46, " – ");
        builder.AddContent(47, _confirmMaxZoom);
        builder.CloseElement();
        builder.OpenElement(49, "button");
        builder.AddAttribute(50, "type", "button");
        builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AdjustZoom(1)));
        // The plus button only raises the maximum zoom and is disabled once that reaches the
        // provider maximum.
        builder.AddAttribute(52, "disabled", _confirmMaxZoom >= providerMax);
        builder.AddContent(53, "+");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Estimate
        builder.OpenElement(55, "div");
        builder.AddAttribute(56, "class", "evnobex-offline-estimate");
        builder.OpenElement(57, "div");
        builder.OpenElement(58, "strong");
        builder.AddContent(59, _estimatedTileCount);
        builder.CloseElement();
        builder.AddContent(60, " ");
        builder.AddContent(61, L("Map_Tiles", "tiles"));
        builder.CloseElement();
        builder.OpenElement(63, "div");
        builder.AddContent(64, "~");
        builder.AddContent(65, FormatBytes(_estimatedBytes));
        builder.CloseElement();
        builder.CloseElement();

        // The warning and the disabled Download button use the same comparison, so they appear
        // together.
        if (_estimatedTileCount > MaxTilesPerDownload)
        {
            builder.OpenElement(66, "div");
            builder.AddAttribute(67, "class", "evnobex-offline-warning");
            builder.AddContent(68, L("Map_TooManyTiles", "Too many tiles. Reduce zoom range."));
            builder.CloseElement();
        }
        builder.CloseElement();

        // Footer
        builder.OpenElement(70, "div");
        builder.AddAttribute(71, "class", "evnobex-offline-confirm-footer");
        builder.OpenElement(72, "button");
        builder.AddAttribute(73, "type", "button");
        builder.AddAttribute(74, "class", "evnobex-offline-btn evnobex-offline-btn-cancel");
        builder.AddAttribute(75, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelSelection));
        builder.AddContent(76, L("Cancel", "Cancel"));
        builder.CloseElement();
        builder.OpenElement(78, "button");
        builder.AddAttribute(79, "type", "button");
        builder.AddAttribute(80, "class", "evnobex-offline-btn evnobex-offline-btn-confirm");
        builder.AddAttribute(81, "disabled", _estimatedTileCount > MaxTilesPerDownload);
        builder.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmSelection));
        builder.AddContent(83, L("Map_DownloadTiles", "Download"));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderProgressBar(RenderTreeBuilder builder)
    {
        // For example, 250 of 1000 tiles gives 25.0. A total of 0 yields 0 instead of dividing by
        // zero.
        var percent = _downloadTotal > 0 ? (double)_downloadProgress / _downloadTotal * 100 : 0;
        builder.OpenElement(84, "div");
        builder.AddAttribute(85, "class", "evnobex-offline-progress-bar");
        builder.OpenElement(86, "div");
        builder.AddAttribute(87, "class", "evnobex-offline-progress-fill");
        // Formatted with the invariant culture so the CSS width always uses a dot, such as
        // "25.0%"; a comma separator would produce an invalid width.
        builder.AddAttribute(88, "style", $"width: {percent.ToString("F1", CultureInfo.InvariantCulture)}%");
        builder.CloseElement();
        builder.OpenElement(90, "span");
        builder.AddAttribute(91, "class", "evnobex-offline-progress-text");
        builder.AddContent(92, _downloadProgress);
        builder.AddContent(93, " / ");
        builder.AddContent(94, _downloadTotal);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Fixed-position button that opens and closes the saved-areas panel.
    /// </summary>
    private void RenderPanelToggle(RenderTreeBuilder builder)
    {
        builder.OpenElement(95, "button");
        builder.AddAttribute(96, "type", "button");
        builder.AddAttribute(97, "class", "evnobex-offline-panel-toggle");
        builder.AddAttribute(98, "title", L("Map_OfflineAreas", "Offline Areas"));
        builder.AddAttribute(99, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TogglePanel));
        // Stops click propagation so toggling the panel does not also count as a click on the map.
        builder.AddEventStopPropagationAttribute(100, "onclick", true);
        // Inline SVG icon for the toggle button, drawn with the current text color.
        builder.AddMarkupContent(101,
            "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" width=\"18\" height=\"18\">" +
            "<path d=\"M21 15v4a2 2 0 0 1-2 2H5a2 2 0 0 1-2-2v-4\"></path>\n" +
            "<polyline points=\"7 10 12 15 17 10\"></polyline>\n" +
            "<line x1=\"12\" y1=\"15\" x2=\"12\" y2=\"3\"></line></svg>");
        builder.CloseElement();
    }

    /// <summary>
    /// The panel has a header with a close button, a body listing the saved areas or an empty
    /// message, and a footer with total storage and the Add Area button.
    /// </summary>
    private void RenderPanel(RenderTreeBuilder builder)
    {
        builder.OpenElement(102, "div");
        builder.AddAttribute(103, "class", "evnobex-offline-panel");
        builder.AddEventStopPropagationAttribute(104, "onclick", true);

        // Header
        builder.OpenElement(105, "div");
        builder.AddAttribute(106, "class", "evnobex-offline-panel-header");
        builder.OpenElement(107, "span");
        builder.AddContent(108, L("Map_OfflineAreas", "Offline Areas"));
        builder.CloseElement();
        builder.OpenElement(110, "button");
        builder.AddAttribute(111, "type", "button");
        builder.AddAttribute(112, "class", "evnobex-offline-panel-close");
        // Closes the panel by clearing the flag; Blazor re-renders after the click handler
        // returns.
        builder.AddAttribute(113, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _panelOpen = false));
        builder.AddMarkupContent(114, "×");
        builder.CloseElement();
        builder.CloseElement();

        // Body
        builder.OpenElement(116, "div");
        builder.AddAttribute(117, "class", "evnobex-offline-panel-body");
        if (_savedAreas.Count == 0)
        {
            builder.OpenElement(118, "div");
            builder.AddAttribute(119, "class", "evnobex-offline-empty");
            builder.AddContent(120, L("Map_NoOfflineAreas", "No saved areas"));
            builder.CloseElement();
        }
        else
        {
            // Rows are rendered from the local list, which TogglePanel reloads each time the panel
            // opens.
            foreach (var area in _savedAreas)
                RenderAreaItem(builder, area);
        }
        builder.CloseElement();

        // Footer
        builder.OpenElement(160, "div");
        builder.AddAttribute(161, "class", "evnobex-offline-panel-footer");
        builder.OpenElement(162, "span");
        builder.AddContent(163, L("Map_TotalStorage", "Total"));
        builder.AddContent(164, ": ");
        builder.AddContent(165, FormatBytes(_totalStorageUsed));
        builder.CloseElement();
        builder.OpenElement(167, "button");
        builder.AddAttribute(168, "type", "button");
        builder.AddAttribute(169, "class", "evnobex-offline-btn evnobex-offline-btn-primary");
        // Disabled under the same conditions StartSelection checks, so the button and the method
        // agree.
        builder.AddAttribute(170, "disabled", _downloading || _selectionMode);
        builder.AddAttribute(171, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartSelection));
        builder.AddMarkupContent(172, "\n                    + ");
        builder.AddContent(173, L("Map_AddArea", "Add Area"));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// A single saved-area row. Clicking the info block fits the map to the area, and the trash
    /// icon starts a two-step delete.
    /// </summary>
    private void RenderAreaItem(RenderTreeBuilder builder, EvnobexOfflineArea area)
    {
        builder.OpenElement(121, "div");
        builder.AddAttribute(122, "class", "evnobex-offline-area-item");

        builder.OpenElement(123, "div");
        builder.AddAttribute(124, "class", "evnobex-offline-area-info");
        // The lambda captures this row's area, so each row fits the map to its own bounds.
        builder.AddAttribute(125, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => FitToArea(area)));
        builder.OpenElement(126, "div");
        builder.AddAttribute(127, "class", "evnobex-offline-area-name");
        builder.AddContent(128, area.Name);
        builder.CloseElement();
        builder.OpenElement(130, "div");
        builder.AddAttribute(131, "class", "evnobex-offline-area-meta");
        builder.AddContent(132, area.TileCount);
        builder.AddContent(133, " ");
        builder.AddContent(134, L("Map_Tiles", "tiles"));
        builder.AddMarkupContent(135, " · ");
        builder.AddContent(136, FormatBytes(area.BytesStored));
        // Areas whose download did not finish, including ones still saved with their first
        // metadata, are marked incomplete.
        if (!area.DownloadComplete)
        {
            builder.OpenElement(137, "span");
            builder.AddAttribute(138, "class", "evnobex-offline-incomplete");
            builder.AddContent(139, L("Map_Incomplete", "(incomplete)"));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // The first click only records the id. The row then shows Delete, which removes the area
        // through ConfirmDelete, and Cancel, which clears the id.
        if (_deleteConfirmId == area.Id)
        {
            builder.OpenElement(140, "div");
            builder.AddAttribute(141, "class", "evnobex-offline-delete-confirm");
            builder.OpenElement(142, "button");
            builder.AddAttribute(143, "type", "button");
            builder.AddAttribute(144, "class", "evnobex-offline-btn-sm evnobex-offline-btn-danger");
            builder.AddAttribute(145, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ConfirmDelete(area.Id)));
            builder.AddContent(146, L("Map_ConfirmDelete", "Delete"));
            builder.CloseElement();
            builder.OpenElement(148, "button");
            builder.AddAttribute(149, "type", "button");
            builder.AddAttribute(150, "class", "evnobex-offline-btn-sm");
            builder.AddAttribute(151, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _deleteConfirmId = null));
            builder.AddContent(152, L("Cancel", "Cancel"));
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(153, "button");
            builder.AddAttribute(154, "type", "button");
            builder.AddAttribute(155, "class", "evnobex-offline-delete-btn");
            builder.AddAttribute(156, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _deleteConfirmId = area.Id));
            builder.AddAttribute(157, "title", L("Delete", "Delete"));
            builder.AddMarkupContent(158,
                "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" width=\"14\" height=\"14\">" +
                "<polyline points=\"3 6 5 6 21 6\"></polyline>\n" +
                "<path d=\"M19 6l-1 14a2 2 0 0 1-2 2H8a2 2 0 0 1-2-2L5 6\"></path>\n" +
                "<path d=\"M10 11v6M14 11v6\"></path></svg>");
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Registers the adapter with the map; the map later calls OnMapInitialized on it, and that
    /// call is what runs InitializePlugin.
    /// </summary>
    protected override void OnInitialized()
    {
        _pluginAdapter = new OfflineStoragePlugin(this);
        ParentMap?.RegisterPlugin(_pluginAdapter);
    }

    /// <summary>
    /// Connects the component to the map's JS side. Safe to call more than once because the module
    /// import and the .NET reference are both created only once.
    /// </summary>
    private async Task InitializePlugin()
    {
        // Returns if the map's own JS module is not yet loaded, since init needs it as an
        // argument.
        if (ParentMap?.MapJsModule is null) return;

        if (_jsModule is null)
            _jsModule = await JSRuntime.InvokeAsync<IJSObjectReference>("import",
                "./_content/QualaRix/js/evnobexMapOfflineStorage.js");

        _dotNetRef ??= DotNetObjectReference.Create(this);
        // init receives the map container id, the .NET reference for callbacks, the map's JS
        // module, and options. Both URL options carry the provider's UrlTemplate, or an empty
        // string when there is no provider.
        await _jsModule.InvokeVoidAsync("init", ParentMap.MapContainerId, _dotNetRef, ParentMap.MapJsModule,
            new
            {
                providerUrl = ParentMap.TileProvider?.UrlTemplate ?? "",
                subdomains = ParentMap.TileProvider?.Subdomains ?? Array.Empty<string>(),
                tileUrlTemplate = ParentMap.TileProvider?.UrlTemplate ?? "",
                selectionStrokeColor = SelectionStrokeColor,
                selectionFillColor = SelectionFillColor
            });

        // Marked ready before the saved areas are loaded, so the first re-render shows the
        // controls together with the loaded list.
        _mapReady = true;
        await RefreshSavedAreas();
        await ShowSavedAreaOutlines();
        // Goes through InvokeAsync because this runs from the map's plugin callback rather than
        // from one of this component's event handlers.
        await InvokeAsync(StateHasChanged);
    }

    // ── Public API ──

    public async Task StartSelection()
    {
        // Does nothing before initialization or while a download is running.
        if (!_mapReady || _jsModule is null || _downloading) return;
        _selectionMode = true;
        _showConfirmation = false;
        // ParentMap is non-null here because _mapReady is set only after InitializePlugin has
        // checked the map.
        await _jsModule.InvokeVoidAsync("enterSelectionMode", ParentMap!.MapContainerId);
        StateHasChanged();
    }

    /// <summary>
    /// Used by both the selection hint and the confirmation panel. Clearing the bounds also
    /// prevents the panel from rendering again.
    /// </summary>
    public async Task CancelSelection()
    {
        _selectionMode = false;
        _showConfirmation = false;
        _selectedBounds = null;
        if (_jsModule is not null)
            await _jsModule.InvokeVoidAsync("exitSelectionMode", ParentMap!.MapContainerId);
        StateHasChanged();
    }

    /// <summary>
    /// Reloads the list from the JS module first. The returned wrapper views the current list
    /// instance, which a later reload replaces.
    /// </summary>
    public async Task<IReadOnlyList<EvnobexOfflineArea>> GetSavedAreas()
    {
        await RefreshSavedAreas();
        return _savedAreas.AsReadOnly();
    }

    /// <summary>
    /// The area is deleted from JS storage first, then its outline is removed, then the local list
    /// and total are updated, and only then are listeners notified.
    /// </summary>
    public async Task RemoveArea(string areaId)
    {
        if (_jsModule is null) return;
        await _jsModule.InvokeVoidAsync("removeArea", areaId);
        await RemoveSavedAreaOutline(areaId);
        // The removed area is captured before RemoveAll, so OnAreaRemoved still receives it.
        var removed = _savedAreas.FirstOrDefault(a => a.Id == areaId);
        _savedAreas.RemoveAll(a => a.Id == areaId);
        _totalStorageUsed = _savedAreas.Sum(a => a.BytesStored);
        if (removed is not null && OnAreaRemoved.HasDelegate)
            await OnAreaRemoved.InvokeAsync(removed);
        StateHasChanged();
    }

    /// <summary>
    /// Asks the JS module directly instead of returning the cached _totalStorageUsed; returns 0
    /// before initialization.
    /// </summary>
    public async Task<long> GetStorageUsed()
    {
        if (_jsModule is null) return 0;
        return await _jsModule.InvokeAsync<long>("getStorageUsed");
    }

    // ── Called from JS ──

    [JSInvokable]
    public async Task OnSelectionCompleteJs(double south, double west, double north, double east,
        int zoom, double rx, double ry, double rw, double rh)
    {
        // Called by the JS module when the rectangle is finished. The south-west and north-east
        // corners become the selected bounds.
        _selectedBounds = new EvnobexLatLngBounds(
            new EvnobexLatLng(south, west),
            new EvnobexLatLng(north, east));
        _selectedZoom = zoom;

        var providerMin = ParentMap?.TileProvider?.MinZoom ?? 0;
        var providerMax = ParentMap?.TileProvider?.MaxZoom ?? 19;
        // The range starts as zoom ± ZoomRangeOffset, clamped to the provider limits. For example,
        // zoom 18 with offset 2 and maximum 19 gives 16–19.
        _confirmMinZoom = Math.Max(providerMin, zoom - ZoomRangeOffset);
        _confirmMaxZoom = Math.Min(providerMax, zoom + ZoomRangeOffset);

        // The estimate is awaited before the panel is shown, so the panel opens with its numbers
        // already filled in.
        await UpdateTileEstimate();
        _selectionMode = false;
        _showConfirmation = true;
        _areaName = "";
        // Re-rendered through InvokeAsync because this method is entered from JS.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Sends the rectangle's corners and the current zoom range to the module and stores the tile
    /// count and estimated bytes it returns.
    /// </summary>
    private async Task UpdateTileEstimate()
    {
        if (_jsModule is null || _selectedBounds is null) return;
        var result = await _jsModule.InvokeAsync<TileInfo>("calculateTileInfo", new
        {
            southWestLat = _selectedBounds.SouthWest.Lat,
            southWestLng = _selectedBounds.SouthWest.Lng,
            northEastLat = _selectedBounds.NorthEast.Lat,
            northEastLng = _selectedBounds.NorthEast.Lng
        }, _confirmMinZoom, _confirmMaxZoom);
        _estimatedTileCount = result.Count;
        _estimatedBytes = result.EstimatedBytes;
    }

    private async Task ConfirmSelection()
    {
        // Re-checks the limit even though the Download button is disabled above it, so a call made
        // any other way also stops here.
        if (_jsModule is null || _selectedBounds is null) return;
        if (_estimatedTileCount > MaxTilesPerDownload) return;

        // A new 32-digit hex id without dashes; the outline shape id and both metadata saves are
        // keyed by it.
        var areaId = Guid.NewGuid().ToString("N");
        var providerUrl = ParentMap?.TileProvider?.UrlTemplate ?? "";
        // A blank name becomes "Area" plus one more than the number of saved areas, such as "Area
        // 4" when three exist. Other names are trimmed. Bytes start at 0 and the area starts
        // incomplete.
        var area = new EvnobexOfflineArea(
            areaId,
            string.IsNullOrWhiteSpace(_areaName) ? $"Area {_savedAreas.Count + 1}" : _areaName.Trim(),
            providerUrl,
            _selectedBounds,
            _confirmMinZoom,
            _confirmMaxZoom,
            _estimatedTileCount,
            0,
            DateTime.UtcNow,
            false);

        // Saved before the download begins, so an interrupted download still leaves a stored area
        // that loads with DownloadComplete false.
        await _jsModule.InvokeVoidAsync("saveAreaMetadata", new
        {
            id = area.Id,
            name = area.Name,
            providerUrl = area.ProviderUrl,
            bounds = new { south = area.Bounds.South, west = area.Bounds.West, north = area.Bounds.North, east = area.Bounds.East },
            minZoom = area.MinZoom,
            maxZoom = area.MaxZoom,
            tileCount = area.TileCount,
            bytesStored = 0L,
            createdAt = new DateTimeOffset(area.CreatedAt).ToUnixTimeMilliseconds(),
            downloadComplete = false
        });

        // Added to the local list right away so the panel shows the area during the download.
        _savedAreas.Add(area);
        _showConfirmation = false;
        _downloading = true;
        _downloadingAreaId = areaId;
        _downloadProgress = 0;
        // The total starts from the estimate; progress callbacks replace it with the module's own
        // counts.
        _downloadTotal = _estimatedTileCount;

        await _jsModule.InvokeVoidAsync("clearSelectionOverlay", ParentMap!.MapContainerId);
        await _jsModule.InvokeVoidAsync("exitSelectionMode", ParentMap!.MapContainerId);
        // Renders the progress bar before the long startDownload await below.
        StateHasChanged();

        // Awaits the whole download. Meanwhile OnDownloadProgressJs updates the progress and
        // clears _downloading when a report marks it complete or failed.
        var result = await _jsModule.InvokeAsync<DownloadResult>("startDownload",
            ParentMap!.MapContainerId, areaId, new
            {
                south = _selectedBounds.South,
                west = _selectedBounds.West,
                north = _selectedBounds.North,
                east = _selectedBounds.East
            },
            _confirmMinZoom, _confirmMaxZoom);

        // A non-destructive copy of the record with the final byte count and completion flag from
        // the download.
        var updatedArea = area with { BytesStored = result.BytesStored, DownloadComplete = result.Complete };
        // Saved again under the same id with the final values, followed by a reload so the local
        // list matches storage.
        await _jsModule.InvokeVoidAsync("saveAreaMetadata", new
        {
            id = updatedArea.Id,
            name = updatedArea.Name,
            providerUrl = updatedArea.ProviderUrl,
            bounds = new { south = updatedArea.Bounds.South, west = updatedArea.Bounds.West, north = updatedArea.Bounds.North, east = updatedArea.Bounds.East },
            minZoom = updatedArea.MinZoom,
            maxZoom = updatedArea.MaxZoom,
            tileCount = updatedArea.TileCount,
            bytesStored = updatedArea.BytesStored,
            createdAt = new DateTimeOffset(updatedArea.CreatedAt).ToUnixTimeMilliseconds(),
            downloadComplete = updatedArea.DownloadComplete
        });

        await RefreshSavedAreas();
        await ShowSavedAreaOutlines();

        if (OnAreaSaved.HasDelegate)
            await OnAreaSaved.InvokeAsync(updatedArea);
    }

    // ── Saved areas ──

    private async Task RefreshSavedAreas()
    {
        // Replaces the local list with the module's stored areas and recomputes the total.
        if (_jsModule is null) return;
        var jsAreas = await _jsModule.InvokeAsync<List<JsAreaData>>("loadAreas");
        // The creation time arrives as Unix milliseconds and is converted back to a UTC DateTime,
        // the reverse of the conversion used when saving.
        _savedAreas = jsAreas.Select(a => new EvnobexOfflineArea(
            a.Id, a.Name, a.ProviderUrl,
            new EvnobexLatLngBounds(
                new EvnobexLatLng(a.Bounds.South, a.Bounds.West),
                new EvnobexLatLng(a.Bounds.North, a.Bounds.East)),
            a.MinZoom, a.MaxZoom, a.TileCount, a.BytesStored,
            DateTimeOffset.FromUnixTimeMilliseconds(a.CreatedAt).UtcDateTime,
            a.DownloadComplete)).ToList();
        _totalStorageUsed = _savedAreas.Sum(a => a.BytesStored);
    }

    /// <summary>
    /// Rebuilds every outline: all tracked shapes are removed and then one is added for each saved
    /// area, so deleted areas leave no stale outlines.
    /// </summary>
    private async Task ShowSavedAreaOutlines()
    {
        // With ShowSavedAreas false this returns before removing anything, so outlines already
        // drawn stay on the map.
        if (ParentMap is null || !ShowSavedAreas) return;

        foreach (var shapeId in _areaShapeIds.Values)
            await ParentMap.RemoveShape(shapeId);
        _areaShapeIds.Clear();

        foreach (var area in _savedAreas)
            await AddSavedAreaOutline(area);
    }

    /// <summary>
    /// Draws the area as a dashed rectangle using the component's saved-area colors, with the area
    /// name shown as a label on hover.
    /// </summary>
    private async Task AddSavedAreaOutline(EvnobexOfflineArea area)
    {
        if (ParentMap is null) return;
        // The corners run south-west, north-west, north-east, south-east, and the shape id is
        // derived from the area id so it can be found again.
        var polygon = new EvnobexMapPolygon
        {
            Id = $"offline-area-{area.Id}",
            Points = new List<EvnobexLatLng>
            {
                new(area.Bounds.South, area.Bounds.West),
                new(area.Bounds.North, area.Bounds.West),
                new(area.Bounds.North, area.Bounds.East),
                new(area.Bounds.South, area.Bounds.East)
            },
            StrokeColor = SavedAreaStrokeColor,
            StrokeWeight = 2,
            StrokeOpacity = 0.8,
            DashArray = "8 4",
            FillColor = SavedAreaFillColor,
            FillOpacity = 0.1,
            Label = area.Name,
            LabelShowMode = EvnobexMapLabelShowMode.Hover
        };
        await ParentMap.AddShape(polygon);
        // Maps the area id to its shape id for RemoveSavedAreaOutline and for disposal.
        _areaShapeIds[area.Id] = polygon.Id;
    }

    /// <summary>
    /// Does nothing when the area has no tracked outline, for example when ShowSavedAreas is false.
    /// </summary>
    private async Task RemoveSavedAreaOutline(string areaId)
    {
        if (ParentMap is null || !_areaShapeIds.TryGetValue(areaId, out var shapeId)) return;
        await ParentMap.RemoveShape(shapeId);
        _areaShapeIds.Remove(areaId);
    }

    /// <summary>
    /// Moves the map so the clicked saved area's bounds fill the view.
    /// </summary>
    private async Task FitToArea(EvnobexOfflineArea area)
    {
        if (ParentMap is null) return;
        await ParentMap.FitBounds(area.Bounds);
    }

    // ── Panel & UI helpers ──

    private void AdjustZoom(int delta)
    {
        // Each click widens the range by one: plus raises the maximum and minus lowers the
        // minimum, clamped to the provider limits. For example, 10–14 becomes 10–15 after plus.
        var providerMin = ParentMap?.TileProvider?.MinZoom ?? 0;
        var providerMax = ParentMap?.TileProvider?.MaxZoom ?? 19;
        if (delta > 0)
            _confirmMaxZoom = Math.Min(providerMax, _confirmMaxZoom + 1);
        else if (delta < 0)
            _confirmMinZoom = Math.Max(providerMin, _confirmMinZoom - 1);
        // The estimate is recomputed without being awaited, and its continuation re-renders
        // through InvokeAsync so the panel shows the new numbers once the module answers.
        _ = UpdateTileEstimate().ContinueWith(_ => InvokeAsync(StateHasChanged));
    }

    /// <summary>
    /// The list is reloaded only when the panel opens; Blazor re-renders once this handler
    /// completes.
    /// </summary>
    private async Task TogglePanel()
    {
        _panelOpen = !_panelOpen;
        if (_panelOpen)
            await RefreshSavedAreas();
    }

    /// <summary>
    /// The confirmation id is cleared first, so the row returns to its normal state once RemoveArea
    /// re-renders.
    /// </summary>
    private async Task ConfirmDelete(string areaId)
    {
        _deleteConfirmId = null;
        await RemoveArea(areaId);
    }

    /// <summary>
    /// Binary units with one decimal below a gigabyte and two above it: 1023 gives "1023 B" and
    /// 1536 gives "1.5 KB". The numbers use the current culture.
    /// </summary>
    private static string FormatBytes(long bytes)
    {
        if (bytes < 1024) return $"{bytes} B";
        if (bytes < 1024 * 1024) return $"{bytes / 1024.0:F1} KB";
        if (bytes < 1024 * 1024 * 1024) return $"{bytes / (1024.0 * 1024):F1} MB";
        return $"{bytes / (1024.0 * 1024 * 1024):F2} GB";
    }

    /// <summary>
    /// Progress report from the JS module. A report marked complete, or one carrying an error, ends
    /// the download state.
    /// </summary>
    [JSInvokable]
    public async Task OnDownloadProgressJs(string areaId, int downloaded, int total, bool complete, string? error)
    {
        _downloadProgress = downloaded;
        _downloadTotal = total;

        if (complete || error is not null)
        {
            _downloading = false;
            _downloadingAreaId = null;
            // The list and outlines are reloaded only after a successful download, not after an
            // error.
            if (complete)
            {
                await RefreshSavedAreas();
                await ShowSavedAreaOutlines();
            }
        }

        // Every report is passed on to listeners with the same values, including the error text.
        if (OnDownloadProgress.HasDelegate)
            await OnDownloadProgress.InvokeAsync(new EvnobexOfflineDownloadProgress(areaId, downloaded, total, complete, error));

        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Removes outlines, releases the JS module and the .NET reference, and unregisters the adapter
    /// from the map.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        // Clean up saved area outlines
        if (ParentMap is not null)
        {
            foreach (var shapeId in _areaShapeIds.Values)
            {
                // Each removal sits in its own try block, so one failure does not stop the rest of
                // the outlines from being removed.
                try { await ParentMap.RemoveShape(shapeId); } catch { }
            }
        }

        if (_jsModule is not null)
        {
            try
            {
                // The module's dispose is given the container id, or an empty string without a
                // map, before the module reference itself is disposed.
                await _jsModule.InvokeVoidAsync("dispose", ParentMap?.MapContainerId ?? "");
                await _jsModule.DisposeAsync();
            }
            catch { }
        }
        _dotNetRef?.Dispose();
        // Unregistered last, after the JS side has been released.
        if (_pluginAdapter is not null)
            ParentMap?.UnregisterPlugin(_pluginAdapter);
    }

    // ── Styles ──

    private const string OfflineStorageStyles = """
<style>
    .evnobex-offline-selection-hint {
        position: absolute;
        top: 10px;
        left: 50%;
        transform: translateX(-50%);
        z-index: 25;
        background: rgba(25, 118, 210, 0.9);
        color: #fff;
        padding: 6px 16px;
        border-radius: 20px;
        font-size: var(--evnobex-font-size-sm, 13px);
        display: flex;
        align-items: center;
        gap: 12px;
        box-shadow: 0 2px 8px rgba(0,0,0,0.2);
    }
    .evnobex-offline-cancel-btn {
        background: rgba(255,255,255,0.2);
        border: none;
        color: #fff;
        padding: 2px 10px;
        border-radius: 12px;
        cursor: pointer;
        font-size: inherit;
    }
    .evnobex-offline-cancel-btn:hover { background: rgba(255,255,255,0.3); }

    .evnobex-offline-confirm-panel {
        position: absolute;
        bottom: 20px;
        left: 50%;
        transform: translateX(-50%);
        z-index: 25;
        background: var(--evnobex-color-bg, #fff);
        border: 1px solid var(--evnobex-color-border, #dee2e6);
        border-radius: var(--evnobex-border-radius, 8px);
        box-shadow: 0 4px 16px rgba(0,0,0,0.15);
        width: 300px;
        font-size: var(--evnobex-font-size-sm, 13px);
    }
    .evnobex-offline-confirm-header {
        padding: 10px 14px;
        font-weight: 600;
        border-bottom: 1px solid var(--evnobex-color-border, #dee2e6);
    }
    .evnobex-offline-confirm-body { padding: 12px 14px; }
    .evnobex-offline-confirm-footer {
        padding: 8px 14px;
        border-top: 1px solid var(--evnobex-color-border, #dee2e6);
        display: flex;
        justify-content: flex-end;
        gap: 8px;
    }
    .evnobex-offline-field { margin-bottom: 10px; }
    .evnobex-offline-field label {
        display: block;
        font-weight: 500;
        margin-bottom: 4px;
        color: var(--evnobex-color-text-muted, #6c757d);
    }
    .evnobex-offline-input {
        width: 100%;
        padding: 4px 8px;
        border: 1px solid var(--evnobex-color-border, #dee2e6);
        border-radius: 4px;
        font-size: inherit;
        background: var(--evnobex-color-bg, #fff);
        color: var(--evnobex-color-text, #212529);
    }
    .evnobex-offline-zoom-picker { margin-bottom: 10px; }
    .evnobex-offline-zoom-picker label {
        display: block;
        font-weight: 500;
        margin-bottom: 4px;
        color: var(--evnobex-color-text-muted, #6c757d);
    }
    .evnobex-offline-zoom-controls {
        display: flex;
        align-items: center;
        gap: 10px;
    }
    .evnobex-offline-zoom-controls button {
        width: 28px;
        height: 28px;
        border: 1px solid var(--evnobex-color-border, #dee2e6);
        border-radius: 4px;
        background: var(--evnobex-color-bg, #fff);
        cursor: pointer;
        font-size: 16px;
        line-height: 1;
        color: var(--evnobex-color-text, #212529);
    }
    .evnobex-offline-zoom-controls button:hover { background: var(--evnobex-color-bg-hover, #f8f9fa); }
    .evnobex-offline-zoom-controls button:disabled { opacity: 0.4; cursor: default; }
    .evnobex-offline-estimate {
        display: flex;
        justify-content: space-between;
        padding: 6px 0;
        color: var(--evnobex-color-text-muted, #6c757d);
    }
    .evnobex-offline-warning {
        color: #dc3545;
        font-weight: 500;
        padding: 4px 0;
    }

    .evnobex-offline-btn {
        padding: 5px 14px;
        border: 1px solid var(--evnobex-color-border, #dee2e6);
        border-radius: 4px;
        background: var(--evnobex-color-bg, #fff);
        cursor: pointer;
        font-size: var(--evnobex-font-size-sm, 13px);
        color: var(--evnobex-color-text, #212529);
    }
    .evnobex-offline-btn:hover { background: var(--evnobex-color-bg-hover, #f8f9fa); }
    .evnobex-offline-btn:disabled { opacity: 0.5; cursor: default; }
    .evnobex-offline-btn-confirm {
        background: #1976d2;
        color: #fff;
        border-color: #1976d2;
    }
    .evnobex-offline-btn-confirm:hover { background: #1565c0; }
    .evnobex-offline-btn-primary {
        background: #1976d2;
        color: #fff;
        border-color: #1976d2;
    }
    .evnobex-offline-btn-primary:hover { background: #1565c0; }

    .evnobex-offline-progress-bar {
        position: absolute;
        bottom: 0;
        left: 0;
        right: 0;
        height: 24px;
        background: rgba(0,0,0,0.1);
        z-index: 25;
    }
    .evnobex-offline-progress-fill {
        height: 100%;
        background: #1976d2;
        transition: width 0.3s ease;
    }
    .evnobex-offline-progress-text {
        position: absolute;
        top: 50%;
        left: 50%;
        transform: translate(-50%, -50%);
        font-size: 11px;
        font-weight: 600;
        color: #fff;
        text-shadow: 0 1px 2px rgba(0,0,0,0.3);
    }

    .evnobex-offline-panel-toggle {
        position: absolute;
        top: 10px;
        right: 10px;
        z-index: 15;
        width: 34px;
        height: 34px;
        background: var(--evnobex-color-bg, #fff);
        border: 1px solid var(--evnobex-color-border, #dee2e6);
        border-radius: var(--evnobex-border-radius, 8px);
        cursor: pointer;
        display: flex;
        align-items: center;
        justify-content: center;
        box-shadow: 0 1px 4px rgba(0,0,0,0.1);
        color: var(--evnobex-color-text, #212529);
    }
    .evnobex-offline-panel-toggle:hover { background: var(--evnobex-color-bg-hover, #f8f9fa); }

    .evnobex-offline-panel {
        position: absolute;
        top: 50px;
        right: 10px;
        z-index: 20;
        width: 280px;
        max-height: calc(100% - 70px);
        background: var(--evnobex-color-bg, #fff);
        border: 1px solid var(--evnobex-color-border, #dee2e6);
        border-radius: var(--evnobex-border-radius, 8px);
        box-shadow: 0 4px 16px rgba(0,0,0,0.15);
        display: flex;
        flex-direction: column;
        font-size: var(--evnobex-font-size-sm, 13px);
    }
    .evnobex-offline-panel-header {
        padding: 10px 14px;
        font-weight: 600;
        border-bottom: 1px solid var(--evnobex-color-border, #dee2e6);
        display: flex;
        justify-content: space-between;
        align-items: center;
    }
    .evnobex-offline-panel-close {
        background: none;
        border: none;
        font-size: 18px;
        cursor: pointer;
        color: var(--evnobex-color-text-muted, #6c757d);
        padding: 0 4px;
    }
    .evnobex-offline-panel-body {
        flex: 1;
        overflow-y: auto;
        padding: 8px 0;
    }
    .evnobex-offline-panel-footer {
        padding: 10px 14px;
        border-top: 1px solid var(--evnobex-color-border, #dee2e6);
        display: flex;
        justify-content: space-between;
        align-items: center;
        color: var(--evnobex-color-text-muted, #6c757d);
    }
    .evnobex-offline-empty {
        padding: 20px 14px;
        text-align: center;
        color: var(--evnobex-color-text-muted, #6c757d);
    }
    .evnobex-offline-area-item {
        display: flex;
        align-items: center;
        padding: 6px 14px;
        gap: 8px;
    }
    .evnobex-offline-area-item:hover { background: var(--evnobex-color-bg-hover, #f8f9fa); }
    .evnobex-offline-area-info {
        flex: 1;
        cursor: pointer;
        min-width: 0;
    }
    .evnobex-offline-area-name {
        font-weight: 500;
        white-space: nowrap;
        overflow: hidden;
        text-overflow: ellipsis;
    }
    .evnobex-offline-area-meta {
        font-size: 11px;
        color: var(--evnobex-color-text-muted, #6c757d);
    }
    .evnobex-offline-incomplete { color: #f57c00; }
    .evnobex-offline-delete-btn {
        background: none;
        border: none;
        cursor: pointer;
        color: var(--evnobex-color-text-muted, #6c757d);
        padding: 4px;
        border-radius: 4px;
        flex-shrink: 0;
    }
    .evnobex-offline-delete-btn:hover { color: #dc3545; background: rgba(220,53,69,0.1); }
    .evnobex-offline-delete-confirm {
        display: flex;
        gap: 4px;
        flex-shrink: 0;
    }
    .evnobex-offline-btn-sm {
        padding: 2px 8px;
        border: 1px solid var(--evnobex-color-border, #dee2e6);
        border-radius: 4px;
        background: var(--evnobex-color-bg, #fff);
        cursor: pointer;
        font-size: 11px;
    }
    .evnobex-offline-btn-danger {
        background: #dc3545;
        color: #fff;
        border-color: #dc3545;
    }
</style>
""";

    // ── Inner types ──

    private record TileInfo(int Count, long EstimatedBytes);
    /// <summary>
    /// Result of startDownload: bytes stored and whether every tile finished.
    /// </summary>
    private record DownloadResult(int Downloaded, long BytesStored, bool Complete);
    /// <summary>
    /// Shape of a stored area returned by loadAreas. CreatedAt is in Unix milliseconds and the
    /// bounds are nested as JsBounds.
    /// </summary>
    private record JsAreaData(string Id, string Name, string ProviderUrl, JsBounds Bounds,
        int MinZoom, int MaxZoom, int TileCount, long BytesStored, long CreatedAt, bool DownloadComplete);
    private record JsBounds(double South, double West, double North, double East);

    /// <summary>
    /// Adapter that lets the map treat this component as a plugin without the component
    /// implementing the map's interfaces itself.
    /// </summary>
    private class OfflineStoragePlugin : IEvnobexMapPlugin, IEvnobexMapViewChangeListener
    {
        private readonly EvnobexMapOfflineStorage _owner;
        public OfflineStoragePlugin(EvnobexMapOfflineStorage owner) => _owner = owner;
        /// <summary>
        /// Reports the per-instance id generated by the owning component.
        /// </summary>
        public string PluginId => _owner._pluginId;
        /// <summary>
        /// The map's initialization callback is the trigger that connects the owner to the JS side.
        /// </summary>
        public async Task OnMapInitialized() => await _owner.InitializePlugin();
        /// <summary>
        /// View changes are ignored.
        /// </summary>
        public void OnViewChanged() { }
    }
}
