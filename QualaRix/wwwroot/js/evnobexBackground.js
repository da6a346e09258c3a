// Browser side of EvnobexBackground: draws one of the background styles (or an image) with the Canvas 2D API on a
// canvas placed behind the content of the component's div or of the element Target names. The style settings
// form the config that getBackgroundConfig / setBackgroundConfig / generateRandomBackground exchange as JSON.
// WebGL is only probed; the drawing is always Canvas 2D, and the renderer calls report "canvas".
const backgrounds = new Map();
const STYLES = ["circles", "boxes", "waves", "stripes", "bubbles", "mesh", "noise", "aurora", "plasma", "hexagons"];
const DEFAULT_COLORS = ["#6366f1", "#ec4899", "#06b6d4", "#f59e0b"];
const CONFIG_KEYS = ["style", "animated", "seed", "speed", "scale", "intensity", "backgroundColor", "colors"];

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

export function initBackground(id, options, dotNetRef) {
    destroyBackground(id);
    const state = { id, dotNetRef, options: {}, config: {}, renderer: "canvas", frame: 0, time: 0, pointer: null, cleanup: [] };
    backgrounds.set(id, state);
    updateBackgroundOptions(id, options);
    setBackgroundRenderer(id, options.renderer);

    let previous = performance.now();
    const tick = now => {
        if (state.config.animated) state.time += (now - previous) / 1000 * state.config.speed;
        previous = now;
        draw(state);
        state.frame = requestAnimationFrame(tick);
    };
    state.frame = requestAnimationFrame(tick);
}

// The component sends all its options on every parameter pass; only those that differ from the previous pass are
// applied, so a config set through setBackgroundConfig or generateRandomBackground stays until a parameter changes.
export function updateBackgroundOptions(id, options) {
    const state = backgrounds.get(id);
    if (!state || !options) return;
    const before = state.options;
    const changed = key => JSON.stringify(options[key] ?? null) !== JSON.stringify(before[key] ?? null) || !(key in before);
    state.options = { ...options };

    const config = {};
    for (const key of CONFIG_KEYS) if (key in options && changed(key)) config[key] = options[key];
    applyConfig(state, config);

    if (changed("target")) mount(state);
    if (changed("imageSrc")) loadImage(state);
    if (changed("followSelector")) followPointer(state);
    if (changed("renderer") && "renderer" in before) setBackgroundRenderer(id, options.renderer);
}

export function setBackgroundConfig(id, json) {
    const state = backgrounds.get(id);
    if (!state) return;
    const config = typeof json === "string" ? JSON.parse(json) : json;
    const known = {};
    for (const key of CONFIG_KEYS) if (config && key in config) known[key] = config[key];
    applyConfig(state, known);
}

export function getBackgroundConfig(id) {
    const state = backgrounds.get(id);
    if (!state) return null;
    const c = state.config;
    return JSON.stringify({
        style: c.style, animated: c.animated, seed: c.seed, speed: c.speed, scale: c.scale,
        intensity: c.intensity, backgroundColor: c.backgroundColor, colors: palette(c)
    });
}

export function generateRandomBackground(id) {
    const state = backgrounds.get(id);
    if (!state) return null;
    const r = Math.random;
    const hue = r() * 360;
    const colors = Array.from({ length: 3 + Math.floor(r() * 3) },
        (_, i) => hslToHex((hue + i * (40 + r() * 60)) % 360, 60 + r() * 30, 50 + r() * 15));
    applyConfig(state, {
        style: STYLES[Math.floor(r() * STYLES.length)],
        seed: Math.floor(r() * 100000),
        speed: round2(0.5 + r() * 1.5),
        scale: round2(0.6 + r() * 1.0),
        intensity: round2(0.4 + r() * 0.6),
        backgroundColor: hslToHex(hue, 30 + r() * 30, 5 + r() * 10),
        colors
    });
    return getBackgroundConfig(id);
}

export function getBackgroundRenderer(id) {
    return backgrounds.get(id)?.renderer ?? null;
}

