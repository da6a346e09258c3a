// EvnobexLandingPage: drag and drop, inline editing and toolbars, panel and grid resizing, pickers,
// code editor helpers, view-mode tracking, standalone HTML export, the consent module and downloads.
//
// Everything that init* adds is kept per editor id, so that the matching dispose* removes exactly
// what it added and a second init* does not add it twice.

/** Per editor id: { id, root, dotNetRef, parts: Map(part name -> cleanup functions), ... }. */
const editors = new Map();
/** JS editor highlight listeners by textarea id: { textarea, paint, sync, owner }. */
const jsHighlights = new Map();

const SELECTED = "evnobex-lp-selected";
const HOVER_SYNC = "evnobex-lp-hover-sync";
const PICK_HOVER = "evnobex-lp-css-pick-hover";
const DROP_BEFORE = "evnobex-lp-drop-before";
const DROP_AFTER = "evnobex-lp-drop-after";
const DROP_TARGET = "evnobex-lp-drop-target";
const DRAGGING = "evnobex-lp-dragging";
const IN_VIEW = "evnobex-lp-in-view";
const FULLSCREEN = "evnobex-lp-fullscreen";

/** Editor chrome that never belongs to the page itself (export, HTML editor, popup snapshots). */
const CHROME = [
    ".evnobex-lp-drag-handle", ".evnobex-lp-format-toolbar", ".evnobex-lp-object-toolbar",
    ".evnobex-lp-section-overlay", ".evnobex-lp-edit-indicator", ".evnobex-lp-grid-resize-handle",
    ".evnobex-lp-grid-cell-hint", ".evnobex-lp-fmt-popover", ".evnobex-lp-image-placeholder",
    ".evnobex-lp-popup-preview"
].join(", ");
/** Classes the editor puts on page elements for a moment. */
const TRANSIENT = [SELECTED, HOVER_SYNC, "evnobex-lp-grid-cell-droptarget", DROP_BEFORE, DROP_AFTER,
    DROP_TARGET, PICK_HOVER, DRAGGING, IN_VIEW];
/** Clicks here are not "outside" clicks and must keep the text selection. */
const POPOVERS = ".evnobex-lp-format-toolbar, .evnobex-lp-object-toolbar, .evnobex-lp-fmt-popover, .evnobex-lp-right-panel";
const TOOLBARS = ".evnobex-lp-format-toolbar, .evnobex-lp-object-toolbar";

// ---- State and helpers ----

function getState(id) {
    let st = editors.get(id);
    if (!st) {
        st = { id, root: null, dotNetRef: null, parts: new Map() };
        editors.set(id, st);
    }
    return st;
}

function rootOf(st) {
    if (!st.root || !st.root.isConnected) st.root = document.getElementById(st.id);
    return st.root;
}

function previewOf(st) {
    const root = rootOf(st);
    return root ? root.querySelector(".evnobex-lp-preview") : null;
}

/** Calls a [JSInvokable] method; a circuit that is gone only makes the promise resolve to null. */
function call(st, method, ...args) {
    const ref = st && st.dotNetRef;
    if (!ref) return Promise.resolve(null);
    try {
        return ref.invokeMethodAsync(method, ...args).catch(() => null);
    } catch {
        return Promise.resolve(null);
    }
}

/**
 * Sends after the current event has finished, so that a Blazor handler of the same click (e.g. the
 * section wrapper's own selection) reaches .NET first and this, more precise, selection wins.
 */
function callLater(st, method, ...args) {
    setTimeout(() => call(st, method, ...args), 0);
}

function addCleanup(st, part, fn) {
    let list = st.parts.get(part);
    if (!list) st.parts.set(part, list = []);
    list.push(fn);
}

function on(st, part, target, type, handler, options) {
    target.addEventListener(type, handler, options);
    addCleanup(st, part, () => target.removeEventListener(type, handler, options));
}

function off(st, part) {
    const list = st.parts.get(part);
    if (!list) return;
    st.parts.delete(part);
    for (const fn of list.reverse()) {
        try { fn(); } catch { }
    }
}

