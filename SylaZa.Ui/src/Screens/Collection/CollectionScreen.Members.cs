using SylaZa.Application.Requests;
using SylaZa.Application.Runs;
using SylaZa.Contracts.Requests;
using SylaZa.Ui.Components.Responses;
using SylaZa.Ui.Components.Runs;
using Jalronor.Sdk.Desktop.Ui.Components.Confirmations;
using Jalronor.Sdk.Ui.Components.Overlays;
using Microsoft.AspNetCore.Components;

namespace SylaZa.Ui.Screens.Collection;

/// <summary>The tree's menu, renaming and removing, running, and closing the collection.</summary>
public sealed partial class CollectionScreen
{
    /// <summary>The line of the tree's menu that runs the collection or a folder of it.</summary>
    private PopupLine RunMenuLine => new() { Key = RunLine, Label = Text["Collection_Run"], Icon = "toolwindow/run" };

    /// <summary>
    /// Does what a line of the tree's menu says, for the place the menu was opened on; the menu is
    /// closed first, so a dialog the line opens is the only thing asking.
    /// </summary>
    internal async Task ChooseLineAsync(string key)
    {
        if (_menu is not { } menu) return;
        _menu = null;
        // A null key is the collection itself, so its lines have no target.
        var target = CollectionTreeNodes.IdOf(menu.Key) is { } id ? Find(id) : null;
        // The groups that handle their own lines go first; each says whether the key was its.
        if (await ChooseClipboardLineAsync(key, target) || ChooseFavoriteLine(key, target)
            || await ChooseRequestLabelLineAsync(key) || await ChooseCopyLineAsync(key, target?.Id))
        {
            return;
        }
        // What New makes goes inside the folder the menu is on, or in the collection.
        var folder = target is { Kind: TreeItemKind.Folder } inFolder ? inFolder.Id : (Guid?)null;
        switch (key)
        {
            case NewRequestLine:
                AskForTheName(TreeItemKind.Request, folder);
                break;
            case NewFolderLine:
                AskForTheName(TreeItemKind.Folder, folder);
                break;
            case NewCurlLine:
                ImportCurlInto(folder);
                break;
            case OpenLine when target is not null:
                await OpenAsync(target.Id);
                break;
            case SettingsLine:
                await OpenSettingsAsync(folder);
                break;
            case RunLine:
                await RunRequestTarget(target is { Kind: TreeItemKind.Folder } ? target : null);
                break;
            case ScheduleLine:
                await ScheduleOfFolderAsync(target is { Kind: TreeItemKind.Folder } ? target : null);
                break;
            case RenameLine when target is not null:
                StartRenaming(target);
                break;
            case RemoveLine when target is not null:
                _removing = target;
                break;
            case CookiesLine:
                await ManageCookiesAsync();
                break;
            case ExportLine:
                _exportingTheCollection = true;
                break;
            case SpecificationLine:
                // With no specification linked yet, the line links one; otherwise it syncs.
                _syncing = new Syncing(_specification is null, menu.Origin);
                break;
        }
        DrawTheDialogs();
    }

    /// <summary>Asks for a new name for the line the tree asked to rename (F2); never a line of the favorites.</summary>
    internal void Rename(string key)
    {
        // The favorites' menu offers no rename either, so the keys answer the same way.
        if (Asking || CollectionTreeNodes.IsInTheFavorites(key) || IdOf(key) is not { } id || Find(id) is not { } item) return;
        StartRenaming(item);
    }

    private void StartRenaming(TreePlace item)
    {
        _renameRefusal = null;
        _renaming = item;
        DrawTheDialogs();
    }

