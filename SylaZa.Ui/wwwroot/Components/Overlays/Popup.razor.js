// Places an open popup under the element it opens from (its left edges lined up, or its right edges when it opens to the anchor's left), kept inside the window.
export function place(popup, anchorId, leftToTheAnchor) {
    const anchor = anchorId ? document.getElementById(anchorId) : null;
    if (!popup || !anchor) return;
    const at = anchor.getBoundingClientRect();
    const size = popup.getBoundingClientRect();
    let left = leftToTheAnchor ? at.right - size.width : at.left;
    let top = at.bottom;
    if (top + size.height > window.innerHeight && at.top - size.height >= 0) top = at.top - size.height;
    left = Math.max(0, Math.min(left, window.innerWidth - size.width));
    popup.style.left = `${left}px`;
    popup.style.top = `${top}px`;
    popup.focus();
}
