// Browser side of EvnobexThemeLoader: one theme <style> and one font <link> in <head> per loader instance.
const styleId = id => `evnobex-theme-${id}`;
const fontId = id => `evnobex-theme-font-${id}`;

export function injectThemeCss(instanceId, css) {
    let style = document.getElementById(styleId(instanceId));
    if (!style) {
        style = document.createElement("style");
        style.id = styleId(instanceId);
        document.head.appendChild(style);
    }
    style.textContent = css;
}

export function removeThemeCss(instanceId) {
    document.getElementById(styleId(instanceId))?.remove();
}

export function injectFontLink(instanceId, url) {
    let link = document.getElementById(fontId(instanceId));
    if (!link) {
        link = document.createElement("link");
        link.id = fontId(instanceId);
        link.rel = "stylesheet";
        document.head.appendChild(link);
    }
    if (link.getAttribute("href") !== url) link.href = url;
}

export function removeFontLink(instanceId) {
    document.getElementById(fontId(instanceId))?.remove();
}
