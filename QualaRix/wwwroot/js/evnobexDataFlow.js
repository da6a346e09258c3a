// Browser side of EvnobexDataFlow: the node graph on a Canvas 2D (steps with their ports, connections,
// pan/zoom, dragging), the minimap, the palette icons, and the panel-resize, drop-point, download and
// file-pick helpers. What the user does is reported through the component's [JSInvokable] methods.
const instances = new Map();

const NODE_W = 190, NODE_H = 72, HEADER_H = 24, PORT_R = 6;
const MIN_SCALE = 0.25, MAX_SCALE = 2.5;

const THEMES = {
    dark: { bg: "#1e1e2e", grid: "#33334d", node: "#2d2d44", border: "#3d3d5c", text: "#e0e0e0", muted: "#9e9e9e", accent: "#8c9eff", line: "#7986cb" },
    light: { bg: "#f8f9fa", grid: "#dfe3e8", node: "#ffffff", border: "#ced4da", text: "#212529", muted: "#6c757d", accent: "#5c6bc0", line: "#7986cb" },
    blueprint: { bg: "#0a1929", grid: "#15324f", node: "#0d2137", border: "#1a3a5c", text: "#b0d4f1", muted: "#5a8bb5", accent: "#00bcd4", line: "#4fc3f7" },
    nord: { bg: "#2e3440", grid: "#3b4252", node: "#3b4252", border: "#4c566a", text: "#eceff4", muted: "#d8dee9", accent: "#88c0d0", line: "#81a1c1" },
};
// Port colours by direction (In, Out, Error), as in the properties panel.
const PORT_COLORS = ["#66bb6a", "#42a5f5", "#ef5350"];
const SEVERITY_COLORS = { error: "#ef5350", warning: "#ffb74d", info: "#64b5f6" };
const TYPE_COLORS = {
    email: "#ab47bc", file: "#8d6e63", ftpsftp: "#26a69a", database: "#1e88e5", api: "#ec407a", filter: "#fb8c00",
    router: "#7e57c2", routermerge: "#5e35b1", webhook: "#43a047", kafka: "#546e7a", azureeventhub: "#039be5", azurefunction: "#f9a825",
};
const MODE_LABELS = { fieldmap: "Field Map", template: "Template", attachment: "Attachment", formatexport: "Export" };

// ── Main canvas ──

export function initCanvas(id, canvas, dotNetRef, theme) {
    dispose(id);
    const inst = {
        canvas, dotNetRef, root: canvas.closest(".evnobex-df"), theme: THEMES[theme] ? theme : "light",
        nodes: [], connections: [], view: { x: 0, y: 0, scale: 1 },
        selectedNodeId: null, selectedConnId: null, drag: null, pointer: null, frame: 0, cleanup: [],
    };
    instances.set(id, inst);
    canvas.tabIndex = 0;
    canvas.style.outline = "none";

    const on = (target, type, handler, options) => {
        target.addEventListener(type, handler, options);
        inst.cleanup.push(() => target.removeEventListener(type, handler, options));
    };
    on(canvas, "mousedown", e => onMouseDown(inst, e));
    on(window, "mousemove", e => onMouseMove(inst, e));
    on(window, "mouseup", e => onMouseUp(inst, e));
    on(canvas, "wheel", e => onWheel(inst, e), { passive: false });
    on(canvas, "keydown", e => onKeyDown(inst, e));

    const ro = new ResizeObserver(() => draw(inst));
    ro.observe(canvas);
    inst.cleanup.push(() => ro.disconnect());
    draw(inst);
}

export function setNodes(id, nodes) {
    const inst = instances.get(id);
    if (!inst) return;
    inst.nodes = nodes || [];
    if (!inst.nodes.some(n => n.id === inst.selectedNodeId)) inst.selectedNodeId = null;
    draw(inst);
}

export function setConnections(id, connections) {
    const inst = instances.get(id);
    if (!inst) return;
    inst.connections = connections || [];
    if (!inst.connections.some(c => c.id === inst.selectedConnId)) inst.selectedConnId = null;
    draw(inst);
}

