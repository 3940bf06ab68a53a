using SylaZa.Domain.Assertions;
using SylaZa.Domain.Requests;

using HttpMethod = SylaZa.Domain.Requests.HttpMethod;

namespace SylaZa.Domain.Transfer;

/// <summary>
/// A request as a specification declares one operation: everything a new request is created
/// with, under the operation's key and in its folder (the outermost tag), if any.
/// </summary>
public sealed record SpecifiedRequest
{
    public required string Key { get; init; }

    /// <summary>The folder at the collection's root the request goes in; null for the root itself.</summary>
    public string? Folder { get; init; }

    public required string Name { get; init; }

    public required HttpMethod Method { get; init; }

    public required string Url { get; init; }

    public IReadOnlyList<KeyValueEntry> Parameters { get; init; } = [];

    public IReadOnlyList<KeyValueEntry> Headers { get; init; } = [];

    public RequestBody Body { get; init; } = RequestBody.None;

    public RequestAuth Auth { get; init; } = RequestAuth.Inherit;

    public IReadOnlyList<Assertion> Assertions { get; init; } = [];

    public IReadOnlyList<PathValue> PathValues { get; init; } = [];

    public string? BodySchema { get; init; }

    /// <summary>The fingerprint of the operation, as a request linked to it keeps it.</summary>
    public SpecifiedOperation Operation =>
        SpecifiedOperation.Of(Key, Method, Url, Parameters, Headers, BodySchema, Auth);
}
