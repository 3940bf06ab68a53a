using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SylaZa.Application.Requests;
using SylaZa.Application.Responses;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Sending;
using SylaZa.Contracts.Sessions;
using SylaZa.Contracts.Transfer;
using Microsoft.AspNetCore.Components;

namespace SylaZa.Ui.Screens.Collection;

public sealed partial class CollectionScreen
{
    /// <summary>
    /// Reads what a restored tab shows: a saved request with what its parents pass down and any kept
    /// response, or the settings of a folder or of the collection.
    /// </summary>
    async Task<OpenRequest?> ReopenAsync(RenromexTab tab)
    {
        switch (tab.Kind)
        {
            case RenromexTabKind.Request:
                if ((await Dispatcher.QueryAsync(new GetRequest(Id, tab.Id))).Request is not { } saved)
                {
                    return null;
                }

                var open = OpenRequest.Of(saved, tab.Draft) with
                {
                    Inherited = await Dispatcher.QueryAsync(new GetInheritedHeaders(Id, tab.Id)),
                    InheritedAuth = await Dispatcher.QueryAsync(new GetInheritedAuth(Id, tab.Id)),
                };

                return await WithTheResponseKeptAsync(open);

            // A folder tab is read only while its folder is still in the tree; otherwise it falls
            // to the default and gives null.
            case RenromexTabKind.Folder when Find(tab.Id) is { Kind: TreeItemKind.Folder }:
            case RenromexTabKind.Collection when tab.Id == Id:
                // A null scope asks for the settings of the whole collection.
                var scope = tab.Kind is RenromexTabKind.Folder ? (Guid?)tab.Id : null;

                return (await Dispatcher.QueryAsync(new GetScopeSettings(Id, scope))).Settings is { } settings
                    ? SettingsTab(scope, settings, tab.Settings)
                    : null;

            default:
                return null;
        }
    }

    /// <summary>Saves what the pending leave would lose, then goes; a failed save cancels it.</summary>
    async Task LeaveAsync()
    {
        if (_leaving is not { } leaving)
        {
            return;
        }

        // Cleared before saving so a second call while saves are awaited finds nothing pending and
        // returns.
        _leaving = null;

        foreach (var open in ModifiedOf(leaving))
        {
            if (!await SaveAsync(open.Id))
            {
                // The first failed save stops the loop; later modified requests stay unsaved and
                // the leave is refused.
                Answer(false);

                leaving.Closing?.TrySetResult(false);

                return;
            }
        }

        await GoAsync(leaving);
    }

    /// <summary>Rereads the collection after a sync, closing what it removed and refreshing what it changed.</summary>
    public async Task SyncedAsync(SpecificationSyncAnswer answer)
    {
        _syncing = null;

        await ReadTheTreeAsync();
        await ReadTheSpecificationAsync();

        var removed = new HashSet<Guid>(answer.Removed);

        // A removed id may still be open in a tab; closing it first keeps the loop below from
        // refreshing a request that no longer exists.
        _workspace.CloseWhere(open => removed.Contains(open.Id));

        foreach (var id in answer.Changed)
        {
            if (OpenOf(id) is null)
            {
                continue;
            }

            if ((await Dispatcher.QueryAsync(new GetRequest(Id, id))).Request is { } saved)
            {
                // Only the saved state is replaced, so a draft the user is editing stays as it was
                // after the sync.
                var fresh = OpenRequest.Of(saved, null).Saved;

                Update(id, open => open with { Saved = fresh });
            }
        }

        // Read last, once the tree is fresh, so inherited headers and auth reflect the synced
        // parents.
        await ReadTheInheritedAsync();
    }

    /// <summary>Puts the response kept for the request back into it, if there is one.</summary>
    async Task<OpenRequest?> WithTheResponseKeptAsync(OpenRequest open)
    {
        var kept = await Dispatcher.QueryAsync(new GetKeptResponse(Id, open.Id));

        return kept is null
            ? open
            : open with
            {
                Answer = SendAnswer.Received(kept.Response),
                ReceivedAt = kept.ReceivedAt,
                AssertionsSent = open.Draft.Assertions.Count,
            };
    }
}