export function setTheme(id, theme) {
    const inst = instances.get(id);
    if (!inst || !THEMES[theme]) return;
    inst.theme = theme;
    draw(inst);
}

// Scales and centres the view so every step is visible (at most 120%), below the title overlay.
export function fitToView(id) {
    const inst = instances.get(id);
    if (!inst) return;
    const { w, h } = resizeCanvas(inst.canvas);
    if (!inst.nodes.length || !w || !h) {
        inst.view = { x: 0, y: 0, scale: 1 };
        draw(inst);
        return;
    }
    const b = bounds(inst.nodes);
    const pad = 40, top = 56;
    const scale = clamp(Math.min((w - 2 * pad) / (b.maxX - b.minX), (h - top - pad) / (b.maxY - b.minY), 1.2), MIN_SCALE, MAX_SCALE);
    inst.view = {
        scale,
        x: (w - (b.maxX - b.minX) * scale) / 2 - b.minX * scale,
        y: top + (h - top - pad - (b.maxY - b.minY) * scale) / 2 - b.minY * scale,
    };
    draw(inst);
}

// Canvas (step) coordinates of a point given in client pixels, e.g. where a palette item was dropped.
export function clientToCanvas(id, clientX, clientY) {
    const inst = instances.get(id);
    if (!inst) return null;
    const p = toWorld(inst, clientX, clientY);
    return [Math.round(p.x), Math.round(p.y)];
}

export function dispose(id) {
    const inst = instances.get(id);
    if (!inst) return;
    cancelAnimationFrame(inst.frame);
    inst.disposed = true;
    inst.cleanup.forEach(f => f());
    instances.delete(id);
}

// ── Minimap and palette ──

export function initMinimap(id, minimap) {
    const inst = instances.get(id);
    if (!inst) return;
    inst.minimap = minimap;
    const jump = e => {
        const m = inst.minimapView;
        if (!m) return;
        const r = minimap.getBoundingClientRect();
        const wx = (e.clientX - r.left - m.ox) / m.s, wy = (e.clientY - r.top - m.oy) / m.s;
        const { w, h } = resizeCanvas(inst.canvas);
        inst.view.x = w / 2 - wx * inst.view.scale;
        inst.view.y = h / 2 - wy * inst.view.scale;
        draw(inst);
    };
    const down = e => { inst.minimapDrag = true; jump(e); };
    const move = e => { if (inst.minimapDrag && (e.buttons & 1)) jump(e); };
    const up = () => { inst.minimapDrag = false; };
    minimap.addEventListener("mousedown", down);
    window.addEventListener("mousemove", move);
    window.addEventListener("mouseup", up);
    const ro = new ResizeObserver(() => draw(inst));
    ro.observe(minimap);
    inst.cleanup.push(() => {
        minimap.removeEventListener("mousedown", down);
        window.removeEventListener("mousemove", move);
        window.removeEventListener("mouseup", up);
        ro.disconnect();
    });
    draw(inst);
}

// Draws the palette icons, also those of a palette rendered later (it is left out while ReadOnly).
export function initPaletteIcons(id) {
    const inst = instances.get(id);
    const paint = () => document.querySelectorAll(`#palette-${id} canvas[data-icon]`).forEach(c => {
        if (c.dataset.drawn) return;
        c.dataset.drawn = "1";
        c.width = c.height = 56;
        const ctx = c.getContext("2d");
        ctx.scale(2, 2);
        const key = c.dataset.icon;
        ctx.fillStyle = TYPE_COLORS[key] || "#78909c";
        roundRect(ctx, 0, 0, 28, 28, 6);
        ctx.fill();
        drawIcon(ctx, key, 4, 4, 20, "#ffffff");
    });
    paint();
    if (!inst || !inst.root) return;
    const mo = new MutationObserver(paint);
    mo.observe(inst.root, { childList: true, subtree: true });
    inst.cleanup.push(() => mo.disconnect());
}

// ── Helpers for the component ──

