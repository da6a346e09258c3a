// Canvas charts, resize handling and log scrolling for EvnobexServerMonitor.
// Chart values arrive scaled to 0..1, at most 60 per series, newest last; they are drawn on a fixed
// 60-slot x grid with the newest sample at the right edge, like the component's SVG fallback.

const MAX_HISTORY = 60;
const instances = new Map();

function root(componentId) {
    return document.getElementById(componentId);
}

function findCanvas(componentId, chartId) {
    return root(componentId)?.querySelector(`canvas[data-chart-id="${CSS.escape(chartId)}"]`) ?? null;
}

function instance(componentId) {
    let inst = instances.get(componentId);
    if (!inst) {
        inst = { charts: new Map(), resizeObserver: null, logObservers: new Map() };
        instances.set(componentId, inst);
    }
    return inst;
}

export function initResizeObserver(componentId, dotNetRef) {
    const el = root(componentId);
    const inst = instance(componentId);
    if (!el || inst.resizeObserver) return;
    inst.resizeObserver = new ResizeObserver(() => drawAll(componentId));
    inst.resizeObserver.observe(el);
}

export function initCharts(componentId, charts) {
    const inst = instance(componentId);
    for (const { id, rgb } of charts) {
        const entry = inst.charts.get(id) ?? { data: null };
        entry.canvas = findCanvas(componentId, id);
        entry.rgb = rgb;
        inst.charts.set(id, entry);
    }
    drawAll(componentId);
    return !!root(componentId) && !!document.createElement('canvas').getContext;
}

export function updateChartData(componentId, payload) {
    const inst = instance(componentId);
    for (const [id, data] of Object.entries(payload?.charts ?? {})) {
        // Charts not given at init (GPU, network interfaces seen later) are bound here.
        const entry = inst.charts.get(id) ?? {};
        entry.data = data;
        entry.rgb = data.d1 !== undefined;
        inst.charts.set(id, entry);
        draw(componentId, id, entry);
    }
}

export function refreshTheme(componentId) {
    // Colours are read from the CSS variables at every draw. The new theme class may reach the
    // DOM after this call, so draw again on the next frame as well.
    drawAll(componentId);
    requestAnimationFrame(() => drawAll(componentId));
}

export function scrollLogToBottom(componentId, logId) {
    const el = root(componentId)?.querySelector(`[data-log-id="${CSS.escape(logId)}"]`);
    if (!el) return;
    el.scrollTop = el.scrollHeight;
    // Lines of the batch are rendered after this call, so follow the panel's changes too.
    const inst = instance(componentId);
    if (inst.logObservers.get(logId)?.el !== el) {
        inst.logObservers.get(logId)?.observer.disconnect();
        const observer = new MutationObserver(() => { el.scrollTop = el.scrollHeight; });
        observer.observe(el, { childList: true, subtree: true });
        inst.logObservers.set(logId, { el, observer });
    }
}

export function dispose(componentId) {
    const inst = instances.get(componentId);
    if (!inst) return;
    inst.resizeObserver?.disconnect();
    for (const { observer } of inst.logObservers.values()) observer.disconnect();
    instances.delete(componentId);
}

function drawAll(componentId) {
    const inst = instances.get(componentId);
    if (!inst) return;
    for (const [id, entry] of inst.charts) draw(componentId, id, entry);
}

function draw(componentId, id, entry) {
    // A canvas replaced by a re-render (module toggled, detail sheet opened) is looked up again.
    if (!entry.canvas?.isConnected) entry.canvas = findCanvas(componentId, id);
    const canvas = entry.canvas;
    if (!canvas || !entry.data) return;

    const dpr = window.devicePixelRatio || 1;
    const w = canvas.clientWidth, h = canvas.clientHeight;
    if (!w || !h) return;
    if (canvas.width !== Math.round(w * dpr) || canvas.height !== Math.round(h * dpr)) {
        canvas.width = Math.round(w * dpr);
        canvas.height = Math.round(h * dpr);
    }
    const ctx = canvas.getContext('2d');
    ctx.setTransform(dpr, 0, 0, dpr, 0, 0);
    ctx.clearRect(0, 0, w, h);

    const style = getComputedStyle(canvas);
    const color = name => style.getPropertyValue(`--evnobex-mon-${name}`).trim();

    ctx.strokeStyle = color('grid');
    ctx.lineWidth = 0.5;
    for (const f of [0.25, 0.5, 0.75]) {
        ctx.beginPath();
        ctx.moveTo(0, Math.round(h * f) + 0.5);
        ctx.lineTo(w, Math.round(h * f) + 0.5);
        ctx.stroke();
    }

    if (entry.rgb) {
        // Send first, receive on top, on one scale.
        series(ctx, entry.data.d1, w, h, color('accent-net-send'), 0.2, false);
        series(ctx, entry.data.d2, w, h, color('accent-net-recv'), 0.2, false);
    } else {
        const accent = id.endsWith('-gpu') ? 'gpu' : id.endsWith('-mem') ? 'mem' : 'cpu';
        series(ctx, entry.data.d, w, h, color(`accent-${accent}`), 0.4, true);
    }
}

function series(ctx, values, w, h, color, fillAlpha, gradient) {
    if (!values?.length) return;
    const step = (w - 2) / (MAX_HISTORY - 1);
    const x = i => w - 1 - (values.length - 1 - i) * step;
    const y = v => h - 1 - Math.min(Math.max(v, 0), 1) * (h - 2);

    ctx.beginPath();
    ctx.moveTo(x(0), h);
    values.forEach((v, i) => ctx.lineTo(x(i), y(v)));
    ctx.lineTo(x(values.length - 1), h);
    ctx.closePath();
    if (gradient) {
        const g = ctx.createLinearGradient(0, 0, 0, h);
        g.addColorStop(0, withAlpha(ctx, color, fillAlpha));
        g.addColorStop(1, withAlpha(ctx, color, 0.05));
        ctx.fillStyle = g;
    } else {
        ctx.fillStyle = withAlpha(ctx, color, fillAlpha);
    }
    ctx.fill();

    ctx.beginPath();
    values.forEach((v, i) => (i ? ctx.lineTo(x(i), y(v)) : ctx.moveTo(x(i), y(v))));
    ctx.strokeStyle = color;
    ctx.lineWidth = 1.5;
    ctx.stroke();
}

// Any CSS colour with the given opacity: the canvas normalises it to #rrggbb or rgba(...).
function withAlpha(ctx, color, alpha) {
    ctx.fillStyle = '#000';
    ctx.fillStyle = color;
    const c = ctx.fillStyle;
    if (c.startsWith('#')) {
        const n = parseInt(c.slice(1), 16);
        return `rgba(${n >> 16},${(n >> 8) & 255},${n & 255},${alpha})`;
    }
    return c.replace(/rgba?\(([^,]+),([^,]+),([^,)]+).*\)/, `rgba($1,$2,$3,${alpha})`);
}
