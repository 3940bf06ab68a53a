/*
 * Part of the collection screen. It caches GraphQL and OAuth helpers for each request, handles the
 * save and close shortcuts, and saves one request, turning each refusal into a warning. It also
 * asks before unsaved tabs are closed or the screen is left. A tab close waits on the
 * TaskCompletionSource kept in _closeAnswer, which CloseWithoutSaving, KeepTheTab or
 * SaveAndCloseAsync resolve. _leaving holds what to run once Stay, LeaveWithoutSavingAsync or
 * SaveAllAndLeaveAsync is chosen. A window close guard runs AllowsClosingAsync on the component's
 * dispatcher and lets the window close only when that resolves true and _closed was not cancelled
 * meanwhile.
 */
using SylaZa.Application.GraphQl;
using SylaZa.Application.Requests;
using SylaZa.Application.Sending;
using SylaZa.Contracts.Assertions;
using SylaZa.Contracts.Collections;
using SylaZa.Contracts.Environments;
using SylaZa.Contracts.GraphQl;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Sessions;
using SylaZa.Ui.Components.Requests;
using SylaZa.Ui.Components.Responses;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Ui.Components.Confirmations;
using Jalronor.Sdk.Ui.Components.Trees;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
namespace SylaZa.Ui.Screens.Collection;

public sealed partial class CollectionScreen
{
  /// <summary>
  /// Returns the helpers cached under the pair of collection and request, creating them on first
  /// use. Id is copied into a local, so the lambdas keep the collection they were built for. When
  /// the request is no longer open, Fetch answers with a NotSent refusal instead of dispatching;
  /// otherwise it introspects with the open request's current draft.
  /// </summary>
  internal GraphQlAssists GraphQlOf(Guid id)
  {
    var collection = Id;
    return _graphQl.TryGetValue((collection, id), out var assists)
      ? assists
      : _graphQl[(collection, id)] = new GraphQlAssists
      {
        Request = id,
        Load = cancellationToken =>
          Dispatcher.QueryAsync(new GetGraphQlSchema(collection, id), cancellationToken),
        Fetch = cancellationToken => OpenOf(id) is { } request
          ? Dispatcher.SendAsync(
              new IntrospectGraphQlSchema(collection, id, request.Draft),
              cancellationToken
            )
          : Task.FromResult(new IntrospectionAnswer
          {
            Refusal = new IntrospectionRefusal { Reason = IntrospectionRefusalReason.NotSent }
          }),
        Validate = (query, cancellationToken) =>
          Dispatcher.QueryAsync(new ValidateGraphQl(query, collection, id), cancellationToken),
        Suggest = (query, at, cancellationToken) =>
          Dispatcher.QueryAsync(new SuggestGraphQl(query, at, collection, id), cancellationToken),
        SuggestVariables = (variables, at, query, cancellationToken) =>
          Dispatcher.QueryAsync(new SuggestGraphQlVariables(variables, at, query), cancellationToken)
      };
  }

  /// <summary>
  /// Same caching as GraphQlOf under the collection and request key, with the token slot and client
  /// queries tied to the request through RequestId.
  /// </summary>
  internal OAuthAssists OAuthOf(Guid id)
  {
    var collection = Id;
    return _oauth.TryGetValue((collection, id), out var assists)
      ? assists
      : _oauth[(collection, id)] = new OAuthAssists
      {
        Slot = cancellationToken => Dispatcher.QueryAsync(
          new GetRequestTokenSlot(collection) { RequestId = id },
          cancellationToken
        ),
        Resolve = (auth, cancellationToken) => Dispatcher.QueryAsync(
          new GetOAuthClient(collection, auth) { RequestId = id },
          cancellationToken
        )
      };
  }