function cssEscape(value) {
    const text = String(value ?? "");
    return typeof CSS !== "undefined" && CSS.escape ? CSS.escape(text) : text.replace(/["\\]/g, "\\$&");
}

function attrSel(name, value) {
    return `[${name}="${cssEscape(value)}"]`;
}

/** The form the C# writes its own selectors in: [name="value"]. */
function plainAttrSel(name, value) {
    return `[${name}="${String(value).replace(/\\/g, "\\\\").replace(/"/g, '\\"')}"]`;
}

/** Matches inside the preview; those in the popup preview overlay only when nothing else matches. */
function queryPreview(st, selector, all) {
    const scope = previewOf(st) || rootOf(st);
    if (!scope || !selector) return all ? [] : null;
    let list;
    try { list = [...scope.querySelectorAll(selector)]; } catch { return all ? [] : null; }
    const main = list.filter(el => !el.closest(".evnobex-lp-popup-preview"));
    if (main.length) list = main;
    return all ? list : (list[0] || null);
}

function asElement(node) {
    if (!node) return null;
    return node.nodeType === 1 ? node : node.parentElement;
}

function clamp(value, min, max) {
    return Math.min(max, Math.max(min, value));
}

function escapeHtml(text) {
    return String(text ?? "").replace(/&/g, "&amp;").replace(/</g, "&lt;").replace(/>/g, "&gt;");
}

function escapeAttr(text) {
    return escapeHtml(text).replace(/"/g, "&quot;");
}

/** Tracks one pointer drag on the document until release, cancel or Escape. */
function trackPointer(st, part, onMove, onEnd) {
    off(st, part);
    const body = document.body;
    const userSelect = body ? body.style.userSelect : "";
    if (body) body.style.userSelect = "none";
    let done = false;
    const finish = cancelled => e => {
        if (done) return;
        done = true;
        off(st, part);
        if (onEnd) onEnd(e, cancelled);
    };
    on(st, part, document, "pointermove", e => onMove(e));
    on(st, part, document, "pointerup", finish(false));
    on(st, part, document, "pointercancel", finish(true));
    on(st, part, document, "keydown", e => { if (e.key === "Escape") finish(true)(e); }, true);
    addCleanup(st, part, () => { if (body) body.style.userSelect = userSelect; });
}

// ---- Lifecycle ----

/** Keeps the .NET reference for the callbacks and the root element #id. */
export function init(id, dotNetRef) {
    const st = getState(id);
    st.dotNetRef = dotNetRef;
    st.root = document.getElementById(id);
    off(st, "base");
    if (!st.root) return;
    // A drag (section, sub-component, grid column) ends in a click on whatever lies under the
    // pointer; that click must not select or start editing.
    on(st, "base", st.root, "click", e => {
        if (st.suppressClick && Date.now() - st.suppressClick < 400) {
            st.suppressClick = 0;
            e.preventDefault();
            e.stopImmediatePropagation();
        }
    }, true);
}

/** Removes every listener and observer of this editor and releases the .NET reference. */
export function dispose(id) {
    const st = editors.get(id);
    if (!st) return;
    // The component is going away: end an edit session without calling back.
    if (st.edit) endEditing(st, false);
    for (const part of [...st.parts.keys()]) off(st, part);
    clearHover(st);
    markDrop(st, null);
    for (const [textareaId, h] of jsHighlights) {
        if (h.owner === id || !h.textarea.isConnected) {
            h.textarea.removeEventListener("input", h.paint);
            h.textarea.removeEventListener("scroll", h.sync);
            jsHighlights.delete(textareaId);
        }
    }
    const ref = st.dotNetRef;
    st.dotNetRef = null;
    editors.delete(id);
    try { if (ref && typeof ref.dispose === "function") ref.dispose(); } catch { }
}

// ---- Drag and drop in the preview ----

/**
 * Dragging a section's own handle over another section reorders sections; dragging a
 * sub-component's handle drops it into a section (at the pointer's place among its top-level
 * sub-components) or into a grid cell.
 */
export function initDragDrop(id) {
    const st = getState(id);
    off(st, "drag");
    const root = rootOf(st);
    if (!root) return;
    on(st, "drag", root, "pointerdown", e => {
        if (e.button !== 0 || !(e.target instanceof Element)) return;
        const handle = e.target.closest(".evnobex-lp-drag-handle");
        const preview = previewOf(st);
        if (!handle || !preview || !preview.contains(handle) || st.picking) return;
        const source = dragSourceOf(handle);
        if (!source) return;
        e.preventDefault();
        const startX = e.clientX, startY = e.clientY;
        let started = false;
        let target = null;
        trackPointer(st, "dragMove", ev => {
            if (!started) {
                if (Math.hypot(ev.clientX - startX, ev.clientY - startY) < 4) return;
                started = true;
                if (st.edit) endEditing(st, true);
                source.el.classList.add(DRAGGING);
            }
            target = dropTargetAt(st, source, ev.clientX, ev.clientY);
            markDrop(st, target);
        }, (ev, cancelled) => {
            source.el.classList.remove(DRAGGING);
            markDrop(st, null);
            if (!started) return;
            st.suppressClick = Date.now();
            if (!cancelled && target) commitDrop(st, source, target);
        });
    });
    addCleanup(st, "drag", () => { off(st, "dragMove"); markDrop(st, null); });
}

function sectionWrapperOf(el) {
    return el ? el.closest(".evnobex-lp-section[data-section-id]") || el.closest("[data-section-id]") : null;
}

/** Text, Grid, Image and Button may go anywhere; cards stay in their own section. */
function isBlockSub(sub) {
    return sub.matches(".evnobex-lp-text-block[data-field-key='content'], .evnobex-lp-grid-block, .evnobex-lp-image-block")
        || !!(sub.parentElement && sub.parentElement.classList.contains("evnobex-lp-button-row"));
}

function dragSourceOf(handle) {
    const parent = handle.parentElement;
    if (handle.classList.contains("evnobex-lp-section-drag-handle")
        || (parent && parent.hasAttribute("data-section-id") && !parent.hasAttribute("data-subcomponent-id"))) {
        const section = sectionWrapperOf(handle);
        return section ? { kind: "section", el: section, id: section.getAttribute("data-section-id") } : null;
    }
    const sub = handle.closest("[data-subcomponent-id]");
    const section = sub ? sectionWrapperOf(sub) : null;
    if (!sub || !section) return null;
    return {
        kind: "sub", el: sub, id: sub.getAttribute("data-subcomponent-id"), sectionEl: section,
        isGrid: sub.classList.contains("evnobex-lp-grid-block"), isCard: !isBlockSub(sub)
    };
}

/** The section's sub-components that sit in no other sub-component, once per id, in page order. */
function topLevelSubs(section) {
    const seen = new Set();
    const list = [];
    for (const el of section.querySelectorAll("[data-subcomponent-id]")) {
        const owner = el.parentElement ? el.parentElement.closest("[data-subcomponent-id], [data-section-id]") : null;
        if (owner !== section) continue;
        const subId = el.getAttribute("data-subcomponent-id");
        if (seen.has(subId)) continue;
        seen.add(subId);
        list.push(el);
    }
    return list;
}

function dropTargetAt(st, source, x, y) {
    const preview = previewOf(st);
    const hit = document.elementFromPoint(x, y);
    if (!hit || !preview || !preview.contains(hit)) return null;
    if (source.kind === "section") {
        const section = sectionWrapperOf(hit);
        if (!section || section === source.el) return null;
        const r = section.getBoundingClientRect();
        return { kind: "section", el: section, id: section.getAttribute("data-section-id"), before: y < r.top + r.height / 2 };
    }
    if (!source.isGrid && !source.isCard) {
        const cell = hit.closest(".evnobex-lp-grid-cell[data-grid-id]");
        const cellSection = cell ? sectionWrapperOf(cell) : null;
        if (cell && cellSection && !source.el.contains(cell)) {
            return {
                kind: "cell", el: cell, sectionId: cellSection.getAttribute("data-section-id"),
                gridId: cell.getAttribute("data-grid-id"), cellIndex: parseInt(cell.getAttribute("data-cell-index"), 10) || 0
            };
        }
    }
    const section = sectionWrapperOf(hit);
    if (!section || (source.isCard && section !== source.sectionEl)) return null;
    const subs = topLevelSubs(section).filter(s => s.getAttribute("data-subcomponent-id") !== source.id);
    let index = subs.length;
    for (let i = 0; i < subs.length; i++) {
        const r = subs[i].getBoundingClientRect();
        if (y < r.top || (y <= r.bottom && x < r.left + r.width / 2)) { index = i; break; }
    }
    return { kind: "sub", el: section, sectionId: section.getAttribute("data-section-id"), index, subs };
}

function markDrop(st, target) {
    for (const el of st.dropMarks || []) el.classList.remove(DROP_BEFORE, DROP_AFTER, DROP_TARGET);
    st.dropMarks = [];
    if (!target) return;
    let el, cls;
    if (target.kind === "section") { el = target.el; cls = target.before ? DROP_BEFORE : DROP_AFTER; }
    else if (target.kind === "cell" || target.subs.length === 0) { el = target.el; cls = DROP_TARGET; }
    else if (target.index < target.subs.length) { el = target.subs[target.index]; cls = DROP_BEFORE; }
    else { el = target.subs[target.subs.length - 1]; cls = DROP_AFTER; }
    el.classList.add(cls);
    st.dropMarks = [el];
}

function commitDrop(st, source, target) {
    if (target.kind === "section") {
        call(st, "OnSectionReordered", source.id, target.id, target.before);
    } else if (target.kind === "cell") {
        call(st, "MoveSubComponentToCell", source.id, target.sectionId, target.gridId, target.cellIndex);
    } else {
        if (target.el === source.sectionEl) {
            // Dropped where it already is: nothing to move.
            const current = topLevelSubs(target.el).findIndex(s => s.getAttribute("data-subcomponent-id") === source.id);
            if (current >= 0 && current === target.index) return;
        }
        call(st, "MoveSubComponent", source.id, target.sectionId, target.index);
    }
}

// ---- Grid column resizing ----

/** Places the column handles of every resizable grid on its column gaps and lets them be dragged. */
export function setupGridResizeHandlers(id) {
    const st = getState(id);
    const root = rootOf(st);
    if (!root) return;
    if (!st.parts.has("grid")) {
        on(st, "grid", root, "pointerdown", e => startGridResize(st, e));
        on(st, "grid", window, "resize", () => layoutGridHandles(st));
        addCleanup(st, "grid", () => off(st, "gridMove"));
    }
    layoutGridHandles(st);
}

function gridCells(grid) {
    return [...grid.children].filter(c => c.classList.contains("evnobex-lp-grid-cell"));
}

function gridHandles(grid) {
    return [...grid.children].filter(c => c.classList.contains("evnobex-lp-grid-resize-handle"));
}

function layoutGridHandles(st) {
    for (const grid of queryPreview(st, ".evnobex-lp-grid-block[data-grid-resize='true']", true)) {
        const handles = gridHandles(grid);
        const cells = gridCells(grid).slice(0, handles.length + 1);
        const gr = grid.getBoundingClientRect();
        for (const h of handles) {
            const i = parseInt(h.getAttribute("data-handle-index"), 10);
            const a = cells[i], b = cells[i + 1];
            if (!a || !b) { h.style.display = "none"; continue; }
            const x = (a.getBoundingClientRect().right + b.getBoundingClientRect().left) / 2 - gr.left - grid.clientLeft;
            h.style.position = "absolute";
            h.style.top = "0";
            h.style.bottom = "0";
            h.style.width = "8px";
            h.style.left = (x - 4) + "px";
            h.style.cursor = "col-resize";
            h.style.zIndex = "2";
            h.style.display = "";
        }
    }
}

/** Column shares in percent, from the inline "50fr 50fr" or else from the cells' widths. */
function readGridPercents(grid) {
    const columns = gridHandles(grid).length + 1;
    const fr = (grid.style.gridTemplateColumns || "").trim().split(/\s+/)
        .map(t => /^(\d*\.?\d+)fr$/.exec(t)).filter(Boolean).map(m => parseFloat(m[1]));
    let widths = fr.length === columns && fr.every(v => v > 0) ? fr
        : gridCells(grid).slice(0, columns).map(c => c.getBoundingClientRect().width);
    if (widths.length !== columns || !widths.some(v => v > 0)) widths = new Array(columns).fill(1);
    const sum = widths.reduce((a, b) => a + b, 0);
    return widths.map(v => v * 100 / sum);
}

/** "p1,p2,…" with one decimal at most, summing to exactly 100. */
function percentCsv(values) {
    const r = values.map(v => Math.round(v * 10) / 10);
    const others = r.slice(0, -1).reduce((a, b) => a + b, 0);
    r[r.length - 1] = Math.round((100 - others) * 10) / 10;
    return r.map(v => String(v)).join(",");
}

function startGridResize(st, e) {
    if (e.button !== 0 || !(e.target instanceof Element)) return;
    const handle = e.target.closest(".evnobex-lp-grid-resize-handle[data-handle-index]");
    const grid = handle ? handle.closest(".evnobex-lp-grid-block[data-subcomponent-id]") : null;
    if (!grid) return;
    const i = parseInt(handle.getAttribute("data-handle-index"), 10);
    const start = readGridPercents(grid);
    if (!(i >= 0) || i + 1 >= start.length) return;
    e.preventDefault();
    if (st.edit) endEditing(st, true);
    const cells = gridCells(grid).slice(0, start.length);
    const total = cells.reduce((s, c) => s + c.getBoundingClientRect().width, 0) || grid.clientWidth || 1;
    const pair = start[i] + start[i + 1];
    const min = Math.min(5, pair / 2);
    const original = grid.style.gridTemplateColumns;
    const startX = e.clientX;
    let current = start;
    trackPointer(st, "gridMove", ev => {
        const a = clamp(start[i] + (ev.clientX - startX) / total * 100, min, pair - min);
        current = start.slice();
        current[i] = a;
        current[i + 1] = pair - a;
        grid.style.gridTemplateColumns = current.map(p => p.toFixed(3) + "fr").join(" ");
        layoutGridHandles(st);
    }, (ev, cancelled) => {
        const csv = percentCsv(current);
        if (cancelled || csv === percentCsv(start)) {
            grid.style.gridTemplateColumns = original;
            layoutGridHandles(st);
            return;
        }
        st.suppressClick = Date.now();
        call(st, "UpdateGridColumnWidths", grid.getAttribute("data-subcomponent-id"), csv);
    });
}

// ---- Side panels ----

/** The handles on the side panels' inner edges set the panels' widths (180–640 px). */
export function initPanelResize(id) {
    const st = getState(id);
    off(st, "panel");
    const root = rootOf(st);
    if (!root) return;
    on(st, "panel", root, "pointerdown", e => {
        if (e.button !== 0 || !(e.target instanceof Element)) return;
        const handle = e.target.closest(".evnobex-lp-panel-resize[data-panel]");
        if (!handle || !root.contains(handle)) return;
        const right = handle.getAttribute("data-panel") === "right";
        const panel = handle.closest(right ? ".evnobex-lp-right-panel" : ".evnobex-lp-left-panel")
            || root.querySelector(right ? ".evnobex-lp-right-panel" : ".evnobex-lp-left-panel");
        if (!panel) return;
        e.preventDefault();
        const startX = e.clientX;
        const startWidth = panel.getBoundingClientRect().width;
        trackPointer(st, "panelMove", ev => {
            const dx = ev.clientX - startX;
            panel.style.width = clamp(right ? startWidth - dx : startWidth + dx, 180, 640) + "px";
        });
    });
    addCleanup(st, "panel", () => off(st, "panelMove"));
}

export function disposePanelResize(id) {
    const st = editors.get(id);
    if (st) off(st, "panel");
}

/** The handle on the layout tree's top edge sets its height (120 px to 85% of the left panel). */
export function initSectionsPanelResize(id) {
    const st = getState(id);
    off(st, "sections");
    const root = rootOf(st);
    if (!root) return;
    on(st, "sections", root, "pointerdown", e => {
        if (e.button !== 0 || !(e.target instanceof Element)) return;
        const handle = e.target.closest(".evnobex-lp-sections-resize");
        if (!handle || !root.contains(handle)) return;
        const left = handle.closest(".evnobex-lp-left-panel") || root.querySelector(".evnobex-lp-left-panel");
        const tree = handle.closest(".evnobex-lp-sections-panel")
            || (left || root).querySelector(".evnobex-lp-sections-panel");
        if (!tree) return;
        e.preventDefault();
        const startY = e.clientY;
        const startHeight = tree.getBoundingClientRect().height;
        trackPointer(st, "sectionsMove", ev => {
            const max = Math.max(120, (left ? left.clientHeight : window.innerHeight) * 0.85);
            tree.style.height = clamp(startHeight - (ev.clientY - startY), 120, max) + "px";
        });
    });
    addCleanup(st, "sections", () => off(st, "sectionsMove"));
}

export function disposeSectionsPanelResize(id) {
    const st = editors.get(id);
    if (st) off(st, "sections");
}

/** Hovering a layout-tree row outlines its section or sub-component in the preview. */
export function initSidebarHoverSync(id) {
    const st = getState(id);
    off(st, "hover");
    const root = rootOf(st);
    if (!root) return;
    on(st, "hover", root, "mouseover", e => {
        const row = e.target instanceof Element ? e.target.closest("[data-tree-id]") : null;
        if (!row || row === st.hoverRow) return;
        clearHover(st);
        const treeId = row.getAttribute("data-tree-id");
        if (!treeId) return;
        st.hoverRow = row;
        st.hoverEls = queryPreview(st, `${attrSel("data-section-id", treeId)}, ${attrSel("data-subcomponent-id", treeId)}`, true);
        st.hoverEls.forEach(el => el.classList.add(HOVER_SYNC));
    });
    on(st, "hover", root, "mouseout", e => {
        if (!st.hoverRow) return;
        if (e.relatedTarget instanceof Node && st.hoverRow.contains(e.relatedTarget)) return;
        clearHover(st);
    });
    addCleanup(st, "hover", () => clearHover(st));
}

function clearHover(st) {
    for (const el of st.hoverEls || []) el.classList.remove(HOVER_SYNC);
    st.hoverEls = [];
    st.hoverRow = null;
}

// ---- Keyboard ----

const SHORTCUT_KEYS = new Set(["z", "y", "s", "o", "n", "e", ",", "f"]);

function shortcutKey(e) {
    let key = e.key && e.key.length === 1 ? e.key.toLowerCase() : "";
    if (!SHORTCUT_KEYS.has(key)) {
        // Shift+, gives "<", and other keyboard layouts give other letters: use the key's place.
        if (e.code === "Comma") key = ",";
        else if (/^Key[A-Z]$/.test(e.code || "")) key = e.code.slice(3).toLowerCase();
    }
    return SHORTCUT_KEYS.has(key) ? key : null;
}

function isTypingTarget(t) {
    const el = asElement(t);
    return !!el && (el.isContentEditable || !!el.closest("input, textarea, select, [contenteditable='true'], [contenteditable='']"));
}

/** Ctrl/⌘ + z y s o n e , f → OnKeyDown(key, ctrl, shift); plain typing and field undo stay with the browser. */
export function initKeyboard(id) {
    const st = getState(id);
    off(st, "keyboard");
    on(st, "keyboard", document, "keydown", e => {
        if (!(e.ctrlKey || e.metaKey) || e.altKey) return;
        const key = shortcutKey(e);
        if (!key) return;
        const root = rootOf(st);
        const t = e.target;
        // Focus in another part of the host page: the shortcut is not this editor's.
        if (root && t instanceof Node && t !== document.body && t !== document.documentElement && !root.contains(t)) return;
        if (key === "f" && !e.shiftKey) return; // the browser's find
        if ((key === "z" || key === "y") && isTypingTarget(t)) return; // the field's own undo/redo
        e.preventDefault();
        // The edited text goes to .NET before the shortcut acts on the document (save, mode, …).
        if (st.edit) endEditing(st, true);
        call(st, "OnKeyDown", key, true, e.shiftKey);
    });
}

export function disposeKeyboard(id) {
    const st = editors.get(id);
    if (st) off(st, "keyboard");
}

// ---- Inline editing ----

function fieldLoc(el) {
    const section = el.closest("[data-section-id]");
    const sub = el.closest("[data-subcomponent-id]");
    return {
        sectionId: section ? section.getAttribute("data-section-id") : "",
        fieldKey: el.getAttribute("data-field-key") || "",
        subId: sub && section && section.contains(sub) ? sub.getAttribute("data-subcomponent-id") : null
    };
}

/** The field element for a location, looked up again because a render may have replaced it. */
function findField(st, loc) {
    if (!loc) return null;
    for (const section of queryPreview(st, attrSel("data-section-id", loc.sectionId), true)) {
        for (const el of section.querySelectorAll(attrSel("data-field-key", loc.fieldKey))) {
            const l = fieldLoc(el);
            if (l.sectionId === loc.sectionId && (l.subId || null) === (loc.subId || null)) return el;
        }
    }
    return null;
}

function isListField(el) {
    return el.tagName === "UL" || el.tagName === "OL";
}

/** A Text block: its content is HTML (rendered as markup); every other field is plain text. */
function isMarkupField(el) {
    return el.getAttribute("data-field-key") === "content"
        && (el.hasAttribute("data-subcomponent-id") || el.classList.contains("evnobex-lp-text-block"));
}

/** innerHTML with the editor chrome stripped. */
function cleanInnerHtml(el) {
    return stripChrome(el.cloneNode(true)).innerHTML;
}

/** The text as shown: line breaks from <br> and blocks, no drag handle, no non-breaking spaces. */
function displayText(el) {
    const copy = el.cloneNode(true);
    copy.querySelectorAll(".evnobex-lp-drag-handle").forEach(n => n.remove());
    copy.querySelectorAll("br").forEach(n => n.replaceWith("\n"));
    copy.querySelectorAll("div, p, li").forEach(n => n.prepend("\n"));
    return copy.textContent.replace(/\u00a0/g, " ").replace(/^\n+/, "").replace(/\n+$/, "");
}

/**
 * The value the model stores for the field, in the form its renderer reads: HTML for a Text block,
 * one line per item for the pricing feature list, plain text for the rest (they are rendered as
 * text, so HTML would show up as tags).
 */
function fieldValue(el) {
    if (isListField(el)) {
        return [...el.querySelectorAll("li")].map(li => li.textContent.replace(/\u00a0/g, " ").trim())
            .filter(Boolean).join("\n");
    }
    if (isMarkupField(el)) return cleanInnerHtml(el);
    let text = displayText(el);
    // The testimonial renderer adds the quotation marks itself.
    if (el.classList.contains("evnobex-lp-text-block--testimonial-quote")) text = text.replace(/^"/, "").replace(/"$/, "");
    return text;
}

/** The field's own child nodes as Blazor rendered them, taken before the user or a command changes them. */
function snapshotField(el) {
    const tracked = [...el.childNodes];
    return { tracked, textNode: tracked.find(n => n.nodeType === 3) || null };
}

/**
 * Puts the field's top-level nodes back the way Blazor knows them before the new value is sent,
 * because the render that follows removes exactly those nodes: nodes the user created at that level
 * would stay as duplicates, and nodes the user deleted would break the removal. A plain-text field
 * keeps the new text in Blazor's own text node, so nothing flickers.
 */
function reconcileField(el, snap) {
    if (!snap || isListField(el)) return;
    const keep = new Set(snap.tracked);
    const strays = [...el.childNodes].filter(n => !keep.has(n));
    const missing = snap.tracked.some(n => n.parentNode !== el);
    const text = !isMarkupField(el) && snap.textNode ? displayText(el) : null;
    if (!strays.length && !missing && text === null) return;
    if (!isMarkupField(el) && !snap.textNode) return; // nothing of Blazor's to keep in step
    strays.forEach(n => n.remove());
    let prev = null;
    for (const n of snap.tracked) {
        if (n.parentNode !== el) {
            if (prev && prev.parentNode === el) prev.after(n);
            else el.prepend(n);
        }
        prev = n;
    }
    if (text !== null) snap.textNode.data = text;
}

function inHandle(node) {
    return !!(node.parentElement && node.parentElement.closest(".evnobex-lp-drag-handle"));
}

/** Characters of the field's text (drag handle left out) before the boundary point (node, offset). */
function textOffset(el, node, offset) {
    const point = document.createRange();
    try { point.setStart(node, offset); } catch { return 0; }
    const walker = document.createTreeWalker(el, NodeFilter.SHOW_TEXT);
    let total = 0;
    while (walker.nextNode()) {
        const n = walker.currentNode;
        if (inHandle(n)) continue;
        if (n === node) return total + offset;
        if (point.comparePoint(n, n.data.length) > 0) break;
        total += n.data.length;
    }
    return total;
}

/** The selection inside el as character offsets, or null. */
function selectionOffsets(el) {
    const sel = window.getSelection();
    if (!sel || !sel.rangeCount) return null;
    const r = sel.getRangeAt(0);
    if (!el.contains(r.startContainer) || !el.contains(r.endContainer)) return null;
    return { start: textOffset(el, r.startContainer, r.startOffset), end: textOffset(el, r.endContainer, r.endOffset) };
}

function pointAt(el, offset) {
    const walker = document.createTreeWalker(el, NodeFilter.SHOW_TEXT);
    let left = Math.max(0, offset);
    let last = null;
    while (walker.nextNode()) {
        const n = walker.currentNode;
        if (inHandle(n)) continue;
        last = n;
        if (left <= n.data.length) return { node: n, offset: left };
        left -= n.data.length;
    }
    return last ? { node: last, offset: last.data.length } : { node: el, offset: el.childNodes.length };
}

function selectOffsets(el, start, end) {
    const a = pointAt(el, start), b = pointAt(el, end);
    const range = document.createRange();
    range.setStart(a.node, a.offset);
    range.setEnd(b.node, b.offset);
    const sel = window.getSelection();
    sel.removeAllRanges();
    sel.addRange(range);
    return range;
}

/** Selects the field's whole content, drag handle left out. */
function selectAllOf(el) {
    const end = pointAt(el, Number.MAX_SAFE_INTEGER);
    selectOffsets(el, 0, textOffset(el, end.node, end.offset));
}

function caretRangeAt(x, y) {
    if (document.caretRangeFromPoint) return document.caretRangeFromPoint(x, y);
    if (document.caretPositionFromPoint) {
        const p = document.caretPositionFromPoint(x, y);
        if (!p) return null;
        const r = document.createRange();
        r.setStart(p.offsetNode, p.offset);
        r.collapse(true);
        return r;
    }
    return null;
}

/** Outlines the selected sub-component (the markup outlines sections itself). */
function markSelected(st, subEl) {
    const preview = previewOf(st);
    if (!preview) return;
    for (const el of preview.querySelectorAll(`[data-subcomponent-id].${SELECTED}`)) {
        if (el !== subEl) el.classList.remove(SELECTED);
    }
    if (subEl) subEl.classList.add(SELECTED);
}

/**
 * A click on a [data-field-key] element edits it in place, an image selects its image field, any
 * other sub-component is selected; mousedowns outside the popovers close them; links do not navigate.
 */
export function initInlineEditing(id) {
    const st = getState(id);
    off(st, "inline");
    const root = rootOf(st);
    if (!root) return;
    on(st, "inline", document, "mousedown", e => {
        const t = e.target instanceof Element ? e.target : null;
        if (t && t.closest(POPOVERS)) {
            // Toolbar buttons keep the focus (and so the text selection) in the edited field.
            if (t.closest(TOOLBARS) && t.closest("button, [role='button']")
                && !t.closest("input, select, textarea, .evnobex-lp-fmt-popover")) {
                e.preventDefault();
            }
            return;
        }
        if (st.toolbarShown && !st.edit) {
            st.toolbarShown = false;
            call(st, "OnTextSelectionChanged", st.toolbarLeft || 0, st.toolbarTop || 0, false);
        }
        call(st, "ClosePopovers");
    }, true);
    on(st, "inline", root, "click", e => onPreviewClick(st, e));
    on(st, "inline", root, "focusout", e => {
        const ed = st.edit;
        if (!ed || e.target !== ed.el) return;
        const to = e.relatedTarget instanceof Element ? e.relatedTarget : null;
        if (to && ed.el.contains(to)) return;
        // Focus going to a toolbar control (colour, size) keeps the text toolbar that holds it.
        endEditing(st, true, !!(to && to.closest(POPOVERS)));
    });
    on(st, "inline", root, "keydown", e => {
        if (st.edit && e.key === "Escape" && st.edit.el.contains(e.target)) {
            const el = st.edit.el;
            endEditing(st, true);
            el.blur();
        }
    });
    on(st, "inline", document, "selectionchange", () => {
        if (!st.edit || st.selectionFrame) return;
        st.selectionFrame = requestAnimationFrame(() => { st.selectionFrame = 0; reportSelection(st); });
    });
    addCleanup(st, "inline", () => {
        if (st.selectionFrame) cancelAnimationFrame(st.selectionFrame);
        st.selectionFrame = 0;
        if (st.edit) endEditing(st, true);
        markSelected(st, null);
    });
}

export function disposeInlineEditing(id) {
    const st = editors.get(id);
    if (st) off(st, "inline");
}

function onPreviewClick(st, e) {
    const t = e.target instanceof Element ? e.target : null;
    const preview = previewOf(st);
    if (!t || !preview || !preview.contains(t) || st.picking) return;
    if (t.closest(".evnobex-lp-format-toolbar, .evnobex-lp-object-toolbar, .evnobex-lp-fmt-popover, .evnobex-lp-grid-resize-handle")) return;
    // Edit mode: links in the page do not navigate.
    if (t.closest("a[href]")) e.preventDefault();
    const section = t.closest("[data-section-id]");
    if (!section) return;
    const sectionId = section.getAttribute("data-section-id");
    const subEl = t.closest("[data-subcomponent-id]");
    const subId = subEl && section.contains(subEl) ? subEl.getAttribute("data-subcomponent-id") : null;

    const handle = t.closest(".evnobex-lp-drag-handle");
    if (handle) {
        if (subId && !handle.classList.contains("evnobex-lp-section-drag-handle")) {
            if (st.edit && !st.edit.el.contains(handle)) endEditing(st, true);
            markSelected(st, subEl);
            callLater(st, "OnFieldSelected", sectionId, "", subId);
        }
        return;
    }

    const img = t.closest("img[data-image-field-key]");
    if (img) {
        if (st.edit) endEditing(st, true);
        markSelected(st, subEl);
        callLater(st, "OnImageSelected", sectionId, img.getAttribute("data-image-field-key"), subId || "");
        return;
    }

    const field = t.closest("[data-field-key]");
    if (field && section.contains(field)) {
        if (st.edit && st.edit.el === field) return; // already editing: the click only moves the caret
        startEditing(st, field, e);
        markSelected(st, subEl);
        const loc = st.edit ? st.edit.loc : fieldLoc(field);
        callLater(st, "OnInlineEditStarted", loc.sectionId, loc.fieldKey, loc.subId);
        return;
    }

    if (st.edit) endEditing(st, true);
    if (subEl) {
        markSelected(st, subEl);
        const inner = subEl.querySelector("img[data-image-field-key]");
        const imageKey = inner ? inner.getAttribute("data-image-field-key")
            : subEl.classList.contains("evnobex-lp-image-block") ? "src" : null;
        if (imageKey) callLater(st, "OnImageSelected", sectionId, imageKey, subId);
        else callLater(st, "OnFieldSelected", sectionId, "", subId);
    } else {
        markSelected(st, null);
    }
}

function startEditing(st, el, e) {
    if (st.edit) endEditing(st, true);
    const loc = fieldLoc(el);
    // snap: the nodes Blazor rendered; sent: the value .NET has.
    const ed = { el, loc, snap: snapshotField(el), sent: fieldValue(el) };
    st.edit = ed;
    el.setAttribute("contenteditable", "true");
    for (const h of el.querySelectorAll(".evnobex-lp-drag-handle")) h.setAttribute("contenteditable", "false");
    try { el.focus({ preventScroll: true }); } catch { el.focus(); }
    const range = e ? caretRangeAt(e.clientX, e.clientY) : null;
    if (range && el.contains(range.startContainer)) {
        const sel = window.getSelection();
        sel.removeAllRanges();
        sel.addRange(range);
    }
    st.lastSel = { loc, ...(selectionOffsets(el) || { start: 0, end: 0 }) };
}

/**
 * Ends the edit session; with commit, a changed value goes to .NET (Blazor-safe, see reconcileField).
 * keepToolbar leaves the text toolbar up (its colour or size control has the focus now).
 */
function endEditing(st, commit, keepToolbar) {
    const ed = st.edit;
    if (!ed) return;
    st.edit = null;
    const el = ed.el;
    const offsets = el.isConnected ? selectionOffsets(el) : null;
    if (offsets) st.lastSel = { loc: ed.loc, ...offsets };
    el.removeAttribute("contenteditable");
    for (const h of el.querySelectorAll(".evnobex-lp-drag-handle[contenteditable]")) h.removeAttribute("contenteditable");
    if (st.toolbarShown && !keepToolbar) {
        st.toolbarShown = false;
        if (commit) call(st, "OnTextSelectionChanged", st.toolbarLeft || 0, st.toolbarTop || 0, false);
    }
    if (!commit || !el.isConnected) return;
    // A render may have reused the element for another field (e.g. after a move): then it is not ours.
    const now = fieldLoc(el);
    if (now.sectionId !== ed.loc.sectionId || now.fieldKey !== ed.loc.fieldKey || (now.subId || null) !== (ed.loc.subId || null)) return;
    const value = fieldValue(el);
    if (value === ed.sent) return;
    reconcileField(el, ed.snap);
    call(st, "OnInlineTextChanged", ed.loc.sectionId, ed.loc.fieldKey, value, ed.loc.subId);
}

/** Text toolbar: just above a non-empty selection, in the preview's scrolled coordinates. */
function reportSelection(st) {
    const ed = st.edit;
    if (!ed) return;
    const sel = window.getSelection();
    const offsets = selectionOffsets(ed.el);
    if (offsets) st.lastSel = { loc: ed.loc, ...offsets };
    let shown = false;
    let left = st.toolbarLeft || 0, top = st.toolbarTop || 0;
    const preview = previewOf(st);
    if (offsets && offsets.start !== offsets.end && preview && sel.rangeCount) {
        const rect = sel.getRangeAt(0).getBoundingClientRect();
        if (rect.width || rect.height) {
            const pr = preview.getBoundingClientRect();
            const bar = preview.querySelector(".evnobex-lp-text-toolbar");
            const barHeight = bar && bar.offsetHeight ? bar.offsetHeight : 40;
            left = Math.max(0, Math.round(rect.left - pr.left + preview.scrollLeft));
            top = Math.max(0, Math.round(rect.top - pr.top + preview.scrollTop - barHeight - 8));
            shown = true;
        }
    }
    if (shown === !!st.toolbarShown && (!shown || (left === st.toolbarLeft && top === st.toolbarTop))) return;
    st.toolbarShown = shown;
    st.toolbarLeft = left;
    st.toolbarTop = top;
    call(st, "OnTextSelectionChanged", left, top, shown);
}

// ---- Formatting ----

/** Runs an editing command on the current selection; fontSize takes a CSS size ("18px", or "18" for px). */
function runCommand(el, command, value) {
    if (command === "fontSize") {
        const raw = String(value ?? "").trim();
        const size = /^\d+(\.\d+)?$/.test(raw) ? raw + "px" : raw;
        document.execCommand("styleWithCSS", false, false);
        document.execCommand("fontSize", false, "7");
        const spans = [];
        for (const font of el.querySelectorAll("font[size='7']")) {
            const span = document.createElement("span");
            span.style.fontSize = size;
            while (font.firstChild) span.appendChild(font.firstChild);
            font.replaceWith(span);
            spans.push(span);
        }
        for (const span of el.querySelectorAll("span[style*='xxx-large']")) {
            span.style.fontSize = size;
            spans.push(span);
        }
        if (spans.length) {
            const range = document.createRange();
            range.setStartBefore(spans[0]);
            range.setEndAfter(spans[spans.length - 1]);
            const sel = window.getSelection();
            sel.removeAllRanges();
            sel.addRange(range);
        }
        return;
    }
    if (command === "foreColor" || command === "backColor" || command === "hiliteColor") {
        document.execCommand("styleWithCSS", false, true);
        document.execCommand(command, false, value);
        document.execCommand("styleWithCSS", false, false);
        return;
    }
    document.execCommand(command, false, value === "" || value == null ? null : value);
}

/** The field a toolbar command is for: the one being edited, else the last selection, else the selected sub-component. */
function formatTarget(st, preferSaved) {
    const ed = st.edit;
    if (ed && !preferSaved && selectionOffsets(ed.el)) return { el: ed.el, loc: ed.loc, offsets: null, live: true };
    const preview = previewOf(st);
    const selectedSub = preview ? preview.querySelector(`[data-subcomponent-id].${SELECTED}`) : null;
    const selectedSubId = selectedSub ? selectedSub.getAttribute("data-subcomponent-id") : null;
    const saved = (preferSaved && st.saved) || st.lastSel;
    if (saved && (!selectedSubId || saved.loc.subId === selectedSubId)) {
        const el = findField(st, saved.loc);
        if (el) return { el, loc: saved.loc, offsets: { start: saved.start, end: saved.end }, live: ed && ed.el === el };
    }
    if (selectedSub) {
        const el = selectedSub.hasAttribute("data-field-key") ? selectedSub : selectedSub.querySelector("[data-field-key]");
        if (el) return { el, loc: fieldLoc(el), offsets: null, live: ed && ed.el === el };
    }
    return null;
}

/**
 * Applies a command to a field. In the field being edited it acts on the live selection and the
 * value goes to .NET when the session ends (a render of the field while it is edited would move the
 * caret); anywhere else the selection is restored first and the value is sent at once.
 */
function formatField(st, command, value, preferSaved) {
    const target = formatTarget(st, preferSaved);
    if (!target) return;
    const el = target.el;
    const sel = window.getSelection();
    if (target.live && st.edit && st.edit.el === el) {
        if (target.offsets) selectOffsets(el, target.offsets.start, target.offsets.end);
        else if (!selectionOffsets(el)) selectAllOf(el);
        if (sel.isCollapsed && (command === "fontSize" || command === "foreColor")) selectAllOf(el);
        runCommand(el, command, value);
        const offsets = selectionOffsets(el);
        if (offsets) st.lastSel = { loc: st.edit.loc, ...offsets };
        return;
    }
    const previousFocus = document.activeElement;
    const snap = snapshotField(el);
    el.setAttribute("contenteditable", "true");
    try { el.focus({ preventScroll: true }); } catch { }
    if (target.offsets && target.offsets.start !== target.offsets.end) selectOffsets(el, target.offsets.start, target.offsets.end);
    else selectAllOf(el);
    const before = fieldValue(el);
    runCommand(el, command, value);
    const offsets = selectionOffsets(el);
    if (offsets) {
        st.lastSel = { loc: target.loc, ...offsets };
        if (preferSaved && st.saved) st.saved = { loc: target.loc, ...offsets };
    }
    el.removeAttribute("contenteditable");
    const after = fieldValue(el);
    reconcileField(el, snap);
    if (previousFocus && previousFocus !== el && previousFocus.isConnected && typeof previousFocus.focus === "function") {
        try { previousFocus.focus({ preventScroll: true }); } catch { }
    }
    if (after !== before) call(st, "OnInlineTextChanged", target.loc.sectionId, target.loc.fieldKey, after, target.loc.subId);
}

/** Bold, italic, underline, lists, … on the current selection of the edited field. */
export function formatElementSelection(id, command, value) {
    const st = editors.get(id);
    if (st && command) formatField(st, command, value, false);
}

/** Remembers the selection before a colour picker or size control takes the focus. */
export function saveSelection(id) {
    const st = editors.get(id);
    if (!st) return;
    const offsets = st.edit ? selectionOffsets(st.edit.el) : null;
    st.saved = offsets ? { loc: st.edit.loc, ...offsets } : (st.lastSel ? { ...st.lastSel } : null);
}

/** Restores the saved selection and applies foreColor / fontSize to it. */
export function restoreAndFormat(id, command, value) {
    const st = editors.get(id);
    if (st && command) formatField(st, command, value, true);
}

/** Sets the font size of a Text sub-component's text and reports its new content. */
export function applyFontSizeToSubComponent(id, subComponentId, cssValue) {
    const st = editors.get(id);
    if (!st || !cssValue) return;
    const sub = queryPreview(st, attrSel("data-subcomponent-id", subComponentId));
    const el = sub ? (sub.hasAttribute("data-field-key") ? sub : sub.querySelector("[data-field-key]")) : null;
    if (!el) return;
    const editing = st.edit && st.edit.el === el;
    const snap = editing ? null : snapshotField(el);
    const before = fieldValue(el);
    for (const n of el.querySelectorAll("[style]")) {
        if (!n.style.fontSize || n.closest(".evnobex-lp-drag-handle")) continue;
        n.style.removeProperty("font-size");
        if (!n.getAttribute("style").trim()) n.removeAttribute("style");
    }
    for (const f of el.querySelectorAll("font[size]")) f.removeAttribute("size");
    const nodes = [...el.childNodes].filter(n =>
        !(n.nodeType === 1 && n.classList.contains("evnobex-lp-drag-handle"))
        && !(n.nodeType === 3 && !n.data.trim()) && n.nodeType !== 8);
    const blocks = /^(H[1-6]|P|DIV|UL|OL|BLOCKQUOTE|PRE|TABLE|SECTION|ARTICLE)$/;
    if (nodes.length && nodes.every(n => n.nodeType === 1 && blocks.test(n.tagName))) {
        nodes.forEach(n => { n.style.fontSize = cssValue; });
    } else if (nodes.length) {
        const wrap = document.createElement("div");
        wrap.style.fontSize = cssValue;
        nodes[0].before(wrap);
        nodes.forEach(n => wrap.appendChild(n));
    }
    if (editing) return; // sent when the edit session ends
    const after = fieldValue(el);
    reconcileField(el, snap);
    if (after !== before) {
        const loc = fieldLoc(el);
        call(st, "OnInlineTextChanged", loc.sectionId, loc.fieldKey, after, loc.subId);
    }
}

// ---- Measurements ----

function fontSizeOf(el) {
    return el ? parseFloat(getComputedStyle(el).fontSize) || 0 : 0;
}

/** Width of the element as a percentage of its parent's content width, one decimal. */
export function getElementWidthPercent(id, cssSelector) {
    const el = queryPreview(getState(id), cssSelector);
    const parent = el ? el.parentElement : null;
    if (!el || !parent) return 0;
    const cs = getComputedStyle(parent);
    const inner = parent.clientWidth - (parseFloat(cs.paddingLeft) || 0) - (parseFloat(cs.paddingRight) || 0);
    if (inner <= 0) return 0;
    return Math.round(el.getBoundingClientRect().width / inner * 1000) / 10;
}

/** Computed font size in px of the first match; 0 when nothing matches. */
export function getComputedFontSizePx(id, cssSelector) {
    return fontSizeOf(queryPreview(getState(id), cssSelector));
}

/** Font size at the selection in the page, else of the edited field or the selected element. */
export function getCurrentFontSizePx(id) {
    const st = getState(id);
    const preview = previewOf(st);
    if (!preview) return 0;
    const selectedSub = preview.querySelector(`[data-subcomponent-id].${SELECTED}`);
    const sel = window.getSelection();
    if (sel && sel.rangeCount) {
        const at = asElement(sel.getRangeAt(0).startContainer);
        if (at && preview.contains(at) && at.closest("[data-field-key]") && (!selectedSub || selectedSub.contains(at))) {
            return fontSizeOf(at);
        }
    }
    if (st.edit && st.edit.el.isConnected) return fontSizeOf(st.edit.el.querySelector("h1, h2, h3, h4, h5, h6, p") || st.edit.el);
    if (selectedSub) {
        return fontSizeOf(selectedSub.querySelector(".evnobex-button")
            || selectedSub.querySelector("h1, h2, h3, h4, h5, h6, p") || selectedSub);
    }
    return fontSizeOf(preview.querySelector(`[data-section-id].${SELECTED}`));
}

// ---- Positioning ----

/** Moves the object toolbar above the selected sub-component (or section); hides it without one. */
export function positionFormatToolbars(id, subComponentId) {
    const st = getState(id);
    const preview = previewOf(st);
    if (!preview) return;
    const target = subComponentId
        ? queryPreview(st, attrSel("data-subcomponent-id", subComponentId))
        : preview.querySelector(`.evnobex-lp-section.${SELECTED}, [data-section-id].${SELECTED}:not([data-subcomponent-id])`);
    markSelected(st, subComponentId ? target : null);
    const bar = preview.querySelector(".evnobex-lp-object-toolbar");
    if (!bar) return;
    if (!target) { bar.style.display = "none"; return; }
    bar.style.display = "";
    const pr = preview.getBoundingClientRect();
    const r = target.getBoundingClientRect();
    const height = bar.offsetHeight || 36;
    let top = r.top - pr.top + preview.scrollTop - height - 6;
    if (top < 0) top = r.top - pr.top + preview.scrollTop + 4;
    let left = r.left - pr.left + preview.scrollLeft;
    left = clamp(left, 0, Math.max(0, preview.scrollWidth - (bar.offsetWidth || 0)));
    bar.style.left = Math.round(left) + "px";
    bar.style.top = Math.round(Math.max(0, top)) + "px";
}

/** Smooth scroll of the preview to the section. */
export function scrollToSection(id, sectionId) {
    const st = getState(id);
    const el = queryPreview(st, attrSel("data-section-id", sectionId));
    if (!el) return;
    const preview = previewOf(st);
    if (preview && preview.contains(el) && preview.scrollHeight > preview.clientHeight + 1) {
        const top = el.getBoundingClientRect().top - preview.getBoundingClientRect().top + preview.scrollTop;
        preview.scrollTo({ top: Math.max(0, top), behavior: "smooth" });
    } else {
        el.scrollIntoView({ behavior: "smooth", block: "start" });
    }
}

/** Horizontal smooth scroll (the tab strip). */
export function scrollElement(element, deltaPx) {
    if (!element || typeof element.scrollBy !== "function") return;
    element.scrollBy({ left: Number(deltaPx) || 0, behavior: "smooth" });
}

// ---- HTML / CSS editors ----

function visibleTextarea(st, textareaClass) {
    const scope = rootOf(st) || document;
    const list = [...scope.querySelectorAll("textarea." + cssEscape(textareaClass))];
    return list.find(t => t.offsetParent !== null) || list[0] || null;
}

function syncPre(textarea) {
    const editor = textarea.closest(".evnobex-lp-highlight-editor");
    const pre = editor ? editor.querySelector("pre.evnobex-lp-highlight-pre") : null;
    if (!pre) return;
    pre.scrollTop = textarea.scrollTop;
    pre.scrollLeft = textarea.scrollLeft;
}

/** Keeps the highlighted <pre> scrolled with its textarea. */
export function syncEditorScroll(id, textareaClass) {
    const textarea = visibleTextarea(getState(id), textareaClass);
    if (textarea) syncPre(textarea);
}

/**
 * Scrolls the textarea so the line with the offset is at the top and puts the caret there. The C#
 * may call this just before the render that brings the new text or a new (re-keyed) textarea, so
 * that render is followed once.
 */
export function scrollEditorToOffset(id, textareaClass, charOffset) {
    const st = getState(id);
    const apply = () => {
        const textarea = visibleTextarea(st, textareaClass);
        if (!textarea) return null;
        const offset = clamp(Math.floor(Number(charOffset) || 0), 0, textarea.value.length);
        const line = textarea.value.slice(0, offset).split("\n").length - 1;
        const cs = getComputedStyle(textarea);
        const lineHeight = parseFloat(cs.lineHeight) || (parseFloat(cs.fontSize) || 13) * 1.4;
        try {
            textarea.focus({ preventScroll: true });
            textarea.setSelectionRange(offset, offset);
        } catch { }
        textarea.scrollTop = line * lineHeight;
        syncPre(textarea);
        return { textarea, value: textarea.value };
    };
    let last = apply();
    const started = Date.now();
    const follow = () => {
        const textarea = visibleTextarea(st, textareaClass);
        if (textarea && (!last || textarea !== last.textarea || textarea.value !== last.value)) {
            last = apply();
            return;
        }
        if (Date.now() - started < 1500) requestAnimationFrame(follow);
    };
    requestAnimationFrame(follow);
}

/** Caret offset in the (visible) textarea. */
export function getEditorCursorOffset(id, textareaClass) {
    const textarea = visibleTextarea(getState(id), textareaClass);
    return textarea ? textarea.selectionStart || 0 : 0;
}

const JS_KEYWORDS = new Set(("break case catch class const continue debugger default delete do else export extends "
    + "finally for function if import in instanceof let new return super switch this throw try typeof var void "
    + "while with yield async await of null true false undefined").split(" "));
const jsToken = /(\/\/[^\n]*|\/\*[\s\S]*?(?:\*\/|$))|("(?:[^"\\\n]|\\.)*"?|'(?:[^'\\\n]|\\.)*'?|`(?:[^`\\]|\\[\s\S])*`?)|(\b0[xX][0-9a-fA-F]+\b|\b\d+(?:\.\d+)?(?:[eE][+-]?\d+)?\b)|([A-Za-z_$][\w$]*)/g;

/** JavaScript as HTML with comments, strings, numbers and keywords in spans. */
function highlightJs(text) {
    let html = "";
    let last = 0;
    for (const m of text.matchAll(jsToken)) {
        if (m[4] && !JS_KEYWORDS.has(m[4])) continue;
        html += escapeHtml(text.slice(last, m.index));
        const kind = m[1] ? "comment" : m[2] ? "string" : m[3] ? "number" : "keyword";
        html += `<span class="evnobex-lp-tok-${kind}">${escapeHtml(m[0])}</span>`;
        last = m.index + m[0].length;
    }
    // The trailing newline keeps the layer as tall as the textarea when the text ends in one.
    return html + escapeHtml(text.slice(last)) + "\n";
}

/** Fills the highlight layer from the textarea, and again on every input and scroll. */
export function updateJsHighlight(textareaId, highlightId) {
    const textarea = document.getElementById(textareaId);
    if (!textarea || !document.getElementById(highlightId)) return;
    let h = jsHighlights.get(textareaId);
    if (!h || h.textarea !== textarea || h.highlightId !== highlightId) {
        if (h) {
            h.textarea.removeEventListener("input", h.paint);
            h.textarea.removeEventListener("scroll", h.sync);
        }
        const sync = () => {
            const layer = document.getElementById(highlightId);
            if (!layer) return;
            layer.scrollTop = textarea.scrollTop;
            layer.scrollLeft = textarea.scrollLeft;
        };
        const paint = () => {
            const layer = document.getElementById(highlightId);
            if (!layer) return;
            layer.innerHTML = highlightJs(textarea.value);
            sync();
        };
        const owner = textarea.closest(".evnobex-lp");
        h = { textarea, highlightId, paint, sync, owner: owner ? owner.id : null };
        textarea.addEventListener("input", paint);
        textarea.addEventListener("scroll", sync);
        jsHighlights.set(textareaId, h);
    }
    h.paint();
}

// ---- Section HTML and CSS templates ----

/** Removes the editor chrome from a detached copy: toolbars, handles, editing attributes, Blazor markers. */
function stripChrome(node) {
    node.querySelectorAll(CHROME).forEach(n => n.remove());
    for (const el of [node, ...node.querySelectorAll("*")]) {
        for (const attr of [...el.attributes]) {
            if (attr.name === "contenteditable" || attr.name.startsWith("_bl_")) el.removeAttribute(attr.name);
        }
        if (el.classList && el.classList.length) {
            el.classList.remove(...TRANSIENT);
            if (!el.classList.length) el.removeAttribute("class");
        }
    }
    const walker = document.createTreeWalker(node, NodeFilter.SHOW_COMMENT);
    const markers = [];
    while (walker.nextNode()) if (walker.currentNode.data === "!") markers.push(walker.currentNode);
    markers.forEach(c => c.remove());
    return node;
}

/**
 * innerHTML of the element (a rendered section), chrome stripped; "" when absent. A section's own
 * <style> (its CustomCss, kept apart in the model) is left out too.
 */
export function getElementInnerHtml(id, cssSelector) {
    const el = queryPreview(getState(id), cssSelector);
    if (!el) return "";
    const copy = stripChrome(el.cloneNode(true));
    if (copy.hasAttribute("data-section-id")) copy.querySelectorAll(":scope > style").forEach(s => s.remove());
    return copy.innerHTML;
}

const STYLE_SETS = {
    Section: ["background-color", "color", "padding", "margin", "min-height", "display", "justify-content", "text-align", "border", "border-radius"],
    Text: ["color", "background-color", "font-size", "font-weight", "font-style", "line-height", "text-align", "width", "padding", "margin"],
    Button: ["color", "background-color", "font-size", "font-weight", "padding", "border", "border-radius"],
    ImageBox: ["margin", "padding", "text-align"],
    Image: ["width", "height", "object-fit", "border", "border-radius"],
    Grid: ["width", "gap", "margin", "padding", "background-color", "border", "border-radius"],
    Card: ["background-color", "color", "padding", "margin", "border", "border-radius", "box-shadow", "text-align"],
    Other: ["color", "background-color", "font-size", "font-weight", "text-align", "padding", "margin", "border", "border-radius", "width"]
};
const CARD_TYPES = new Set(["FeatureCard", "TestimonialCard", "PricingTier", "CarouselItem"]);

/** "1px 2px 1px 2px" → "1px 2px", "0px 0px 0px 0px" → "0px". */
function compactBox(value) {
    const p = value.split(" ");
    if (p.length !== 4) return value;
    if (p[1] === p[3]) {
        if (p[0] === p[2]) return p[0] === p[1] ? p[0] : `${p[0]} ${p[1]}`;
        return `${p[0]} ${p[1]} ${p[2]}`;
    }
    return value;
}

function readCss(cs, el, prop) {
    // Sizes are taken only where the page sets them: a computed pixel width would pin the layout.
    if (prop === "width" || prop === "height" || prop === "min-height") return el.style.getPropertyValue(prop) || "";
    let v = cs.getPropertyValue(prop) || "";
    if (!v && (prop === "padding" || prop === "margin")) {
        v = ["top", "right", "bottom", "left"].map(s => cs.getPropertyValue(`${prop}-${s}`)).join(" ");
    }
    if (!v && prop === "border-radius") {
        v = ["top-left", "top-right", "bottom-right", "bottom-left"].map(s => cs.getPropertyValue(`border-${s}-radius`)).join(" ");
    }
    if (!v && prop === "border") {
        const style = cs.getPropertyValue("border-top-style");
        v = !style || style === "none" ? "none"
            : `${cs.getPropertyValue("border-top-width")} ${style} ${cs.getPropertyValue("border-top-color")}`;
    }
    if (!v && prop === "gap") v = `${cs.getPropertyValue("row-gap")} ${cs.getPropertyValue("column-gap")}`.trim();
    v = v.trim().replace(/\s+/g, " ");
    if (/^rgba\(0, ?0, ?0, ?0\)$/.test(v)) v = "transparent";
    if (prop === "border" && /\bnone\b/.test(v)) v = "none";
    return compactBox(v);
}

function cssRule(selector, el, props) {
    const cs = getComputedStyle(el);
    const lines = [];
    for (const prop of props) {
        const value = readCss(cs, el, prop);
        if (value) lines.push(`  ${prop}: ${value};`);
    }
    return lines.length ? `${selector} {\n${lines.join("\n")}\n}` : "";
}

/**
 * An editable rule (or two) for the element, from its computed style, with the properties that
 * suit its type: "selector {\n  prop: value;\n}". "" when nothing matches.
 */
export function getElementStyleTemplate(id, cssSelector, typeName) {
    const el = queryPreview(getState(id), cssSelector);
    if (!el) return "";
    const type = String(typeName || "");
    if (type === "Section" && el.hasAttribute("data-section-id")) return cssRule(cssSelector, el, STYLE_SETS.Section);
    if (type === "Button") {
        const button = el.classList.contains("evnobex-button") ? null : el.querySelector(".evnobex-button");
        return button ? cssRule(cssSelector + " .evnobex-button", button, STYLE_SETS.Button) : cssRule(cssSelector, el, STYLE_SETS.Button);
    }
    if (type === "Image") {
        if (el.tagName === "IMG") return cssRule(cssSelector, el, STYLE_SETS.Image);
        const img = el.querySelector("img");
        return [cssRule(cssSelector, el, STYLE_SETS.ImageBox), img ? cssRule(cssSelector + " img", img, STYLE_SETS.Image) : ""]
            .filter(Boolean).join("\n\n");
    }
    if (type === "Text") return cssRule(cssSelector, el, STYLE_SETS.Text);
    if (type === "Grid") return cssRule(cssSelector, el, STYLE_SETS.Grid);
    if (CARD_TYPES.has(type)) return cssRule(cssSelector, el, STYLE_SETS.Card);
    return cssRule(cssSelector, el, STYLE_SETS.Other);
}

// ---- CSS and anchor pickers ----

/** Hover outlines a candidate; a click picks it. Clicks and drags do nothing else while picking. */
function startPicker(st, part, candidateOf, onPick) {
    const root = rootOf(st);
    if (!root) return;
    let hovered = null;
    const setHover = el => {
        if (hovered === el) return;
        if (hovered) hovered.classList.remove(PICK_HOVER);
        hovered = el;
        if (el) el.classList.add(PICK_HOVER);
    };
    const candidate = t => {
        const preview = previewOf(st);
        return t instanceof Element && preview && preview.contains(t) && !t.closest(POPOVERS) ? candidateOf(t) : null;
    };
    st.picking = (st.picking || 0) + 1;
    root.classList.add("evnobex-lp-picking");
    on(st, part, root, "mouseover", e => setHover(candidate(e.target)));
    on(st, part, root, "mouseleave", () => setHover(null));
    on(st, part, root, "pointerdown", e => {
        if (candidate(e.target)) e.stopImmediatePropagation();
    }, true);
    on(st, part, root, "click", e => {
        const el = candidate(e.target);
        if (!el) return;
        e.preventDefault();
        e.stopImmediatePropagation();
        setHover(null);
        onPick(el);
    }, true);
    addCleanup(st, part, () => {
        setHover(null);
        st.picking = Math.max(0, (st.picking || 1) - 1);
        if (!st.picking) root.classList.remove("evnobex-lp-picking");
    });
}

const SVG_NS = "http://www.w3.org/2000/svg";

function ownSelector(el) {
    if (el.hasAttribute("data-subcomponent-id")) return plainAttrSel("data-subcomponent-id", el.getAttribute("data-subcomponent-id"));
    if (el.hasAttribute("data-section-id")) return plainAttrSel("data-section-id", el.getAttribute("data-section-id"));
    if (el.hasAttribute("data-field-key")) {
        const loc = fieldLoc(el);
        const base = loc.subId ? plainAttrSel("data-subcomponent-id", loc.subId) : plainAttrSel("data-section-id", loc.sectionId);
        return base + " " + plainAttrSel("data-field-key", loc.fieldKey);
    }
    return null;
}

function selectorStep(el) {
    const tag = el.tagName.toLowerCase();
    const cls = [...el.classList].find(c => !TRANSIENT.includes(c) && /^-?[A-Za-z_][\w-]*$/.test(c));
    let step = tag + (cls ? "." + cls : "");
    const parent = el.parentElement;
    if (parent) {
        const sameTag = [...parent.children].filter(c => c.tagName === el.tagName);
        const sameStep = cls ? sameTag.filter(c => c.classList.contains(cls)) : sameTag;
        if (sameStep.length > 1) step += `:nth-of-type(${sameTag.indexOf(el) + 1})`;
    }
    return step;
}

/**
 * The selector the CSS editor keeps rules under: [data-subcomponent-id="…"], [data-section-id="…"],
 * "[data-section-id="…"] [data-field-key="…"]" (as the C# writes them), or a child path from the
 * nearest of those (or from the viewport frame, for the menu).
 */
function pickedSelector(el) {
    const own = ownSelector(el);
    if (own) return own;
    const steps = [];
    for (let cur = el; cur; cur = cur.parentElement) {
        const anchor = cur === el ? null : ownSelector(cur);
        if (anchor) return anchor + " > " + steps.join(" > ");
        if (cur.classList.contains("evnobex-lp-viewport-frame")) return ".evnobex-lp-viewport-frame > " + steps.join(" > ");
        steps.unshift(selectorStep(cur));
    }
    return steps.join(" > ");
}

/** While active, a click on an element of the page sends its selector to OnCssElementPicked. */
export function initCssPicker(id) {
    const st = getState(id);
    off(st, "css");
    startPicker(st, "css", t => {
        let el = t;
        if (el.namespaceURI === SVG_NS && el.ownerSVGElement) el = el.ownerSVGElement;
        const handle = el.closest(".evnobex-lp-drag-handle");
        if (handle) el = handle.parentElement;
        const frame = el ? el.closest(".evnobex-lp-viewport-frame") : null;
        if (!el || !frame || el === frame || el.classList.contains("evnobex-lp-page-content")) return null;
        return el;
    }, el => {
        const selector = pickedSelector(el);
        const section = el.closest("[data-section-id]");
        off(st, "css");
        callLater(st, "OnCssElementPicked", selector, section ? section.getAttribute("data-section-id") : null);
    });
}

export function disposeCssPicker(id) {
    const st = editors.get(id);
    if (st) off(st, "css");
}

/** While active, a click on a section or sub-component binds it to the menu item; Escape cancels. */
export function initAnchorPicker(id, menuItemId) {
    const st = getState(id);
    off(st, "anchor");
    startPicker(st, "anchor", t => {
        const sub = t.closest("[data-subcomponent-id]");
        const section = t.closest("[data-section-id]");
        if (sub && section && section.contains(sub)) return sub;
        return section;
    }, el => {
        const section = el.closest("[data-section-id]");
        const subId = el.hasAttribute("data-subcomponent-id") ? el.getAttribute("data-subcomponent-id") : null;
        const trackingId = el.getAttribute("data-tracking-id") || null;
        off(st, "anchor");
        callLater(st, "OnMenuAnchorPicked", menuItemId, section ? section.getAttribute("data-section-id") : "", subId, trackingId);
    });
    on(st, "anchor", document, "keydown", e => { if (e.key === "Escape") off(st, "anchor"); });
}

export function disposeAnchorPicker(id) {
    const st = editors.get(id);
    if (st) off(st, "anchor");
}

// ---- View and preview mode ----

function dispatchTrack(st, trackingId, event) {
    const root = rootOf(st);
    if (root && trackingId) {
        root.dispatchEvent(new CustomEvent("evnobex-lp-track", { bubbles: true, detail: { trackingId, event } }));
    }
}

/**
 * Elements with a data-tracking-id get the class evnobex-lp-in-view while visible, and raise
 * "evnobex-lp-track" events on the root: { trackingId, event: "view" } on entering the viewport,
 * { trackingId, event: "click" } on a click.
 */
export function initObservationTracking(id) {
    const st = getState(id);
    off(st, "track");
    const root = rootOf(st);
    if (!root) return;
    const scope = previewOf(st) || root;
    const observed = new WeakSet();
    const io = typeof IntersectionObserver === "function" ? new IntersectionObserver(entries => {
        for (const entry of entries) {
            const el = entry.target;
            if (entry.isIntersecting) {
                if (!el.classList.contains(IN_VIEW)) {
                    el.classList.add(IN_VIEW);
                    dispatchTrack(st, el.getAttribute("data-tracking-id"), "view");
                }
            } else {
                el.classList.remove(IN_VIEW);
            }
        }
    }, { threshold: 0 }) : null;
    const observeNew = () => {
        if (!io) return;
        for (const el of scope.querySelectorAll("[data-tracking-id]")) {
            if (!el.getAttribute("data-tracking-id") || observed.has(el)) continue;
            observed.add(el);
            io.observe(el);
        }
    };
    observeNew();
    let frame = 0;
    const mo = new MutationObserver(() => {
        if (!frame) frame = requestAnimationFrame(() => { frame = 0; observeNew(); });
    });
    mo.observe(scope, { childList: true, subtree: true });
    on(st, "track", root, "click", e => {
        const el = e.target instanceof Element ? e.target.closest("[data-tracking-id]") : null;
        if (el && scope.contains(el)) dispatchTrack(st, el.getAttribute("data-tracking-id"), "click");
    });
    addCleanup(st, "track", () => {
        if (io) io.disconnect();
        mo.disconnect();
        if (frame) cancelAnimationFrame(frame);
        scope.querySelectorAll("." + IN_VIEW).forEach(el => el.classList.remove(IN_VIEW));
    });
}

export function disposeObservationTracking(id) {
    const st = editors.get(id);
    if (st) off(st, "track");
}

function dispatchPage(st, event) {
    const root = rootOf(st);
    if (root) root.dispatchEvent(new CustomEvent("evnobex-lp-page", { bubbles: true, detail: { event } }));
}

/**
 * Raises "evnobex-lp-page" events on the root: "load" now, "hidden"/"visible" with the tab, "leave"
 * on pagehide or dispose. In-page links (#tracking-id, #section-id) scroll to their element.
 */
export function initPageLifecycle(id) {
    const st = getState(id);
    off(st, "life");
    const root = rootOf(st);
    if (!root) return;
    let left = false;
    const leave = () => {
        if (left) return;
        left = true;
        dispatchPage(st, "leave");
    };
    dispatchPage(st, "load");
    on(st, "life", window, "pagehide", leave);
    on(st, "life", document, "visibilitychange", () => dispatchPage(st, document.visibilityState === "hidden" ? "hidden" : "visible"));
    on(st, "life", root, "click", e => {
        const a = e.target instanceof Element ? e.target.closest("a[href^='#']") : null;
        const preview = previewOf(st);
        if (!a || !preview || !preview.contains(a)) return;
        const fragment = decodeURIComponent(a.getAttribute("href").slice(1));
        if (!fragment || fragment.startsWith("popup-")) return;
        const target = queryPreview(st, `${attrSel("data-tracking-id", fragment)}, ${attrSel("id", fragment)}, ${attrSel("data-section-id", fragment)}`);
        if (!target) return;
        e.preventDefault();
        target.scrollIntoView({ behavior: "smooth", block: "start" });
    });
    addCleanup(st, "life", leave);
}

export function disposePageLifecycle(id) {
    const st = editors.get(id);
    if (st) off(st, "life");
}

/** Full screen for the editor root; where the browser refuses, the class evnobex-lp-fullscreen instead. */
export async function toggleFullscreen(id) {
    const root = document.getElementById(id);
    if (!root) return false;
    // The markup also sets the fallback class while full screen: the browser's full screen is left first.
    if (document.fullscreenElement === root) {
        try { await document.exitFullscreen(); } catch { }
        return document.fullscreenElement === root;
    }
    if (root.classList.contains(FULLSCREEN)) {
        root.classList.remove(FULLSCREEN);
        return false;
    }
    try {
        if (typeof root.requestFullscreen === "function") {
            await root.requestFullscreen();
            if (document.fullscreenElement === root) return true;
        }
    } catch { }
    root.classList.add(FULLSCREEN);
    return true;
}

// ---- Popup snapshots and export ----

/** The preview's page frame (not one inside the popup preview overlay). */
function mainFrame(st) {
    const root = rootOf(st);
    if (!root) return null;
    return [...root.querySelectorAll(".evnobex-lp-viewport-frame")].find(f => !f.closest(".evnobex-lp-popup-preview")) || null;
}

/** Canvases (an animated background) lose their pixels when cloned: keep a picture of each. */
function copyCanvases(source, copy) {
    const originals = source.querySelectorAll("canvas");
    const clones = copy.querySelectorAll("canvas");
    originals.forEach((canvas, i) => {
        const clone = clones[i];
        if (!clone) return;
        try {
            const img = document.createElement("img");
            img.src = canvas.toDataURL("image/png");
            img.alt = "";
            if (canvas.className) img.className = canvas.className;
            img.setAttribute("style", canvas.getAttribute("style") || "");
            clone.replaceWith(img);
        } catch { }
    });
}

/** Takes the <style> elements out of a copy; their texts, once each. */
function takeStyles(node) {
    const texts = [];
    for (const style of [...node.querySelectorAll("style")]) {
        const text = style.textContent || "";
        if (text.trim() && !texts.includes(text)) texts.push(text);
        style.remove();
    }
    return texts;
}

/** In a copy for the exported page: editor-only links made inert, tracking ids usable as #anchors. */
function prepareLinks(node) {
    for (const a of node.querySelectorAll("a[href]")) {
        if (/^\s*javascript:\s*(void\s*\(\s*0?\s*\)\s*;?)?\s*$/i.test(a.getAttribute("href"))) {
            a.setAttribute("href", "#");
            a.setAttribute("data-lp-void", "");
        }
    }
    const used = new Set([...node.querySelectorAll("[id]")].map(el => el.id));
    for (const el of node.querySelectorAll("[data-tracking-id]")) {
        const trackingId = el.getAttribute("data-tracking-id");
        if (trackingId && !el.id && !used.has(trackingId)) {
            el.id = trackingId;
            used.add(trackingId);
        }
    }
}

/**
 * The page's styles: the <style> elements directly in the editor root and in the preview (content
 * theme, page CSS, menu CSS), then those taken out of the copy (section CSS, component styles).
 */
function pageStyles(st, copy) {
    const root = rootOf(st);
    const texts = [];
    const add = text => { if (text && text.trim() && !texts.includes(text)) texts.push(text); };
    const preview = previewOf(st);
    if (root) for (const s of root.querySelectorAll(":scope > style")) add(s.textContent);
    if (preview) for (const s of preview.querySelectorAll(":scope > style")) add(s.textContent);
    if (copy) takeStyles(copy).forEach(add);
    return texts;
}

/**
 * The rules of the library's landing-page stylesheet that style the exported content (sections, cards,
 * grids, menu), so the page looks as it did in the preview; rules of the editor's own chrome match
 * nothing in the copy and stay behind.
 */
function contentRules(copy) {
    const applies = rule => {
        if (rule.selectorText) return rule.selectorText.split(",").some(sel => {
            try { return copy.matches(sel) || !!copy.querySelector(sel); } catch { return false; }
        });
        return !!rule.cssRules && [...rule.cssRules].some(applies);
    };
    const texts = [];
    for (const sheet of document.styleSheets) {
        if (!/evnobex-landingpage/.test(sheet.href || "")) continue;
        let rules;
        try { rules = sheet.cssRules; } catch { continue; }
        for (const rule of rules) if (applies(rule)) texts.push(rule.cssText);
    }
    return texts.join("\n");
}

/** Parts of the preview that a published page does not show. */
function removeEditorOnly(node) {
    node.querySelectorAll(".evnobex-lp-section-hidden, .evnobex-lp-empty-page, .evnobex-lp-popup-header").forEach(n => n.remove());
}

/**
 * The popup page currently rendered, as it would be exported. Capture runs with the popup's own tab
 * active, so that is the popup in the preview's frame (the popup preview overlay only when the frame
 * shows none). Its styles come along, re-scoped from the editor id to the snapshot itself. Null when
 * nothing is rendered.
 */
export function capturePopupContent(id) {
    const st = getState(id);
    const root = rootOf(st);
    if (!root) return null;
    const frame = mainFrame(st);
    const pageContent = frame ? frame.querySelector(".evnobex-lp-page-content") : null;
    const content = (frame && frame.querySelector(".evnobex-lp-popup-stage .evnobex-lp-popup-content"))
        || pageContent || root.querySelector(".evnobex-lp-popup-preview .evnobex-lp-popup-content");
    if (!content) return null;
    const copy = content.cloneNode(true);
    copyCanvases(content, copy);
    const styles = pageStyles(st, copy);
    stripChrome(copy);
    removeEditorOnly(copy);
    prepareLinks(copy);
    const token = "s" + Math.random().toString(36).slice(2, 10);
    const css = styles.map(text => text.split("#" + id).join(`[data-lp-snapshot="${token}"]`)).join("\n");
    const background = pageContent && content !== pageContent ? pageContent.getAttribute("style") || "" : content.getAttribute("style") || "";
    return `<div class="evnobex-lp-popup-snapshot" data-lp-snapshot="${token}">`
        + (css ? `<style>${css}</style>` : "")
        + `<div class="evnobex-lp-preview"><div class="evnobex-lp-page-content"${background ? ` style="${escapeAttr(background)}"` : ""}>${copy.innerHTML}</div></div></div>`;
}

/** "--evnobex-…: value;" for each theme variable, first definition first. */
function themeVariables(css) {
    const seen = new Map();
    for (const m of String(css || "").matchAll(/(--evnobex-[\w-]+)\s*:\s*([^;{}]+)/g)) {
        if (!seen.has(m[1])) seen.set(m[1], m[2].trim());
    }
    return [...seen].map(([name, value]) => `${name}: ${value};`).join(" ");
}

/** JSON that may stand inside a <script> element. */
function scriptJson(value) {
    return JSON.stringify(value).replace(/</g, "\\u003c").replace(/\u2028/g, "\\u2028").replace(/\u2029/g, "\\u2029");
}

function inlineScript(code) {
    return `<script>\n${String(code).replace(/<\/script/gi, "<\\/script")}\n</script>`;
}

function headerScriptTags(list) {
    return (Array.isArray(list) ? list : []).map(entry => String(entry ?? "").trim()).filter(Boolean).map(entry => {
        if (!entry.startsWith("<")) return `<script src="${escapeAttr(entry)}"></script>`;
        if (/^<script\b/i.test(entry) && !/<\/script\s*>\s*$/i.test(entry)) return entry + "</script>";
        return entry;
    }).join("\n");
}

const EXPORT_CSS = `html { scroll-behavior: smooth; }
html, body { margin: 0; padding: 0; }
body { font-family: system-ui, -apple-system, "Segoe UI", Roboto, Arial, sans-serif; line-height: 1.5;
  background: var(--evnobex-color-bg, #fff); color: var(--evnobex-color-text, #212529); }
.evnobex-lp-export .evnobex-lp-preview { container-type: inline-size; position: relative; min-height: 100vh; }
.evnobex-lp-export .evnobex-lp-viewport-frame { width: 100%; max-width: none; margin: 0; box-sizing: border-box; }
.evnobex-lp-export .evnobex-lp-viewport-frame.evnobex-lp-menu-layout-left { display: flex; align-items: stretch; }
.evnobex-lp-export .evnobex-lp-page-content { flex: 1 1 auto; min-width: 0; }
.evnobex-lp-export .evnobex-lp-section { position: relative; box-sizing: border-box; }
.evnobex-lp-export img { max-width: 100%; }
.evnobex-lp-menu-top, .evnobex-lp-menu-left { display: flex; align-items: center; gap: .5rem; box-sizing: border-box; }
.evnobex-lp-menu-left { flex-direction: column; align-items: stretch; }
.evnobex-lp-menu-items { display: flex; gap: .25rem; list-style: none; margin: 0; padding: 0; }
.evnobex-lp-menu-left .evnobex-lp-menu-items { flex-direction: column; }
.evnobex-lp-menu-item a { display: flex; align-items: center; gap: .4em; padding: .4em .8em; color: inherit; text-decoration: none; }
.evnobex-lp-menu-hamburger { display: none; background: none; border: 0; font-size: 1.5rem; color: inherit; cursor: pointer; }
.evnobex-lp-text-bold { font-weight: 700; }
.evnobex-lp-text-italic { font-style: italic; }
.evnobex-lp-text-underline { text-decoration: underline; }
.evnobex-lp-features-grid, .evnobex-lp-testimonials-grid, .evnobex-lp-pricing-grid {
  display: grid; grid-template-columns: repeat(auto-fit, minmax(220px, 1fr)); gap: 1.5rem; margin: 1.5rem 0; }
.evnobex-lp-feature-card, .evnobex-lp-testimonial, .evnobex-lp-pricing-card { padding: 1.5rem; border-radius: 8px;
  border: 1px solid var(--evnobex-color-border, #dee2e6); background: var(--evnobex-color-bg-light, #f8f9fa); }
.evnobex-lp-text-block--feature-title, .evnobex-lp-text-block--pricing-name { font-weight: 600; font-size: 1.15rem; margin-bottom: .5rem; }
.evnobex-lp-text-block--pricing-price { font-size: 1.75rem; font-weight: 700; color: var(--evnobex-color-primary, #0d6efd); }
.evnobex-lp-text-block--testimonial-quote { font-style: italic; }
.evnobex-lp-text-block--feature-desc, .evnobex-lp-text-block--testimonial-author { color: var(--evnobex-color-text-muted, #6c757d); }
.evnobex-lp-imagetext-grid { display: grid; grid-template-columns: 1fr 1fr; gap: 2rem; align-items: center; }
.evnobex-lp-imagetext-grid.layout-right .evnobex-lp-imagetext-img-col { order: 2; }
@media (max-width: 700px) { .evnobex-lp-imagetext-grid { grid-template-columns: 1fr; } }
.evnobex-lp-grid-block { box-sizing: border-box; }
.evnobex-lp-grid-borders > .evnobex-lp-grid-cell { border: 1px solid var(--evnobex-color-border, #dee2e6); padding: .5rem; }
.evnobex-lp-image-block img { display: block; max-width: 100%; }
.evnobex-lp-button-row { display: flex; flex-wrap: wrap; gap: .75rem; margin: 1rem 0; }
.evnobex-button { display: inline-flex; align-items: center; gap: .4em; padding: .5em 1.1em; border: 1px solid transparent;
  border-radius: 6px; font: inherit; line-height: 1.2; text-decoration: none; cursor: pointer; }
.evnobex-button-sm { font-size: .85rem; }
.evnobex-button-lg { font-size: 1.1rem; padding: .65em 1.4em; }
.evnobex-button-filled { background: var(--evnobex-button-base, var(--evnobex-color-primary, #0d6efd));
  border-color: var(--evnobex-button-base, var(--evnobex-color-primary, #0d6efd)); color: var(--evnobex-button-font, #fff); }
.evnobex-button-outlined { background: transparent; border-color: var(--evnobex-button-base, var(--evnobex-color-primary, #0d6efd));
  color: var(--evnobex-button-font, var(--evnobex-button-base, var(--evnobex-color-primary, #0d6efd))); }
.evnobex-button-soft { background: color-mix(in srgb, var(--evnobex-button-base, var(--evnobex-color-primary, #0d6efd)) 15%, transparent);
  color: var(--evnobex-button-font, var(--evnobex-button-base, var(--evnobex-color-primary, #0d6efd))); }
.evnobex-lp-x-popup { position: fixed; inset: 0; z-index: 1000; display: flex; align-items: center; justify-content: center; }
.evnobex-lp-x-popup[hidden] { display: none; }
.evnobex-lp-x-popup[data-modal="true"] { background: rgba(0, 0, 0, .5); }
.evnobex-lp-x-popup-box { position: relative; box-sizing: border-box; max-width: 95vw; max-height: 95vh; overflow: auto;
  background: var(--evnobex-color-bg, #fff); color: var(--evnobex-color-text, #212529); box-shadow: 0 12px 40px rgba(0, 0, 0, .25); }
.evnobex-lp-x-popup-header { display: flex; align-items: center; justify-content: space-between; gap: 1rem; padding: .6rem 1rem;
  border-bottom: 1px solid var(--evnobex-color-border, #dee2e6); font-weight: 600; }
.evnobex-lp-x-popup-close { background: none; border: 0; font-size: 1.5rem; line-height: 1; cursor: pointer; color: inherit; }
.evnobex-lp-x-popup-close-floating { position: absolute; top: .35rem; right: .5rem; z-index: 1; }`;

function exportPopupHtml(p) {
    const slug = String(p.slug ?? "");
    const title = String(p.title ?? "");
    const close = `<button type="button" class="evnobex-lp-x-popup-close${p.hideHeader ? " evnobex-lp-x-popup-close-floating" : ""}" data-evnobex-popup-close aria-label="Close">&times;</button>`;
    return `<div class="evnobex-lp-x-popup" id="popup-${escapeAttr(slug)}" data-evnobex-popup="${escapeAttr(slug)}" data-modal="${p.isModal ? "true" : "false"}" hidden>`
        + `<div class="evnobex-lp-x-popup-box" role="dialog" aria-modal="${p.isModal ? "true" : "false"}" aria-label="${escapeAttr(title || slug)}" style="${escapeAttr(p.style || "")}">`
        + (p.hideHeader ? close : `<div class="evnobex-lp-x-popup-header"><span>${escapeHtml(title)}</span>${close}</div>`)
        + `<div class="evnobex-lp-x-popup-body">${String(p.html ?? "")}</div></div></div>`;
}

/**
 * Runs in the exported page: popups open from [data-popup-target] and #popup-slug links and close by
 * their button, outside click (not modal) or Escape; the mobile menu button; inert editor links;
 * carousel arrows and dots.
 */
function pageRuntime() {
    var doc = document;
    function popupOf(slug) {
        var all = doc.querySelectorAll("[data-evnobex-popup]");
        for (var i = 0; i < all.length; i++) if (all[i].getAttribute("data-evnobex-popup") === slug) return all[i];
        return null;
    }
    function openPopup(slug) {
        var el = popupOf(slug);
        if (el) { el.hidden = false; return true; }
        var consent = window.evnobexConsent;
        if (consent && consent.slug === slug) { consent.open(); return true; }
        return false;
    }
    function closePopup(slugOrElement) {
        var el = typeof slugOrElement === "string" ? popupOf(slugOrElement) : slugOrElement;
        if (el) el.hidden = true;
    }
    function stepCarousel(control) {
        var carousel = control.closest(".evnobex-carousel");
        if (!carousel) return;
        var slides = [], dots = carousel.querySelectorAll(".evnobex-carousel-dot"), i;
        for (i = 0; i < carousel.children.length; i++) {
            if (carousel.children[i].classList.contains("evnobex-carousel-slide")) slides.push(carousel.children[i]);
        }
        if (!slides.length) return;
        var current = 0;
        for (i = 0; i < slides.length; i++) if (slides[i].classList.contains("active")) current = i;
        var next = current;
        if (control.classList.contains("evnobex-carousel-dot")) next = Array.prototype.indexOf.call(dots, control);
        else next = current + (control.classList.contains("evnobex-carousel-arrow-prev") ? -1 : 1);
        next = (next + slides.length) % slides.length;
        for (i = 0; i < slides.length; i++) {
            slides[i].classList.toggle("active", i === next);
            slides[i].classList.remove("leaving");
            slides[i].style.animation = "";
        }
        for (i = 0; i < dots.length; i++) dots[i].classList.toggle("active", i === next);
    }
    doc.querySelectorAll(".evnobex-carousel-arrow[disabled]").forEach(function (b) { b.removeAttribute("disabled"); });
    doc.addEventListener("click", function (e) {
        var t = e.target instanceof Element ? e.target : null;
        if (!t) return;
        var closer = t.closest("[data-evnobex-popup-close]");
        if (closer) { closePopup(closer.closest("[data-evnobex-popup]")); e.preventDefault(); return; }
        if (t.hasAttribute("data-evnobex-popup")) {
            if (t.getAttribute("data-modal") !== "true") closePopup(t);
            return;
        }
        var trigger = t.closest("[data-popup-target]");
        if (trigger && openPopup(trigger.getAttribute("data-popup-target"))) { e.preventDefault(); return; }
        var link = t.closest("a[href]");
        if (link) {
            var href = link.getAttribute("href") || "";
            if (href.indexOf("#popup-") === 0 && openPopup(decodeURIComponent(href.slice(7)))) { e.preventDefault(); return; }
            if (link.hasAttribute("data-lp-void")) e.preventDefault();
        }
        var burger = t.closest(".evnobex-lp-menu-hamburger");
        var frame = t.closest(".evnobex-lp-viewport-frame");
        if (burger && frame) { frame.classList.toggle("evnobex-lp-menu-open"); return; }
        if (frame && t.closest(".evnobex-lp-menu-item")) frame.classList.remove("evnobex-lp-menu-open");
        var control = t.closest(".evnobex-carousel-arrow, .evnobex-carousel-dot");
        if (control) stepCarousel(control);
    });
    doc.addEventListener("keydown", function (e) {
        if (e.key !== "Escape") return;
        var open = doc.querySelectorAll("[data-evnobex-popup]:not([hidden])");
        if (open.length) closePopup(open[open.length - 1]);
    });
    window.evnobexLandingPage = { openPopup: openPopup, closePopup: closePopup };
}

/**
 * One standalone HTML document of the page in the preview: the viewport frame with its menu and
 * styles, the editor chrome stripped, the page's scripts, its popups as hidden overlays and the
 * consent popup (or the remote consent script). Null when the editor shows no page.
 */
export function exportFullHtml(id, title, globalCss, themeCss, scripts, popupSnapshots, remoteGdprUrl) {
    const st = getState(id);
    const frame = mainFrame(st);
    if (!frame) return null;
    const copy = frame.cloneNode(true);
    copyCanvases(frame, copy);
    const styles = pageStyles(st, copy);
    stripChrome(copy);
    removeEditorOnly(copy);
    prepareLinks(copy);
    copy.classList.remove("evnobex-lp-menu-open");
    for (const p of ["width", "max-width", "min-width", "height", "min-height", "max-height", "transform", "zoom"]) copy.style.removeProperty(p);
    if (!copy.getAttribute("style")) copy.removeAttribute("style");

    const script = scripts || {};
    const headerScripts = script.headerScripts ?? script.HeaderScripts;
    const topJs = script.topJs ?? script.TopJs;
    const bottomJs = script.bottomJs ?? script.BottomJs;
    const remote = remoteGdprUrl && String(remoteGdprUrl).trim() ? String(remoteGdprUrl).trim() : "";
    const popups = (Array.isArray(popupSnapshots) ? popupSnapshots : []).filter(p => p && p.html != null);
    const consentPopups = popups.filter(p => p.isGdpr);
    const consent = remote ? null : consentPopups[0] || null;
    const variables = themeVariables(`${themeCss || ""}\n${styles.join("\n")}`);

    const css = [
        variables ? `:root { ${variables} }` : "",
        EXPORT_CSS,
        contentRules(copy),
        themeCss || "",
        ...styles,
        globalCss || ""
    ].filter(s => String(s).trim()).join("\n\n");

    const head = [
        `<meta charset="utf-8">`,
        `<meta name="viewport" content="width=device-width, initial-scale=1">`,
        `<title>${escapeHtml(title || "")}</title>`,
        `<style>\n${css.replace(/<\/style/gi, "<\\/style")}\n</style>`,
        headerScriptTags(headerScripts),
        topJs && String(topJs).trim() ? inlineScript(topJs) : ""
    ].filter(Boolean);

    const body = [
        `<div id="${escapeAttr(id)}" class="evnobex-lp evnobex-lp-export"><div class="evnobex-lp-preview">${copy.outerHTML}</div></div>`,
        ...popups.filter(p => !p.isGdpr).map(exportPopupHtml),
        inlineScript(`(${pageRuntime.toString()})();`),
        consent ? inlineScript(gdprScript(consent, themeCss)) : "",
        remote ? `<script src="${escapeAttr(remote)}"></script>` : "",
        bottomJs && String(bottomJs).trim() ? inlineScript(bottomJs) : ""
    ].filter(Boolean);

    return `<!DOCTYPE html>\n<html lang="en">\n<head>\n${head.join("\n")}\n</head>\n<body>\n${body.join("\n")}\n</body>\n</html>\n`;
}

// ---- Consent (GDPR) module ----

/**
 * Runs in the visitor's page: shows the consent popup unless a choice is stored, stores the choice
 * as JSON under the storage key, raises the consent event on window, and offers a revisit button.
 * window.evnobexConsent = { get, open, reset, storageKey, eventName, slug }.
 */
function gdprRuntime(cfg) {
    var s = cfg.settings || {};
    var key = s.storageKey || "evnobex-consent-v1";
    var eventName = s.eventName || "evnobex-consent-changed";
    var place = s.renderLocation || "BottomBanner";
    var categories = s.categories && s.categories.length ? s.categories
        : [{ category: "necessary", label: "Necessary", description: "", defaultEnabled: true, locked: true }];
    var doc = document, overlay = null, revisit = null, details = null, primary = null;

    function read() {
        try {
            var raw = localStorage.getItem(key);
            return raw ? JSON.parse(raw) : null;
        } catch (e) { return null; }
    }
    function choices(mode) {
        var result = {};
        categories.forEach(function (c) {
            var box = details ? details.querySelector('input[data-category="' + c.category + '"]') : null;
            result[c.category] = c.locked || c.category === "necessary" ? true
                : mode === "all" ? true : mode === "none" ? false : !!(box && box.checked);
        });
        result.necessary = true;
        return result;
    }
    function store(method, chosen) {
        var record = {
            version: 1, method: method, timestamp: new Date().toISOString(), categories: chosen,
            provider: s.externalProvider && s.externalProvider !== "None"
                ? { name: s.externalProvider, configId: s.providerConfigId || "", region: s.providerRegion || "" } : null
        };
        try { localStorage.setItem(key, JSON.stringify(record)); } catch (e) { }
        hide();
        showRevisit();
        try { window.dispatchEvent(new CustomEvent(eventName, { detail: record })); } catch (e) { }
    }
    function element(tag, className, text) {
        var el = doc.createElement(tag);
        if (className) el.className = className;
        if (text != null) el.textContent = text;
        return el;
    }
    function button(label, className, onClick) {
        var b = element("button", "evnobex-gdpr-btn " + className, label);
        b.type = "button";
        b.addEventListener("click", onClick);
        return b;
    }
    function injectStyle() {
        if (doc.getElementById("evnobex-gdpr-style")) return;
        var style = element("style");
        style.id = "evnobex-gdpr-style";
        style.textContent =
            ".evnobex-gdpr{position:fixed;z-index:2147483000;font-family:system-ui,-apple-system,'Segoe UI',Roboto,Arial,sans-serif;"
            + "color:var(--evnobex-color-text,#212529);line-height:1.45}"
            + ".evnobex-gdpr-box{box-sizing:border-box;background:var(--evnobex-color-bg,#fff);border:1px solid var(--evnobex-color-border,#dee2e6);"
            + "box-shadow:0 10px 36px rgba(0,0,0,.22);padding:1rem 1.25rem;max-height:90vh;overflow:auto}"
            + ".evnobex-gdpr-BottomBanner{left:0;right:0;bottom:0}.evnobex-gdpr-TopBanner{left:0;right:0;top:0}"
            + ".evnobex-gdpr-BottomBanner .evnobex-gdpr-box,.evnobex-gdpr-TopBanner .evnobex-gdpr-box{border-radius:0}"
            + ".evnobex-gdpr-CenterModal{inset:0;display:flex;align-items:center;justify-content:center;background:rgba(0,0,0,.45)}"
            + ".evnobex-gdpr-CenterModal .evnobex-gdpr-box{width:min(640px,95vw);border-radius:10px}"
            + ".evnobex-gdpr-BottomLeftCorner{left:16px;bottom:16px}.evnobex-gdpr-BottomRightCorner{right:16px;bottom:16px}"
            + ".evnobex-gdpr-BottomLeftCorner .evnobex-gdpr-box,.evnobex-gdpr-BottomRightCorner .evnobex-gdpr-box{width:min(380px,calc(100vw - 32px));border-radius:10px}"
            + ".evnobex-gdpr-title{font-weight:600;font-size:1.1rem;margin:0 0 .5rem}"
            + ".evnobex-gdpr-categories{margin:.75rem 0;display:grid;gap:.5rem}.evnobex-gdpr-categories[hidden]{display:none}"
            + ".evnobex-gdpr-category{display:flex;gap:.6rem;align-items:flex-start}"
            + ".evnobex-gdpr-category small{display:block;color:var(--evnobex-color-text-muted,#6c757d)}"
            + ".evnobex-gdpr-frameworks{display:flex;flex-wrap:wrap;gap:.4rem;margin:.5rem 0;font-size:.8rem}"
            + ".evnobex-gdpr-frameworks a,.evnobex-gdpr-frameworks span{border:1px solid var(--evnobex-color-border,#dee2e6);border-radius:999px;padding:.1rem .6rem;color:inherit;text-decoration:none}"
            + ".evnobex-gdpr-actions{display:flex;flex-wrap:wrap;gap:.5rem;justify-content:flex-end;margin-top:.75rem}"
            + ".evnobex-gdpr-btn{font:inherit;cursor:pointer;border-radius:6px;padding:.45rem 1rem;border:1px solid var(--evnobex-color-primary,#0d6efd);"
            + "background:transparent;color:var(--evnobex-color-primary,#0d6efd)}"
            + ".evnobex-gdpr-btn-primary{background:var(--evnobex-color-primary,#0d6efd);color:#fff}"
            + ".evnobex-gdpr-revisit{position:fixed;left:16px;bottom:16px;z-index:2147482999;font:inherit;font-size:.8rem;cursor:pointer;"
            + "border-radius:999px;padding:.35rem .8rem;border:1px solid var(--evnobex-color-border,#dee2e6);background:var(--evnobex-color-bg,#fff);color:var(--evnobex-color-text,#212529)}";
        (doc.head || doc.documentElement).appendChild(style);
    }
    function build() {
        injectStyle();
        overlay = element("div", "evnobex-gdpr evnobex-gdpr-" + place);
        if (cfg.vars) overlay.setAttribute("style", cfg.vars);
        var box = element("div", "evnobex-gdpr-box");
        box.setAttribute("role", "dialog");
        box.setAttribute("aria-modal", place === "CenterModal" ? "true" : "false");
        box.setAttribute("aria-label", cfg.title || "Consent");
        if (cfg.style && place === "CenterModal") box.setAttribute("style", cfg.style);
        if (cfg.title && !cfg.hideHeader) box.appendChild(element("div", "evnobex-gdpr-title", cfg.title));
        if (cfg.html) {
            var body = element("div", "evnobex-gdpr-body");
            body.innerHTML = cfg.html;
            // The popup's own close buttons give way to the consent buttons below, which record the choice.
            body.querySelectorAll("[data-evnobex-popup-close]").forEach(function (el) { el.remove(); });
            box.appendChild(body);
        }
        if (s.frameworks && s.frameworks.length) {
            var badges = element("div", "evnobex-gdpr-frameworks");
            s.frameworks.forEach(function (f) {
                var badge = f.url ? element("a", "", f.label || f.framework) : element("span", "", f.label || f.framework);
                if (f.url) { badge.href = f.url; badge.target = "_blank"; badge.rel = "noopener noreferrer"; }
                badges.appendChild(badge);
            });
            box.appendChild(badges);
        }
        details = element("div", "evnobex-gdpr-categories");
        details.hidden = true;
        var stored = read();
        categories.forEach(function (c) {
            var row = element("label", "evnobex-gdpr-category");
            var input = element("input");
            input.type = "checkbox";
            input.setAttribute("data-category", c.category);
            var locked = c.locked || c.category === "necessary";
            input.checked = locked || (stored && stored.categories ? !!stored.categories[c.category] : !!c.defaultEnabled);
            input.disabled = locked;
            var text = element("span", "", c.label || c.category);
            if (c.description) text.appendChild(element("small", "", c.description));
            row.appendChild(input);
            row.appendChild(text);
            details.appendChild(row);
        });
        box.appendChild(details);
        var actions = element("div", "evnobex-gdpr-actions");
        actions.appendChild(button(s.rejectAll || "Reject all", "evnobex-gdpr-reject", function () { store("reject-all", choices("none")); }));
        primary = button(s.customize || "Customize", "evnobex-gdpr-customize", function () {
            if (details.hidden) {
                details.hidden = false;
                primary.textContent = s.save || "Save preferences";
            } else {
                store("custom", choices("custom"));
            }
        });
        actions.appendChild(primary);
        actions.appendChild(button(s.acceptAll || "Accept all", "evnobex-gdpr-btn-primary evnobex-gdpr-accept", function () { store("accept-all", choices("all")); }));
        box.appendChild(actions);
        overlay.appendChild(box);
        doc.body.appendChild(overlay);
    }
    function hide() {
        if (overlay) overlay.remove();
        overlay = null;
    }
    function show() {
        if (revisit) { revisit.remove(); revisit = null; }
        hide();
        build();
    }
    function showRevisit() {
        if (!s.showRevisit || revisit) return;
        revisit = element("button", "evnobex-gdpr-revisit", s.customize || "Cookie settings");
        revisit.type = "button";
        if (cfg.vars) revisit.setAttribute("style", cfg.vars);
        revisit.addEventListener("click", show);
        doc.body.appendChild(revisit);
    }
    function start() {
        injectStyle();
        if (read()) showRevisit();
        else show();
    }
    window.evnobexConsent = {
        get: read, open: show, storageKey: key, eventName: eventName, slug: cfg.slug || "",
        reset: function () { try { localStorage.removeItem(key); } catch (e) { } show(); }
    };
    if (doc.readyState === "loading") doc.addEventListener("DOMContentLoaded", start);
    else start();
}

/** The consent popup's settings: from a popup snapshot ({ slug, title, html, gdprSnapshot, … }) or the settings alone. */
function gdprConfig(snapshot, themeCss) {
    if (!snapshot || typeof snapshot !== "object") return null;
    const settings = snapshot.gdprSnapshot
        || (snapshot.storageKey || snapshot.categories || snapshot.renderLocation ? snapshot : {});
    return {
        slug: String(snapshot.slug ?? ""),
        title: String(snapshot.title ?? ""),
        html: String(snapshot.html ?? ""),
        style: String(snapshot.style ?? ""),
        hideHeader: !!snapshot.hideHeader,
        settings,
        vars: themeVariables(themeCss)
    };
}

function gdprScript(snapshot, themeCss) {
    const cfg = gdprConfig(snapshot, themeCss);
    return cfg ? `(${gdprRuntime.toString()})(${scriptJson(cfg)});` : "";
}

/** JavaScript source of a self-contained consent script built from a GDPR popup snapshot. */
export function buildGdprModule(gdprSnapshot, themeCss) {
    const code = gdprScript(gdprSnapshot, themeCss);
    return code ? `// Consent popup for a landing page: load it with <script src="…"> in any page.\n${code}\n` : "";
}

// ---- Files and network ----

function saveBlob(blob, fileName) {
    const url = URL.createObjectURL(blob);
    const link = document.createElement("a");
    link.href = url;
    link.download = fileName || "download";
    link.style.display = "none";
    document.body.appendChild(link);
    link.click();
    link.remove();
    setTimeout(() => URL.revokeObjectURL(url), 1000);
}

export function downloadBytesBase64(base64, fileName, mime) {
    const binary = atob(base64 || "");
    const bytes = new Uint8Array(binary.length);
    for (let i = 0; i < binary.length; i++) bytes[i] = binary.charCodeAt(i);
    saveBlob(new Blob([bytes], { type: mime || "application/octet-stream" }), fileName);
}

export function downloadHtml(html, fileName) {
    saveBlob(new Blob([html ?? ""], { type: "text/html;charset=utf-8" }), fileName);
}

export function downloadText(text, fileName, mime) {
    saveBlob(new Blob([text ?? ""], { type: mime || "text/plain;charset=utf-8" }), fileName);
}

/** True when a request for the script gets an answer at all (opaque answers count), false on a network error. */
export async function validateScriptUrl(url) {
    if (!url) return false;
    const controller = typeof AbortController === "function" ? new AbortController() : null;
    const timer = controller ? setTimeout(() => controller.abort(), 10000) : 0;
    try {
        await fetch(url, { mode: "no-cors", cache: "no-store", signal: controller ? controller.signal : undefined });
        return true;
    } catch {
        return false;
    } finally {
        clearTimeout(timer);
    }
}

function toBase64(bytes) {
    let binary = "";
    for (let i = 0; i < bytes.length; i += 0x8000) {
        binary += String.fromCharCode.apply(null, bytes.subarray(i, i + 0x8000));
    }
    return btoa(binary);
}

const IMAGE_TYPES = { png: "image/png", jpg: "image/jpeg", jpeg: "image/jpeg", gif: "image/gif", webp: "image/webp", svg: "image/svg+xml", bmp: "image/bmp", avif: "image/avif", ico: "image/x-icon" };

/** { bytes: base64, mime } of the URL's content; rejects when it cannot be fetched (CORS, network, HTTP error). */
export async function fetchUrlAsBytes(url) {
    const response = await fetch(url);
    if (!response.ok) throw new Error("HTTP " + response.status);
    const bytes = new Uint8Array(await response.arrayBuffer());
    const extension = (/\.([a-z0-9]+)(?:[?#]|$)/i.exec(String(url)) || [])[1];
    const mime = (response.headers.get("content-type") || "").split(";")[0].trim()
        || IMAGE_TYPES[(extension || "").toLowerCase()] || "image/png";
    return { bytes: toBase64(bytes), mime };
}

/** { width, height } of the image; 0/0 when it does not load. */
export function getImageNaturalDimensions(url) {
    return new Promise(resolve => {
        const img = new Image();
        let done = false;
        const finish = (width, height) => {
            if (done) return;
            done = true;
            clearTimeout(timer);
            resolve({ width, height });
        };
        const timer = setTimeout(() => finish(0, 0), 20000);
        img.onload = () => finish(img.naturalWidth || 0, img.naturalHeight || 0);
        img.onerror = () => finish(0, 0);
        img.src = url;
    });
}

export function confirmDialog(message) {
    return window.confirm(message);
}

export function showAlert(message) {
    window.alert(message);
}

/** Resolves after two animation frames (or 200 ms where frames do not run, e.g. a hidden tab). */
export function waitForRender() {
    return new Promise(resolve => {
        let done = false;
        const finish = () => { if (!done) { done = true; resolve(); } };
        requestAnimationFrame(() => requestAnimationFrame(finish));
        setTimeout(finish, 200);
    });
}
