using SylaZa.Contracts.Assertions;
using SylaZa.Contracts.Requests;
using SylaZa.Domain.Requests;
using SylaZa.Domain.Sending;
using Jalronor.Sdk.Desktop.OAuth.Settings;

namespace SylaZa.Application.Sending;

/// <summary>
/// One request from its stored form with every environment variable's value filled in. These are
/// two different things, and the product is built on telling them apart.
///
/// The saved request keeps <c>{{host}}</c>. What is sent carries the value the substitution gives
/// that name at that moment, so changing the environment changes what the next send carries
/// without the markup changing at all.
///
/// Only the text a name can reach is substituted: the address, the path values it still declares,
/// the enabled headers, the body, the authentication credentials and the enabled checks. The fields
/// that select what the request is do not change.
/// </summary>
internal static class DraftSubstitution
{
    public static IReadOnlyList<string> NamesIn(RequestDraft draft)
    {
        // Names in the address are read with the address's own rules and come first. Distinct
        // keeps the first time each name appears, in the order TextsOf yields them, and compares
        // names by exact characters, so "Host" and "host" are two names.
        return [.. VariableSubstitution.NamesInAddress(draft.Url)
            .Concat(TextsOf(draft).SelectMany(VariableSubstitution.NamesIn))
            .Distinct(StringComparer.Ordinal)];
    }

    /// <summary>
    /// Returns a copy and leaves the stored draft as it was. A body type not listed below, or a
    /// missing chosen body, passes through unchanged. Disabled checks keep their text.
    /// </summary>
    public static RequestDraft Apply(VariableSubstitution substitution, RequestDraft draft)
    {
        // The address as stored decides which path values are live. A value whose name the address
        // no longer declares keeps its text as is, just as NamesIn skips it.
        var inThePath = PathParameters.Read(draft.Url).ToHashSet(StringComparer.Ordinal);

        // Only the path values the address still declares are filled in; the others stay as they were.
        return draft with
        {
            Url = substitution.ReplaceInAddress(draft.Url),
            PathValues = [.. draft.PathValues.Select(value => inThePath.Contains(value.Name)
                ? value with { Value = substitution.Replace(value.Value) }
                : value)],
            Headers = Rows(substitution, draft.Headers),
            Body = draft.Body.Chosen switch
            {
                { Type: BodyType.Json } json => json with { Json = substitution.Replace(json.Json) },
                { Type: BodyType.Text } text => text with { Text = substitution.Replace(text.Text) },
                { Type: BodyType.Form } form => form with { Form = Rows(substitution, form.Form) },
                { Type: BodyType.Multipart } multipart => multipart with { Multipart = Parts(substitution, multipart.Multipart) },
                { Type: BodyType.Binary } binary => binary with { BinaryPath = substitution.Replace(binary.BinaryPath) },
                { Type: BodyType.GraphQl } graphQl => graphQl with
                {
                    GraphQlQuery = substitution.Replace(graphQl.GraphQlQuery),
                    GraphQlVariables = substitution.Replace(graphQl.GraphQlVariables)
                },
                { Type: BodyType.Xml } xml => xml with { Xml = substitution.Replace(xml.Xml) },
                var other => other
            },
            Auth = ApplyToAuth(substitution, draft.Auth),
            Assertions = [.. draft.Assertions.Select(assertion => assertion.Enabled
                ? assertion with { Selector = substitution.Replace(assertion.Selector), Expected = substitution.Replace(assertion.Expected) }
                : assertion)]
        };
    }

    /// <summary>
    /// Every name a request's authentication takes from the environment, whether written as markup
    /// or read as a secret. A secret that could not be read is not searched — there is the name it
    /// came from, but no text.
    /// </summary>
    public static IReadOnlyList<string> NamesInAuth(AuthDraft auth)
    {
        return [.. TextsOf(auth.Chosen).SelectMany(VariableSubstitution.NamesIn).Distinct(StringComparer.Ordinal)];
    }

