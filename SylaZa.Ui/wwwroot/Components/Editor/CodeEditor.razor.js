// A plain text area as the code editor: mount puts it in the host, input is told back through ChangedAsync, write sets the text, dispose takes it out.
const editors = new WeakMap();

export function mount(host, value, language, label, readOnly, dotnetRef) {
    if (!host) return;
    dispose(host);
    const area = document.createElement("textarea");
    area.className = "code-editor-text";
    area.spellcheck = false;
    area.value = value ?? "";
    area.readOnly = !!readOnly;
    area.dataset.language = language ?? "";
    // Fills the box the page gives the editor.
    area.style.width = "100%";
    area.style.height = "100%";
    area.style.boxSizing = "border-box";
    if (label) area.setAttribute("aria-label", label);
    const input = () => { dotnetRef?.invokeMethodAsync("ChangedAsync", area.value); };
    area.addEventListener("input", input);
    host.appendChild(area);
    editors.set(host, { area, input });
}

export function write(host, value) {
    const editor = host ? editors.get(host) : undefined;
    if (editor && editor.area.value !== (value ?? "")) editor.area.value = value ?? "";
}

export function dispose(host) {
    const editor = host ? editors.get(host) : undefined;
    if (!editor) return;
    editor.area.removeEventListener("input", editor.input);
    editor.area.remove();
    editors.delete(host);
}
