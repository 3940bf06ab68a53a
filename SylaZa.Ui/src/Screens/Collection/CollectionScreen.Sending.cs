using SylaZa.Application.Environments;
using SylaZa.Application.GraphQl;
using SylaZa.Application.Requests;
using SylaZa.Application.Sending;
using SylaZa.Application.Transfer;
using SylaZa.Contracts.Environments;
using SylaZa.Contracts.Extraction;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Sending;
using SylaZa.Ui.Components.Environments;
using SylaZa.Ui.Components.Requests;
using SylaZa.Ui.Components.Responses;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop;
using Jalronor.Sdk.Desktop.Ui.Components.Editor;
using Jalronor.Sdk.Desktop.Ui.Components.Feedback;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Components.Overlays;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Screens.Collection;

public sealed partial class CollectionScreen : ComponentBase, IAsyncDisposable
{
    /// <summary>Sends a request of an open tab and applies its answer to that tab.</summary>
    internal async Task SendAsync(Guid id)
    {
        // The addresses are read before the tab is looked up, so the send works from the draft as
        // it stands after that read.
        await ReadTheAddressesNowAsync();
        var sending = OpenOf(id);
        // The Sending flag is what keeps a second click from starting a parallel send of the same
        // tab, since _sendings holds only one source per id.
        if (sending is null || sending.Sending || sending.IsSettings || sending.OfHistory)
        {
            // The tab is gone, already sending, or it is a settings or history tab: nothing to send.
            return;
        }
        // A method that cannot be sent is refused before anything goes out.
        var method = RequestMethods.RefusalOf(sending.Draft.Method);
        if (method is not null)
        {
            RefuseTheMethod(sending.Draft, Text["Collection_RequestNotSent"]);
            return;
        }
        // A header with an invalid name is refused here, not half sent.
        if (FirstInvalidHeaderOf(sending.Draft) is not null)
        {
            RefuseTheHeaders(id, sending.Draft, Text["Collection_RequestNotSent"]);
            return;
        }
        using var cancelling = new CancellationTokenSource();
        // The source is registered before the tab is marked as sending, so a stop asked for as
        // soon as the button changes already finds it.
        _sendings[id] = cancelling;
        sending.Progress.Set(null);
        Update(id, static tab => tab with { Sending = true });
        var progress = new ToldProgress(sending.Progress);
        SendAnswer answer;
        try
        {
            answer = await Dispatcher.SendAsync(
                new SendRequest(sending.Draft)
                {
                    CollectionId = Id,
                    RequestId = id,
                    Progress = progress
                },
                cancelling.Token);
        }
        catch (OperationCanceledException) when (cancelling.IsCancellationRequested)
        {
            answer = SendAnswer.Failed(new FailedAnswer { Reason = SendFailureReason.Cancelled });
        }
        catch (Exception problem)
        {
            answer = SendAnswer.Failed(
                new FailedAnswer { Reason = SendFailureReason.Other, Message = problem.Message });
        }
        finally
        {
            // The finally runs on success, cancellation and failure alike, so the tab never stays
            // marked as sending and its progress is always cleared, whatever the dispatcher did.
            progress.Stop();
            // Removing the source before the awaiting code leaves the method means a later
            // StopSending for this id finds nothing, so it cannot cancel a source that the using
            // block is about to dispose.
            _sendings.Remove(id);
            sending.Progress.Set(null);
            Update(id, static tab => tab with { Sending = false });
        }
        // The sender's own refusals come back as answers, not exceptions. They are checked in this
        // order and the first match wins, so a request refused for its method never also shows a
        // body or auth warning.
        if (answer.InvalidMethod)
        {
            RefuseTheMethod(sending.Draft, Text["Collection_RequestNotSent"]);
            return;
        }
        if (answer.InvalidHeaderName is { } header)
        {
            Warn(Text["Collection_RequestNotSent"], new Said("Collection_InvalidHeaderName", header));
            return;
        }
        if (answer.BodyTooLarge)
        {
            RefuseTheBody(Text["Collection_RequestNotSent"]);
            return;
        }
        if (answer.InvalidGraphQlVariables is { } variables)
        {
            Warn(Text["Collection_RequestNotSent"],
                new Said("Collection_InvalidGraphQlVariables", variables.Line, variables.Column));
            return;
        }
        if (answer.File is { } file)
        {
            Warn(Text["Collection_RequestNotSent"], FileRefusalSaying(file));
            return;
        }
        if (answer.InvalidBasicUser)
        {
            Warn(Text["Collection_RequestNotSent"], new Said("Collection_InvalidBasicUser"));
            ShowTheAuth(id);
            return;
        }
        if (answer.InvalidApiKeyName)
        {
            Warn(Text["Collection_RequestNotSent"], new Said("Collection_InvalidApiKeyName"));
            ShowTheAuth(id);
            return;
        }
        if (answer.AwsRefused is { } aws)
        {
            Warn(Text["Collection_RequestNotSent"], AwsRefusalSaying(aws));
            ShowTheAuth(id);
            return;
        }
        if (answer.OAuthRefused is { } oauth)
        {
            Warn(Text["Collection_RequestNotSent"], OAuthRefusalSaying(oauth));
            ShowTheAuth(id);
            return;
        }
        // A refused secret shows no warning. It marks the tab's auth refused and opens the auth
        // editor, so the user enters the secrets again.
        if (answer.SecretRefused)
        {
            Update(id, WithTheAuthRefused);
            ShowTheAuth(id);
            return;
        }
        // The answer came back: the tab shows it
        Update(id, change => Answered(change, sending, answer));
        HistoryChanged();
        // The variables are reread only after the tab has been updated and the history redrawn, so
        // a failed reread cannot keep the answer off the screen.
        await ReadTheVariablesKeptByAsync(answer);
    }

