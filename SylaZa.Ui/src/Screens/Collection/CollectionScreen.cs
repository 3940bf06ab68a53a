using SylaZa.Application.Requests;
using SylaZa.Application.Transfer;
using SylaZa.Application.Schemas;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Schemas;
using SylaZa.Contracts.Sessions;
using SylaZa.Ui.Components.Requests;
using Jalronor.Sdk.Desktop;
using Jalronor.Sdk.Desktop.Sessions;
using Jalronor.Sdk.Desktop.Ui.Components.Editor;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Feedback;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SylaZa.Ui.Screens.Collection;

/// <summary>The tree and, beside it, the editor of one open collection.</summary>
public sealed partial class CollectionScreen : ComponentBase, IAsyncDisposable
{
    internal void StopAskingToRun() => _runAsked = null;

    internal void StopScheduling() => _scheduling = null;

    internal void StopAskingAboutTheUnsaved() => _runUnsaved = null;

    internal void KeepTheHistory() => _clearingHistory = false;

    private void DrawTheDialogs() => _dialogs?.RedrawAsync();

    [Inject]
    private Keyboard Keys { get; set; } = default!;

    [CascadingParameter]
    private DesktopHostKind Host { get; set; }

    /// <summary>Every open tab once across the groups, gathered again after the workspace changed.</summary>
    private IReadOnlyList<OpenRequest> OpenTabs
    {
        get
        {
            // Gathered again only when marked stale, so the many reads of this list in one redraw
            // share one walk of the groups.
            if (_openStale)
            {
                _openStale = false;
                _openTabs.Clear();
                _openAt.Clear();
                foreach (EditorWorkspaceGroup<OpenRequest> group in _workspace.Groups)
                {
                    foreach (OpenRequest tab in group.Tabs)
                    {
                        // A tab showing in more than one group is listed once, at the index of its
                        // first group; the index map lets OpenOf find a tab by id without walking
                        // the list.
                        if (_openAt.TryAdd(tab.Id, _openTabs.Count))
                        {
                            _openTabs.Add(tab);
                        }
                    }
                }
            }

            return _openTabs;
        }
    }

    private OpenRequest? Current => _workspace.Focused.SelectedTab;

    // The editor of the focused group, by the kind of tab it has selected.
    private RequestEditor? CurrentEditor
    {
        get
        {
            OpenRequest? tab = Current;
            // Editors are kept per group, one of each kind; which map is read depends on whether
            // the selected tab is settings.
            return tab is not null && !tab.IsSettings
                ? _editors.GetValueOrDefault(_workspace.Focused.Id)
                : null;
        }
    }

    private ScopeSettingsEditor? CurrentSettingsEditor
    {
        get
        {
            OpenRequest? tab = Current;
            return tab is not null && tab.IsSettings
                ? _settingsEditors.GetValueOrDefault(_workspace.Focused.Id)
                : null;
        }
    }

    private RenderFragment<EditorPanel<OpenRequest>> TabPanel =>
        _panel ??= panel => builder =>
        {
            builder.OpenComponent<CollectionTabPanel>(0);
            builder.AddComponentParameter(1, nameof(CollectionTabPanel.Owner), this);
            builder.AddComponentParameter(2, nameof(CollectionTabPanel.Panel), panel);
            builder.CloseComponent();
        };

    /// <summary>Manage the host's cookies.</summary>
    internal EventCallback ManageTheCookies => EventCallback.Factory.Create(this, ManageCookiesAsync);

    /// <summary>Open a folder's settings in a tab, selecting it if it already is.</summary>
    internal EventCallback<Guid?> OpenTheSettings
        => EventCallback.Factory.Create<Guid?>(this, OpenSettingsAsync);

    /// <summary>Open a folder's settings with authentication selected.</summary>
    internal EventCallback<Guid?> OpenTheAuthOfTheSettings
        => EventCallback.Factory.Create<Guid?>(this, OpenTheAuthOfSettingsAsync);

    /// <summary>Import curl text into a request.</summary>
    internal EventCallback<string> CurlImportOf(Guid id) =>
        EventCallback.Factory.Create<string>(this, text => ImportCurlAsync(id, text));

