// Stand-in for the maker's UI kit (Jalronor.Sdk.Ui), not to be had: places an open popup by its origin.

// Under the element with the id (flipped above it when there is no room below), or at the point; kept inside the window; then focused.
export function place(popup, anchorId, x, y) {
    if (!popup) return;
    const anchor = anchorId ? document.getElementById(anchorId) : null;
    const size = popup.getBoundingClientRect();
    let left = x, top = y;
    if (anchor) {
        const at = anchor.getBoundingClientRect();
        left = at.left;
        top = at.bottom;
        if (top + size.height > window.innerHeight && at.top - size.height >= 0) top = at.top - size.height;
    }
    popup.style.left = `${Math.max(0, Math.min(left, window.innerWidth - size.width))}px`;
    popup.style.top = `${Math.max(0, Math.min(top, window.innerHeight - size.height))}px`;
    popup.focus();
}
