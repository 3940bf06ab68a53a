// Stand-in for the maker's desktop UI kit (Jalronor.Sdk.Desktop.Ui): written from its callers in SylaZa.Ui.
const listeners = new Map();
let next = 0;

export function listen(dotnet) {
    const onKey = event => {
        if ((event.ctrlKey || event.metaKey) && !event.altKey && !event.shiftKey && event.key.toLowerCase() === 'q') {
            event.preventDefault();
            dotnet.invokeMethodAsync('Quit');
        }
    };
    window.addEventListener('keydown', onKey);
    listeners.set(++next, onKey);
    return next;
}

export function stop(id) {
    const onKey = listeners.get(id);
    if (onKey) {
        window.removeEventListener('keydown', onKey);
        listeners.delete(id);
    }
}
