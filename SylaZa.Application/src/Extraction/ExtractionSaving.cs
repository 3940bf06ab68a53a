using SylaZa.Application.Environments;
using SylaZa.Application.Requests;
using SylaZa.Contracts.Environments;
using SylaZa.Contracts.Requests;
using SylaZa.Domain.Extraction;
using Jalronor.Sdk.Application.Dispatching;

namespace SylaZa.Application.Extraction;

/// <summary>
///     Writes the kept extracted values through the contexts' own write paths. A value belongs to the
///     scope the extraction rule names: request-scoped values go through the collection-settings edit
///     service into data.json; environment-scoped values go through the active-environment save into
///     environments.json. Each write is issued on its own, so a failure in the collection document does
///     not unwind an already-committed environment file and the reverse.
///     <para>
///     Nothing here reaches back into the document image or the active environment already loaded into
///     the workspace. Secret values are written but not reported in the outcomes; they are handed back
///     only in the separate list of secrets, and the outcome names that they were saved as secrets.
///     </para>
/// </summary>
internal sealed class ExtractionSaving( IDispatcher dispatcher) {
    /// <summary>
    ///     Saves each kept value of <paramref name="results"/> (index-aligned with the snapshot it was
    ///     produced from, so an entry whose evaluation failed still occupies its place) and reports one
    ///     outcome per entry: saved, not a value the evaluation produced, or unsaved with the reason. A
    ///     saved secret's value is reported back so the caller can keep it protected. A null
    ///     <paramref name="collectionId"/> - no collection is open - leaves every kept entry unsaved,
    ///     naming that; no storage is touched.
    /// </summary>
    public async Task<SavedExtractions> SaveAsync( Guid? collectionId, IReadOnlyList<ExtractionResult> results) {
        // Every entry starts as its unsaved base, so a failed evaluation keeps its place and its
        // own failure; later steps only overwrite the slots they take.
        KeptExtraction[] outcomes = results.Select( Unsaved ).ToArray();
        List<string> secrets = [];
        // Only entries whose evaluation produced a value are candidates for saving; the rest keep
        // the outcome built above.
        var read = Enumerable.Range( 0, results.Count ).Where( at => results[at].Value is not null ).ToList();

        // Kept values always travel with a collection; a window that somehow lost its collection cannot
        // name a target, so its kept values are not written anywhere they should not go.
        if ( read.Count == 0 ) {
            // With nothing to save, no storage is queried, even when no collection is open.
            return new(outcomes, secrets);
        }

        // The no-collection check runs after the empty check, so an all-failed run never reports
        // NoCollectionOpen.
        if ( collectionId is not { } collection ) {
            foreach ( var at in read ) {
                outcomes[at] = outcomes[at] with { Failure = ExtractionFailure.NotSaved };
            }

            return new(outcomes, secrets);
        }

        // Listed values are enough to certify the target - the active environment's identity and whether
        // it holds a secret under the saved name - without a secret being in hand, so certifying the
        // collection or a plain value never downloads a project-secret key.
        var listed = await dispatcher
            .QueryAsync( new ListEnvironments( collection ), CancellationToken.None )
            .ConfigureAwait( false );
        // Active may be null; that decides below whether environment-scoped values can go to an
        // environment at all.
        var active = listed.Active;

        // An environment-scoped value needs an active environment; without one it is saved into the
        // collection together with the request-scoped values.
        var environmentSaves = active is null
            ? []
            : read.Where( at => results[at].Extraction.Destination is ExtractionDestination.ActiveEnvironment )
                  .ToList();
        // Everything not routed to the environment, including environment-scoped values when no
        // environment is active, falls to the collection, so each taken index lands in exactly one
        // write.
        var collectionSaves = read.Except( environmentSaves ).ToList();

        // The environment write is issued before the collection write; a failure in one leaves the
        // other's outcome untouched.
        if ( environmentSaves.Count > 0 ) {
            await IntoTheEnvironmentAsync( collection, listed, results, environmentSaves, outcomes, secrets )
                .ConfigureAwait( false );
        }

        if ( collectionSaves.Count > 0 ) {
            await IntoTheCollectionAsync( collection, results, collectionSaves, outcomes, secrets )
                .ConfigureAwait( false );
        }

        return new(outcomes, secrets);
    }

