using SylaZa.Application.Sessions;
using Jalronor.Sdk.Desktop;
using Jalronor.Sdk.Desktop.Windows;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui;

/// <summary>The desktop side of the collections the windows show.</summary>
/// <remarks>
/// Each window names itself for what it shows, can open others, and closes or fronts the
/// window that shows a given collection.
/// </remarks>
public sealed class CollectionWindows
{
    private readonly OpenCollections _open;
    private readonly IDesktopWindows _windows;
    private readonly IDesktopWindow _window;
    private readonly DesktopHostKind _host;

    public CollectionWindows(OpenCollections open, IDesktopWindows windows, IDesktopWindow window
        , DesktopHostKind host, IStringLocalizer<App> text)
    {
        ArgumentNullException.ThrowIfNull(open);
        ArgumentNullException.ThrowIfNull(windows);
        ArgumentNullException.ThrowIfNull(window);
        ArgumentNullException.ThrowIfNull(text);

        _open = open;
        _windows = windows;
        _window = window;
        _host = host;
        Text = text;

        // The open collections are tied to the desktop windows as soon as this is built, before
        // any show, open or close call reaches them.
        open.Attach(windows);
    }

    private IStringLocalizer<App> Text { get; }

    /// <summary>Whether this host opens other windows itself.</summary>
    public bool OpensOthers => _host != DesktopHostKind.CrossPlatformApp;

    /// <summary>Whether some other desktop window is open.</summary>
    public bool OthersAreOpen
    {
        get
        {
            // True as soon as any listed window differs from this one; an empty list, or one
            // holding only this window, gives false.
            foreach (DesktopWindowId open in _windows.Open)
            {
                if (open != _window.Id)
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>This window, for its settings page to render inside.</summary>
    public IDesktopWindow Window => _window;

    /// <summary>
    /// Shows a collection here, or the welcome when none is named, and names the window accordingly.
    /// </summary>
    public Task ShowAsync(Guid? collection, string? name)
    {
        Name(name);

        return _open.ShowAsync(_window, collection);
    }

    /// <summary>Names this window for what it shows, or with the product's name alone when it shows nothing.</summary>
    public void Name(string? name)
    {
        string product = Text["App_ProductName"].Value;

        // With no name the title is the product name alone; otherwise the localized format takes
        // the name and then the product as its arguments.
        _windows.SetTitle(_window.Id, name is null ? product : Text["App_WindowTitle", name, product].Value);
    }

    /// <summary>Whether a collection is already shown in another window.</summary>
    public bool ShowsElsewhere(Guid collection)
    {
        IDesktopWindow? shown = _open.WindowOf(collection);

        return shown is not null && shown.Id != _window.Id;
    }

    /// <summary>Brings a collection shown elsewhere to the front, if it is.</summary>
    public bool BringToFront(Guid collection)
    {
        // False when the collection is shown nowhere or only here; otherwise the result is whether
        // activating the other window succeeded.
        if (!ShowsElsewhere(collection))
        {
            return false;
        }

        IDesktopWindow? shown = _open.WindowOf(collection);

        return shown is not null && _windows.Activate(shown.Id);
    }

    /// <summary>
    /// Opens another window for a collection - the row's New Window item.
    /// </summary>
    public Task OpenInANewWindowAsync(Guid collection)
    {
        // On the cross-platform host nothing opens and the task completes at once, so the result
        // does not show whether a window opened.
        return OpensOthers ? _open.OpenAsync(collection, CollectionAddress.Of(collection), CancellationToken.None)
            : Task.CompletedTask;
    }

    /// <summary>Opens the welcome in another window.</summary>
    public Task OpenTheWelcomeAsync()
    {
        return OpensOthers ? _windows.OpenAsync("/", CancellationToken.None) : Task.CompletedTask;
    }

    /// <summary>Closes the window that shows a collection, unless that window is this one.</summary>
    public Task<bool> CloseTheWindowOfAsync(Guid collection)
    {
        IDesktopWindow? shown = _open.WindowOf(collection);

        // When this window shows the collection, success is reported without closing, so a window
        // never closes itself here; every other case, including no window at all, goes to the open
        // collections.
        return shown is not null && shown.Id == _window.Id
            ? Task.FromResult(true)
            : _open.CloseAsync(collection, CancellationToken.None);
    }

    /// <summary>Takes the collections the application was closed while showing, once, to be shown again.</summary>
    public Task<IReadOnlyList<Guid>> TakeTheReopeningAsync()
    {
        return _open.TakeTheReopeningAsync(CancellationToken.None);
    }
}