// Only Canvas 2D is drawn: a request for "webgl" falls back to it and says so through NotifyRendererChanged.
export function setBackgroundRenderer(id, mode) {
    const state = backgrounds.get(id);
    if (!state) return null;
    state.renderer = "canvas";
    if (String(mode).toLowerCase() === "webgl") {
        state.dotNetRef?.invokeMethodAsync("NotifyRendererChanged", state.renderer).catch(() => { });
    }
    return state.renderer;
}

export function destroyBackground(id) {
    const state = backgrounds.get(id);
    if (!state) return;
    backgrounds.delete(id);
    cancelAnimationFrame(state.frame);
    state.unmount?.();
    state.unfollow?.();
}

// ── Config ──────────────────────────────────────────────────────────────────────────────────────

function applyConfig(state, values) {
    const c = state.config;
    if ("style" in values) c.style = STYLES.includes(String(values.style).toLowerCase()) ? String(values.style).toLowerCase() : "circles";
    if ("animated" in values) c.animated = values.animated !== false;
    if ("seed" in values) c.seed = Math.trunc(Number(values.seed) || 0);
    if ("speed" in values) c.speed = num(values.speed, 1);
    if ("scale" in values) c.scale = Math.max(0.05, num(values.scale, 1));
    if ("intensity" in values) c.intensity = Math.min(1, Math.max(0, num(values.intensity, 0.7)));
    if ("backgroundColor" in values) c.backgroundColor = values.backgroundColor || "rgba(15, 15, 35, 1.0)";
    if ("colors" in values) c.colors = Array.isArray(values.colors) ? values.colors.filter(Boolean) : [];
    state.scene = null;
}

function palette(c) {
    return c.colors?.length ? c.colors : DEFAULT_COLORS;
}

// ── Placement ───────────────────────────────────────────────────────────────────────────────────

// The canvas sits behind the target's content: fixed to the viewport for the page itself, otherwise absolute in
// the target, which becomes its own stacking context so the canvas stays above the target's ancestors.
function mount(state) {
    state.unmount?.();
    const own = document.getElementById(state.id);
    const target = (state.options.target && document.querySelector(state.options.target)) || own;
    if (!target) return;
    const page = target === document.body || target === document.documentElement;
    const canvas = document.createElement("canvas");
    canvas.style.cssText = `position:${page ? "fixed" : "absolute"};left:0;top:0;width:100%;height:100%;z-index:-1;pointer-events:none;display:block`;
    const saved = { position: target.style.position, isolation: target.style.isolation };
    if (!page) {
        if (getComputedStyle(target).position === "static") target.style.position = "relative";
        target.style.isolation = "isolate";
    }
    target.insertBefore(canvas, target.firstChild);
    state.target = target;
    state.canvas = canvas;
    state.unmount = () => {
        canvas.remove();
        if (!page) Object.assign(target.style, saved);
        state.unmount = null;
    };
    followPointer(state);
}

// The pointer is followed over the element FollowSelector names, else over the background's own area.
function followPointer(state) {
    state.unfollow?.();
    const area = (state.options.followSelector && document.querySelector(state.options.followSelector)) || state.target;
    if (!area) return;
    const onMove = e => {
        const rect = state.target.getBoundingClientRect();
        state.pointer = { x: e.clientX - rect.left, y: e.clientY - rect.top };
    };
    area.addEventListener("pointermove", onMove);
    state.unfollow = () => area.removeEventListener("pointermove", onMove);
}

function loadImage(state) {
    state.image = null;
    const src = state.options.imageSrc;
    if (!src) return;
    const img = new Image();
    img.onload = () => { if (state.options.imageSrc === src) state.image = img; };
    img.src = src;
}

// ── Drawing ─────────────────────────────────────────────────────────────────────────────────────

