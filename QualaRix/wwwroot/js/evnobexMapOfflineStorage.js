// Browser side of EvnobexMapOfflineStorage: draws the selection rectangle on the map, counts the tiles of an area,
// downloads them into IndexedDB with progress, keeps the saved areas there, and serves stored tiles to the map
// whenever the tile server does not answer.
import * as L from "../lib/leaflet/leaflet-src.esm.js";

const DB_NAME = "evnobex-map-offline";
// Size guess per tile until areas have been stored; after that the stored average is used.
const TYPICAL_TILE_BYTES = 15 * 1024;
const MAX_LAT = 85.0511287798;
const instances = new Map();
let database;

function db() {
    database ??= new Promise((resolve, reject) => {
        const open = indexedDB.open(DB_NAME, 1);
        open.onupgradeneeded = () => {
            open.result.createObjectStore("areas", { keyPath: "id" });
            // Tiles are keyed "areaId/z/x/y"; the "tile" index finds one by provider template and z/x/y.
            open.result.createObjectStore("tiles", { keyPath: "key" }).createIndex("tile", "tile");
        };
        open.onsuccess = () => resolve(open.result);
        open.onerror = () => reject(open.error);
    });
    return database;
}

function request(r) {
    return new Promise((resolve, reject) => {
        r.onsuccess = () => resolve(r.result);
        r.onerror = () => reject(r.error);
    });
}

async function store(name, mode = "readonly") {
    return (await db()).transaction(name, mode).objectStore(name);
}

// ── Tile math (Web Mercator, as the map's tiles) ──

function tileX(lng, z) {
    return Math.floor((lng + 180) / 360 * 2 ** z);
}

function tileY(lat, z) {
    const r = Math.max(-MAX_LAT, Math.min(MAX_LAT, lat)) * Math.PI / 180;
    return Math.floor((1 - Math.log(Math.tan(r) + 1 / Math.cos(r)) / Math.PI) / 2 * 2 ** z);
}

function tileRange(b, z) {
    const n = 2 ** z, clamp = v => Math.max(0, Math.min(n - 1, v));
    return { x0: clamp(tileX(b.west, z)), x1: clamp(tileX(b.east, z)), y0: clamp(tileY(b.north, z)), y1: clamp(tileY(b.south, z)) };
}

function countTiles(b, minZoom, maxZoom) {
    let count = 0;
    for (let z = minZoom; z <= maxZoom; z++) {
        const r = tileRange(b, z);
        count += (r.x1 - r.x0 + 1) * (r.y1 - r.y0 + 1);
    }
    return count;
}

function* tilesOf(b, minZoom, maxZoom) {
    for (let z = minZoom; z <= maxZoom; z++) {
        const r = tileRange(b, z);
        for (let x = r.x0; x <= r.x1; x++)
            for (let y = r.y0; y <= r.y1; y++) yield { z, x, y };
    }
}

function tileUrl(options, t) {
    const subdomains = options.subdomains?.length ? options.subdomains : ["a", "b", "c"];
    return options.tileUrlTemplate
        .replace("{s}", subdomains[(t.x + t.y) % subdomains.length])
        .replace("{z}", t.z).replace("{x}", t.x).replace("{y}", t.y).replace("{r}", "");
}

function tileKey(template, t) {
    return `${template}|${t.z}/${t.x}/${t.y}`;
}

// ── Stored tiles for the map ──

function serveStoredTiles(instance) {
    return async e => {
        const tile = e.tile;
        if (tile.src.startsWith("blob:")) return;
        const n = 2 ** e.coords.z;
        const t = { z: e.coords.z, x: ((e.coords.x % n) + n) % n, y: e.coords.y };
        const stored = await request((await store("tiles")).index("tile").get(tileKey(instance.options.tileUrlTemplate, t)));
        if (!stored) return;
        // Leaflet's own load handler then shows the tile.
        const url = URL.createObjectURL(stored.blob);
        tile.addEventListener("load", () => URL.revokeObjectURL(url), { once: true });
        tile.src = url;
    };
}

export function init(containerId, dotNetRef, mapJsModule, options) {
    const map = mapJsModule.getMap(containerId);
    const instance = { map, dotNetRef, options, rectangle: null, leaveSelection: null };
    const onTileError = serveStoredTiles(instance);
    const hook = layer => { if (layer instanceof L.TileLayer) layer.on("tileerror", onTileError); };
    const onLayerAdd = e => hook(e.layer);
    map.eachLayer(hook);
    map.on("layeradd", onLayerAdd);
    instance.unhook = () => {
        map.off("layeradd", onLayerAdd);
        map.eachLayer(layer => { if (layer instanceof L.TileLayer) layer.off("tileerror", onTileError); });
    };
    instances.set(containerId, instance);
}

// ── Selection ──