    /// <summary>
    /// What an AWS signing refusal says.
    /// </summary>
    private static Said AwsRefusalSaying(AwsRefusal refusal) => refusal.Reason switch
    {
        AwsRefusalReason.ServiceRequired => new Said("Collection_Aws_ServiceRequired"),
        AwsRefusalReason.ProfileRequired => new Said("Collection_Aws_ProfileRequired"),
        AwsRefusalReason.AccessKeyIdRequired => new Said("Collection_Aws_AccessKeyIdRequired"),
        AwsRefusalReason.RegionInvalid => new Said("Collection_Aws_RegionInvalid"),
        AwsRefusalReason.ProfileMissing => new Said("Collection_Aws_ProfileMissing"),
        AwsRefusalReason.RegionMissing => new Said("Collection_Aws_RegionMissing"),
        AwsRefusalReason.Unavailable => new Said("Collection_Aws_Unavailable"),
        _ when refusal.Detail is { Length: > 0 } said => new Said("Collection_Aws_CredentialsMissingSaid", said),
        _ => new Said("Collection_Aws_CredentialsMissing")
    };

    /// <summary>
    /// What an OAuth token refusal says. The renewal refusals carry what the authorization server said.
    /// </summary>
    private static Said OAuthRefusalSaying(OAuthTokenRefusal refusal) => refusal.Reason switch
    {
        OAuthTokenRefusalReason.Expired => new Said("Collection_OAuth_Expired"),
        OAuthTokenRefusalReason.ClientInvalid => new Said("Collection_OAuth_ClientInvalid"),
        OAuthTokenRefusalReason.RenewalRefused =>
            new Said("Collection_OAuth_RenewalRefused", WhatTheServerSaid(refusal)),
        OAuthTokenRefusalReason.RenewalUnreachable =>
            new Said("Collection_OAuth_RenewalUnreachable", WhatTheServerSaid(refusal)),
        OAuthTokenRefusalReason.TokenUnread => new Said("Collection_OAuth_TokenUnread"),
        _ => new Said("Collection_OAuth_Missing")
    };

