// Browser side of EvnobexIcon: adds the Bootstrap Icons or Font Awesome stylesheet when the page has none.
// Without a path from the component, the copies served with this library (from npm) are used.
const libraries = {
    bi: {
        probe: "bi bi-circle",
        pseudo: "::before",
        family: "bootstrap-icons",
        defaultHref: new URL("../lib/bootstrap-icons/font/bootstrap-icons.min.css", import.meta.url).href
    },
    fa: {
        probe: "fa-solid fa-circle",
        pseudo: null,
        family: "font awesome",
        defaultHref: new URL("../lib/fontawesome-free/css/all.min.css", import.meta.url).href
    }
};
const added = new Set();

function libraryOf(iconClass) {
    const first = (iconClass || "").trim().split(/\s+/)[0];
    if (first === "bi" || first.startsWith("bi-")) return libraries.bi;
    if (first === "fa" || first.startsWith("fa-")) return libraries.fa;
    return null;
}

function isOnPage(library) {
    const probe = document.createElement("i");
    probe.className = library.probe;
    probe.style.position = "absolute";
    probe.style.visibility = "hidden";
    document.body.appendChild(probe);
    const family = getComputedStyle(probe, library.pseudo).fontFamily.toLowerCase();
    probe.remove();
    return family.includes(library.family);
}

export function checkIconLibrary(iconClass, bootstrapIconsCssPath, fontAwesomeCssPath) {
    const library = libraryOf(iconClass);
    if (!library) return;
    const path = library === libraries.bi ? bootstrapIconsCssPath : fontAwesomeCssPath;
    const href = path ? new URL(path, document.baseURI).href : library.defaultHref;
    if (added.has(href) || isOnPage(library)) return;
    added.add(href);
    const link = document.createElement("link");
    link.rel = "stylesheet";
    link.href = href;
    document.head.appendChild(link);
}