    /// <summary>
    /// Renames the folder or request; a refused name is said beneath the box, which stays open, and
    /// anything else closes it and is told like the tree's other changes.
    /// </summary>
    internal async Task RenameAsync(TreePlace renaming, string name)
    {
        _renamingNow = true;
        _renameRefusal = null;
        TreeChangeAnswer answer;
        try
        {
            answer = renaming.Kind == TreeItemKind.Folder
                ? await Dispatcher.SendAsync<TreeChangeAnswer>(new RenameFolder(Id, renaming.Id, name), CancellationToken.None)
                : await Dispatcher.SendAsync<TreeChangeAnswer>(new RenameRequest(Id, renaming.Id, name), CancellationToken.None);
        }
        finally
        {
            // Cleared even when sending throws, so the box does not stay locked.
            _renamingNow = false;
        }
        if (answer.Refusal is RequestRefusal.NameRequired or RequestRefusal.NameTooLong)
        {
            _renameRefusal = NameRefusalOf(answer.Refusal, renaming.Kind);
            return;
        }
        _renaming = null;
        await ChangedAsync(answer, Text["Collection_Rename_Refused"]);
        // The tabs of the item take the name the tree now has.
        if (answer.Changed) Renamed(renaming.Id);
    }

    /// <summary>Closes the renaming box and gives the tree its focus back.</summary>
    internal void StopRenaming()
    {
        _renaming = null;
        _focusTheTree = true;
    }

    /// <summary>What is wrong with a typed name, in words, or null when nothing is.</summary>
    internal string? ValidateItemName(TreeItemKind kind, string name)
    {
        // Trimmed for the check only, as the collection trims the name it keeps.
        var length = (name ?? string.Empty).Trim().Length;
        RequestRefusal? refusal = length == 0 ? RequestRefusal.NameRequired
            : length > MaximumNameOf(kind) ? RequestRefusal.NameTooLong
            : null;
        return NameRefusalOf(refusal, kind)?.In(Text);
    }

    /// <summary>A folder's name has at most 100 characters, a request's 200, as the collection keeps them.</summary>
    private static int MaximumNameOf(TreeItemKind kind) => kind == TreeItemKind.Folder ? TreeItemLimits.FolderNameMaximumLength : TreeItemLimits.RequestNameMaximumLength;

    /// <summary>What a refused name says; null for no refusal.</summary>
    private static Said? NameRefusalOf(RequestRefusal? refusal, TreeItemKind kind) => refusal switch
    {
        null => null,
        RequestRefusal.NameRequired => new Said("Collection_Name_Required"),
        RequestRefusal.NameTooLong => new Said("Collection_Name_TooLong", MaximumNameOf(kind)),
        _ => new Said("Collection_Name_Refused"),
    };

    /// <summary>The name field's attributes: what it names, and the key of what was refused, if anything.</summary>
    internal static IReadOnlyDictionary<string, object> NameFieldAttributes(TreeItemKind kind, Said? refusal)
    {
        var attributes = new Dictionary<string, object>
        {
            ["data-field"] = "name",
            ["data-kind"] = kind == TreeItemKind.Folder ? "folder" : "request",
        };
        if (refusal is not null) attributes["data-refusal"] = refusal.Key;
        return attributes;
    }

    /// <summary>Asks whether the line the tree asked to remove (Delete) is to go; never a line of the favorites.</summary>
    internal void AskToRemove(string key)
    {
        if (Asking || CollectionTreeNodes.IsInTheFavorites(key) || IdOf(key) is not { } id || Find(id) is not { } item) return;
        _removing = item;
        DrawTheDialogs();
    }

    /// <summary>Removes the folder or request asked about, with the tabs open on it or inside it.</summary>
    internal async Task RemoveAsync()
    {
        if (_removing is not { } removing) return;
        // The question is closed before the answer arrives, so a second click does nothing.
        _removing = null;
        var answer = removing.Kind == TreeItemKind.Folder
            ? await Dispatcher.SendAsync<TreeChangeAnswer>(new RemoveFolder(Id, removing.Id), CancellationToken.None)
            : await Dispatcher.SendAsync<TreeChangeAnswer>(new RemoveRequest(Id, removing.Id), CancellationToken.None);
        // The tabs are closed while the model still knows what the folder held.
        if (answer.Changed) CloseTabsOf(removing.Id);
        await ChangedAsync(answer, Text["Collection_Remove_Refused"]);
        if (answer.Changed)
        {
            // A favorite that went with it goes from the favorites too.
            await KeepTheFavoritesThereAsync();
            LayOutTheTree();
        }
    }