function draw(state) {
    const { canvas, target } = state;
    if (!canvas || !target) return;
    const page = canvas.style.position === "fixed";
    const w = page ? window.innerWidth : target.clientWidth;
    const h = page ? window.innerHeight : target.clientHeight;
    const dpr = window.devicePixelRatio || 1;
    const bw = Math.max(1, Math.round(w * dpr)), bh = Math.max(1, Math.round(h * dpr));
    if (canvas.width !== bw || canvas.height !== bh) {
        canvas.width = bw;
        canvas.height = bh;
        state.scene = null;
    }
    const ctx = canvas.getContext("2d");
    ctx.setTransform(dpr, 0, 0, dpr, 0, 0);
    ctx.globalAlpha = 1;
    ctx.globalCompositeOperation = "source-over";
    ctx.fillStyle = state.config.backgroundColor;
    ctx.clearRect(0, 0, w, h);
    ctx.fillRect(0, 0, w, h);

    if (state.options.imageSrc) {
        if (state.image) drawImage(state, ctx, w, h);
        return;
    }
    const c = state.config;
    const style = styles[c.style] || styles.circles;
    if (!state.scene) state.scene = style.build?.(random(c.seed), w, h, c) ?? {};
    ctx.globalAlpha = c.intensity;
    style.draw(ctx, w, h, state.time, c, state.scene);
    ctx.globalAlpha = 1;
    ctx.globalCompositeOperation = "source-over";
}

// Still: the image covers the area. Parallax: it is drawn a little larger and shifts against the pointer by
// ParallaxSpeed. Follow: it is drawn at up to 40 % of the area, centred on the pointer.
function drawImage(state, ctx, w, h) {
    const img = state.image;
    const behavior = state.options.imageBehavior;
    const p = state.pointer ?? { x: w / 2, y: h / 2 };
    if (behavior === "follow") {
        const fit = Math.min(1, 0.4 * w / img.width, 0.4 * h / img.height);
        const iw = img.width * fit, ih = img.height * fit;
        state.follow ??= { x: p.x, y: p.y };
        state.follow.x += (p.x - state.follow.x) * 0.15;
        state.follow.y += (p.y - state.follow.y) * 0.15;
        ctx.drawImage(img, state.follow.x - iw / 2, state.follow.y - ih / 2, iw, ih);
        return;
    }
    const extra = behavior === "parallax" ? 1.15 : 1;
    const cover = Math.max(w / img.width, h / img.height) * extra;
    const iw = img.width * cover, ih = img.height * cover;
    let x = (w - iw) / 2, y = (h - ih) / 2;
    if (behavior === "parallax") {
        const speed = state.options.parallaxSpeed ?? 0.5;
        x = clampTo(x - (p.x - w / 2) * speed * 0.2, w - iw, 0);
        y = clampTo(y - (p.y - h / 2) * speed * 0.2, h - ih, 0);
    }
    ctx.drawImage(img, x, y, iw, ih);
}

const TAU = Math.PI * 2;