  /// <summary>
  /// Builds helpers for a tab that is not a request. FolderId is set only when the tab is a folder
  /// and is null otherwise, and the client query carries OfTheSettings. It shares the _oauth cache
  /// with OAuthOf, keyed by the tab's Id.
  /// </summary>
  internal OAuthAssists ScopeOAuthOf(OpenRequest scope)
  {
    var collection = Id;
    var folder = scope.Kind == RenromexTabKind.Folder ? scope.Id : (Guid?)null;
    return _oauth.TryGetValue((collection, scope.Id), out var assists)
      ? assists
      : _oauth[(collection, scope.Id)] = new OAuthAssists
      {
        Slot = cancellationToken => Dispatcher.QueryAsync(
          new GetRequestTokenSlot(collection) { FolderId = folder },
          cancellationToken
        ),
        Resolve = (auth, cancellationToken) => Dispatcher.QueryAsync(
          new GetOAuthClient(collection, auth) { OfTheSettings = true, FolderId = folder },
          cancellationToken
        )
      };
  }

  internal void ChangeAuth(Guid id, AuthDraft auth) => Change(id, draft => draft with { Auth = auth });

  internal void ChangeAssertions(Guid id, IReadOnlyList<AssertionDraft> assertions) =>
    Change(id, draft => draft with { Assertions = assertions });

  /// <summary>
  /// The change receives the current draft and returns a new one, which is stored through
  /// request.Edited; ChangeAuth and ChangeAssertions both go through here.
  /// </summary>
  private void Change(Guid id, Func<RequestDraft, RequestDraft> change)
  {
    Update(id, request => request.Edited(change(request.Draft)));
  }

  /// <summary>
  /// Called from JavaScript; InvokeAsync runs the work on the component's dispatcher. The
  /// new-window shortcut works even with no current tab, while s and w need one.
  /// </summary>
  [JSInvokable]
  public Task ShortcutAsync(string key) => InvokeAsync(async () =>
  {
    if (key == NewWindowShortcut)
    {
      await Windows.OpenTheWelcomeAsync();
      return;
    }

    if (Current is not { } current) return;
    switch (key)
    {
      case "s":
        await SaveOnTheShortcutAsync(current.Key);
        break;
      case "w":
        // The close is started but not awaited, so the shortcut call returns while the
        // confirmation may still be waiting for the user.
        _ = CloseOnTheShortcutAsync(current.Key);
        break;
    }
  });

  private async Task SaveOnTheShortcutAsync(string key)
  {
    // Ignored while Asking is true, so a shortcut cannot act behind an open question.
    if (Asking) return;
    if (IdOf(key) is { } id) await SaveAsync(id);
  }

  private Task CloseOnTheShortcutAsync(string key)
  {
    if (Asking) return Task.CompletedTask;
    return IdOf(key) is { } id ? AskToCloseAsync(id) : Task.CompletedTask;
  }

