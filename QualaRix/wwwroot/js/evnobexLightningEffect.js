// Browser side of EvnobexLightningEffect: fireLightning(id, n) queues n strikes that are drawn one after another
// with the Canvas 2D API on a canvas laid over the component's content. Each strike flashes, draws a jagged,
// branching bolt from the top edge down into the area and throws sparks where it lands (NotifySparksFired with
// that point in px from the element's top-left corner and the spark count); when every strike has faded,
// NotifyComplete. WebGL is only probed; a request for "webgl" falls back to Canvas 2D and says so.
const instances = new Map();
const FRAME_MS = 1000 / 60;

export function checkWebGLSupport() {
    try {
        const canvas = document.createElement("canvas");
        const gl = canvas.getContext("webgl2") || canvas.getContext("webgl");
        if (!gl) return false;
        gl.getExtension("WEBGL_lose_context")?.loseContext();
        return true;
    } catch {
        return false;
    }
}

export function initLightning(id, options, dotNetRef) {
    destroyLightning(id);
    const host = document.getElementById(id);
    if (!host) return;
    const canvas = document.createElement("canvas");
    canvas.style.cssText = "position:absolute;left:0;top:0;width:100%;height:100%;pointer-events:none;z-index:2";
    host.appendChild(canvas);
    const state = { host, canvas, options: { ...options }, dotNetRef, renderer: "canvas", pending: 0, nextStrike: 0, bolts: [], sparks: [], flash: 0, frame: 0, running: false };
    instances.set(id, state);
    setLightningRenderer(id, options.renderer);
}

export function updateLightningOptions(id, options) {
    const state = instances.get(id);
    if (state) Object.assign(state.options, options);
}

export function fireLightning(id, strikes) {
    const state = instances.get(id);
    if (!state || !(strikes > 0)) return;
    state.pending += strikes;
    if (state.running) return;
    state.running = true;
    state.nextStrike = performance.now();
    let previous = performance.now();
    const tick = now => {
        const step = Math.min((now - previous) / FRAME_MS, 4);
        previous = now;
        // Strikes follow each other every 350 ms at Speed 1.
        if (state.pending > 0 && now >= state.nextStrike) {
            state.pending--;
            strike(state);
            state.nextStrike = now + 350 / speed(state);
        }
        age(state, step);
        draw(state);
        if (state.pending > 0 || state.bolts.length || state.sparks.length || state.flash > 0.01) {
            state.frame = requestAnimationFrame(tick);
        } else {
            state.running = false;
            clear(state);
            state.dotNetRef?.invokeMethodAsync("NotifyComplete").catch(() => { });
        }
    };
    state.frame = requestAnimationFrame(tick);
}

export function getLightningRenderer(id) {
    return instances.get(id)?.renderer ?? null;
}

export function setLightningRenderer(id, mode) {
    const state = instances.get(id);
    if (!state) return null;
    state.renderer = "canvas";
    if (String(mode).toLowerCase() === "webgl") {
        state.dotNetRef?.invokeMethodAsync("NotifyRendererChanged", state.renderer).catch(() => { });
    }
    return state.renderer;
}

export function destroyLightning(id) {
    const state = instances.get(id);
    if (!state) return;
    instances.delete(id);
    cancelAnimationFrame(state.frame);
    state.canvas.remove();
}

function speed(state) {
    return Math.max(0.05, Number(state.options.speed) || 1);
}