// Each style builds its shapes once from the seed (build) and moves them with the time (draw); the time already
// includes Speed, Scale sizes the shapes, Intensity is the drawing's opacity.
const styles = {
    circles: {
        build: (rnd, w, h) => ({ items: Array.from({ length: 14 }, () => ({ x: rnd() * w, y: rnd() * h, r: 30 + rnd() * 90, p: rnd() * TAU, f: 0.2 + rnd() * 0.5 })) }),
        draw(ctx, w, h, t, c, s) {
            const colors = palette(c);
            s.items.forEach((it, i) => {
                ctx.fillStyle = colors[i % colors.length];
                ctx.beginPath();
                ctx.arc(it.x + Math.sin(t * it.f + it.p) * 40, it.y + Math.cos(t * it.f * 0.8 + it.p) * 30, it.r * c.scale, 0, TAU);
                ctx.globalAlpha = c.intensity * 0.55;
                ctx.fill();
            });
        }
    },
    boxes: {
        build: (rnd, w, h) => ({ items: Array.from({ length: 18 }, () => ({ x: rnd() * w, y: rnd() * h, s: 20 + rnd() * 60, p: rnd() * TAU, v: 10 + rnd() * 30 })) }),
        draw(ctx, w, h, t, c, s) {
            const colors = palette(c);
            s.items.forEach((it, i) => {
                const size = it.s * c.scale;
                const y = ((it.y - t * it.v) % (h + size * 2) + h + size * 2) % (h + size * 2) - size;
                ctx.save();
                ctx.translate(it.x, y);
                ctx.rotate(it.p + t * 0.3);
                ctx.fillStyle = colors[i % colors.length];
                ctx.globalAlpha = c.intensity * 0.5;
                ctx.fillRect(-size / 2, -size / 2, size, size);
                ctx.restore();
            });
        }
    },
    waves: {
        build: rnd => ({ phases: Array.from({ length: 5 }, () => rnd() * TAU) }),
        draw(ctx, w, h, t, c, s) {
            const colors = palette(c);
            s.phases.forEach((phase, i) => {
                const base = h * (0.35 + i * 0.13);
                const length = (120 + i * 40) * c.scale;
                ctx.beginPath();
                ctx.moveTo(0, h);
                for (let x = 0; x <= w + 10; x += 10) ctx.lineTo(x, base + Math.sin(x / length + t * (0.6 + i * 0.2) + phase) * 18 * c.scale);
                ctx.lineTo(w, h);
                ctx.closePath();
                ctx.fillStyle = colors[i % colors.length];
                ctx.globalAlpha = c.intensity * 0.45;
                ctx.fill();
            });
        }
    },
    stripes: {
        draw(ctx, w, h, t, c) {
            const colors = palette(c);
            const width = 40 * c.scale;
            const shift = (t * 30) % (width * colors.length);
            ctx.save();
            ctx.translate(w / 2, h / 2);
            ctx.rotate(-Math.PI / 4);
            const reach = Math.hypot(w, h) / 2 + width * colors.length;
            let i = 0;
            for (let x = -reach - width * colors.length + shift; x < reach; x += width, i++) {
                ctx.fillStyle = colors[i % colors.length];
                ctx.globalAlpha = c.intensity * 0.5;
                ctx.fillRect(x, -reach, width * 0.6, reach * 2);
            }
            ctx.restore();
        }
    },
    bubbles: {
        build: (rnd, w, h) => ({ items: Array.from({ length: 36 }, () => ({ x: rnd() * w, y: rnd() * h, r: 4 + rnd() * 18, v: 15 + rnd() * 35, p: rnd() * TAU })) }),
        draw(ctx, w, h, t, c, s) {
            const colors = palette(c);
            ctx.lineWidth = 1.5;
            s.items.forEach((it, i) => {
                const r = it.r * c.scale;
                const y = ((it.y - t * it.v) % (h + r * 2) + h + r * 2) % (h + r * 2) - r;
                const x = it.x + Math.sin(t + it.p) * 12;
                ctx.beginPath();
                ctx.arc(x, y, r, 0, TAU);
                ctx.strokeStyle = ctx.fillStyle = colors[i % colors.length];
                ctx.globalAlpha = c.intensity * 0.25;
                ctx.fill();
                ctx.globalAlpha = c.intensity * 0.8;
                ctx.stroke();
            });
        }
    },
    mesh: {
        build(rnd, w, h, c) {
            const gap = 70 * c.scale;
            const cols = Math.ceil(w / gap) + 2, rows = Math.ceil(h / gap) + 2;
            const points = [];
            for (let j = 0; j < rows; j++) for (let i = 0; i < cols; i++)
                points.push({ x: (i - 0.5) * gap + rnd() * gap * 0.5, y: (j - 0.5) * gap + rnd() * gap * 0.5, p: rnd() * TAU });
            return { points, cols, rows };
        },
        draw(ctx, w, h, t, c, s) {
            const colors = palette(c);
            const at = k => {
                const q = s.points[k];
                return [q.x + Math.sin(t + q.p) * 10 * c.scale, q.y + Math.cos(t * 0.8 + q.p) * 10 * c.scale];
            };
            ctx.lineWidth = 1;
            for (let j = 0; j < s.rows; j++) for (let i = 0; i < s.cols; i++) {
                const k = j * s.cols + i;
                const [x, y] = at(k);
                ctx.strokeStyle = ctx.fillStyle = colors[(i + j) % colors.length];
                ctx.globalAlpha = c.intensity * 0.6;
                ctx.beginPath();
                if (i + 1 < s.cols) { ctx.moveTo(x, y); ctx.lineTo(...at(k + 1)); }
                if (j + 1 < s.rows) { ctx.moveTo(x, y); ctx.lineTo(...at(k + s.cols)); }
                if (i + 1 < s.cols && j + 1 < s.rows) { ctx.moveTo(x, y); ctx.lineTo(...at(k + s.cols + 1)); }
                ctx.stroke();
                ctx.globalAlpha = c.intensity;
                ctx.beginPath();
                ctx.arc(x, y, 2.5, 0, TAU);
                ctx.fill();
            }
        }
    },
    noise: {
        build: (rnd, w, h, c) => ({ grid: Array.from({ length: 256 }, () => rnd()), field: field(w, h, 10 * c.scale), rgb: palette(c).map(toRgb) }),
        draw(ctx, w, h, t, c, s) {
            paintField(ctx, w, h, s, (x, y) => {
                const n = valueNoise(s.grid, x * 0.35 + t * 0.4, y * 0.35 - t * 0.25) * 0.65 + valueNoise(s.grid, x * 0.9 - t * 0.3, y * 0.9 + t * 0.2) * 0.35;
                return n;
            });
        }
    },
    aurora: {
        build: rnd => ({ bands: Array.from({ length: 4 }, () => ({ p: rnd() * TAU, y: 0.2 + rnd() * 0.35, f: 0.5 + rnd() })) }),
        draw(ctx, w, h, t, c, s) {
            const colors = palette(c);
            ctx.globalCompositeOperation = "lighter";
            s.bands.forEach((band, i) => {
                const color = colors[i % colors.length];
                for (let x = 0; x < w; x += 4) {
                    const top = h * band.y + Math.sin(x / (160 * c.scale) + t * band.f + band.p) * 40 * c.scale;
                    const height = (90 + Math.sin(x / 70 + t * 1.3 + band.p) * 50) * c.scale;
                    const g = ctx.createLinearGradient(0, top, 0, top + height);
                    g.addColorStop(0, "rgba(0,0,0,0)");
                    g.addColorStop(0.3, color);
                    g.addColorStop(1, "rgba(0,0,0,0)");
                    ctx.fillStyle = g;
                    ctx.globalAlpha = c.intensity * 0.35;
                    ctx.fillRect(x, top, 4, height);
                }
            });
        }
    },
    plasma: {
        build: (rnd, w, h, c) => ({ field: field(w, h, 8 * c.scale), rgb: palette(c).map(toRgb), p: rnd() * TAU }),
        draw(ctx, w, h, t, c, s) {
            paintField(ctx, w, h, s, (x, y) => {
                const v = Math.sin(x * 0.3 + t + s.p) + Math.sin(y * 0.25 - t * 1.1)
                    + Math.sin((x + y) * 0.18 + t * 0.7) + Math.sin(Math.hypot(x - 20, y - 12) * 0.3 - t * 1.3);
                return (v + 4) / 8;
            });
        }
    },
    hexagons: {
        build: (rnd, w, h) => ({ phase: Array.from({ length: 512 }, () => rnd() * TAU), cx: w * rnd(), cy: h * rnd() }),
        draw(ctx, w, h, t, c, s) {
            const colors = palette(c);
            const r = 28 * c.scale;
            const dx = r * Math.sqrt(3), dy = r * 1.5;
            ctx.lineWidth = 1.5;
            let k = 0;
            for (let row = -1; row * dy < h + r; row++) {
                for (let col = -1; col * dx < w + dx; col++, k++) {
                    const x = col * dx + (row & 1 ? dx / 2 : 0), y = row * dy;
                    const pulse = 0.5 + 0.5 * Math.sin(t * 1.5 - Math.hypot(x - s.cx, y - s.cy) / 60 + s.phase[k % 512] * 0.3);
                    ctx.beginPath();
                    for (let i = 0; i < 6; i++) {
                        const a = Math.PI / 6 + i * Math.PI / 3;
                        ctx.lineTo(x + Math.cos(a) * r * 0.92, y + Math.sin(a) * r * 0.92);
                    }
                    ctx.closePath();
                    ctx.fillStyle = ctx.strokeStyle = colors[k % colors.length];
                    ctx.globalAlpha = c.intensity * pulse * 0.6;
                    ctx.fill();
                    ctx.globalAlpha = c.intensity * 0.5;
                    ctx.stroke();
                }
            }
        }
    }
};

