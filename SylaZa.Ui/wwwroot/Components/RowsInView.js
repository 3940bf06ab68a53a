// Keeps the active row of a list or tree in view: the keys that move the row do not scroll the element, and show
// scrolls the row in. Each module that imports this names the keys its element moves the row with.
export function rowsInView(keys) {
    const held = new WeakMap();
    const moves = new Set(keys);

    function keep(element) {
        if (!element || held.has(element)) return;
        // Only presses on the element itself, which holds the focus and the active row; a field inside keeps its keys.
        const press = event => {
            if (event.target === element && moves.has(event.key)) event.preventDefault();
        };
        element.addEventListener("keydown", press);
        held.set(element, press);
    }

    function show(element, rowId) {
        const row = document.getElementById(rowId);
        if (element && row && element.contains(row)) row.scrollIntoView({ block: "nearest" });
    }

    function release(element) {
        const press = element ? held.get(element) : undefined;
        if (!press) return;
        element.removeEventListener("keydown", press);
        held.delete(element);
    }

    return { keep, show, release };
}
