// Browser side of EvnobexAnimationEffect. Water ripple, sea water and rain are drawn with the Canvas 2D API on a
// canvas laid over the host's content; zoom and slide move the host's child elements with CSS transforms once per
// start and then call NotifyAnimationEnd; perspective and refraction transform (and, for refraction, distort
// through an SVG filter) the child elements. WebGL is only probed: every effect draws with Canvas 2D or CSS, and
// getAnimationRenderer says which.
const effects = new Map();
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

export function getAnimationRenderer(id) {
    return effects.get(id)?.renderer ?? null;
}

export function destroyEffect(id) {
    const state = effects.get(id);
    if (!state) return;
    effects.delete(id);
    cancelAnimationFrame(state.frame);
    state.cleanup.forEach(fn => fn());
}

// ── Canvas effects ──────────────────────────────────────────────────────────────────────────────

export function initWaterRipple(id, options) {
    startCanvasEffect(id, options, waterRipple);
}

export function initSeaWater(id, options) {
    startCanvasEffect(id, options, seaWater);
}

export function initRain(id, options) {
    startCanvasEffect(id, options, rain);
}

function startCanvasEffect(id, options, kind) {
    destroyEffect(id);
    const host = document.getElementById(id);
    if (!host) return;
    const canvas = document.createElement("canvas");
    canvas.style.cssText = "position:absolute;left:0;top:0;width:100%;height:100%;pointer-events:none;z-index:1";
    host.appendChild(canvas);
    const state = { host, canvas, options, renderer: "canvas", frame: 0, cleanup: [() => canvas.remove()], ripples: [] };
    effects.set(id, state);
    kind.setup?.(state);

    // Ripples follow the pointer wherever it moves fast enough over the host.
    let last = null;
    const onMove = e => {
        const rect = host.getBoundingClientRect();
        const x = e.clientX - rect.left, y = e.clientY - rect.top;
        const moved = last ? Math.hypot(x - last.x, y - last.y) : 0;
        last = { x, y };
        if (moved >= (options.minSpeedThreshold ?? 1)) kind.pointer?.(state, x, y);
    };
    const onLeave = () => { last = null; };
    host.addEventListener("pointermove", onMove);
    host.addEventListener("pointerleave", onLeave);
    state.cleanup.push(() => {
        host.removeEventListener("pointermove", onMove);
        host.removeEventListener("pointerleave", onLeave);
    });

    let previous = performance.now();
    const tick = now => {
        const step = Math.min((now - previous) / FRAME_MS, 4);
        previous = now;
        // Quality 0..100 sets the canvas resolution (a third to all of the device pixels).
        const scale = (window.devicePixelRatio || 1) * (0.3 + 0.7 * clamp(options.quality ?? 100, 0, 100) / 100);
        const w = host.clientWidth, h = host.clientHeight;
        const bw = Math.max(1, Math.round(w * scale)), bh = Math.max(1, Math.round(h * scale));
        if (canvas.width !== bw || canvas.height !== bh) {
            canvas.width = bw;
            canvas.height = bh;
        }
        const ctx = canvas.getContext("2d");
        ctx.setTransform(1, 0, 0, 1, 0, 0);
        ctx.clearRect(0, 0, bw, bh);
        ctx.setTransform(scale, 0, 0, scale, 0, 0);
        ctx.globalAlpha = clamp(options.transparency ?? 1, 0, 1);
        kind.draw(state, ctx, w, h, step, now / 1000);
        state.frame = requestAnimationFrame(tick);
    };
    state.frame = requestAnimationFrame(tick);
}

// Each ripple grows by `speed` px and fades by `fadeSpeed` a frame and is gone at `spread` px.
function addRipple(state, x, y) {
    state.ripples.push({ x, y, r: 1, life: 1 });
}

function ageRipples(state, step) {
    const o = state.options;
    for (const r of state.ripples) {
        r.r += (o.speed ?? 3) * step;
        r.life -= (o.fadeSpeed ?? 0.03) * step;
    }
    state.ripples = state.ripples.filter(r => r.life > 0 && r.r < (o.spread ?? 120));
}

