namespace SylaZa.Infrastructure.History;

using System.Text.Json.Serialization;
using SylaZa.Infrastructure.Collections;
using SylaZa.Infrastructure.Responses;

/// <summary>The persisted shape of a sent request held in the history.</summary>
/// <param name="Request">Gets the request the entry was sent.</param>
/// <param name="EnvironmentId">Gets the environment the request was sent in, or null when it was sent apart from one.</param>
/// <param name="EnvironmentName">Gets the name the environment had at that moment, or null when it was sent apart from one.</param>
/// <param name="Response">Gets the response that came back, or null when the send did not get one.</param>
/// <param name="Failure">Gets the cause of the send that did not get one, or null when it did.</param>
internal sealed record SentRequestRecord
{
    /// <summary>Gets the request the entry was sent.</summary>
    [JsonPropertyOrder(0)]
    public RequestRecord? Request { get; init; }

    /// <summary>Gets the environment the request was sent in, or null when it was sent apart from one.</summary>
    [JsonPropertyOrder(1)]
    public string? EnvironmentId { get; init; }

    /// <summary>Gets the name the environment had at that moment, or null when it was sent apart from one.</summary>
    [JsonPropertyOrder(2)]
    public string? EnvironmentName { get; init; }

    /// <summary>Gets the response that came back, or null when the send did not get one.</summary>
    [JsonPropertyOrder(3)]
    public ResponseRecord? Response { get; init; }

    /// <summary>Gets the cause of the send that did not get one, or null when it did.</summary>
    [JsonPropertyOrder(4)]
    public FailureRecord? Failure { get; init; }
}
