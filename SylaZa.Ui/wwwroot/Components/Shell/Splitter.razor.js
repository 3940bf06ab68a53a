// Drags a splitter with the pointer: Grab on press, DragAsync with the pixels moved since, DropAsync on release, and Measured with the length of the space it splits.
const held = new WeakMap();

export function attach(element, dotnetRef, vertical) {
    if (!element || held.has(element)) return;
    // A vertical rail moves left and right across its parent's width; a horizontal bar up and down its height.
    const along = event => (vertical ? event.clientX : event.clientY);
    const measure = () => {
        const space = element.parentElement;
        if (space) dotnetRef.invokeMethodAsync("Measured", vertical ? space.clientWidth : space.clientHeight);
    };
    let start = null;
    let pixels = 0;
    // One drag call in flight at a time; the moves made meanwhile go in the next, with the latest distance.
    let sending = null;
    let sent = 0;
    const send = () => {
        if (sending || pixels === sent) return sending ?? Promise.resolve();
        sent = pixels;
        sending = dotnetRef.invokeMethodAsync("DragAsync", sent).catch(() => {}).then(() => { sending = null; return send(); });
        return sending;
    };
    const down = event => {
        if (event.button !== 0 || start !== null) return;
        event.preventDefault();
        element.setPointerCapture(event.pointerId);
        start = along(event);
        pixels = 0;
        sent = 0;
        measure();
        dotnetRef.invokeMethodAsync("Grab");
    };
    const move = event => {
        if (start === null) return;
        pixels = along(event) - start;
        send();
    };
    // A release moves the handle to where the pointer let go, then drops it; a cancelled gesture just drops it.
    const finish = (event, moved) => {
        if (start === null) return;
        if (moved) pixels = along(event) - start;
        start = null;
        send().then(() => dotnetRef.invokeMethodAsync("DropAsync")).catch(() => { /* the splitter left the page first */ });
    };
    const up = event => finish(event, true);
    const cancel = event => finish(event, false);
    const resized = new ResizeObserver(measure);
    if (element.parentElement) resized.observe(element.parentElement);
    element.addEventListener("pointerdown", down);
    element.addEventListener("pointermove", move);
    element.addEventListener("pointerup", up);
    element.addEventListener("pointercancel", cancel);
    held.set(element, { down, move, up, cancel, resized });
    measure();
}

export function release(element) {
    const kept = element ? held.get(element) : undefined;
    if (!kept) return;
    element.removeEventListener("pointerdown", kept.down);
    element.removeEventListener("pointermove", kept.move);
    element.removeEventListener("pointerup", kept.up);
    element.removeEventListener("pointercancel", kept.cancel);
    kept.resized.disconnect();
    held.delete(element);
}
