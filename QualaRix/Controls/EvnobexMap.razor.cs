/*
 * Renders a map by driving a JavaScript module through interop. After the first render it imports
 * the module and sends one init call carrying the view options and every marker registered so far.
 * It then forwards marker, shape, GeoJSON and view commands, each addressed by the container id.
 * Child markers and plugins register with it. Markers and shapes added before init are kept in
 * lists and sent once init completes, while view commands made before init are ignored. JavaScript
 * calls back through the [JSInvokable] methods, which refresh the cached center, zoom and bounds
 * and raise the EventCallbacks.
 */
using System.Text.Json;
using Evnobex.Components.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Evnobex.Components.Controls
{
    /// <summary>
    /// A pure Blazor + JS interop map component (no external Blazor map library).
    /// </summary>
    public partial class EvnobexMap : ComponentBase, IAsyncDisposable
    {
        // ===================== Properties =====================

        [Parameter] public bool Enabled { get; set; } = true;

        /// <summary>Map center coordinates.</summary>
        [Parameter] public EvnobexLatLng Center { get; set; } = new(51.505, -0.09);

        /// <summary>Initial zoom level (1–19).</summary>
        [Parameter] public int Zoom { get; set; } = 13;

        /// <summary>Minimum zoom level.</summary>
        [Parameter] public int MinZoom { get; set; } = 1;

        /// <summary>Maximum zoom level.</summary>
        [Parameter] public int MaxZoom { get; set; } = 19;

        /// <summary>Tile provider configuration.</summary>
        [Parameter] public EvnobexTileProvider TileProvider { get; set; } = EvnobexTileProvider.OpenStreetMap;

        /// <summary>Map container width (CSS).</summary>
        [Parameter] public string Width { get; set; } = "100%";

        /// <summary>Map container height (CSS).</summary>
        [Parameter] public string Height { get; set; } = "400px";

        /// <summary>Show zoom control buttons (+/−).</summary>
        [Parameter] public bool ZoomControl { get; set; } = true;

        /// <summary>Enable scroll wheel zoom.</summary>
        [Parameter] public bool ScrollWheelZoom { get; set; } = true;

        /// <summary>Enable click-and-drag panning.</summary>
        [Parameter] public bool Dragging { get; set; } = true;

        /// <summary>Enable double-click zoom.</summary>
        [Parameter] public bool DoubleClickZoom { get; set; } = true;

        /// <summary>Show the attribution control.</summary>
        [Parameter] public bool AttributionControl { get; set; } = true;

        /// <summary>Additional CSS class for the container div.</summary>
        [Parameter] public string CssClass { get; set; } = "";

        // ===================== Internal state =====================

        private readonly string _containerId = $"evnobex-map-{Guid.NewGuid():N}";
        /// <summary>
        /// Used only to import the JS module; every later call goes through _jsModule.
        /// </summary>
        [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
        /// <summary>
        /// Stays null until InitializeMap imports it. Callers use it with ! only behind the
        /// _jsInitialized check, which becomes true after this has been assigned.
        /// </summary>
        private IJSObjectReference? _jsModule;
        /// <summary>
        /// Passed to the JS init call so script can reach the [JSInvokable] methods; created at
        /// most once and disposed in DisposeAsync.
        /// </summary>
        private DotNetObjectReference<EvnobexMap>? _dotNetRef;
        /// <summary>
        /// Registered child markers, unique by MarkerId. They feed the init payload and are
        /// searched by id when JS reports marker events.
        /// </summary>
        private readonly List<EvnobexMapMarker> _markers = new();
        /// <summary>
        /// Becomes true only after the JS init call returns; every JS-bound call checks it first.
        /// </summary>
        private bool _jsInitialized;
        /// <summary>
        /// Cached view, seeded from the parameters at init and overwritten by OnViewChanged;
        /// GetCenter, GetZoom and GetBounds return these without asking JS.
        /// </summary>
        private EvnobexLatLng _currentCenter = new(0, 0);
        /// <summary>
        /// Base value for ZoomIn and ZoomOut, so it must follow the latest view report.
        /// </summary>
        private int _currentZoom;
        /// <summary>
        /// Null until the first OnViewChanged callback.
        /// </summary>
        private EvnobexLatLngBounds? _currentBounds;
        /// <summary>
        /// Shapes kept so they can be pushed at init if added earlier; AddShape does not check for
        /// duplicate ids.
        /// </summary>
        private readonly List<EvnobexMapShape> _shapes = new();
        /// <summary>
        /// GeoJSON options keyed by LayerId; loading again with the same LayerId replaces the
        /// stored entry.
        /// </summary>
        private readonly Dictionary<string, EvnobexGeoJsonOptions> _geoJsonLayers = new();
        /// <summary>
        /// Null until init finishes, which keeps OnParametersSetAsync from sending tile changes
        /// before the map exists.
        /// </summary>
        private EvnobexTileProvider? _prevTileProvider;

        // ===================== RenderFragments =====================

        /// <summary>Child content (typically EvnobexMapMarker components).</summary>
        [Parameter] public RenderFragment? ChildContent { get; set; }

        /// <summary>Fires when the user clicks on the map (not on a marker).</summary>
        [Parameter] public EventCallback<EvnobexMapClickEventArgs> OnClick { get; set; }

        /// <summary>Fires when the zoom level changes.</summary>
        [Parameter] public EventCallback<int> OnZoomChanged { get; set; }

        /// <summary>Fires when the map center changes.</summary>
        [Parameter] public EventCallback<EvnobexLatLng> OnCenterChanged { get; set; }

        /// <summary>Fires when the visible bounds change.</summary>
        [Parameter] public EventCallback<EvnobexLatLngBounds> OnBoundsChanged { get; set; }

        /// <summary>Fires when a clickable GeoJSON feature is clicked.</summary>
        [Parameter] public EventCallback<EvnobexGeoJsonFeatureClickEventArgs> OnGeoJsonFeatureClick { get; set; }

        /// <summary>Cascaded root state (injected by EvnobexRoot).</summary>
        [CascadingParameter] public EvnobexRootComponentBase? EvnobexAppState { get; set; }

        /// <summary>Cascaded culture state (injected by EvnobexRoot).</summary>
        [CascadingParameter] public EvnobexCultureState? CultureState { get; set; }

        /// <summary>Translate a localisation key with a hardcoded English fallback.</summary>
        private string L(string key, string fallback)
        {
            // The culture state wins when it returns a translation; the root state is tried only
            // when it returns null, and the fallback is used only if both give nothing.
            var t = CultureState?.T(key);
            if (t != null) return t;
            return EvnobexAppState?.T(key) ?? fallback;
        }

        /// <summary>
        /// Dispatched through InvokeAsync because the event may fire outside the renderer's
        /// context; re-rendering refreshes text produced by L.
        /// </summary>
        private void OnCultureChanged() => InvokeAsync(StateHasChanged);

        /// <summary>
        /// The subscription made here is removed in DisposeAsync so the root state does not keep
        /// this component alive.
        /// </summary>
        protected override void OnInitialized()
        {
            if (EvnobexAppState != null)
                EvnobexAppState.CultureChanged += OnCultureChanged;
        }

        // ===================== Lifecycle =====================

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Runs only on the first render because the container div with _containerId must
            // already exist in the DOM before JS can build the map there.
            if (firstRender)
            {
                await InitializeMap();
            }
        }

        /// <summary>
        /// Only the tile provider is pushed after init; later changes to Center, Zoom or the
        /// interaction flags are not sent. The check compares references, so a new provider
        /// instance triggers an update even with equal values, while mutating the same instance
        /// does not.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            // Update tile provider if changed after initialization
            if (_jsInitialized && _prevTileProvider != null && !ReferenceEquals(TileProvider, _prevTileProvider))
            {
                // Updated before the await so a parameter pass arriving during the call does not
                // send the same provider again.
                _prevTileProvider = TileProvider;
                await _jsModule!.InvokeVoidAsync("setTileProvider",
                    _containerId,
                    new { urlTemplate = TileProvider.UrlTemplate, subdomains = TileProvider.Subdomains, tileSize = TileProvider.TileSize });
            }
        }

        /// <summary>
        /// Ordering matters: import, init, flag, late markers, cached view, shapes, then plugins.
        /// Only InvalidOperationException is caught; any other exception, including one from
        /// PushShapeToJs, propagates to OnAfterRenderAsync.
        /// </summary>
        private async Task InitializeMap()
        {
            try
            {
                // ??= reuses an already imported module if this method runs again.
                _jsModule ??= await JSRuntime.InvokeAsync<IJSObjectReference>(
                    "import", "./_content/QualaRix/js/evnobexMap.js");

                // ??= keeps one reference for the component's lifetime, so JS always holds the
                // same handle.
                _dotNetRef ??= DotNetObjectReference.Create(this);

                // Build initial marker data
                var initMarkers = _markers.ToList();
                // initMarkers is copied before the await. A marker that registers while init is
                // pending lands in _markers but not in this copy, and AddMarker does not send it
                // because the flag is still false.
                var markersData = initMarkers.Select(m => BuildMarkerData(m)).ToArray();

                // One call carries the whole initial state. The container id is the key the JS
                // side uses for every later call on this map.
                await _jsModule.InvokeVoidAsync("init",
                    _containerId,
                    _dotNetRef,
                    new
                    {
                        center = new { lat = Center.Lat, lng = Center.Lng },
                        zoom = Zoom,
                        minZoom = MinZoom,
                        maxZoom = MaxZoom,
                        tileProvider = new { urlTemplate = TileProvider.UrlTemplate, subdomains = TileProvider.Subdomains, tileSize = TileProvider.TileSize },
                        draggable = Dragging,
                        scrollWheelZoom = ScrollWheelZoom,
                        doubleClickZoom = DoubleClickZoom,
                        markers = markersData
                    });

                // The flag is set only after init completes. Markers that register while init is
                // pending are not in the init snapshot, so they are sent separately below.
                _jsInitialized = true;
                // Except uses the marker type's default equality. ToList fixes the set before the
                // awaits below, so registrations during the loop cannot break enumeration; those
                // send themselves through AddMarker because the flag is now true.
                foreach (var marker in _markers.Except(initMarkers).ToList())
                {
                    // Skips a marker that was removed by RemoveMarker during an earlier await in
                    // this loop.
                    if (_markers.Contains(marker))
                        await _jsModule.InvokeVoidAsync("addMarker", _containerId, BuildMarkerData(marker));
                }
                // Seeds the cache from the parameters because JS has not reported a view yet;
                // ZoomIn from here uses Zoom as its base.
                _currentCenter = Center;
                _currentZoom = Zoom;
                // Recording the provider enables change detection in OnParametersSetAsync from now
                // on.
                _prevTileProvider = TileProvider;

                // Push already-registered shapes to JS now that we're initialised
                foreach (var shape in _shapes.ToList())
                {
                    // Same guard as for markers: a shape removed during an earlier await is not
                    // pushed.
                    if (_shapes.Contains(shape))
                        await PushShapeToJs(shape);
                }

                // Notify plugins
                foreach (var plugin in _plugins.ToList())
                    await plugin.OnMapInitialized();
            }
            catch (InvalidOperationException)
            {
                // Component was disposed during initialization
            }
        }

        // ===================== JS → C# callbacks =====================

        [JSInvokable]
        public async Task OnMapClick(double lat, double lng)
        {
            // With no handler attached the click is ignored and no event args are built.
            if (OnClick.HasDelegate)
            {
                await OnClick.InvokeAsync(new EvnobexMapClickEventArgs
                {
                    LatLng = new EvnobexLatLng(lat, lng)
                });
            }
        }

        /// <summary>
        /// JS reports the whole view each time. Center and zoom are compared with the cached values
        /// to decide which callbacks fire, while OnBoundsChanged fires on every report.
        /// </summary>
        [JSInvokable]
        public async Task OnViewChanged(double centerLat, double centerLng, int zoom,
            double swLat, double swLng, double neLat, double neLng)
        {
            // Both results are new instances, so change detection depends on how EvnobexLatLng
            // defines != and not on reuse of objects.
            var newCenter = new EvnobexLatLng(centerLat, centerLng);
            var newBounds = new EvnobexLatLngBounds(new EvnobexLatLng(swLat, swLng), new EvnobexLatLng(neLat, neLng));

            // Example: the cache holds zoom 13 and a report arrives with zoom 13 after a pan, so
            // zoomChanged is false and only the center and bounds callbacks run.
            bool zoomChanged = zoom != _currentZoom;
            bool centerChanged = newCenter != _currentCenter;

            // The cache is updated before any callback, so handlers that call GetCenter, GetZoom
            // or ZoomIn see the new view.
            _currentCenter = newCenter;
            _currentZoom = zoom;
            _currentBounds = newBounds;

            // Callbacks run in a fixed order of zoom, center, then bounds, each awaited before the
            // next.
            if (zoomChanged && OnZoomChanged.HasDelegate)
                await OnZoomChanged.InvokeAsync(zoom);

            if (centerChanged && OnCenterChanged.HasDelegate)
                await OnCenterChanged.InvokeAsync(newCenter);

            if (OnBoundsChanged.HasDelegate)
                await OnBoundsChanged.InvokeAsync(newBounds);
        }

        [JSInvokable]
        public async Task OnMarkerClick(string markerId)
        {
            // Ids that match no registered marker are ignored, such as a marker removed while its
            // click was in flight.
            var marker = _markers.FirstOrDefault(m => m.MarkerId == markerId);
            if (marker != null)
            {
                if (marker.OnClick.HasDelegate)
                    await marker.OnClick.InvokeAsync(marker.Position);
            }
        }

        [JSInvokable]
        public async Task OnMarkerDragEnd(string markerId, double lat, double lng)
        {
            // Same lookup as OnMarkerClick; unknown ids are ignored.
            var marker = _markers.FirstOrDefault(m => m.MarkerId == markerId);
            if (marker != null)
            {
                var newPos = new EvnobexLatLng(lat, lng);
                // The new position is stored on the marker before any callback, so handlers
                // already see the dropped position.
                marker.SetDragPosition(newPos);

                // PositionChanged runs before OnMarkerReleased, and both receive the same
                // position.
                if (marker.PositionChanged.HasDelegate)
                    await marker.PositionChanged.InvokeAsync(newPos);

                if (marker.OnMarkerReleased.HasDelegate)
                    await marker.OnMarkerReleased.InvokeAsync(newPos);
            }
        }

        /// <summary>
        /// The feature id and the properties may be null. The layer id is passed through as JS
        /// reports it.
        /// </summary>
        [JSInvokable]
        public async Task OnGeoJsonClick(string layerId, string? featureId, double lat, double lng, string? propertiesJson)
        {
            if (OnGeoJsonFeatureClick.HasDelegate)
            {
                // Properties stay null when the JSON is empty or cannot be parsed; parse errors
                // are swallowed so the click is still raised. System.Text.Json fills object values
                // as JsonElement instances.
                Dictionary<string, object?>? properties = null;
                if (!string.IsNullOrEmpty(propertiesJson))
                {
                    try
                    {
                        properties = JsonSerializer.Deserialize<Dictionary<string, object?>>(propertiesJson);
                    }
                    catch { }
                }

                await OnGeoJsonFeatureClick.InvokeAsync(new EvnobexGeoJsonFeatureClickEventArgs
                {
                    LayerId = layerId,
                    FeatureId = featureId,
                    LatLng = new EvnobexLatLng(lat, lng),
                    Properties = properties
                });
            }
        }

        /// <summary>
        /// Runs synchronously and iterates _plugins directly, in registration order.
        /// </summary>
        [JSInvokable]
        public void OnViewChangedForPlugins()
        {
            // Only plugins that implement IEvnobexMapViewChangeListener are notified, synchronously
            // and in registration order.
            foreach (var plugin in _plugins)
            {
                // Plugins that do not implement the listener interface are skipped.
                if (plugin is IEvnobexMapViewChangeListener listener)
                    listener.OnViewChanged();
            }
        }

        // ===================== Marker registration (called by child components) =====================

        internal void AddMarker(EvnobexMapMarker marker)
        {
            // A second marker with an already registered MarkerId is ignored, so the first
            // registration wins.
            if (_markers.Any(m => m.MarkerId == marker.MarkerId))
                return;

            _markers.Add(marker);

            // Before init the marker is only stored; InitializeMap sends it in the init payload or
            // in its late-marker loop.
            if (_jsInitialized)
            {
                // The call's task is discarded so this stays synchronous for child components;
                // errors from the JS call are not observed here.
                _ = _jsModule!.InvokeVoidAsync("addMarker",
                    _containerId, BuildMarkerData(marker));
            }
        }

        /// <summary>
        /// The list removes by the marker's equality, but JS is told the MarkerId.
        /// </summary>
        internal void RemoveMarker(EvnobexMapMarker marker)
        {
            _markers.Remove(marker);

            // Before init, removing from the list is enough, because InitializeMap reads the list.
            if (_jsInitialized)
            {
                _ = _jsModule!.InvokeVoidAsync("removeMarker",
                    _containerId, marker.MarkerId);
            }
        }

        /// <summary>
        /// Before init this does nothing, since init builds marker data from each marker's current
        /// state.
        /// </summary>
        internal void UpdateMarker(EvnobexMapMarker marker)
        {
            if (!_jsInitialized) return;
            // Discarded task as in AddMarker; the full marker data is sent again and not just the
            // changed fields.
            _ = _jsModule!.InvokeVoidAsync("updateMarker",
                _containerId, marker.MarkerId, BuildMarkerData(marker));
        }

        // ===================== Plugin / adapter support =====================

        /// <summary>The map container div id (used by adapter plugins).</summary>
        internal string MapContainerId => _containerId;

        /// <summary>The raw JS module reference (used by adapter plugins).</summary>
        internal IJSObjectReference? MapJsModule => _jsModule;

        /// <summary>The .NET object reference for JS interop callbacks (used by adapter plugins).</summary>
        internal DotNetObjectReference<EvnobexMap>? MapDotNetRef => _dotNetRef;

        /// <summary>Whether the map has been initialized via JS.</summary>
        internal bool IsMapInitialized => _jsInitialized;

        /// <summary>Register a plugin with this map. If the map is already initialised, the plugin is initialised immediately.</summary>
        internal void RegisterPlugin(IEvnobexMapPlugin plugin)
        {
            // Duplicate PluginIds are ignored, so a plugin is initialised at most once per
            // registration.
            if (_plugins.Any(p => p.PluginId == plugin.PluginId))
                return;

            _plugins.Add(plugin);

            // If the map is already up, the plugin initialises now without being awaited;
            // otherwise InitializeMap calls it after the shapes are pushed.
            if (_jsInitialized)
                _ = plugin.OnMapInitialized();
        }

        /// <summary>Unregister a plugin.</summary>
        internal void UnregisterPlugin(IEvnobexMapPlugin plugin)
        {
            // Only drops the plugin from the list; no plugin method or JS call is made here.
            _plugins.Remove(plugin);
        }

        /// <summary>
        /// Order of this list is registration order, which sets the order of the init and
        /// view-change notifications.
        /// </summary>
        private readonly List<IEvnobexMapPlugin> _plugins = new();

        // ===================== Helpers =====================

        private static object BuildMarkerData(EvnobexMapMarker m) => new
        {
            id = m.MarkerId,
            lat = m.EffectivePosition.Lat,
            lng = m.EffectivePosition.Lng,
            title = m.Title,
            draggable = m.Draggable,
            iconUrl = m.IconUrl,
            iconSize = m.IconSize,
            iconCssClass = m.IconCssClass,
            iconColor = m.IconColor,
            iconFontSize = m.IconFontSize,
            popupHtml = m.PopupHtml,
            hasRichPopup = m.ChildContent != null,
            popupBgColor = m.PopupBackgroundColor,
            popupBorderColor = m.PopupBorderColor,
            popupBorderRadius = m.PopupBorderRadius,
            popupBorderWidth = m.PopupBorderWidth,
            popupMaxWidth = m.PopupMaxWidth
        };

        // ===================== Shape API =====================

        /// <summary>Add a polyline, polygon, or circle shape to the map.</summary>
        public async Task AddShape(EvnobexMapShape shape)
        {
            // Stored even when already initialised, so the list can be used again if InitializeMap
            // runs.
            _shapes.Add(shape);
            // Before init the shape is only stored and is pushed by InitializeMap.
            if (_jsInitialized)
                await PushShapeToJs(shape);
        }

        /// <summary>Remove a shape by its Id.</summary>
        public async Task RemoveShape(string shapeId)
        {
            // Removes every shape with that Id; JS is still called when none matched.
            _shapes.RemoveAll(s => s.Id == shapeId);
            if (_jsInitialized)
                await _jsModule!.InvokeVoidAsync("removeShape", _containerId, shapeId);
        }

        /// <summary>
        /// Converts the concrete shape type into the payload shape JS expects. Only Hover maps to
        /// "hover" and every other label mode becomes "always". An unsupported subtype throws
        /// ArgumentException before any JS call.
        /// </summary>
        private async Task PushShapeToJs(EvnobexMapShape shape)
        {
            // Polylines have no fill fields, and circles send a center and radius in place of
            // points.
            object data = shape switch
            {
                EvnobexMapPolyline pl => new
                {
                    id = pl.Id,
                    type = pl.ShapeType,
                    points = pl.Points.Select(p => new { lat = p.Lat, lng = p.Lng }).ToArray(),
                    strokeColor = pl.StrokeColor,
                    strokeWeight = pl.StrokeWeight,
                    strokeOpacity = pl.StrokeOpacity,
                    dashArray = pl.DashArray,
                    opacity = pl.Opacity,
                    showBorder = pl.ShowBorder,
                    label = pl.Label,
                    labelHtml = pl.LabelHtml,
                    labelShowMode = pl.LabelShowMode == EvnobexMapLabelShowMode.Hover ? "hover" : "always"
                },
                EvnobexMapPolygon pg => new
                {
                    id = pg.Id,
                    type = pg.ShapeType,
                    points = pg.Points.Select(p => new { lat = p.Lat, lng = p.Lng }).ToArray(),
                    strokeColor = pg.StrokeColor,
                    strokeWeight = pg.StrokeWeight,
                    strokeOpacity = pg.StrokeOpacity,
                    dashArray = pg.DashArray,
                    fillColor = pg.FillColor,
                    fillOpacity = pg.FillOpacity,
                    opacity = pg.Opacity,
                    showBorder = pg.ShowBorder,
                    label = pg.Label,
                    labelHtml = pg.LabelHtml,
                    labelShowMode = pg.LabelShowMode == EvnobexMapLabelShowMode.Hover ? "hover" : "always"
                },
                EvnobexMapCircle ci => new
                {
                    id = ci.Id,
                    type = ci.ShapeType,
                    center = new { lat = ci.Center.Lat, lng = ci.Center.Lng },
                    radiusMeters = ci.RadiusMeters,
                    strokeColor = ci.StrokeColor,
                    strokeWeight = ci.StrokeWeight,
                    strokeOpacity = ci.StrokeOpacity,
                    dashArray = ci.DashArray,
                    fillColor = ci.FillColor,
                    fillOpacity = ci.FillOpacity,
                    opacity = ci.Opacity,
                    showBorder = ci.ShowBorder,
                    label = ci.Label,
                    labelHtml = ci.LabelHtml,
                    labelShowMode = ci.LabelShowMode == EvnobexMapLabelShowMode.Hover ? "hover" : "always"
                },
                _ => throw new ArgumentException("Unknown shape type: " + shape.GetType().Name)
            };

            // All three shape types go through the same "addShape" entry point and are told apart
            // by their type field.
            await _jsModule!.InvokeVoidAsync("addShape", _containerId, data);
        }

        // ===================== GeoJSON API =====================

        /// <summary>Load a GeoJSON string into the map.</summary>
        public async Task LoadGeoJson(string geoJson, EvnobexGeoJsonOptions? options = null)
        {
            // Null options fall back to a default instance, so the layer gets the default LayerId.
            options ??= new EvnobexGeoJsonOptions();
            // Stored before the JS call, replacing any earlier options for the same layer id.
            _geoJsonLayers[options.LayerId] = options;
            // Before init, nothing is sent to JS.
            if (_jsInitialized)
            {
                // The GeoJSON text is passed unparsed; only the styling options are mapped, with
                // the label mode turned into "hover" or "always".
                await _jsModule!.InvokeVoidAsync("loadGeoJson",
                    _containerId, geoJson, new
                    {
                        layerId = options.LayerId,
                        fillColor = options.FillColor,
                        fillOpacity = options.FillOpacity,
                        strokeColor = options.StrokeColor,
                        strokeWeight = options.StrokeWeight,
                        strokeOpacity = options.StrokeOpacity,
                        opacity = options.Opacity,
                        showBorder = options.ShowBorder,
                        labelProperty = options.LabelProperty,
                        labelShowMode = options.LabelShowMode == EvnobexMapLabelShowMode.Hover ? "hover" : "always",
                        fitBounds = options.FitBounds
                    });
            }
        }

        /// <summary>Load a GeoJSON from a URL into the map.</summary>
        public async Task LoadGeoJsonFromUrl(string url, EvnobexGeoJsonOptions? options = null)
        {
            // Same option handling as LoadGeoJson, including the default options when null is
            // passed.
            options ??= new EvnobexGeoJsonOptions();
            _geoJsonLayers[options.LayerId] = options;
            if (_jsInitialized)
            {
                // Only the URL crosses interop, so the GeoJSON data is not passed through .NET
                // here.
                await _jsModule!.InvokeVoidAsync("loadGeoJsonFromUrl",
                    _containerId, url, new
                    {
                        layerId = options.LayerId,
                        fillColor = options.FillColor,
                        fillOpacity = options.FillOpacity,
                        strokeColor = options.StrokeColor,
                        strokeWeight = options.StrokeWeight,
                        strokeOpacity = options.StrokeOpacity,
                        opacity = options.Opacity,
                        showBorder = options.ShowBorder,
                        labelProperty = options.LabelProperty,
                        labelShowMode = options.LabelShowMode == EvnobexMapLabelShowMode.Hover ? "hover" : "always",
                        fitBounds = options.FitBounds
                    });
            }
        }

        /// <summary>Remove a GeoJSON layer from the map.</summary>
        public async Task RemoveGeoJson(string layerId)
        {
            // Removing a missing key is a no-op, and JS is still called with the id.
            _geoJsonLayers.Remove(layerId);
            if (_jsInitialized)
                await _jsModule!.InvokeVoidAsync("removeGeoJsonLayer", _containerId, layerId);
        }

        // ===================== Public API methods =====================

        /// <summary>Set the visible map center with animation.</summary>
        public async Task SetView(EvnobexLatLng center, int zoom)
        {
            // Before init these view methods return quietly and are not queued.
            if (!_jsInitialized) return;
            await _jsModule!.InvokeVoidAsync("setView", _containerId, center.Lat, center.Lng, zoom);
        }

        /// <summary>Smoothly animate the map center to the given coordinates.</summary>
        public async Task PanTo(EvnobexLatLng center)
        {
            if (!_jsInitialized) return;
            await _jsModule!.InvokeVoidAsync("panTo", _containerId, center.Lat, center.Lng);
        }

        /// <summary>Zoom in by the specified number of zoom levels.</summary>
        public async Task ZoomIn(int delta = 1)
        {
            if (!_jsInitialized) return;
            // Uses the cached zoom and does not clamp to MinZoom or MaxZoom here. Example: a cache
            // of 13 with delta 2 sends 15.
            await _jsModule!.InvokeVoidAsync("setZoom", _containerId, _currentZoom + delta);
        }

        /// <summary>Zoom out by the specified number of zoom levels.</summary>
        public async Task ZoomOut(int delta = 1)
        {
            if (!_jsInitialized) return;
            // Mirror of ZoomIn; a negative delta therefore zooms in.
            await _jsModule!.InvokeVoidAsync("setZoom", _containerId, _currentZoom - delta);
        }

        /// <summary>Fit the map view to show the given bounds.</summary>
        public async Task FitBounds(EvnobexLatLngBounds bounds)
        {
            // Corners are sent as four numbers, southwest then northeast.
            if (!_jsInitialized) return;
            await _jsModule!.InvokeVoidAsync("fitBounds",
                _containerId,
                bounds.SouthWest.Lat, bounds.SouthWest.Lng,
                bounds.NorthEast.Lat, bounds.NorthEast.Lng);
        }

        /// <summary>Invalidate the map size (call after container size changes).</summary>
        public async Task InvalidateSize()
        {
            // Only sent after init.
            if (!_jsInitialized) return;
            await _jsModule!.InvokeVoidAsync("invalidateSize", _containerId);
        }

        /// <summary>Get the current center (cached, updated on moveend).</summary>
        public EvnobexLatLng GetCenter() => _currentCenter;

        /// <summary>Get the current zoom (cached, updated on zoomend).</summary>
        public int GetZoom() => _currentZoom;

        /// <summary>Get the current visible bounds (cached, updated on moveend/zoomend).</summary>
        public EvnobexLatLngBounds? GetBounds() => _currentBounds;

        // ===================== Dispose =====================

        public async ValueTask DisposeAsync()
        {
            // Matches the subscription in OnInitialized.
            if (EvnobexAppState != null)
                EvnobexAppState.CultureChanged -= OnCultureChanged;

            // The module is null if the component was disposed before the import finished, so
            // there is nothing to tear down in JS.
            if (_jsModule != null)
            {
                // Any failure is swallowed so that _dotNetRef is still disposed afterwards.
                try
                {
                    // The map instance is disposed before the module that owns it.
                    await _jsModule.InvokeVoidAsync("dispose", _containerId);
                    await _jsModule.DisposeAsync();
                }
                catch { }
            }

            // Releasing the reference stops JS from invoking the callbacks on this instance.
            _dotNetRef?.Dispose();
        }
    }
}
