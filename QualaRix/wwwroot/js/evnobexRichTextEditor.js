// Rich-text editor: Quill 2 editors keyed by their element id, with the content, format and export helpers the
// EvnobexRichTextEditor component calls. Quill, docx (DOCX export) and mammoth (DOCX import) come from npm and are
// served from ../lib; each is loaded on first use.

const lib = new URL('../lib/', import.meta.url);
const editors = new Map();
const loaded = new Map();
let formatsRegistered = false;

function loadScript(path) {
    if (!loaded.has(path)) {
        loaded.set(path, new Promise((resolve, reject) => {
            const script = document.createElement('script');
            script.src = new URL(path, lib).href;
            script.onload = resolve;
            script.onerror = () => reject(new Error('Could not load ' + path));
            document.head.appendChild(script);
        }));
    }
    return loaded.get(path);
}

function loadCss(path) {
    if (!loaded.has(path)) {
        loaded.set(path, new Promise((resolve, reject) => {
            const link = document.createElement('link');
            link.rel = 'stylesheet';
            link.href = new URL(path, lib).href;
            link.onload = resolve;
            link.onerror = () => reject(new Error('Could not load ' + path));
            document.head.appendChild(link);
        }));
    }
    return loaded.get(path);
}

/** Loads Quill and the theme's stylesheet ("bubble" or "snow"). */
export async function loadQuill(theme) {
    await Promise.all([loadScript('quill/quill.js'), loadCss('quill/quill.' + theme + '.css')]);
    if (!formatsRegistered) {
        formatsRegistered = true;
        // Fonts are written as font-family styles with any family the toolbar offers, and alignment as
        // text-align, so exported HTML keeps both without Quill's stylesheet.
        const font = Quill.import('attributors/style/font');
        font.whitelist = undefined;
        Quill.register(font, true);
        Quill.register(Quill.import('attributors/style/align'), true);
    }
}

/**
 * The content as HTML with plain lists and code blocks (Quill's semantic HTML). Quill writes every space there as
 * &nbsp;; a lone one goes back to a space so text wraps, and runs of them stay.
 */
function html(quill) {
    return quill.getSemanticHTML().replace(/(&nbsp;)+/g, m => m === '&nbsp;' ? ' ' : m);
}

/**
 * The formats at the range, with Quill's checked/unchecked list items reported as "check" and a code block (whose
 * value is its language) as true.
 */
function formatsAt(quill, range) {
    const formats = quill.getFormat(range);
    if (formats.list === 'checked' || formats.list === 'unchecked') formats.list = 'check';
    if (formats['code-block']) formats['code-block'] = true;
    return formats;
}

function quillOf(editorId) {
    return editors.get(editorId)?.quill;
}

export function init(editorId, dotNetRef, options) {
    const element = document.getElementById(editorId);
    // The widget has the component's own toolbar; the bubble theme keeps Quill's small toolbar over a selection.
    const quill = new Quill(element, {
        theme: options.theme,
        readOnly: options.readOnly,
        placeholder: options.placeholder,
        modules: options.theme === 'snow' ? { toolbar: false } : {}
    });
    if (options.initialContent) {
        quill.setContents(quill.clipboard.convert({ html: options.initialContent }), 'silent');
        quill.history.clear();
    }
    const onText = () => dotNetRef.invokeMethodAsync('OnJsContentChanged', html(quill));
    const onEditor = () => {
        const range = quill.getSelection();
        if (range) dotNetRef.invokeMethodAsync('OnJsSelectionChanged', JSON.stringify(formatsAt(quill, range)));
    };
    quill.on('text-change', onText);
    quill.on('editor-change', onEditor);
    editors.set(editorId, { quill, onText, onEditor });
}

export function setReadOnly(editorId, readOnly) {
    quillOf(editorId)?.enable(!readOnly);
}

export function dispose(editorId) {
    const editor = editors.get(editorId);
    if (!editor) return;
    editor.quill.off('text-change', editor.onText);
    editor.quill.off('editor-change', editor.onEditor);
    editors.delete(editorId);
}

/** Turns an on/off format (bold, italic, underline, strike, blockquote, code-block) the other way. */
export function toggleFormat(editorId, format) {
    const quill = quillOf(editorId);
    if (!quill) return;
    const current = quill.getFormat(quill.getSelection(true));
    quill.format(format, !current[format], 'user');
}

/** Sets a format on the selection, or removes it when the value is false; list "check" is an unchecked item. */
export function applyFormat(editorId, format, value) {
    const quill = quillOf(editorId);
    if (!quill) return;
    quill.getSelection(true);
    quill.format(format, format === 'list' && value === 'check' ? 'unchecked' : value, 'user');
}

export function undo(editorId) {
    quillOf(editorId)?.history.undo();
}

