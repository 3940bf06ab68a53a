// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Sessions), not to be had: written from its callers.
using System.Collections.Immutable;

namespace Jalronor.Sdk.Desktop.Sessions;

/// <summary>The editor sessions kept, each under its scope.</summary>
public sealed record KeptEditorSessions<T>
{
    internal static KeptEditorSessions<T> None { get; } = new();

    internal ImmutableDictionary<string, T> Sessions { get; init; } = ImmutableDictionary.Create<string, T>(StringComparer.Ordinal);

    /// <summary>These sessions with <paramref name="session"/> kept under <paramref name="scope"/>.</summary>
    internal KeptEditorSessions<T> With(string scope, T session) => new() { Sessions = Sessions.SetItem(scope, session) };

    /// <summary>These sessions without the one kept under <paramref name="scope"/>.</summary>
    public KeptEditorSessions<T> Without(string scope) => new() { Sessions = Sessions.Remove(scope) };
}