    /// <summary>
    /// Reads the curl text typed into a request and takes what it carries into the tab's draft; text
    /// that does not read as curl changes nothing.
    /// </summary>
    private async Task ImportCurlAsync(Guid id, string text)
    {
        var read = await Dispatcher.QueryAsync(new ReadCurlCommand(text));
        if (read.Draft is not { } imported) return;
        Update(id, request => request.Edited(WithImported(request.Draft, imported)));
    }

    /// <summary>Wire a panel in as one is drawn.</summary>
    internal void Entered(CollectionTabPanel panel) => _panels.Add(panel);

    /// <summary>Take one back out when it is taken down.</summary>
    internal void Left(CollectionTabPanel panel) => _panels.Remove(panel);

    /// <summary>
    /// A group with no tabs counts as drawn; every other group needs a live panel that drew its tab
    /// in it.
    /// </summary>
    private bool TheTabsAreDrawn =>
        _workspace.Groups.All(group => group.Tabs.Count == 0
            || _panels.Exists(panel => panel.DrewItsTabIn(group.Id)));

    /// <summary>Keep the editors a group shows, by the group's number.</summary>
    internal void Shows(
        int group,
        RequestEditor? editor,
        ScopeSettingsEditor? settings
    )
    {
        // A null leaves the group's editor in place, so a panel showing only one kind does not
        // drop the other.
        if (editor is not null)
        {
            _editors[group] = editor;
        }

        if (settings is not null)
        {
            _settingsEditors[group] = settings;
        }
    }

    /// <summary>Redraw every live panel.</summary>
    private void DrawThePanels()
    {
        for (int index = 0; index < _panels.Count; index++)
        {
            _panels[index].RedrawAsync();
        }
    }

    /// <summary>Commit the drafts of every editor, then read the typed addresses.</summary>
    private async Task CommitTheEditorsAsync()
    {
        // Copied to arrays first, since committing may redraw panels that record their editors
        // into these maps while the loop walks them.
        foreach (RequestEditor editor in _editors.Values.ToArray())
        {
            await editor.CommitAsync();
        }

        foreach (ScopeSettingsEditor editor in _settingsEditors.Values.ToArray())
        {
            await editor.CommitAsync();
        }

        // The typed addresses are read after the drafts are committed, so the parameters read from
        // them come from the latest text.
        await ReadTheAddressesNowAsync();
    }

    /// <summary>How many open tabs hold work that is not saved.</summary>
    private int ModifiedCount
    {
        get
        {
            int count = 0;
            for (int index = 0; index < OpenTabs.Count; index++)
            {
                if (OpenTabs[index].Modified)
                {
                    count++;
                }
            }

            return count;
        }
    }

    private bool Asking =>
        _closing is not null || _leaving is not null || _renaming is not null || _removing is not null
        || _managing is not null || _choosingWhere is not null;

    // What stands before a tab's name: a request's method, the collection for its settings, nothing otherwise.
    private RenderFragment? BeforeTheName(OpenRequest tab) => tab.Kind switch
    {
        RenromexTabKind.Request => MethodOf(tab.Draft.Method),
        RenromexTabKind.Collection => (tab.Collection ?? Session.Open) is { } collection ? Logo(collection) : null,
        _ => null,
    };

    private static RenderFragment MethodOf(RequestMethod method, bool column = false) => builder =>
    {
        builder.OpenComponent<RequestMethodText>(0);
        builder.AddComponentParameter(1, nameof(RequestMethodText.Method), method);
        builder.AddComponentParameter(2, nameof(RequestMethodText.Column), column);
        builder.CloseComponent();
    };

    /// <summary>The tab open for an id, null where none is.</summary>
    internal OpenRequest? OpenOf(Guid? id)
    {
        // Returns null for a missing id, and also when no tabs are open, before the index map is
        // touched.
        if (!id.HasValue || OpenTabs.Count == 0
            || !_openAt.TryGetValue(id.GetValueOrDefault(), out int index))
        {
            return null;
        }

        return _openTabs[index];
    }

