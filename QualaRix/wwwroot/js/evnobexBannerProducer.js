// Banner producer: draws a banner's serialized layers (BpttSerializer.SerializeLayersForJs) on a 2D canvas,
// hit-tests clicks against the objects the component sends, marks the selected object on the overlay canvas,
// renders thumbnails and PNG exports off screen, keeps the images by id, loads web fonts and downloads files.

const producers = new Map();   // canvas element -> { overlay, dotNetRef, objects, selectedId, onClick, onDblClick }
const images = new Map();      // image id -> { img, ready }

export function initProducer(canvas, overlay, width, height, dotNetRef) {
    const state = { overlay, dotNetRef, objects: [], selectedId: null };
    state.onClick = e => {
        const hit = hitTest(state, canvas, e);
        if (hit) dotNetRef.invokeMethodAsync('OnObjectSelected', hit.id, String(hit.objectType));
        else if (state.selectedId) dotNetRef.invokeMethodAsync('OnObjectDeselected');
    };
    state.onDblClick = e => {
        const hit = hitTest(state, canvas, e);
        if (hit && hit.objectType === 'text') dotNetRef.invokeMethodAsync('OnTextDoubleClick', hit.id);
    };
    canvas.addEventListener('click', state.onClick);
    canvas.addEventListener('dblclick', state.onDblClick);
    producers.set(canvas, state);
    resize(canvas, overlay, width, height);
}

export function disposeProducer(canvas) {
    const state = producers.get(canvas);
    if (!state) return;
    canvas.removeEventListener('click', state.onClick);
    canvas.removeEventListener('dblclick', state.onDblClick);
    producers.delete(canvas);
}

/** Sizes both canvases to the banner; a canvas already at that size is left alone (resizing clears it). */
export function resize(canvas, overlay, width, height) {
    width = Math.max(1, width | 0);
    height = Math.max(1, height | 0);
    for (const c of [canvas, overlay]) {
        if (!c) continue;
        if (c.width !== width) c.width = width;
        if (c.height !== height) c.height = height;
    }
}

export function setProducerCanvasSize(canvas, width, height) {
    const state = producers.get(canvas);
    resize(canvas, state?.overlay, width, height);
}

export function setProducerObjects(canvas, objects) {
    const state = producers.get(canvas);
    if (state) state.objects = objects || [];
}

export async function renderProducerCanvas(canvas, layers, width, height, bgColor) {
    await drawBanner(canvas, layers, width, height, bgColor);
}

export async function renderBannerThumbnail(canvas, layers, bannerWidth, bannerHeight, thumbWidth, thumbHeight, bgColor) {
    const full = document.createElement('canvas');
    await drawBanner(full, layers, bannerWidth, bannerHeight, bgColor);
    const thumb = document.createElement('canvas');
    thumb.width = Math.max(1, thumbWidth);
    thumb.height = Math.max(1, thumbHeight);
    const ctx = thumb.getContext('2d');
    ctx.imageSmoothingQuality = 'high';
    ctx.drawImage(full, 0, 0, thumb.width, thumb.height);
    return thumb.toDataURL('image/png');
}

export async function exportBannerAsPng(canvas, layers, width, height, bgColor) {
    const out = document.createElement('canvas');
    await drawBanner(out, layers, width, height, bgColor);
    const blob = await new Promise(resolve => out.toBlob(resolve, 'image/png'));
    return new Uint8Array(await blob.arrayBuffer());
}

// ---------- selection marks ----------