// Noise and plasma are computed on a coarse grid of `cell` px and stretched (smoothed) over the area.
function field(w, h, cell) {
    const cols = Math.max(2, Math.ceil(w / Math.max(2, cell))), rows = Math.max(2, Math.ceil(h / Math.max(2, cell)));
    const canvas = document.createElement("canvas");
    canvas.width = cols;
    canvas.height = rows;
    return { canvas, image: canvas.getContext("2d").createImageData(cols, rows) };
}

function paintField(ctx, w, h, s, value) {
    const { canvas, image } = s.field;
    const data = image.data;
    const n = s.rgb.length;
    for (let y = 0; y < canvas.height; y++) {
        for (let x = 0; x < canvas.width; x++) {
            // The value 0..1 runs along the palette, blending neighbouring colours.
            const v = Math.min(0.9999, Math.max(0, value(x, y))) * (n - 1 || 1);
            const i = Math.floor(v), f = v - i;
            const a = s.rgb[Math.min(i, n - 1)], b = s.rgb[Math.min(i + 1, n - 1)];
            const o = (y * canvas.width + x) * 4;
            data[o] = a[0] + (b[0] - a[0]) * f;
            data[o + 1] = a[1] + (b[1] - a[1]) * f;
            data[o + 2] = a[2] + (b[2] - a[2]) * f;
            data[o + 3] = 255;
        }
    }
    canvas.getContext("2d").putImageData(image, 0, 0);
    ctx.imageSmoothingEnabled = true;
    ctx.drawImage(canvas, 0, 0, w, h);
}

