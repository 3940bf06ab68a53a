/*
 * Reads claims from the payload of a dot-separated identity token without checking any signature.
 * The second segment is base64url-decoded and parsed as JSON, and each top-level property becomes
 * one claim. Malformed input yields an empty list instead of an exception.
 */
namespace Jalronor.Sdk.Desktop.OAuth.Duende.Tokens;

using Jalronor.Sdk.Desktop.OAuth.Tokens;
using System;
using System.Buffers.Text;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

internal static class IdentityClaims
{
    public static IReadOnlyList<OAuthClaim> Of(string identityToken)
    {
        if (string.IsNullOrEmpty(identityToken))
        {
            return Array.Empty<OAuthClaim>();
        }
        string[]? segments = identityToken.Split('.'); 
        // "a.b" has two segments and passes, while a token without a dot yields no claims.
        if (segments == null || segments.Length < 2)
        {
            return Array.Empty<OAuthClaim>();
        }

        try
        {
            using JsonDocument document = JsonDocument.Parse(
                Base64Url.DecodeFromChars(segments[1]));
            if (document.RootElement.ValueKind != JsonValueKind.Object)
            { 
                return Array.Empty<OAuthClaim>();
            }
            List<OAuthClaim> claims = [];
            claims.AddRange(
                from claim in document.RootElement.EnumerateObject()
                select new OAuthClaim
                {
                    // String values are stored unquoted; other kinds keep raw JSON, so 42 becomes
                    // "42".
                    Name = claim.Name,
                    Value = claim.Value.ValueKind == JsonValueKind.String
                        ? claim.Value.GetString() 
                        : claim.Value.GetRawText(),
                });
            return claims.AsReadOnly();
        }
        catch (Exception e) when (e is JsonException or FormatException)
        {
            return Array.Empty<OAuthClaim>();
        }
    }
}
