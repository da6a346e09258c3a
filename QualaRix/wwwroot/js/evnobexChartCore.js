// Browser side of the QualaRix charts. EvnobexChartBase sends a render spec (chartType, scales, elements,
// tooltips, timeline and a per-type payload whose keys are read exactly as the C# writes them); this module draws it
// on the chart's canvas with the Canvas 2D API, shows the tooltip HTML the spec carries and calls back
// NotifyElementClick / NotifyElementHover / NotifyHoverEnd. In D3 the items are drawn as solids seen from the item
// rotation (a drag turns them) and shaded from the light; the wheel zooms a data area, a double-click restores it.
const charts = new Map();
const FONT = "system-ui, -apple-system, 'Segoe UI', sans-serif";
const FALLBACK_COLORS = ["#2E7D32", "#1565C0", "#EF6C00", "#6A1B9A", "#C62828", "#00838F", "#F9A825", "#5D4037"];
const UNIX_EPOCH_TICKS = 621355968000000000;
const PLAYBACK_MS = 6000; // one pass of the timeline at PlaybackSpeed 1
const TIMELINE_HEIGHT = 34;

export function initChart(id, spec, dotNetRef) {
    destroyChart(id);
    const container = document.getElementById(id);
    const canvas = container?.querySelector("canvas.evnobex-chart-canvas");
    if (!canvas) return;
    const st = { id, container, canvas, spec, dotNetRef, hits: [], hoverId: null, tooltip: null, ants: 0, antsTimer: 0, frame: 0,
        turn: { x: 0, y: 0 }, drag: null, zoom: null, plot: null, clip: null };
    st.play = timelineOf(spec, null);
    st.onMove = e => onMove(st, e);
    st.onLeave = () => endHover(st);
    st.onClick = e => onClick(st, e);
    st.onDown = e => onDown(st, e);
    st.onWheel = e => onWheel(st, e);
    st.onDblClick = () => { if (st.zoom) { st.zoom = null; draw(st); } };
    canvas.addEventListener("mousemove", st.onMove);
    canvas.addEventListener("mouseleave", st.onLeave);
    canvas.addEventListener("click", st.onClick);
    canvas.addEventListener("mousedown", st.onDown);
    canvas.addEventListener("wheel", st.onWheel, { passive: false });
    canvas.addEventListener("dblclick", st.onDblClick);
    st.resize = new ResizeObserver(() => draw(st));
    st.resize.observe(container);
    charts.set(id, st);
    setAnts(st);
    draw(st);
}

export function updateChart(id, spec) {
    const st = charts.get(id);
    if (!st) return;
    st.spec = spec;
    st.play = timelineOf(spec, st.play);
    if (st.hoverId !== null && !spec.elements.some(e => e.id === st.hoverId)) endHover(st);
    setAnts(st);
    draw(st);
}

export function destroyChart(id) {
    const st = charts.get(id);
    if (!st) return;
    charts.delete(id);
    st.canvas.removeEventListener("mousemove", st.onMove);
    st.canvas.removeEventListener("mouseleave", st.onLeave);
    st.canvas.removeEventListener("click", st.onClick);
    st.canvas.removeEventListener("mousedown", st.onDown);
    st.canvas.removeEventListener("wheel", st.onWheel);
    st.canvas.removeEventListener("dblclick", st.onDblClick);
    st.resize.disconnect();
    clearInterval(st.antsTimer);
    cancelAnimationFrame(st.frame);
    st.tooltip?.remove();
}

// ---- frame: size, title, legend, timeline, then the chart type's own drawing ----

function draw(st) {
    const { canvas, spec } = st;
    const w = canvas.clientWidth || spec.width, h = canvas.clientHeight || spec.height;
    const dpr = window.devicePixelRatio || 1;
    if (canvas.width !== Math.round(w * dpr) || canvas.height !== Math.round(h * dpr)) {
        canvas.width = Math.round(w * dpr);
        canvas.height = Math.round(h * dpr);
    }
    const ctx = canvas.getContext("2d");
    ctx.setTransform(dpr, 0, 0, dpr, 0, 0);
    ctx.clearRect(0, 0, w, h);
    st.hits = [];
    st.plot = st.clip = null;
    const box = { left: 0, top: 4, right: w, bottom: h };

    if (spec.showTitle && spec.title) {
        ctx.font = `600 ${spec.titleFontSize}px ${FONT}`;
        ctx.fillStyle = spec.titleColor || "#111827";
        ctx.textAlign = "center";
        ctx.textBaseline = "top";
        ctx.fillText(spec.title, w / 2, box.top + 4);
        box.top += spec.titleFontSize + 10;
    }
    if (spec.showLegend) box.top += drawLegend(ctx, spec, legendOf(spec), box);
    if (st.play) {
        box.bottom -= TIMELINE_HEIGHT;
        drawTimeline(ctx, st, box.bottom, w);
    }
    const drawer = DRAWERS[spec.chartType];
    if (!drawer) return;
    ctx.save();
    drawer(ctx, st, box, spec.payload || {});
    ctx.restore();
}

const colorsOf = spec => spec.palette?.colors?.length ? spec.palette.colors.map(c => c.hex) : FALLBACK_COLORS;
const colorAt = (spec, i) => { const c = colorsOf(spec); return c[((i % c.length) + c.length) % c.length]; };

function legendOf(spec) {
    const p = spec.payload || {};
    switch (spec.chartType) {
        case "pie":
            return (p.labels || []).map((l, i) => ({ label: l, color: colorAt(spec, i) }));
        case "treeMap":
            return (p.nodes || []).map((n, i) => ({ label: n.label, color: colorAt(spec, p.colorByIndex ? i : 0) }));
        case "funnel":
            return p.Grouped
                ? p.SeriesNames.map((s, j) => ({ label: s, color: colorAt(spec, j) }))
                : (p.Labels || []).map((l, i) => ({ label: l, color: colorAt(spec, i) }));
        default:
            return spec.elements.length ? [{ label: spec.elements[0].seriesName, color: colorAt(spec, 0) }] : [];
    }
}

function drawLegend(ctx, spec, entries, box) {
    if (!entries.length) return 0;
    const size = 12, gap = 16, lineH = 18, width = box.right - box.left - 16;
    ctx.font = `12px ${FONT}`;
    const rows = [[]];
    let rowW = 0;
    for (const e of entries) {
        const ew = size + 6 + ctx.measureText(e.label).width;
        if (rows[rows.length - 1].length && rowW + gap + ew > width) { rows.push([]); rowW = 0; }
        rowW += (rows[rows.length - 1].length ? gap : 0) + ew;
        rows[rows.length - 1].push({ ...e, ew });
    }
    ctx.textBaseline = "middle";
    ctx.textAlign = "left";
    rows.forEach((row, r) => {
        const total = row.reduce((s, e, i) => s + e.ew + (i ? gap : 0), 0);
        let x = (box.left + box.right - total) / 2;
        const y = box.top + 6 + r * lineH + lineH / 2;
        for (const e of row) {
            ctx.fillStyle = e.color;
            ctx.fillRect(x, y - size / 2, size, size);
            ctx.fillStyle = spec.axisLabelColor || "#374151";
            ctx.fillText(e.label, x + size + 6, y);
            x += e.ew + gap;
        }
    });
    return rows.length * lineH + 8;
}

// ---- timeline playback ----

function timelineOf(spec, previous) {
    if (!spec.timelineEnabled) {
        if (previous) cancelAnimationFrame(previous.frame);
        return null;
    }
    const start = spec.timelineStartUtcTicks, end = spec.timelineEndUtcTicks;
    if (previous && previous.start === start && previous.end === end) return previous;
    if (previous) cancelAnimationFrame(previous.frame);
    return { start, end, current: end, playing: false, frame: 0, last: 0 };
}