  /// <summary>
  /// Commits editor text first so the saved draft is current. History entries are never saved, and
  /// settings tabs go through SaveTheSettingsAsync. Returns true only when the request was saved.
  /// An unlisted refusal is treated as the request being gone, so the tree is reread.
  /// </summary>
  private async Task<bool> SaveAsync(Guid id)
  {
    await CommitTheEditorsAsync();
    if (OpenOf(id) is not { } saving || saving.OfHistory) return false;
    if (saving.IsSettings) return await SaveTheSettingsAsync(saving);
    var answer = await Dispatcher.SendAsync(new SaveRequest(Id, id, saving.Draft));
    switch (answer.Refusal)
    {
      case null:
        // Body and Auth are replaced by their Chosen values; the tab is updated against this saved
        // draft before the tree is reread.
        var saved = saving.Draft with { Body = saving.Draft.Body.Chosen, Auth = saving.Draft.Auth.Chosen };
        Update(id, request => SavedFrom(request, saving, saved));
        await ReadTheTreeAsync();
        return true;
      case RequestRefusal.AddressTooLong:
        Warn(Text["Collection_RequestNotSaved"], new Said("Collection_AddressTooLong", 8000));
        return false;
      case RequestRefusal.InvalidMethod:
        RefuseTheMethod(saving.Draft, Text["Collection_RequestNotSaved"]);
        return false;
      case RequestRefusal.InvalidHeaderName:
        RefuseTheHeaders(id, saving.Draft, Text["Collection_RequestNotSaved"]);
        return false;
      case RequestRefusal.BodyTooLarge:
        RefuseTheBody(Text["Collection_RequestNotSaved"]);
        return false;
      case RequestRefusal.BodySchemaTooLarge:
        Warn(Text["Collection_RequestNotSaved"], new Said("Collection_BodySchemaTooLarge", 1));
        return false;
      case RequestRefusal.ScriptTooLarge:
        Warn(Text["Collection_RequestNotSaved"], new Said("Collection_ScriptTooLarge", 256));
        return false;
      case RequestRefusal.InvalidBasicUser:
        Warn(Text["Collection_RequestNotSaved"], new Said("Collection_InvalidBasicUser"));
        // Opens the auth part so the refused field can be corrected.
        ShowTheAuth(id);
        return false;
      case RequestRefusal.InvalidApiKeyName:
        Warn(Text["Collection_RequestNotSaved"], new Said("Collection_InvalidApiKeyName"));
        ShowTheAuth(id);
        return false;
      default:
        RequestGone();
        await ReadTheTreeAsync();
        return false;
    }
  }

  /// <summary>
  /// Closes by the tab's key only after CanCloseAsync agrees; a request that is no longer open is
  /// left alone.
  /// </summary>
  private async Task AskToCloseAsync(Guid id)
  {
    await CommitTheEditorsAsync();
    var closing = OpenOf(id);
    if (closing is not null && await CanCloseAsync([closing])) _workspace.Close(closing.Key);
  }

  /// <summary>
  /// Returns false at once while another question is open. Each request is checked once, and it
  /// counts only when it is modified and this close would leave it with no tab. With nothing to
  /// lose it returns true. One unsaved request goes to the single-tab dialog through _closing;
  /// several go to the leaving dialog, whose Leave answers true. The result is whatever Answer
  /// later supplies.
  /// </summary>
  private async Task<bool> CanCloseAsync(IReadOnlyList<OpenRequest> closing)
  {
    if (Asking) return false;
    var unsaved = new List<OpenRequest>();
    var seen = new List<Guid>();
    foreach (var tab in closing)
    {
      if (seen.Contains(tab.Id)) continue;
      seen.Add(tab.Id);
      if (LeavesTheEditor(tab.Id, closing) && OpenOf(tab.Id) is { Modified: true } request) unsaved.Add(request);
    }

    if (unsaved.Count == 0) return true;
    var answer = new TaskCompletionSource<bool>();
    _closeAnswer = answer;
    if (unsaved.Count == 1) _closing = unsaved[0];
    else
    {
      var tabs = new Guid[unsaved.Count];
      for (var at = 0; at < tabs.Length; at++) tabs[at] = unsaved[at].Id;
      _leaving = new Leaving
      {
        Action = UnsavedChangesAction.Close,
        Tabs = tabs,
        Leave = () =>
        {
          Answer(true);
          return Task.CompletedTask;
        }
      };
    }

    // Rendering is queued rather than awaited, so the dialog can draw while this method waits on
    // the answer.
    InvokeAsync(StateHasChanged);
    return await answer.Task;
  }

  /// <summary>
  /// True when every open tab of the request is in the closing list. Example: a request open in two
  /// groups with one of them closing gives open 2 and closed 1, so it returns false and no question
  /// is asked.
  /// </summary>
  private bool LeavesTheEditor(Guid id, IReadOnlyList<OpenRequest> closing)
  {
    var open = 0;
    foreach (var group in _workspace.Groups)
      foreach (var tab in group.Tabs)
        if (tab.Id == id) open++;
    var closed = 0;
    foreach (var tab in closing)
      if (tab.Id == id) closed++;
    return open <= closed;
  }

