// evnobexImageEditor.js: the canvas side of EvnobexImageEditor. It draws the document the component sends (layers of
// shapes, text, images, paths and web-component mock-ups, with adjustments, effects, smart filters and masks), draws the
// overlay (grid, guides, selection handles, marching ants, tool previews), reports pointer, wheel and key input in
// canvas units to the component, and does the pixel work the tools ask for. Images and masks live here, by id.

/** Bitmaps by image or mask id, each kept as a canvas so it can be painted into. */
const images = new Map();
/** Editor state by main canvas. */
const states = new WeakMap();
/** The most recently started editor, for the calls that name no canvas. */
let current = null;
/** Font families whose FontFace has been requested, by family. */
const fontLoads = new Map();

const BLENDS = {
    normal: 'source-over', multiply: 'multiply', screen: 'screen', overlay: 'overlay', darken: 'darken', lighten: 'lighten',
    colordodge: 'color-dodge', colorburn: 'color-burn', softlight: 'soft-light', hardlight: 'hard-light',
    difference: 'difference', exclusion: 'exclusion'
};

function stateOf(canvas) { return (canvas && states.get(canvas)) || current; }

function newCanvas(w, h) {
    const c = document.createElement('canvas');
    c.width = Math.max(1, Math.round(w));
    c.height = Math.max(1, Math.round(h));
    return c;
}

function copyCanvas(src) {
    const c = newCanvas(src.width, src.height);
    c.getContext('2d').drawImage(src, 0, 0);
    return c;
}

/** Marks a bitmap as changed, so caches built from it (mask alpha) are rebuilt. */
function touch(c) { c._version = (c._version || 0) + 1; }

function toBase64(c) { return c.toDataURL('image/png').split(',')[1]; }

function pt(p) { return { x: p.x ?? p.X ?? p[0], y: p.y ?? p.Y ?? p[1] }; }

function newId(prefix) { return prefix + '-' + Math.random().toString(36).slice(2) + Date.now().toString(36); }

function toComposite(name) {
    if (!name) return 'source-over';
    if (name.includes('-') || name === 'source-over') return name;
    return BLENDS[name.toLowerCase()] || 'source-over';
}

function isNone(color) { return !color || color === 'transparent' || color === 'none'; }

function loadImage(url) {
    return new Promise((resolve, reject) => {
        const img = new Image();
        img.onload = () => resolve(img);
        img.onerror = () => reject(new Error('image could not be decoded'));
        img.src = url;
    });
}

function canvasToBytes(c, mime, quality) {
    return new Promise(resolve => c.toBlob(async blob => {
        resolve(blob ? new Uint8Array(await blob.arrayBuffer()) : new Uint8Array(0));
    }, mime, quality));
}

function polygonPath(ctx, poly) {
    ctx.beginPath();
    poly.forEach((p, i) => { const q = pt(p); if (i === 0) ctx.moveTo(q.x, q.y); else ctx.lineTo(q.x, q.y); });
    ctx.closePath();
}

/** The box of the pixels that are not fully transparent, or null for an empty canvas. */
function opaqueBounds(c) {
    const { width: w, height: h } = c;
    const d = c.getContext('2d').getImageData(0, 0, w, h).data;
    let minX = w, minY = h, maxX = -1, maxY = -1;
    for (let y = 0; y < h; y++) {
        for (let x = 0; x < w; x++) {
            if (d[(y * w + x) * 4 + 3] !== 0) {
                if (x < minX) minX = x;
                if (x > maxX) maxX = x;
                if (y < minY) minY = y;
                if (y > maxY) maxY = y;
            }
        }
    }
    return maxX < 0 ? null : { x: minX, y: minY, w: maxX - minX + 1, h: maxY - minY + 1 };
}

/** Crops a canvas to its pixels and keeps the result as a new image: {x, y, width, height, imageId, sourceWidth, sourceHeight}. */
function storeTrimmed(c) {
    const b = opaqueBounds(c);
    if (!b) return null;
    const out = newCanvas(b.w, b.h);
    out.getContext('2d').drawImage(c, -b.x, -b.y);
    const id = newId('img');
    images.set(id, out);
    return { x: b.x, y: b.y, width: b.w, height: b.h, imageId: id, sourceWidth: b.w, sourceHeight: b.h };
}

/** Seeded random numbers, so a spray stroke looks the same every time it is drawn. */
function rng(seed) {
    let a = seed >>> 0;
    return () => {
        a = (a + 0x6D2B79F5) >>> 0;
        let t = a;
        t = Math.imul(t ^ (t >>> 15), t | 1);
        t ^= t + Math.imul(t ^ (t >>> 7), t | 61);
        return ((t ^ (t >>> 14)) >>> 0) / 4294967296;
    };
}

function hexToRgb(hex) {
    const c = document.createElement('canvas').getContext('2d');
    c.fillStyle = hex || '#000';
    const v = c.fillStyle;
    if (v.startsWith('#')) return [parseInt(v.slice(1, 3), 16), parseInt(v.slice(3, 5), 16), parseInt(v.slice(5, 7), 16)];
    const m = v.match(/[\d.]+/g) || [0, 0, 0];
    return [+m[0], +m[1], +m[2]];
}

// ───────────────────────────── Start, input and disposal ─────────────────────────────

export function init(canvas, overlay, w, h, dotNet, isDemo) {
    if (states.has(canvas)) dispose(canvas);
    canvas.width = overlay.width = Math.max(1, w);
    canvas.height = overlay.height = Math.max(1, h);
    const s = {
        canvas, overlay, dotNet, isDemo, w: canvas.width, h: canvas.height,
        tool: 'select', sel: null, guides: [], ants: null, antsOffset: 0, preview: null, grid: 0,
        lastRender: null, queue: Promise.resolve(), pendingMove: null, pendingPan: null, pendingHover: null,
        down: false, active: false, lastX: 0, lastY: 0
    };
    states.set(canvas, s);
    current = s;

    const onDown = e => {
        if (e.button !== 0) return;
        s.active = true;
        s.down = true;
        if (document.activeElement && document.activeElement !== document.body && !document.activeElement.classList.contains('evnobex-ie-inline-text'))
            document.activeElement.blur?.();
        overlay.setPointerCapture?.(e.pointerId);
        e.preventDefault();
        const p = toDoc(s, e);
        s.lastX = e.clientX; s.lastY = e.clientY;
        call(s, 'OnPointerDown', p.x, p.y, e.button, e.shiftKey, e.ctrlKey || e.metaKey);
    };
    const onMove = e => {
        const p = toDoc(s, e);
        if (s.down) {
            if (s.tool === 'pan') {
                queuePan(s, e.clientX - s.lastX, e.clientY - s.lastY);
                s.lastX = e.clientX; s.lastY = e.clientY;
            } else {
                queueMove(s, p.x, p.y, e.shiftKey);
            }
        } else if (s.tool === 'polyLasso') {
            queueHover(s, p.x, p.y);
        }
    };
    const onUp = e => {
        if (!s.down) return;
        s.down = false;
        overlay.releasePointerCapture?.(e.pointerId);
        const p = toDoc(s, e);
        call(s, 'OnPointerUp', p.x, p.y);
    };
    const onDbl = e => { const p = toDoc(s, e); call(s, 'OnDoubleClick', p.x, p.y); };
    const onWheel = e => {
        if (!(e.ctrlKey || e.metaKey)) return;
        e.preventDefault();
        call(s, 'OnWheel', e.deltaY, true);
    };
    const container = overlay.closest('.evnobex-ie') || overlay.parentElement;
    const onDocDown = e => { if (!container.contains(e.target) && !e.target.closest?.('.evnobex-ie-font-picker')) s.active = false; };
    const onKeyDown = e => {
        if (!s.active || isTyping(e.target)) return;
        const ctrl = e.ctrlKey || e.metaKey;
        const k = e.key;
        if ((ctrl && /^[zyachsjtrvIi]$/.test(k)) || k === ' ' || k === 'Delete' || k === 'Backspace' || k.startsWith('Arrow'))
            e.preventDefault();
        call(s, 'OnKeyDown', k, ctrl, e.shiftKey, e.altKey);
    };
    const onKeyUp = e => { if (s.active && !isTyping(e.target)) call(s, 'OnKeyUp', e.key); };
    const onContext = e => e.preventDefault();

    overlay.addEventListener('pointerdown', onDown);
    overlay.addEventListener('pointermove', onMove);
    overlay.addEventListener('pointerup', onUp);
    overlay.addEventListener('pointercancel', onUp);
    overlay.addEventListener('dblclick', onDbl);
    overlay.addEventListener('wheel', onWheel, { passive: false });
    overlay.addEventListener('contextmenu', onContext);
    document.addEventListener('pointerdown', onDocDown, true);
    document.addEventListener('keydown', onKeyDown);
    document.addEventListener('keyup', onKeyUp);
    s.detach = () => {
        overlay.removeEventListener('pointerdown', onDown);
        overlay.removeEventListener('pointermove', onMove);
        overlay.removeEventListener('pointerup', onUp);
        overlay.removeEventListener('pointercancel', onUp);
        overlay.removeEventListener('dblclick', onDbl);
        overlay.removeEventListener('wheel', onWheel);
        overlay.removeEventListener('contextmenu', onContext);
        document.removeEventListener('pointerdown', onDocDown, true);
        document.removeEventListener('keydown', onKeyDown);
        document.removeEventListener('keyup', onKeyUp);
    };
    s.antsTimer = setInterval(() => {
        if (!s.ants) return;
        s.antsOffset = (s.antsOffset + 1) % 16;
        drawOverlay(s);
    }, 120);
    drawOverlay(s);
}

function isTyping(target) {
    if (!target || !target.tagName) return false;
    const tag = target.tagName;
    return tag === 'INPUT' || tag === 'TEXTAREA' || tag === 'SELECT' || target.isContentEditable;
}

/** Pointer position in canvas units: the canvas is scaled by the stage's zoom, so the box is divided out. */
function toDoc(s, e) {
    const r = s.overlay.getBoundingClientRect();
    const x = (e.clientX - r.left) * s.w / (r.width || 1);
    const y = (e.clientY - r.top) * s.h / (r.height || 1);
    return { x: Math.round(x * 100) / 100, y: Math.round(y * 100) / 100 };
}

/** Callbacks go one after another, so a release never overtakes the moves before it. */
function call(s, method, ...args) {
    s.queue = s.queue.then(() => s.dotNet.invokeMethodAsync(method, ...args)).catch(err => console.error(err));
    return s.queue;
}

/** Moves that arrive while one is waiting are folded into it; the positions passed on the way ride along. */
function queueMove(s, x, y, shift) {
    if (s.pendingMove) {
        const m = s.pendingMove;
        m.batch.push({ x: m.x, y: m.y });
        m.x = x; m.y = y; m.shift = shift;
        return;
    }
    const m = s.pendingMove = { x, y, shift, batch: [] };
    s.queue = s.queue.then(() => {
        s.pendingMove = null;
        return s.dotNet.invokeMethodAsync('OnPointerMove', m.x, m.y, m.batch, m.shift);
    }).catch(err => console.error(err));
}

function queuePan(s, dx, dy) {
    if (s.pendingPan) { s.pendingPan.dx += dx; s.pendingPan.dy += dy; return; }
    const m = s.pendingPan = { dx, dy };
    s.queue = s.queue.then(() => {
        s.pendingPan = null;
        return s.dotNet.invokeMethodAsync('OnPanDelta', m.dx, m.dy);
    }).catch(err => console.error(err));
}

function queueHover(s, x, y) {
    if (s.pendingHover) { s.pendingHover.x = x; s.pendingHover.y = y; return; }
    const m = s.pendingHover = { x, y };
    s.queue = s.queue.then(() => {
        s.pendingHover = null;
        return s.dotNet.invokeMethodAsync('OnPointerHover', m.x, m.y);
    }).catch(err => console.error(err));
}

export function dispose(canvas) {
    const s = states.get(canvas) || (canvas ? null : current);
    if (!s) return;
    s.detach?.();
    clearInterval(s.antsTimer);
    states.delete(s.canvas);
    if (current === s) current = null;
    hideInlineTextEditor();
    closeFontPicker();
}

export function resize(canvas, overlay, w, h) {
    const s = stateOf(canvas);
    canvas.width = overlay.width = Math.max(1, w);
    canvas.height = overlay.height = Math.max(1, h);
    if (s) { s.w = canvas.width; s.h = canvas.height; drawOverlay(s); }
}

export function hasFileSystemAccess() { return typeof window.showSaveFilePicker === 'function'; }

export function setActiveTool(canvas, tool, cursor) {
    const s = stateOf(canvas);
    if (!s) return;
    s.tool = tool;
    s.overlay.style.cursor = cursor || 'default';
}

export function setSelectedObjectInfo(canvas, info) {
    const s = stateOf(canvas);
    if (!s) return;
    s.sel = info;
    drawOverlay(s);
}

export function renderGuides(canvas, guides) {
    const s = stateOf(canvas);
    if (!s) return;
    s.guides = (guides || []).map(g => ({ isH: g.isH, pos: g.pos, color: g.color || '#00b4d8' }));
    drawOverlay(s);
}

/** Drag frames are drawn in full, so nothing needs keeping between them. */
export function captureDragSnapshots() { }
export function clearDragSnapshots() { }

// Preset layers: the component has no kind of preset layer to run, so these have nothing to do.
export function syncPresetLayer() { }
export function destroyPresetLayer() { }
export function disposeAllPresetLayers() { }

// ───────────────────────────── Drawing objects ─────────────────────────────

const GENERIC_FONTS = new Set(['serif', 'sans-serif', 'monospace', 'cursive', 'fantasy', 'system-ui']);