export function highlightObject(canvas, objectId, flatObjects) {
    const state = producers.get(canvas);
    if (!state) return;
    state.selectedId = objectId;
    if (flatObjects) state.objects = flatObjects;
    const obj = state.objects.find(o => o.id === objectId);
    const ctx = state.overlay.getContext('2d');
    ctx.clearRect(0, 0, state.overlay.width, state.overlay.height);
    if (!obj) return;
    // One screen pixel in canvas units, so marks keep their size however the canvas is scaled.
    const px = state.overlay.width / Math.max(1, state.overlay.clientWidth || state.overlay.width);
    const b = normalBox(obj);
    ctx.save();
    rotateAbout(ctx, b, obj.rotation);
    ctx.strokeStyle = '#2563eb';
    ctx.lineWidth = 2 * px;
    ctx.setLineDash([6 * px, 4 * px]);
    ctx.strokeRect(b.x, b.y, b.w, b.h);
    ctx.setLineDash([]);
    const s = 8 * px;
    for (const [hx, hy] of [[0, 0], [0.5, 0], [1, 0], [1, 0.5], [1, 1], [0.5, 1], [0, 1], [0, 0.5]]) {
        ctx.fillStyle = '#ffffff';
        ctx.fillRect(b.x + hx * b.w - s / 2, b.y + hy * b.h - s / 2, s, s);
        ctx.lineWidth = 1.5 * px;
        ctx.strokeRect(b.x + hx * b.w - s / 2, b.y + hy * b.h - s / 2, s, s);
    }
    ctx.restore();
}

export function clearHighlight(canvas) {
    const state = producers.get(canvas);
    if (!state) return;
    state.selectedId = null;
    state.overlay.getContext('2d').clearRect(0, 0, state.overlay.width, state.overlay.height);
}

/** The object under the pointer; of several, the one listed last (the objects of higher layers come later). */
function hitTest(state, canvas, e) {
    const rect = canvas.getBoundingClientRect();
    if (!rect.width || !rect.height) return null;
    const px = (e.clientX - rect.left) * canvas.width / rect.width;
    const py = (e.clientY - rect.top) * canvas.height / rect.height;
    for (let k = state.objects.length - 1; k >= 0; k--) {
        const o = state.objects[k];
        const b = normalBox(o);
        // Undo the rotation about the box centre, then test the plain box.
        const cx = b.x + b.w / 2, cy = b.y + b.h / 2;
        const a = -(o.rotation || 0) * Math.PI / 180;
        const dx = px - cx, dy = py - cy;
        const lx = cx + dx * Math.cos(a) - dy * Math.sin(a);
        const ly = cy + dx * Math.sin(a) + dy * Math.cos(a);
        if (lx >= b.x && lx <= b.x + b.w && ly >= b.y && ly <= b.y + b.h) return o;
    }
    return null;
}

/** Lines and arrows may have a negative width or height; the box is the same area with positive sides. */
function normalBox(o) {
    const w = o.width || 0, h = o.height || 0;
    return { x: w < 0 ? o.x + w : o.x, y: h < 0 ? o.y + h : o.y, w: Math.abs(w), h: Math.abs(h) };
}

function rotateAbout(ctx, b, degrees) {
    if (!degrees) return;
    const cx = b.x + b.w / 2, cy = b.y + b.h / 2;
    ctx.translate(cx, cy);
    ctx.rotate(degrees * Math.PI / 180);
    ctx.translate(-cx, -cy);
}

// ---------- images and fonts ----------

/** Registers an image under an id from base64 (raw or a data URL); resolves once it has loaded. */
export function uploadImageFromBase64(id, base64) {
    const src = String(base64 || '').startsWith('data:') ? base64 : `data:${sniffBase64(base64)};base64,${base64}`;
    return cacheImage(id, src).then(() => undefined);
}

/** Registers an image under an id from its file bytes; returns its natural [width, height]. */
export async function uploadImage(id, bytes) {
    const blob = new Blob([bytes], { type: sniffBytes(bytes) });
    const img = await cacheImage(id, URL.createObjectURL(blob));
    return [img.naturalWidth || 0, img.naturalHeight || 0];
}

/** The image's pixels as a PNG data URL, or null when no image has that id. */
export async function getImageAsBase64(imageId) {
    const entry = images.get(imageId);
    if (!entry) return null;
    const img = await entry.ready;
    if (!img.naturalWidth && !img.width) return null;
    const c = document.createElement('canvas');
    c.width = img.naturalWidth || img.width;
    c.height = img.naturalHeight || img.height;
    c.getContext('2d').drawImage(img, 0, 0, c.width, c.height);
    return c.toDataURL('image/png');
}

