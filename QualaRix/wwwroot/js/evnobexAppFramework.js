// Browser side of EvnobexAppFramework: reports the shell's own width (it may sit in a frame narrower than
// the window) as it changes, and asks the shell to close its drawer on Escape.
const shells = new Map();

export function init(rootElement, dotNetRef) {
    if (!rootElement) return;
    dispose(rootElement);

    let last = "";
    const observer = new ResizeObserver(() => {
        const width = Math.round(rootElement.clientWidth);
        const height = Math.round(rootElement.clientHeight);
        if (`${width}x${height}` === last) return;
        last = `${width}x${height}`;
        dotNetRef.invokeMethodAsync("OnViewportResize", width, height);
    });
    observer.observe(rootElement);

    const onKeyDown = e => {
        if (e.key === "Escape") dotNetRef.invokeMethodAsync("OnRequestCloseDrawer");
    };
    document.addEventListener("keydown", onKeyDown);

    shells.set(rootElement, () => {
        observer.disconnect();
        document.removeEventListener("keydown", onKeyDown);
    });
}

// The shell's element may already be gone from the page when this runs, so every shell whose element
// has left the document is released too.
export function dispose(rootElement) {
    for (const [element, cleanup] of shells) {
        if (element === rootElement || !element.isConnected) {
            cleanup();
            shells.delete(element);
        }
    }
}
