using System;
using System.Collections.Generic;
using System.Text.Json;

namespace SylaZa.Contracts.Requests;

// The stored-API-key fields the AWS SigV4 signer reads that the editor does
// NOT render as an input: `aws-session-token` and `aws-secret-key`. These two
// travel together in the signer's one keep-on-blank slot, packed as a tiny
// private JSON object. Both may stay empty, so a save with the key left blank
// must keep it rather than wipe it.
public static class AwsSignatureSecrets
{
    // The persisted shape: `{"aws-secret-key": "<key>", "aws-session-token": "<token>"}`,
    // or the empty string when both are empty (`Read` treats an empty string as
    // both empty, so an all-empty pack round-trips to "empty").
    public static string Write(string secretKey, string sessionToken)
    {
        ArgumentNullException.ThrowIfNull(secretKey);
        ArgumentNullException.ThrowIfNull(sessionToken);
        // Both empty yields "", not "{}", so Read's empty-string shortcut is what an all-empty
        // pack hits.
        if (secretKey.Length == 0 && sessionToken.Length == 0)
        {
            return string.Empty;
        }

        // Ordinal keys match the exact member names Read looks up.
        var fields = new Dictionary<string, string>(StringComparer.Ordinal);
        // Empty parts are left out of the object, and Read maps an absent member back to "", so
        // omitting and writing "" round-trip alike.
        if (secretKey.Length > 0)
        {
            fields["aws-secret-key"] = secretKey;
        }

        if (sessionToken.Length > 0)
        {
            fields["aws-session-token"] = sessionToken;
        }

        return JsonSerializer.Serialize(fields);
    }

    // `(secretKey, sessionToken)` read off the kept keep-on-blank *secret* text;
    // missing or unparseable members read as empty, so a corrupt or legacy kept
    // value just leaves the signer's literal default in place.
    public static (string SecretKey, string SessionToken) Read(string kept)
    {
        ArgumentNullException.ThrowIfNull(kept);
        if (kept.Length == 0)
        {
            return (string.Empty, string.Empty);
        }

        try
        {
            // A JSON null literal deserializes to null, hence the fallback; a member whose value
            // is not a string throws JsonException and reads as empty below.
            var fields = JsonSerializer.Deserialize<Dictionary<string, string>>(kept) ?? new();
            return (
                fields.GetValueOrDefault("aws-secret-key") ?? string.Empty,
                fields.GetValueOrDefault("aws-session-token") ?? string.Empty
            );
        }
        catch (JsonException)
        {
            // Malformed text reads as both empty instead of failing the caller.
            return (string.Empty, string.Empty);
        }
    }
}