    /// <summary>
    ///     Saves the environment-scoped values into the workspace's active environment beside its other
    ///     variables, over the same save path the environment window uses.
    /// </summary>
    private async Task IntoTheEnvironmentAsync(
        Guid collection,
        CollectionEnvironments listed,
        IReadOnlyList<ExtractionResult> results,
        IReadOnlyList<int> taken,
        KeptExtraction[] outcomes,
        List<string> secrets ) {
        // Secret protection must survive the save: the environment file is rewritten whole, so without
        // the collection's key a certified secret plaintext would have nothing to seal under and the
        // gateway would refuse with NeedsKey. The key is downloaded only when a written name already
        // exists there as a secret - the save then certifies and re-seals under it - so a window that
        // writes no secret name never transports one. The listed values certify which names are secrets.
        var withSecrets = taken.Any( at => IsSecretIn( listed.Active!.Variables, results[at].Extraction.Variable ) );
        // A second list with secrets is read only when a written name is already a secret in the
        // listed values; otherwise the first list is reused and no key travels.
        var secretRead = withSecrets
            ? await dispatcher
                .QueryAsync( new ListEnvironments( collection ) { WithSecrets = true },
                    CancellationToken.None )
                .ConfigureAwait( false )
            : listed;

        // Taken from the secret-bearing read when there was one, so the replaced variables carry
        // decrypted secret values to re-seal.
        var active = secretRead.Active!;
        // Secrets count as read only if they were asked for and this read actually decrypted the
        // active environment's.
        var (variables, kept) = Given( active.Variables,
            results,
            taken,
            outcomes,
            withSecrets && !active.SecretsUnread );
        // Every taken value was refused as locked, so no file is rewritten.
        if ( kept.Count == 0 ) {
            return;
        }
        // The whole set is saved, so every environment is resent; non-active ones are marked
        // unread so the save keeps their stored sealed values rather than treating them as
        // plaintext.
        var environments = secretRead.Environments
            .Select( environment => environment.Id == active.Id
                ? environment with { Variables = variables, SecretsUnread = !withSecrets || environment.SecretsUnread }
                : environment with { SecretsUnread = true } )
            .ToList();
        var saved = await dispatcher
            .SendAsync(
                new SaveEnvironments( collection,
                    (IReadOnlyList<EnvironmentDraft>)[
                        ..environments
                    ] ),
                CancellationToken.None )
            .ConfigureAwait( false );

        // NeedsKey keeps its own reason; any other refusal reports the write as replaced. The
        // environment name is reported only on success.
        Told( outcomes,
            results,
            kept,
            secrets,
            saved.Refusal switch {
                null => null,
                EnvironmentRefusal.SecretStoreRefused => ExtractionFailure.SecretRefused,
                _ => ExtractionFailure.NotSaved
            },
            ExtractionDestination.ActiveEnvironment,
            saved.Refusal is null ? active.Name : null );
    }

    /// <summary>
    ///     Saves the request-scoped values into the open collection's settings document through the same
    ///     edit the settings window uses. A refused edit leaves every value of it unsaved, naming that the
    ///     write was refused.
    /// </summary>
    private async Task IntoTheCollectionAsync(
        Guid collection,
        IReadOnlyList<ExtractionResult> results,
        IReadOnlyList<int> taken,
        KeptExtraction[] outcomes,
        List<string> secrets ) {
        // Certifying which names the collection document holds as secrets needs only the names, so the
        // sealed values travel over the wire solely when a written name is a secret.
        var listed = await SettingsAsync( collection, false ).ConfigureAwait( false );
        // Same two-step read as the environment path: names first, sealed values only if a written
        // name is a secret.
        var withSecrets = taken.Any( at => IsSecretIn( listed.Variables, results[at].Extraction.Variable ) );
        var settings = withSecrets ? await SettingsAsync( collection, true ).ConfigureAwait( false ) : listed;
        var (variables, kept) = Given( settings.Variables,
            results,
            taken,
            outcomes,
            withSecrets && !settings.SecretsUnread );
        // All taken values hit unreadable secrets; skip the edit entirely.
        if ( kept.Count == 0 ) {
            return;
        }
        var saved = await dispatcher
            .SendAsync( new EditScopeSettings( collection, null,
                settings with { Variables = variables } ), CancellationToken.None )
            .ConfigureAwait( false );
        // Any refusal of the edit reports WriteReplaced for every kept value; no environment name
        // applies here.
        Told( outcomes, results, kept, secrets, saved.Refusal is null ? null : ExtractionFailure.NotSaved,
            ExtractionDestination.Collection, null );
    }