// Follows the mouse after a press on a panel's resize handle; the panel follows at once and the final
// width goes to OnPanelResized.
export function startResize(id, side, startX) {
    const inst = instances.get(id);
    const panel = inst?.root?.querySelector(side === "left" ? ".evnobex-df-sidebar" : ".evnobex-df-properties");
    if (!panel) return;
    const startWidth = panel.offsetWidth;
    let width = startWidth;
    const move = e => {
        if (!(e.buttons & 1)) return end();
        width = clamp(startWidth + (side === "left" ? 1 : -1) * (e.clientX - startX), 160, 600);
        panel.style.width = panel.style.minWidth = width + "px";
    };
    const end = () => {
        window.removeEventListener("mousemove", move);
        window.removeEventListener("mouseup", end);
        inst.dotNetRef.invokeMethodAsync("OnPanelResized", side, Math.round(width));
    };
    window.addEventListener("mousemove", move);
    window.addEventListener("mouseup", end);
}

export function downloadFile(fileName, bytes) {
    const url = URL.createObjectURL(new Blob([bytes], { type: "application/json" }));
    const a = document.createElement("a");
    a.href = url;
    a.download = fileName;
    document.body.appendChild(a);
    a.click();
    a.remove();
    setTimeout(() => URL.revokeObjectURL(url), 1000);
}

// Opens the browser's file picker; resolves with the chosen file's text, or null when cancelled.
export function pickTextFile(accept) {
    return new Promise(resolve => {
        const input = document.createElement("input");
        input.type = "file";
        input.accept = accept;
        input.addEventListener("change", async () => resolve(input.files.length ? await input.files[0].text() : null));
        input.addEventListener("cancel", () => resolve(null));
        input.click();
    });
}

// ── Interaction ──

function onMouseDown(inst, e) {
    if (e.button !== 0) return;
    inst.canvas.focus();
    const p = toWorld(inst, e.clientX, e.clientY);
    const port = hitPort(inst, p);
    if (port && port.port.isEnabled) {
        inst.drag = { kind: "connect", from: port };
        inst.pointer = p;
        e.preventDefault();
        return;
    }
    const node = hitNode(inst, p);
    if (node) {
        inst.selectedNodeId = node.id;
        inst.selectedConnId = null;
        inst.drag = { kind: "node", node, dx: p.x - node.canvasX, dy: p.y - node.canvasY, moved: false };
        inst.dotNetRef.invokeMethodAsync("OnNodeSelected", node.id);
        draw(inst);
        e.preventDefault();
        return;
    }
    const conn = hitConnection(inst, p);
    if (conn) {
        inst.selectedConnId = conn.id;
        inst.selectedNodeId = null;
        inst.dotNetRef.invokeMethodAsync("OnConnectionSelected", conn.id);
        draw(inst);
        return;
    }
    inst.drag = { kind: "pan", sx: e.clientX, sy: e.clientY, vx: inst.view.x, vy: inst.view.y, moved: false };
}

function onMouseMove(inst, e) {
    const d = inst.drag;
    if (!d) return;
    if (d.kind === "pan") {
        d.moved ||= Math.abs(e.clientX - d.sx) + Math.abs(e.clientY - d.sy) > 3;
        inst.view.x = d.vx + e.clientX - d.sx;
        inst.view.y = d.vy + e.clientY - d.sy;
    } else {
        const p = toWorld(inst, e.clientX, e.clientY);
        if (d.kind === "node") {
            d.moved = true;
            d.node.canvasX = Math.round(p.x - d.dx);
            d.node.canvasY = Math.round(p.y - d.dy);
        } else {
            inst.pointer = p;
        }
    }
    draw(inst);
}

function onMouseUp(inst, e) {
    const d = inst.drag;
    if (!d) return;
    inst.drag = null;
    if (d.kind === "node" && d.moved) {
        inst.dotNetRef.invokeMethodAsync("OnNodeMoved", d.node.id, d.node.canvasX, d.node.canvasY);
    } else if (d.kind === "pan" && !d.moved) {
        inst.selectedNodeId = inst.selectedConnId = null;
        inst.dotNetRef.invokeMethodAsync("OnCanvasClicked");
    } else if (d.kind === "connect") {
        const to = hitPort(inst, toWorld(inst, e.clientX, e.clientY));
        // A connection runs from an Out or Error port to an In port of another step; it may be
        // dragged from either end.
        if (to && to.port.isEnabled && to.node.id !== d.from.node.id) {
            const [src, tgt] = d.from.port.direction === 0 ? [to, d.from] : [d.from, to];
            if (src.port.direction !== 0 && tgt.port.direction === 0)
                inst.dotNetRef.invokeMethodAsync("OnConnectionCreated", src.node.id, src.port.id, tgt.node.id, tgt.port.id);
        }
    }
    draw(inst);
}