    /// <summary>
    /// "invalid_grant: código expirado", or whichever half came. It is the server's text, so it keeps
    /// its language.
    /// </summary>
    private static string WhatTheServerSaid(OAuthTokenRefusal refusal)
    {
        var error = refusal.Error;
        var description = refusal.Description;
        // Either half may be missing: "invalid_grant" alone gives "invalid_grant", a description
        // alone gives just that text, and both missing give an empty string.
        return error is { Length: > 0 } && description is { Length: > 0 }
            ? $"{error}: {description}"
            : error is { Length: > 0 } ? error : description is { Length: > 0 } ? description : string.Empty;
    }

    /// <summary>
    /// What a refused file choice says. A vanished file, a denied one and a changed one are told apart.
    /// </summary>
    private Said FileRefusalSaying(FileRefusal file) => file.Reason switch
    {
        FileRefusalReason.NotFound => new Said("Collection_FileNotFound", file.Path),
        FileRefusalReason.Denied => new Said("Collection_FileDenied", file.Path),
        FileRefusalReason.Changed => new Said("Collection_FileChanged", file.Path),
        _ when Host == DesktopHostKind.Demo => new Said("Collection_FileUnavailableInTheDemo"),
        _ => new Said("Collection_FileUnavailable", file.Path)
    };

    /// <summary>
    /// Shows a warning with its title and the reason.
    /// </summary>
    private void Warn(string title, Said why)
    {
        Notifications.Show(new NotificationItem
        {
            Key = string.Empty,
            Kind = NotificationKind.Warning,
            Title = title,
            Text = why.In(Text),
            Message = Said.KeysOf(why)
        });
    }

    private void RefuseTheMethod(RequestDraft draft, string title)
    {
        Warn(title, new Said("Collection_InvalidMethod", draft.Method.Name));
    }

    private void RefuseTheBody(string title)
    {
        // The 5 is passed to the localized text as its argument.
        Warn(title, new Said("Collection_BodyTooLarge", RequestLimits.BodyMaximumMegabytes));
    }

    /// <summary>
    /// Warns, and shows the invalid header when the request is the one on screen.
    /// </summary>
    private void RefuseTheHeaders(Guid id, RequestDraft draft, string title)
    {
        // The header is looked up again here because this method takes only the draft. When every
        // name is valid, the warning gets an empty name.
        var header = FirstInvalidHeaderOf(draft);
        Warn(title, new Said("Collection_InvalidHeaderName", header?.Name ?? string.Empty));
        // Only the tab on screen has an editor to point at; for a background tab only the warning
        // shows.
        if (Current?.Id == id)
        {
            CurrentEditor?.ShowInvalidHeader();
        }
    }

    private void ShowTheAuth(Guid id)
    {
        if (Current?.Id == id)
        {
            CurrentEditor?.ShowAuth();
        }
    }

    /// <summary>Stops the sending of a request; the others keep theirs.</summary>
    internal void StopSending(Guid id)
    {
        if (_sendings.TryGetValue(id, out var cancelling))
        {
            cancelling.Cancel();
        }
    }

    /// <summary>
    /// Stops every sending still running.
    /// </summary>
    private void StopEverySending()
    {
        // The values are copied first because each cancelled send removes itself from _sendings in
        // its finally. Cancel can run continuations inline, and those would change the dictionary
        // while it is being enumerated.
        foreach (var cancelling in _sendings.Values.ToArray())
        {
            // No removing: each sending takes its own source out of the list when it stops
            cancelling.Cancel();
        }
    }

    /// <summary>
    /// Stops the sendings of the requests whose tab is closed. Only those: the others are still on
    /// screen, which is where their answer belongs.
    /// </summary>
    private void StopTheSendingsOfTheTabsClosed()
    {
        if (_sendings.Count == 0)
        {
            return;
        }
        // The keys are copied for the same reason: a stopped send takes its own entry out of the
        // dictionary.
        foreach (var request in _sendings.Keys.ToArray())
        {
            if (OpenOf(request) is null)
            {
                StopSending(request);
            }
        }
    }

