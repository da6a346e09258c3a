// Browser side of EvnobexLoader: reports whether WebGL exists and animates each loader shape on the canvas
// the component renders (drawn with the Canvas 2D API in a 100 x 100 unit box scaled to the canvas buffer).
const loaders = new Map();
const TAU = Math.PI * 2;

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

export function init(canvasId, shapeName, color, size) {
    dispose(canvasId);
    const state = { shape: shapeName, color, size, start: performance.now(), frame: 0 };
    const tick = now => {
        // Looked up each frame: the component re-renders the canvas under the same id when loading restarts.
        const canvas = document.getElementById(canvasId);
        if (canvas) draw(canvas, state, (now - state.start) / 1000);
        state.frame = requestAnimationFrame(tick);
    };
    state.frame = requestAnimationFrame(tick);
    loaders.set(canvasId, state);
}

export function resize(canvasId, size) {
    const state = loaders.get(canvasId);
    if (state) state.size = size;
}

export function update(canvasId, shapeName, color) {
    const state = loaders.get(canvasId);
    if (!state) return;
    state.shape = shapeName;
    state.color = color;
}

export function dispose(canvasId) {
    const state = loaders.get(canvasId);
    if (!state) return;
    cancelAnimationFrame(state.frame);
    loaders.delete(canvasId);
}

function draw(canvas, state, t) {
    // The buffer is twice the CSS size.
    const px = state.size * 2;
    if (canvas.width !== px) canvas.width = canvas.height = px;
    const ctx = canvas.getContext("2d");
    ctx.setTransform(1, 0, 0, 1, 0, 0);
    ctx.clearRect(0, 0, px, px);
    ctx.setTransform(px / 100, 0, 0, px / 100, 0, 0);
    const color = state.color
        || getComputedStyle(canvas).getPropertyValue("--evnobex-color-primary").trim()
        || "#667eea";
    ctx.fillStyle = ctx.strokeStyle = color;
    (shapes[state.shape] || shapes.Circles)(ctx, t);
    ctx.globalAlpha = 1;
}

function dot(ctx, x, y, r) {
    ctx.beginPath();
    ctx.arc(x, y, r, 0, TAU);
    ctx.fill();
}

const shapes = {
    // Six dots on a turning circle, each fainter than the one before.
    Circles(ctx, t) {
        const turn = (t / 1.2) * TAU;
        for (let i = 0; i < 6; i++) {
            const a = turn - (i * TAU) / 6;
            ctx.globalAlpha = 1 - i * 0.15;
            dot(ctx, 50 + Math.cos(a) * 36, 50 + Math.sin(a) * 36, 6);
        }
    },

    // Three rings growing from the centre and fading out, 0.6 s apart.
    PulsingRing(ctx, t) {
        ctx.lineWidth = 3;
        for (let i = 0; i < 3; i++) {
            const p = (((t - i * 0.6) % 2) + 2) % 2 / 2;
            ctx.globalAlpha = p < 0.15 ? p / 0.15 : Math.max(0, (0.8 - p) / 0.65);
            ctx.beginPath();
            ctx.arc(50, 50, 6 + p * 40, 0, TAU);
            ctx.stroke();
        }
    },

    // Three dots bouncing in turn.
    BouncingDots(ctx, t) {
        for (let i = 0; i < 3; i++) {
            const p = ((t - i * 0.15) % 1 + 1) % 1;
            const lift = p < 0.5 ? Math.sin((p / 0.5) * Math.PI) : 0;
            dot(ctx, 26 + i * 24, 58 - lift * 24, 9);
        }
    },

    // Two strands of dots winding round each other; nearer dots are larger and brighter.
    DnaHelix(ctx, t) {
        const phase = (t / 1.6) * TAU;
        ctx.lineWidth = 1;
        for (let i = 0; i < 8; i++) {
            const x = 12 + i * (76 / 7);
            const a = phase + i * 0.7;
            const yA = 50 + Math.sin(a) * 22;
            const yB = 50 - Math.sin(a) * 22;
            ctx.globalAlpha = 0.25;
            ctx.beginPath();
            ctx.moveTo(x, yA);
            ctx.lineTo(x, yB);
            ctx.stroke();
            const zA = Math.cos(a);
            ctx.globalAlpha = 0.55 + zA * 0.45;
            dot(ctx, x, yA, 4.5 + zA * 1.5);
            ctx.globalAlpha = 0.55 - zA * 0.45;
            dot(ctx, x, yB, 4.5 - zA * 1.5);
        }
    },

    // A wire cube turning and breathing in perspective.
    BreathingCube(ctx, t) {
        const ry = (t / 3) * TAU;
        const rx = -0.35 + Math.sin((t / 3) * TAU * 2) * 0.3;
        const scale = 0.925 + Math.sin((t / 1.5) * TAU) * 0.075;
        const points = [];
        for (const x of [-1, 1]) for (const y of [-1, 1]) for (const z of [-1, 1]) {
            const x1 = x * Math.cos(ry) + z * Math.sin(ry);
            const z1 = -x * Math.sin(ry) + z * Math.cos(ry);
            const y1 = y * Math.cos(rx) - z1 * Math.sin(rx);
            const z2 = y * Math.sin(rx) + z1 * Math.cos(rx);
            const f = (22 * scale * 4) / (4 + z2);
            points.push([50 + x1 * f, 50 + y1 * f]);
        }
        ctx.lineWidth = 2;
        ctx.lineJoin = "round";
        ctx.beginPath();
        for (let a = 0; a < 8; a++) {
            for (const bit of [1, 2, 4]) {
                const b = a | bit;
                if (b === a) continue;
                ctx.moveTo(points[a][0], points[a][1]);
                ctx.lineTo(points[b][0], points[b][1]);
            }
        }
        ctx.stroke();
    }
};