  /// <summary>
  /// Clears the field before completing the task, so a second call finds null and does nothing.
  /// </summary>
  private void Answer(bool close)
  {
    var answer = _closeAnswer;
    _closeAnswer = null;
    answer?.TrySetResult(close);
  }

  internal void CloseWithoutSaving()
  {
    _closing = null;
    Answer(true);
  }

  internal void KeepTheTab()
  {
    _closing = null;
    Answer(false);
  }

  /// <summary>
  /// The tab closes only if the save succeeded; a refused save answers false and the tab stays.
  /// </summary>
  internal async Task SaveAndCloseAsync()
  {
    if (_closing is not { } closing) return;
    _closing = null;
    Answer(await SaveAsync(closing.Id));
  }

  /// <summary>
  /// Stops any send in progress, then removes every tab of that request from every group.
  /// </summary>
  private void CloseTab(Guid id)
  {
    StopSending(id);
    _workspace.CloseWhere(request => request.Id == id);
  }

  /// <summary>
  /// _model.IsIn picks the open tabs belonging to the removed item; collecting ids into a set first
  /// closes each request once.
  /// </summary>
  private void CloseTabsOf(Guid removed)
  {
    var gone = new HashSet<Guid>();
    foreach (var tab in OpenTabs)
      if (_model.IsIn(tab.Id, removed)) gone.Add(tab.Id);
    foreach (var id in gone) CloseTab(id);
  }

  private void Renamed(Guid id)
  {
    if (Find(id) is not { } renamed) return;
    Update(id, request => Renamed(request, renamed));
  }

  private void Leave(Action leave)
  {
    LeaveAsync(UnsavedChangesAction.Leave, () =>
    {
      leave();
      return Task.CompletedTask;
    });
  }

  /// <summary>
  /// With nothing modified the leave runs at once. Otherwise it is stored for the dialog, and the
  /// returned task completes without waiting for the user's choice.
  /// </summary>
  private Task LeaveAsync(UnsavedChangesAction action, Func<Task> leave)
  {
    if (ModifiedCount == 0) return leave();
    _leaving = new Leaving { Action = action, Leave = leave };
    DrawTheDialogs();
    return Task.CompletedTask;
  }

  /// <summary>
  /// Returns true at once if the screen is already closed. Otherwise it starts AllowsClosingAsync
  /// on the dispatcher and awaits it outside. It checks _closed again before keeping the session
  /// and stopping sends, since the screen may have closed while the user decided.
  /// </summary>
  private void GuardTheClosing()
  {
    _closeGuard = Windows.Window.AddCloseGuard(async (ending, _) =>
    {
      if (_closed.IsCancellationRequested) return true;
      var answer = Task.FromResult(true);
      await InvokeAsync(() =>
      {
        answer = AllowsClosingAsync(ending);
        StateHasChanged();
      });
      if (!await answer || _closed.IsCancellationRequested) return false;
      await InvokeAsync(LetRenromexCloseAsync);
      return true;
    });
  }

  /// <summary>
  /// Environment changes are asked about first; declining keeps the window open, and only then are
  /// the tabs checked.
  /// </summary>
  private async Task<bool> AllowsClosingAsync(DesktopEnding ending)
  {
    await EnvironmentsComparedAsync();
    if (_closed.IsCancellationRequested) return false;
    if (_managing is not null && _environmentsModified)
    {
      var answer = AskToDiscardTheEnvironmentsAsync();
      DrawTheDialogs();
      if (!await answer) return false;
      var allowed = AllowsClosingTheTabsAsync(ending);
      StateHasChanged();
      return await allowed;
    }

    return await AllowsClosingTheTabsAsync(ending);
  }