function onWheel(inst, e) {
    e.preventDefault();
    const r = inst.canvas.getBoundingClientRect();
    const sx = e.clientX - r.left, sy = e.clientY - r.top;
    const v = inst.view;
    const scale = clamp(v.scale * Math.exp(-e.deltaY * 0.0015), MIN_SCALE, MAX_SCALE);
    v.x = sx - (sx - v.x) * scale / v.scale;
    v.y = sy - (sy - v.y) * scale / v.scale;
    v.scale = scale;
    draw(inst);
}

function onKeyDown(inst, e) {
    if ((e.key === "Delete" || e.key === "Backspace") && inst.selectedConnId) {
        e.preventDefault();
        inst.dotNetRef.invokeMethodAsync("OnConnectionDeleted", inst.selectedConnId);
        inst.selectedConnId = null;
        draw(inst);
    }
}

// ── Geometry ──

function toWorld(inst, clientX, clientY) {
    const r = inst.canvas.getBoundingClientRect();
    const v = inst.view;
    return { x: (clientX - r.left - v.x) / v.scale, y: (clientY - r.top - v.y) / v.scale };
}

// Position and outward direction of a port: edge 0 top, 1 right, 2 bottom, 3 left; offset runs along the edge.
function portPoint(node, port) {
    const x = node.canvasX, y = node.canvasY, o = port.offset ?? 0.5;
    switch (port.edge) {
        case 0: return { x: x + NODE_W * o, y, nx: 0, ny: -1 };
        case 1: return { x: x + NODE_W, y: y + NODE_H * o, nx: 1, ny: 0 };
        case 2: return { x: x + NODE_W * o, y: y + NODE_H, nx: 0, ny: 1 };
        default: return { x, y: y + NODE_H * o, nx: -1, ny: 0 };
    }
}

function hitPort(inst, p) {
    // At least 6 screen pixels, so a zoomed-out port stays easy to hit without covering its step.
    const r = Math.max(PORT_R + 3, 6 / inst.view.scale);
    for (let i = inst.nodes.length - 1; i >= 0; i--) {
        const node = inst.nodes[i];
        for (const port of node.ports || []) {
            const q = portPoint(node, port);
            if ((q.x - p.x) ** 2 + (q.y - p.y) ** 2 <= r * r) return { node, port };
        }
    }
    return null;
}

function hitNode(inst, p) {
    for (let i = inst.nodes.length - 1; i >= 0; i--) {
        const n = inst.nodes[i];
        if (p.x >= n.canvasX && p.x <= n.canvasX + NODE_W && p.y >= n.canvasY && p.y <= n.canvasY + NODE_H) return n;
    }
    return null;
}

function connectionCurve(inst, c) {
    const sn = inst.nodes.find(n => n.id === c.sourceStepId), tn = inst.nodes.find(n => n.id === c.targetStepId);
    const sp = sn?.ports.find(p => p.id === c.sourcePortId), tp = tn?.ports.find(p => p.id === c.targetPortId);
    if (!sp || !tp) return null;
    const a = portPoint(sn, sp), b = portPoint(tn, tp);
    const k = Math.max(40, Math.hypot(b.x - a.x, b.y - a.y) / 2);
    return [a, { x: a.x + a.nx * k, y: a.y + a.ny * k }, { x: b.x + b.nx * k, y: b.y + b.ny * k }, b];
}

function bezier(c, t) {
    const u = 1 - t;
    return {
        x: u * u * u * c[0].x + 3 * u * u * t * c[1].x + 3 * u * t * t * c[2].x + t * t * t * c[3].x,
        y: u * u * u * c[0].y + 3 * u * u * t * c[1].y + 3 * u * t * t * c[2].y + t * t * t * c[3].y,
    };
}