const waterRipple = {
    setup(state) {
        state.nextDrop = 0;
    },
    pointer: addRipple,
    draw(state, ctx, w, h, step, t) {
        const o = state.options;
        // A drop falls somewhere every second, so the water moves without a pointer too.
        if (t >= state.nextDrop) {
            if (state.nextDrop) addRipple(state, Math.random() * w, Math.random() * h);
            state.nextDrop = t + 1;
        }
        ageRipples(state, step);
        const rings = 1 + Math.round(clamp(o.quality ?? 100, 0, 100) / 34);
        const alpha = ctx.globalAlpha;
        ctx.strokeStyle = o.color || "rgba(255, 255, 255, 0.3)";
        for (const r of state.ripples) {
            ctx.globalAlpha = alpha * r.life;
            for (let i = 0; i < rings; i++) {
                const radius = r.r - i * 8;
                if (radius <= 0) break;
                ctx.lineWidth = 3 - i * 0.7;
                ring(ctx, r.x, r.y, radius, 1);
                // With collision a ring that reaches an edge comes back from it.
                if (o.collision) {
                    if (r.x - radius < 0) ring(ctx, -r.x, r.y, radius, 1);
                    if (r.x + radius > w) ring(ctx, 2 * w - r.x, r.y, radius, 1);
                    if (r.y - radius < 0) ring(ctx, r.x, -r.y, radius, 1);
                    if (r.y + radius > h) ring(ctx, r.x, 2 * h - r.y, radius, 1);
                }
            }
        }
    }
};

const seaWater = {
    pointer(state, x, y) {
        const h = state.host.clientHeight;
        if (y >= h * (state.options.waterLine ?? 30) / 100) addRipple(state, x, y);
    },
    draw(state, ctx, w, h, step, t) {
        const o = state.options;
        const top = h * clamp(o.waterLine ?? 30, 0, 100) / 100;
        const depth = h - top;
        if (depth <= 0) return;
        const color = o.color || "rgba(255, 255, 255, 0.3)";
        const speed = o.speed ?? 3;
        const alpha = ctx.globalAlpha;
        const surface = x => top + Math.sin(x / 40 + t * speed) * 3 + Math.sin(x / 17 - t * speed * 0.7) * 1.5;

        // The body of water, fading in from the horizon when HorizonFade is on.
        ctx.save();
        ctx.beginPath();
        ctx.moveTo(0, h);
        for (let x = 0; x <= w; x += 8) ctx.lineTo(x, surface(x));
        ctx.lineTo(w, h);
        ctx.closePath();
        ctx.clip();
        ctx.fillStyle = color;
        if (o.horizonFade) {
            const fade = ctx.createLinearGradient(0, top, 0, top + depth * 0.6);
            fade.addColorStop(0, "rgba(0,0,0,0)");
            fade.addColorStop(1, "rgba(0,0,0,1)");
            ctx.fillRect(0, top, w, depth);
            ctx.globalCompositeOperation = "destination-in";
            ctx.globalAlpha = 1;
            ctx.fillStyle = fade;
            ctx.fillRect(0, top - 10, w, depth + 10);
            ctx.globalCompositeOperation = "source-over";
        } else {
            ctx.fillRect(0, top - 10, w, depth + 10);
        }

        // Wave crests: rows close together and slow near the horizon, wider and faster nearer the viewer.
        ctx.strokeStyle = color;
        const rows = 12;
        for (let i = 1; i <= rows; i++) {
            const f = i / rows;
            const y = top + depth * f * f;
            ctx.globalAlpha = alpha * (o.horizonFade ? f : 1);
            ctx.lineWidth = 0.5 + f * 2;
            ctx.beginPath();
            for (let x = 0; x <= w; x += 6) {
                const wy = y + Math.sin(x / (20 + 60 * f) + t * speed * (0.5 + f) + i) * (1 + 5 * f);
                x === 0 ? ctx.moveTo(x, wy) : ctx.lineTo(x, wy);
            }
            ctx.stroke();
        }
        ctx.restore();

        // Pointer ripples lie flat on the water, so they are ellipses squashed by the distance to the horizon.
        ageRipples(state, step);
        ctx.strokeStyle = color;
        ctx.lineWidth = 2;
        for (const r of state.ripples) {
            const flat = 0.2 + 0.6 * (r.y - top) / depth;
            ctx.globalAlpha = alpha * r.life;
            ring(ctx, r.x, r.y, r.r, flat);
        }
        ctx.globalAlpha = alpha;
    }
};