  /// <summary>
  /// With unsaved requests, it clears every other open menu, rename, creation and removal state. It
  /// answers any pending tab close false and drops an earlier leaving, so only the quit or sign-out
  /// question remains. RunContinuationsAsynchronously keeps the dialog handler that resolves it
  /// from running the close guard's continuation inline.
  /// </summary>
  private async Task<bool> AllowsClosingTheTabsAsync(DesktopEnding ending)
  {
    await CommitTheEditorsAsync();
    if (_closed.IsCancellationRequested) return false;
    if (ModifiedCount == 0) return true;
    _newOpen = false;
    _menu = null;
    _renaming = null;
    _creatingFrom = null;
    _choosingWhere = null;
    _naming = null;
    _removing = null;
    CloseTheEnvironments();
    _closing = null;
    Answer(false);
    ForgetTheLeaving();
    var closing = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
    _leaving = new Leaving
    {
      Action = ending == DesktopEnding.SignOut ? UnsavedChangesAction.SignOut : UnsavedChangesAction.Quit,
      Closing = closing
    };
    InvokeAsync(StateHasChanged);
    return await closing.Task;
  }

  private async Task LetRenromexCloseAsync()
  {
    await KeepTheSessionNowAsync();
    StopEverySending();
  }

  /// <summary>
  /// Uses the open session's name when quitting while other windows are open; otherwise it uses the
  /// localized product text.
  /// </summary>
  internal string QuitProduct(UnsavedChangesAction action) => action == UnsavedChangesAction.Quit &&
    Windows.OthersAreOpen && Session.Open is { } open
      ? open.Name
      : Text["Collection_Quit_Product"];

  /// <summary>
  /// Resolves a pending quit or sign-out false so the close guard stops waiting; a leaving without
  /// Closing is simply dropped.
  /// </summary>
  private void ForgetTheLeaving()
  {
    ForgetTheQuestionOfTheEnvironments();
    var leaving = _leaving;
    _leaving = null;
    leaving?.Closing?.TrySetResult(false);
  }

  /// <summary>
  /// A quit or sign-out continues by resolving its source true; any other leaving runs its Leave
  /// callback, or nothing when that is null.
  /// </summary>
  private static Task GoAsync(Leaving leaving) =>
    leaving.Closing is { } closing ? (Task)Task.FromResult(closing.TrySetResult(true)) :
    leaving.Leave?.Invoke() ?? Task.CompletedTask;

  internal void Stay()
  {
    ForgetTheLeaving();
    Answer(false);
  }

  internal Task LeaveWithoutSavingAsync()
  {
    if (_leaving is not { } leaving) return Task.CompletedTask;
    _leaving = null;
    return GoAsync(leaving);
  }

  /// <summary>
  /// Lists modified open tabs, restricted to the leaving's Tabs when set; a leaving without Tabs
  /// covers every modified tab.
  /// </summary>
  internal IReadOnlyList<OpenRequest> ModifiedOf(Leaving leaving)
  {
    var tabs = OpenTabs;
    var modified = new List<OpenRequest>();
    for (var at = 0; at < tabs.Count; at++)
      if (tabs[at].Modified && (leaving.Tabs is not { } ids || IsAmong(ids, tabs[at].Id)))
        modified.Add(tabs[at]);
    return modified;
  }

  private static bool IsAmong(IReadOnlyList<Guid> ids, Guid id)
  {
    for (var at = 0; at < ids.Count; at++) if (ids[at] == id) return true;
    return false;
  }

  /// <summary>
  /// _leaving is cleared before saving, so a repeated call returns early. Because &amp;= does not
  /// stop the loop, every modified tab is still tried after a failure, and any single failure
  /// cancels the leave.
  /// </summary>
  internal async Task SaveAllAndLeaveAsync()
  {
    if (_leaving is not { } leaving) return;
    _leaving = null;
    var saved = true;
    foreach (var tab in ModifiedOf(leaving)) saved &= await SaveAsync(tab.Id);
    if (saved) await GoAsync(leaving);
    else
    {
      // A pending quit, sign-out or tab close is answered false, which keeps it open.
      leaving.Closing?.TrySetResult(false);
      Answer(false);
      StateHasChanged();
    }
  }
}