function visible(st, i) {
    if (!st.play) return true;
    const t = st.spec.elementTimestampTicks?.[i];
    return t === null || t === undefined || t <= st.play.current;
}

function togglePlay(st) {
    const play = st.play;
    if (play.playing) {
        play.playing = false;
        cancelAnimationFrame(play.frame);
        draw(st);
        return;
    }
    if (play.current >= play.end) play.current = play.start;
    play.playing = true;
    play.last = performance.now();
    const step = now => {
        if (st.play !== play || !play.playing) return;
        const speed = st.spec.playbackSpeed > 0 ? st.spec.playbackSpeed : 1;
        play.current += (now - play.last) * speed * (play.end - play.start) / PLAYBACK_MS;
        play.last = now;
        if (play.current >= play.end) { play.current = play.end; play.playing = false; }
        draw(st);
        if (play.playing) play.frame = requestAnimationFrame(step);
    };
    play.frame = requestAnimationFrame(step);
    draw(st);
}

function drawTimeline(ctx, st, top, w) {
    const play = st.play, spec = st.spec;
    const cy = top + TIMELINE_HEIGHT / 2;
    const label = formatTicks(play.current);
    ctx.font = `11px ${FONT}`;
    const labelW = ctx.measureText("0000-00-00 00:00").width + 12;
    const x0 = 40, x1 = Math.max(x0 + 20, w - labelW - 8);
    const color = colorAt(spec, 0);

    const button = new Path2D();
    button.arc(20, cy, 11, 0, Math.PI * 2);
    ctx.fillStyle = color;
    ctx.fill(button);
    ctx.fillStyle = "#fff";
    if (play.playing) {
        ctx.fillRect(15, cy - 5, 3.5, 10);
        ctx.fillRect(21.5, cy - 5, 3.5, 10);
    } else {
        ctx.beginPath();
        ctx.moveTo(17, cy - 6); ctx.lineTo(26, cy); ctx.lineTo(17, cy + 6); ctx.closePath();
        ctx.fill();
    }
    st.hits.push({ action: "play", path: button });

    const f = play.end > play.start ? (play.current - play.start) / (play.end - play.start) : 1;
    ctx.fillStyle = "#e5e7eb";
    ctx.fillRect(x0, cy - 3, x1 - x0, 6);
    ctx.fillStyle = color;
    ctx.fillRect(x0, cy - 3, (x1 - x0) * f, 6);
    ctx.beginPath();
    ctx.arc(x0 + (x1 - x0) * f, cy, 7, 0, Math.PI * 2);
    ctx.fill();
    const track = new Path2D();
    track.rect(x0 - 4, cy - 10, x1 - x0 + 8, 20);
    st.hits.push({ action: "seek", path: track, x0, x1 });

    ctx.fillStyle = spec.axisLabelColor || "#374151";
    ctx.textAlign = "left";
    ctx.textBaseline = "middle";
    ctx.fillText(label, x1 + 10, cy);
}

function formatTicks(ticks) {
    const d = new Date((ticks - UNIX_EPOCH_TICKS) / 10000);
    return isNaN(d) ? "" : d.toISOString().slice(0, 16).replace("T", " ");
}

// ---- pointer: hover, click, tooltip ----

function hitAt(st, x, y) {
    const ctx = st.canvas.getContext("2d");
    const dpr = window.devicePixelRatio || 1;
    ctx.setTransform(dpr, 0, 0, dpr, 0, 0);
    const c = st.clip; // a zoomed data area hides the items outside it
    for (let i = st.hits.length - 1; i >= 0; i--) {
        if (c && !st.hits[i].action && (x < c.left || x > c.right || y < c.top || y > c.bottom)) continue;
        if (ctx.isPointInPath(st.hits[i].path, x * dpr, y * dpr)) return st.hits[i];
    }
    return null;
}

const elementOf = (st, id) => st.spec.elements.find(e => e.id === id);

function notify(st, method, ...args) {
    st.dotNetRef?.invokeMethodAsync(method, ...args).catch(() => { });
}

function onDown(st, e) {
    st.drag = { x: e.clientX, y: e.clientY, moved: false };
    if (st.spec.enableDragRotate && st.spec.renderMode === "D3") e.preventDefault();
}

function onMove(st, e) {
    const drag = st.drag;
    if (drag && e.buttons === 1 && st.spec.enableDragRotate && st.spec.renderMode === "D3") {
        const dx = e.clientX - drag.x, dy = e.clientY - drag.y;
        if (drag.moved || Math.abs(dx) + Math.abs(dy) > 3) {
            drag.moved = true;
            st.turn.y += dx / 2;
            st.turn.x += dy / 2;
            drag.x = e.clientX;
            drag.y = e.clientY;
            endHover(st);
            draw(st);
            return;
        }
    }
    const hit = hitAt(st, e.offsetX, e.offsetY);
    st.canvas.style.cursor = hit ? "pointer" : "";
    if (!hit || hit.action) { endHover(st); return; }
    if (st.hoverId !== hit.id) {
        st.hoverId = hit.id;
        const el = elementOf(st, hit.id);
        if (el) notify(st, "NotifyElementHover", el.id, el.seriesName, el.label, el.value);
    }
    if (st.spec.tooltipMode === "Hover") showTooltip(st, hit.id, e.clientX, e.clientY);
}

function endHover(st) {
    if (st.hoverId === null) return;
    st.hoverId = null;
    notify(st, "NotifyHoverEnd");
    if (st.spec.tooltipMode === "Hover") hideTooltip(st);
}

function onClick(st, e) {
    if (st.drag?.moved) { st.drag = null; return; }
    const hit = hitAt(st, e.offsetX, e.offsetY);
    if (hit?.action === "play") { togglePlay(st); return; }
    if (hit?.action === "seek") {
        const play = st.play;
        play.playing = false;
        cancelAnimationFrame(play.frame);
        const f = Math.min(1, Math.max(0, (e.offsetX - hit.x0) / (hit.x1 - hit.x0)));
        play.current = play.start + f * (play.end - play.start);
        draw(st);
        return;
    }
    if (hit) {
        const el = elementOf(st, hit.id);
        if (el) notify(st, "NotifyElementClick", el.id, el.seriesName, el.label, el.value);
        if (st.spec.tooltipMode === "Click") showTooltip(st, hit.id, e.clientX, e.clientY);
        return;
    }
    if (st.spec.tooltipMode === "Click") hideTooltip(st);
    if (st.spec.allowCopyOnBackgroundClick && st.spec.elements.length) {
        const text = st.spec.elements.map(el => `${el.label}\t${el.value}`).join("\n");
        navigator.clipboard?.writeText(text).catch(() => { });
    }
}

// The wheel zooms the data area around the pointer; zooming out to the whole domain ends the zoom.
function onWheel(st, e) {
    const p = st.plot;
    if (!st.spec.enableZoom || !p || e.offsetX < p.left || e.offsetX > p.right || e.offsetY < p.top || e.offsetY > p.bottom) return;
    e.preventDefault();
    const f = e.deltaY < 0 ? 0.8 : 1.25;
    const around = (d, v) => [v + (d[0] - v) * f, v + (d[1] - v) * f];
    const x = around(p.xd, p.ix(e.offsetX)), y = around(p.yd, p.iy(e.offsetY));
    st.zoom = x[1] - x[0] >= p.full.x[1] - p.full.x[0] ? null : { x, y };
    draw(st);
}

function showTooltip(st, id, clientX, clientY) {
    const html = st.spec.tooltips?.[id];
    if (!html) { hideTooltip(st); return; }
    if (!st.tooltip) {
        st.tooltip = document.createElement("div");
        st.tooltip.className = "evnobex-chart-tooltip";
        document.body.appendChild(st.tooltip);
    }
    const tip = st.tooltip;
    if (tip.dataset.id !== String(id)) {
        tip.innerHTML = html;
        tip.dataset.id = String(id);
    }
    tip.style.display = "block";
    const left = Math.min(clientX + 14, window.innerWidth - tip.offsetWidth - 4);
    const top = clientY + 14 + tip.offsetHeight > window.innerHeight ? clientY - tip.offsetHeight - 10 : clientY + 14;
    tip.style.left = `${Math.max(4, left)}px`;
    tip.style.top = `${Math.max(4, top)}px`;
}