function hitConnection(inst, p) {
    const limit = 7 / inst.view.scale;
    for (const c of inst.connections) {
        const curve = connectionCurve(inst, c);
        if (!curve) continue;
        for (let i = 0; i <= 40; i++) {
            const q = bezier(curve, i / 40);
            if (Math.hypot(q.x - p.x, q.y - p.y) <= limit) return c;
        }
    }
    return null;
}

function bounds(nodes) {
    return {
        minX: Math.min(...nodes.map(n => n.canvasX)) - 20, minY: Math.min(...nodes.map(n => n.canvasY)) - 20,
        maxX: Math.max(...nodes.map(n => n.canvasX + NODE_W)) + 20, maxY: Math.max(...nodes.map(n => n.canvasY + NODE_H)) + 20,
    };
}

const clamp = (v, lo, hi) => Math.max(lo, Math.min(hi, v));

// Matches the backing store to the element's size at the device pixel ratio; returns the CSS size.
function resizeCanvas(canvas) {
    const dpr = window.devicePixelRatio || 1;
    const w = canvas.clientWidth, h = canvas.clientHeight;
    if (canvas.width !== Math.round(w * dpr) || canvas.height !== Math.round(h * dpr)) {
        canvas.width = Math.round(w * dpr);
        canvas.height = Math.round(h * dpr);
    }
    return { w, h, dpr };
}

// ── Drawing ──

function draw(inst) {
    if (inst.frame) return;
    inst.frame = requestAnimationFrame(() => {
        inst.frame = 0;
        if (inst.disposed) return;
        render(inst);
        renderMinimap(inst);
    });
}

function render(inst) {
    const { canvas, view } = inst;
    const t = THEMES[inst.theme];
    const { w, h, dpr } = resizeCanvas(canvas);
    const ctx = canvas.getContext("2d");
    ctx.setTransform(dpr, 0, 0, dpr, 0, 0);
    ctx.fillStyle = t.bg;
    ctx.fillRect(0, 0, w, h);

    // Dot grid every 20 canvas units.
    const step = 20 * view.scale;
    if (step >= 8) {
        ctx.fillStyle = t.grid;
        for (let x = ((view.x % step) + step) % step; x < w; x += step)
            for (let y = ((view.y % step) + step) % step; y < h; y += step) ctx.fillRect(x - 1, y - 1, 2, 2);
    }

    ctx.setTransform(dpr * view.scale, 0, 0, dpr * view.scale, dpr * view.x, dpr * view.y);
    for (const c of inst.connections) drawConnection(ctx, inst, c, t);
    if (inst.drag?.kind === "connect" && inst.pointer) {
        const a = portPoint(inst.drag.from.node, inst.drag.from.port);
        ctx.setLineDash([6, 4]);
        ctx.strokeStyle = t.accent;
        ctx.lineWidth = 2;
        ctx.beginPath();
        ctx.moveTo(a.x, a.y);
        ctx.lineTo(inst.pointer.x, inst.pointer.y);
        ctx.stroke();
        ctx.setLineDash([]);
    }
    for (const n of inst.nodes) drawNode(ctx, n, t, n.id === inst.selectedNodeId);
}

