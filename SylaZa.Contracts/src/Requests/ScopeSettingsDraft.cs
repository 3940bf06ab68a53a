using SylaZa.Contracts.Environments;

namespace SylaZa.Contracts.Requests;

/// <summary>
/// Shared settings that apply when a collection or folder is selected — overridden by same-named
/// request-level settings, in one shape.
///
/// Two drafts are equal when their contents are: variables and headers element by element, the
/// scripts compared ordinally.
/// </summary>
public sealed record ScopeSettingsDraft
{
    /// <summary>
    /// Element-by-element comparison relies on VariableDraft's own equality.
    /// </summary>
    public IReadOnlyList<VariableDraft> Variables { get; init; } = Array.Empty<VariableDraft>();

    public IReadOnlyList<RequestRow> Headers { get; init; } = Array.Empty<RequestRow>();

    public AuthDraft Auth { get; init; } = AuthDraft.None;

    /// <summary>Pre-request script inherited by every request inside this scope.</summary>
    public string PreRequestScript { get; init; } = string.Empty;

    /// <summary>Test script inherited by every request inside this scope.</summary>
    public string TestScript { get; init; } = string.Empty;

    /// <summary>True when an encrypted value could not be decrypted for this scope.</summary>
    public bool SecretsUnread { get; init; }

    /// <summary>
    /// Record equality generated for this type would compare the lists by reference, so two
    /// separately read drafts with the same contents would differ. Any property added here must be
    /// added to this method and to GetHashCode together.
    /// </summary>
    public bool Equals(ScopeSettingsDraft? other) =>
        other is not null
        && Variables.SequenceEqual(other.Variables)
        && Headers.SequenceEqual(other.Headers)
        && Auth == other.Auth
        && string.Equals(PreRequestScript, other.PreRequestScript, StringComparison.Ordinal)
        && string.Equals(TestScript, other.TestScript, StringComparison.Ordinal)
        && SecretsUnread == other.SecretsUnread;

    /// <summary>
    /// Hashes each element in order and the scripts ordinally, matching Equals so equal drafts hash
    /// alike.
    /// </summary>
    public override int GetHashCode()
    {
        var hash = new HashCode();
        foreach (var variable in Variables)
        {
            hash.Add(variable);
        }

        foreach (var header in Headers)
        {
            hash.Add(header);
        }

        hash.Add(Auth);
        hash.Add(PreRequestScript, StringComparer.Ordinal);
        hash.Add(TestScript, StringComparer.Ordinal);
        hash.Add(SecretsUnread);
        return hash.ToHashCode();
    }

    /// <summary>The nothing-overridden draft — where no `_folder.json` exists yet.</summary>
    public static ScopeSettingsDraft None { get; } = new();
}