function hideTooltip(st) {
    if (!st.tooltip) return;
    st.tooltip.style.display = "none";
    st.tooltip.dataset.id = "";
}

// ---- shared cartesian pieces ----

const ticksOf = scale => scale ? scale.ticks.map((v, i) => ({ v, label: scale.tickLabels[i] ?? String(v) })) : [];
const linear = (d0, d1, r0, r1) => v => d1 === d0 ? (r0 + r1) / 2 : r0 + (v - d0) / (d1 - d0) * (r1 - r0);
const clamp = (v, a, b) => Math.min(Math.max(v, a), b);

function setGuideStyle(ctx, st) {
    const style = st.spec.guideLineStyle;
    ctx.setLineDash(style === "Dashed" || style === "Ants" ? [4, 4] : []);
    ctx.lineDashOffset = style === "Ants" ? -st.ants : 0;
}

function setAnts(st) {
    clearInterval(st.antsTimer);
    st.antsTimer = 0;
    if (st.spec.guideLineStyle === "Ants")
        st.antsTimer = setInterval(() => { st.ants = (st.ants + 1) % 8; draw(st); }, 120);
}

// Lays out the plot area inside the box, draws guide lines, axis lines, tick labels and axis titles, and returns
// the area with its x / y mapping functions. xTicks / yTicks are [{ v, label }] in data units; inset keeps the
// domain that many pixels inside the axes (room for large bubbles).
function cartesian(ctx, st, box, xDomain, yDomain, xTicks, yTicks, xGuides, inset = 0) {
    const spec = st.spec, zoom = spec.enableZoom && st.zoom, full = { x: xDomain, y: yDomain };
    if (zoom) {
        // Category axes keep the categories in view; value and date axes get ticks for the zoomed range.
        xTicks = ["bar", "boxWhisker", "line"].includes(spec.chartType) ? xTicks.filter(t => t.v >= zoom.x[0] && t.v <= zoom.x[1])
            : niceTicks(zoom.x, spec.chartType === "dateAxis");
        if (yTicks.length) yTicks = niceTicks(zoom.y, false);
        xDomain = zoom.x;
        yDomain = zoom.y;
    }
    const tickFont = `${spec.tickLabelFontSize}px ${FONT}`;
    const axisFont = `${spec.axisLabelFontSize}px ${FONT}`;
    const labelColor = spec.axisLabelColor || "#374151";
    ctx.font = tickFont;
    let left = box.left + 10, right = box.right - 16, top = box.top + 8, bottom = box.bottom - 8;
    if (spec.showYAxisLabel && spec.yAxisLabel) left += spec.axisLabelFontSize + 8;
    if (spec.showYAxisTicks && yTicks.length) left += Math.max(...yTicks.map(t => ctx.measureText(t.label).width)) + 8;
    if (spec.showXAxisLabel && spec.xAxisLabel) bottom -= spec.axisLabelFontSize + 8;
    if (spec.showXAxisTicks && xTicks.length) bottom -= spec.tickLabelFontSize + 8;
    const p = { left, right, top, bottom };
    p.x = linear(xDomain[0], xDomain[1], left + inset, right - inset);
    p.y = linear(yDomain[0], yDomain[1], bottom - inset, top + inset);

    if (spec.guideLineStyle !== "None") {
        ctx.save();
        ctx.strokeStyle = "#e5e7eb";
        ctx.lineWidth = 1;
        setGuideStyle(ctx, st);
        ctx.beginPath();
        for (const t of yTicks) { const y = Math.round(p.y(t.v)) + 0.5; ctx.moveTo(left, y); ctx.lineTo(right, y); }
        if (xGuides) for (const t of xTicks) { const x = Math.round(p.x(t.v)) + 0.5; ctx.moveTo(x, top); ctx.lineTo(x, bottom); }
        ctx.stroke();
        ctx.restore();
    }
    if (spec.showAxes) {
        ctx.strokeStyle = spec.axisLineColor || "#9ca3af";
        ctx.lineWidth = spec.axisLineThickness;
        ctx.beginPath();
        ctx.moveTo(left, top); ctx.lineTo(left, bottom); ctx.lineTo(right, bottom);
        ctx.stroke();
    }
    ctx.fillStyle = labelColor;
    ctx.font = tickFont;
    if (spec.showYAxisTicks) {
        ctx.textAlign = "right";
        ctx.textBaseline = "middle";
        for (const t of yTicks) ctx.fillText(t.label, left - 6, p.y(t.v));
    }
    if (spec.showXAxisTicks && xTicks.length) {
        ctx.textAlign = "center";
        ctx.textBaseline = "top";
        // Labels that would overlap are thinned to every n-th one.
        const widest = Math.max(...xTicks.map(t => ctx.measureText(t.label).width)) + 8;
        const spacing = xTicks.length > 1 ? Math.abs(p.x(xTicks[1].v) - p.x(xTicks[0].v)) : Infinity;
        const every = Math.max(1, Math.ceil(widest / spacing));
        xTicks.forEach((t, i) => { if (i % every === 0) ctx.fillText(t.label, p.x(t.v), bottom + 6); });
    }
    ctx.font = axisFont;
    if (spec.showXAxisLabel && spec.xAxisLabel) {
        ctx.textAlign = "center";
        ctx.textBaseline = "bottom";
        ctx.fillText(spec.xAxisLabel, (left + right) / 2, box.bottom - 4);
    }
    if (spec.showYAxisLabel && spec.yAxisLabel) {
        ctx.save();
        ctx.translate(box.left + 6, (top + bottom) / 2);
        ctx.rotate(-Math.PI / 2);
        ctx.textAlign = "center";
        ctx.textBaseline = "top";
        ctx.fillText(spec.yAxisLabel, 0, 0);
        ctx.restore();
    }
    Object.assign(p, { full, xd: xDomain, yd: yDomain, ix: linear(left + inset, right - inset, ...xDomain), iy: linear(bottom - inset, top + inset, ...yDomain) });
    st.plot = p;
    if (zoom) {
        ctx.beginPath();
        ctx.rect(left, top, right - left, bottom - top);
        ctx.clip();
        st.clip = p;
    }
    return p;
}

// About five ticks at 1-2-5 steps inside the domain; date axes (.NET ticks) step by hours, days or weeks.
function niceTicks([a, b], date) {
    const raw = (b - a) / 5, day = 864e9, pow = 10 ** Math.floor(Math.log10(raw));
    const step = date ? [day / 24, day / 4, day, 2 * day, 7 * day, 14 * day, 28 * day].find(s => s >= raw) ?? 91 * day
        : [1, 2, 5, 10].find(m => m * pow >= raw) * pow;
    const ticks = [];
    for (let v = Math.ceil(a / step) * step; v <= b && ticks.length < 20; v += step)
        ticks.push({ v, label: date ? formatTicks(v).slice(step < day ? 5 : 0, step < day ? 16 : 10) : String(Number(v.toPrecision(12))) });
    return ticks;
}

const domainOf = (scale, fallback) => scale ? [scale.domainMin, scale.domainMax] : fallback;

function categoryTicks(labels) {
    return (labels || []).map((label, i) => ({ v: i + 0.5, label: label ?? "" }));
}

function addHit(st, id, path) {
    st.hits.push({ id, path });
}