const rain = {
    setup(state) {
        state.drops = [];
        state.splashes = [];
    },
    draw(state, ctx, w, h, step) {
        const o = state.options;
        const angle = (o.angle ?? 0) * Math.PI / 180;
        const dx = Math.sin(angle), dy = Math.cos(angle);
        // Spread is the number of drops in the air; a new drop starts above the top edge, shifted against the
        // wind so that slanted rain still covers the whole width.
        const count = Math.max(0, Math.round(o.spread ?? 120));
        const spawn = (d, anywhere) => {
            d.y = anywhere ? Math.random() * h : -Math.random() * 40;
            d.x = Math.random() * (w + h * Math.abs(dx)) - (dx > 0 ? h * dx : 0);
            d.len = 8 + Math.random() * 16;
            d.v = (o.speed ?? 3) * (2 + Math.random() * 2);
            return d;
        };
        while (state.drops.length < count) state.drops.push(spawn({}, true));
        state.drops.length = count;

        const alpha = ctx.globalAlpha;
        ctx.strokeStyle = o.color || "rgba(255, 255, 255, 0.3)";
        ctx.lineWidth = 1.5;
        ctx.lineCap = "round";
        ctx.beginPath();
        for (const d of state.drops) {
            d.x += dx * d.v * step;
            d.y += dy * d.v * step;
            if (d.y > h) {
                state.splashes.push({ x: d.x, y: h - 2, life: 1 });
                spawn(d, false);
            }
            ctx.moveTo(d.x, d.y);
            ctx.lineTo(d.x - dx * d.len, d.y - dy * d.len);
        }
        ctx.stroke();

        ctx.lineWidth = 1;
        for (const s of state.splashes) {
            s.life -= 0.08 * step;
            ctx.globalAlpha = alpha * Math.max(0, s.life);
            ring(ctx, s.x, s.y, 2 + (1 - s.life) * 6, 0.35);
        }
        state.splashes = state.splashes.filter(s => s.life > 0);
        ctx.globalAlpha = alpha;
    }
};

function ring(ctx, x, y, r, flat) {
    ctx.beginPath();
    ctx.ellipse(x, y, r, r * flat, 0, 0, Math.PI * 2);
    ctx.stroke();
}

// ── Zoom and slide: run once per start ─────────────────────────────────────────────────────────

export function initZoomIn(id, options, dotNetRef) {
    setupMotion(id, options, dotNetRef, zoom(true));
}

export function initZoomOut(id, options, dotNetRef) {
    setupMotion(id, options, dotNetRef, zoom(false));
}

export function initSlideInTop(id, options, dotNetRef) {
    setupMotion(id, options, dotNetRef, slide(true, 0, -1));
}

export function initSlideInBottom(id, options, dotNetRef) {
    setupMotion(id, options, dotNetRef, slide(true, 0, 1));
}

export function initSlideInLeft(id, options, dotNetRef) {
    setupMotion(id, options, dotNetRef, slide(true, -1, 0));
}

export function initSlideInRight(id, options, dotNetRef) {
    setupMotion(id, options, dotNetRef, slide(true, 1, 0));
}

export function initSlideOutTop(id, options, dotNetRef) {
    setupMotion(id, options, dotNetRef, slide(false, 0, -1));
}

export function initSlideOutBottom(id, options, dotNetRef) {
    setupMotion(id, options, dotNetRef, slide(false, 0, 1));
}

export function initSlideOutLeft(id, options, dotNetRef) {
    setupMotion(id, options, dotNetRef, slide(false, -1, 0));
}

