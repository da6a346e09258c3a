// Browser side of EvnobexMap, drawn with Leaflet (npm, served under ../lib/leaflet): tiles, markers with icons and
// popups, shapes, GeoJSON layers and the view; clicks, drags and view changes are reported to the component.
import * as L from "../lib/leaflet/leaflet-src.esm.js";

const maps = new Map();
let leafletCss;

// Leaflet's stylesheet (also the place its default marker images are found from) is added once, before the first map.
function loadLeafletCss() {
    leafletCss ??= new Promise(resolve => {
        const link = document.createElement("link");
        link.rel = "stylesheet";
        link.href = new URL("../lib/leaflet/leaflet.css", import.meta.url).href;
        link.onload = link.onerror = resolve;
        document.head.appendChild(link);
    });
    return leafletCss;
}

function escapeHtml(text) {
    const div = document.createElement("div");
    div.textContent = text;
    return div.innerHTML;
}

function createTileLayer(provider, minZoom, maxZoom) {
    return L.tileLayer(provider.urlTemplate, {
        subdomains: provider.subdomains?.length ? provider.subdomains : "abc",
        tileSize: provider.tileSize,
        minZoom,
        maxZoom
    });
}

function reportView(state) {
    const c = state.map.getCenter(), b = state.map.getBounds();
    state.dotNetRef.invokeMethodAsync("OnViewChanged", c.lat, c.lng, state.map.getZoom(),
        b.getSouth(), b.getWest(), b.getNorth(), b.getEast());
    state.dotNetRef.invokeMethodAsync("OnViewChangedForPlugins");
}

export async function init(containerId, dotNetRef, options) {
    await loadLeafletCss();
    const map = L.map(document.getElementById(containerId), {
        center: [options.center.lat, options.center.lng],
        zoom: options.zoom,
        minZoom: options.minZoom,
        maxZoom: options.maxZoom,
        zoomControl: false,
        attributionControl: false,
        dragging: options.draggable,
        scrollWheelZoom: options.scrollWheelZoom,
        doubleClickZoom: options.doubleClickZoom
    });
    const state = { map, dotNetRef, tileLayer: null, markers: new Map(), shapes: new Map(), geoJson: new Map() };
    maps.set(containerId, state);
    state.tileLayer = createTileLayer(options.tileProvider, options.minZoom, options.maxZoom).addTo(map);

    map.on("click", e => dotNetRef.invokeMethodAsync("OnMapClick", e.latlng.lat, e.latlng.lng));
    map.on("moveend", () => reportView(state));
    for (const marker of options.markers ?? []) addMarker(containerId, marker);
}

export function setTileProvider(containerId, provider) {
    const state = maps.get(containerId);
    if (!state) return;
    state.tileLayer.remove();
    state.tileLayer = createTileLayer(provider, state.map.getMinZoom(), state.map.getMaxZoom()).addTo(state.map);
}

/** The Leaflet map of a container, for map plugins such as the offline storage module. */
export function getMap(containerId) {
    return maps.get(containerId)?.map ?? null;
}

// ── Markers ──

function markerIcon(m) {
    if (m.iconUrl) {
        const [w, h] = m.iconSize ?? [32, 32];
        return L.icon({ iconUrl: m.iconUrl, iconSize: [w, h], iconAnchor: [w / 2, h], popupAnchor: [0, -h] });
    }
    if (m.iconCssClass) {
        const glyph = document.createElement("i");
        glyph.className = m.iconCssClass;
        glyph.style.fontSize = m.iconFontSize + "px";
        if (m.iconColor) glyph.style.color = m.iconColor;
        const s = m.iconFontSize;
        return L.divIcon({ className: "evnobex-map-marker-icon", html: glyph, iconSize: [s, s], iconAnchor: [s / 2, s], popupAnchor: [0, -s] });
    }
    return new L.Icon.Default();
}

function iconKey(m) {
    return JSON.stringify([m.iconUrl, m.iconSize, m.iconCssClass, m.iconColor, m.iconFontSize]);
}

function bindMarkerPopup(marker, m) {
    if (m.hasRichPopup) {
        // The component renders the rich content hidden in the page; the popup shows it as it is when opened.
        const selector = `.evnobex-map-marker-popup-content[data-marker-id="${m.id}"]`;
        marker.bindPopup(() => document.querySelector(selector)?.innerHTML ?? "", { maxWidth: parseInt(m.popupMaxWidth) || 300 });
    } else if (m.popupHtml) {
        marker.bindPopup(m.popupHtml, { maxWidth: parseInt(m.popupMaxWidth) || 300 });
    } else {
        marker.unbindPopup();
    }
}

function stylePopup(element, m) {
    const wrapper = element.querySelector(".leaflet-popup-content-wrapper");
    const tip = element.querySelector(".leaflet-popup-tip");
    if (m.popupBgColor) { wrapper.style.background = m.popupBgColor; tip.style.background = m.popupBgColor; }
    if (m.popupBorderColor || m.popupBorderWidth) {
        wrapper.style.borderStyle = "solid";
        wrapper.style.borderColor = m.popupBorderColor ?? "currentColor";
        wrapper.style.borderWidth = m.popupBorderWidth ?? "1px";
    }
    if (m.popupBorderRadius) wrapper.style.borderRadius = m.popupBorderRadius;
    if (m.popupMaxWidth) wrapper.style.maxWidth = m.popupMaxWidth;
}

