using SylaZa.Domain.Environments;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Storage;
using EnvironmentsContract = SylaZa.Contracts.Environments;

namespace SylaZa.Application.Environments;

/// <summary>
/// Applies a <see cref="SaveGlobalVariables"/>; a secret the draft did not read
/// (<see cref="EnvironmentsContract.GlobalVariablesDraft.SecretsUnread"/>) is kept as it is.
/// </summary>
internal sealed class SaveGlobalVariablesHandler
    : ICommandHandler<SaveGlobalVariables, EnvironmentsContract.EnvironmentChangeAnswer>
{
    private readonly IGlobalVariablesRepository _globals;
    private readonly ISecretStore _secrets;

    /// <summary>
    /// Initializes a new instance of the <see cref="SaveGlobalVariablesHandler"/> class.
    /// </summary>
    /// <param name="globals">Where the variables rest.</param>
    /// <param name="secrets">The SDK-provided store the secret values rest in.</param>
    public SaveGlobalVariablesHandler(IGlobalVariablesRepository globals, ISecretStore secrets)
    {
        ArgumentNullException.ThrowIfNull(globals);
        ArgumentNullException.ThrowIfNull(secrets);

        _globals = globals;
        _secrets = secrets;
    }

    /// <inheritdoc/>
    public async Task<EnvironmentsContract.EnvironmentChangeAnswer> HandleAsync(
        SaveGlobalVariables command,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        ArgumentNullException.ThrowIfNull(command.Globals);

        var draft = command.Globals;
        var globals = new GlobalVariables
        {
            Variables = EnvironmentTranslation.VariablesToDomain(draft.Variables),
        };

        // The draft is checked before the secret store is touched, so a refused draft writes and
        // deletes no secrets.
        var error = globals.Refusal();
        if (error is not null)
        {
            return EnvironmentsContract.EnvironmentChangeAnswer.Refused(
                EnvironmentTranslation.Refusal(error));
        }

        // When SecretsUnread is set, the short-circuit skips KeepTheSecretsAsync entirely and the
        // stored secrets stay as they are. Otherwise a false from the secret store refuses the
        // change before the record is saved.
        if (!(draft.SecretsUnread || await KeepTheSecretsAsync(draft, cancellationToken).ConfigureAwait(false)))
        {
            return EnvironmentsContract.EnvironmentChangeAnswer.Refused(
                EnvironmentsContract.EnvironmentRefusal.SecretStoreRefused);
        }

        // The record is saved only after the secrets step has succeeded. If this save throws, the
        // secrets written above stay written.
        await _globals.SaveAsync(globals, cancellationToken).ConfigureAwait(false);

        return EnvironmentsContract.EnvironmentChangeAnswer.Done();
    }

    /// <summary>
    /// Writes the secrets the draft carries — or, when it carries none, forgets the stored ones
    /// when the record or the secret store still holds some; <c>false</c> when the SDK-provided
    /// secret store would not keep it.
    /// </summary>
    private async Task<bool> KeepTheSecretsAsync(
        EnvironmentsContract.GlobalVariablesDraft draft,
        CancellationToken cancellationToken)
    {
        var items = EnvironmentTranslation.SecretsOf(draft.Variables);
        if (items.Count > 0)
        {
            return await GlobalSecrets
                .WriteAsync(_secrets, EnvironmentSecrets.Write(items), cancellationToken)
                .ConfigureAwait(false);
        }

        // With no secrets in the draft, the store is cleared only when the saved record has
        // secrets or the store still holds a non-empty record. Otherwise nothing is deleted and
        // the result is true.
        var stored = await _globals.ReadAsync(cancellationToken).ConfigureAwait(false);
        if (!stored.Globals.HasSecrets
            && !await KeepsSomeAsync(cancellationToken).ConfigureAwait(false))
        {
            return true;
        }

        return await GlobalSecrets.DeleteAsync(_secrets, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Whether the secret store still keeps a non-empty global secrets record.
    /// </summary>
    private async Task<bool> KeepsSomeAsync(CancellationToken cancellationToken)
    {
        var (readable, body) = await GlobalSecrets.ReadAsync(_secrets, cancellationToken)
            .ConfigureAwait(false);

        // A record that cannot be read counts as holding nothing, and so does one with an empty
        // body.
        return readable && body.Length > 0;
    }
}