    /// <summary>
    /// Substitutes the same fields that NamesInAuth searches. A change to one list must be made in
    /// the other too.
    /// </summary>
    public static AuthDraft ApplyToAuth(VariableSubstitution substitution, AuthDraft auth)
    {
        var chosen = auth.Chosen;
        // A secret that could not be read has no text to fill in. Only the typed fields and the
        // OAuth client settings are substituted, and the secret fields are passed on untouched.
        if (!chosen.SecretUnread)
        {
            // The secrets are layered on top of the result of Typed, so both sets of fields end up
            // substituted in one copy.
            return Typed(substitution, chosen) with
            {
                Token = substitution.Replace(chosen.Token),
                Password = substitution.Replace(chosen.Password),
                KeyValue = substitution.Replace(chosen.KeyValue),
                AwsSecretKey = substitution.Replace(chosen.AwsSecretKey),
                AwsSessionToken = substitution.Replace(chosen.AwsSessionToken),
                OAuthClientSecret = substitution.Replace(chosen.OAuthClientSecret),
                OAuthPassword = substitution.Replace(chosen.OAuthPassword)
            };
        }

        return Typed(substitution, chosen);
    }

    /// <summary>
    /// Everything in the authentication that <see cref="VariableSubstitution"/> will search — the
    /// writable fields, the OAuth client's settings and, once read, the secrets.
    /// </summary>
    private static IEnumerable<string> TextsOf(AuthDraft auth)
    {
        yield return auth.User;
        yield return auth.Domain;
        yield return auth.KeyName;
        yield return auth.AwsProfile;
        yield return auth.AwsAccessKeyId;
        yield return auth.AwsRegion;
        yield return auth.AwsService;
        yield return auth.OAuthPrefix;

        var client = auth.OAuth;
        // Optional settings that are not set are yielded as an empty string, so NamesIn never
        // receives null.
        yield return client.Issuer ?? string.Empty;
        yield return client.AuthorizationEndpoint ?? string.Empty;
        yield return client.TokenEndpoint ?? string.Empty;
        yield return client.DeviceAuthorizationEndpoint ?? string.Empty;
        yield return client.ClientId;
        yield return client.Scope ?? string.Empty;
        yield return client.Audience ?? string.Empty;
        yield return client.Username ?? string.Empty;

        // Only the values of the extra parameters are searched. Their keys are never substituted.
        foreach (var parameter in client.ExtraParameters) yield return parameter.Value;

        // This matches ApplyToAuth. Secrets are searched only when they were read, so an unread
        // secret never adds a name.
        if (!auth.SecretUnread)
        {
            yield return auth.Token;
            yield return auth.Password;
            yield return auth.KeyValue;
            yield return auth.AwsSecretKey;
            yield return auth.AwsSessionToken;
            yield return auth.OAuthClientSecret;
            yield return auth.OAuthPassword;
        }
    }

    /// <summary>
    /// Yields the same texts that Apply substitutes, apart from the address. Enabled rows and
    /// checks are included, and path values are included only while the address still declares
    /// them. The order here sets the order of the listed names.
    /// </summary>
    private static IEnumerable<string> TextsOf(RequestDraft draft)
    {
        foreach (var row in draft.Headers.Where(Counts))
        {
            yield return row.Name;
            yield return row.Value;
        }

        if (draft.Body.Chosen is { } body)
        {
            switch (body.Type)
            {
                case BodyType.Json:
                    yield return body.Json;
                    break;
                case BodyType.Text:
                    yield return body.Text;
                    break;
                case BodyType.Form:
                    foreach (var row in body.Form.Where(Counts)) { yield return row.Name; yield return row.Value; }
                    break;
                case BodyType.Multipart:
                    foreach (var row in body.Multipart.Where(Counts)) { yield return row.Name; yield return row.Value; }
                    break;
                case BodyType.Binary:
                    yield return body.BinaryPath;
                    break;
                case BodyType.GraphQl:
                    yield return body.GraphQlQuery;
                    yield return body.GraphQlVariables;
                    break;
                case BodyType.Xml:
                    yield return body.Xml;
                    break;
            }
        }

        // Authentication names count toward the request's names, so a name used only by the
        // credentials is still listed.
        foreach (var text in TextsOf(draft.Auth.Chosen)) yield return text;

        foreach (var assertion in draft.Assertions.Where(assertion => assertion.Enabled))
        {
            yield return assertion.Selector;
            yield return assertion.Expected;
        }

        // Reparses the address here, as Apply does, so listing and filling agree on which path
        // values are live.
        var inThePath = PathParameters.Read(draft.Url).ToHashSet(StringComparer.Ordinal);
        foreach (var value in draft.PathValues.Where(value => inThePath.Contains(value.Name))) yield return value.Value;
    }

