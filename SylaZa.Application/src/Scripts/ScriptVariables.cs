using SylaZa.Application.Environments;
using SylaZa.Application.Requests;
using SylaZa.Application.Sending;
using SylaZa.Contracts.Environments;
using SylaZa.Contracts.Requests;
using SylaZa.Domain.Requests;
using SylaZa.Domain.Runs;
using Jalronor.Sdk.Application.Dispatching;
using CollectionContent = SylaZa.Application.Requests.StoredContent;

namespace SylaZa.Application.Scripts;

/// <summary>
/// One send’s variables across the four scopes the script API exposes: the run’s own
/// <c>pm.variables.*</c>, the active <c>pm.environment.*</c>, the collection’s own
/// <c>pm.collectionVariables.*</c>, and the global <c>pm.globals.*</c>. A read of a run variable that was not
/// set falls through the iteration data and the other scopes to the dynamic values. The environment, the
/// collection, the folders and the globals are snapshot when read; <c>set</c> and <c>unset</c> change only the
/// snapshot of their own scope, and a value set on a secret variable joins the secrets to scrub.
/// </summary>
internal sealed class ScriptVariables(
    IDispatcher dispatcher,
    SendReadings readings,
    Guid? collection,
    Guid? request,
    Func<string, string> dynamic,
    Dictionary<string, string>? execution = null,
    IterationRow? iterationData = null)
{
    public const string Execution = "variables";
    public const string Environment = "environment";
    public const string Collection = "collectionVariables";
    public const string Globals = "globals";

    private readonly HashSet<string> _secrets = new(StringComparer.Ordinal);
    private readonly System.Threading.Lock _gate = new();
    private readonly Dictionary<string, string> _execution = execution ?? new(StringComparer.Ordinal);
    private readonly IterationRow? _iterationData = iterationData;
    private Scope _globals = new([]);
    private IReadOnlyList<Scope> _folders = [];
    private Scope? _collectionScope;
    private Scope? _environment;
    private ScopeSettingsDraft? _settings;
    private CollectionEnvironments? _environments;
    private GlobalVariablesDraft? _globalDraft;

    /// <summary>The secret values these scopes hold or have been given, so they can be scrubbed.</summary>
    public IReadOnlyCollection<string> Secrets
    {
        get
        {
            using var lease = _gate.EnterScope();
            return [.. _secrets];
        }
    }

    /// <summary>
    /// Reads every scope’s snapshot, forgetting the send’s cached readings first when <paramref name="again"/>
    /// is asked; values this run has already set or unset are kept over the fresh ones.
    /// </summary>
    public async Task ReadAsync(CancellationToken cancellationToken, bool again = false)
    {
        // Forgetting the cached readings first makes the queries below fetch the stored scopes
        // again rather than reuse this send's earlier answers.
        if (again)
        {
            readings.Forget();
        }

        var globalDraft = await dispatcher
            .QueryAsync(new GetGlobalVariables { WithSecrets = true }, cancellationToken)
            .ConfigureAwait(false);

        // Without a collection only the globals are read; the collection, folder and environment
        // snapshots keep whatever an earlier read left.
        if (collection is not { } id)
        {
            lock (_gate)
            {
                _globalDraft = globalDraft;
                // Over rebuilds the globals from the fresh read and replays this run's own sets
                // and unsets on top, so a second read never loses a script's change.
                _globals = _globals.Over(globalDraft.Variables);
                Remember();
            }

            return;
        }

        CollectionContent content = await readings.Contents
            .ReadAsync(new Jalronor.Sdk.Desktop.Projects.SavedProjectId(id), cancellationToken)
            .ConfigureAwait(false);

        ScopeSettingsDraft? settings = (await GetScopeSettingsHandler
            .AnswerAsync(content.Content, null, false, readings.Secrets, cancellationToken)
            .ConfigureAwait(false)).Settings;

        // A request not found in the collection, or one outside any folder, gives a null folder
        // here.
        FolderId? folder = content.Content.Requests
            .FirstOrDefault(each => each.Id.Value == request)?.Folder;
        List<Scope> folders = [];

        // The folders are added in the order FoldersAround yields them; Read walks them reversed,
        // so the last one added is searched first.
        foreach (Folder enclosing in content.Content.FoldersAround(folder))
        {
            ScopeSettingsDraft? draft = (await GetScopeSettingsHandler
                .AnswerAsync(content.Content, enclosing.Id, false, readings.Secrets, cancellationToken)
                .ConfigureAwait(false)).Settings;
            folders.Add(new Scope(draft?.Variables ?? []));
        }

        var environments = await ListEnvironmentsHandler
            .ListAsync(
                content.Content,
                ListEnvironmentsHandler.SecretsOf.InUse,
                readings.Secrets,
                cancellationToken)
            .ConfigureAwait(false);

        lock (_gate)
        {
            _globalDraft = globalDraft;
            _globals = _globals.Over(globalDraft.Variables);
            _settings = settings;
            // A collection without settings drops its snapshot and any changes it held, so
            // SaveAsync then writes no collection variables.
            _collectionScope = settings is null
                ? null
                : (_collectionScope ?? new Scope([])).Over(settings.Variables);
            _folders = folders;
            _environments = environments;
            // With no active environment the environment snapshot is dropped along with its
            // unsaved changes.
            _environment = environments.Active is { } active
                ? (_environment ?? new Scope([])).Over(active.Variables)
                : null;

            // Remember runs under the gate after every scope is replaced, so Secrets already holds
            // the fresh secret values.
            Remember();
        }
    }

    /// <summary>The value behind a scoped name — the inner scopes first — for as long as the scope has one.</summary>
    public string? Get(string scope, string name)
    {
        // The gate is held so a concurrent ReadAsync cannot swap the scopes halfway through the
        // lookup.
        using var lease = _gate.EnterScope();
        return Read(scope, name);
    }

    /// <summary>
    /// The value behind a scoped name, which the caller already holds the gate for; a run variable not set falls
    /// through the iteration data, the environment, the folders last first, the collection, the globals and
    /// then the dynamic values.
    /// </summary>
    private string? Read(string scope, string name)
        => scope switch
        {
            Execution when _execution.TryGetValue(name, out var value) => value,
            Execution => _iterationData?.TextOf(name)
                ?? ((IEnumerable<Scope?>)[_environment, .. _folders.Reverse(), _collectionScope, _globals])
                    .Select(each => each?.Get(name))
                    .FirstOrDefault(found => found is not null)
                ?? @dynamic(name),
            Environment => _environment?.Get(name),
            Collection => _collectionScope?.Get(name),
            Globals => _globals.Get(name),
            _ => null,
        };

    /// <summary>The current iteration’s value for a name, as JSON.</summary>
    public string? IterationValue(string name)
        => _iterationData?.JsonOf(name);

    /// <summary>Iteration as an object.</summary>
    public string IterationObject => _iterationData?.Json ?? "{}";

    /// <summary>Set value under the scope.</summary>
    public void Set(string scope, string name, string value)
    {
        using var lease = _gate.EnterScope();

        if (scope == Execution)
        {
            // Run variables are never saved and never join the secrets, even when a scope holds a
            // secret variable of the same name.
            _execution[name] = value;
            return;
        }

        var target = ScopeOf(scope);

        // Only a value set on an existing secret variable is added to the secrets; a new name is
        // created not secret, so its value is not scrubbed.
        if (target is not null && target.Set(name, value))
        {
            // The set is only ever added to, so an earlier secret value is still scrubbed after it
            // is overwritten or unset.
            _secrets.Add(value);
        }
    }

    /// <summary>Deletes value from a scope.</summary>
    public void Unset(string scope, string name)
    {
        using var lease = _gate.EnterScope();
        var target = ScopeOf(scope);

        if (target is null)
        {
            return;
        }

        // Unsetting a name the scope does not hold records no change, so it alone never causes a
        // save.
        target.Unset(name);
    }

    /// <summary>Saves the variables that have changed since these scopes were read.</summary>
    public async Task<bool> SaveAsync()
    {
        IReadOnlyList<VariableDraft>? collectionVariables;
        IReadOnlyList<VariableDraft>? environmentVariables;
        IReadOnlyList<VariableDraft>? globalVariables;
        GlobalVariablesDraft? globals;
        ScopeSettingsDraft? settings;
        CollectionEnvironments? environments;

        // Taken clears each scope's change list, so a second save with no new sets writes nothing
        // for that scope.
        lock (_gate)
        {
            globalVariables = _globals.Taken();
            collectionVariables = _collectionScope?.Taken();
            environmentVariables = _environment?.Taken();
            // The drafts are copied under the gate so the awaits below run outside it and cannot
            // block scripts.
            globals = _globalDraft;
            settings = _settings;
            environments = _environments;
        }

        var kept = false;

        // A failed save still cleared the changes in Taken, so those values are not retried by a
        // later save.
        if (globalVariables is not null && globals is not null)
        {
            // CancellationToken.None keeps a cancelled send from dropping the changes already
            // taken from the scopes.
            var answer = await dispatcher
                .SendAsync(
                    new SaveGlobalVariables(globals with { Variables = globalVariables }),
                    CancellationToken.None)
                .ConfigureAwait(false);

            kept |= answer.Changed;
        }

        if (collectionVariables is not null && settings is not null && collection is { } id)
        {
            // A null folder names the collection's own settings rather than one of its folders.
            var answer = await dispatcher
                .SendAsync(
                    new EditScopeSettings(id, FolderId: null, settings with { Variables = collectionVariables }),
                    CancellationToken.None)
                .ConfigureAwait(false);

            kept |= answer.Refusal is null;
        }

        if (environmentVariables is not null
            && environments?.Active is { } active
            && collection is { } project)
        {
            var drafts = new List<EnvironmentDraft>();
            drafts.AddRange(
                environments.Environments.Select(each => each.Id == active.Id
                    ? each with { Variables = environmentVariables }
                    : each with { SecretsUnread = true }));

            var answer = await dispatcher
                .SendAsync(
                    new SaveEnvironments(
                        project,
                        drafts),
                    CancellationToken.None)
                .ConfigureAwait(false);

            kept |= answer.Changed;
        }

        // The cached readings are forgotten only after something was stored, so the next read sees
        // the saved values.
        if (kept)
        {
            readings.Forget();
        }

        return kept;
    }

    private Scope? ScopeOf(string name
    ) =>
        name switch
        {
            Environment => _environment,
            Collection => _collectionScope,
            Globals => _globals,
            _ => null,
        };

    private void Remember()
    {
        foreach (var scope in (IEnumerable<Scope?>)[_globals, _collectionScope, _environment, .. _folders])
        {
            foreach (var variable in scope?.Variables ?? [])
            {
                // Empty secret values are skipped so the scrubber is never asked to remove an
                // empty string.
                if (variable is { Secret: true, Value.Length: > 0 })
                {
                    _secrets.Add(variable.Value);
                }
            }
        }
    }

    /// <summary>One scope’s variables, and the values it has since kept, so the save writes only those.</summary>
    private sealed class Scope
    {
        private readonly List<VariableDraft> _variables;
        private readonly List<(string Name, string? Value)> _changes = [];

        /// <summary>
        /// The variables are copied so Set and Unset never change the list they were read from.
        /// </summary>
        public Scope(IReadOnlyList<VariableDraft> variables) =>
            _variables = [.. variables];

        public IReadOnlyList<VariableDraft> Variables => _variables;

        public string? Get(string name)
            => _variables.FirstOrDefault(variable => string.Equals(variable.Name, name, StringComparison.Ordinal))
                ?.Value;

        /// <summary>Keeps a value; the reported marker is whether the name was the scope’s secret.</summary>
        public bool Set(string name, string value)
        {
            // Every set is recorded, even one that leaves the value unchanged, so it is saved and
            // replayed by Over.
            _changes.Add((name, value));

            // Names match by ordinal comparison, so "Token" and "token" are two variables.
            var index = _variables.FindIndex(variable =>
                string.Equals(variable.Name, name, StringComparison.Ordinal));

            if (index < 0)
            {
                _variables.Add(new VariableDraft { Name = name, Value = value });
                return false;
            }

            _variables[index] = _variables[index] with { Value = value };
            return _variables[index].Secret;
        }

        public void Unset(string name)
        {
            if (_variables.RemoveAll(variable => string.Equals(variable.Name, name, StringComparison.Ordinal)) > 0)
            {
                _changes.Add((name, null));
            }
        }

        /// <summary>The values this scope has since kept; null when none have.</summary>
        public IReadOnlyList<VariableDraft>? Taken()
        {
            if (_changes.Count == 0)
            {
                return null;
            }

            _changes.Clear();
            // The whole list is returned, not only the changed names, because the save replaces
            // the scope's variables.
            return [.. _variables];
        }

        /// <summary>This scope with the <paramref name="read"/> ones underneath, and its kept values, over them.</summary>
        public Scope Over(IReadOnlyList<VariableDraft> read)
        {
            // Replaying the changes in their order onto the fresh list keeps the last set or unset
            // of each name; for example, a set to 1 then an unset leaves the name absent.
            var scope = new Scope(read);

            foreach (var (name, value) in _changes)
            {
                if (value is null)
                {
                    scope.Unset(name);
                }
                else
                {
                    scope.Set(name, value);
                }
            }

            return scope;
        }
    }
}