function fillRect(ctx, st, id, x, y, w, h, color) {
    const path = new Path2D();
    path.rect(x, y, w, h);
    ctx.fillStyle = color;
    ctx.fill(path);
    if (st.spec.showItemBorder) { ctx.strokeStyle = st.spec.itemBorderColor; ctx.lineWidth = 1; ctx.stroke(path); }
    addHit(st, id, path);
}

function dataLabel(ctx, spec, text, x, y, baseline = "bottom", color) {
    ctx.font = `${spec.dataLabelFontSize}px ${FONT}`;
    ctx.fillStyle = color || spec.dataLabelColor || "#111827";
    ctx.textAlign = "center";
    ctx.textBaseline = baseline;
    ctx.fillText(text, x, y);
}

function marker(ctx, st, id, x, y, r, color, alpha = 1) {
    const path = new Path2D();
    path.arc(x, y, Math.max(r, 0.5), 0, Math.PI * 2);
    ctx.globalAlpha = alpha;
    ctx.fillStyle = st.spec.renderMode === "D3" ? sphereFill(ctx, st, color, x, y, r) : color;
    ctx.fill(path);
    ctx.globalAlpha = 1;
    if (st.spec.showItemBorder) { ctx.strokeStyle = st.spec.itemBorderColor; ctx.lineWidth = 1; ctx.stroke(path); }
    const hit = new Path2D();
    hit.arc(x, y, Math.max(r, 6), 0, Math.PI * 2);
    addHit(st, id, hit);
}

// Catmull-Rom through the points as Bézier segments when smooth, else straight segments.
function tracePath(ctx, pts, smooth, closed) {
    if (!pts.length) return;
    ctx.moveTo(pts[0][0], pts[0][1]);
    const n = pts.length;
    const at = i => closed ? pts[(i + n) % n] : pts[clamp(i, 0, n - 1)];
    const last = closed ? n : n - 1;
    for (let i = 0; i < last; i++) {
        const p1 = at(i), p2 = at(i + 1);
        if (!smooth) { ctx.lineTo(p2[0], p2[1]); continue; }
        const p0 = at(i - 1), p3 = at(i + 2);
        ctx.bezierCurveTo(p1[0] + (p2[0] - p0[0]) / 6, p1[1] + (p2[1] - p0[1]) / 6,
            p2[0] - (p3[0] - p1[0]) / 6, p2[1] - (p3[1] - p1[1]) / 6, p2[0], p2[1]);
    }
    if (closed) ctx.closePath();
}

function drawLineSeries(ctx, st, p, points, o) {
    const color = colorAt(st.spec, 0);
    const pts = points.map(q => [p.x(q.x), p.y(q.y)]);
    if (o.fill && pts.length > 1) {
        const base = p.y(clamp(0, ...[p.yDomain[0], p.yDomain[1]].sort((a, b) => a - b)));
        ctx.beginPath();
        tracePath(ctx, pts, o.smooth, false);
        ctx.lineTo(pts[pts.length - 1][0], base);
        ctx.lineTo(pts[0][0], base);
        ctx.closePath();
        ctx.globalAlpha = 0.18;
        ctx.fillStyle = color;
        ctx.fill();
        ctx.globalAlpha = 1;
    }
    ctx.beginPath();
    tracePath(ctx, pts, o.smooth, false);
    ctx.strokeStyle = color;
    ctx.lineWidth = o.thickness;
    ctx.lineJoin = "round";
    ctx.stroke();
    depthOrder(st, points.length, k => pts[k]).forEach(k => {
        const q = points[k], [x, y] = pts[k];
        if (o.markers) marker(ctx, st, q.id, x, y, o.markerRadius, color);
        else addHit(st, q.id, circlePath(x, y, 6));
        if (st.spec.showDataLabels) dataLabel(ctx, st.spec, formatNet(q.y, st.spec.dataLabelFormat), x, y - o.markerRadius - 3);
    });
}

function circlePath(x, y, r) {
    const path = new Path2D();
    path.arc(x, y, r, 0, Math.PI * 2);
    return path;
}

// ---- D3: solids seen from the item rotation, each face shaded from the light ----

// Maps a point of an item's own frame (x right, y up, z toward the viewer) into the view: turned by Item3DRotationZ,
// then Item3DRotationY, then Item3DRotationX, plus what a drag added.
function rotator(st) {
    const s = st.spec, r = Math.PI / 180;
    const ax = (s.item3DRotationX + st.turn.x) * r, ay = (s.item3DRotationY + st.turn.y) * r, az = s.item3DRotationZ * r;
    return ([x, y, z]) => {
        [x, y] = [x * Math.cos(az) - y * Math.sin(az), x * Math.sin(az) + y * Math.cos(az)];
        [x, z] = [x * Math.cos(ay) + z * Math.sin(ay), z * Math.cos(ay) - x * Math.sin(ay)];
        [y, z] = [y * Math.cos(ax) - z * Math.sin(ax), y * Math.sin(ax) + z * Math.cos(ax)];
        return [x, y, z];
    };
}

// Indices 0..n-1; in D3 from far to near by where the rotation puts each item's screen point xy(i).
function depthOrder(st, n, xy) {
    const order = Array.from({ length: n }, (_, i) => i);
    if (st.spec.renderMode !== "D3") return order;
    const rot = rotator(st), z = order.map(i => { const [x, y] = xy(i); return rot([x, -y, 0])[2]; });
    return order.sort((a, b) => z[a] - z[b]);
}

// The colour of a face with view normal n: without lighting the flat colour; with it, darker the more the face turns
// from the light (diffuse weight, dimmed by distance), and whiter where it mirrors the light (narrower as spread grows).
function shade(ctx, st, color, n) {
    const s = st.spec;
    if (!s.enableLighting) return color;
    const unit = v => { const l = Math.hypot(...v) || 1; return v.map(c => c / l); };
    const dot = (a, b) => a[0] * b[0] + a[1] * b[1] + a[2] * b[2];
    const L = unit([s.lightDirectionX, s.lightDirectionY, s.lightDirectionZ]), H = unit([L[0], L[1], L[2] + 1]), N = unit(n);
    const reach = 1 / Math.max(0.1, s.lightDistance);
    const diffuse = 0.55 + 0.45 * s.lightDiffuse * Math.max(0, dot(N, L)) * reach;
    const gloss = 0.6 * Math.max(0, dot(N, H)) ** Math.max(1, s.lightSpread) * reach;
    ctx.fillStyle = color;
    const hex = ctx.fillStyle;
    if (hex[0] !== "#") return color;
    const rgb = [1, 3, 5].map(k => Math.round(clamp(parseInt(hex.slice(k, k + 2), 16) * diffuse * (1 - gloss) + 255 * gloss, 0, 255)));
    return `rgb(${rgb.join(",")})`;
}

function polygon(ctx, st, id, pts, color, n, seam) {
    const path = new Path2D();
    pts.forEach(([x, y], k) => path[k ? "lineTo" : "moveTo"](x, y));
    path.closePath();
    ctx.fillStyle = shade(ctx, st, color, n);
    ctx.fill(path);
    // Wall strips are outlined in their own colour so no seams show between them.
    ctx.strokeStyle = seam ? ctx.fillStyle : st.spec.showItemBorder ? st.spec.itemBorderColor : "rgba(255,255,255,0.6)";
    ctx.lineWidth = seam ? 0.5 : 1;
    ctx.stroke(path);
    addHit(st, id, path);
}

// A bar as a box: the front face is the bar, the depth runs back along the rotated view axis, and the side and the
// top (or bottom) that face the viewer are drawn.
function box3d(ctx, st, id, x, y, w, h, color) {
    const rot = rotator(st), d = rot([0, 0, -w * 0.75]), ox = d[0], oy = -d[1];
    const sides = [[ox > 0 ? [[x + w, y], [x + w, y + h]] : [[x, y], [x, y + h]], [Math.sign(ox), 0, 0]],
        [oy < 0 ? [[x, y], [x + w, y]] : [[x, y + h], [x + w, y + h]], [0, oy < 0 ? 1 : -1, 0]]];
    for (const [[a, b], n] of sides)
        polygon(ctx, st, id, [a, b, [b[0] + ox, b[1] + oy], [a[0] + ox, a[1] + oy]], color, rot(n));
    polygon(ctx, st, id, [[x, y], [x + w, y], [x + w, y + h], [x, y + h]], color, rot([0, 0, 1]));
}