function valueNoise(grid, x, y) {
    const xi = Math.floor(x), yi = Math.floor(y);
    const fx = x - xi, fy = y - yi;
    const g = (i, j) => grid[((i * 73856093) ^ (j * 19349663)) & 255];
    const sx = fx * fx * (3 - 2 * fx), sy = fy * fy * (3 - 2 * fy);
    const top = g(xi, yi) + (g(xi + 1, yi) - g(xi, yi)) * sx;
    const bottom = g(xi, yi + 1) + (g(xi + 1, yi + 1) - g(xi, yi + 1)) * sx;
    return top + (bottom - top) * sy;
}

// A seeded generator (mulberry32), so one seed always gives the same layout.
function random(seed) {
    let a = seed >>> 0;
    return () => {
        a = (a + 0x6D2B79F5) >>> 0;
        let t = a;
        t = Math.imul(t ^ (t >>> 15), t | 1);
        t ^= t + Math.imul(t ^ (t >>> 7), t | 61);
        return ((t ^ (t >>> 14)) >>> 0) / 4294967296;
    };
}

function toRgb(color) {
    const ctx = document.createElement("canvas").getContext("2d");
    ctx.fillStyle = color;
    ctx.fillRect(0, 0, 1, 1);
    return Array.from(ctx.getImageData(0, 0, 1, 1).data.slice(0, 3));
}

function hslToHex(h, s, l) {
    s /= 100;
    l /= 100;
    const k = n => (n + h / 30) % 12;
    const a = s * Math.min(l, 1 - l);
    const f = n => Math.round(255 * (l - a * Math.max(-1, Math.min(k(n) - 3, 9 - k(n), 1))));
    return "#" + [f(0), f(8), f(4)].map(v => v.toString(16).padStart(2, "0")).join("");
}

function num(v, fallback) {
    const n = Number(v);
    return Number.isFinite(n) ? n : fallback;
}

function round2(v) {
    return Math.round(v * 100) / 100;
}

function clampTo(v, lo, hi) {
    return Math.min(hi, Math.max(lo, v));
}