    private void CloseEveryTab()
    {
        StopEverySending();
        // The sendings are stopped before the tabs go, and the workspace starts again from a fresh
        // session.
        _workspace.FromSession(EditorSession<OpenRequest>.Fresh);
        Answer(false);
        _closing = null;
        ForgetTheLeaving();
    }

    /// <summary>Open a request in a tab, read from disk the first time, and select it.</summary>
    private async Task OpenAsync(Guid id)
    {
        // A tab already open is selected.
        OpenRequest? open = OpenOf(id);
        if (open is not null)
        {
            _workspace.Open(open);
            return;
        }

        // A second click asking for this request waits on the reading the first one started
        // instead of reading it a second time.
        if (_openings.TryGetValue(id, out Task? reading))
        {
            await reading;
            // Looked up again after waiting, since the first read may have failed or its tab been
            // closed, and then nothing is selected.
            open = OpenOf(id);
            if (open is not null)
            {
                _workspace.Open(open);
            }

            return;
        }

        // Stored before awaiting, so a click arriving while the read is out finds it and waits on
        // it; removed in finally so a failed read can be tried again.
        reading = ReadAndOpenAsync(id);
        _openings[id] = reading;
        try
        {
            await reading;
        }
        finally
        {
            _openings.Remove(id);
        }
    }

    internal async Task OpenSettingsAsync(Guid? folder)
    {
        // A second open of the same settings switches to its tab rather than a second copy of it,
        // two of which could be edited and each write the file.
        OpenRequest? existing = OpenOf(folder ?? Id);
        if (existing is not null)
        {
            _workspace.Open(existing);
            return;
        }

        ScopeSettingsDraft? settings = (await Dispatcher.QueryAsync(new GetScopeSettings(Id, folder))).Settings;

        // The folder is gone since the node was drawn. The tree is refreshed and asked what is here.
        if (settings is null)
        {
            SettingsGone();
            await ReadTheTreeAsync();
            return;
        }

        // It waited on the host: a second open may have opened the same settings in the meantime.
        existing = OpenOf(folder ?? Id);
        if (existing is not null)
        {
            _workspace.Open(existing);
            return;
        }

        _workspace.Open(SettingsTab(folder, settings));
    }

    private async Task OpenTheAuthOfSettingsAsync(Guid? folder)
    {
        await OpenSettingsAsync(folder);
        // Runs after the open, so the tab is there whether it was just made or was already open;
        // the collection itself is keyed by Id when folder is null.
        Update(folder ?? Id, AskingForTheAuth);
    }

    private OpenRequest SettingsTab(Guid? folder, ScopeSettingsDraft settings, ScopeSettingsDraft? kept = null)
    {
        if (folder is { } id)
        {
            // The folder's name is read from where the tree holds it, the root's from the collection.
            return OpenRequest.OfSettings(id, RenromexTabKind.Folder, Find(id)?.Name ?? string.Empty, settings, kept);
        }

        // The settings of the collection itself, named like it, with the collection pinned in.
        return OpenRequest.OfSettings(Id, RenromexTabKind.Collection, Session.Open?.Name ?? string.Empty, settings, kept) with { Collection = Session.Open };
    }

    /// <summary>Put edited settings into the tab they were opened in.</summary>
    internal void ChangeSettings(Guid id, ScopeSettingsDraft settings)
    {
        Update(id, tab => tab.EditedSettings(settings));
    }

