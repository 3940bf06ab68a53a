/*
 * Exports one saved collection either as a single collection file or as a zip archive that also
 * holds one file per environment. HandleAsync finds the project by id, loads its content and, only
 * when secret values are asked for, reads every needed secret in one concurrent pass. It then
 * builds the file tree through ItemsOf and SettingsOf. SecretNamesOf decides which keys are read,
 * and ItemsOf, SettingsOf and the environment loop look values up under the same CollectionDetails
 * keys, so the two sides must stay in step. A key that was not read simply yields an empty value.
 */
using System.IO.Compression;
using SylaZa.Application.Environments;
using SylaZa.Application.Requests;
using SylaZa.Contracts.Environments;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Transfer;
using SylaZa.Domain.Collections;
using SylaZa.Domain.Environments;
using SylaZa.Domain.Requests;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Domain;

namespace SylaZa.Application.Transfer;

/// <summary>
/// Writes one collection out as a file, or as an archive bundled with its environments.
/// </summary>
internal sealed class ExportCollectionHandler(
    ISavedProjectsStore<CollectionDetails> collections,
    ICollectionContentRepository contents,
    SavedProjectSecrets secrets,
    ICollectionFileWriter collectionWriter,
    IEnvironmentFileWriter environmentWriter)
    : IQueryHandler<ExportCollection, CollectionExportAnswer>
{
    /// <summary>
    /// Used only to build the suggested names of environment entries inside the archive.
    /// </summary>
    private const string MediaType = "application/json";

    private readonly ISavedProjectsStore<CollectionDetails> _collections =
        collections ?? throw new ArgumentNullException(nameof(collections));

    private readonly ICollectionContentRepository _contents =
        contents ?? throw new ArgumentNullException(nameof(contents));

    private readonly SavedProjectSecrets _secrets =
        secrets ?? throw new ArgumentNullException(nameof(secrets));

    private readonly ICollectionFileWriter _collectionWriter =
        collectionWriter ?? throw new ArgumentNullException(nameof(collectionWriter));

    private readonly IEnvironmentFileWriter _environmentWriter =
        environmentWriter ?? throw new ArgumentNullException(nameof(environmentWriter));

    /// <summary>
    /// Every secret this export reads, keyed by the names the collection stores them under.
    /// </summary>
    private sealed class SecretsRead
    {
        /// <summary>
        /// Ordinal keys, matching the ordinal de-duplication in SecretNamesOf.
        /// </summary>
        private readonly Dictionary<string, string> _values;

        private SecretsRead(Dictionary<string, string> values, bool refused)
        {
            _values = values;
            Refused = refused;
        }

        /// <summary>
        /// An empty set. Saved secret values are never included.
        /// </summary>
        public static SecretsRead None { get; } = new(new Dictionary<string, string>(StringComparer.Ordinal), false);

        /// <summary>
        /// Whether any secret could not be read.
        /// </summary>
        public bool Refused { get; }

        /// <summary>
        /// Reads all the given secrets of the collection at once.
        /// </summary>
        public static async Task<SecretsRead> InOnePassAsync(
            SavedProjectSecrets secrets,
            SavedProjectId collection,
            IReadOnlyList<string> names,
            CancellationToken cancellationToken)
        {
            // Task.WhenAll keeps input order, so results[i] belongs to names[i]. The first item is
            // treated as whether the read succeeded and the second as its value. An empty name
            // list finishes at once with no reads.
            var results = await Task.WhenAll(names.Select(
                name => SecretAccess.ReadAsync(
                    secrets,
                    collection,
                    name,
                    cancellationToken))).ConfigureAwait(false);
            // Names arrive already distinct, so no entry is overwritten; with duplicates the last
            // one would win.
            var values = new Dictionary<string, string>(names.Count, StringComparer.Ordinal);
            var refused = false;
            for (var i = 0; i < names.Count; i++)
            {
                values[names[i]] = results[i].Item2;
                // A single failed read marks the whole set as refused, even when every other value
                // was read.
                refused |= !results[i].Item1;
            }

            return new SecretsRead(values, refused);
        }

        /// <summary>
        /// The value a name holds, or empty where none is kept.
        /// </summary>
        public string Of(string name)
            => _values.GetValueOrDefault(name, string.Empty);
    }

    /// <inheritdoc />
    public async Task<CollectionExportAnswer> HandleAsync(ExportCollection query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        ArgumentNullException.ThrowIfNull(query.Destination);

        // The project list is read in full and matched by id, so a stale id simply finds nothing.
        var id = new SavedProjectId(query.CollectionId);
        var reading = await _collections.ReadAsync(cancellationToken).ConfigureAwait(false);
        var project = reading.Projects.FirstOrDefault(each => each.Id == id);
        if (project is null)
        {
            // A collection removed while the screen was open is reported as not found.
            return CollectionExportAnswer.Refused(CollectionExportRefusal.NotFound);
        }

        // Content is loaded only after the project is known to exist.
        var stored = await _contents.ReadAsync(id, cancellationToken).ConfigureAwait(false);
        var content = stored.Content;
        // This flag decides both which secrets are read and whether environments are built.
        var withEnvironments = query.Format is CollectionExportFormat.CollectionAndEnvironments;
        // When secret values are off, the secret store is never touched and every lookup through
        // None returns an empty string.
        var secretsAtOnce = query.WithSecretValues
            ? await SecretsRead.InOnePassAsync(_secrets, id, SecretNamesOf(content, withEnvironments), cancellationToken).ConfigureAwait(false)
            : SecretsRead.None;
        // The refusal comes before anything is written, so the destination stream is left
        // untouched.
        if (secretsAtOnce.Refused)
        {
            return CollectionExportAnswer.Refused(CollectionExportRefusal.SecretsUnread);
        }

        // A null folder stands for the collection root in both SettingsOf and ItemsOf.
        var collection = new CollectionFile
        {
            Id = project.Id.Value,
            Name = project.Name.Value,
            Color = project.ChosenColor,
            Settings = SettingsOf(secretsAtOnce, folder: null, content.Settings),
            Items = ItemsOf(secretsAtOnce, content, folder: null),
            EnvironmentInUse = content.EnvironmentInUse?.Name,
            SecretsIncluded = query.WithSecretValues,
        };
        // Stays empty for the collection-only format.
        var environments = new List<EnvironmentDraft>(content.Environments.Count);
        if (withEnvironments)
        {
            foreach (var environment in content.Environments)
            {
                // Only environments with at least one secret variable have a key in SecretNamesOf.
                // The others skip the lookup and get an empty map.
                var values = environment.Variables.Any(variable => variable.Secret)
                    ? EnvironmentSecrets.Read(secretsAtOnce.Of(CollectionDetails.EnvironmentSecretOf(environment.Id)))
                    : new Dictionary<string, string>();
                environments.Add(EnvironmentTranslation.ToContract(
                    environment,
                    values,
                    false));
            }
        }

        // Same test as withEnvironments; this is the only branch that uses the environments list.
        if (query.Format is CollectionExportFormat.CollectionAndEnvironments)
        {
            await WriteTheArchiveAsync(
                collection,
                environments,
                query.WithSecretValues,
                query.Destination,
                cancellationToken).ConfigureAwait(false);
        }
        else
        {
            // The collection-only format writes straight to the caller's stream.
            await _collectionWriter.WriteAsync(collection, query.Destination, cancellationToken)
                .ConfigureAwait(false);
        }

        return CollectionExportAnswer.Done();
    }

    /// <summary>
    /// Bundles the collection with its environments in one archive.
    /// </summary>
    private async Task WriteTheArchiveAsync(
        CollectionFile collection,
        IReadOnlyList<EnvironmentDraft> environments,
        bool withSecretValues,
        Stream destination,
        CancellationToken cancellationToken)
    {
        // leaveOpen keeps the caller's stream usable after the archive is disposed at the end of
        // the method, which is when the archive is finished.
        var archive = new ZipArchive(destination, ZipArchiveMode.Create, leaveOpen: true);
        await using var archiveScope = archive.ConfigureAwait(false);
        // Case-insensitive, so "Dev.json" and "dev.json" cannot both be entries; the second one is
        // renamed.
        var taken = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // The collection is named first, so it always keeps its suggested name.
        var collectionName = Unique(taken, CollectionExportFiles.NameOf(collection.Name, CollectionExportFormat.Collection));
        var entry = archive.CreateEntry(collectionName);
        var data = await entry.OpenAsync(cancellationToken).ConfigureAwait(false);
        // Each entry stream is closed before the next entry is created, because create mode writes
        // one entry at a time.
        await using (data.ConfigureAwait(false))
        {
            await _collectionWriter.WriteAsync(collection, data, cancellationToken).ConfigureAwait(false);
        }

        foreach (var environment in environments)
        {
            // Shares the blanking rule with the single-environment export. Without secret values,
            // these values are already empty anyway.
            var file = ExportEnvironmentHandler.FileOf(environment, withSecretValues);
            var suggested = SuggestedFileName.From(_environmentWriter.FileNameOf(file.Name), MediaType);
            var environmentEntry = archive.CreateEntry(Unique(taken, suggested));
            var environmentData = await environmentEntry.OpenAsync(cancellationToken).ConfigureAwait(false);
            await using (environmentData.ConfigureAwait(false))
            {
                await environmentData.WriteAsync(_environmentWriter.Write(file), cancellationToken).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Keeps one entry per archive path, however each name is cased.
    /// </summary>
    private static string Unique(HashSet<string> taken, string name)
    {
        // Splits at the first dot. For "Dev.env.json" the stem is "Dev" and the ending
        // ".env.json", so a clash gives "Dev (2).env.json". A name with no dot, or one that starts
        // with a dot such as ".env", keeps the whole name as stem: ".env (2)".
        var cut = name.IndexOf('.');
        var (stem, ending) = cut <= 0 ? (name, string.Empty) : (name[..cut], name[cut..]);
        var candidate = name;
        // HashSet.Add returns false on a case-insensitive clash, so n climbs until a free name is
        // found. If "Dev (2).json" is also taken, the next try is "Dev (3).json".
        for (var n = 2; !taken.Add(candidate); n++)
        {
            candidate = $"{stem} ({n}){ending}";
        }

        return candidate;
    }

    /// <summary>
    /// Every secret the collection's own files may carry.
    /// Its environments' are included only when they are written along with it.
    /// </summary>
    private static IReadOnlyList<string> SecretNamesOf(CollectionContent content, bool withEnvironments)
    {
        var names = new List<string>();
        // Root scope first, under the null folder key.
        AddSecretNamesOf(names, folder: null, content.Settings);
        foreach (var folder in content.Folders)
        {
            AddSecretNamesOf(names, folder.Id, folder.Settings);
        }

        foreach (var request in content.Requests)
        {
            // Only requests that keep an auth secret get a key; ItemsOf looks up exactly this key.
            if (request.Auth.SecretKept)
            {
                names.Add(CollectionDetails.AuthSecretOf(request.Id));
            }
        }
        // Environment secrets are read only when environments are exported, so a collection-only
        // export cannot be refused over them.
        if (withEnvironments)
        {
            foreach (var environment in content.Environments)
            {
                if (environment.Variables.Any(variable => variable.Secret))
                {
                    names.Add(CollectionDetails.EnvironmentSecretOf(environment.Id));
                }
            }
        }

        // De-duplicated so each secret is read once and the index pairing in InOnePassAsync stays
        // one-to-one.
        return [.. names.Distinct(StringComparer.Ordinal)];
    }

    /// <summary>
    /// One scope's secrets: its variables' and its own authentication's.
    /// </summary>
    private static void AddSecretNamesOf(List<string> names, FolderId? folder, ScopeSettings settings)
    {
        // Pairs with the HasSecrets test in SettingsOf, which reads the same key.
        if (settings.HasSecrets)
        {
            names.Add(CollectionDetails.ScopeSecretOf(folder));
        }

        // Goes through AuthOf, so an inheriting root counts as no auth and asks for no secret,
        // just as in SettingsOf.
        if (AuthOf(folder, settings).SecretKept)
        {
            names.Add(CollectionDetails.ScopeAuthSecretOf(folder));
        }
    }

    /// <summary>
    /// A scope's authentication; at the root, inheriting means none, as there is nothing above it.
    /// </summary>
    private static RequestAuth AuthOf(FolderId? folder, ScopeSettings settings) => folder is not null || settings.Auth.Kind is not RequestAuthKind.Inherit ? settings.Auth : RequestAuth.None;

    /// <summary>
    /// One level of the collection's contents.
    /// </summary>
    private static IReadOnlyList<CollectionFileItem> ItemsOf(
        SecretsRead secrets,
        CollectionContent content,
        FolderId? folder)
    {
        List<CollectionFileItem> items = new();
        // A null folder yields the root's children. Each nested folder recurses with its own id,
        // so the depth follows the folder tree.
        foreach (var entry in content.ChildrenOf(folder))
        {
            switch (entry)
            {
                // Settings and children use the nested folder's id, so their secret keys are
                // scoped to that folder.
                case Folder nested:
                    items.Add(new CollectionFileFolder
                    {
                        Id = nested.Id.Value,
                        Name = nested.Name,
                        Settings = SettingsOf(secrets, nested.Id, nested.Settings),
                        Items = ItemsOf(secrets, content, nested.Id),
                    });
                    break;
                // Entries that are neither Folder nor ApiRequest fall through the switch and are
                // not written.
                case ApiRequest request:
                    // Without a kept secret, the request is written with an empty secret, even if
                    // a value was read.
                    var secret = request.Auth.SecretKept
                        ? secrets.Of(CollectionDetails.AuthSecretOf(request.Id))
                        : string.Empty;
                    items.Add(new CollectionFileRequest
                    {
                        Request = SavedRequestTranslation.ToContract(
                            request,
                            secret,
                            false),
                    });
                    break;
            }
        }

        return items;
    }

    /// <summary>
    /// A scope's settings with their secret values.
    /// </summary>
    private static ScopeSettingsDraft SettingsOf(SecretsRead secrets, FolderId? folder, ScopeSettings settings)
    {
        // An empty map is passed when the scope has no secrets, so the variables are built without
        // values.
        var values = settings.HasSecrets
            ? EnvironmentSecrets.Read(secrets.Of(CollectionDetails.ScopeSecretOf(folder)))
            : new Dictionary<string, string>();
        // At the root, an inheriting auth is exported as none, since there is nothing above it to
        // inherit from.
        var authentication = AuthOf(folder, settings);
        var authSecret = authentication.SecretKept
            ? secrets.Of(CollectionDetails.ScopeAuthSecretOf(folder))
            : string.Empty;

        return new ScopeSettingsDraft
        {
            Variables = EnvironmentTranslation.VariablesToContract(settings.Variables, values),
            Headers = RowTranslation.ToContract(settings.Headers),
            Auth = AuthTranslation.ToContract(authentication, authSecret, false),
            PreRequestScript = settings.PreRequestScript,
            TestScript = settings.TestScript,
        };
    }
}