// Pie and donut as an extruded disc or ring lying in its x-z plane: the wall strips facing the viewer (inner ones,
// seen through the hole, first), then the cap facing the viewer. Each face is a hit region of its slice.
function pie3d(ctx, st, values, total, cx, cy, R, r0) {
    const spec = st.spec, rot = rotator(st), T = R * 0.2;
    const at = (r, a, y) => { const [x, yy] = rot([r * Math.cos(a), y, r * Math.sin(a)]); return [cx + x, cy - yy]; };
    const up = rot([0, 1, 0])[2] >= 0 ? 1 : -1;
    const slices = [];
    let a = -Math.PI / 2;
    values.forEach((v, i) => {
        const a1 = a + v / total * Math.PI * 2;
        if (a1 > a) slices.push({ i, a0: a, a1, n: Math.max(2, Math.ceil((a1 - a) / 0.08)) });
        a = a1;
    });
    const angle = (s, k) => s.a0 + (s.a1 - s.a0) * k / s.n;
    for (const [r, out] of [[r0, -1], [R, 1]]) {
        if (r <= 0) continue;
        for (const s of slices)
            for (let k = 0; k < s.n; k++) {
                const b0 = angle(s, k), b1 = angle(s, k + 1), m = (b0 + b1) / 2;
                const n = rot([out * Math.cos(m), 0, out * Math.sin(m)]);
                if (n[2] > 0) polygon(ctx, st, s.i, [at(r, b0, T / 2), at(r, b1, T / 2), at(r, b1, -T / 2), at(r, b0, -T / 2)], colorAt(spec, s.i), n, true);
            }
    }
    const y = up * T / 2;
    for (const s of slices) {
        const outer = Array.from({ length: s.n + 1 }, (_, k) => at(R, angle(s, k), y));
        const inner = r0 > 0 ? Array.from({ length: s.n + 1 }, (_, k) => at(r0, angle(s, s.n - k), y)) : [at(0, 0, y)];
        polygon(ctx, st, s.i, [...outer, ...inner], colorAt(spec, s.i), rot([0, up, 0]));
        if (spec.showDataLabels && s.a1 - s.a0 > 0.2) {
            const [lx, ly] = at(r0 > 0 ? (r0 + R) / 2 : R * 0.65, (s.a0 + s.a1) / 2, y);
            dataLabel(ctx, spec, formatNet(values[s.i], spec.dataLabelFormat), lx, ly, "middle", spec.dataLabelColor || "#ffffff");
        }
    }
}

// A point as a sphere: lit from the light's side when lighting is on, else a disc of its flat colour.
function sphereFill(ctx, st, color, x, y, r) {
    const s = st.spec;
    if (!s.enableLighting) return color;
    const l = Math.hypot(s.lightDirectionX, s.lightDirectionY, s.lightDirectionZ) || 1;
    const lx = s.lightDirectionX / l, ly = s.lightDirectionY / l;
    const g = ctx.createRadialGradient(x + lx * r * 0.5, y - ly * r * 0.5, 0, x, y, Math.max(r, 0.5));
    g.addColorStop(0, shade(ctx, st, color, [lx, ly, s.lightDirectionZ / l + 1]));
    g.addColorStop(0.4, shade(ctx, st, color, [lx, ly, s.lightDirectionZ / l]));
    g.addColorStop(1, shade(ctx, st, color, [-lx, -ly, 0]));
    return g;
}

// ---- chart types ----