    /// <summary>Save the settings of a tab, a folder's to its folder, the root's to the collection.</summary>
    private async Task<bool> SaveTheSettingsAsync(OpenRequest saving)
    {
        // A draft the host finds invalid is not saved.
        var validity = await Dispatcher.QueryAsync(new GetScopeSettingsValidity(saving.Settings));
        if (!validity.All)
        {
            RefuseTheSettings(saving.Id, validity);
            return false;
        }

        var answer = await Dispatcher.SendAsync(new EditScopeSettings(
            Id,
            saving.Kind is RenromexTabKind.Folder ? saving.Id : null,
            saving.Settings));

        // Variable name refusals show the same notice and focus as a draft found invalid
        // above; a refusal not named here is taken to mean the folder is gone.
        if (answer.Refusal is { } refusal)
        {
            switch (refusal)
            {
                // The host refused the draft itself.
                case RequestRefusal.InvalidVariableName:
                case RequestRefusal.VariableNameTaken:
                    RefuseTheSettings(saving.Id, validity);
                    return false;

                case RequestRefusal.ScriptTooLarge:
                    Notifications.Show(new NotificationItem
                    {
                        Key = string.Empty,
                        Kind = NotificationKind.Error,
                        Title = Text["Collection_SettingsNotSaved"],
                        Text = Text["Collection_ScriptTooLarge", 256],
                    });
                    return false;

                case RequestRefusal.Failed:
                    Notifications.Show(new NotificationItem
                    {
                        Key = string.Empty,
                        Kind = NotificationKind.Error,
                        Title = Text["Collection_SettingsNotSaved"],
                        Text = Text["Collection_SettingsSecretsRefused"],
                    });
                    return false;

                // The folder is no longer there to take them. The tree is refreshed from what
                // it is now.
                default:
                    SettingsGone();
                    await ReadTheTreeAsync();
                    return false;
            }
        }

        // Marked saved with the draft that was sent, which is the one the host accepted.
        Update(saving.Id, tab => tab.SavedSettingsAs(saving.Settings));

        // What the saved settings pass down has changed: read it and the marks again.
        await ReadTheInheritedAsync();
        await ReadTheMarksAgainAsync();

        return true;
    }

    /// <summary>Say that a settings draft was not saved, and focus its first invalid field where its tab is current.</summary>
    private void RefuseTheSettings(Guid id, ScopeSettingsValidity validity)
    {
        Notifications.Show(new NotificationItem
        {
            Key = string.Empty,
            Kind = NotificationKind.Error,
            Title = Text["Collection_SettingsNotSaved"],
            Text = Text["Collection_SettingsInvalid"],
        });

        // The invalid field is focused only when the refused tab is the one in view, as the
        // current settings editor belongs to the focused group.
        if (Current?.Id == id)
        {
            CurrentSettingsEditor?.FocusFirstInvalid(validity);
        }
    }

    private void SettingsGone()
    {
        Notifications.Show(new NotificationItem
        {
            Key = string.Empty,
            Kind = NotificationKind.Info,
            Title = Text["Collection_SettingsGone_Title"],
            Text = Text["Collection_SettingsGone_Text"],
        });
    }

    internal void ChangeMethod(Guid id, RequestMethod method)
    {
        Change(id, draft => draft with { Method = method });
    }

    internal void ChangeUrl(Guid id, string url)
    {
        Update(id, request => request.Draft.Url != url ? request.Edited(request.Draft with { Url = url }) : request);
        // Marked for the spaced read, which turns the address into parameters once typing pauses
        // instead of on every keystroke.
        _addressesTyped.Add(id);
        _addresses?.AskAsync(CancellationToken.None);
    }

    internal void ChangeParameters(Guid id, IReadOnlyList<RequestRow> parameters)
    {
        Update(id, request => request.Draft.Parameters == parameters
            ? request
            : request.Edited(request.Draft with { Parameters = parameters }));
        // Kept so a commit can await the last write of the address from the rows before anything
        // reads the draft.
        _addressWritten = WriteTheAddressAsync(id, parameters);
    }

    /// <summary>Keep a read of the address behind each tab, pushing its parameters toward it.</summary>
    private void StartReadingTheAddresses()
    {
        _addresses = new SpacedSave(Clock, AddressInterval, InvokeAsync, ReadTheAddressesAsync);
    }

    /// <summary>Read now every address a keystroke has set on, awaiting what each read brings in.</summary>
    /// <remarks>The address last written from the rows is awaited too.</remarks>
    private async Task ReadTheAddressesNowAsync()
    {
        // The spaced read is flushed first; a keystroke it has not reached yet is still in the
        // typed set and read just below.
        await (_addresses?.FlushAsync() ?? Task.CompletedTask);
        if (_addressesTyped.Count > 0)
        {
            await ReadTheAddressesAsync(CancellationToken.None);
        }

        // Awaited last, after the reads, so the address the rows produced is in the draft when
        // this returns.
        await _addressWritten;
    }