export function initSlideOutRight(id, options, dotNetRef) {
    setupMotion(id, options, dotNetRef, slide(false, 1, 0));
}

// An "in" motion goes from its start pose (e = 0) to the content's own place (e = 1); an "out" motion leaves it.
function zoom(entering) {
    return {
        entering,
        transform(e, o) {
            const small = Math.max(0.01, 1 - clamp(o.zoomFactor ?? 80, 0, 100) / 100);
            const s = entering ? small + (1 - small) * e : 1 + (small - 1) * e;
            return `scale(${s})`;
        }
    };
}

function slide(entering, x, y) {
    return {
        entering,
        transform(e) {
            const away = (entering ? 1 - e : e) * 100;
            return `translate(${x * away}%, ${y * away}%)`;
        }
    };
}

function setupMotion(id, options, dotNetRef, motion) {
    destroyEffect(id);
    const host = document.getElementById(id);
    if (!host) return;
    const state = { host, options, dotNetRef, motion, renderer: "css", frame: 0, cleanup: [] };
    const styled = new Map();
    state.targets = () => {
        const children = Array.from(host.children);
        for (const el of children) {
            if (!styled.has(el)) styled.set(el, { transform: el.style.transform, filter: el.style.filter, opacity: el.style.opacity });
        }
        return children;
    };
    state.cleanup.push(() => styled.forEach((saved, el) => Object.assign(el.style, saved)));
    effects.set(id, state);
    pose(state, 0, 0);
    if (options.animationStart) startAnimation(id);
}

export function startAnimation(id) {
    const state = effects.get(id);
    if (!state?.motion) return;
    cancelAnimationFrame(state.frame);
    const o = state.options;
    // Speed 3 moves in one second; the opacity changes by FadeSpeed a frame; the run ends when both are done.
    const duration = 3000 / Math.max(0.01, o.speed ?? 3);
    const fadeSpeed = Math.max(0.001, o.fadeSpeed ?? 0.03);
    const start = performance.now();
    const tick = now => {
        const p = Math.min(1, (now - start) / duration);
        const fade = Math.min(1, (now - start) / FRAME_MS * fadeSpeed);
        pose(state, p, fade);
        if (p < 1 || fade < 1) {
            state.frame = requestAnimationFrame(tick);
        } else {
            if (state.motion.entering) state.targets().forEach(el => { el.style.transform = ""; el.style.filter = ""; el.style.opacity = ""; });
            state.dotNetRef?.invokeMethodAsync("NotifyAnimationEnd").catch(() => { });
        }
    };
    state.frame = requestAnimationFrame(tick);
}

function pose(state, p, fade) {
    const o = state.options;
    const { entering } = state.motion;
    const e = entering ? bounce(p, o) : 1 - bounce(1 - p, o);
    const settled = entering ? e : 1 - e;
    const hidden = clamp(o.transparency ?? 0, 0, 1);
    const opacity = entering ? hidden + (1 - hidden) * fade : 1 + (hidden - 1) * fade;
    const blur = Math.max(0, (o.blurLevel ?? 0) * (1 - Math.min(1, settled)));
    for (const el of state.targets()) {
        el.style.transform = state.motion.transform(e, o);
        el.style.filter = blur > 0.05 ? `blur(${blur}px)` : "";
        el.style.opacity = String(opacity);
    }
}

// Eases out to 1 in the first 60 % of the run; with BounceCount the rest swings round the end that many times,
// BounceStrength % of the way, shrinking each time.
function bounce(p, o) {
    const count = Math.max(0, o.bounceCount ?? 0);
    if (!count) return 1 - Math.pow(1 - p, 3);
    if (p < 0.6) return 1 - Math.pow(1 - p / 0.6, 3);
    const q = (p - 0.6) / 0.4;
    return 1 + (o.bounceStrength ?? 5) / 100 * Math.sin(q * count * Math.PI) * (1 - q);
}

// ── Perspective and refraction: follow the options live ────────────────────────────────────────