function fontFamilyCss(family) {
    if (!family) return 'sans-serif';
    return GENERIC_FONTS.has(family) || /^["']/.test(family) ? family : `"${family}", sans-serif`;
}

/** Starts loading a text's own font once; the document is drawn again when it arrives. */
function requestFont(family, url) {
    if (!url || !family || fontLoads.has(family)) return;
    const face = new FontFace(family, `url(${url})`);
    fontLoads.set(family, face.load().then(f => {
        document.fonts.add(f);
        if (current?.lastRender) render(current.canvas, current.lastRender);
    }).catch(() => { }));
}

function drawObject(ctx, o) {
    if (!o) return;
    ctx.save();
    ctx.globalAlpha *= o.opacity ?? 1;
    const cx = o.x + o.width / 2, cy = o.y + o.height / 2;
    if (o.rotation || o.skewX || o.skewY) {
        ctx.translate(cx, cy);
        if (o.rotation) ctx.rotate(o.rotation * Math.PI / 180);
        if (o.skewX || o.skewY) ctx.transform(1, Math.tan((o.skewY || 0) * Math.PI / 180), Math.tan((o.skewX || 0) * Math.PI / 180), 1, 0, 0);
        ctx.translate(-cx, -cy);
    }
    switch (o.type) {
        case 'shape': drawShape(ctx, o); break;
        case 'text': drawText(ctx, o); break;
        case 'path': drawPathObject(ctx, o); break;
        case 'image': drawImageObject(ctx, o); break;
        case 'webcomponent': drawWebComponent(ctx, o); break;
    }
    ctx.restore();
}

function shapePath(ctx, type, x, y, w, h, radius) {
    ctx.beginPath();
    switch (type) {
        case 'ellipse':
            ctx.ellipse(x + w / 2, y + h / 2, Math.abs(w / 2), Math.abs(h / 2), 0, 0, Math.PI * 2);
            break;
        case 'triangle':
            ctx.moveTo(x + w / 2, y);
            ctx.lineTo(x + w, y + h);
            ctx.lineTo(x, y + h);
            ctx.closePath();
            break;
        case 'line':
        case 'arrow':
            ctx.moveTo(x, y);
            ctx.lineTo(x + w, y + h);
            break;
        default: {
            const left = Math.min(x, x + w), top = Math.min(y, y + h), aw = Math.abs(w), ah = Math.abs(h);
            const r = Math.max(0, Math.min(radius || 0, aw / 2, ah / 2));
            if (r > 0) ctx.roundRect(left, top, aw, ah, r); else ctx.rect(left, top, aw, ah);
        }
    }
}

function applyDash(ctx, dash, width) {
    const w = Math.max(1, width);
    if (dash === 'dashed') ctx.setLineDash([w * 3, w * 2]);
    else if (dash === 'dotted') { ctx.setLineDash([0.1, w * 2]); ctx.lineCap = 'round'; }
    else ctx.setLineDash([]);
}

function arrowHead(ctx, fromX, fromY, toX, toY, size) {
    const a = Math.atan2(toY - fromY, toX - fromX);
    ctx.beginPath();
    ctx.moveTo(toX, toY);
    ctx.lineTo(toX - size * Math.cos(a - Math.PI / 7), toY - size * Math.sin(a - Math.PI / 7));
    ctx.lineTo(toX - size * Math.cos(a + Math.PI / 7), toY - size * Math.sin(a + Math.PI / 7));
    ctx.closePath();
    ctx.fill();
}

function drawShape(ctx, o) {
    const type = (o.shapeType || 'rectangle').toLowerCase();
    const { x, y, width: w, height: h } = o;
    const sw = o.strokeWidth || 0;
    const hasStroke = sw > 0 && !isNone(o.strokeColor);
    if (type === 'line' || type === 'arrow') {
        if (!hasStroke) return;
        ctx.strokeStyle = o.strokeColor;
        ctx.fillStyle = o.strokeColor;
        ctx.lineWidth = sw;
        ctx.lineCap = 'round';
        applyDash(ctx, o.lineDash, sw);
        shapePath(ctx, type, x, y, w, h);
        ctx.stroke();
        ctx.setLineDash([]);
        if (type === 'arrow') {
            const size = Math.max(10, sw * 3);
            if (o.arrowEnd && o.arrowEnd !== 'none') arrowHead(ctx, x, y, x + w, y + h, size);
            if (o.arrowStart && o.arrowStart !== 'none') arrowHead(ctx, x + w, y + h, x, y, size);
        }
        return;
    }
    const align = o.strokeAlignment || 'center';
    const fill = () => {
        shapePath(ctx, type, x, y, w, h, o.cornerRadius);
        if (!isNone(o.fillColor)) { ctx.fillStyle = o.fillColor; ctx.fill(); }
        const img = o.fillImageId && images.get(o.fillImageId);
        if (img) {
            ctx.save();
            ctx.clip();
            const sc = o.fillImageScale || 1;
            ctx.drawImage(img, Math.min(x, x + w) + (o.fillImageOffsetX || 0), Math.min(y, y + h) + (o.fillImageOffsetY || 0), img.width * sc, img.height * sc);
            ctx.restore();
        }
    };
    const stroke = () => {
        if (!hasStroke) return;
        ctx.save();
        ctx.strokeStyle = o.strokeColor;
        applyDash(ctx, o.lineDash, sw);
        shapePath(ctx, type, x, y, w, h, o.cornerRadius);
        if (align === 'inside') { ctx.clip(); ctx.lineWidth = sw * 2; }
        else ctx.lineWidth = align === 'outside' ? sw * 2 : sw;
        ctx.stroke();
        ctx.restore();
    };
    if (align === 'outside') { stroke(); fill(); }
    else { fill(); stroke(); }
}

function wrapLines(ctx, text, maxWidth) {
    const lines = [];
    for (const para of String(text ?? '').split('\n')) {
        if (!maxWidth || maxWidth <= 0) { lines.push(para); continue; }
        let line = '';
        for (const word of para.split(' ')) {
            const test = line ? line + ' ' + word : word;
            if (line && ctx.measureText(test).width > maxWidth) { lines.push(line); line = word; }
            else line = test;
        }
        lines.push(line);
    }
    return lines;
}

function drawText(ctx, o) {
    if (o.isEditing) return;
    requestFont(o.fontFamily, o.fontUrl);
    let size = o.fontSize || 24;
    const font = sz => `${o.fontStyle || 'normal'} ${o.fontWeight || 'normal'} ${sz}px ${fontFamilyCss(o.fontFamily)}`;
    ctx.font = font(size);
    ctx.fillStyle = o.color || '#000000';
    if (o.attachedPath) { drawTextOnPath(ctx, o, o.attachedPath); return; }
    let lines;
    if (o.autoFitText) {
        // Auto-fit keeps each line whole and shrinks the font until the text fits the box.
        lines = String(o.text ?? '').split('\n');
        const widest = Math.max(1, ...lines.map(l => ctx.measureText(l).width));
        const byWidth = o.width > 0 ? o.width / widest : 1;
        const byHeight = o.height > 0 ? o.height / (lines.length * size * 1.2) : 1;
        size = Math.max(4, size * Math.min(1, byWidth, byHeight));
        ctx.font = font(size);
    } else {
        lines = wrapLines(ctx, o.text, o.width);
    }
    ctx.textBaseline = 'top';
    const align = o.textAlign || 'left';
    ctx.textAlign = align === 'center' ? 'center' : align === 'right' ? 'right' : 'left';
    const tx = align === 'center' ? o.x + o.width / 2 : align === 'right' ? o.x + o.width : o.x;
    lines.forEach((line, i) => ctx.fillText(line, tx, o.y + i * size * 1.2));
}

function flattenBezier(nodes, closed, offX = 0, offY = 0) {
    const ns = nodes.map(n => ({ x: n.x + offX, y: n.y + offY, c1x: n.cp1x ?? n.cp1X, c1y: n.cp1y ?? n.cp1Y, c2x: n.cp2x ?? n.cp2X, c2y: n.cp2y ?? n.cp2Y }));
    const out = [];
    const seg = (a, b) => {
        const p1 = { x: a.c2x != null ? a.c2x + offX : a.x, y: a.c2y != null ? a.c2y + offY : a.y };
        const p2 = { x: b.c1x != null ? b.c1x + offX : b.x, y: b.c1y != null ? b.c1y + offY : b.y };
        for (let t = 0; t <= 1; t += 1 / 24) {
            const u = 1 - t;
            out.push({
                x: u * u * u * a.x + 3 * u * u * t * p1.x + 3 * u * t * t * p2.x + t * t * t * b.x,
                y: u * u * u * a.y + 3 * u * u * t * p1.y + 3 * u * t * t * p2.y + t * t * t * b.y
            });
        }
    };
    for (let i = 1; i < ns.length; i++) seg(ns[i - 1], ns[i]);
    if (closed && ns.length > 2) seg(ns[ns.length - 1], ns[0]);
    return out;
}

function drawTextOnPath(ctx, o, ap) {
    let pts = ap.bezier ? flattenBezier(ap.bezier, ap.closed) : (ap.points || []).map(pt);
    if (pts.length < 2) return;
    if (o.pathTextReverse) pts = pts.slice().reverse();
    const cum = [0];
    for (let i = 1; i < pts.length; i++) cum.push(cum[i - 1] + Math.hypot(pts[i].x - pts[i - 1].x, pts[i].y - pts[i - 1].y));
    const at = d => {
        let i = 1;
        while (i < cum.length - 1 && cum[i] < d) i++;
        const t = (d - cum[i - 1]) / ((cum[i] - cum[i - 1]) || 1);
        const a = pts[i - 1], b = pts[i];
        return { x: a.x + (b.x - a.x) * t, y: a.y + (b.y - a.y) * t, angle: Math.atan2(b.y - a.y, b.x - a.x) };
    };
    ctx.textBaseline = 'middle';
    ctx.textAlign = 'center';
    let dist = o.pathTextOffset || 0;
    for (const ch of String(o.text ?? '')) {
        const w = ctx.measureText(ch).width;
        const mid = dist + w / 2;
        if (mid > cum[cum.length - 1]) break;
        if (mid >= 0) {
            const p = at(mid);
            ctx.save();
            ctx.translate(p.x, p.y);
            ctx.rotate(p.angle);
            ctx.fillText(ch, 0, 0);
            ctx.restore();
        }
        dist += w;
    }
}

/** The padding a point path was drawn with around its points: the nib of calligraphy, the radius of spray. */
function pathPad(o) {
    const f = o.falloffCurve || '';
    if (f.startsWith('calligraphy:')) return (o.strokeWidth || 0) * (parseFloat(f.split(':')[1]) || 0);
    if (f.startsWith('spray:')) return o.strokeWidth || 0;
    return 0;
}

/** Points keep the coordinates they were drawn at; they are mapped from their padded box onto the object's box. */
function mapPathPoints(o) {
    const pts = (o.points || []).map(pt);
    if (pts.length === 0) return { pts, scale: 1 };
    const pad = pathPad(o);
    const minX = Math.min(...pts.map(p => p.x)) - pad, minY = Math.min(...pts.map(p => p.y)) - pad;
    const srcW = Math.max(Math.max(...pts.map(p => p.x)) + pad - minX, 1);
    const srcH = Math.max(Math.max(...pts.map(p => p.y)) + pad - minY, 1);
    const sx = o.width / srcW, sy = o.height / srcH;
    return { pts: pts.map(p => ({ x: o.x + (p.x - minX) * sx, y: o.y + (p.y - minY) * sy })), scale: Math.sqrt(Math.abs(sx * sy)) || 1 };
}

/** Pen paths: node coordinates plus the offset that puts their box (anchors and handles) at the object's x, y. */
function bezierOffset(o) {
    let minX = Infinity, minY = Infinity;
    for (const n of o.bezierNodes) {
        const xs = [n.x, n.cp1x ?? n.cp1X, n.cp2x ?? n.cp2X].filter(v => v != null);
        const ys = [n.y, n.cp1y ?? n.cp1Y, n.cp2y ?? n.cp2Y].filter(v => v != null);
        minX = Math.min(minX, ...xs);
        minY = Math.min(minY, ...ys);
    }
    return { x: o.x - minX, y: o.y - minY };
}

function bezierPath(ctx, nodes, closed, offX, offY) {
    const ns = nodes.map(n => ({ x: n.x + offX, y: n.y + offY, c1x: n.cp1x ?? n.cp1X, c1y: n.cp1y ?? n.cp1Y, c2x: n.cp2x ?? n.cp2X, c2y: n.cp2y ?? n.cp2Y }));
    const seg = (a, b) => ctx.bezierCurveTo(
        a.c2x != null ? a.c2x + offX : a.x, a.c2y != null ? a.c2y + offY : a.y,
        b.c1x != null ? b.c1x + offX : b.x, b.c1y != null ? b.c1y + offY : b.y, b.x, b.y);
    ctx.beginPath();
    ctx.moveTo(ns[0].x, ns[0].y);
    for (let i = 1; i < ns.length; i++) seg(ns[i - 1], ns[i]);
    if (closed && ns.length > 2) { seg(ns[ns.length - 1], ns[0]); ctx.closePath(); }
}

function strokePolyline(ctx, pts, color, width, hardness, cap, join) {
    if (pts.length === 0) return;
    ctx.save();
    ctx.strokeStyle = color || '#000000';
    ctx.fillStyle = color || '#000000';
    ctx.lineWidth = Math.max(0.5, width);
    ctx.lineCap = cap || 'round';
    ctx.lineJoin = join || 'round';
    if (hardness != null && hardness < 100) ctx.filter = `blur(${((100 - hardness) / 100 * width / 3).toFixed(2)}px)`;
    if (pts.length === 1) {
        ctx.beginPath();
        ctx.arc(pts[0].x, pts[0].y, width / 2, 0, Math.PI * 2);
        ctx.fill();
    } else {
        ctx.beginPath();
        ctx.moveTo(pts[0].x, pts[0].y);
        for (let i = 1; i < pts.length; i++) ctx.lineTo(pts[i].x, pts[i].y);
        ctx.stroke();
    }
    ctx.restore();
}

function drawCalligraphy(ctx, pts, color, width, nibAngle, nibWidth) {
    const half = Math.max(0.5, width * nibWidth);
    const a = (nibAngle || 0) * Math.PI / 180;
    const nx = Math.cos(a) * half, ny = Math.sin(a) * half;
    ctx.save();
    ctx.fillStyle = color || '#000000';
    ctx.strokeStyle = color || '#000000';
    ctx.lineWidth = 1;
    for (let i = 1; i < pts.length; i++) {
        const p = pts[i - 1], q = pts[i];
        ctx.beginPath();
        ctx.moveTo(p.x - nx, p.y - ny);
        ctx.lineTo(p.x + nx, p.y + ny);
        ctx.lineTo(q.x + nx, q.y + ny);
        ctx.lineTo(q.x - nx, q.y - ny);
        ctx.closePath();
        ctx.fill();
        ctx.stroke();
    }
    ctx.restore();
}

function drawSpray(ctx, pts, color, radius, density, grain, feather) {
    ctx.save();
    ctx.fillStyle = color || '#000000';
    const baseAlpha = ctx.globalAlpha;
    pts.forEach((p, i) => {
        const rand = rng(i * 7919 + Math.round(p.x) * 31 + Math.round(p.y) * 17);
        for (let k = 0; k < density; k++) {
            const ang = rand() * Math.PI * 2, dist = Math.sqrt(rand()) * radius;
            ctx.globalAlpha = baseAlpha * (1 - (feather || 0) / 100 * (dist / (radius || 1)));
            ctx.beginPath();
            ctx.arc(p.x + Math.cos(ang) * dist, p.y + Math.sin(ang) * dist, Math.max(0.5, grain / 2), 0, Math.PI * 2);
            ctx.fill();
        }
    });
    ctx.restore();
}

function drawPathObject(ctx, o) {
    if (o.bezierNodes && o.bezierNodes.length >= 2) {
        const off = bezierOffset(o);
        ctx.strokeStyle = o.strokeColor || '#000000';
        ctx.lineWidth = o.strokeWidth || 1;
        ctx.lineCap = o.lineCap || 'round';
        ctx.lineJoin = o.lineJoin || 'round';
        bezierPath(ctx, o.bezierNodes, o.isClosed, off.x, off.y);
        ctx.stroke();
        return;
    }
    const { pts, scale } = mapPathPoints(o);
    const f = o.falloffCurve || '';
    if (f.startsWith('spray:')) {
        const parts = f.split(':');
        drawSpray(ctx, pts, o.strokeColor, (o.strokeWidth || 0) * scale, o.hardness || 0, (parseFloat(parts[1]) || 1) * scale, parseFloat(parts[2]) || 0);
    } else if (f.startsWith('calligraphy:')) {
        drawCalligraphy(ctx, pts, o.strokeColor, (o.strokeWidth || 1) * scale, o.hardness, parseFloat(f.split(':')[1]) || 0.5);
    } else {
        strokePolyline(ctx, pts, o.strokeColor, o.strokeWidth || 1, o.hardness, o.lineCap, o.lineJoin);
        if (o.isClosed && pts.length > 2) {
            ctx.save();
            ctx.strokeStyle = o.strokeColor || '#000000';
            ctx.lineWidth = o.strokeWidth || 1;
            ctx.beginPath();
            ctx.moveTo(pts[pts.length - 1].x, pts[pts.length - 1].y);
            ctx.lineTo(pts[0].x, pts[0].y);
            ctx.stroke();
            ctx.restore();
        }
    }
}

function drawImageObject(ctx, o) {
    const img = images.get(o.imageId);
    if (!img) return;
    ctx.save();
    const filters = [];
    if (o.brightness) filters.push(`brightness(${1 + o.brightness / 100})`);
    if (o.contrast) filters.push(`contrast(${1 + o.contrast / 100})`);
    if (o.saturation) filters.push(`saturate(${1 + o.saturation / 100})`);
    if (filters.length) ctx.filter = filters.join(' ');
    if (o.flipH || o.flipV) {
        ctx.translate(o.x + o.width / 2, o.y + o.height / 2);
        ctx.scale(o.flipH ? -1 : 1, o.flipV ? -1 : 1);
        ctx.translate(-(o.x + o.width / 2), -(o.y + o.height / 2));
    }
    if (o.crop && o.crop.width > 0 && o.crop.height > 0)
        ctx.drawImage(img, o.crop.x, o.crop.y, o.crop.width, o.crop.height, o.x, o.y, o.width, o.height);
    else
        ctx.drawImage(img, o.x, o.y, o.width, o.height);
    ctx.restore();
}

function drawWebComponent(ctx, o) {
    const { x, y, width: w, height: h } = o;
    const fs = o.fontSize || 14;
    const accent = o.accentColor || '#3b82f6';
    const textColor = o.textColor || '#333333';
    const r = Math.min(o.borderRadius || 0, Math.abs(w) / 2, Math.abs(h) / 2);
    const box = (fill = o.backgroundColor) => {
        ctx.beginPath();
        ctx.roundRect(x, y, w, h, r);
        if (!isNone(fill)) { ctx.fillStyle = fill; ctx.fill(); }
        if (o.borderStyle !== 'none' && (o.borderWidth || 0) > 0 && !isNone(o.borderColor)) {
            ctx.lineWidth = o.borderWidth;
            ctx.strokeStyle = o.borderColor;
            ctx.setLineDash(o.borderStyle === 'dashed' ? [6, 4] : []);
            ctx.stroke();
            ctx.setLineDash([]);
        }
    };
    const text = (t, tx, ty, color = textColor, align = 'left', size = fs) => {
        ctx.font = `${size}px system-ui, sans-serif`;
        ctx.fillStyle = color;
        ctx.textAlign = align;
        ctx.textBaseline = 'middle';
        ctx.fillText(t ?? '', tx, ty);
    };
    const midY = y + h / 2;
    const progress = Math.max(0, Math.min(100, o.progress || 0)) / 100;
    switch (o.componentType) {
        case 'Label':
            text(o.label, x, midY);
            break;
        case 'Checkbox': {
            const s = Math.min(18, h);
            ctx.beginPath();
            ctx.roundRect(x, midY - s / 2, s, s, 3);
            ctx.fillStyle = o.isChecked ? accent : (o.backgroundColor || '#fff');
            ctx.fill();
            ctx.strokeStyle = o.isChecked ? accent : (o.borderColor || '#ccc');
            ctx.lineWidth = 1;
            ctx.stroke();
            if (o.isChecked) {
                ctx.strokeStyle = '#fff';
                ctx.lineWidth = 2;
                ctx.beginPath();
                ctx.moveTo(x + s * 0.22, midY);
                ctx.lineTo(x + s * 0.42, midY + s * 0.22);
                ctx.lineTo(x + s * 0.78, midY - s * 0.25);
                ctx.stroke();
            }
            text(o.label, x + s + 8, midY);
            break;
        }
        case 'Switch': {
            ctx.beginPath();
            ctx.roundRect(x, y, w, h, h / 2);
            ctx.fillStyle = o.isChecked ? accent : '#cccccc';
            ctx.fill();
            ctx.beginPath();
            ctx.arc(o.isChecked ? x + w - h / 2 : x + h / 2, midY, h / 2 - 3, 0, Math.PI * 2);
            ctx.fillStyle = '#ffffff';
            ctx.fill();
            break;
        }
        case 'Slider': {
            ctx.fillStyle = '#dddddd';
            ctx.fillRect(x, midY - 2, w, 4);
            ctx.fillStyle = accent;
            ctx.fillRect(x, midY - 2, w * progress, 4);
            ctx.beginPath();
            ctx.arc(x + w * progress, midY, Math.min(9, h / 2), 0, Math.PI * 2);
            ctx.fill();
            break;
        }
        case 'ProgressBar': {
            ctx.beginPath();
            ctx.roundRect(x, y, w, h, Math.min(r || h / 2, h / 2));
            ctx.fillStyle = o.backgroundColor && o.backgroundColor !== '#ffffff' ? o.backgroundColor : '#e5e7eb';
            ctx.fill();
            ctx.beginPath();
            ctx.roundRect(x, y, Math.max(h, w * progress), h, Math.min(r || h / 2, h / 2));
            ctx.fillStyle = accent;
            ctx.fill();
            break;
        }
        case 'Tab': {
            const opts = o.options?.length ? o.options : [o.label];
            const tw = w / opts.length;
            opts.forEach((t, i) => {
                const sel = i === (o.selectedIndex || 0);
                text(t, x + tw * i + tw / 2, midY, sel ? accent : textColor, 'center');
                if (sel) { ctx.fillStyle = accent; ctx.fillRect(x + tw * i, y + h - 3, tw, 3); }
            });
            ctx.fillStyle = o.borderColor || '#ccc';
            ctx.fillRect(x, y + h - 1, w, 1);
            break;
        }
        case 'Chip':
            ctx.beginPath();
            ctx.roundRect(x, y, w, h, h / 2);
            ctx.fillStyle = isNone(o.backgroundColor) || o.backgroundColor === '#ffffff' ? '#e0e7ff' : o.backgroundColor;
            ctx.fill();
            text(o.label, x + w / 2, midY, textColor, 'center');
            break;
        case 'Upload':
            ctx.setLineDash([6, 4]);
            ctx.beginPath();
            ctx.roundRect(x, y, w, h, r);
            ctx.fillStyle = o.backgroundColor || '#fff';
            ctx.fill();
            ctx.strokeStyle = o.borderColor || '#ccc';
            ctx.lineWidth = Math.max(1, o.borderWidth || 1);
            ctx.stroke();
            ctx.setLineDash([]);
            text(o.label, x + w / 2, midY, textColor, 'center');
            break;
        case 'Image':
        case 'Map':
            box(o.componentType === 'Map' ? '#e8f0e0' : (o.backgroundColor || '#f3f4f6'));
            ctx.strokeStyle = o.borderColor || '#ccc';
            ctx.lineWidth = 1;
            ctx.beginPath();
            ctx.moveTo(x, y); ctx.lineTo(x + w, y + h);
            ctx.moveTo(x + w, y); ctx.lineTo(x, y + h);
            ctx.stroke();
            text(o.label, x + w / 2, midY, textColor, 'center');
            break;
        case 'Icon':
            text(o.label, x + w / 2, midY, accent, 'center', Math.min(fs, h));
            break;
        case 'ColorSelector':
            box();
            ctx.fillStyle = o.value || accent;
            ctx.fillRect(x + 5, y + 5, Math.max(1, w - 10), Math.max(1, h - 10));
            break;
        case 'Textarea':
            box();
            ctx.save();
            ctx.beginPath(); ctx.rect(x, y, w, h); ctx.clip();
            text(o.value || o.placeholder, x + 8, y + fs, o.value ? textColor : '#9ca3af');
            ctx.restore();
            break;
        default: {
            // Input, Dropdown and the date and time pickers: a box with the value or the placeholder.
            box();
            ctx.save();
            ctx.beginPath(); ctx.rect(x, y, w, h); ctx.clip();
            text(o.value || o.placeholder || o.label, x + 10, midY, o.value ? textColor : '#9ca3af');
            if (o.componentType === 'Dropdown') text('▾', x + w - 10, midY, textColor, 'right');
            else if (o.componentType !== 'Input') text('▦', x + w - 10, midY, '#9ca3af', 'right');
            ctx.restore();
        }
    }
}

// ───────────────────────────── Layers: adjustments, filters, masks, effects ─────────────────────────────

function normLayer(l) {
    return {
        visible: l.visible ?? l.isVisible ?? l.vis ?? true,
        opacity: l.opacity ?? l.op ?? 1,
        composite: toComposite(l.composite ?? l.blendMode ?? l.blend),
        children: l.children ?? l.objects ?? [],
        isPreset: !!l.isPreset,
        hasMask: !!l.hasMask,
        maskImageId: l.maskImageId,
        maskOffsetX: l.maskOffsetX || 0,
        maskOffsetY: l.maskOffsetY || 0,
        adjustments: l.adjustments || null,
        effects: l.effects || null,
        smartFilters: l.smartFilters || null
    };
}

function renderObjects(objects, w, h) {
    const c = newCanvas(w, h);
    const ctx = c.getContext('2d');
    for (const o of objects || []) drawObject(ctx, o);
    return c;
}

function renderLayer(layer, w, h) {
    let c = renderObjects(layer.children, w, h);
    if (layer.adjustments) applyAdjustments(c, layer.adjustments);
    if (layer.smartFilters?.length) applySmartFilters(c, layer.smartFilters);
    if (layer.hasMask && layer.maskImageId) applyMask(c, layer.maskImageId, layer.maskOffsetX, layer.maskOffsetY);
    if (layer.effects) c = applyEffects(c, layer.effects);
    return c;
}

/** Draws layers (bottom first) over the background onto ctx. */
function composeLayers(ctx, layers, w, h, bg) {
    ctx.save();
    ctx.setTransform(1, 0, 0, 1, 0, 0);
    ctx.clearRect(0, 0, ctx.canvas.width, ctx.canvas.height);
    if (!isNone(bg)) { ctx.fillStyle = bg; ctx.fillRect(0, 0, w, h); }
    for (const raw of layers || []) {
        const layer = normLayer(raw);
        if (!layer.visible || layer.isPreset) continue;
        const lc = renderLayer(layer, w, h);
        ctx.globalAlpha = layer.opacity;
        ctx.globalCompositeOperation = layer.composite;
        ctx.drawImage(lc, 0, 0);
        ctx.globalAlpha = 1;
        ctx.globalCompositeOperation = 'source-over';
    }
    ctx.restore();
}

/** Monotone cubic through curve points (0–255), as a lookup table. */
function curveLut(points) {
    const lut = new Uint8ClampedArray(256);
    const ps = (points || []).map(pt).sort((a, b) => a.x - b.x);
    if (ps.length < 2) { for (let i = 0; i < 256; i++) lut[i] = i; return lut; }
    const n = ps.length, d = [], m = new Array(n);
    for (let i = 0; i < n - 1; i++) d.push((ps[i + 1].y - ps[i].y) / ((ps[i + 1].x - ps[i].x) || 1e-6));
    m[0] = d[0]; m[n - 1] = d[n - 2];
    for (let i = 1; i < n - 1; i++) m[i] = d[i - 1] * d[i] <= 0 ? 0 : (d[i - 1] + d[i]) / 2;
    for (let i = 0; i < n - 1; i++) {
        if (Math.abs(d[i]) < 1e-10) { m[i] = m[i + 1] = 0; continue; }
        const a = m[i] / d[i], b = m[i + 1] / d[i], s = Math.hypot(a, b);
        if (s > 3) { m[i] = 3 * a / s * d[i]; m[i + 1] = 3 * b / s * d[i]; }
    }
    for (let v = 0; v < 256; v++) {
        if (v <= ps[0].x) { lut[v] = ps[0].y; continue; }
        if (v >= ps[n - 1].x) { lut[v] = ps[n - 1].y; continue; }
        let i = 0;
        while (v > ps[i + 1].x) i++;
        const hh = ps[i + 1].x - ps[i].x, t = (v - ps[i].x) / hh;
        const t2 = t * t, t3 = t2 * t;
        lut[v] = (2 * t3 - 3 * t2 + 1) * ps[i].y + (t3 - 2 * t2 + t) * hh * m[i] + (-2 * t3 + 3 * t2) * ps[i + 1].y + (t3 - t2) * hh * m[i + 1];
    }
    return lut;
}

function rgbToHsl(r, g, b) {
    r /= 255; g /= 255; b /= 255;
    const max = Math.max(r, g, b), min = Math.min(r, g, b);
    let h = 0, s = 0;
    const l = (max + min) / 2;
    if (max !== min) {
        const dd = max - min;
        s = l > 0.5 ? dd / (2 - max - min) : dd / (max + min);
        h = max === r ? (g - b) / dd + (g < b ? 6 : 0) : max === g ? (b - r) / dd + 2 : (r - g) / dd + 4;
        h /= 6;
    }
    return [h, s, l];
}

function hslToRgb(h, s, l) {
    if (s === 0) return [l * 255, l * 255, l * 255];
    const q = l < 0.5 ? l * (1 + s) : l + s - l * s, p = 2 * l - q;
    const f = t => {
        if (t < 0) t += 1;
        if (t > 1) t -= 1;
        if (t < 1 / 6) return p + (q - p) * 6 * t;
        if (t < 1 / 2) return q;
        if (t < 2 / 3) return p + (q - p) * (2 / 3 - t) * 6;
        return p;
    };
    return [f(h + 1 / 3) * 255, f(h) * 255, f(h - 1 / 3) * 255];
}

function applyAdjustments(c, a) {
    const ctx = c.getContext('2d');
    if (a.gaussianBlur > 0 || a.motionBlurDistance > 0) {
        const src = copyCanvas(c);
        ctx.clearRect(0, 0, c.width, c.height);
        if (a.motionBlurDistance > 0) {
            const steps = Math.max(2, Math.min(30, Math.round(a.motionBlurDistance)));
            const ang = (a.motionBlurAngle || 0) * Math.PI / 180;
            ctx.globalAlpha = 1 / steps;
            for (let i = 0; i < steps; i++) {
                const t = (i / (steps - 1) - 0.5) * a.motionBlurDistance;
                ctx.drawImage(src, Math.cos(ang) * t, Math.sin(ang) * t);
            }
            ctx.globalAlpha = 1;
            if (a.gaussianBlur > 0) { const m = copyCanvas(c); ctx.clearRect(0, 0, c.width, c.height); ctx.filter = `blur(${a.gaussianBlur}px)`; ctx.drawImage(m, 0, 0); ctx.filter = 'none'; }
        } else {
            ctx.filter = `blur(${a.gaussianBlur}px)`;
            ctx.drawImage(src, 0, 0);
            ctx.filter = 'none';
        }
    }
    const needPixels = a.brightness || a.contrast || a.cyanRed || a.magentaGreen || a.yellowBlue || a.hue || a.saturation || a.lightness
        || a.invert || a.grayscale || a.curvesRgb || a.curvesR || a.curvesG || a.curvesB
        || a.levelsInputBlack || (a.levelsInputWhite ?? 255) !== 255 || Math.abs((a.levelsGamma ?? 1) - 1) > 0.001
        || a.levelsOutputBlack || (a.levelsOutputWhite ?? 255) !== 255;
    if (!needPixels) return;
    const img = ctx.getImageData(0, 0, c.width, c.height);
    const d = img.data;
    const contrast = (a.contrast || 0) * 2.55;
    const cf = (259 * (contrast + 255)) / (255 * (259 - contrast));
    const bright = (a.brightness || 0) * 2.55;
    const lutRgb = a.curvesRgb ? curveLut(a.curvesRgb) : null;
    const lutR = a.curvesR ? curveLut(a.curvesR) : null, lutG = a.curvesG ? curveLut(a.curvesG) : null, lutB = a.curvesB ? curveLut(a.curvesB) : null;
    const inB = a.levelsInputBlack || 0, inW = a.levelsInputWhite ?? 255, gamma = a.levelsGamma || 1;
    const outB = a.levelsOutputBlack || 0, outW = a.levelsOutputWhite ?? 255;
    const levels = inB !== 0 || inW !== 255 || gamma !== 1 || outB !== 0 || outW !== 255;
    const levelsLut = new Uint8ClampedArray(256);
    for (let v = 0; v < 256; v++) {
        const t = Math.min(1, Math.max(0, (v - inB) / ((inW - inB) || 1)));
        levelsLut[v] = outB + Math.pow(t, 1 / gamma) * (outW - outB);
    }
    const hsl = a.hue || a.saturation || a.lightness;
    for (let i = 0; i < d.length; i += 4) {
        if (d[i + 3] === 0) continue;
        let r = d[i], g = d[i + 1], b = d[i + 2];
        if (bright) { r += bright; g += bright; b += bright; }
        if (contrast) { r = cf * (r - 128) + 128; g = cf * (g - 128) + 128; b = cf * (b - 128) + 128; }
        if (a.cyanRed) r += a.cyanRed * 1.27;
        if (a.magentaGreen) g += a.magentaGreen * 1.27;
        if (a.yellowBlue) b += a.yellowBlue * 1.27;
        r = Math.min(255, Math.max(0, r)); g = Math.min(255, Math.max(0, g)); b = Math.min(255, Math.max(0, b));
        if (hsl) {
            let [hh, ss, ll] = rgbToHsl(r, g, b);
            hh = (hh + (a.hue || 0) / 360 + 1) % 1;
            ss = Math.min(1, Math.max(0, ss * (1 + (a.saturation || 0) / 100)));
            ll = Math.min(1, Math.max(0, ll + (a.lightness || 0) / 200));
            [r, g, b] = hslToRgb(hh, ss, ll);
        }
        if (a.grayscale) {
            const m = a.grayscaleMethod === 'average' ? (r + g + b) / 3
                : a.grayscaleMethod === 'lightness' ? (Math.max(r, g, b) + Math.min(r, g, b)) / 2
                    : 0.299 * r + 0.587 * g + 0.114 * b;
            r = g = b = m;
        }
        if (a.invert) { r = 255 - r; g = 255 - g; b = 255 - b; }
        if (lutRgb) { r = lutRgb[r | 0]; g = lutRgb[g | 0]; b = lutRgb[b | 0]; }
        if (lutR) r = lutR[r | 0];
        if (lutG) g = lutG[g | 0];
        if (lutB) b = lutB[b | 0];
        if (levels) { r = levelsLut[r | 0]; g = levelsLut[g | 0]; b = levelsLut[b | 0]; }
        d[i] = r; d[i + 1] = g; d[i + 2] = b;
    }
    ctx.putImageData(img, 0, 0);
}

function filterParam(f, key, fallback) {
    const v = f.parameters?.[key];
    return v == null || isNaN(+v) ? fallback : +v;
}

function applySmartFilters(c, filters) {
    const ctx = c.getContext('2d');
    for (const f of filters) {
        const out = copyCanvas(c);
        const octx = out.getContext('2d');
        switch (f.type) {
            case 'GaussianBlur':
                octx.clearRect(0, 0, out.width, out.height);
                octx.filter = `blur(${filterParam(f, 'radius', 5)}px)`;
                octx.drawImage(c, 0, 0);
                break;
            case 'Sepia':
                octx.clearRect(0, 0, out.width, out.height);
                octx.filter = `sepia(${filterParam(f, 'intensity', 100)}%)`;
                octx.drawImage(c, 0, 0);
                break;
            case 'Sharpen': {
                const amt = filterParam(f, 'amount', 50) / 100;
                const src = ctx.getImageData(0, 0, c.width, c.height), dst = octx.getImageData(0, 0, c.width, c.height);
                const s = src.data, t = dst.data, w = c.width, h = c.height;
                for (let y = 1; y < h - 1; y++) {
                    for (let x = 1; x < w - 1; x++) {
                        const i = (y * w + x) * 4;
                        for (let k = 0; k < 3; k++)
                            t[i + k] = s[i + k] * (1 + 4 * amt) - amt * (s[i + k - 4] + s[i + k + 4] + s[i + k - w * 4] + s[i + k + w * 4]);
                    }
                }
                octx.putImageData(dst, 0, 0);
                break;
            }
            case 'Noise': {
                const amt = filterParam(f, 'amount', 20) * 1.27;
                const img = octx.getImageData(0, 0, c.width, c.height), d = img.data, rand = rng(12345);
                for (let i = 0; i < d.length; i += 4) {
                    if (d[i + 3] === 0) continue;
                    const n = (rand() * 2 - 1) * amt;
                    d[i] += n; d[i + 1] += n; d[i + 2] += n;
                }
                octx.putImageData(img, 0, 0);
                break;
            }
            case 'Vignette': {
                const strength = filterParam(f, 'strength', 50) / 100;
                const g = octx.createRadialGradient(c.width / 2, c.height / 2, Math.min(c.width, c.height) * 0.3, c.width / 2, c.height / 2, Math.hypot(c.width, c.height) / 2);
                g.addColorStop(0, 'rgba(0,0,0,0)');
                g.addColorStop(1, `rgba(0,0,0,${strength})`);
                octx.globalCompositeOperation = 'source-atop';
                octx.fillStyle = g;
                octx.fillRect(0, 0, c.width, c.height);
                break;
            }
            default:
                continue;
        }
        const opacity = f.opacity ?? 1, blend = toComposite(f.blendMode);
        if (opacity >= 1 && blend === 'source-over') {
            ctx.clearRect(0, 0, c.width, c.height);
            ctx.drawImage(out, 0, 0);
        } else {
            ctx.globalAlpha = opacity;
            ctx.globalCompositeOperation = blend;
            ctx.drawImage(out, 0, 0);
            ctx.globalAlpha = 1;
            ctx.globalCompositeOperation = 'source-over';
        }
    }
}

/** A mask's grey levels as alpha (white shows the layer, black hides it), rebuilt when the mask changes. */
function maskAlpha(mask) {
    if (mask._alpha && mask._alphaVersion === (mask._version || 0)) return mask._alpha;
    const a = newCanvas(mask.width, mask.height);
    const src = mask.getContext('2d').getImageData(0, 0, mask.width, mask.height);
    const d = src.data;
    for (let i = 0; i < d.length; i += 4) {
        const lum = 0.299 * d[i] + 0.587 * d[i + 1] + 0.114 * d[i + 2];
        d[i + 3] = lum * d[i + 3] / 255;
        d[i] = d[i + 1] = d[i + 2] = 0;
    }
    a.getContext('2d').putImageData(src, 0, 0);
    mask._alpha = a;
    mask._alphaVersion = mask._version || 0;
    return a;
}

function applyMask(c, maskId, offX, offY) {
    const mask = images.get(maskId);
    if (!mask) return;
    const ctx = c.getContext('2d');
    ctx.globalCompositeOperation = 'destination-in';
    ctx.drawImage(maskAlpha(mask), offX || 0, offY || 0);
    ctx.globalCompositeOperation = 'source-over';
}

/** The layer's shape filled with one colour. */
function silhouette(c, color) {
    const s = copyCanvas(c);
    const ctx = s.getContext('2d');
    ctx.globalCompositeOperation = 'source-in';
    ctx.fillStyle = color;
    ctx.fillRect(0, 0, s.width, s.height);
    return s;
}

function ringAround(c, color, width) {
    const sil = silhouette(c, color);
    const out = newCanvas(c.width, c.height);
    const ctx = out.getContext('2d');
    const steps = Math.max(8, Math.ceil(width * 2));
    for (let r = 1; r <= Math.ceil(width); r++) {
        for (let i = 0; i < steps; i++) {
            const a = i / steps * Math.PI * 2;
            ctx.drawImage(sil, Math.cos(a) * r, Math.sin(a) * r);
        }
    }
    return out;
}

function applyEffects(c, fx) {
    const out = newCanvas(c.width, c.height);
    const ctx = out.getContext('2d');
    if (fx.outerGlow) {
        ctx.save();
        ctx.globalAlpha = fx.outerGlow.opacity ?? 0.75;
        ctx.shadowColor = fx.outerGlow.color || '#ffffff';
        ctx.shadowBlur = fx.outerGlow.size || 10;
        ctx.drawImage(silhouette(c, fx.outerGlow.color || '#ffffff'), 0, 0);
        ctx.restore();
    }
    if (fx.dropShadow) {
        ctx.save();
        ctx.shadowColor = fx.dropShadow.color || '#000000';
        ctx.shadowOffsetX = fx.dropShadow.offsetX || 0;
        ctx.shadowOffsetY = fx.dropShadow.offsetY || 0;
        ctx.shadowBlur = fx.dropShadow.blur || 0;
        ctx.drawImage(c, 0, 0);
        ctx.restore();
    }
    if (fx.stroke && fx.stroke.position !== 'inside') {
        const width = (fx.stroke.width || 1) / (fx.stroke.position === 'center' ? 2 : 1);
        ctx.globalAlpha = fx.stroke.opacity ?? 1;
        ctx.drawImage(ringAround(c, fx.stroke.color || '#000000', width), 0, 0);
        ctx.globalAlpha = 1;
    }
    ctx.drawImage(c, 0, 0);
    const inside = (color, blur, alpha, dx = 0, dy = 0) => {
        // Light falling inside the edge: the outside of the shape casts a shadow clipped to the shape.
        const hole = newCanvas(c.width, c.height);
        const hctx = hole.getContext('2d');
        hctx.fillStyle = '#000';
        hctx.fillRect(0, 0, hole.width, hole.height);
        hctx.globalCompositeOperation = 'destination-out';
        hctx.drawImage(c, 0, 0);
        const glow = newCanvas(c.width, c.height);
        const gctx = glow.getContext('2d');
        gctx.shadowColor = color;
        gctx.shadowBlur = blur;
        gctx.shadowOffsetX = dx;
        gctx.shadowOffsetY = dy;
        gctx.drawImage(hole, 0, 0);
        gctx.shadowColor = 'transparent';
        gctx.globalCompositeOperation = 'destination-out';
        gctx.drawImage(hole, 0, 0);
        gctx.globalCompositeOperation = 'destination-in';
        gctx.drawImage(c, 0, 0);
        ctx.globalAlpha = alpha;
        ctx.drawImage(glow, 0, 0);
        ctx.globalAlpha = 1;
    };
    if (fx.innerGlow) inside(fx.innerGlow.color || '#ffffff', fx.innerGlow.size || 10, fx.innerGlow.opacity ?? 0.75);
    if (fx.stroke && fx.stroke.position === 'inside') inside(fx.stroke.color || '#000000', fx.stroke.width || 1, fx.stroke.opacity ?? 1);
    if (fx.bevel) {
        const a = (fx.bevel.angle ?? 120) * Math.PI / 180, depth = fx.bevel.depth || 3, soft = fx.bevel.softness || 2;
        inside(fx.bevel.highlightColor || '#ffffff', soft, 0.8, Math.cos(a) * depth, -Math.sin(a) * depth);
        inside(fx.bevel.shadowColor || '#000000', soft, 0.6, -Math.cos(a) * depth, Math.sin(a) * depth);
    }
    return out;
}

function applyChannels(c, ch) {
    if (!ch || (ch.r && ch.g && ch.b && ch.a)) return;
    const ctx = c.getContext('2d');
    const img = ctx.getImageData(0, 0, c.width, c.height), d = img.data;
    for (let i = 0; i < d.length; i += 4) {
        if (!ch.r) d[i] = 0;
        if (!ch.g) d[i + 1] = 0;
        if (!ch.b) d[i + 2] = 0;
        if (!ch.a) d[i + 3] = 255;
    }
    ctx.putImageData(img, 0, 0);
}

// ───────────────────────────── The document on the canvas ─────────────────────────────

export function render(canvas, data) {
    const s = stateOf(canvas);
    if (!data) return;
    const ctx = canvas.getContext('2d');
    composeLayers(ctx, data.layers, canvas.width, canvas.height, data.backgroundColor);
    applyChannels(canvas, data.channels);
    if (s) {
        s.lastRender = data;
        s.grid = data.showGrid ? data.gridSize : 0;
        // Guides are sent after each render when there are any, so a render without them shows none.
        s.guides = [];
        drawOverlay(s);
    }
}

// ───────────────────────────── Overlay: grid, guides, previews, marching ants, handles ─────────────────────────────

const ACCENT = '#1e88e5';

function drawOverlay(s) {
    const ctx = s.overlay.getContext('2d');
    ctx.setTransform(1, 0, 0, 1, 0, 0);
    ctx.clearRect(0, 0, s.overlay.width, s.overlay.height);
    if (s.grid >= 2) {
        ctx.strokeStyle = 'rgba(128,128,128,0.35)';
        ctx.lineWidth = 1;
        ctx.beginPath();
        for (let x = s.grid; x < s.w; x += s.grid) { ctx.moveTo(x + 0.5, 0); ctx.lineTo(x + 0.5, s.h); }
        for (let y = s.grid; y < s.h; y += s.grid) { ctx.moveTo(0, y + 0.5); ctx.lineTo(s.w, y + 0.5); }
        ctx.stroke();
    }
    for (const g of s.guides) {
        ctx.strokeStyle = g.color;
        ctx.lineWidth = 1;
        ctx.beginPath();
        if (g.isH) { ctx.moveTo(0, g.pos); ctx.lineTo(s.w, g.pos); }
        else { ctx.moveTo(g.pos, 0); ctx.lineTo(g.pos, s.h); }
        ctx.stroke();
    }
    if (s.preview) { ctx.save(); s.preview(ctx); ctx.restore(); }
    if (s.ants) {
        for (const poly of s.ants) {
            if (poly.length < 2) continue;
            polygonPath(ctx, poly);
            ctx.lineWidth = 1;
            ctx.setLineDash([]);
            ctx.strokeStyle = '#ffffff';
            ctx.stroke();
            ctx.setLineDash([4, 4]);
            ctx.lineDashOffset = -s.antsOffset;
            ctx.strokeStyle = '#000000';
            ctx.stroke();
        }
        ctx.setLineDash([]);
    }
    if (s.sel) drawSelection(ctx, s);
}

/** The object the handles belong to, found in the last render by its box. */
function findRendered(s, sel, test) {
    for (const l of s.lastRender?.layers || []) {
        for (const o of l.children || []) {
            if (test(o) && Math.abs(o.x - sel.x) < 0.01 && Math.abs(o.y - sel.y) < 0.01
                && Math.abs(o.width - sel.width) < 0.01 && Math.abs(o.height - sel.height) < 0.01) return o;
        }
    }
    return null;
}

function handle(ctx, x, y, size = 8) {
    ctx.fillStyle = '#ffffff';
    ctx.strokeStyle = ACCENT;
    ctx.lineWidth = 1.5;
    ctx.fillRect(x - size / 2, y - size / 2, size, size);
    ctx.strokeRect(x - size / 2, y - size / 2, size, size);
}

function drawSelection(ctx, s) {
    const sel = s.sel;
    const { x, y, width: w, height: h } = sel;
    const line = findRendered(s, sel, o => o.type === 'shape' && (o.shapeType === 'line' || o.shapeType === 'arrow'));
    ctx.save();
    if (line) {
        ctx.strokeStyle = ACCENT;
        ctx.setLineDash([4, 3]);
        ctx.beginPath();
        ctx.moveTo(x, y);
        ctx.lineTo(x + w, y + h);
        ctx.stroke();
        ctx.setLineDash([]);
        handle(ctx, x, y);
        handle(ctx, x + w, y + h);
        ctx.restore();
        return;
    }
    const cx = x + w / 2, cy = y + h / 2;
    if (sel.rotation) {
        ctx.translate(cx, cy);
        ctx.rotate(sel.rotation * Math.PI / 180);
        ctx.translate(-cx, -cy);
    }
    ctx.strokeStyle = ACCENT;
    ctx.lineWidth = 1.5;
    ctx.setLineDash(sel.selectionMode === 'move' ? [5, 3] : []);
    ctx.strokeRect(x, y, w, h);
    ctx.setLineDash([]);
    if (sel.selectionMode === 'transform') {
        [[x, y], [x + w / 2, y], [x + w, y], [x, y + h / 2], [x + w, y + h / 2], [x, y + h], [x + w / 2, y + h], [x + w, y + h]]
            .forEach(([hx, hy]) => handle(ctx, hx, hy));
    } else if (sel.selectionMode === 'rotate') {
        ctx.beginPath();
        ctx.moveTo(cx, y);
        ctx.lineTo(cx, y - 25);
        ctx.stroke();
        ctx.beginPath();
        ctx.arc(cx, y - 25, 6, 0, Math.PI * 2);
        ctx.fillStyle = '#ffffff';
        ctx.fill();
        ctx.stroke();
    }
    ctx.restore();
    // The nodes of a selected pen path can be dragged in move mode.
    const path = sel.selectionMode === 'move' && findRendered(s, sel, o => o.type === 'path' && o.bezierNodes?.length >= 2);
    if (path) {
        const off = bezierOffset(path);
        ctx.save();
        ctx.strokeStyle = ACCENT;
        ctx.lineWidth = 1;
        for (const n of path.bezierNodes) {
            const ax = n.x + off.x, ay = n.y + off.y;
            for (const [px, py] of [[n.cp1X ?? n.cp1x, n.cp1Y ?? n.cp1y], [n.cp2X ?? n.cp2x, n.cp2Y ?? n.cp2y]]) {
                if (px == null || py == null) continue;
                ctx.beginPath();
                ctx.moveTo(ax, ay);
                ctx.lineTo(px + off.x, py + off.y);
                ctx.stroke();
                ctx.beginPath();
                ctx.arc(px + off.x, py + off.y, 4, 0, Math.PI * 2);
                ctx.fillStyle = '#ffffff';
                ctx.fill();
                ctx.stroke();
            }
            handle(ctx, ax, ay, 7);
        }
        ctx.restore();
    }
}

function setPreview(canvas, fn) {
    const s = stateOf(canvas);
    if (!s) return;
    s.preview = fn;
    drawOverlay(s);
}

export function clearOverlay(canvas) { setPreview(canvas, null); }

export function startMarchingAnts(canvas, polys) {
    const s = stateOf(canvas);
    if (!s || !polys || polys.length === 0) return;
    s.ants = Array.isArray(polys[0]) ? polys.map(p => p.map(pt)) : [polys.map(pt)];
    drawOverlay(s);
}

export function stopMarchingAnts() {
    if (!current) return;
    current.ants = null;
    drawOverlay(current);
}

export function drawOverlayRect(canvas, x, y, w, h) {
    setPreview(canvas, ctx => {
        ctx.strokeStyle = '#000';
        ctx.setLineDash([4, 4]);
        ctx.strokeRect(x, y, w, h);
        ctx.strokeStyle = '#fff';
        ctx.lineDashOffset = 4;
        ctx.strokeRect(x, y, w, h);
    });
}

export function drawOverlayShape(canvas, type, x, y, w, h, fill, stroke, strokeWidth, dash) {
    const shapeType = (type || 'rectangle').toLowerCase();
    setPreview(canvas, ctx => {
        ctx.globalAlpha = 0.8;
        drawShape(ctx, { shapeType, x, y, width: w, height: h, fillColor: fill, strokeColor: stroke, strokeWidth, lineDash: dash, strokeAlignment: 'center', arrowEnd: 'arrow', arrowStart: 'none' });
    });
}

export function drawOverlayPath(canvas, pts, color, width, hardness) {
    const points = (pts || []).map(pt);
    setPreview(canvas, ctx => strokePolyline(ctx, points, color, width, hardness));
}

export function drawOverlayLasso(canvas, pts, closing) {
    const points = (pts || []).map(pt);
    setPreview(canvas, ctx => {
        if (points.length === 0) return;
        ctx.beginPath();
        points.forEach((p, i) => i === 0 ? ctx.moveTo(p.x, p.y) : ctx.lineTo(p.x, p.y));
        ctx.lineWidth = 1;
        ctx.strokeStyle = '#000';
        ctx.setLineDash([4, 3]);
        ctx.stroke();
        ctx.setLineDash([]);
        ctx.fillStyle = closing ? '#22c55e' : '#ffffff';
        ctx.strokeStyle = '#000';
        ctx.beginPath();
        ctx.arc(points[0].x, points[0].y, closing ? 6 : 3, 0, Math.PI * 2);
        ctx.fill();
        ctx.stroke();
    });
}

export function drawOverlayLine(canvas, x1, y1, x2, y2, fg, bg) {
    setPreview(canvas, ctx => {
        const g = ctx.createLinearGradient(x1, y1, x2, y2);
        g.addColorStop(0, fg || '#000');
        g.addColorStop(1, bg || '#fff');
        ctx.strokeStyle = '#000';
        ctx.lineWidth = 4;
        ctx.beginPath(); ctx.moveTo(x1, y1); ctx.lineTo(x2, y2); ctx.stroke();
        ctx.strokeStyle = g;
        ctx.lineWidth = 2;
        ctx.stroke();
        for (const [px, py] of [[x1, y1], [x2, y2]]) handle(ctx, px, py, 7);
    });
}

export function drawOverlayCropRegion(canvas, x, y, w, h, cw, ch) {
    setPreview(canvas, ctx => {
        ctx.fillStyle = 'rgba(0,0,0,0.5)';
        ctx.beginPath();
        ctx.rect(0, 0, cw, ch);
        ctx.rect(x, y, w, h);
        ctx.fill('evenodd');
        ctx.strokeStyle = '#ffffff';
        ctx.setLineDash([6, 4]);
        ctx.strokeRect(x, y, w, h);
    });
}

export function drawCalligraphyOverlay(canvas, pts, color, width, nibAngle, nibWidth) {
    const points = (pts || []).map(pt);
    setPreview(canvas, ctx => drawCalligraphy(ctx, points, color, width, nibAngle, nibWidth));
}

export function drawSprayOverlay(canvas, pts, color, radius, density, grain, feather) {
    const points = (pts || []).map(pt);
    setPreview(canvas, ctx => drawSpray(ctx, points, color, radius, density, grain, feather));
}

export function drawPenPreview(canvas, nodes, x, y, color, width) {
    const ns = nodes || [];
    setPreview(canvas, ctx => {
        if (ns.length === 0) return;
        ctx.strokeStyle = color || '#000';
        ctx.lineWidth = width || 1;
        if (ns.length >= 2) { bezierPath(ctx, ns, false, 0, 0); ctx.stroke(); }
        const last = ns[ns.length - 1];
        ctx.strokeStyle = ACCENT;
        ctx.lineWidth = 1;
        ctx.setLineDash([4, 3]);
        ctx.beginPath(); ctx.moveTo(last.x, last.y); ctx.lineTo(x, y); ctx.stroke();
        ctx.setLineDash([]);
        for (const n of ns) {
            for (const [px, py] of [[n.cp1x, n.cp1y], [n.cp2x, n.cp2y]]) {
                if (px == null) continue;
                ctx.beginPath(); ctx.moveTo(n.x, n.y); ctx.lineTo(px, py); ctx.stroke();
                ctx.beginPath(); ctx.arc(px, py, 3, 0, Math.PI * 2); ctx.stroke();
            }
            handle(ctx, n.x, n.y, 7);
        }
    });
}

export function drawCloneSourceIndicator(canvas, x, y, width) {
    setPreview(canvas, ctx => {
        ctx.strokeStyle = ACCENT;
        ctx.beginPath(); ctx.arc(x, y, width / 2, 0, Math.PI * 2); ctx.stroke();
        ctx.beginPath(); ctx.moveTo(x - 6, y); ctx.lineTo(x + 6, y); ctx.moveTo(x, y - 6); ctx.lineTo(x, y + 6); ctx.stroke();
    });
}

export function drawCloneStampPreview(canvas, x, y, sx, sy, width) {
    setPreview(canvas, ctx => {
        ctx.strokeStyle = '#000';
        ctx.beginPath(); ctx.arc(x, y, width / 2, 0, Math.PI * 2); ctx.stroke();
        ctx.strokeStyle = ACCENT;
        ctx.beginPath(); ctx.moveTo(sx - 6, sy); ctx.lineTo(sx + 6, sy); ctx.moveTo(sx, sy - 6); ctx.lineTo(sx, sy + 6); ctx.stroke();
    });
}

export function drawEdgeDistances(canvas, x, y, w, h, cw, ch) {
    setPreview(canvas, ctx => {
        ctx.strokeStyle = '#e11d48';
        ctx.fillStyle = '#e11d48';
        ctx.font = '11px system-ui, sans-serif';
        ctx.setLineDash([3, 3]);
        const seg = (x1, y1, x2, y2, label, lx, ly) => {
            ctx.beginPath(); ctx.moveTo(x1, y1); ctx.lineTo(x2, y2); ctx.stroke();
            ctx.fillText(label, lx, ly);
        };
        const mx = x + w / 2, my = y + h / 2;
        seg(0, my, x, my, Math.round(x), x / 2, my - 4);
        seg(x + w, my, cw, my, Math.round(cw - x - w), (x + w + cw) / 2, my - 4);
        seg(mx, 0, mx, y, Math.round(y), mx + 4, y / 2);
        seg(mx, y + h, mx, ch, Math.round(ch - y - h), mx + 4, (y + h + ch) / 2);
    });
}

// ───────────────────────────── Rulers ─────────────────────────────

function rulerStep(zoom) {
    for (const step of [1, 2, 5, 10, 20, 50, 100, 200, 500, 1000, 2000]) if (step * zoom >= 50) return step;
    return 5000;
}

export function drawRulers(rulerH, rulerV, canvasW, canvasH, zoom, panX, panY) {
    const stage = current?.canvas.parentElement;
    const originX = (stage ? stage.offsetLeft : 24) + panX;
    const originY = (stage ? stage.offsetTop : 24) + panY;
    const step = rulerStep(zoom);
    const draw = (el, horizontal) => {
        if (!el) return;
        const len = horizontal ? el.clientWidth : el.clientHeight;
        const thick = horizontal ? el.clientHeight : el.clientWidth;
        el.width = horizontal ? len : thick;
        el.height = horizontal ? thick : len;
        const ctx = el.getContext('2d');
        ctx.fillStyle = '#181825';
        ctx.fillRect(0, 0, el.width, el.height);
        ctx.strokeStyle = '#6c7086';
        ctx.fillStyle = '#9399b2';
        ctx.font = '9px system-ui, sans-serif';
        const origin = horizontal ? originX : originY;
        const first = Math.floor(-origin / zoom / step) * step;
        for (let v = first; origin + v * zoom < len; v += step / 5) {
            const pos = Math.round(origin + v * zoom) + 0.5;
            if (pos < 0) continue;
            const major = Math.abs(v % step) < 1e-6;
            const tick = major ? thick : thick / 3;
            ctx.beginPath();
            if (horizontal) { ctx.moveTo(pos, thick); ctx.lineTo(pos, thick - tick); }
            else { ctx.moveTo(thick, pos); ctx.lineTo(thick - tick, pos); }
            ctx.stroke();
            if (major) {
                if (horizontal) ctx.fillText(String(v), pos + 2, 9);
                else { ctx.save(); ctx.translate(9, pos + 2); ctx.rotate(-Math.PI / 2); ctx.textAlign = 'right'; ctx.fillText(String(v), 0, 0); ctx.restore(); }
            }
        }
    };
    draw(rulerH, true);
    draw(rulerV, false);
}

// ───────────────────────────── Images and masks ─────────────────────────────

export async function uploadImage(id, bytes) {
    // createImageBitmap decodes no SVG, so what it refuses is read as SVG through an <img>.
    const bmp = await createImageBitmap(new Blob([bytes])).catch(() => loadImage(URL.createObjectURL(new Blob([bytes], { type: 'image/svg+xml' }))));
    const c = newCanvas(bmp.width, bmp.height);
    c.getContext('2d').drawImage(bmp, 0, 0);
    images.set(id, c);
    return [c.width, c.height];
}

export async function uploadImageFromBase64(id, base64) {
    if (!base64) return [0, 0];
    const img = await loadImage(base64.startsWith('data:') ? base64 : 'data:image/png;base64,' + base64);
    const c = newCanvas(img.naturalWidth, img.naturalHeight);
    c.getContext('2d').drawImage(img, 0, 0);
    images.set(id, c);
    return [c.width, c.height];
}

export function getImageAsBase64(id) {
    const c = images.get(id);
    return c ? toBase64(c) : null;
}

export function removeImage(id) { images.delete(id); }

export function createMask(canvas, maskId, w, h, fill) {
    const c = newCanvas(w, h);
    const ctx = c.getContext('2d');
    ctx.fillStyle = fill === 'black' ? '#000000' : '#ffffff';
    ctx.fillRect(0, 0, c.width, c.height);
    images.set(maskId, c);
}

export function paintToMask(maskId, pts, color, width, cw, ch, hardness) {
    const mask = images.get(maskId);
    if (!mask) return;
    strokePolyline(mask.getContext('2d'), (pts || []).map(pt), color, width, hardness);
    touch(mask);
}

export function paintShapeToMask(maskId, shapeType, x, y, w, h, color, strokeWidth) {
    const mask = images.get(maskId);
    if (!mask) return;
    const ctx = mask.getContext('2d');
    const type = (shapeType || 'rectangle').toLowerCase();
    ctx.save();
    shapePath(ctx, type, x, y, w, h, 0);
    if (type === 'line' || type === 'arrow') {
        ctx.strokeStyle = color;
        ctx.lineWidth = Math.max(1, strokeWidth || 1);
        ctx.stroke();
    } else {
        ctx.fillStyle = color;
        ctx.fill();
    }
    ctx.restore();
    touch(mask);
}

function gradientFill(ctx, x1, y1, x2, y2, fg, bg, type) {
    const g = type === 'radial'
        ? ctx.createRadialGradient(x1, y1, 0, x1, y1, Math.max(1, Math.hypot(x2 - x1, y2 - y1)))
        : ctx.createLinearGradient(x1, y1, x2, y2);
    g.addColorStop(0, fg || '#000000');
    g.addColorStop(1, bg || '#ffffff');
    return g;
}

export function renderGradientToImage(imageId, x1, y1, x2, y2, fg, bg, type, cw, ch, polygon) {
    const c = newCanvas(cw, ch);
    const ctx = c.getContext('2d');
    if (polygon && polygon.length >= 3) { polygonPath(ctx, polygon); ctx.clip(); }
    ctx.fillStyle = gradientFill(ctx, x1, y1, x2, y2, fg, bg, type);
    ctx.fillRect(0, 0, c.width, c.height);
    images.set(imageId, c);
}

export function renderGradientToMask(canvas, maskId, x1, y1, x2, y2, fg, bg, type) {
    const mask = images.get(maskId);
    if (!mask) return;
    const ctx = mask.getContext('2d');
    ctx.fillStyle = gradientFill(ctx, x1, y1, x2, y2, fg, bg, type);
    ctx.fillRect(0, 0, mask.width, mask.height);
    touch(mask);
}

export function transformMaskBitmap(maskId, scaleX, scaleY, angleDeg, pivotX, pivotY) {
    const mask = images.get(maskId);
    if (!mask) return;
    const old = copyCanvas(mask);
    const ctx = mask.getContext('2d');
    ctx.save();
    ctx.fillStyle = '#ffffff';
    ctx.fillRect(0, 0, mask.width, mask.height);
    ctx.translate(pivotX, pivotY);
    ctx.rotate((angleDeg || 0) * Math.PI / 180);
    ctx.scale(scaleX || 1, scaleY || 1);
    ctx.translate(-pivotX, -pivotY);
    ctx.drawImage(old, 0, 0);
    ctx.restore();
    touch(mask);
}

export function shiftMask(maskId, dx, dy, oldW, oldH, newW, newH) {
    const mask = images.get(maskId);
    if (!mask) return;
    const c = newCanvas(newW, newH);
    const ctx = c.getContext('2d');
    ctx.fillStyle = '#ffffff';
    ctx.fillRect(0, 0, c.width, c.height);
    ctx.drawImage(mask, dx, dy);
    images.set(maskId, c);
}

function thumbnail(src, tw, th, bg) {
    const c = newCanvas(tw, th);
    const ctx = c.getContext('2d');
    if (bg) { ctx.fillStyle = bg; ctx.fillRect(0, 0, tw, th); }
    const sc = Math.min(tw / src.width, th / src.height);
    const w = src.width * sc, h = src.height * sc;
    ctx.drawImage(src, (tw - w) / 2, (th - h) / 2, w, h);
    return c.toDataURL('image/png');
}

export function renderMaskThumbnail(maskId, tw, th) {
    const mask = images.get(maskId);
    return mask ? thumbnail(mask, tw, th) : null;
}

export function renderLayerThumbnail(canvas, objects, cw, ch, tw, th, adj) {
    const c = renderObjects(objects, cw, ch);
    if (adj) {
        applyAdjustments(c, {
            brightness: adj.adjBrightness, contrast: adj.adjContrast, cyanRed: adj.adjCyanRed, magentaGreen: adj.adjMagentaGreen,
            yellowBlue: adj.adjYellowBlue, hue: adj.adjHue, saturation: adj.adjSaturation, lightness: adj.adjLightness,
            invert: adj.adjInvert, grayscale: adj.adjGrayscale, grayscaleMethod: adj.adjGrayscaleMethod
        });
    }
    return thumbnail(c, tw, th);
}

export function captureCanvasThumbnail(canvas, tw, th) {
    return thumbnail(canvas, tw, th);
}

export function generateChannelThumbnails(canvas, size) {
    const small = newCanvas(size, size);
    const sctx = small.getContext('2d');
    sctx.drawImage(canvas, 0, 0, size, size);
    const base = sctx.getImageData(0, 0, size, size);
    return [0, 1, 2, 3].map(ch => {
        const img = new ImageData(new Uint8ClampedArray(base.data), size, size);
        const d = img.data;
        for (let i = 0; i < d.length; i += 4) {
            const v = d[i + ch];
            d[i] = d[i + 1] = d[i + 2] = v;
            d[i + 3] = 255;
        }
        const c = newCanvas(size, size);
        c.getContext('2d').putImageData(img, 0, 0);
        return c.toDataURL('image/png');
    });
}

export function getPixelColor(canvas, x, y) {
    const px = Math.max(0, Math.min(canvas.width - 1, Math.floor(x)));
    const py = Math.max(0, Math.min(canvas.height - 1, Math.floor(y)));
    const d = canvas.getContext('2d').getImageData(px, py, 1, 1).data;
    return '#' + [d[0], d[1], d[2]].map(v => v.toString(16).padStart(2, '0')).join('');
}

// ───────────────────────────── Rasterising, merging and exporting ─────────────────────────────

export function flattenLayerToImage(canvas, objects, cw, ch) {
    return toBase64(renderObjects(objects, cw, ch));
}

export function flattenImage(canvas, cw, ch) {
    const c = newCanvas(cw, ch);
    c.getContext('2d').drawImage(canvas, 0, 0);
    const id = newId('flat');
    images.set(id, c);
    return id;
}

export function mergeLayers(canvas, layers, cw, ch, bg) {
    const c = newCanvas(cw, ch);
    composeLayers(c.getContext('2d'), layers, cw, ch, bg);
    const id = newId('merged');
    images.set(id, c);
    return id;
}

export async function exportCanvas(canvas, format, quality) {
    const mime = format === 'jpeg' ? 'image/jpeg' : format === 'webp' ? 'image/webp' : 'image/png';
    let src = canvas;
    if (format === 'jpeg') {
        // JPEG has no transparency: transparent parts become white.
        src = newCanvas(canvas.width, canvas.height);
        const ctx = src.getContext('2d');
        ctx.fillStyle = '#ffffff';
        ctx.fillRect(0, 0, src.width, src.height);
        ctx.drawImage(canvas, 0, 0);
    }
    return await canvasToBytes(src, mime, quality);
}

export async function exportBannerAsPng(canvas, layers, w, h, bg) {
    const c = newCanvas(w, h);
    composeLayers(c.getContext('2d'), layers, w, h, bg);
    return await canvasToBytes(c, 'image/png');
}

export function renderBannerThumbnail(canvas, layers, w, h, tw, th, bg) {
    const c = newCanvas(w, h);
    composeLayers(c.getContext('2d'), layers, w, h, bg);
    return thumbnail(c, tw, th);
}

// ───────────────────────────── Selections and pixel tools ─────────────────────────────

export function copyRegionToImage(canvas, polygon, cw, ch) {
    const pts = (polygon || []).map(pt);
    if (pts.length < 3) return null;
    const x = Math.max(0, Math.floor(Math.min(...pts.map(p => p.x))));
    const y = Math.max(0, Math.floor(Math.min(...pts.map(p => p.y))));
    const x2 = Math.min(cw, Math.ceil(Math.max(...pts.map(p => p.x))));
    const y2 = Math.min(ch, Math.ceil(Math.max(...pts.map(p => p.y))));
    if (x2 <= x || y2 <= y) return null;
    const c = newCanvas(x2 - x, y2 - y);
    const ctx = c.getContext('2d');
    ctx.translate(-x, -y);
    polygonPath(ctx, pts);
    ctx.clip();
    ctx.drawImage(canvas, 0, 0);
    const id = newId('clip');
    images.set(id, c);
    return { imageId: id, width: c.width, height: c.height, x, y };
}

export function fillSelectionWithColor(canvas, imageId, color, polygon) {
    const img = images.get(imageId);
    if (!img) return null;
    const before = toBase64(img);
    const ctx = img.getContext('2d');
    ctx.save();
    ctx.fillStyle = color;
    if (polygon && polygon.length >= 3) { polygonPath(ctx, polygon); ctx.fill(); }
    else ctx.fillRect(0, 0, img.width, img.height);
    ctx.restore();
    touch(img);
    return before;
}

export function clipObjectWithPolygon(obj, polygon, cw, ch) {
    const c = renderObjects([obj], cw, ch);
    const ctx = c.getContext('2d');
    ctx.globalCompositeOperation = 'destination-out';
    polygonPath(ctx, polygon || []);
    ctx.fill();
    return storeTrimmed(c);
}

export function booleanShapeOperation(shapeA, shapeB, op, cw, ch) {
    const c = renderObjects([shapeA], cw, ch);
    const b = renderObjects([shapeB], cw, ch);
    const ctx = c.getContext('2d');
    ctx.globalCompositeOperation = op === 'difference' ? 'destination-out' : op === 'intersection' ? 'destination-in' : op === 'exclusion' ? 'xor' : 'source-over';
    ctx.drawImage(b, 0, 0);
    return storeTrimmed(c);
}

export function applyEraserToLayer(objects, points, radius, cw, ch, feather) {
    const c = renderObjects(objects, cw, ch);
    const ctx = c.getContext('2d');
    ctx.globalCompositeOperation = 'destination-out';
    strokePolyline(ctx, (points || []).map(pt), '#000000', radius, 100 - (feather || 0));
    const r = storeTrimmed(c);
    return r ? { x: r.x, y: r.y, width: r.width, height: r.height, imageId: r.imageId } : null;
}

export function cloneStampPaint(canvas, srcImageId, dstImageId, pts, offX, offY, width, hardness, opacity) {
    const dst = images.get(dstImageId), src = images.get(srcImageId);
    if (!dst || !src) return null;
    const before = toBase64(dst);
    const snapshot = copyCanvas(src);
    const ctx = dst.getContext('2d');
    const points = (pts || []).map(pt);
    const stamps = [];
    for (let i = 0; i < points.length; i++) {
        if (i === 0) { stamps.push(points[0]); continue; }
        const a = points[i - 1], b = points[i], n = Math.max(1, Math.ceil(Math.hypot(b.x - a.x, b.y - a.y) / Math.max(1, width / 4)));
        for (let k = 1; k <= n; k++) stamps.push({ x: a.x + (b.x - a.x) * k / n, y: a.y + (b.y - a.y) * k / n });
    }
    for (const p of stamps) {
        ctx.save();
        ctx.beginPath();
        ctx.arc(p.x, p.y, width / 2, 0, Math.PI * 2);
        ctx.clip();
        ctx.globalAlpha = opacity ?? 1;
        if (hardness != null && hardness < 100) ctx.filter = `blur(${((100 - hardness) / 100 * width / 8).toFixed(2)}px)`;
        ctx.drawImage(snapshot, -offX, -offY);
        ctx.restore();
    }
    touch(dst);
    return before;
}

/** Fills the polygon from its surroundings: unknown pixels take the mean of their known neighbours, ring by ring. */
export function contentAwareFill(canvas, objects, polygon, cw, ch, resultImageId) {
    const c = renderObjects(objects, cw, ch);
    const w = c.width, h = c.height;
    const ctx = c.getContext('2d');
    const maskC = newCanvas(w, h);
    const mctx = maskC.getContext('2d');
    polygonPath(mctx, polygon || []);
    mctx.fill();
    const m = mctx.getImageData(0, 0, w, h).data;
    const img = ctx.getImageData(0, 0, w, h), d = img.data;
    const unknown = new Uint8Array(w * h);
    let left = 0;
    for (let i = 0; i < w * h; i++) if (m[i * 4 + 3] > 0) { unknown[i] = 1; left++; }
    if (left === 0) return false;
    let guard = w + h;
    while (left > 0 && guard-- > 0) {
        const fill = [];
        for (let y = 0; y < h; y++) {
            for (let x = 0; x < w; x++) {
                const i = y * w + x;
                if (!unknown[i]) continue;
                let r = 0, g = 0, b = 0, a = 0, n = 0;
                for (const [dx, dy] of [[1, 0], [-1, 0], [0, 1], [0, -1], [1, 1], [-1, -1], [1, -1], [-1, 1]]) {
                    const nx = x + dx, ny = y + dy;
                    if (nx < 0 || ny < 0 || nx >= w || ny >= h) continue;
                    const j = ny * w + nx;
                    if (unknown[j]) continue;
                    r += d[j * 4]; g += d[j * 4 + 1]; b += d[j * 4 + 2]; a += d[j * 4 + 3]; n++;
                }
                if (n > 0) fill.push([i, r / n, g / n, b / n, a / n]);
            }
        }
        if (fill.length === 0) break;
        for (const [i, r, g, b, a] of fill) {
            d[i * 4] = r; d[i * 4 + 1] = g; d[i * 4 + 2] = b; d[i * 4 + 3] = a;
            unknown[i] = 0;
            left--;
        }
    }
    ctx.putImageData(img, 0, 0);
    images.set(resultImageId, c);
    return true;
}

/** Pixels within the tolerance (RGB distance) of the clicked one; the outline comes back as [[x, y], …]. */
export function magicWandSelect(canvas, x, y, tolerance, contiguous) {
    const w = canvas.width, h = canvas.height;
    const sx = Math.floor(x), sy = Math.floor(y);
    if (sx < 0 || sy < 0 || sx >= w || sy >= h) return null;
    const d = canvas.getContext('2d').getImageData(0, 0, w, h).data;
    const si = (sy * w + sx) * 4;
    const match = i => {
        const dr = d[i * 4] - d[si], dg = d[i * 4 + 1] - d[si + 1], db = d[i * 4 + 2] - d[si + 2];
        return Math.sqrt(dr * dr + dg * dg + db * db) <= tolerance;
    };
    const inside = new Uint8Array(w * h);
    if (contiguous) {
        const stack = [sy * w + sx];
        inside[sy * w + sx] = 1;
        while (stack.length) {
            const i = stack.pop(), px = i % w, py = (i - px) / w;
            for (const j of [px > 0 ? i - 1 : -1, px < w - 1 ? i + 1 : -1, py > 0 ? i - w : -1, py < h - 1 ? i + w : -1]) {
                if (j >= 0 && !inside[j] && match(j)) { inside[j] = 1; stack.push(j); }
            }
        }
    } else {
        for (let i = 0; i < w * h; i++) if (match(i)) inside[i] = 1;
    }
    // Each separate region is outlined; several outlines are joined through the first point of the first one,
    // which keeps an even-odd test of the joined polygon true inside every region.
    const seen = new Uint8Array(w * h);
    const outlines = [];
    const addRegion = start => {
        const region = markRegion(inside, seen, start, w, h);
        if (region.size < 4 && outlines.length > 0) return;
        const outline = traceOutline(inside, region.top, w, h);
        if (outline.length >= 3) outlines.push(simplify(outline, 1));
    };
    addRegion(sy * w + sx);
    if (!contiguous) {
        for (let i = 0; i < w * h && outlines.length < 50; i++) if (inside[i] && !seen[i]) addRegion(i);
    }
    if (outlines.length === 0) return null;
    const joined = [];
    const anchor = outlines[0][0];
    outlines.forEach((o, k) => {
        joined.push(...o, o[0]);
        if (k > 0) joined.push(anchor);
    });
    return joined.map(p => [p.x, p.y]);
}

function markRegion(inside, seen, start, w, h) {
    const stack = [start];
    seen[start] = 1;
    let size = 0, top = start;
    while (stack.length) {
        const i = stack.pop();
        size++;
        if (i < top) top = i;
        const px = i % w, py = (i - px) / w;
        for (const j of [px > 0 ? i - 1 : -1, px < w - 1 ? i + 1 : -1, py > 0 ? i - w : -1, py < h - 1 ? i + w : -1]) {
            if (j >= 0 && inside[j] && !seen[j]) { seen[j] = 1; stack.push(j); }
        }
    }
    return { size, top };
}

/** Moore-neighbour tracing from the region's first pixel (top row, leftmost), giving pixel centres. */
function traceOutline(inside, start, w, h) {
    const at = (x, y) => x >= 0 && y >= 0 && x < w && y < h && inside[y * w + x] === 1;
    const dirs = [[1, 0], [1, 1], [0, 1], [-1, 1], [-1, 0], [-1, -1], [0, -1], [1, -1]];
    const sx = start % w, sy = (start - sx) / w;
    const out = [{ x: sx + 0.5, y: sy + 0.5 }];
    let cx = sx, cy = sy, dir = 6;
    for (let guard = 0; guard < 4 * w * h + 8; guard++) {
        let found = false;
        for (let k = 0; k < 8; k++) {
            const nd = (dir + 6 + k) % 8;
            const nx = cx + dirs[nd][0], ny = cy + dirs[nd][1];
            if (at(nx, ny)) { cx = nx; cy = ny; dir = nd; found = true; break; }
        }
        if (!found || (cx === sx && cy === sy)) break;
        out.push({ x: cx + 0.5, y: cy + 0.5 });
    }
    return out;
}

function simplify(points, tolerance) {
    if (points.length < 3) return points;
    const keep = new Uint8Array(points.length);
    keep[0] = keep[points.length - 1] = 1;
    const stack = [[0, points.length - 1]];
    while (stack.length) {
        const [a, b] = stack.pop();
        let max = 0, idx = -1;
        const pa = points[a], pb = points[b];
        const dx = pb.x - pa.x, dy = pb.y - pa.y, len = Math.hypot(dx, dy) || 1;
        for (let i = a + 1; i < b; i++) {
            const dist = Math.abs(dy * points[i].x - dx * points[i].y + pb.x * pa.y - pb.y * pa.x) / len;
            if (dist > max) { max = dist; idx = i; }
        }
        if (idx >= 0 && max > tolerance) { keep[idx] = 1; stack.push([a, idx], [idx, b]); }
    }
    return points.filter((_, i) => keep[i]);
}

// ───────────────────────────── Liquify ─────────────────────────────

const liquifyStates = new WeakMap();

function resetMesh(l) {
    const n = l.density, w = l.w, h = l.h;
    l.grid = new Float32Array((n + 1) * (n + 1) * 2);
    for (let j = 0; j <= n; j++) {
        for (let i = 0; i <= n; i++) {
            l.grid[(j * (n + 1) + i) * 2] = i / n * w;
            l.grid[(j * (n + 1) + i) * 2 + 1] = j / n * h;
        }
    }
    l.rest = l.grid.slice();
}

/** Draws the source triangle s onto the destination triangle d with the affine map between them. */
function drawTriangle(ctx, img, s, d) {
    const u1x = s[2] - s[0], u1y = s[3] - s[1], u2x = s[4] - s[0], u2y = s[5] - s[1];
    const v1x = d[2] - d[0], v1y = d[3] - d[1], v2x = d[4] - d[0], v2y = d[5] - d[1];
    const det = u1x * u2y - u2x * u1y;
    if (Math.abs(det) < 1e-9) return;
    const a = (v1x * u2y - v2x * u1y) / det, c = (v2x * u1x - v1x * u2x) / det;
    const b = (v1y * u2y - v2y * u1y) / det, dd = (v2y * u1x - v1y * u2x) / det;
    const e = d[0] - (a * s[0] + c * s[1]), f = d[1] - (b * s[0] + dd * s[1]);
    ctx.save();
    ctx.beginPath();
    // The clip is grown a little round its centre so neighbouring triangles leave no seam.
    const mx = (d[0] + d[2] + d[4]) / 3, my = (d[1] + d[3] + d[5]) / 3;
    for (let k = 0; k < 6; k += 2) {
        const len = Math.hypot(d[k] - mx, d[k + 1] - my) || 1;
        const px = d[k] + (d[k] - mx) / len, py = d[k + 1] + (d[k + 1] - my) / len;
        if (k === 0) ctx.moveTo(px, py); else ctx.lineTo(px, py);
    }
    ctx.closePath();
    ctx.clip();
    ctx.transform(a, b, c, dd, e, f);
    const sx = Math.max(0, Math.floor(Math.min(s[0], s[2], s[4])) - 1), sy = Math.max(0, Math.floor(Math.min(s[1], s[3], s[5])) - 1);
    const sw = Math.min(img.width - sx, Math.ceil(Math.max(s[0], s[2], s[4])) - sx + 2), sh = Math.min(img.height - sy, Math.ceil(Math.max(s[1], s[3], s[5])) - sy + 2);
    if (sw > 0 && sh > 0) ctx.drawImage(img, sx, sy, sw, sh, sx, sy, sw, sh);
    ctx.restore();
}

function drawLiquify(target, l, showMesh) {
    const ctx = target.getContext('2d');
    ctx.clearRect(0, 0, target.width, target.height);
    const n = l.density, g = l.grid, r = l.rest;
    const v = (i, j) => (j * (n + 1) + i) * 2;
    for (let j = 0; j < n; j++) {
        for (let i = 0; i < n; i++) {
            const a = v(i, j), b = v(i + 1, j), c = v(i, j + 1), d = v(i + 1, j + 1);
            drawTriangle(ctx, l.src, [r[a], r[a + 1], r[b], r[b + 1], r[c], r[c + 1]], [g[a], g[a + 1], g[b], g[b + 1], g[c], g[c + 1]]);
            drawTriangle(ctx, l.src, [r[b], r[b + 1], r[d], r[d + 1], r[c], r[c + 1]], [g[b], g[b + 1], g[d], g[d + 1], g[c], g[c + 1]]);
        }
    }
    if (showMesh) {
        ctx.strokeStyle = 'rgba(30,136,229,0.6)';
        ctx.lineWidth = 1;
        ctx.beginPath();
        for (let j = 0; j <= n; j++) for (let i = 0; i <= n; i++) {
            const k = v(i, j);
            if (i < n) { ctx.moveTo(g[k], g[k + 1]); ctx.lineTo(g[v(i + 1, j)], g[v(i + 1, j) + 1]); }
            if (j < n) { ctx.moveTo(g[k], g[k + 1]); ctx.lineTo(g[v(i, j + 1)], g[v(i, j + 1) + 1]); }
        }
        ctx.stroke();
    }
}

export function liquifyInit(liqCanvas, data, cw, ch, density) {
    if (!liqCanvas) return;
    liqCanvas.width = cw;
    liqCanvas.height = ch;
    const l = { src: renderObjects(data?.objects ?? data?.Objects ?? [], cw, ch), w: cw, h: ch, density: Math.max(2, density | 0) };
    resetMesh(l);
    liquifyStates.set(liqCanvas, l);
    drawLiquify(liqCanvas, l, false);
}

export function liquifyBrush(liqCanvas, x0, y0, x1, y1, mode, size, strength, showMesh) {
    const l = liquifyStates.get(liqCanvas);
    if (!l) return;
    // Pointer offsets are in CSS pixels of the shown canvas, which may be drawn smaller than its bitmap.
    const k = liqCanvas.width / (liqCanvas.clientWidth || liqCanvas.width);
    x0 *= k; y0 *= k; x1 *= k; y1 *= k;
    const dx = x1 - x0, dy = y1 - y0, radius = Math.max(1, size / 2);
    if (dx !== 0 || dy !== 0) {
        const g = l.grid;
        for (let i = 0; i < g.length; i += 2) {
            const dist = Math.hypot(g[i] - x0, g[i + 1] - y0);
            if (dist >= radius) continue;
            const f = Math.pow(1 - dist / radius, 2) * strength;
            g[i] += dx * f;
            g[i + 1] += dy * f;
        }
    }
    drawLiquify(liqCanvas, l, showMesh);
}

export function liquifyReset(liqCanvas, density) {
    const l = liquifyStates.get(liqCanvas);
    if (!l) return;
    l.density = Math.max(2, density | 0);
    resetMesh(l);
    drawLiquify(liqCanvas, l, false);
}

export function liquifyApply(liqCanvas, imageId) {
    const l = liquifyStates.get(liqCanvas);
    if (!l) return false;
    const c = newCanvas(l.w, l.h);
    drawLiquify(c, l, false);
    images.set(imageId, c);
    return true;
}

// ───────────────────────────── Image analysis ─────────────────────────────

function grayOf(canvas, blur) {
    const w = canvas.width, h = canvas.height;
    const c = newCanvas(w, h);
    const ctx = c.getContext('2d');
    if (blur > 0) ctx.filter = `blur(${blur}px)`;
    ctx.drawImage(canvas, 0, 0);
    const d = ctx.getImageData(0, 0, w, h).data;
    const g = new Float32Array(w * h);
    for (let i = 0; i < w * h; i++) g[i] = 0.299 * d[i * 4] + 0.587 * d[i * 4 + 1] + 0.114 * d[i * 4 + 2];
    return g;
}

function sobel(g, w, h) {
    const mag = new Float32Array(w * h), dir = new Float32Array(w * h);
    for (let y = 1; y < h - 1; y++) {
        for (let x = 1; x < w - 1; x++) {
            const i = y * w + x;
            const gx = -g[i - w - 1] - 2 * g[i - 1] - g[i + w - 1] + g[i - w + 1] + 2 * g[i + 1] + g[i + w + 1];
            const gy = -g[i - w - 1] - 2 * g[i - w] - g[i - w + 1] + g[i + w - 1] + 2 * g[i + w] + g[i + w + 1];
            mag[i] = Math.hypot(gx, gy);
            dir[i] = Math.atan2(gy, gx);
        }
    }
    return { mag, dir };
}

/** Edges (Canny or Sobel), a threshold or a posterised copy of the canvas, kept as a new image; returns its id. */
export function applyImageAnalysis(canvas, algorithm, p, cw, ch) {
    const w = canvas.width, h = canvas.height;
    const out = newCanvas(w, h);
    const octx = out.getContext('2d');
    const params = p || {};
    const [cr, cg, cb] = hexToRgb(params.color || '#000000');
    const lineWidth = Math.max(1, params.lineWidth || 1);
    const edge = new Uint8Array(w * h);
    if (algorithm === 'posterize') {
        const levels = Math.max(2, Math.round((params.threshold ?? 128) / 32));
        octx.drawImage(canvas, 0, 0);
        const img = octx.getImageData(0, 0, w, h), d = img.data;
        const stepSize = 255 / (levels - 1);
        for (let i = 0; i < d.length; i += 4) for (let k = 0; k < 3; k++) d[i + k] = Math.round(d[i + k] / stepSize) * stepSize;
        octx.putImageData(img, 0, 0);
    } else {
        if (algorithm === 'threshold') {
            const g = grayOf(canvas, 0), t = params.threshold ?? 128;
            for (let i = 0; i < w * h; i++) if (g[i] < t) edge[i] = 1;
        } else if (algorithm === 'sobel') {
            const { mag } = sobel(grayOf(canvas, 0), w, h);
            const t = 1020 * (1 - (params.sensitivity ?? 50) / 100) + 10;
            for (let i = 0; i < w * h; i++) if (mag[i] > t) edge[i] = 1;
        } else {
            // Canny: smoothing, gradient, thinning to local maxima, then weak edges kept where they touch strong ones.
            const { mag, dir } = sobel(grayOf(canvas, params.sigma ?? 1.4), w, h);
            const thin = new Float32Array(w * h);
            for (let y = 1; y < h - 1; y++) {
                for (let x = 1; x < w - 1; x++) {
                    const i = y * w + x;
                    let a = dir[i] * 180 / Math.PI;
                    if (a < 0) a += 180;
                    const [ox, oy] = a < 22.5 || a >= 157.5 ? [1, 0] : a < 67.5 ? [1, 1] : a < 112.5 ? [0, 1] : [-1, 1];
                    if (mag[i] >= mag[i + oy * w + ox] && mag[i] >= mag[i - oy * w - ox]) thin[i] = mag[i];
                }
            }
            const low = params.lowThreshold ?? 50, high = params.highThreshold ?? 150;
            const stack = [];
            for (let i = 0; i < w * h; i++) if (thin[i] >= high) { edge[i] = 1; stack.push(i); }
            while (stack.length) {
                const i = stack.pop();
                for (const j of [i - 1, i + 1, i - w, i + w, i - w - 1, i - w + 1, i + w - 1, i + w + 1]) {
                    if (j >= 0 && j < w * h && !edge[j] && thin[j] >= low) { edge[j] = 1; stack.push(j); }
                }
            }
        }
        octx.fillStyle = `rgb(${cr},${cg},${cb})`;
        const off = Math.floor(lineWidth / 2);
        for (let y = 0; y < h; y++) for (let x = 0; x < w; x++) if (edge[y * w + x]) octx.fillRect(x - off, y - off, lineWidth, lineWidth);
        if (params.antiAlias) {
            const soft = copyCanvas(out);
            octx.clearRect(0, 0, w, h);
            octx.filter = 'blur(0.5px)';
            octx.drawImage(soft, 0, 0);
            octx.filter = 'none';
        }
    }
    const id = newId('analysis');
    images.set(id, out);
    return id;
}

// ───────────────────────────── Inline text editor ─────────────────────────────

let inlineEditor = null;

export function showInlineTextEditor(canvas, id, x, y, w, h, text, family, size, weight, style, color, align, dotNet, autoFit) {
    hideInlineTextEditor();
    const s = stateOf(canvas);
    const ta = document.createElement('textarea');
    ta.className = 'evnobex-ie-inline-text';
    ta.dataset.objectId = id;
    Object.assign(ta.style, {
        left: x + 'px', top: y + 'px', width: Math.max(20, w) + 'px', height: Math.max(size * 1.3, h) + 'px',
        font: `${style || 'normal'} ${weight || 'normal'} ${size}px ${fontFamilyCss(family)}`,
        color: color || '#000000', textAlign: align || 'left', whiteSpace: autoFit ? 'pre' : 'pre-wrap'
    });
    ta.value = text ?? '';
    canvas.parentElement.appendChild(ta);
    const height = () => {
        ta.style.height = 'auto';
        const nh = Math.max(h, ta.scrollHeight);
        ta.style.height = nh + 'px';
        return nh;
    };
    const send = (method) => {
        const args = [ta.value, height()];
        if (s) return call(s, method, ...args);
        return dotNet.invokeMethodAsync(method, ...args);
    };
    const editor = { ta, closed: false };
    ta.addEventListener('input', () => send('OnInlineTextChanged'));
    ta.addEventListener('keydown', e => {
        e.stopPropagation();
        if (e.key === 'Escape' || (e.key === 'Enter' && (e.ctrlKey || e.metaKey))) { e.preventDefault(); ta.blur(); }
    });
    ta.addEventListener('pointerdown', e => e.stopPropagation());
    ta.addEventListener('blur', () => {
        if (editor.closed) return;
        editor.closed = true;
        send('OnInlineTextCommit');
        ta.remove();
        if (inlineEditor === editor) inlineEditor = null;
    });
    inlineEditor = editor;
    ta.focus();
    ta.select();
}

export function hideInlineTextEditor() {
    if (!inlineEditor) return;
    inlineEditor.closed = true;
    inlineEditor.ta.remove();
    inlineEditor = null;
}

// ───────────────────────────── Font picker ─────────────────────────────

const LOCAL_FONTS = ['sans-serif', 'serif', 'monospace', 'cursive', 'system-ui', 'Arial', 'Helvetica', 'Verdana', 'Tahoma',
    'Trebuchet MS', 'Georgia', 'Times New Roman', 'Courier New', 'Impact'];
let fontPicker = null;

function closeFontPicker() {
    if (!fontPicker) return;
    fontPicker.remove();
    fontPicker = null;
}

export function showFontPicker(anchorRect, family, dotNet, googleFontsApiKey) {
    closeFontPicker();
    const box = document.createElement('div');
    box.className = 'evnobex-ie-font-picker';
    box.tabIndex = -1;
    box.style.left = anchorRect.left + 'px';
    box.style.top = anchorRect.bottom + 2 + 'px';
    const items = [];
    let highlight = -1;
    const add = (name, isGeneric) => {
        const div = document.createElement('div');
        div.dataset.family = name;
        div.textContent = name;
        div.style.fontFamily = fontFamilyCss(name);
        div.addEventListener('mouseenter', () => { setHighlight(items.indexOf(entry)); });
        div.addEventListener('click', () => { dotNet.invokeMethodAsync('OnFontPickerSelect', name, isGeneric); closeFontPicker(); });
        const entry = { name, isGeneric, div };
        items.push(entry);
        box.appendChild(div);
    };
    const setHighlight = i => {
        if (i < 0 || i >= items.length) return;
        items[highlight]?.div.classList.remove('highlight');
        highlight = i;
        items[i].div.classList.add('highlight');
        items[i].div.scrollIntoView({ block: 'nearest' });
        dotNet.invokeMethodAsync('OnFontPickerPreview', items[i].name, items[i].isGeneric);
    };
    LOCAL_FONTS.forEach(f => add(f, true));
    // A local font file: read as a data URL, registered as a FontFace and handed to the component by name.
    const label = document.createElement('label');
    label.textContent = 'Load font file…';
    const input = document.createElement('input');
    input.type = 'file';
    input.accept = '.ttf,.otf,.woff,.woff2';
    input.style.display = 'none';
    input.addEventListener('change', () => {
        const file = input.files?.[0];
        if (!file) return;
        const reader = new FileReader();
        reader.onload = async () => {
            const name = file.name.replace(/\.[^.]+$/, '');
            try {
                const face = await new FontFace(name, `url(${reader.result})`).load();
                document.fonts.add(face);
                fontLoads.set(name, Promise.resolve(face));
                await dotNet.invokeMethodAsync('OnFontPickerManualLoad', name, reader.result);
            } catch (err) { console.error(err); }
            closeFontPicker();
        };
        reader.readAsDataURL(file);
    });
    label.appendChild(input);
    box.appendChild(label);
    if (googleFontsApiKey) {
        fetch('https://www.googleapis.com/webfonts/v1/webfonts?sort=popularity&key=' + encodeURIComponent(googleFontsApiKey))
            .then(r => r.json())
            .then(j => (j.items || []).slice(0, 200).forEach(f => { if (fontPicker === box) add(f.family, false); }))
            .catch(() => { });
    }
    box.addEventListener('keydown', e => {
        if (e.key === 'ArrowDown') { e.preventDefault(); setHighlight(Math.min(items.length - 1, highlight + 1)); }
        else if (e.key === 'ArrowUp') { e.preventDefault(); setHighlight(Math.max(0, highlight - 1)); }
        else if (e.key === 'Enter' && highlight >= 0) { e.preventDefault(); items[highlight].div.click(); }
        else if (e.key === 'Escape') {
            e.preventDefault();
            const original = items.find(i => i.name === family);
            dotNet.invokeMethodAsync('OnFontPickerSelect', family, original ? original.isGeneric : false);
            closeFontPicker();
        }
    });
    const outside = e => {
        if (fontPicker !== box) { document.removeEventListener('pointerdown', outside, true); return; }
        if (!box.contains(e.target)) { closeFontPicker(); document.removeEventListener('pointerdown', outside, true); }
    };
    document.addEventListener('pointerdown', outside, true);
    document.body.appendChild(box);
    fontPicker = box;
    const start = items.findIndex(i => i.name === family);
    if (start >= 0) { highlight = start; items[start].div.classList.add('highlight'); items[start].div.scrollIntoView({ block: 'nearest' }); }
    box.focus();
}

/** Loads a Google font through its stylesheet; the result carries the font file's address. */
export async function loadGoogleFont(family, weight) {
    try {
        const css = await (await fetch(`https://fonts.googleapis.com/css2?family=${encodeURIComponent(family)}:wght@${weight}&display=swap`)).text();
        const url = css.match(/url\((https:[^)]+)\)/)?.[1];
        if (!url) return { success: false, url: null };
        const face = await new FontFace(family, `url(${url})`, { weight: String(weight) }).load();
        document.fonts.add(face);
        fontLoads.set(family, Promise.resolve(face));
        return { success: true, url };
    } catch {
        return { success: false, url: null };
    }
}