    private async Task ReadTheAddressesAsync(CancellationToken cancellationToken)
    {
        // Loops rather than reading once, because a read that finds its request changed puts the
        // id back, and ids typed during an await land in the set too; it ends only when a whole
        // pass queued nothing.
        while (_addressesTyped.Count > 0)
        {
            // Copied and cleared before the awaits, so ids added while a query is out go into the
            // next pass instead of changing the set being walked.
            Guid[] typed = _addressesTyped.ToArray();
            _addressesTyped.Clear();
            foreach (Guid id in typed)
            {
                OpenRequest? open = OpenOf(id);
                if (open is null)
                {
                    continue;
                }

                string url = open.Draft.Url;
                IReadOnlyList<RequestRow> current = open.Draft.Parameters;
                IReadOnlyList<RequestRow> parameters =
                    await Dispatcher.QueryAsync(new GetParametersOfAddress(url, current), cancellationToken);

                // It may have been closed while this read was out, and may have been typed again since.
                OpenRequest? now = OpenOf(id);
                if (now is null)
                {
                    continue;
                }

                // A changed address or parameter list means the user typed again while the host
                // was answering; the id is queued once more so the loop reads the newer text
                // instead of writing a stale result over it.
                if (now.Draft.Url != url || now.Draft.Parameters != current)
                {
                    _addressesTyped.Add(id);
                    continue;
                }

                // The host hands back the same list when nothing about the address changed, so
                // only a new list marks the request edited.
                if (!ReferenceEquals(parameters, current))
                {
                    Update(id, request => request.Edited(request.Draft with { Parameters = parameters }));
                }
            }
        }
    }

    /// <summary>Write the address back from its rows, unless the request changed in the meantime.</summary>
    private async Task WriteTheAddressAsync(Guid id, IReadOnlyList<RequestRow> parameters)
    {
        OpenRequest? open = OpenOf(id);
        if (open is null)
        {
            return;
        }

        string url = open.Draft.Url;
        string written = await Dispatcher.QueryAsync(new GetAddressOfParameters(url, parameters));
        if (written != url)
        {
            Update(
                id,
                request => request.Draft.Url == url && ReferenceEquals(request.Draft.Parameters, parameters)
                    ? request.Edited(request.Draft with { Url = written })
                    : request);
        }
    }

    internal void ChangePathValues(Guid id, IReadOnlyList<PathParameterValue> values)
    {
        Change(id, draft => draft with { PathValues = values });
    }

    internal void ChangeHeaders(Guid id, IReadOnlyList<RequestRow> headers)
    {
        Change(id, draft => draft with { Headers = headers });
    }

    internal void ChangeBody(Guid id, BodyDraft body)
    {
        Change(id, draft => draft with { Body = body });
    }

    /// <summary>Route a typed body into its request, with no receiver, so the screen is not redrawn for it.</summary>
    internal EventCallback<BodyDraft> BodyChangedOf(Guid id) => new(null, new Action<BodyDraft>(body => ChangeBody(id, body)));

    /// <summary>Set which schema a request's body is checked against.</summary>
    internal void ChangeBodySchema(Guid id, string schema)
    {
        Change(id, draft => draft with { BodySchema = schema });
    }

    /// <summary>Ask the host for the problems a schema finds in a body.</summary>
    internal Task<IReadOnlyList<BodyDiagnostic>> ValidateBodyAsync(
        string body,
        string schema,
        CancellationToken cancellationToken
    ) => Dispatcher.QueryAsync(new ValidateBody(body, schema), cancellationToken);

    /// <summary>The properties a schema suggests at a position in a body.</summary>
    internal Task<BodySuggestions> SuggestPropertiesAsync(
        string body,
        JsonPosition at,
        string schema,
        CancellationToken cancellationToken
    ) => Dispatcher.QueryAsync(new SuggestProperties(body, at, schema), cancellationToken);
}