    /// <summary>
    ///     Reads the one draft a collection-document save builds on, with secret values transported only
    ///     when <paramref name="withSecrets"/> asks for them; a collection without settings reads as none.
    /// </summary>
    private async Task<ScopeSettingsDraft> SettingsAsync( Guid collection, bool withSecrets ) =>
        ( await dispatcher.QueryAsync(
                new GetScopeSettings( collection, null ) { WithoutSecrets = !withSecrets }, CancellationToken.None )
            .ConfigureAwait( false ) ).Settings ?? ScopeSettingsDraft.None;

    /// <summary>
    ///     Writes each taken value into the variables by name - the existing variable's value is
    ///     replaced in place, an absent one is inserted with the saved name - and reports whether each
    ///     written one is a secret; a value whose existing variable is a secret and whose read of that
    ///     file here did not decrypt it is unsaved, naming the lock.
    /// </summary>
    private static (IReadOnlyList<VariableDraft> Written, IReadOnlyList<(int At, bool Secret)> Kept) Given(
        IReadOnlyList<VariableDraft> variables,
        IReadOnlyList<ExtractionResult> results,
        IReadOnlyList<int> taken,
        KeptExtraction[] outcomes,
        bool secretsRead ) {
        // A copy, so the caller's draft list is never mutated.
        var written = variables.ToList();
        List<(int, bool)> kept = new( taken.Count );
        foreach ( var at in taken ) {
            var name = results[at].Extraction.Variable;
            var value = results[at].Value!;
            // Names match ordinally, case-sensitive; the first match wins if a name appears twice.
            var existing = written.FindIndex( variable => string.Equals( variable.Name, name, StringComparison.Ordinal ) );
            if ( existing < 0 ) {
                written.Add( new() {
                    Name = name,
                    Value = value
                } );
                // A new variable is inserted as non-secret, so its value is reported back in
                // plain.
                existing = written.Count - 1;
            } else if ( written[existing].Secret && !secretsRead ) {
                // A value is never appended beside a secret of the same name that could not be read.
                outcomes[at] = outcomes[at] with { Failure = ExtractionFailure.SecretRefused };
                // The slot is skipped from kept, so it is neither written nor folded into the
                // later result.
                continue;
            } else {
                // Replacing in place keeps the existing Secret flag, so a secret stays a secret
                // with its new value.
                written[existing] = written[existing] with { Value = value };
            }
            // Secret is read after the write, from the variable that now holds the value.
            kept.Add( (at, written[existing].Secret) );
        }
        return (written, kept);
    }

    /// <summary>
    ///     Folds one write's reported result into the entries' outcomes: a refused write marks every
    ///     entry of it with that reason; a written one marks each saved entry with its destination and,
    ///     for a secret value, adds the value to <paramref name="secrets"/> - the only place it is handed
    ///     back - and names it secret in the outcome instead.
    /// </summary>
    private static void Told(
        KeptExtraction[] outcomes,
        IReadOnlyList<ExtractionResult> results,
        IReadOnlyList<(int At, bool Secret)> kept,
        List<string> secrets,
        ExtractionFailure? refused,
        ExtractionDestination destination,
        string? environment ) {
        foreach ( var (at, secret) in kept ) {
            // A refused write overrides every kept entry, including secrets, and adds nothing to
            // secrets.
            if ( refused is { } failure ) {
                outcomes[at] = outcomes[at] with { Failure = failure };
                continue;
            }

            if ( secret ) {
                // Secrets are appended in taken order, the only place their plaintext is returned.
                secrets.Add( results[at].Value! );
            }

            // A secret's Value stays null in the outcome; Secret tells the caller to look in
            // secrets.
            outcomes[at] = outcomes[at] with {
                Saved = true,
                Value = secret ? null : results[at].Value,
                Secret = secret,
                SavedIn = destination,
                EnvironmentName = environment
            };
        }
    }

    /// <summary>
    /// Ordinal match, same as the write in Given, so certification and write agree on which
    /// variable is meant.
    /// </summary>
    private static bool IsSecretIn( IReadOnlyList<VariableDraft> variables, string name ) =>
        variables.Any( variable => variable.Secret && string.Equals( variable.Name, name, StringComparison.Ordinal ) );

    /// <summary>
    ///     The result with no save attempt told: no value, no secret, nowhere saved - the report's base.
    /// </summary>
    private static KeptExtraction Unsaved( ExtractionResult result ) => new() {
        Extraction = result.Extraction,
        Failure = result.Failure
    };
}
