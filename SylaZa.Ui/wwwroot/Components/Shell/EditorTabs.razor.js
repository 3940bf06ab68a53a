// Keeps the tab strip's shortcuts while it is on the screen: Cmd/Ctrl+W closes and Cmd/Ctrl+S saves the selected request, through ShortcutAsync.
const held = new WeakMap();
const shortcuts = { w: "W", s: "S" };

export function keep(root, dotnetRef) {
    if (!root || held.has(root)) return;
    const press = event => {
        if (!(event.metaKey || event.ctrlKey) || event.shiftKey || event.altKey) return;
        const key = shortcuts[(event.key ?? "").toLowerCase()];
        if (!key) return;
        event.preventDefault();
        dotnetRef.invokeMethodAsync("ShortcutAsync", key);
    };
    root.addEventListener("keydown", press);
    held.set(root, press);
}

export function release(root) {
    const press = root ? held.get(root) : undefined;
    if (!press) return;
    root.removeEventListener("keydown", press);
    held.delete(root);
}
