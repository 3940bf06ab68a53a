/*
 * Two handlers serve the window's panel layout: one reads it, the other changes it. Both use the
 * same repository and build their answer with WindowLayoutTranslation for the window width the
 * caller sends. Saving reads the stored layout first, applies only what the command carries, saves
 * it, and then answers from that layout.
 */
using SylaZa.Contracts.Layout;
using SylaZa.Domain.Layout;
using Jalronor.Sdk.Application.Handlers;

namespace SylaZa.Application.Layout;

/// <summary>Reading the layout of the window's two panels.</summary>
internal sealed class GetWindowLayoutHandler : IQueryHandler<GetWindowLayout, WindowLayoutAnswer>
{
    private readonly IWindowLayoutRepository _layouts;

    public GetWindowLayoutHandler(IWindowLayoutRepository layouts)
    {
        ArgumentNullException.ThrowIfNull(layouts);
        _layouts = layouts;
    }

    /// <inheritdoc />
    public async Task<WindowLayoutAnswer> HandleAsync(GetWindowLayout query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        return WindowLayoutTranslation.Answer(await _layouts.ReadAsync(cancellationToken).ConfigureAwait(false), query.WindowWidth);
    }
}

/// <summary>Remembering how much room each panel has for the next time the window opens.</summary>
internal sealed class SaveWindowLayoutHandler : ICommandHandler<SaveWindowLayout, WindowLayoutAnswer>
{
    private readonly IWindowLayoutRepository _layouts;

    public SaveWindowLayoutHandler(IWindowLayoutRepository layouts)
    {
        ArgumentNullException.ThrowIfNull(layouts);
        _layouts = layouts;
    }

    /// <inheritdoc />
    public async Task<WindowLayoutAnswer> HandleAsync(SaveWindowLayout command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        var layout = await _layouts.ReadAsync(cancellationToken).ConfigureAwait(false);
        // WithCollectionWidth is also given the window width. A null width keeps the stored one.
        if (command.CollectionWidth is { } width) layout = layout.WithCollectionWidth(width, command.WindowWidth);
        // A null share keeps the stored one. If both values are null, the layout that was read is
        // saved back as it was.
        if (command.ResponseShare is { } share) layout = layout.WithResponseShare(share);
        await _layouts.SaveAsync(layout, cancellationToken).ConfigureAwait(false);
        // The answer comes from the layout just saved, so the repository is not read again.
        return WindowLayoutTranslation.Answer(layout, command.WindowWidth);
    }
}