/** Draws a cached image fitted and centred into a small preview canvas. */
export async function drawImagePreview(previewCanvas, imageId) {
    if (!previewCanvas?.getContext) return;
    const ctx = previewCanvas.getContext('2d');
    ctx.clearRect(0, 0, previewCanvas.width, previewCanvas.height);
    const entry = images.get(imageId);
    if (!entry) return;
    const img = await entry.ready;
    const iw = img.naturalWidth || img.width, ih = img.naturalHeight || img.height;
    if (!iw || !ih) return;
    const scale = Math.min(previewCanvas.width / iw, previewCanvas.height / ih);
    ctx.drawImage(img, (previewCanvas.width - iw * scale) / 2, (previewCanvas.height - ih * scale) / 2, iw * scale, ih * scale);
}

export async function loadWebFont(name, url) {
    try {
        const face = new FontFace(name, `url("${url}")`);
        await face.load();
        document.fonts.add(face);
        return true;
    } catch {
        return false;
    }
}

function cacheImage(id, src) {
    const img = new Image();
    const ready = new Promise(resolve => {
        img.onload = () => resolve(img);
        img.onerror = () => resolve(img);
    });
    img.src = src;
    images.set(id, { img, ready });
    return ready;
}

function sniffBytes(bytes) {
    const b = bytes || [];
    if (b[0] === 0x89 && b[1] === 0x50) return 'image/png';
    if (b[0] === 0xff && b[1] === 0xd8) return 'image/jpeg';
    if (b[0] === 0x47 && b[1] === 0x49) return 'image/gif';
    if (b[0] === 0x52 && b[1] === 0x49 && b[8] === 0x57) return 'image/webp';
    // Text that starts with '<' (after any BOM or blanks) is taken to be SVG.
    for (let i = 0; i < Math.min(b.length, 64); i++) {
        if (b[i] === 0x3c) return 'image/svg+xml';
        if (![0xef, 0xbb, 0xbf, 0x20, 0x09, 0x0a, 0x0d].includes(b[i])) break;
    }
    return 'application/octet-stream';
}

function sniffBase64(base64) {
    const s = String(base64 || '').slice(0, 96);
    try {
        const raw = atob(s.slice(0, s.length - (s.length % 4)));
        return sniffBytes(Array.from(raw, ch => ch.charCodeAt(0)));
    } catch {
        return 'image/png';
    }
}

// ---------- drawing ----------

async function drawBanner(canvas, layers, width, height, bgColor) {
    width = Math.max(1, width | 0);
    height = Math.max(1, height | 0);
    resize(canvas, null, width, height);
    await waitForImages(layers || []);
    const ctx = canvas.getContext('2d');
    ctx.save();
    ctx.setTransform(1, 0, 0, 1, 0, 0);
    ctx.globalAlpha = 1;
    ctx.globalCompositeOperation = 'source-over';
    ctx.clearRect(0, 0, width, height);
    if (bgColor) {
        ctx.fillStyle = bgColor;
        ctx.fillRect(0, 0, width, height);
    }
    for (const layer of layers || []) {
        if (layer.isVisible === false) continue;
        const layerCanvas = document.createElement('canvas');
        layerCanvas.width = width;
        layerCanvas.height = height;
        const lctx = layerCanvas.getContext('2d');
        for (const obj of layer.objects || []) drawObject(lctx, obj);
        if (layer.hasMask) applyMask(lctx, layer, width, height);
        ctx.globalAlpha = layer.opacity ?? 1;
        ctx.globalCompositeOperation = layer.blendMode || 'source-over';
        ctx.drawImage(layerCanvas, 0, 0);
    }
    ctx.restore();
}

function waitForImages(layers) {
    const waits = [];
    for (const layer of layers) {
        if (layer.hasMask && images.has(layer.maskImageId)) waits.push(images.get(layer.maskImageId).ready);
        for (const o of layer.objects || []) {
            const id = o.type === 'image' ? o.imageId : o.type === 'shape' ? o.fillImageId : null;
            if (id && images.has(id)) waits.push(images.get(id).ready);
        }
    }
    return Promise.all(waits);
}