const DRAWERS = {
    bar(ctx, st, box, d) {
        const spec = st.spec, labels = d.labels || [];
        const xDomain = domainOf(spec.xScale, [0, Math.max(1, labels.length)]);
        const yDomain = domainOf(spec.yScale, [0, 1]);
        const p = cartesian(ctx, st, box, xDomain, yDomain, categoryTicks(labels), ticksOf(spec.yScale), false);
        const base = p.y(clamp(0, yDomain[0], yDomain[1]));
        const color = colorAt(spec, 0);
        depthOrder(st, labels.length, i => [p.x(i), 0]).forEach(i => {
            if (!visible(st, i)) return;
            const band = p.x(i + 1) - p.x(i);
            const from = d.rangeBar ? p.y(d.lows[i]) : base;
            const to = d.rangeBar ? p.y(d.highs[i]) : p.y(d.values[i]);
            (spec.renderMode === "D3" ? box3d : fillRect)(ctx, st, i, p.x(i) + band * 0.15, Math.min(from, to), band * 0.7, Math.max(1, Math.abs(to - from)), color);
            if (spec.showDataLabels) {
                const text = d.rangeBar
                    ? `${formatNet(d.lows[i], spec.dataLabelFormat)}–${formatNet(d.highs[i], spec.dataLabelFormat)}`
                    : formatNet(d.values[i], spec.dataLabelFormat);
                const up = d.rangeBar || d.values[i] >= 0;
                dataLabel(ctx, spec, text, p.x(i + 0.5), up ? Math.min(from, to) - 3 : Math.max(from, to) + 3, up ? "bottom" : "top");
            }
        });
    },

    boxWhisker(ctx, st, box, d) {
        const spec = st.spec, labels = d.Labels || [];
        const p = cartesian(ctx, st, box, domainOf(spec.xScale, [0, 1]), domainOf(spec.yScale, [0, 1]),
            categoryTicks(labels), ticksOf(spec.yScale), false);
        labels.forEach((label, i) => {
            const color = colorAt(spec, i);
            const band = p.x(i + 1) - p.x(i), bw = band * d.BoxWidthFraction, cx = p.x(i + 0.5);
            const yMin = p.y(d.Mins[i]), yMax = p.y(d.Maxes[i]), yQ1 = p.y(d.Q1s[i]), yQ3 = p.y(d.Q3s[i]), yMed = p.y(d.Medians[i]);
            ctx.strokeStyle = color;
            ctx.lineWidth = 1.5;
            ctx.beginPath();
            ctx.moveTo(cx, yMax); ctx.lineTo(cx, yQ3);
            ctx.moveTo(cx, yQ1); ctx.lineTo(cx, yMin);
            ctx.moveTo(cx - bw / 4, yMax); ctx.lineTo(cx + bw / 4, yMax);
            ctx.moveTo(cx - bw / 4, yMin); ctx.lineTo(cx + bw / 4, yMin);
            ctx.stroke();
            const body = new Path2D();
            body.rect(cx - bw / 2, Math.min(yQ1, yQ3), bw, Math.max(1, Math.abs(yQ1 - yQ3)));
            ctx.globalAlpha = 0.3;
            ctx.fillStyle = color;
            ctx.fill(body);
            ctx.globalAlpha = 1;
            ctx.strokeStyle = spec.showItemBorder ? spec.itemBorderColor : color;
            ctx.stroke(body);
            ctx.strokeStyle = color;
            ctx.lineWidth = 3;
            ctx.beginPath();
            ctx.moveTo(cx - bw / 2, yMed); ctx.lineTo(cx + bw / 2, yMed);
            ctx.stroke();
            if (d.ShowOutliers)
                for (const o of d.Outliers[i] || []) {
                    ctx.beginPath();
                    ctx.arc(cx, p.y(o), Math.max(2, d.OutlierSize / 2), 0, Math.PI * 2);
                    ctx.lineWidth = 1.5;
                    ctx.stroke();
                }
            const hit = new Path2D();
            hit.rect(cx - bw / 2, Math.min(yMax, yMin), bw, Math.abs(yMin - yMax) + 1);
            addHit(st, i, hit);
            if (spec.showDataLabels) dataLabel(ctx, spec, formatNet(d.Medians[i], spec.dataLabelFormat), cx + bw / 2 + 3, yMed, "middle");
        });
    },

    bubble(ctx, st, box, d) {
        const spec = st.spec;
        const p = cartesian(ctx, st, box, domainOf(spec.xScale, [0, 1]), domainOf(spec.yScale, [0, 1]),
            ticksOf(spec.xScale), ticksOf(spec.yScale), true, d.maxRadius / 2);
        depthOrder(st, (d.xs || []).length, i => [p.x(d.xs[i]), p.y(d.ys[i])]).forEach(i => {
            if (!visible(st, i)) return;
            const x = d.xs[i], r = d.minRadius + (d.maxRadius - d.minRadius) * Math.sqrt(Math.max(0, d.sizes[i]) / d.maxSize);
            const cx = p.x(x), cy = p.y(d.ys[i]);
            marker(ctx, st, i, cx, cy, r, colorAt(spec, d.colorByIndex ? i : 0), d.bubbleOpacity);
            if (spec.showDataLabels) dataLabel(ctx, spec, d.labels[i] || formatNet(d.sizes[i], spec.dataLabelFormat), cx, cy, "middle");
        });
    },

    bullet(ctx, st, box, d) {
        const spec = st.spec, metrics = d.metrics || [];
        ctx.font = `${spec.tickLabelFontSize + 1}px ${FONT}`;
        const labelW = d.showMetricLabels && metrics.length ? Math.max(...metrics.map(m => ctx.measureText(m.label).width)) + 12 : 0;
        const p = cartesian(ctx, st, { ...box, left: box.left + labelW }, domainOf(spec.xScale, [0, 1]), [0, 1],
            ticksOf(spec.xScale), [], true);
        const rowH = (p.bottom - p.top) / Math.max(1, metrics.length);
        const x0 = p.x(0);
        metrics.forEach((m, i) => {
            const cy = p.top + rowH * (i + 0.5), h = rowH * 0.7;
            if (d.showBands) {
                const bands = [...m.bands].sort((a, b) => b.upper - a.upper);
                bands.forEach((b, k) => {
                    ctx.fillStyle = `hsl(220, 10%, ${92 - 22 * (bands.length - 1 - k) / Math.max(1, bands.length - 1)}%)`;
                    ctx.fillRect(x0, cy - h / 2, p.x(b.upper) - x0, h);
                });
            }
            const barH = h * d.barHeightFraction;
            fillRect(ctx, st, m.id, x0, cy - barH / 2, Math.max(1, p.x(m.actual) - x0), barH, colorAt(spec, 0));
            ctx.fillStyle = "#111827";
            ctx.fillRect(p.x(m.target) - 1.5, cy - h * 0.4, 3, h * 0.8);
            const row = new Path2D();
            row.rect(x0, cy - h / 2, p.right - x0, h);
            st.hits.splice(st.hits.length - 1, 0, { id: m.id, path: row });
            if (d.showMetricLabels) {
                ctx.font = `${spec.tickLabelFontSize + 1}px ${FONT}`;
                ctx.fillStyle = spec.axisLabelColor || "#374151";
                ctx.textAlign = "right";
                ctx.textBaseline = "middle";
                ctx.fillText(m.label, p.left - 8, cy);
                dataLabel(ctx, spec, formatNet(m.actual, spec.dataLabelFormat), Math.min(p.x(m.actual) + 18, p.right - 12), cy, "middle");
            }
        });
    },

    dateAxis(ctx, st, box, d) {
        const spec = st.spec;
        const p = cartesian(ctx, st, box, domainOf(spec.xScale, [0, 1]), domainOf(spec.yScale, [0, 1]),
            ticksOf(spec.xScale), ticksOf(spec.yScale), true);
        p.yDomain = domainOf(spec.yScale, [0, 1]);
        const points = (d.Xs || []).map((x, i) => ({ id: i, x, y: d.Ys[i] })).filter(q => visible(st, q.id)).sort((a, b) => a.x - b.x);
        drawLineSeries(ctx, st, p, points, { fill: d.FillArea, smooth: d.Smoothing, thickness: d.LineThickness, markers: d.ShowMarkers, markerRadius: d.MarkerSize });
    },

    funnel(ctx, st, box, d) {
        const spec = st.spec, labels = d.Labels || [];
        if (!labels.length) return;
        const horizontal = d.Orientation === "Horizontal", curved = d.Style === "Curved";
        const area = { left: box.left + 12, right: box.right - 12, top: box.top + 8, bottom: box.bottom - 8 };
        const along = horizontal ? area.right - area.left : area.bottom - area.top;
        const across = horizontal ? area.bottom - area.top : area.right - area.left;
        const center = horizontal ? (area.top + area.bottom) / 2 : (area.left + area.right) / 2;
        const start = horizontal ? area.left : area.top;
        const levelLen = along / labels.length;
        // (u, a): u runs along the flow, a across it from the centre line.
        const pt = (u, a) => horizontal ? [u, center + a] : [center + a, u];
        labels.forEach((label, i) => {
            const wTop = across * d.LevelWidths[i] / d.MaxLevelTotal;
            const wBottom = across * d.LevelWidths[Math.min(i + 1, labels.length - 1)] / d.MaxLevelTotal;
            const u0 = start + i * levelLen, u1 = u0 + levelLen - 3;
            const total = d.LevelWidths[i];
            const parts = d.Grouped ? d.Groups[i] : [total];
            let acc = 0;
            parts.forEach((v, j) => {
                const id = d.Grouped ? i * d.SeriesCount + j : i;
                let f0 = total > 0 ? acc / total : 0;
                acc += v;
                let f1 = total > 0 ? acc / total : 0;
                if (f1 <= f0) return;
                const gap = d.Grouped ? d.SegmentGap * (f1 - f0) / 2 : 0;
                const outerLeft = f0 === 0, outerRight = f1 === 1;
                f0 += gap; f1 -= gap;
                const a = (w, f) => -w / 2 + f * w;
                const path = new Path2D();
                path.moveTo(...pt(u0, a(wTop, f0)));
                path.lineTo(...pt(u0, a(wTop, f1)));
                if (curved && outerRight) path.quadraticCurveTo(...pt(u0 + levelLen * 0.55, a(wBottom, f1)), ...pt(u1, a(wBottom, f1)));
                else path.lineTo(...pt(u1, a(wBottom, f1)));
                path.lineTo(...pt(u1, a(wBottom, f0)));
                if (curved && outerLeft) path.quadraticCurveTo(...pt(u0 + levelLen * 0.55, a(wBottom, f0)), ...pt(u0, a(wTop, f0)));
                path.closePath();
                ctx.fillStyle = colorAt(spec, d.Grouped ? j : i);
                ctx.fill(path);
                if (spec.showItemBorder) { ctx.strokeStyle = spec.itemBorderColor; ctx.lineWidth = 1; ctx.stroke(path); }
                addHit(st, id, path);
            });
            if (d.ShowLabels) {
                const [x, y] = pt((u0 + u1) / 2, 0);
                ctx.font = `600 ${spec.dataLabelFontSize + 1}px ${FONT}`;
                ctx.textAlign = "center";
                ctx.textBaseline = "middle";
                ctx.lineWidth = 3;
                ctx.strokeStyle = "rgba(255,255,255,0.85)";
                const text = `${label}: ${formatNet(d.Grouped ? total : d.Values[i], spec.dataLabelFormat)}`;
                ctx.strokeText(text, x, y);
                ctx.fillStyle = spec.dataLabelColor || "#111827";
                ctx.fillText(text, x, y);
            }
        });
    },

    histogram(ctx, st, box, d) {
        const spec = st.spec;
        const p = cartesian(ctx, st, box, domainOf(spec.xScale, [0, 1]), domainOf(spec.yScale, [0, 1]),
            ticksOf(spec.xScale), ticksOf(spec.yScale), false);
        (d.Counts || []).forEach((c, i) => {
            const x0 = p.x(d.From[i]), x1 = p.x(d.To[i]);
            fillRect(ctx, st, i, x0 + 0.5, p.y(c), Math.max(1, x1 - x0 - 1), p.y(0) - p.y(c), colorAt(spec, 0));
            if (spec.showDataLabels && c > 0) dataLabel(ctx, spec, formatNet(c, spec.dataLabelFormat), (x0 + x1) / 2, p.y(c) - 3);
        });
    },

    line(ctx, st, box, d) {
        const spec = st.spec, labels = d.Labels || [];
        // X is the point index; index ticks show the point's own label.
        const xTicks = ticksOf(spec.xScale).map(t => Number.isInteger(t.v) && t.v < labels.length ? { v: t.v, label: labels[t.v] } : t);
        const p = cartesian(ctx, st, box, domainOf(spec.xScale, [0, 1]), domainOf(spec.yScale, [0, 1]), xTicks, ticksOf(spec.yScale), true);
        p.yDomain = domainOf(spec.yScale, [0, 1]);
        const points = (d.Values || []).map((y, i) => ({ id: i, x: i, y })).filter(q => visible(st, q.id));
        drawLineSeries(ctx, st, p, points, { fill: d.FillArea, smooth: d.Smoothing, thickness: d.LineThickness, markers: d.ShowMarkers, markerRadius: d.MarkerSize / 2 });
    },

    radar(ctx, st, box, d) {
        const spec = st.spec, labels = d.labels || [], n = labels.length;
        if (!n) return;
        ctx.font = `${spec.tickLabelFontSize}px ${FONT}`;
        const labelRoom = spec.showXAxisTicks ? Math.max(...labels.map(l => ctx.measureText(l).width)) + 10 : 10;
        const cx = (box.left + box.right) / 2, cy = (box.top + box.bottom) / 2;
        const R = Math.max(10, Math.min((box.right - box.left) / 2 - labelRoom, (box.bottom - box.top) / 2 - spec.tickLabelFontSize - 10));
        const max = d.maxValue > 0 ? d.maxValue : 1;
        const angle = i => -Math.PI / 2 + i * 2 * Math.PI / n;
        const at = (i, r) => [cx + Math.cos(angle(i)) * r, cy + Math.sin(angle(i)) * r];
        if (spec.guideLineStyle !== "None") {
            ctx.save();
            ctx.strokeStyle = "#d1d5db";
            ctx.lineWidth = 1;
            setGuideStyle(ctx, st);
            for (let k = 1; k <= d.gridRings; k++) {
                ctx.beginPath();
                for (let i = 0; i < n; i++) ctx[i ? "lineTo" : "moveTo"](...at(i, R * k / d.gridRings));
                ctx.closePath();
                ctx.stroke();
            }
            ctx.restore();
        }
        if (spec.showAxes) {
            ctx.strokeStyle = spec.axisLineColor || "#9ca3af";
            ctx.lineWidth = spec.axisLineThickness;
            ctx.beginPath();
            for (let i = 0; i < n; i++) { ctx.moveTo(cx, cy); ctx.lineTo(...at(i, R)); }
            ctx.stroke();
        }
        ctx.fillStyle = spec.axisLabelColor || "#374151";
        if (spec.showXAxisTicks) {
            ctx.font = `${spec.tickLabelFontSize}px ${FONT}`;
            labels.forEach((l, i) => {
                const [x, y] = at(i, R + 8), c = Math.cos(angle(i));
                ctx.textAlign = Math.abs(c) < 0.2 ? "center" : c > 0 ? "left" : "right";
                ctx.textBaseline = Math.sin(angle(i)) < -0.5 ? "bottom" : Math.sin(angle(i)) > 0.5 ? "top" : "middle";
                ctx.fillText(l, x, y);
            });
        }
        if (spec.showYAxisTicks) {
            ctx.textAlign = "left";
            ctx.textBaseline = "middle";
            ticksOf(spec.yScale).forEach(t => { if (t.v > 0) ctx.fillText(t.label, cx + 4, cy - R * t.v / max); });
        }
        const color = colorAt(spec, 0);
        const pts = d.values.map((v, i) => at(i, R * clamp(v, 0, max) / max));
        ctx.beginPath();
        tracePath(ctx, pts, d.smoothing, true);
        if (d.fillArea) { ctx.globalAlpha = 0.25; ctx.fillStyle = color; ctx.fill(); ctx.globalAlpha = 1; }
        ctx.strokeStyle = color;
        ctx.lineWidth = d.lineThickness;
        ctx.stroke();
        pts.forEach(([x, y], i) => {
            if (d.showMarkers) marker(ctx, st, i, x, y, d.markerSize / 2, color);
            else addHit(st, i, circlePath(x, y, 6));
            if (spec.showDataLabels) dataLabel(ctx, spec, formatNet(d.values[i], spec.dataLabelFormat), x, y - d.markerSize / 2 - 3);
        });
    },

    scatter(ctx, st, box, d) {
        const spec = st.spec;
        const p = cartesian(ctx, st, box, domainOf(spec.xScale, [0, 1]), domainOf(spec.yScale, [0, 1]),
            ticksOf(spec.xScale), ticksOf(spec.yScale), true);
        clipTo(ctx, p, () => depthOrder(st, (d.xs || []).length, i => [p.x(d.xs[i]), p.y(d.ys[i])]).forEach(i => {
            if (!visible(st, i)) return;
            const cx = p.x(d.xs[i]), cy = p.y(d.ys[i]);
            marker(ctx, st, i, cx, cy, d.markerSize / 2, colorAt(spec, d.colorByIndex ? i : 0), d.markerOpacity);
            if (spec.showDataLabels) dataLabel(ctx, spec, d.labels[i] || formatNet(d.ys[i], spec.dataLabelFormat), cx, cy - d.markerSize / 2 - 3);
        }));
    },

    treeMap(ctx, st, box, d) {
        const spec = st.spec;
        const items = (d.nodes || []).filter(nd => nd.value > 0).sort((a, b) => b.value - a.value);
        const rects = squarify(items, box.left + 6, box.top + 6, box.right - box.left - 12, box.bottom - box.top - 12);
        const pad = d.cellPadding / 2;
        for (const r of rects) {
            const x = r.x + pad, y = r.y + pad, w = Math.max(0, r.w - 2 * pad), h = Math.max(0, r.h - 2 * pad);
            fillRect(ctx, st, r.item.id, x, y, w, h, colorAt(spec, d.colorByIndex ? r.item.id : 0));
            if (w * h < d.minLabelArea) continue;
            ctx.save();
            ctx.beginPath();
            ctx.rect(x, y, w, h);
            ctx.clip();
            ctx.font = `600 ${spec.dataLabelFontSize + 1}px ${FONT}`;
            ctx.fillStyle = spec.dataLabelColor || "#ffffff";
            ctx.textAlign = "left";
            ctx.textBaseline = "top";
            ctx.fillText(r.item.label, x + 6, y + 6);
            ctx.font = `${spec.dataLabelFontSize}px ${FONT}`;
            ctx.fillText(formatNet(r.item.value, spec.dataLabelFormat), x + 6, y + 9 + spec.dataLabelFontSize);
            ctx.restore();
        }
    },

    trendline(ctx, st, box, d) {
        const spec = st.spec;
        const p = cartesian(ctx, st, box, domainOf(spec.xScale, [0, 1]), domainOf(spec.yScale, [0, 1]),
            ticksOf(spec.xScale), ticksOf(spec.yScale), true);
        const xs = d.xValues || [];
        if (xs.length < 2) return;
        const fit = x => d.slope * x + d.intercept;
        const lineColor = colorAt(spec, 1), pointColor = colorAt(spec, 0);
        clipTo(ctx, p, () => {
            if (d.showConfBand && d.n > 2 && d.sumSqDevX > 0) {
                // 95 % band of the fitted mean: ŷ ± t(n-2) · s · √(1/n + (x - x̄)² / Sxx).
                const t = tQuantile975(d.n - 2), steps = 48, upper = [], lower = [];
                for (let k = 0; k <= steps; k++) {
                    const x = d.xDomainMin + (d.xDomainMax - d.xDomainMin) * k / steps;
                    const half = t * d.stdErr * Math.sqrt(1 / d.n + (x - d.xMean) ** 2 / d.sumSqDevX);
                    upper.push([p.x(x), p.y(fit(x) + half)]);
                    lower.push([p.x(x), p.y(fit(x) - half)]);
                }
                ctx.beginPath();
                [...upper, ...lower.reverse()].forEach(([x, y], k) => ctx[k ? "lineTo" : "moveTo"](x, y));
                ctx.closePath();
                ctx.globalAlpha = 0.15;
                ctx.fillStyle = lineColor;
                ctx.fill();
                ctx.globalAlpha = 1;
            }
            ctx.beginPath();
            ctx.moveTo(p.x(d.xDomainMin), p.y(fit(d.xDomainMin)));
            ctx.lineTo(p.x(d.xDomainMax), p.y(fit(d.xDomainMax)));
            ctx.strokeStyle = lineColor;
            ctx.lineWidth = d.lineThickness;
            ctx.stroke();
            xs.forEach((x, i) => {
                const cx = p.x(x), cy = p.y(d.yValues[i]);
                if (d.showPoints) marker(ctx, st, i, cx, cy, d.markerSize / 2, pointColor);
                else addHit(st, i, circlePath(cx, cy, 6));
                if (spec.showDataLabels) dataLabel(ctx, spec, d.pointLabels[i] || formatNet(d.yValues[i], spec.dataLabelFormat), cx, cy - d.markerSize / 2 - 3);
            });
        });
        if (d.showEquation) {
            const text = `${d.equationText}    R² = ${d.rSquaredText}`;
            ctx.font = `${spec.dataLabelFontSize + 1}px ${FONT}`;
            const w = ctx.measureText(text).width;
            ctx.fillStyle = "rgba(255,255,255,0.85)";
            ctx.fillRect(p.left + 6, p.top + 4, w + 12, spec.dataLabelFontSize + 10);
            ctx.fillStyle = spec.dataLabelColor || "#111827";
            ctx.textAlign = "left";
            ctx.textBaseline = "top";
            ctx.fillText(text, p.left + 12, p.top + 9);
        }
    },

    pie(ctx, st, box, d) {
        const spec = st.spec, values = d.values || [];
        const total = values.reduce((s, v) => s + v, 0);
        if (!(total > 0)) return;
        const cx = (box.left + box.right) / 2, cy = (box.top + box.bottom) / 2;
        const R = Math.max(10, Math.min(box.right - box.left, box.bottom - box.top) / 2 - 10), r0 = R * d.innerRadius;
        if (spec.renderMode === "D3") return pie3d(ctx, st, values, total, cx, cy, R * 0.9, r0 * 0.9);
        let a = -Math.PI / 2;
        values.forEach((v, i) => {
            const a1 = a + v / total * Math.PI * 2;
            if (a1 > a) {
                const path = new Path2D();
                path.arc(cx, cy, R, a, a1);
                if (r0 > 0) path.arc(cx, cy, r0, a1, a, true);
                else path.lineTo(cx, cy);
                path.closePath();
                ctx.fillStyle = colorAt(spec, i);
                ctx.fill(path);
                ctx.strokeStyle = spec.showItemBorder ? spec.itemBorderColor : "#ffffff";
                ctx.lineWidth = 1.5;
                ctx.stroke(path);
                addHit(st, i, path);
                if (spec.showDataLabels && a1 - a > 0.2) {
                    const mid = (a + a1) / 2, rr = r0 > 0 ? (r0 + R) / 2 : R * 0.65;
                    dataLabel(ctx, spec, formatNet(v, spec.dataLabelFormat), cx + Math.cos(mid) * rr, cy + Math.sin(mid) * rr, "middle", spec.dataLabelColor || "#ffffff");
                }
            }
            a = a1;
        });
    },
};

