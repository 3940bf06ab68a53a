/*
 * Builds a multi-line curl command from an outgoing request. The first line holds the method and
 * target, followed by headers, basic credentials, challenge or signing options, body options and
 * `--compressed`, all joined with backslash-newline breaks. Every quoted word first passes through
 * the given mask, so markers either become `****` or are restored to their secrets; the mask
 * should be the one the request's values were marked with. `BodyOptions` picks options by body
 * kind, and `PartOption` writes each multipart part.
 */
using SylaZa.Domain.Requests;
using SylaZa.Domain.Sending;
using HttpMethod = SylaZa.Domain.Requests.HttpMethod;

namespace SylaZa.Domain.Transfer;

/// <summary>
/// Produces the curl command that repeats a sent request, beginning with <c>curl</c>,
/// explicit method, target, headers, credentials and body.
/// </summary>
public static class CurlText
{
    // Indents the options under the command line.
    private const string Break = " \\\n  ";

    /// <summary>
    /// Writes the sent request as a curl command. The headers and credentials written are the
    /// request parts sent. With <paramref name="hide" /> the secrets are written as
    /// <see cref="SecretMask.Hidden" />; otherwise <see cref="SecretMask.Reveal" /> puts them back.
    /// </summary>
    public static string Write(OutgoingRequest request, CurlCredential? basic, SecretMask mask, bool hide = false)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(mask);
        // Masks before shell quoting, so a marker is never left inside the quoted text.
        string Quote(string value) => CurlText.Quote(hide ? mask.Hide(value) : mask.Reveal(value));
        var address = request.Address.ToString();
        // The address goes through `RevealAddress` rather than `Reveal`, so markers in the query
        // get the escaped secret.
        var target = CurlText.Quote(hide ? mask.Hide(address) : mask.RevealAddress(address));
        var lines = new List<string>(1)
        {
            request.Method.Name == HttpMethod.Head.Name ? $"curl --head {target}" : $"curl -X {request.Method.Name} {target}",
        };
        // The Basic header is rebuilt from the credential so that a sent header equal to it is
        // left out of the `-H` list and written as `-u` instead.
        var basicHeader = basic is null ? null : Authorization.Of(RequestAuthKind.Basic, basic.User, basic.Password);
        lines.AddRange(request.Headers
            .Where(header => header != basicHeader)
            .Select(header => $"-H {Quote($"{header.Name}: {(hide ? HiddenValue(header) : header.Value)}")}"));
        // `-u` is written only when the request carried that exact header; otherwise the
        // credential is not written at all.
        if (basic is not null && request.Headers.Contains(basicHeader!))
        {
            lines.Add($"-u {Quote($"{basic.User}:{basic.Password}")}");
        }

        if (request.Challenge is { } challenge)
        {
            // For NTLM with a domain, the user is written as domain backslash user, e.g. `CORP`
            // and `ann` give `CORP\ann`; Digest and an empty domain keep the bare user.
            var user = challenge.Scheme == ChallengeScheme.Ntlm && challenge.Domain.Length > 0 ? $@"{challenge.Domain}\{challenge.User}" : challenge.User;
            lines.Add(challenge.Scheme == ChallengeScheme.Ntlm ? "--ntlm" : "--digest");
            lines.Add($"-u {Quote($"{user}:{challenge.Password}")}");
        }

        if (request.Signing is { } signing)
        {
            if (signing.SessionToken is { Length: > 0 } token)
            {
                lines.Add($"-H {Quote($"X-Amz-Security-Token: {token}")}");
            }

            // An unsigned body is declared by header, next to the `--aws-sigv4` provider string
            // `aws:amz:region:service`.
            if (!signing.SignBody)
            {
                lines.Add($"-H {Quote("X-Amz-Content-Sha256: UNSIGNED-PAYLOAD")}");
            }

            lines.Add($"--aws-sigv4 {Quote($"aws:amz:{signing.Region}:{signing.Service}")}");
            lines.Add($"-u {Quote($"{signing.AccessKeyId}:{signing.SecretKey}")}");
        }

