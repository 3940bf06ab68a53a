// Listbox behaviour around a dropdown's box: arrow and Enter keys stay with the list, and the active option is kept in view.
const held = new WeakMap();

export function keep(box) {
    if (!box || held.has(box)) return;
    // While the list is open, Enter chooses (in .NET) and must not also click the box open again; arrows never scroll the page.
    const press = event => {
        const open = box.getAttribute("aria-expanded") === "true";
        if (event.key === "ArrowDown" || event.key === "ArrowUp" || (open && event.key === "Enter")) event.preventDefault();
    };
    const watch = new MutationObserver(() => {
        const id = box.getAttribute("aria-activedescendant");
        const option = id ? document.getElementById(id) : null;
        if (option) option.scrollIntoView({ block: "nearest" });
    });
    box.addEventListener("keydown", press);
    watch.observe(box, { attributes: true, attributeFilter: ["aria-activedescendant"] });
    held.set(box, { press, watch });
}

export function release(box) {
    const kept = box ? held.get(box) : undefined;
    if (!kept) return;
    box.removeEventListener("keydown", kept.press);
    kept.watch.disconnect();
    held.delete(box);
}
