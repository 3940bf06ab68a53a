// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.History), not to be had: written from its callers.
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;

namespace Jalronor.Sdk.Desktop.History;

/// <summary>Records <paramref name="Item"/> in the scope's history, with <paramref name="Attachment"/> kept beside it when there is one.</summary>
public sealed record RecordHistory<T>(string Scope, T Item, byte[]? Attachment = null) : ICommand<HistoryRecording>;

internal sealed class RecordHistoryHandler<T>(ExecutionHistory<T> history) : ICommandHandler<RecordHistory<T>, HistoryRecording>
{
    public async Task<HistoryRecording> HandleAsync(RecordHistory<T> command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        var entry = await history.RecordAsync(command.Scope, command.Item, command.Attachment, cancellationToken).ConfigureAwait(false);
        return new HistoryRecording(entry.Id);
    }
}