        lines.AddRange(BodyOptions(request.Body, Quote));
        // Any `Accept-Encoding` header, matched case-insensitively, makes curl ask for and decode
        // a compressed response.
        if (request.Headers.Any(header => string.Equals(header.Name, "Accept-Encoding", StringComparison.OrdinalIgnoreCase)))
        {
            lines.Add("--compressed");
        }

        return string.Join(Break, lines);
    }

    /// <summary>
    /// One word of a POSIX shell command. Single quotes, except that the quote char itself is
    /// swapped for the only way to write one of them between quotes.
    /// </summary>
    public static string Quote(string value)
    {
        ArgumentNullException.ThrowIfNull(value);
        // Closes the quote, writes an escaped quote and reopens it: `it's` becomes `'it'\''s'`.
        return $"'{value.Replace("'", @"'\''", StringComparison.Ordinal)}'";
    }

    private static string HiddenValue(HttpHeader header)
    {
        if (string.Equals(header.Name, "Authorization", StringComparison.OrdinalIgnoreCase)
            || string.Equals(header.Name, "Proxy-Authorization", StringComparison.OrdinalIgnoreCase))
        {
            // Keeps the scheme word: `Bearer abc` gives `Bearer ****`; a value with no space, or
            // one starting with a space, becomes only `****`.
            var scheme = header.Value.IndexOf(' ', StringComparison.Ordinal);
            return scheme > 0 ? $"{header.Value[..scheme]} {SecretMask.Hidden}" : SecretMask.Hidden;
        }

        if (string.Equals(header.Name, "Cookie", StringComparison.OrdinalIgnoreCase))
        {
            // Hides each cookie's value but keeps its name: `a=1; b` gives `a=****; ****`.
            return string.Join("; ", header.Value
                .Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(cookie =>
                {
                    var eq = cookie.IndexOf('=', StringComparison.Ordinal);
                    return eq < 0 ? SecretMask.Hidden : $"{cookie[..(eq + 1)]}{SecretMask.Hidden}";
                }));
        }

        return header.Value;
    }

    private static IEnumerable<string> BodyOptions(RequestBody body, Func<string, string> quoted)
    {
        switch (body.Kind)
        {
            case RequestBodyKind.Json:
            case RequestBodyKind.Text:
            case RequestBodyKind.GraphQl:
            case RequestBodyKind.Xml:
                // Empty text writes no data option.
                if (body.SentText.Length > 0)
                {
                    yield return $"--data-raw {quoted(body.SentText)}";
                }

                break;
            case RequestBodyKind.Form:
                foreach (var (name, value) in body.SentFields)
                {
                    // Only the name is escaped here; curl URL-encodes the part after the first `=`
                    // itself.
                    yield return $"--data-urlencode {quoted($"{Uri.EscapeDataString(name)}={value}")}";
                }

                break;
            case RequestBodyKind.Multipart:
                foreach (var part in body.SentParts)
                {
                    yield return PartOption(part, quoted);
                }

                break;
            case RequestBodyKind.Binary:
                if (body.Path.Length > 0)
                {
                    // The leading `@` makes curl read the body from that file.
                    yield return $"--data-binary {quoted($"@{body.Path}")}";
                }

                break;
        }
    }

    private static string PartOption(MultipartPart part, Func<string, string> quoted)
    {
        // The type suffix is added only for a non-blank content type, trimmed.
        var type = string.IsNullOrWhiteSpace(part.ContentType) ? string.Empty : $";type={part.ContentType.Trim()}";
        if (part.HasFile)
        {
            return $"-F {quoted($"{part.Name}=@{part.Value}{type}")}";
        }

        // `-F` would read a leading `@` or `<` as a file, and a `;` as the start of options, so
        // such values are sent literally with `--form-string`, which drops the type.
        var reinterprets = part.Value.StartsWith('@') || part.Value.StartsWith('<') || part.Value.Contains(';', StringComparison.Ordinal);
        return reinterprets
            ? $"--form-string {quoted($"{part.Name}={part.Value}")}"
            : $"-F {quoted($"{part.Name}={part.Value}{type}")}";
    }
}
