// Listens on the window for Cmd/Ctrl+Shift+N and hands the pressed keys to the screen's Press, which opens a new window.
const listening = new Map();
let last = 0;

export function listen(dotnetRef) {
    const press = event => {
        if (!event.shiftKey || !(event.metaKey || event.ctrlKey) || (event.key ?? "").toLowerCase() !== "n") return;
        event.preventDefault();
        dotnetRef.invokeMethodAsync("Press", {
            type: event.type, key: event.key, code: event.code, location: event.location, repeat: event.repeat,
            ctrlKey: event.ctrlKey, shiftKey: event.shiftKey, altKey: event.altKey, metaKey: event.metaKey, isComposing: event.isComposing
        });
    };
    window.addEventListener("keydown", press);
    listening.set(++last, press);
    return last;
}

export function stop(id) {
    const press = listening.get(id);
    if (!press) return;
    window.removeEventListener("keydown", press);
    listening.delete(id);
}