export function enterSelectionMode(containerId) {
    const instance = instances.get(containerId);
    if (!instance) return;
    exitSelectionMode(containerId);
    const map = instance.map, container = map.getContainer();
    const dragging = map.dragging.enabled();
    let start = null;

    const down = e => {
        start = e.latlng;
        instance.rectangle = L.rectangle(L.latLngBounds(start, start), {
            color: instance.options.selectionStrokeColor, weight: 2,
            fillColor: instance.options.selectionFillColor, fillOpacity: 1, interactive: false
        }).addTo(map);
    };
    const move = e => { if (start) instance.rectangle.setBounds(L.latLngBounds(start, e.latlng)); };
    const up = e => {
        if (!start) return;
        const b = L.latLngBounds(start, e.latlng);
        start = null;
        if (b.getNorth() === b.getSouth() || b.getEast() === b.getWest()) {
            clearSelectionOverlay(containerId);
            return;
        }
        instance.rectangle.setBounds(b);
        leave();
        const nw = map.latLngToContainerPoint(b.getNorthWest()), se = map.latLngToContainerPoint(b.getSouthEast());
        instance.dotNetRef.invokeMethodAsync("OnSelectionCompleteJs", b.getSouth(), b.getWest(), b.getNorth(), b.getEast(),
            map.getZoom(), nw.x, nw.y, se.x - nw.x, se.y - nw.y);
    };
    const leave = () => {
        map.off("mousedown", down).off("mousemove", move).off("mouseup", up);
        if (dragging) map.dragging.enable();
        container.classList.remove("evnobex-offline-selecting");
        instance.leaveSelection = null;
    };

    map.dragging.disable();
    container.classList.add("evnobex-offline-selecting");
    map.on("mousedown", down).on("mousemove", move).on("mouseup", up);
    instance.leaveSelection = leave;
}

export function exitSelectionMode(containerId) {
    const instance = instances.get(containerId);
    instance?.leaveSelection?.();
    clearSelectionOverlay(containerId);
}

export function clearSelectionOverlay(containerId) {
    const instance = instances.get(containerId);
    instance?.rectangle?.remove();
    if (instance) instance.rectangle = null;
}

// ── Areas and tiles ──

export async function calculateTileInfo(bounds, minZoom, maxZoom) {
    const count = countTiles({ south: bounds.southWestLat, west: bounds.southWestLng, north: bounds.northEastLat, east: bounds.northEastLng }, minZoom, maxZoom);
    const done = (await loadAreas()).filter(a => a.downloadComplete && a.tileCount > 0);
    const tiles = done.reduce((s, a) => s + a.tileCount, 0), bytes = done.reduce((s, a) => s + a.bytesStored, 0);
    return { count, estimatedBytes: Math.round(count * (tiles > 0 ? bytes / tiles : TYPICAL_TILE_BYTES)) };
}

export async function saveAreaMetadata(area) {
    await request((await store("areas", "readwrite")).put(area));
}

export async function loadAreas() {
    const areas = await request((await store("areas")).getAll());
    return areas.sort((a, b) => a.createdAt - b.createdAt);
}

export async function removeArea(areaId) {
    const tx = (await db()).transaction(["areas", "tiles"], "readwrite");
    tx.objectStore("areas").delete(areaId);
    tx.objectStore("tiles").delete(IDBKeyRange.bound(areaId + "/", areaId + "/\uffff"));
    await new Promise((resolve, reject) => { tx.oncomplete = resolve; tx.onerror = () => reject(tx.error); });
}

export async function getStorageUsed() {
    let bytes = 0;
    const cursors = (await store("tiles")).openCursor();
    await new Promise((resolve, reject) => {
        cursors.onsuccess = () => {
            const cursor = cursors.result;
            if (!cursor) { resolve(); return; }
            bytes += cursor.value.size;
            cursor.continue();
        };
        cursors.onerror = () => reject(cursors.error);
    });
    return bytes;
}

export async function startDownload(containerId, areaId, bounds, minZoom, maxZoom) {
    const instance = instances.get(containerId);
    const total = countTiles(bounds, minZoom, maxZoom);
    let downloaded = 0, bytesStored = 0, failed = 0, reported = 0;
    for (const t of tilesOf(bounds, minZoom, maxZoom)) {
        try {
            const response = await fetch(tileUrl(instance.options, t));
            if (!response.ok) throw new Error(`HTTP ${response.status}`);
            const blob = await response.blob();
            await request((await store("tiles", "readwrite")).put({
                key: `${areaId}/${t.z}/${t.x}/${t.y}`, tile: tileKey(instance.options.tileUrlTemplate, t), blob, size: blob.size
            }));
            downloaded++;
            bytesStored += blob.size;
        } catch {
            failed++;
        }
        if (Date.now() - reported > 100) {
            reported = Date.now();
            instance.dotNetRef.invokeMethodAsync("OnDownloadProgressJs", areaId, downloaded, total, false, null);
        }
    }
    const complete = failed === 0;
    await instance.dotNetRef.invokeMethodAsync("OnDownloadProgressJs", areaId, downloaded, total, complete,
        complete ? null : `${failed} of ${total} tiles could not be downloaded`);
    return { downloaded, bytesStored, complete };
}

export function dispose(containerId) {
    exitSelectionMode(containerId);
    instances.get(containerId)?.unhook();
    instances.delete(containerId);
}