    /// <summary>Runs what the run dialog was opened for, as it was set up there.</summary>
    internal Task RunAsync(RunAsked asked, RunOptions options)
    {
        _runAsked = null;
        var command = new RunCollection
        {
            CollectionId = Id,
            FolderId = asked.Folder,
            Unchecked = options.Unchecked,
            Iterations = options.Iterations,
            Delay = options.Delay,
            StopOnFirstFailure = options.StopOnFirstFailure,
            DataFile = options.DataFile,
        };
        return RunOrAskAsync(asked.Name, command, options.Steps);
    }

    /// <summary>Runs the last run again, the same way.</summary>
    private Task RunAgainAsync() =>
        _run is { Running: false } last ? RunOrAskAsync(last.Name, last.Command, last.Planned) : Task.CompletedTask;

    /// <summary>
    /// Runs at once when no tab of what runs holds unsaved work; otherwise asks first whether to save
    /// it or run what is saved, since a run reads the collection as saved.
    /// </summary>
    private async Task RunOrAskAsync(string name, RunCollection command, int planned)
    {
        await CommitTheEditorsAsync();
        var modified = ModifiedIn(command.FolderId, command.Unchecked);
        if (modified.Count == 0)
        {
            await StartTheRunAsync(name, command, planned);
            return;
        }
        _runUnsaved = new RunUnsaved
        {
            OfTheCollection = command.FolderId is null,
            Modified = modified,
            Run = () => StartTheRunAsync(name, command, planned),
        };
        DrawTheDialogs();
    }

    /// <summary>
    /// The unsaved tabs that bear on a run: every one for the collection, those in the folder for a
    /// folder, leaving out the requests the run skips.
    /// </summary>
    private List<Guid> ModifiedIn(Guid? folder, IReadOnlySet<Guid> skipped)
    {
        var modified = new List<Guid>();
        foreach (var tab in OpenTabs)
        {
            if (tab.Modified && !tab.OfHistory && !skipped.Contains(tab.Id)
                && (folder is not { } inFolder || _model.IsIn(tab.Id, inFolder)))
            {
                modified.Add(tab.Id);
            }
        }
        return modified;
    }

    /// <summary>Saves the unsaved tabs of the run, then runs; a save refused shows its warning and nothing runs.</summary>
    internal async Task SaveAndRunAsync()
    {
        if (_runUnsaved is not { } unsaved) return;
        _runUnsaved = null;
        var saved = true;
        // Every tab is tried even after one fails, so each refusal is told at once.
        foreach (var id in unsaved.Modified) saved &= await SaveAsync(id);
        if (saved) await unsaved.Run();
    }

    /// <summary>Runs the collection as saved, leaving the unsaved tabs as they are.</summary>
    internal Task RunWhatIsSavedAsync()
    {
        if (_runUnsaved is not { } unsaved) return Task.CompletedTask;
        _runUnsaved = null;
        return unsaved.Run();
    }

    /// <summary>The title asking about the unsaved tabs of a run - worded apart for the collection and a folder, one tab and more.</summary>
    internal static Said RunUnsavedTitle(RunUnsaved unsaved) => (unsaved.OfTheCollection, unsaved.Modified.Count) switch
    {
        (true, 1) => new Said("Collection_Run_UnsavedOne"),
        (true, var count) => new Said("Collection_Run_Unsaved", count),
        (false, 1) => new Said("Collection_Run_UnsavedInFolderOne"),
        (false, var count) => new Said("Collection_Run_UnsavedInFolder", count),
    };

    /// <summary>Closes the collection and goes back to the start page - asking first about unsaved work.</summary>
    internal void CloseTheCollection() => Leave(() =>
    {
        // The session remembers the closed collection, so the start page can point at it.
        Session.Close();
        Navigation.NavigateTo("/", false);
    });

    /// <summary>Whether a tab shows its response as a preview or as text.</summary>
    internal void ChoosePreview(Guid id, bool preview) => Update(id, tab => WithPreview(tab, preview));
}
