using Jalronor.Sdk.Desktop.Sessions;
using SylaZa.Contracts.Requests;

namespace SylaZa.Contracts.Sessions;

public sealed record RenromexTab : IEditorSessionTab
{
    private readonly RequestDraft? draft;
    private readonly ScopeSettingsDraft? settings;

    public required Guid Id { get; init; }
    public required RenromexTabKind Kind { get; init; }

    /* What the tab held when the copy was taken, kept as a copy with the
       authentication's unread secret tag taken off. */
    public RequestDraft? Draft
    {
        get => draft;
        // Stripped on init, so every initializer and every with on a tab leaves the tag off. The
        // with builds a new draft and leaves the one passed in untouched.
        init => draft = value is null ? null : value with
        {
            Auth = value.Auth with { SecretUnreadOf = null }
        };
    }

    /* The scope's own settings and authentication, as a folder tab's copy
       holds them; the same stripping as the draft's, and the unread
       secrets flag cleared. */
    public ScopeSettingsDraft? Settings
    {
        get => settings;
        // Also forces SecretsUnread to false, whatever the passed settings held.
        init => settings = value is null ? null : value with
        {
            Auth = value.Auth with { SecretUnreadOf = null },
            SecretsUnread = false
        };
    }

    /* The tab's key. Derived rather than stored, so it can never disagree
       with Id. */
    [System.Text.Json.Serialization.JsonIgnore]
    public string Key => Id.ToString();
}