function drawConnection(ctx, inst, c, t) {
    const curve = connectionCurve(inst, c);
    if (!curve) return;
    const worst = ["error", "warning", "info"].find(s => c.validation?.some(v => v.severity === s));
    const selected = c.id === inst.selectedConnId;
    const color = selected ? t.accent : worst ? SEVERITY_COLORS[worst] : t.line;
    ctx.strokeStyle = color;
    ctx.lineWidth = selected ? 3.5 : 2;
    ctx.beginPath();
    ctx.moveTo(curve[0].x, curve[0].y);
    ctx.bezierCurveTo(curve[1].x, curve[1].y, curve[2].x, curve[2].y, curve[3].x, curve[3].y);
    ctx.stroke();

    // Arrow head at the target port.
    const end = curve[3], before = bezier(curve, 0.95);
    const ang = Math.atan2(end.y - before.y, end.x - before.x);
    ctx.fillStyle = color;
    ctx.beginPath();
    ctx.moveTo(end.x - Math.cos(ang) * PORT_R, end.y - Math.sin(ang) * PORT_R);
    ctx.lineTo(end.x - Math.cos(ang - 0.45) * (PORT_R + 10), end.y - Math.sin(ang - 0.45) * (PORT_R + 10));
    ctx.lineTo(end.x - Math.cos(ang + 0.45) * (PORT_R + 10), end.y - Math.sin(ang + 0.45) * (PORT_R + 10));
    ctx.closePath();
    ctx.fill();

    const label = [MODE_LABELS[c.mode], worst ? { error: "✘", warning: "⚠", info: "ℹ" }[worst] : null].filter(Boolean).join(" ");
    if (label) {
        const m = bezier(curve, 0.5);
        ctx.font = "600 10px system-ui, sans-serif";
        const tw = ctx.measureText(label).width + 12;
        ctx.fillStyle = t.node;
        ctx.strokeStyle = color;
        ctx.lineWidth = 1;
        roundRect(ctx, m.x - tw / 2, m.y - 9, tw, 18, 9);
        ctx.fill();
        ctx.stroke();
        ctx.fillStyle = color;
        ctx.textAlign = "center";
        ctx.textBaseline = "middle";
        ctx.fillText(label, m.x, m.y + 0.5);
    }
}

function drawNode(ctx, n, t, selected) {
    const x = n.canvasX, y = n.canvasY;
    const color = TYPE_COLORS[n.stepType] || "#78909c";
    ctx.save();
    if (n.status === "disabled") ctx.globalAlpha = 0.5;
    ctx.shadowColor = "rgba(0,0,0,0.18)";
    ctx.shadowBlur = 8;
    ctx.shadowOffsetY = 2;
    ctx.fillStyle = t.node;
    roundRect(ctx, x, y, NODE_W, NODE_H, 7);
    ctx.fill();
    ctx.shadowColor = "transparent";

    // Header band in the step type's colour.
    ctx.save();
    roundRect(ctx, x, y, NODE_W, NODE_H, 7);
    ctx.clip();
    ctx.fillStyle = color;
    ctx.fillRect(x, y, NODE_W, HEADER_H);
    ctx.restore();
    drawIcon(ctx, n.stepType, x + 5, y + 3, 18, "#ffffff");

    ctx.textBaseline = "middle";
    ctx.textAlign = "left";
    ctx.fillStyle = "#ffffff";
    ctx.font = "600 12px system-ui, sans-serif";
    ctx.fillText(fit(ctx, n.name, NODE_W - 34), x + 28, y + HEADER_H / 2 + 0.5);
    ctx.fillStyle = t.text;
    ctx.font = "11px system-ui, sans-serif";
    ctx.fillText(fit(ctx, n.connectorConfig || "—", NODE_W - 24), x + 12, y + HEADER_H + 16);
    ctx.fillStyle = t.muted;
    ctx.font = "10px system-ui, sans-serif";
    ctx.fillText(n.status === "disabled" ? "disabled" : n.stepType, x + 12, y + HEADER_H + 33);

    ctx.strokeStyle = selected ? t.accent : t.border;
    ctx.lineWidth = selected ? 2.5 : 1;
    roundRect(ctx, x, y, NODE_W, NODE_H, 7);
    ctx.stroke();

    for (const p of n.ports || []) {
        const q = portPoint(n, p);
        ctx.beginPath();
        ctx.arc(q.x, q.y, PORT_R, 0, Math.PI * 2);
        ctx.fillStyle = p.isEnabled ? PORT_COLORS[p.direction] : t.node;
        ctx.fill();
        ctx.lineWidth = 2;
        ctx.strokeStyle = p.isEnabled ? t.node : t.muted;
        ctx.stroke();
        // Where a side carries several ports (router routes and sources), their names sit just outside it.
        if ((p.edge === 1 || p.edge === 3) && n.ports.filter(o => o.edge === p.edge).length > 1) {
            ctx.font = "9px system-ui, sans-serif";
            ctx.fillStyle = t.muted;
            ctx.textAlign = p.edge === 1 ? "left" : "right";
            ctx.fillText(p.name, q.x + (p.edge === 1 ? 8 : -8), q.y - 9);
        }
    }
    ctx.restore();
}