    private async Task ReadTheInheritedAsync()
    {
        // A snapshot first. A settings or history tab has nothing to inherit.
        var requests = OpenTabs
            .Where(static tab => tab is { IsSettings: false, OfHistory: false })
            .Select(static tab => tab.Id)
            .ToArray();
        foreach (var request in requests)
        {
            var inherited = await Dispatcher.QueryAsync(new GetInheritedHeaders(Id, request));
            var inheritedAuth = await Dispatcher.QueryAsync(new GetInheritedAuth(Id, request));
            Update(request, theTab => theTab with { Inherited = inherited, InheritedAuth = inheritedAuth });
        }
    }

    /// <summary>
    /// Changes one request's tab in the list and in the workspace. A changed draft, settings or modified
    /// mark is a session change; a changed history source redraws the history.
    /// </summary>
    internal void Update(Guid? id, Func<OpenRequest, OpenRequest> change)
    {
        var tab = OpenOf(id);
        if (tab is null)
        {
            return;
        }
        var next = change(tab);
        // A change function that returns the same instance means nothing changed, so no write,
        // session change or redraw happens.
        if (ReferenceEquals(next, tab))
        {
            return;
        }
        _openTabs[_openAt[tab.Id]] = next;
        // _replacing stays set only for the duration of the workspace call, and the finally clears
        // it even if that call throws.
        _replacing = true;
        try
        {
            _workspace.Replace(tab.Key, next);
        }
        finally
        {
            _replacing = false;
        }
        // Drafts and settings are compared by reference, so any new instance counts as a session
        // change, even one whose contents are equal.
        if (!ReferenceEquals(next.Draft, tab.Draft) || !ReferenceEquals(next.Settings, tab.Settings) ||
            next.Modified != tab.Modified)
        {
            SessionChanged();
        }
        if (!ReferenceEquals(next.FromHistory, tab.FromHistory))
        {
            DrawTheHistory();
        }
    }

    /// <summary>
    /// Releases the GraphQL schemas of requests of another collection or whose tab is closed.
    /// </summary>
    private void ReleaseTheSchemasOfTheTabsClosed()
    {
        if (_graphQl.Count == 0)
        {
            return;
        }
        foreach (var (collection, request) in _graphQl.Keys.ToArray())
        {
            // Schemas of another collection are released too, so switching collections does not
            // keep the old ones alive.
            if (collection != Id || OpenOf(request) is null)
            {
                _graphQl.Remove((collection, request));
                // The release is not awaited, so this method can stay synchronous. A failure of
                // that send is never observed here.
                _ = Dispatcher.SendAsync(new ReleaseGraphQlSchema(collection, request));
            }
        }
    }

    /// <summary>
    /// The request is not there any more: tells the user so.
    /// </summary>
    private void RequestGone()
    {
        Notifications.Show(new NotificationItem
        {
            Key = string.Empty,
            Message = "Collection_RequestGone_Title",
            Kind = NotificationKind.Info,
            Title = Text["Collection_RequestGone_Title"],
            Text = Text["Collection_RequestGone_Text"]
        });
    }

    private static RequestRow? FirstInvalidHeaderOf(RequestDraft draft)
    {
        for (var index = 0; index < draft.Headers.Count; index++)
        {
            if (!RequestTables.IsValidHeaderName(draft.Headers[index].Name))
            {
                return draft.Headers[index];
            }
        }
        return null;
    }

    internal CollectionEnvironments Environments => _environments;

    internal EnvironmentsDialog? TheEnvironmentsDialog { get; set; }

    /// <summary>
    /// Done once the open environments dialog has compared its drafts; at once when none is open.
    /// </summary>
    private Task EnvironmentsComparedAsync() =>
        _managing is null || TheEnvironmentsDialog is not { } dialog
            ? Task.CompletedTask
            : dialog.ComparedAsync();