function clipTo(ctx, p, body) {
    ctx.save();
    ctx.beginPath();
    ctx.rect(p.left, p.top, p.right - p.left, p.bottom - p.top);
    ctx.clip();
    body();
    ctx.restore();
}

// Squarified treemap: items (largest first) fill rows along the shorter side while that improves the worst aspect ratio.
function squarify(items, x, y, w, h) {
    const total = items.reduce((s, it) => s + it.value, 0);
    if (!(total > 0) || w <= 0 || h <= 0) return [];
    const scale = w * h / total;
    const rest = items.map(item => ({ item, area: item.value * scale }));
    const out = [];
    let row = [];
    const worst = (r, side) => {
        const s = r.reduce((acc, q) => acc + q.area, 0);
        return Math.max(...r.map(q => Math.max(side * side * q.area / (s * s), s * s / (side * side * q.area))));
    };
    const layRow = r => {
        const s = r.reduce((acc, q) => acc + q.area, 0);
        if (w >= h) {
            const colW = s / h;
            let yy = y;
            for (const q of r) { const qh = q.area / colW; out.push({ item: q.item, x, y: yy, w: colW, h: qh }); yy += qh; }
            x += colW; w -= colW;
        } else {
            const rowH = s / w;
            let xx = x;
            for (const q of r) { const qw = q.area / rowH; out.push({ item: q.item, x: xx, y, w: qw, h: rowH }); xx += qw; }
            y += rowH; h -= rowH;
        }
    };
    while (rest.length) {
        const side = Math.min(w, h);
        if (!row.length || worst([...row, rest[0]], side) <= worst(row, side)) row.push(rest.shift());
        else { layRow(row); row = []; }
    }
    if (row.length) layRow(row);
    return out;
}

