// EvnobexThemeBuilder: saved configuration, preview CSS, CSS highlighting, edit-mode picking,
// full screen, downloads and file upload.

/** Edit-mode click handlers by preview id: { element, handler, owner }. */
const editModes = new Map();
/** fullscreenchange handlers by builder id. */
const fullScreenHandlers = new Map();

// ---- localStorage ----

export function loadThemeConfig(key) {
    return localStorage.getItem(key);
}

export function saveThemeConfig(key, json) {
    localStorage.setItem(key, json);
}

export function clearThemeConfig(key) {
    localStorage.removeItem(key);
}

// ---- Preview CSS ----

/** One <style> per scope, replaced on each call; it remembers the builder it belongs to for dispose. */
export function injectPreviewCss(scopeId, css) {
    const id = "evnobex-tb-style-" + scopeId;
    let style = document.getElementById(id);
    if (!style) {
        style = document.createElement("style");
        style.id = id;
        document.head.appendChild(style);
    }
    const owner = document.getElementById(scopeId)?.closest(".evnobex-tb");
    if (owner) style.dataset.owner = owner.id;
    style.textContent = css;
}

/**
 * The framework's look comes from the scoped CSS the builder injects; the preview records the
 * framework it shows in data-evnobex-framework.
 */
export function loadFrameworkCss(previewId, frameworkName) {
    const preview = document.getElementById(previewId);
    if (preview) preview.dataset.evnobexFramework = frameworkName;
}

// ---- Advanced CSS editor ----

function escapeHtml(text) {
    return text.replace(/&/g, "&amp;").replace(/</g, "&lt;").replace(/>/g, "&gt;");
}

const cssToken = /(\/\*[\s\S]*?\*\/)|([\w-]+)(\s*:\s*)([^;{}\n]*)(;)|([^{}\n;]+)(\{)|(\})/g;

/** CSS text as HTML with comments, selectors, properties and values in spans. */
function highlightCss(text) {
    let html = "";
    let last = 0;
    for (const m of text.matchAll(cssToken)) {
        html += escapeHtml(text.slice(last, m.index));
        if (m[1]) html += `<span class="evnobex-tb-hl-comment">${escapeHtml(m[1])}</span>`;
        else if (m[2]) html += `<span class="evnobex-tb-hl-prop">${escapeHtml(m[2])}</span>${escapeHtml(m[3])}<span class="evnobex-tb-hl-value">${escapeHtml(m[4])}</span>${m[5]}`;
        else if (m[6]) html += `<span class="evnobex-tb-hl-selector">${escapeHtml(m[6])}</span><span class="evnobex-tb-hl-brace">{</span>`;
        else html += `<span class="evnobex-tb-hl-brace">}</span>`;
        last = m.index + m[0].length;
    }
    // The trailing newline keeps the overlay as tall as the textarea when the text ends in one.
    return html + escapeHtml(text.slice(last)) + "\n";
}

/** Paints the textarea's CSS into the overlay behind it, and again on every keystroke and scroll. */
export function updateCssHighlight(textareaId, highlightId) {
    const textarea = document.getElementById(textareaId);
    if (!textarea || !document.getElementById(highlightId)) return;
    const paint = () => {
        const overlay = document.getElementById(highlightId);
        if (!overlay) return;
        overlay.innerHTML = highlightCss(textarea.value);
        overlay.scrollTop = textarea.scrollTop;
        overlay.scrollLeft = textarea.scrollLeft;
    };
    if (!textarea.dataset.evnobexHighlight) {
        textarea.dataset.evnobexHighlight = "1";
        textarea.addEventListener("input", paint);
        textarea.addEventListener("scroll", paint);
    }
    paint();
}

/** Scrolls the textarea to the component's "/* Name *\/" section and selects its marker. */
export function scrollCssToComponent(textareaId, componentName) {
    const textarea = document.getElementById(textareaId);
    if (!textarea) return;
    const marker = "/* " + componentName + " */";
    const index = textarea.value.indexOf(marker);
    if (index < 0) return;
    const line = textarea.value.slice(0, index).split("\n").length - 1;
    const lineHeight = parseFloat(getComputedStyle(textarea).lineHeight) || 16;
    textarea.scrollTop = line * lineHeight;
    textarea.setSelectionRange(index, index + marker.length);
    textarea.dispatchEvent(new Event("scroll"));
}

// ---- Full screen ----

export function addFullScreenListener(element, dotNetRef) {
    const handler = () => dotNetRef.invokeMethodAsync("OnFullScreenChanged", document.fullscreenElement === element);
    document.addEventListener("fullscreenchange", handler);
    fullScreenHandlers.set(element.id, handler);
}

export async function enterFullScreen(element) {
    // The browser refuses without a user gesture (e.g. FullScreen=true on start); the state then stays off.
    try { await element.requestFullscreen(); } catch { }
}

export async function exitFullScreen() {
    if (document.fullscreenElement) {
        try { await document.exitFullscreen(); } catch { }
    }
}

// ---- Edit mode ----

/** While on, a click in the preview selects the component it lands in instead of using it. */
export function initEditMode(previewId, dotNetRef) {
    disposeEditMode(previewId);
    const element = document.getElementById(previewId);
    if (!element) return;
    const handler = e => {
        const sample = e.target.closest("[data-evnobex-component]");
        if (!sample || !element.contains(sample)) return;
        e.preventDefault();
        e.stopPropagation();
        dotNetRef.invokeMethodAsync("OnComponentSelected", sample.dataset.evnobexComponent);
    };
    element.addEventListener("click", handler, true);
    editModes.set(previewId, { element, handler, owner: element.closest(".evnobex-tb")?.id });
}

export function disposeEditMode(previewId) {
    const mode = editModes.get(previewId);
    if (!mode) return;
    mode.element.removeEventListener("click", mode.handler, true);
    editModes.delete(previewId);
}

// ---- Files ----

function download(filename, blob) {
    const url = URL.createObjectURL(blob);
    const link = document.createElement("a");
    link.href = url;
    link.download = filename;
    document.body.appendChild(link);
    link.click();
    link.remove();
    setTimeout(() => URL.revokeObjectURL(url), 1000);
}

export function downloadFile(filename, mime, text) {
    download(filename, new Blob([text], { type: mime }));
}

export function downloadBase64(filename, mime, base64) {
    const binary = atob(base64);
    const bytes = new Uint8Array(binary.length);
    for (let i = 0; i < binary.length; i++) bytes[i] = binary.charCodeAt(i);
    download(filename, new Blob([bytes], { type: mime }));
}

/** Opens a file picker and hands the chosen file's name and text to the .NET method. */
export function triggerFileUpload(dotNetRef, methodName, accept) {
    const input = document.createElement("input");
    input.type = "file";
    input.accept = accept;
    input.addEventListener("change", async () => {
        const file = input.files?.[0];
        if (file) await dotNetRef.invokeMethodAsync(methodName, file.name, await file.text());
    });
    input.click();
}

// ---- Cleanup ----

/** Removes what the builder with this id left on the page: its styles and listeners. */
export function dispose(componentId) {
    document.querySelectorAll(`style[data-owner="${componentId}"]`).forEach(s => s.remove());
    document.getElementById("evnobex-tb-style-" + componentId)?.remove();
    const handler = fullScreenHandlers.get(componentId);
    if (handler) {
        document.removeEventListener("fullscreenchange", handler);
        fullScreenHandlers.delete(componentId);
    }
    for (const [previewId, mode] of editModes) {
        if (mode.owner === componentId) disposeEditMode(previewId);
    }
}