    private async Task ReadTheEnvironmentsAsync()
    {
        _environments = await Dispatcher.QueryAsync(new ListEnvironments(Id));
        DrawTheToolbar();
    }

    internal async Task SelectEnvironmentAsync(Guid? environment)
    {
        var answer = await Dispatcher.SendAsync(new SelectEnvironment(Id, environment));
        // A missing collection is only reported. The environments and marks are still reread, so
        // the toolbar matches what is left.
        if (answer.Refusal is EnvironmentRefusal.NotFound)
        {
            // The collection file vanished: that one no longer has anything to select
            Notifications.Show(new NotificationItem
            {
                Key = string.Empty,
                Message = "Collection_Gone_Text",
                Kind = NotificationKind.Info,
                Title = Text["Collection_Gone_Title"],
                Text = Text["Collection_Gone_Text"]
            });
        }
        await ReadTheEnvironmentsAsync();
        // A selection can flip the saved vs unsaved answer of the other tabs
        await ReadTheMarksAgainAsync();
    }

    internal async Task ManageEnvironmentsAsync()
    {
        // The dialog edits secret values too
        var environments = await Dispatcher.QueryAsync(new ListEnvironments(Id) { WithSecrets = true });
        var globals = await Dispatcher.QueryAsync(new GetGlobalVariables { WithSecrets = true });
        _managingGlobals = globals;
        _managing = environments.Environments;
        DrawTheDialogs();
    }

    internal Task<EnvironmentChangeAnswer> SaveGlobalVariablesAsync(GlobalVariablesDraft globals)
    {
        return Dispatcher.SendAsync(new SaveGlobalVariables(globals));
    }

    internal Task<EnvironmentImport> ImportEnvironmentAsync(string path)
    {
        return Dispatcher.QueryAsync(new ImportEnvironment(path));
    }

    internal Task<EnvironmentExport> ExportEnvironmentAsync(EnvironmentDraft environment, bool withSecretValues)
    {
        return Dispatcher.QueryAsync(
            new ExportEnvironment(environment) { WithSecretValues = withSecretValues });
    }

    internal Task<EnvironmentChangeAnswer> SaveEnvironmentsAsync(IReadOnlyList<EnvironmentDraft> environments)
    {
        return Dispatcher.SendAsync(new SaveEnvironments(Id, environments));
    }

    internal async Task EnvironmentsSavedAsync()
    {
        CloseTheEnvironments();
        await ReadTheEnvironmentsAsync();
        // Saving a value changes every tab already open
        await ReadTheMarksAgainAsync();
    }

    /// <summary>
    /// The dialog was cancelled. Only asks when there is something to lose: a dialog nobody typed into
    /// closes without a word.
    /// </summary>
    internal async Task CancelTheEnvironmentsAsync()
    {
        if (!_environmentsModified)
        {
            // Nothing was typed: nothing to lose
            CloseTheEnvironments();
            return;
        }
        // The question is started before the redraw that shows it, and the task is awaited only
        // after that redraw, so the confirmation is on screen while the user decides.
        var answer = AskToDiscardTheEnvironmentsAsync();
        // Renders the confirmation above the dialog
        DrawTheDialogs();
        await answer;
        // This second redraw runs after either answer: a discard has already cleared the dialog
        // state, and a keep leaves the dialog as it was.
        DrawTheDialogs();
    }

    private void CloseTheEnvironments()
    {
        _managing = null;
        _managingGlobals = null;
        _environmentsModified = false;
    }

    internal void EnvironmentsModified(bool modified)
    {
        _environmentsModified = modified;
    }