function loadedImage(id) {
    const img = id && images.get(id)?.img;
    return img && img.complete && (img.naturalWidth || img.width) ? img : null;
}

/** A layer mask: white keeps the layer, black hides it (the mask's brightness becomes the layer's alpha). */
function applyMask(lctx, layer, width, height) {
    const mask = loadedImage(layer.maskImageId);
    if (!mask) return;
    const m = document.createElement('canvas');
    m.width = width;
    m.height = height;
    const mctx = m.getContext('2d');
    mctx.drawImage(mask, layer.maskOffsetX || 0, layer.maskOffsetY || 0);
    const data = mctx.getImageData(0, 0, width, height);
    const p = data.data;
    for (let i = 0; i < p.length; i += 4) {
        const lum = 0.299 * p[i] + 0.587 * p[i + 1] + 0.114 * p[i + 2];
        p[i + 3] = lum * p[i + 3] / 255;
    }
    mctx.putImageData(data, 0, 0);
    lctx.save();
    lctx.globalCompositeOperation = 'destination-in';
    lctx.drawImage(m, 0, 0);
    lctx.restore();
}

function drawObject(ctx, o) {
    const b = normalBox(o);
    ctx.save();
    ctx.globalAlpha = o.opacity ?? 1;
    rotateAbout(ctx, b, o.rotation);
    if (o.skewX || o.skewY) {
        const cx = b.x + b.w / 2, cy = b.y + b.h / 2;
        ctx.translate(cx, cy);
        ctx.transform(1, Math.tan((o.skewY || 0) * Math.PI / 180), Math.tan((o.skewX || 0) * Math.PI / 180), 1, 0, 0);
        ctx.translate(-cx, -cy);
    }
    switch (o.type) {
        case 'text': drawText(ctx, o, b); break;
        case 'image': drawImageObject(ctx, o, b); break;
        case 'shape': drawShape(ctx, o, b); break;
        case 'path': drawPath(ctx, o, b); break;
        case 'webcomponent': drawWebComponent(ctx, o, b); break;
    }
    ctx.restore();
}

const genericFamilies = ['serif', 'sans-serif', 'monospace', 'cursive', 'fantasy', 'system-ui'];

