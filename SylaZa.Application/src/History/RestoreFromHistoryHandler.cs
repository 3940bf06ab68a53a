using System.Globalization;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.History;
using Jalronor.Sdk.Desktop.Projects;
using SylaZa.Application.Assertions;
using SylaZa.Application.Extraction;
using SylaZa.Application.Requests;
using SylaZa.Contracts.Requests;
using SylaZa.Domain.History;
using SylaZa.Domain.Requests;

namespace SylaZa.Application.History;

/// <summary>
/// Copies one remembered send into a new saved request. The request goes into the asked folder
/// when the collection still holds it, otherwise to the top level. Its name is the remembered
/// name followed by the time it last ran, cut so the whole stays within the name limit.
/// </summary>
internal sealed class RestoreFromHistoryHandler : ICommandHandler<RestoreFromHistory, TreeChangeAnswer>
{
    private readonly IDispatcher _dispatcher;
    private readonly ICollectionContentRepository _contents;
    private readonly TimeProvider _clock;

    public RestoreFromHistoryHandler(IDispatcher dispatcher, ICollectionContentRepository contents, TimeProvider clock)
    {
        ArgumentNullException.ThrowIfNull(dispatcher);
        ArgumentNullException.ThrowIfNull(contents);
        ArgumentNullException.ThrowIfNull(clock);
        _dispatcher = dispatcher;
        _contents = contents;
        _clock = clock;
    }

    public async Task<TreeChangeAnswer> HandleAsync(RestoreFromHistory command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);

        // A missing entry, either for this collection's history scope or for the id, is refused
        // before anything is read or created, so nothing is left half made.
        var entry = await _dispatcher.QueryAsync(
            new GetHistoryEntry<SentRequest>(RenromexHistory.ScopeOf(command.CollectionId), command.EntryId), cancellationToken).ConfigureAwait(false);
        if (entry is null)
        {
            return TreeChangeAnswer.Refused(RequestRefusal.NotFound);
        }

        var stored = await _contents.ReadAsync(new SavedProjectId(command.CollectionId), cancellationToken).ConfigureAwait(false);
        var asked = command.FolderId;
        // The folder counts only when one was asked and the stored collection has content listing
        // it; a deleted folder or empty collection sends the request to the top level instead of
        // failing the create.
        var held = asked is { } folder && stored.Content is { } content && content.Folders.Any(each => each.Id.Value == folder);

        // The run time is shown in the clock's local zone and the current culture's short time, so
        // the stamp's length varies by culture and is measured, not assumed.
        var stamp = TimeZoneInfo.ConvertTime(entry.LastRun, _clock.LocalTimeZone).ToString("t", CultureInfo.CurrentCulture);
        var suffix = $" ({stamp})";
        var name = entry.Item.Request.Name;
        // Only the remembered name is cut, never the stamp: a 198-character name with the
        // 8-character suffix " (14:05)" is cut to 192 characters, giving exactly 200. Any name
        // that fits is left as it is.
        if (name.Length + suffix.Length > ApiRequest.MaximumNameLength)
        {
            name = name[..(ApiRequest.MaximumNameLength - suffix.Length)];
        }

        var created = await _dispatcher.SendAsync(
            new CreateRequest(command.CollectionId, held ? asked : null, name + suffix), cancellationToken).ConfigureAwait(false);
        // When the create is refused there is no id to save into, so its answer is passed on
        // unchanged.
        if (created.CreatedId is not { } id)
        {
            return created;
        }

        // The request is created empty first and only then filled with the remembered content,
        // since the save needs the new id.
        var saved = await _dispatcher.SendAsync(
            new SaveRequest(command.CollectionId, id, SentDraftTranslation.ToContract(entry.Item.Request)), cancellationToken).ConfigureAwait(false);
        // An unchanged save returns its own answer instead of Created, even though the request now
        // exists.
        return saved.Changed ? TreeChangeAnswer.Created(id) : saved;
    }
}

/// <summary>
/// Turns a draft from the editor into a domain request and a domain request back into the
/// draft the editor's save takes.
/// </summary>
internal static class SentDraftTranslation
{
    /// <summary>
    /// Read a draft into a domain request, null when its method cannot be translated.
    /// </summary>
    public static ApiRequest? ToDomain(RequestId id, string name, FolderId? folder, RequestDraft draft)
        => MethodTranslation.TryToDomain(draft.Method, out var method, out _)
            ? ApiRequest.Restore(id, name, folder, 0, method, draft.Url,
                RowTranslation.ToDomain(draft.Parameters),
                RowTranslation.ToDomain(draft.Headers),
                BodyTranslation.ToDomain(draft.Body),
                AuthTranslation.ToDomain(draft.Auth.Chosen, false),
                AssertionTranslation.ToDomain(draft.Assertions),
                PathValueTranslation.ToDomain(draft.PathValues),
                draft.BodySchema,
                ExtractionTranslation.ToDomain(draft.Extractions),
                draft.PreRequestScript, draft.TestScript)
            : null;

    public static RequestDraft ToContract(ApiRequest request)
    {
        // The name and flag passed here are dropped, since the draft keeps only content, not name
        // or placement.
        var saved = SavedRequestTranslation.ToContract(request, string.Empty, false);
        return new RequestDraft
        {
            Method = saved.Method,
            Url = saved.Url,
            Parameters = saved.Parameters,
            Headers = saved.Headers,
            Body = saved.Body,
            Auth = saved.Auth,
            Assertions = saved.Assertions,
            Extractions = saved.Extractions,
            PathValues = saved.PathValues,
            BodySchema = saved.BodySchema,
            PreRequestScript = saved.PreRequestScript,
            TestScript = saved.TestScript
        };
    }
}