    private Task<bool> AskToDiscardTheEnvironmentsAsync()
    {
        // Any earlier question still pending is answered with no first, so only one confirmation
        // is ever open at a time.
        ForgetTheQuestionOfTheEnvironments();
        var answer = new TaskCompletionSource<bool>(
            TaskCreationOptions.RunContinuationsAsynchronously);
        _discardingTheEnvironments = answer;
        return answer.Task;
    }

    /// <summary>The confirmation said to keep editing.</summary>
    internal void KeepTheEnvironments()
    {
        ForgetTheQuestionOfTheEnvironments();
    }

    /// <summary>The confirmation said to drop the changes and close the dialog.</summary>
    internal void DiscardTheEnvironments()
    {
        var answer = _discardingTheEnvironments;
        _discardingTheEnvironments = null;
        CloseTheEnvironments();
        // The dialog state is cleared before the awaiting code resumes, so the redraw it does no
        // longer shows the dialog.
        answer?.TrySetResult(true);
    }

    /// <summary>
    /// Answers a pending confirmation with no.
    /// </summary>
    private void ForgetTheQuestionOfTheEnvironments()
    {
        var answer = _discardingTheEnvironments;
        _discardingTheEnvironments = null;
        // TrySetResult is used because the question may already have been answered; a second
        // answer is simply ignored.
        answer?.TrySetResult(false);
    }

    internal string? NameOfTheCollection => Session.Open?.Name;

    internal void ChangeExtractions(Guid id, IReadOnlyList<ExtractionDraft> extractions)
    {
        Change(id, draft => draft with { Extractions = extractions });
    }

    internal void ChangePreRequestScript(Guid id, string script)
    {
        Change(id, draft => draft with { PreRequestScript = script });
    }

    internal void ChangeTestScript(Guid id, string script)
    {
        Change(id, draft => draft with { TestScript = script });
    }

    /// <summary>
    /// A send that changed or kept a variable rereads the environments, the marks, the open dialog
    /// when nothing was typed into it, and the collection's settings tab when it is unmodified.
    /// </summary>
    private async Task ReadTheVariablesKeptByAsync(SendAnswer answer)
    {
        // Nothing changed and no extraction was saved, so the sender kept no variable and nothing
        // needs rereading.
        if (!answer.VariablesChanged && !KeptAVariable(answer))
        {
            return;
        }
        await ReadTheEnvironmentsAsync();
        await ReadTheMarksAgainAsync();
        // The open dialog finishes comparing its drafts before the modified flag is read, so that
        // flag reflects its current content.
        await EnvironmentsComparedAsync();
        // A dialog the user has typed into is left alone, so their edits are not replaced by the
        // values just read.
        if (_managing is not null && !_environmentsModified)
        {
            await ManageEnvironmentsAsync();
            // The extra redraw is not awaited. It makes the dialog show the reloaded values.
            _ = InvokeAsync(StateHasChanged);
        }
        // A settings tab with edits is left alone; only an unmodified one takes the saved
        // settings.
        if (OpenOf(Id) is { IsSettings: true, Modified: false } settings)
        {
            var read = await Dispatcher.QueryAsync(new GetScopeSettings(Id, null));
            if (read.Settings is { } saved)
            {
                Update(settings.Id, tab => tab.WithTheSettingsSaved(saved));
            }
        }
    }

    private static bool KeptAVariable(SendAnswer answer)
    {
        var response = answer.Response;
        if (response is null)
        {
            return false;
        }
        for (var index = 0; index < response.Extractions.Count; index++)
        {
            if (response.Extractions[index].Saved)
            {
                return true;
            }
        }
        return false;
    }

    private PopupLine FavoriteMenuLine(Guid id)
    {
        // Only the favorite line carries an icon; the unfavorite line has none.
        if (!_favorites.Holds(id))
        {
            return new PopupLine
            {
                Key = FavoriteLine,
                Label = Text["Collection_Favorite"],
                Icon = "nodes/star"
            };
        }
        return new PopupLine
        {
            Key = UnfavoriteLine,
            Label = Text["Collection_Unfavorite"]
        };
    }
}