export function redo(editorId) {
    quillOf(editorId)?.history.redo();
}

/** Inserts the text at the cursor, in place of the selection. */
export function insertText(editorId, text) {
    const quill = quillOf(editorId);
    if (!quill) return;
    const range = quill.getSelection(true);
    quill.deleteText(range.index, range.length, 'user');
    quill.insertText(range.index, text, 'user');
    quill.setSelection(range.index + text.length, 0, 'user');
}

/** Inserts the text as a link at the cursor; without text the selection becomes the link, or the URL is inserted. */
export function insertLink(editorId, url, text) {
    const quill = quillOf(editorId);
    if (!quill) return;
    const range = quill.getSelection(true);
    if (!text && range.length > 0) {
        quill.formatText(range.index, range.length, 'link', url, 'user');
        return;
    }
    const label = text || url;
    quill.deleteText(range.index, range.length, 'user');
    quill.insertText(range.index, label, 'link', url, 'user');
    quill.setSelection(range.index + label.length, 0, 'user');
}

function insertEmbed(editorId, type, url) {
    const quill = quillOf(editorId);
    if (!quill) return;
    const range = quill.getSelection(true);
    quill.insertEmbed(range.index, type, url, 'user');
    quill.setSelection(range.index + 1, 0, 'user');
}

export function insertImage(editorId, url) {
    insertEmbed(editorId, 'image', url);
}

export function insertVideo(editorId, url) {
    insertEmbed(editorId, 'video', url);
}

export function getHtml(editorId) {
    const quill = quillOf(editorId);
    return quill ? html(quill) : '';
}

const pageStyles = `body { font-family: -apple-system, 'Segoe UI', Roboto, Arial, sans-serif; line-height: 1.6; max-width: 50rem; margin: 2rem auto; padding: 0 1rem; color: #212529; }
blockquote { border-left: 4px solid #0d6efd; margin: 0.5em 0; padding: 0.5em 1em; color: #555; }
pre { background: #f5f5f5; padding: 1em; border-radius: 6px; overflow-x: auto; }
img { max-width: 100%; }
.ql-size-small { font-size: 0.75em; } .ql-size-large { font-size: 1.5em; } .ql-size-huge { font-size: 2.5em; }
${[1, 2, 3, 4, 5, 6, 7, 8].map(n => `.ql-indent-${n} { padding-left: ${n * 3}em; }`).join(' ')}
.ql-video { display: block; width: 560px; max-width: 100%; height: 315px; }`;

function escapeHtml(text) {
    const div = document.createElement('div');
    div.textContent = text;
    return div.innerHTML;
}

/** A complete HTML document: the title, a small stylesheet and the content. */
export function getFullHtmlPage(editorId, title) {
    return `<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8">
<title>${escapeHtml(title)}</title>
<style>
${pageStyles}
</style>
</head>
<body>
${getHtml(editorId)}
</body>
</html>
`;
}

/** Builds a .docx of the content in the browser with docx's HTML reader; returns its bytes. */
export async function exportDocxClient(editorId, title) {
    await loadScript('docx/index.iife.js');
    await loadScript('docx/math.iife.js');
    await loadScript('docx/html.iife.js');
    const doc = new docx.Document({ title, sections: [{ children: [...docxHtml.htmlToContent(getHtml(editorId))] }] });
    const blob = await docx.Packer.toBlob(doc);
    return new Uint8Array(await blob.arrayBuffer());
}

/** Offers the bytes to the user as a file download. */
export function downloadBlob(bytes, fileName, mime) {
    const url = URL.createObjectURL(new Blob([bytes], { type: mime }));
    const a = document.createElement('a');
    a.href = url;
    a.download = fileName;
    document.body.appendChild(a);
    a.click();
    a.remove();
    setTimeout(() => URL.revokeObjectURL(url), 1000);
}

/** Opens the file picker of the hidden file input in the editor's toolbar. */
export function clickFileInput(editorId) {
    document.getElementById(editorId)?.closest('.evnobex-rte')?.querySelector('input[type=file]')?.click();
}

/** Converts a .docx (base64) to HTML with mammoth and makes it the content. */
export async function importDocx(editorId, base64) {
    await loadScript('mammoth/mammoth.browser.min.js');
    const bytes = Uint8Array.from(atob(base64), c => c.charCodeAt(0));
    const result = await mammoth.convertToHtml({ arrayBuffer: bytes.buffer });
    setContent(editorId, result.value);
}

/** Replaces the content with the HTML; the change is reported like an edit. */
export function setContent(editorId, htmlText) {
    const quill = quillOf(editorId);
    if (!quill) return;
    quill.setContents(quill.clipboard.convert({ html: htmlText ?? '' }), 'user');
}

export function focus(editorId) {
    quillOf(editorId)?.focus();
}