function renderMinimap(inst) {
    const mm = inst.minimap;
    if (!mm || !mm.isConnected) return;
    const t = THEMES[inst.theme];
    const { w, h, dpr } = resizeCanvas(mm);
    const ctx = mm.getContext("2d");
    ctx.setTransform(dpr, 0, 0, dpr, 0, 0);
    ctx.fillStyle = t.bg;
    ctx.fillRect(0, 0, w, h);
    const main = resizeCanvas(inst.canvas);
    const v = inst.view;
    const viewport = { minX: -v.x / v.scale, minY: -v.y / v.scale, maxX: (main.w - v.x) / v.scale, maxY: (main.h - v.y) / v.scale };
    const b = inst.nodes.length ? bounds(inst.nodes) : viewport;
    const minX = Math.min(b.minX, viewport.minX), minY = Math.min(b.minY, viewport.minY);
    const maxX = Math.max(b.maxX, viewport.maxX), maxY = Math.max(b.maxY, viewport.maxY);
    const s = Math.min((w - 8) / (maxX - minX), (h - 8) / (maxY - minY));
    if (!isFinite(s) || s <= 0) return;
    const ox = (w - (maxX - minX) * s) / 2 - minX * s, oy = (h - (maxY - minY) * s) / 2 - minY * s;
    inst.minimapView = { s, ox, oy };
    ctx.strokeStyle = t.line;
    ctx.lineWidth = 1;
    for (const c of inst.connections) {
        const curve = connectionCurve(inst, c);
        if (!curve) continue;
        ctx.beginPath();
        ctx.moveTo(ox + curve[0].x * s, oy + curve[0].y * s);
        ctx.lineTo(ox + curve[3].x * s, oy + curve[3].y * s);
        ctx.stroke();
    }
    for (const n of inst.nodes) {
        ctx.fillStyle = TYPE_COLORS[n.stepType] || "#78909c";
        ctx.fillRect(ox + n.canvasX * s, oy + n.canvasY * s, Math.max(2, NODE_W * s), Math.max(2, NODE_H * s));
    }
    ctx.strokeStyle = t.accent;
    ctx.lineWidth = 1.5;
    ctx.strokeRect(ox + viewport.minX * s, oy + viewport.minY * s, (viewport.maxX - viewport.minX) * s, (viewport.maxY - viewport.minY) * s);
}

function fit(ctx, text, width) {
    if (ctx.measureText(text).width <= width) return text;
    while (text.length > 1 && ctx.measureText(text + "…").width > width) text = text.slice(0, -1);
    return text + "…";
}

function roundRect(ctx, x, y, w, h, r) {
    ctx.beginPath();
    ctx.moveTo(x + r, y);
    ctx.arcTo(x + w, y, x + w, y + h, r);
    ctx.arcTo(x + w, y + h, x, y + h, r);
    ctx.arcTo(x, y + h, x, y, r);
    ctx.arcTo(x, y, x + w, y, r);
    ctx.closePath();
}

