// Browser side of EvnobexAiChatPanel: dragging the resize handle on the left edge of the right-side
// panel. Moving the pointer left widens the shell; each new width is reported to OnPanelResized and
// the end of the drag to OnPanelResizeEnd.
const MIN_WIDTH = 280;

export function startPanelResize(shell, dotNetRef, startClientX) {
    const startWidth = shell.getBoundingClientRect().width;
    const onMove = e => {
        // The button may already be up when this starts (a quick click while the module loaded).
        if (e.buttons === 0) { onUp(); return; }
        const width = Math.round(Math.min(window.innerWidth, Math.max(MIN_WIDTH, startWidth + startClientX - e.clientX)));
        shell.style.width = width + "px";
        dotNetRef.invokeMethodAsync("OnPanelResized", width);
    };
    const onUp = () => {
        window.removeEventListener("mousemove", onMove);
        window.removeEventListener("mouseup", onUp);
        document.body.style.userSelect = "";
        dotNetRef.invokeMethodAsync("OnPanelResizeEnd");
    };
    document.body.style.userSelect = "none";
    window.addEventListener("mousemove", onMove);
    window.addEventListener("mouseup", onUp);
}