function strike(state) {
    const o = state.options;
    const w = state.host.clientWidth, h = state.host.clientHeight;
    const x0 = w * (0.15 + Math.random() * 0.7);
    const x1 = Math.min(w, Math.max(0, x0 + (Math.random() - 0.5) * w * 0.5));
    const y1 = h * (0.55 + Math.random() * 0.4);
    const jag = Math.max(0, Number(o.jaggedness) || 0);
    const main = bolt(x0, 0, x1, y1, jag);
    state.bolts.push({ points: main, width: 2.5, life: 1 });

    // BranchDensity (0..100) is the chance, in per cent, that a bend of the bolt forks off a shorter branch.
    const density = Math.min(100, Math.max(0, Number(o.branchDensity) || 0)) / 100;
    for (let i = 2; i < main.length - 2; i++) {
        if (Math.random() >= density * 0.25) continue;
        const [bx, by] = main[i];
        const length = (h - by) * (0.2 + Math.random() * 0.4);
        const side = Math.random() < 0.5 ? -1 : 1;
        state.bolts.push({ points: bolt(bx, by, bx + side * length * (0.4 + Math.random() * 0.6), by + length, jag), width: 1, life: 0.8 });
    }

    state.flash = Math.min(1, Math.max(0, Number(o.flashIntensity) || 0));
    const count = Math.max(0, Math.round(Number(o.sparkCount) || 0));
    for (let i = 0; i < count; i++) {
        const a = Math.random() * Math.PI * 2, v = 1 + Math.random() * 4;
        state.sparks.push({ x: x1, y: y1, vx: Math.cos(a) * v, vy: Math.sin(a) * v - 2, life: 0.6 + Math.random() * 0.4 });
    }
    state.dotNetRef?.invokeMethodAsync("NotifySparksFired", x1, y1, count).catch(() => { });
}

// Midpoint displacement: each halving pushes the middle point sideways by up to Jaggedness x the segment length.
function bolt(x0, y0, x1, y1, jag) {
    let points = [[x0, y0], [x1, y1]];
    for (let round = 0; round < 6; round++) {
        const next = [points[0]];
        for (let i = 1; i < points.length; i++) {
            const [ax, ay] = points[i - 1], [bx, by] = points[i];
            const len = Math.hypot(bx - ax, by - ay);
            const off = (Math.random() - 0.5) * len * jag;
            next.push([(ax + bx) / 2 + off * (by - ay) / (len || 1), (ay + by) / 2 - off * (bx - ax) / (len || 1)], points[i]);
        }
        points = next;
    }
    return points;
}

function age(state, step) {
    const fade = 0.045 * speed(state) * step;
    state.bolts.forEach(b => { b.life -= fade; });
    state.bolts = state.bolts.filter(b => b.life > 0);
    state.flash = Math.max(0, state.flash - 0.08 * speed(state) * step);
    for (const s of state.sparks) {
        s.x += s.vx * step;
        s.y += s.vy * step;
        s.vy += 0.25 * step;
        s.life -= 0.025 * step;
    }
    state.sparks = state.sparks.filter(s => s.life > 0);
}

function clear(state) {
    const ctx = state.canvas.getContext("2d");
    ctx.setTransform(1, 0, 0, 1, 0, 0);
    ctx.clearRect(0, 0, state.canvas.width, state.canvas.height);
}

function draw(state) {
    const { canvas, host, options: o } = state;
    const dpr = window.devicePixelRatio || 1;
    const w = host.clientWidth, h = host.clientHeight;
    const bw = Math.max(1, Math.round(w * dpr)), bh = Math.max(1, Math.round(h * dpr));
    if (canvas.width !== bw || canvas.height !== bh) {
        canvas.width = bw;
        canvas.height = bh;
    }
    const ctx = canvas.getContext("2d");
    clear(state);
    ctx.setTransform(dpr, 0, 0, dpr, 0, 0);
    const color = o.color || "rgba(180, 200, 255, 1.0)";

    if (state.flash > 0) {
        ctx.globalAlpha = state.flash * 0.45;
        ctx.fillStyle = color;
        ctx.fillRect(0, 0, w, h);
    }

    // GlowSpread is the blur of the glow round every bolt, in px.
    ctx.strokeStyle = color;
    ctx.shadowColor = color;
    ctx.shadowBlur = Math.max(0, Number(o.glowSpread) || 0);
    ctx.lineJoin = "round";
    ctx.lineCap = "round";
    for (const b of state.bolts) {
        ctx.globalAlpha = Math.max(0, b.life);
        ctx.lineWidth = b.width;
        ctx.beginPath();
        b.points.forEach(([x, y], i) => (i ? ctx.lineTo(x, y) : ctx.moveTo(x, y)));
        ctx.stroke();
    }
    ctx.shadowBlur = 0;

    ctx.fillStyle = color;
    for (const s of state.sparks) {
        ctx.globalAlpha = Math.max(0, s.life);
        ctx.fillRect(s.x - 1, s.y - 1, 2, 2);
    }
    ctx.globalAlpha = 1;
}
