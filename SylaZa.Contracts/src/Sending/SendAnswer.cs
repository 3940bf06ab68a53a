using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Scripts;

namespace SylaZa.Contracts.Sending;

/// <summary>The outcome of a send. <see cref="Response"/> carries the response that
/// came back and <see cref="Failure"/> a send that failed. Every other member says why
/// nothing was sent. <see cref="Script"/> carries a pre-request script's refusal.
/// <see cref="VariablesChanged"/> says the run's scripts changed variables.</summary>
public sealed record SendAnswer
{
    /// <summary>A response came back.</summary>
    public static SendAnswer Received(ReceivedAnswer response) => new() { Response = response };

    /// <summary>The send failed to connect, or timed out waiting.</summary>
    public static SendAnswer Failed(FailedAnswer failure) => new() { Failure = failure };

    /// <summary>Nothing was sent: the address was refused.</summary>
    public static SendAnswer Refused(AddressRefusal refusal) => new() { Refusal = refusal };

    /// <summary>Nothing was sent: the name is not an HTTP method.</summary>
    public static SendAnswer MethodRefused() => new() { InvalidMethod = true };

    /// <summary>Nothing was sent: the header's <paramref name="name"/> breaks RFC 9110.</summary>
    public static SendAnswer HeaderRefused(string name) => new() { InvalidHeaderName = name };

    /// <summary>Nothing was sent: the body could not be read — it exceeds the limit.</summary>
    public static SendAnswer BodyRefused() => new() { BodyTooLarge = true };

    /// <summary>Nothing was sent: the Basic user holds a colon (RFC 7617).</summary>
    public static SendAnswer BasicUserRefused() => new() { InvalidBasicUser = true };

    /// <summary>Nothing was sent: an API key sent in a header needs the header's name.</summary>
    public static SendAnswer ApiKeyNameRefused() => new() { InvalidApiKeyName = true };

    /// <summary>Nothing was sent: the pre-request script refused the send.</summary>
    public static SendAnswer ScriptRefused(ScriptRefusal refusal) => new() { Script = refusal };

    /// <summary>Nothing was sent: a secret the request refers to could not be read.</summary>
    public static SendAnswer SecretStoreRefused() => new() { SecretRefused = true };

    /// <summary>Nothing was sent: AWS SigV4 could not sign the request.</summary>
    public static SendAnswer AwsSigningRefused(AwsRefusalReason reason, string? detail = null) =>
        new() { AwsRefused = new AwsRefusal { Reason = reason, Detail = detail } };

    /// <summary>Nothing was sent: the OAuth access token could not be obtained —
    /// the endpoint refused, was unreachable, or returned no token.</summary>
    public static SendAnswer OAuthTokenRefused(
        OAuthTokenRefusalReason reason, string? error = null, string? description = null) =>
        new() { OAuthRefused = new OAuthTokenRefusal { Reason = reason, Error = error, Description = description } };

    /// <summary>Nothing was sent: a variable the request refers to resolves nowhere.</summary>
    public static SendAnswer Unresolved(VariableRefusal refusal) => new() { Variables = refusal };

    /// <summary>Nothing was sent: the value substituted for <paramref name="name"/> in the
    /// address is empty.</summary>
    public static SendAnswer PathParameterRefused(string name) =>
        new() { EmptyPathParameter = name };

    /// <summary>Nothing was sent: the file named by a File body could not be read.</summary>
    public static SendAnswer FileRefused(string path, FileRefusalReason reason) =>
        new() { File = new FileRefusal { Path = path, Reason = reason } };

    /// <summary>Nothing was sent: the GraphQL variables are not valid JSON;
    /// <paramref name="position"/> says where.</summary>
    public static SendAnswer GraphQlVariablesRefused(JsonPosition position)
    {
        // The position is the only sign of this refusal, since no flag is set beside it. A null
        // position would build an answer with every member unset, which reads as neither a
        // response, a failure nor any reason for not sending, so null is rejected here rather than
        // passed on.
        ArgumentNullException.ThrowIfNull(position);
        // All other members keep their defaults, so readers tell this outcome apart by
        // InvalidGraphQlVariables being non-null. VariablesChanged stays false here as well.
        return new() { InvalidGraphQlVariables = position };
    }

    /// <summary>Set when a response came back.</summary>
    public ReceivedAnswer? Response { get; init; }

    /// <summary>Set when the send failed to connect, or timed out waiting.</summary>
    public FailedAnswer? Failure { get; init; }

    /// <summary>Set when nothing was sent because the address was refused.</summary>
    public AddressRefusal? Refusal { get; init; }

    /// <summary>Set when the method is not an HTTP method.</summary>
    public bool InvalidMethod { get; init; }

    /// <summary>The offending name; null unless RFC 9110 refused a header's name.</summary>
    public string? InvalidHeaderName { get; init; }

    /// <summary>Set when the body could not be read — it exceeds the limit.</summary>
    public bool BodyTooLarge { get; init; }

    /// <summary>Set when the Basic user holds a colon, which RFC 7617 does not allow
    /// in a user-id.</summary>
    public bool InvalidBasicUser { get; init; }

    /// <summary>Set when an API key to be sent in a header has no header name.</summary>
    public bool InvalidApiKeyName { get; init; }

    /// <summary>Set when a secret the request refers to could not be read.</summary>
    public bool SecretRefused { get; init; }

    /// <summary>Set when AWS SigV4 could not sign the request.</summary>
    public AwsRefusal? AwsRefused { get; init; }

    /// <summary>Set when the OAuth access token could not be obtained — see
    /// <see cref="OAuthTokenRefused"/>.</summary>
    public OAuthTokenRefusal? OAuthRefused { get; init; }

    /// <summary>Set when a {{name}} resolves to nothing.</summary>
    public VariableRefusal? Variables { get; init; }

    /// <summary>Set, with the name, when the value given to ":name" in the address is
    /// empty.</summary>
    public string? EmptyPathParameter { get; init; }

    /// <summary>Set when the file named by a File body could not be read — see
    /// <see cref="FileRefused"/>.</summary>
    public FileRefusal? File { get; init; }

    /// <summary>Set, with where the variables are invalid JSON, when a
    /// GraphQL query's variables did not parse.</summary>
    public JsonPosition? InvalidGraphQlVariables { get; init; }

    /// <summary>Set when the pre-request script refused the send — see
    /// <see cref="ScriptRefused"/>.</summary>
    public ScriptRefusal? Script { get; init; }

    /// <summary>Set when the run's scripts changed variables.</summary>
    public bool VariablesChanged { get; init; }
}