function fontOf(o, size) {
    const family = String(o.fontFamily || 'sans-serif');
    const quoted = genericFamilies.includes(family) || /[,"']/.test(family) ? family : `"${family}"`;
    return `${o.fontStyle || 'normal'} ${o.fontWeight || 'normal'} ${size}px ${quoted}`;
}

/** Splits the text at its line breaks and wraps each line at word boundaries to the box width. */
function wrapLines(ctx, text, maxWidth) {
    const lines = [];
    for (const paragraph of String(text ?? '').split('\n')) {
        let line = '';
        for (const word of paragraph.split(' ')) {
            const next = line ? line + ' ' + word : word;
            if (line && ctx.measureText(next).width > maxWidth) {
                lines.push(line);
                line = word;
            } else {
                line = next;
            }
        }
        lines.push(line);
    }
    return lines;
}

function drawText(ctx, o, b) {
    let size = o.fontSize || 16;
    ctx.font = fontOf(o, size);
    let lines = wrapLines(ctx, o.text, b.w);
    // Auto-fit shrinks the type (down to 6 px) until the wrapped text fits the box height.
    while (o.autoFitText && size > 6 && lines.length * size * 1.2 > b.h) {
        size -= 1;
        ctx.font = fontOf(o, size);
        lines = wrapLines(ctx, o.text, b.w);
    }
    ctx.fillStyle = o.color || '#000000';
    ctx.textBaseline = 'top';
    ctx.textAlign = o.textAlign === 'center' || o.textAlign === 'right' ? o.textAlign : 'left';
    const x = ctx.textAlign === 'center' ? b.x + b.w / 2 : ctx.textAlign === 'right' ? b.x + b.w : b.x;
    lines.forEach((line, i) => ctx.fillText(line, x, b.y + i * size * 1.2));
}

function drawImageObject(ctx, o, b) {
    const img = loadedImage(o.imageId);
    if (!img) {
        ctx.fillStyle = '#e5e7eb';
        ctx.fillRect(b.x, b.y, b.w, b.h);
        return;
    }
    const filters = [];
    if (o.brightness) filters.push(`brightness(${100 + o.brightness}%)`);
    if (o.contrast) filters.push(`contrast(${100 + o.contrast}%)`);
    if (o.saturation) filters.push(`saturate(${100 + o.saturation}%)`);
    if (filters.length) ctx.filter = filters.join(' ');
    if (o.flipH || o.flipV) {
        ctx.translate(b.x + b.w / 2, b.y + b.h / 2);
        ctx.scale(o.flipH ? -1 : 1, o.flipV ? -1 : 1);
        ctx.translate(-(b.x + b.w / 2), -(b.y + b.h / 2));
    }
    const c = o.crop;
    if (c && c.width > 0 && c.height > 0) ctx.drawImage(img, c.x, c.y, c.width, c.height, b.x, b.y, b.w, b.h);
    else ctx.drawImage(img, b.x, b.y, b.w, b.h);
}

function shapePath(ctx, o, b) {
    ctx.beginPath();
    switch (o.shapeType) {
        case 'ellipse':
            ctx.ellipse(b.x + b.w / 2, b.y + b.h / 2, b.w / 2, b.h / 2, 0, 0, Math.PI * 2);
            break;
        case 'triangle':
            ctx.moveTo(b.x + b.w / 2, b.y);
            ctx.lineTo(b.x + b.w, b.y + b.h);
            ctx.lineTo(b.x, b.y + b.h);
            ctx.closePath();
            break;
        case 'line':
        case 'arrow':
            ctx.moveTo(o.x, o.y);
            ctx.lineTo(o.x + o.width, o.y + o.height);
            break;
        default:
            if (o.cornerRadius > 0) ctx.roundRect(b.x, b.y, b.w, b.h, Math.min(o.cornerRadius, b.w / 2, b.h / 2));
            else ctx.rect(b.x, b.y, b.w, b.h);
    }
}

function drawShape(ctx, o, b) {
    const isLine = o.shapeType === 'line' || o.shapeType === 'arrow';
    shapePath(ctx, o, b);
    const fillImg = !isLine && loadedImage(o.fillImageId);
    if (fillImg) {
        // The image covers the shape, scaled by fillImageScale and moved by the offsets.
        ctx.save();
        ctx.clip();
        const iw = fillImg.naturalWidth || fillImg.width, ih = fillImg.naturalHeight || fillImg.height;
        const scale = Math.max(b.w / iw, b.h / ih) * (o.fillImageScale || 1);
        const dw = iw * scale, dh = ih * scale;
        ctx.drawImage(fillImg, b.x + (b.w - dw) / 2 + (o.fillImageOffsetX || 0), b.y + (b.h - dh) / 2 + (o.fillImageOffsetY || 0), dw, dh);
        ctx.restore();
    } else if (!isLine && o.fillColor) {
        ctx.fillStyle = o.fillColor;
        ctx.fill();
    }
    const sw = o.strokeWidth ?? 0;
    if (sw > 0 && o.strokeColor) {
        ctx.strokeStyle = o.strokeColor;
        ctx.lineWidth = sw;
        ctx.setLineDash(o.lineDash === 'dashed' ? [sw * 3, sw * 2] : o.lineDash === 'dotted' ? [sw, sw * 1.5] : []);
        ctx.stroke();
        ctx.setLineDash([]);
        if (o.shapeType === 'arrow') {
            if (o.arrowEnd && o.arrowEnd !== 'none') arrowHead(ctx, o.x, o.y, o.x + o.width, o.y + o.height, sw);
            if (o.arrowStart && o.arrowStart !== 'none') arrowHead(ctx, o.x + o.width, o.y + o.height, o.x, o.y, sw);
        }
    }
}

function arrowHead(ctx, fromX, fromY, toX, toY, sw) {
    const a = Math.atan2(toY - fromY, toX - fromX);
    const len = Math.max(10, sw * 4);
    ctx.beginPath();
    ctx.moveTo(toX, toY);
    ctx.lineTo(toX - len * Math.cos(a - Math.PI / 6), toY - len * Math.sin(a - Math.PI / 6));
    ctx.lineTo(toX - len * Math.cos(a + Math.PI / 6), toY - len * Math.sin(a + Math.PI / 6));
    ctx.closePath();
    ctx.fillStyle = ctx.strokeStyle;
    ctx.fill();
}

/** Path points are where they were drawn; their bounds are mapped onto the object's current box. */
function drawPath(ctx, o, b) {
    const nodes = o.bezierNodes && o.bezierNodes.length ? o.bezierNodes : null;
    const pts = nodes || o.points || [];
    if (pts.length < 2 || !o.strokeColor) return;
    const xs = pts.map(p => p.x), ys = pts.map(p => p.y);
    const minX = Math.min(...xs), minY = Math.min(...ys);
    const sx = Math.max(...xs) - minX > 0 ? b.w / (Math.max(...xs) - minX) : 1;
    const sy = Math.max(...ys) - minY > 0 ? b.h / (Math.max(...ys) - minY) : 1;
    const X = v => b.x + (v - minX) * sx, Y = v => b.y + (v - minY) * sy;
    ctx.beginPath();
    ctx.moveTo(X(pts[0].x), Y(pts[0].y));
    for (let i = 1; i < pts.length; i++) {
        const p = pts[i], prev = pts[i - 1];
        if (nodes && (prev.cp2X != null || p.cp1X != null)) {
            ctx.bezierCurveTo(X(prev.cp2X ?? prev.x), Y(prev.cp2Y ?? prev.y), X(p.cp1X ?? p.x), Y(p.cp1Y ?? p.y), X(p.x), Y(p.y));
        } else {
            ctx.lineTo(X(p.x), Y(p.y));
        }
    }
    if (o.isClosed) ctx.closePath();
    ctx.strokeStyle = o.strokeColor;
    ctx.lineWidth = o.strokeWidth || 1;
    ctx.lineCap = o.lineCap || 'round';
    ctx.lineJoin = o.lineJoin || 'round';
    ctx.stroke();
}

/** A form-control mock-up: its box, a bar for sliders and progress, a tick box for check boxes and switches, and its text. */
function drawWebComponent(ctx, o, b) {
    ctx.beginPath();
    ctx.roundRect(b.x, b.y, b.w, b.h, Math.min(o.borderRadius || 0, b.w / 2, b.h / 2));
    ctx.fillStyle = o.backgroundColor || '#ffffff';
    ctx.fill();
    if (o.borderWidth > 0) {
        ctx.strokeStyle = o.borderColor || '#cccccc';
        ctx.lineWidth = o.borderWidth;
        ctx.setLineDash(o.borderStyle === 'dashed' ? [6, 4] : o.borderStyle === 'dotted' ? [2, 3] : []);
        ctx.stroke();
        ctx.setLineDash([]);
    }
    const size = o.fontSize || 14;
    const pad = Math.min(8, b.w / 10);
    let textX = b.x + pad;
    if (o.componentType === 'ProgressBar' || o.componentType === 'Slider') {
        ctx.fillStyle = o.accentColor || '#3b82f6';
        ctx.fillRect(b.x, b.y, b.w * Math.max(0, Math.min(100, o.progress ?? 0)) / 100, b.h);
        return;
    }
    if (o.componentType === 'Checkbox' || o.componentType === 'Switch') {
        const s = Math.min(size, b.h - 4);
        ctx.strokeStyle = o.accentColor || '#3b82f6';
        ctx.lineWidth = 1.5;
        ctx.strokeRect(textX, b.y + (b.h - s) / 2, s, s);
        if (o.isChecked) {
            ctx.fillStyle = o.accentColor || '#3b82f6';
            ctx.fillRect(textX + 3, b.y + (b.h - s) / 2 + 3, s - 6, s - 6);
        }
        textX += s + pad;
    }
    const text = o.componentType === 'Dropdown' && o.options?.length ? o.options[o.selectedIndex] ?? o.options[0]
        : o.value || o.label || o.placeholder || '';
    ctx.fillStyle = o.textColor || '#333333';
    ctx.font = `${size}px sans-serif`;
    ctx.textBaseline = 'middle';
    ctx.fillText(text, textX, b.y + b.h / 2, Math.max(1, b.x + b.w - textX - pad));
}

// ---------- downloads ----------

export function downloadBlob(bytes, fileName, mime) {
    saveBlob(new Blob([bytes], { type: mime || 'application/octet-stream' }), fileName);
}

/** Zips the files (stored, not compressed); a repeated name gets " (2)", " (3)", ... before its extension. */
export function downloadBannersAsZip(entries, zipName) {
    const used = new Set();
    const files = (entries || []).map(e => {
        let name = String(e.fileName || 'banner');
        const dot = name.lastIndexOf('.');
        const stem = dot > 0 ? name.slice(0, dot) : name, ext = dot > 0 ? name.slice(dot) : '';
        for (let n = 2; used.has(name.toLowerCase()); n++) name = `${stem} (${n})${ext}`;
        used.add(name.toLowerCase());
        return { name: new TextEncoder().encode(name), data: e.bytes instanceof Uint8Array ? e.bytes : new Uint8Array(e.bytes || []) };
    });
    saveBlob(new Blob([zipStore(files)], { type: 'application/zip' }), zipName || 'banners.zip');
}

function saveBlob(blob, fileName) {
    const url = URL.createObjectURL(blob);
    const a = document.createElement('a');
    a.href = url;
    a.download = fileName;
    document.body.appendChild(a);
    a.click();
    a.remove();
    setTimeout(() => URL.revokeObjectURL(url), 10000);
}

let crcTable = null;

function crc32(data) {
    if (!crcTable) {
        crcTable = new Uint32Array(256);
        for (let n = 0; n < 256; n++) {
            let c = n;
            for (let k = 0; k < 8; k++) c = c & 1 ? 0xedb88320 ^ (c >>> 1) : c >>> 1;
            crcTable[n] = c >>> 0;
        }
    }
    let crc = 0xffffffff;
    for (let i = 0; i < data.length; i++) crc = crcTable[(crc ^ data[i]) & 0xff] ^ (crc >>> 8);
    return (crc ^ 0xffffffff) >>> 0;
}

/** A ZIP archive with each file stored as is: local headers with the data, then the central directory. */
function zipStore(files) {
    const parts = [], central = [];
    let offset = 0;
    for (const f of files) {
        const crc = crc32(f.data);
        const local = new DataView(new ArrayBuffer(30));
        local.setUint32(0, 0x04034b50, true);
        local.setUint16(4, 20, true);
        local.setUint16(6, 0x0800, true);          // names are UTF-8
        local.setUint32(14, crc, true);
        local.setUint32(18, f.data.length, true);
        local.setUint32(22, f.data.length, true);
        local.setUint16(26, f.name.length, true);
        parts.push(local, f.name, f.data);

        const dir = new DataView(new ArrayBuffer(46));
        dir.setUint32(0, 0x02014b50, true);
        dir.setUint16(4, 20, true);
        dir.setUint16(6, 20, true);
        dir.setUint16(8, 0x0800, true);
        dir.setUint32(16, crc, true);
        dir.setUint32(20, f.data.length, true);
        dir.setUint32(24, f.data.length, true);
        dir.setUint16(28, f.name.length, true);
        dir.setUint32(42, offset, true);
        central.push(dir, f.name);
        offset += 30 + f.name.length + f.data.length;
    }
    const centralSize = central.reduce((n, p) => n + p.byteLength, 0);
    const end = new DataView(new ArrayBuffer(22));
    end.setUint32(0, 0x06054b50, true);
    end.setUint16(8, files.length, true);
    end.setUint16(10, files.length, true);
    end.setUint32(12, centralSize, true);
    end.setUint32(16, offset, true);
    return new Blob([...parts, ...central, end]);
}