// A white glyph for a step type, drawn in the s x s box at (x, y).
function drawIcon(ctx, key, x, y, s, color) {
    ctx.save();
    ctx.translate(x, y);
    ctx.scale(s, s);
    ctx.strokeStyle = ctx.fillStyle = color;
    ctx.lineWidth = 1.6 / s;
    ctx.lineJoin = ctx.lineCap = "round";
    const line = (...pts) => {
        ctx.beginPath();
        ctx.moveTo(pts[0], pts[1]);
        for (let i = 2; i < pts.length; i += 2) ctx.lineTo(pts[i], pts[i + 1]);
    };
    // Text is drawn unscaled: fonts a fraction of a pixel high are not reliable.
    const text = (str, font) => {
        ctx.save();
        ctx.scale(1 / s, 1 / s);
        ctx.font = font.replace("EM", (s * 0.62).toFixed(1) + "px");
        ctx.textAlign = "center";
        ctx.textBaseline = "middle";
        ctx.fillText(str, s / 2, s * 0.55);
        ctx.restore();
    };
    switch (key) {
        case "email":
            ctx.strokeRect(0.15, 0.28, 0.7, 0.46);
            line(0.15, 0.28, 0.5, 0.55, 0.85, 0.28); ctx.stroke();
            break;
        case "file":
            line(0.28, 0.14, 0.6, 0.14, 0.74, 0.3, 0.74, 0.86, 0.28, 0.86); ctx.closePath(); ctx.stroke();
            line(0.6, 0.14, 0.6, 0.3, 0.74, 0.3); ctx.stroke();
            break;
        case "ftpsftp":
            line(0.35, 0.82, 0.35, 0.2); ctx.stroke(); line(0.22, 0.34, 0.35, 0.2, 0.48, 0.34); ctx.stroke();
            line(0.65, 0.18, 0.65, 0.8); ctx.stroke(); line(0.52, 0.66, 0.65, 0.8, 0.78, 0.66); ctx.stroke();
            break;
        case "database":
            ctx.beginPath(); ctx.ellipse(0.5, 0.26, 0.28, 0.09, 0, 0, Math.PI * 2); ctx.stroke();
            line(0.22, 0.26, 0.22, 0.74); ctx.stroke(); line(0.78, 0.26, 0.78, 0.74); ctx.stroke();
            ctx.beginPath(); ctx.ellipse(0.5, 0.5, 0.28, 0.09, 0, 0, Math.PI); ctx.stroke();
            ctx.beginPath(); ctx.ellipse(0.5, 0.74, 0.28, 0.09, 0, 0, Math.PI); ctx.stroke();
            break;
        case "api":
            text("{ }", "bold EM monospace");
            break;
        case "filter":
            line(0.16, 0.2, 0.84, 0.2, 0.57, 0.52, 0.57, 0.82, 0.43, 0.72, 0.43, 0.52); ctx.closePath(); ctx.stroke();
            break;
        case "router":
            line(0.12, 0.5, 0.42, 0.5); ctx.stroke();
            line(0.42, 0.5, 0.84, 0.24); ctx.stroke(); line(0.42, 0.5, 0.84, 0.76); ctx.stroke();
            line(0.7, 0.22, 0.84, 0.24, 0.78, 0.36); ctx.stroke(); line(0.78, 0.64, 0.84, 0.76, 0.7, 0.78); ctx.stroke();
            break;
        case "routermerge":
            line(0.14, 0.24, 0.56, 0.5); ctx.stroke(); line(0.14, 0.76, 0.56, 0.5); ctx.stroke();
            line(0.56, 0.5, 0.86, 0.5); ctx.stroke(); line(0.74, 0.4, 0.86, 0.5, 0.74, 0.6); ctx.stroke();
            break;
        case "webhook":
            ctx.beginPath(); ctx.arc(0.28, 0.72, 0.07, 0, Math.PI * 2); ctx.fill();
            ctx.beginPath(); ctx.arc(0.28, 0.72, 0.26, -Math.PI / 2, 0); ctx.stroke();
            ctx.beginPath(); ctx.arc(0.28, 0.72, 0.48, -Math.PI / 2, 0); ctx.stroke();
            break;
        case "kafka":
            line(0.3, 0.28, 0.7, 0.5, 0.3, 0.72); ctx.stroke(); line(0.3, 0.28, 0.3, 0.72); ctx.stroke();
            for (const [cx, cy] of [[0.3, 0.28], [0.3, 0.72], [0.7, 0.5]]) { ctx.beginPath(); ctx.arc(cx, cy, 0.1, 0, Math.PI * 2); ctx.fill(); }
            break;
        case "azureeventhub":
            line(0.56, 0.1, 0.28, 0.56, 0.48, 0.56, 0.42, 0.9, 0.72, 0.42, 0.52, 0.42); ctx.closePath(); ctx.fill();
            break;
        case "azurefunction":
            text("ƒ", "italic bold EM serif");
            break;
        default:
            ctx.beginPath(); ctx.arc(0.5, 0.5, 0.22, 0, Math.PI * 2); ctx.stroke();
    }
    ctx.restore();
}
