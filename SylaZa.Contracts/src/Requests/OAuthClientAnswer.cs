using SylaZa.Contracts.Sending;
using Jalronor.Sdk.Desktop.OAuth.Settings;

namespace SylaZa.Contracts.Requests;

/// <summary>
/// What the OAuth client window answers when its values are committed. The window speaks in two
/// records on purpose — client settings are document truth and drain into the draft, secrets stay
/// runtime-only and only touch the secret store — so the answer carries both, plus the per-field
/// variable refusals for the settings it kept.
/// </summary>
public sealed record OAuthClientAnswer
{
    /// <summary>
    /// Document truth: these drain into the draft.
    /// </summary>
    public OAuthClientSettings Settings { get; init; }

    /// <summary>
    /// Runtime-only: these go to the secret store and never into the draft.
    /// </summary>
    public OAuthSecrets Secrets { get; init; }

    /// <summary>Per-field variable refusals behind the kept settings.</summary>
    public VariableRefusal Variables { get; init; }

    /// <summary>True when the window kept a runtime-only secret the secret store refused.</summary>
    public bool SecretRefused { get; init; }
}