export function initPerspective(id, options) {
    destroyEffect(id);
    const host = document.getElementById(id);
    if (!host) return;
    const state = { host, options, renderer: "css", frame: 0, cleanup: [], kind: "perspective" };
    const oldPerspective = host.style.perspective;
    state.cleanup.push(() => { host.style.perspective = oldPerspective; });
    effects.set(id, state);
    trackChildren(state);
    applyPerspective(state);
}

export function initRefraction(id, options) {
    destroyEffect(id);
    const host = document.getElementById(id);
    if (!host) return;
    const state = { host, options, renderer: "css", frame: 0, cleanup: [], kind: "refraction" };
    const filterId = `${id}-refraction`;
    const svg = document.createElementNS("http://www.w3.org/2000/svg", "svg");
    svg.setAttribute("width", "0");
    svg.setAttribute("height", "0");
    svg.style.cssText = "position:absolute;width:0;height:0;overflow:hidden";
    svg.innerHTML = `<filter id="${filterId}" x="-10%" y="-10%" width="120%" height="120%">`
        + `<feTurbulence type="fractalNoise" baseFrequency="0.02" numOctaves="2" seed="3" result="waves"/>`
        + `<feDisplacementMap in="SourceGraphic" in2="waves" scale="0" xChannelSelector="R" yChannelSelector="G"/></filter>`;
    host.appendChild(svg);
    state.svg = svg;
    state.filterId = filterId;
    state.cleanup.push(() => svg.remove());
    effects.set(id, state);
    trackChildren(state);
    applyRefraction(state);
    // The turbulence breathes so the content wavers as if seen through moving water.
    const tick = now => {
        const base = 0.9 / clamp(state.options.zoom ?? 100, 10, 100);
        const t = now / 1000;
        svg.querySelector("feTurbulence").setAttribute("baseFrequency", `${base * (1 + 0.15 * Math.sin(t * 1.3))} ${base * (1 + 0.15 * Math.cos(t))}`);
        state.frame = requestAnimationFrame(tick);
    };
    state.frame = requestAnimationFrame(tick);
}

export function updateOptions(id, options) {
    const state = effects.get(id);
    if (!state) return;
    Object.assign(state.options, options);
    if (state.kind === "perspective") applyPerspective(state);
    else if (state.kind === "refraction") applyRefraction(state);
}

function trackChildren(state) {
    const styled = new Map();
    state.targets = () => Array.from(state.host.children).filter(el => el !== state.svg).map(el => {
        if (!styled.has(el)) {
            styled.set(el, { transform: el.style.transform, filter: el.style.filter, transition: el.style.transition });
            el.style.transition = "transform 0.3s ease-out";
        }
        return el;
    });
    state.cleanup.push(() => styled.forEach((saved, el) => Object.assign(el.style, saved)));
}

// Angle turns the content about its vertical axis; Strength brings the eye closer (stronger foreshortening);
// Zoom (10..100) scales it.
function applyPerspective(state) {
    const o = state.options;
    state.host.style.perspective = `${100 + (100 - clamp(o.strength ?? 50, 0, 100)) * 20}px`;
    for (const el of state.targets()) {
        el.style.transform = `rotateY(${o.angle ?? 0}deg) scale(${clamp(o.zoom ?? 100, 10, 100) / 100})`;
    }
}

// Strength sets how far the waves bend the content; Depth shifts it sideways towards Angle as light through a
// thicker layer would be; Zoom scales it and sets the size of the waves.
function applyRefraction(state) {
    const o = state.options;
    state.svg.querySelector("feDisplacementMap").setAttribute("scale", String(clamp(o.strength ?? 50, 0, 100) * 0.25));
    const a = (o.angle ?? 0) * Math.PI / 180;
    const shift = clamp(o.depth ?? 50, 0, 100) * 0.3;
    for (const el of state.targets()) {
        el.style.filter = `url(#${state.filterId})`;
        el.style.transform = `translate(${Math.cos(a) * shift}px, ${Math.sin(a) * shift}px) scale(${clamp(o.zoom ?? 100, 10, 100) / 100})`;
    }
}

function clamp(v, lo, hi) {
    return Math.min(hi, Math.max(lo, Number(v) || 0));
}
