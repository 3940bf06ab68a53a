// Keeps the active row of the environments list in view: the keys that move the row do not scroll the element, and show scrolls the row in.
const held = new WeakMap();
const moves = new Set(["ArrowUp", "ArrowDown", "Home", "End"]);

export function keep(element) {
    if (!element || held.has(element)) return;
    // Only presses on the element itself, which holds the focus and the active row; a field inside keeps its keys.
    const press = event => {
        if (event.target === element && moves.has(event.key)) event.preventDefault();
    };
    element.addEventListener("keydown", press);
    held.set(element, press);
}

export function show(element, rowId) {
    const row = document.getElementById(rowId);
    if (element && row && element.contains(row)) row.scrollIntoView({ block: "nearest" });
}

export function release(element) {
    const press = element ? held.get(element) : undefined;
    if (!press) return;
    element.removeEventListener("keydown", press);
    held.delete(element);
}