// ───────────────────────────── Files, storage and page helpers ─────────────────────────────

let fileHandle = null;

export function downloadBlob(bytes, fileName, mime) {
    const url = URL.createObjectURL(new Blob([bytes], { type: mime || 'application/octet-stream' }));
    const a = document.createElement('a');
    a.href = url;
    a.download = fileName;
    document.body.appendChild(a);
    a.click();
    a.remove();
    setTimeout(() => URL.revokeObjectURL(url), 10000);
}

export async function saveAsWithPicker(bytes, suggestedName, description, ext, mime) {
    try {
        const handle = await window.showSaveFilePicker({ suggestedName, types: [{ description, accept: { [mime || 'application/octet-stream']: [ext] } }] });
        const writable = await handle.createWritable();
        await writable.write(bytes);
        await writable.close();
        fileHandle = handle;
        return handle.name;
    } catch {
        return null;
    }
}

export async function saveToFileHandle(bytes) {
    if (!fileHandle) return false;
    try {
        const writable = await fileHandle.createWritable();
        await writable.write(bytes);
        await writable.close();
        return true;
    } catch {
        return false;
    }
}

function storageGet(key) { try { return localStorage.getItem(key); } catch { return null; } }
function storageSet(key, value) { try { localStorage.setItem(key, value); } catch { } }
function storageRemove(key) { try { localStorage.removeItem(key); } catch { } }

