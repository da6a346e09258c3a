// Browser side of EvnobexJavascriptService: sizes, positions, listeners, WASM calls and text fitting.
const cleanups = [];

const size = (w, h) => ({ width: Math.round(w), height: Math.round(h) });

export function getBrowserDimensions() {
    return size(window.innerWidth, window.innerHeight);
}

export function initWindowSizeChangedListener(dotNetRef) {
    const handler = () => dotNetRef.invokeMethodAsync("NotifyWindowSizeChanged", Math.round(window.innerWidth), Math.round(window.innerHeight));
    window.addEventListener("resize", handler);
    cleanups.push(() => window.removeEventListener("resize", handler));
}

export function isElementOffScreen(el) {
    if (!el) return false;
    const r = el.getBoundingClientRect();
    return r.bottom < 0 || r.right < 0 || r.top > window.innerHeight || r.left > window.innerWidth;
}

export function getElementDimensions(el) {
    if (!el) return size(0, 0);
    const r = el.getBoundingClientRect();
    return size(r.width, r.height);
}

export function initElementSizeChangedListener(el, dotNetRef) {
    if (!el) return;
    const observer = new ResizeObserver(() => {
        const s = getElementDimensions(el);
        dotNetRef.invokeMethodAsync("NotifyElementSizeChanged", s.width, s.height);
    });
    // An inline wrapper reports no box of its own to ResizeObserver, so its children are watched too.
    [el, ...el.children].forEach(e => observer.observe(e));
    cleanups.push(() => observer.disconnect());
}

export function getElementTopLeftPosition(el) {
    if (!el) return { x: 0, y: 0 };
    const r = el.getBoundingClientRect();
    return { x: Math.round(r.left), y: Math.round(r.top) };
}

export function initElementPositionChangedListener(el, dotNetRef) {
    if (!el) return;
    let last = getElementTopLeftPosition(el);
    const check = () => {
        const p = getElementTopLeftPosition(el);
        if (p.x !== last.x || p.y !== last.y) {
            last = p;
            dotNetRef.invokeMethodAsync("NotifyElementPositionChanged", p.x, p.y);
        }
    };
    window.addEventListener("scroll", check, true);
    window.addEventListener("resize", check);
    cleanups.push(() => {
        window.removeEventListener("scroll", check, true);
        window.removeEventListener("resize", check);
    });
}

export async function runWasmFunction(wasmFile, functionName, args) {
    const response = await fetch(wasmFile);
    const { instance } = await WebAssembly.instantiate(await response.arrayBuffer(), {});
    const fn = instance.exports[functionName];
    if (typeof fn !== "function") throw new Error(`WASM export '${functionName}' not found in ${wasmFile}`);
    const result = fn(...(args || []).map(a => (isNaN(Number(a)) ? a : Number(a))));
    return typeof result === "bigint" ? Number(result) : result ?? null;
}

function target(el, selector) {
    return (selector && el?.querySelector(selector)) || el;
}

const overflows = t => t.scrollHeight > t.clientHeight + 1 || t.scrollWidth > t.clientWidth + 1;
const fontPx = t => Math.round(parseFloat(getComputedStyle(t).fontSize) || 16);
const nextFrame = () => new Promise(r => requestAnimationFrame(() => r()));

export async function textAutoScaleUp(el, selector, maxFontSize, waitForOverflowChange) {
    const t = target(el, selector);
    if (!t) return 0;
    if (waitForOverflowChange) await nextFrame();
    const start = fontPx(t);
    let px = start;
    while (px < maxFontSize) {
        t.style.fontSize = (px + 1) + "px";
        if (overflows(t)) { t.style.fontSize = px + "px"; break; }
        px++;
    }
    return px !== start ? px : 0;
}

export async function textAutoScaleDown(el, selector, minFontSize, waitForTextChange) {
    const t = target(el, selector);
    if (!t) return 0;
    if (waitForTextChange) await nextFrame();
    const start = fontPx(t);
    let px = start;
    while (px > minFontSize && overflows(t)) {
        px--;
        t.style.fontSize = px + "px";
    }
    return px !== start ? px : 0;
}

export function dispose() {
    while (cleanups.length) cleanups.pop()();
}