// Two-sided 95 % Student t quantile by degrees of freedom (table values; 1.96 beyond 120).
function tQuantile975(df) {
    const table = [12.706, 4.303, 3.182, 2.776, 2.571, 2.447, 2.365, 2.306, 2.262, 2.228,
        2.201, 2.179, 2.160, 2.145, 2.131, 2.120, 2.110, 2.101, 2.093, 2.086];
    if (df <= 20) return table[Math.max(1, df) - 1];
    if (df <= 30) return 2.042 + (30 - df) * 0.0044;
    if (df <= 60) return 2.000 + (60 - df) * 0.0014;
    return df <= 120 ? 1.980 + (120 - df) * 0.00033 : 1.96;
}

// A .NET numeric format string (G, Gn, Nn, Fn, Pn, or a custom "0.00" pattern) applied in invariant culture.
function formatNet(v, format) {
    if (typeof v !== "number" || !isFinite(v)) return String(v);
    const f = (format || "G").trim();
    const m = /^([GgNnFfPpCc])(\d*)$/.exec(f);
    if (!m) {
        const dot = f.indexOf(".");
        const decimals = dot < 0 ? 0 : (f.slice(dot + 1).match(/[0#]/g) || []).length;
        return v.toFixed(decimals);
    }
    const digits = m[2] === "" ? null : Number(m[2]);
    switch (m[1].toUpperCase()) {
        case "N":
        case "C":
            return v.toLocaleString("en-US", { minimumFractionDigits: digits ?? 2, maximumFractionDigits: digits ?? 2 });
        case "F":
            return v.toFixed(digits ?? 2);
        case "P":
            return `${(v * 100).toFixed(digits ?? 2)} %`;
        default:
            return String(Number(v.toPrecision(digits || 15)));
    }
}