export function loadPanelState() { return storageGet('evnobex-ie-panels'); }
export function savePanelState(json) { storageSet('evnobex-ie-panels', json); }
export function loadBannerState() { return storageGet('evnobex-ie-banner'); }
export function saveBannerState(json) { storageSet('evnobex-ie-banner', json); }
export function clearBannerState() { storageRemove('evnobex-ie-banner'); }

export function clickElement(el) { el?.click(); }
export function focusElement(el) { el?.focus(); el?.select?.(); }
export function scrollElement(el, dx) { el?.scrollBy({ left: dx, behavior: 'smooth' }); }

export function getElementDimensions(el) {
    const r = el?.getBoundingClientRect();
    return r ? [r.width, r.height] : [0, 0];
}

export function getElementScreenRect(el) {
    const r = el?.getBoundingClientRect();
    return r ? [r.left, r.top, r.width, r.height] : [0, 0, 0, 0];
}

export function startDividerDrag(divider, dotNet) {
    let pending = null, busy = false;
    const flush = async () => {
        if (busy || pending == null) return;
        busy = true;
        const y = pending;
        pending = null;
        try { await dotNet.invokeMethodAsync('OnDividerDrag', y); } finally { busy = false; flush(); }
    };
    const move = e => { pending = e.clientY; flush(); };
    const up = () => {
        document.removeEventListener('pointermove', move);
        document.removeEventListener('pointerup', up);
        const end = () => busy || pending != null ? setTimeout(end, 20) : dotNet.invokeMethodAsync('OnDividerDragEnd');
        end();
    };
    document.addEventListener('pointermove', move);
    document.addEventListener('pointerup', up);
}