export function addMarker(containerId, m) {
    const state = maps.get(containerId);
    if (!state) return;
    const marker = L.marker([m.lat, m.lng], { icon: markerIcon(m), title: m.title ?? "", draggable: m.draggable }).addTo(state.map);
    const entry = { marker, data: m };
    bindMarkerPopup(marker, m);
    marker.on("popupopen", e => stylePopup(e.popup.getElement(), entry.data));
    marker.on("click", () => state.dotNetRef.invokeMethodAsync("OnMarkerClick", m.id));
    marker.on("dragend", () => {
        const p = marker.getLatLng();
        state.dotNetRef.invokeMethodAsync("OnMarkerDragEnd", m.id, p.lat, p.lng);
    });
    state.markers.set(m.id, entry);
}

export function updateMarker(containerId, markerId, m) {
    const state = maps.get(containerId);
    const entry = state?.markers.get(markerId);
    if (!entry) { addMarker(containerId, m); return; }
    const old = entry.data, marker = entry.marker;
    entry.data = m;
    if (old.lat !== m.lat || old.lng !== m.lng) marker.setLatLng([m.lat, m.lng]);
    if (iconKey(old) !== iconKey(m)) marker.setIcon(markerIcon(m));
    if (old.draggable !== m.draggable) m.draggable ? marker.dragging.enable() : marker.dragging.disable();
    if (old.title !== m.title) {
        marker.options.title = m.title ?? "";
        marker.getElement()?.setAttribute("title", m.title ?? "");
    }
    if (old.popupHtml !== m.popupHtml || old.hasRichPopup !== m.hasRichPopup || old.popupMaxWidth !== m.popupMaxWidth) bindMarkerPopup(marker, m);
}

export function removeMarker(containerId, markerId) {
    const state = maps.get(containerId);
    state?.markers.get(markerId)?.marker.remove();
    state?.markers.delete(markerId);
}

// ── Shapes and GeoJSON ──

function bindLabel(layer, html, showMode) {
    layer.bindTooltip(html, { permanent: showMode === "always", direction: "center", className: "evnobex-map-shape-label" });
}

export function addShape(containerId, s) {
    const state = maps.get(containerId);
    if (!state) return;
    removeShape(containerId, s.id);
    const style = {
        color: s.strokeColor,
        weight: s.strokeWeight,
        opacity: s.strokeOpacity * s.opacity,
        dashArray: s.dashArray ?? null,
        fillColor: s.fillColor ?? s.strokeColor,
        fillOpacity: (s.fillOpacity ?? 0) * s.opacity
    };
    const points = (s.points ?? []).map(p => [p.lat, p.lng]);
    let layer;
    if (s.type === "polyline") layer = L.polyline(points, style);
    else if (s.type === "polygon") layer = L.polygon(points, { ...style, stroke: s.showBorder });
    else layer = L.circle([s.center.lat, s.center.lng], { ...style, stroke: s.showBorder, radius: s.radiusMeters });
    const label = s.labelHtml ?? (s.label ? escapeHtml(s.label) : null);
    if (label) bindLabel(layer, label, s.labelShowMode);
    state.shapes.set(s.id, layer.addTo(state.map));
}

export function removeShape(containerId, shapeId) {
    const state = maps.get(containerId);
    state?.shapes.get(shapeId)?.remove();
    state?.shapes.delete(shapeId);
}

export function loadGeoJson(containerId, geoJsonText, o) {
    const state = maps.get(containerId);
    if (!state) return;
    removeGeoJsonLayer(containerId, o.layerId);
    const style = {
        color: o.strokeColor,
        weight: o.strokeWeight,
        opacity: o.strokeOpacity * o.opacity,
        fillColor: o.fillColor,
        fillOpacity: o.fillOpacity * o.opacity,
        stroke: o.showBorder
    };
    const layer = L.geoJSON(JSON.parse(geoJsonText), {
        style: () => style,
        onEachFeature: (feature, featureLayer) => {
            const label = o.labelProperty ? feature.properties?.[o.labelProperty] : null;
            if (label != null) bindLabel(featureLayer, escapeHtml(String(label)), o.labelShowMode);
            featureLayer.on("click", e => {
                // A feature click is not also a map click.
                L.DomEvent.stopPropagation(e);
                state.dotNetRef.invokeMethodAsync("OnGeoJsonClick", o.layerId,
                    feature.id != null ? String(feature.id) : null, e.latlng.lat, e.latlng.lng,
                    feature.properties ? JSON.stringify(feature.properties) : null);
            });
        }
    }).addTo(state.map);
    state.geoJson.set(o.layerId, layer);
    if (o.fitBounds && layer.getBounds().isValid()) state.map.fitBounds(layer.getBounds());
}

export async function loadGeoJsonFromUrl(containerId, url, options) {
    const response = await fetch(url);
    if (!response.ok) throw new Error(`GeoJSON ${url}: HTTP ${response.status}`);
    loadGeoJson(containerId, await response.text(), options);
}

export function removeGeoJsonLayer(containerId, layerId) {
    const state = maps.get(containerId);
    state?.geoJson.get(layerId)?.remove();
    state?.geoJson.delete(layerId);
}

// ── View ──

export function setView(containerId, lat, lng, zoom) {
    maps.get(containerId)?.map.setView([lat, lng], zoom);
}

export function panTo(containerId, lat, lng) {
    maps.get(containerId)?.map.panTo([lat, lng]);
}

export function setZoom(containerId, zoom) {
    maps.get(containerId)?.map.setZoom(zoom);
}

export function fitBounds(containerId, swLat, swLng, neLat, neLng) {
    maps.get(containerId)?.map.fitBounds([[swLat, swLng], [neLat, neLng]]);
}

export function invalidateSize(containerId) {
    maps.get(containerId)?.map.invalidateSize();
}

export function dispose(containerId) {
    maps.get(containerId)?.map.remove();
    maps.delete(containerId);
}
