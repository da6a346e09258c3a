// Browser side of EvnobexResponsiveLayout: the viewport width and a debounced resize subscription per instance.
const subscriptions = new Map();

export function getViewportWidth() {
    return Math.round(window.innerWidth);
}

export function subscribe(instanceId, dotNetRef, debounceMs) {
    unsubscribe(instanceId);
    let timer = 0;
    const handler = () => {
        clearTimeout(timer);
        timer = setTimeout(() => dotNetRef.invokeMethodAsync("OnViewportWidthChanged", getViewportWidth()), debounceMs);
    };
    window.addEventListener("resize", handler);
    subscriptions.set(instanceId, () => {
        clearTimeout(timer);
        window.removeEventListener("resize", handler);
    });
}

export function unsubscribe(instanceId) {
    subscriptions.get(instanceId)?.();
    subscriptions.delete(instanceId);
}