    /// <summary>
    /// Covers the fields that are substituted whether or not the secret was read.
    /// </summary>
    private static AuthDraft Typed(VariableSubstitution substitution, AuthDraft auth)
    {
        return auth with
        {
            User = substitution.Replace(auth.User),
            Domain = substitution.Replace(auth.Domain),
            KeyName = substitution.Replace(auth.KeyName),
            AwsProfile = substitution.Replace(auth.AwsProfile),
            AwsAccessKeyId = substitution.Replace(auth.AwsAccessKeyId),
            AwsRegion = substitution.Replace(auth.AwsRegion),
            AwsService = substitution.Replace(auth.AwsService),
            OAuthPrefix = substitution.Replace(auth.OAuthPrefix),
            OAuth = Client(substitution, auth.OAuth)
        };
    }

    /// <summary>
    /// ExtraParameters is rebuilt with ordinal keys, and its keys are carried over unchanged.
    /// </summary>
    private static OAuthClientSettings Client(VariableSubstitution substitution, OAuthClientSettings client)
    {
        return client with
        {
            Issuer = Replaced(substitution, client.Issuer),
            AuthorizationEndpoint = Replaced(substitution, client.AuthorizationEndpoint),
            TokenEndpoint = Replaced(substitution, client.TokenEndpoint),
            DeviceAuthorizationEndpoint = Replaced(substitution, client.DeviceAuthorizationEndpoint),
            ClientId = substitution.Replace(client.ClientId),
            Scope = Replaced(substitution, client.Scope),
            Audience = Replaced(substitution, client.Audience),
            Username = Replaced(substitution, client.Username),
            ExtraParameters = client.ExtraParameters.ToDictionary(
                parameter => parameter.Key,
                parameter => substitution.Replace(parameter.Value),
                StringComparer.Ordinal)
        };
    }

    /// <summary>
    /// An optional setting goes through <see cref="VariableSubstitution"/> like every other string a
    /// request carries; one that is not set stays unset.
    /// </summary>
    private static string? Replaced(VariableSubstitution substitution, string? text) =>
        text is null ? null : substitution.Replace(text);

    /// <summary>
    /// Disabled or unnamed rows are returned exactly as they were, so whatever they hold is never
    /// filled in.
    /// </summary>
    private static IReadOnlyList<RequestRow> Rows(VariableSubstitution substitution,
        IReadOnlyList<RequestRow> rows) =>
        [.. rows.Select(row => Counts(row)
            ? row with { Name = substitution.Replace(row.Name), Value = substitution.Replace(row.Value) }
            : row)];

    /// <summary>
    /// Same rule as Rows, applied to the multipart row type.
    /// </summary>
    private static IReadOnlyList<MultipartRow> Parts(VariableSubstitution substitution,
        IReadOnlyList<MultipartRow> rows) =>
        [.. rows.Select(row => Counts(row)
            ? row with { Name = substitution.Replace(row.Name), Value = substitution.Replace(row.Value) }
            : row)];

    /// <summary>
    /// A row counts only if it is enabled and has a name. An enabled row with an empty name is
    /// neither searched nor filled, even when its value holds markup.
    /// </summary>
    private static bool Counts(RequestRow row) => row.Enabled && row.Name.Length > 0;
    private static bool Counts(MultipartRow row) => row.Enabled && row.Name.Length > 0;
}
