// Keeps the collection window's shortcuts on the window: Cmd/Ctrl+S "s", Cmd/Ctrl+W "w", Cmd/Ctrl+Shift+N "new-window", each told to the screen's ShortcutAsync.
let kept = null;

// Which modifier stands for Command, as Keys.ForScripts says it ({ command: "meta" } or { command: "ctrl" }); either one when it does not.
function commandOf(keys) {
    const named = String(keys?.command ?? "").toLowerCase();
    return named.startsWith("meta") ? "metaKey" : named.startsWith("ctrl") || named.startsWith("control") ? "ctrlKey" : null;
}

export function keepTheShortcuts(dotnetRef, keys) {
    releaseTheShortcuts();
    const command = commandOf(keys);
    const press = event => {
        if (!(command ? event[command] : event.metaKey || event.ctrlKey) || event.altKey) return;
        const letter = (event.key ?? "").toLowerCase();
        const shortcut = event.shiftKey ? (letter === "n" ? "new-window" : null) : letter === "s" || letter === "w" ? letter : null;
        if (!shortcut) return;
        event.preventDefault();
        dotnetRef.invokeMethodAsync("ShortcutAsync", shortcut);
    };
    window.addEventListener("keydown", press);
    kept = press;
}

export function releaseTheShortcuts() {
    if (!kept) return;
    window.removeEventListener("keydown", kept);
    kept = null;
}
