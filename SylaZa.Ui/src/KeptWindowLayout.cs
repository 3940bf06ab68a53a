using System;
using System.Threading;
using System.Threading.Tasks;
using SylaZa.Application.Layout;
using SylaZa.Contracts.Layout;
using Jalronor.Sdk.Application.Dispatching;

namespace SylaZa.Ui;

/// <summary>What this window keeps of the app-wide layout: the collection pane's width
/// and how the request editor and the response pane divide the space beside it. Read
/// asynchronously and once.</summary>
public sealed class KeptWindowLayout
{
    /// <summary>
    /// Passed as the window id, since the layout is app-wide rather than kept per window.
    /// </summary>
    private const int AnyWindow = 0;

    /// <summary>
    /// Until a read or Keep lands, the properties report WindowLayoutLimits.Default, so the window
    /// can lay out before any answer.
    /// </summary>
    private volatile WindowLayoutAnswer _kept = WindowLayoutLimits.Default;

    // volatile, because the read that sets the flag can finish on a different thread
    // from the one that checks it.
    private volatile bool _read;

    /// <summary>Whether layout has been read or kept.</summary>
    public bool IsRead => _read;

    /// <summary>The collection pane's width the window was last left at.</summary>
    public int CollectionWidth => _kept.KeptCollectionWidth;

    /// <summary>The share of the split that goes to the response pane.</summary>
    public double ResponseShare => _kept.ResponseShare;

    /// <summary>Reads layout once. Later calls find it read and return.</summary>
    public async Task ReadAsync(IDispatcher dispatcher, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(dispatcher);
        if (_read) return;
        // Both checks of _read are needed: one skips the query when layout is already read, the
        // other drops this result if Keep ran while the query was awaited.
        var layout = await dispatcher.QueryAsync(new GetWindowLayout(AnyWindow), cancellationToken).ConfigureAwait(false);
        // A confirmed event can land under this fetch, since each lands without waiting for
        // the last. Then its numbers are newer than this read's, and this must not land over it.
        if (_read) return;
        Keep(layout);
    }

    /// <summary>Keeps the given layout and marks it read.</summary>
    public void Keep(WindowLayoutAnswer layout)
    {
        ArgumentNullException.ThrowIfNull(layout);
        // The layout is stored before the flag is set, so a thread that sees _read as true also
        // sees this layout.
        _kept = layout;
        _read = true;
    }
}
