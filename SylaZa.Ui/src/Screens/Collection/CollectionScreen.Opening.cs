using SylaZa.Application.History;
using SylaZa.Application.Requests;
using SylaZa.Contracts.History;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Runs;
using SylaZa.Ui.Components.Runs;

namespace SylaZa.Ui.Screens.Collection;

public sealed partial class CollectionScreen
{
    /// <summary>
    /// Opens one request with the headers and auth it inherits. A request
    /// that is gone is reported and the tree read again.
    /// </summary>
    private async Task ReadAndOpenAsync(Guid id)
    {
        RequestAnswer answer = await Dispatcher.QueryAsync(new GetRequest(Id, id));
        SavedRequest? request = answer.Request;
        if (request is null)
        {
            // Reports the loss before the tree is read again, so the stale entry leaves the tree.
            RequestGone();
            await ReadTheTreeAsync();
            return;
        }
        IReadOnlyList<InheritedHeaderRow> inherited = await Dispatcher.QueryAsync(new GetInheritedHeaders(Id, id));
        InheritedAuthRow inheritedAuth = await Dispatcher.QueryAsync(new GetInheritedAuth(Id, id));

        // Inherited headers and auth are set on the page before it opens, so it never shows
        // without them.
        _workspace.Open(await WithTheResponseKeptAsync(OpenRequest.Of(request, null) with
        {
            Inherited = inherited,
            InheritedAuth = inheritedAuth,
        }));
    }

    /// <summary>
    /// Fills in the scheduling dialog for a folder, or for the whole
    /// collection when no folder is given and the collection has a name.
    /// </summary>
    private async Task ScheduleOfFolderAsync(TreePlace? folder)
    {
        // With no folder and no collection name there is nothing to name the dialog by, so the
        // dialog stays as it was.
        if (folder is not null || NameOfTheCollection is not null)
        {
            IReadOnlyList<TreeItem> items = await ItemsOfAsync(folder?.Id);
            RunRequestsLayout layout = await Dispatcher.QueryAsync(new LayOutRunRequests(items));
            // Folder is null only on the collection path, so the collection name read again here
            // picks the collection-wide dialog.
            _scheduling = folder is null
                ? NameOfTheCollection is null ? null : new ScheduleAsked { Folder = null, Name = NameOfTheCollection, Items = items, Requests = layout }
                : new ScheduleAsked { Folder = folder.Id, Name = folder.Name, Items = items, Requests = layout };
        }
    }

    /// <summary>
    /// Fills in the scheduling dialog for editing an existing schedule,
    /// keeping the requests it leaves out unchecked.
    /// </summary>
    private async Task EditTheScheduleAsync(RunScheduleSummary schedule)
    {
        IReadOnlyList<TreeItem> items = await ItemsOfAsync(schedule.FolderId);

        // LeftOut keeps the requests the schedule skipped unchecked in the fresh layout, while
        // requests added since are laid out too.
        var requests = await Dispatcher.QueryAsync(
            new LayOutRunRequests(items)
            {
                LeftOut = schedule.Unchecked,
            });
        ScheduleAsked asked = new()
        {
            Folder = schedule.FolderId,
            Name = schedule.Name,
            Items = items,
            Requests = requests,
            Edited = schedule,
        };
        _scheduling = asked;
        // The dialog is drawn here at once, since this path sets the dialog after the awaits.
        DrawTheDialogs();
    }

    /// <summary>
    /// Opens one of this collection's sent entries: on its request when the
    /// collection still has it, otherwise on a history tab of its own. An
    /// entry that cannot be found tells the history list that it changed.
    /// </summary>
    private async Task OpenFromTheHistoryAsync(Guid entry)
    {
        SentEntry? found = await Dispatcher.QueryAsync(new GetSentEntry(Id, entry));
        if (found is null)
        {
            HistoryChanged();
            return;
        }

        // What the sent entry showed, kept by whichever page shows it.
        ShownFromHistory shown = new()
        {
            Entry = found.Id,
            Answer = found.Answer,
            SentAt = found.SentAt,
            AssertionsSent = found.Draft.Assertions.Count,
        };

        // The request itself when this collection still has it.
        Guid asked = found.Summary.RequestId;
        // An open page means the request is still here without a query; otherwise the store is
        // asked, so a request not yet open still counts.
        bool isThere = OpenOf(asked) is not null;
        if (!isThere)
        {
            RequestAnswer answer = await Dispatcher.QueryAsync(new GetRequest(Id, asked));
            isThere = answer.Request is not null;
        }

        if (isThere)
        {
            await OpenAsync(asked);

            // OpenAsync may still leave no open page for the request, so the entry then falls
            // through to a history tab of its own.
            if (OpenOf(asked) is OpenRequest existing)
            {
                Update(asked, before => before with { FromHistory = shown });
                return;
            }
        }

        // Otherwise the entry gets a history tab of its own: its draft,
        // labelled by what was sent and when.
        OpenRequest page = new()
        {
            Id = HistoryTab,
            Title = Text["Collection_History_Tab", NameOf(found.Summary), found.SentAt.ToLocalTime().ToString("t", System.Globalization.CultureInfo.CurrentCulture)],
            OfHistory = true,
            Saved = found.Draft,
            Draft = found.Draft,
            FromHistory = shown,
        };

        // A history tab already open is replaced in place rather than opened twice.
        if (OpenOf(HistoryTab) is OpenRequest foundAlready)
        {
            _workspace.Replace(foundAlready.Key, page);
        }

        // Opens the replaced history tab when one exists, so a second history tab is never added;
        // only when none is open does the new page go in.
        _workspace.Open(OpenOf(HistoryTab) ?? page);
    }
}
