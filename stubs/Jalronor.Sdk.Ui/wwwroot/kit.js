// Stand-in for the maker's UI kit (Jalronor.Sdk.Ui), not to be had: the few browser calls its stand-in components need.

// Scrolls the element with the id into view (a tree's selected row).
export function show(id) {
    document.getElementById(id)?.scrollIntoView({ block: "nearest" });
}

// Where the caret is in a text area: [selectionStart, selectionEnd].
export function caret(area) {
    return [area.selectionStart, area.selectionEnd];
}

// Selects a span of a text area's text and scrolls to it.
export function select(area, start, end) {
    area.focus();
    area.setSelectionRange(start, end);
}

// Tells the component (EndInView) whenever the end of the text area's text is in view.
export function watchEnd(area, component) {
    const check = () => {
        if (area.scrollTop + area.clientHeight >= area.scrollHeight - 24) component.invokeMethodAsync("EndInView");
    };
    area.addEventListener("scroll", check);
    area._kitCheck = check;
    check();
}

export function checkEnd(area) {
    area?._kitCheck?.();
}

export function unwatchEnd(area) {
    if (area?._kitCheck) area.removeEventListener("scroll", area._kitCheck);
}

// A splitter's bar: reports drags (Grabbed, Dragged with the pixels moved since the grab, Dropped) and the extent
// of the area it splits along its axis (AreaMeasured), whenever that area changes size.
export function splitter(bar, component, across) {
    const along = e => across ? e.clientX : e.clientY;
    const down = e => {
        if (e.button !== 0) return;
        e.preventDefault();
        bar.setPointerCapture(e.pointerId);
        const start = along(e);
        component.invokeMethodAsync("Grabbed");
        const move = m => component.invokeMethodAsync("Dragged", along(m) - start);
        const up = () => {
            bar.removeEventListener("pointermove", move);
            bar.removeEventListener("pointerup", up);
            component.invokeMethodAsync("Dropped");
        };
        bar.addEventListener("pointermove", move);
        bar.addEventListener("pointerup", up);
    };
    bar.addEventListener("pointerdown", down);
    const area = bar.parentElement;
    const observer = new ResizeObserver(() => {
        const box = area.getBoundingClientRect();
        component.invokeMethodAsync("AreaMeasured", Math.round(across ? box.width : box.height));
    });
    if (area) observer.observe(area);
    bar._kitRelease = () => { bar.removeEventListener("pointerdown", down); observer.disconnect(); };
}

// Writes a splitter's size into its CSS variable on the pane it controls and on the area, so the layout follows at once.
export function size(bar, controls, variable, pixels) {
    const value = pixels + "px";
    bar.parentElement?.style.setProperty(variable, value);
    if (controls) document.getElementById(controls)?.style.setProperty(variable, value);
}

export function release(bar) {
    bar?._kitRelease?.();
}
