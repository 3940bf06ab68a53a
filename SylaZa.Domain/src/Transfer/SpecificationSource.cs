/*
 * Links the operations of an API specification to the requests of a collection, and keeps one
 * compact description per matched request id: the operation's key, method, URL without its query,
 * query and header names, a body-schema fingerprint and an auth summary. Linked rewrites each
 * request URL into a path by resolving a leading {{variable}} from the collection's non-secret
 * variables and cutting off a server base path. It then compares that path with the operation's
 * own path. Both sides go through the static helpers on SpecifiedOperation, so they share the same
 * trimming and slash rules.
 */
using System.Diagnostics.CodeAnalysis;

using SylaZa.Domain.Environments;
using SylaZa.Domain.Requests;

using HttpMethod = SylaZa.Domain.Requests.HttpMethod;

namespace SylaZa.Domain.Transfer;

public sealed record SpecificationSource
{
    public required SpecificationOrigin Origin { get; init; }

    public required string Location { get; init; }

    public required SpecificationFormat Format { get; init; }

    public required DateTimeOffset SyncedAt { get; init; }

    public string? Hash { get; init; }

    public string? BaseUrl { get; init; }

    public IReadOnlyDictionary<RequestId, SpecifiedOperation> Operations { get; init; } = new Dictionary<RequestId, SpecifiedOperation>();

    public static SpecificationSource Linked(CollectionContent content, IReadOnlyList<SpecifiedRequest> specified, IReadOnlyList<string> servers, SpecificationOrigin origin, string location, SpecificationFormat format, DateTimeOffset at)
    {
        ArgumentNullException.ThrowIfNull(content);
        ArgumentNullException.ThrowIfNull(specified);
        ArgumentNullException.ThrowIfNull(servers);
        ArgumentNullException.ThrowIfNull(location);

        // Secret variables are left out. When names repeat (compared ordinally), the first value
        // in list order wins.
        Dictionary<string, string> variables = content.Settings.Variables
            .Where(variable => !variable.Secret)
            .GroupBy(variable => variable.Name, StringComparer.Ordinal)
            .ToDictionary(group => group.Key, group => group.First().Value, StringComparer.Ordinal);
        string? baseUrl = variables.GetValueOrDefault("baseUrl");
        // The baseUrl value comes first, then the servers. When there is no baseUrl variable the
        // first entry is null, and BasePathOf skips it.
        string[] known = [baseUrl!, .. servers];

        Dictionary<RequestId, SpecifiedOperation> operations = [];
        foreach (SpecifiedRequest operation in specified)
        {
            string path = SpecifiedOperation.OperationPathOf(operation.Url);
            // Finds the first request that is not yet linked, has the same method and gives an
            // equal path. For example, "{{baseUrl}}/pets/?limit=5", with a baseUrl whose path is
            // /v1, resolves to "/v1/pets" and then to "/pets".
            ApiRequest? request = content.Requests
                .FirstOrDefault(request => !operations.ContainsKey(request.Id)
                    && request.Method == operation.Method
                    && string.Equals(SpecifiedOperation.PathOf(request.Url, variables, known), path, StringComparison.Ordinal));
            // A request is linked to only one operation, and an operation key to only one request.
            // Later candidates are dropped in the order of the specified list.
            if (request is null || operations.Values.Any(taken => taken.Key == operation.Key))
            {
                continue;
            }

            // Only request rows whose names the specification also declares are kept. Query names
            // match exactly, while header names ignore case.
            HashSet<string> query = operation.Parameters.Select(row => row.Name).ToHashSet(StringComparer.Ordinal);
            HashSet<string> headers = operation.Headers.Select(row => row.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
            operations[request.Id] = SpecifiedOperation.Of(
                operation.Key,
                request.Method,
                operation.Url,
                SpecifiedOperation.ParametersOf(request).Where(row => query.Contains(row.Name)),
                request.Headers.Where(row => headers.Contains(row.Name)),
                request.BodySchema,
                request.Auth);
        }

        // BaseUrl is set only when the baseUrl variable equals the first server exactly; otherwise
        // it stays null. Hash is not set here.
        string selected = known[0];
        return new SpecificationSource
        {
            Origin = origin,
            Location = location,
            Format = format,
            SyncedAt = at,
            BaseUrl = servers.Count > 0 && string.Equals(selected, servers[0], StringComparison.Ordinal) ? servers[0] : null,
            Operations = operations,
        };
    }
}

public sealed record SpecifiedOperation
{
    public required string Key { get; init; }

    public required string Method { get; init; }

    public required string Url { get; init; }

    public IReadOnlyList<string> Query { get; init; } = [];

    public IReadOnlyList<string> Headers { get; init; } = [];

    public string? BodySchema { get; init; }

    public string Auth { get; init; } = string.Empty;

    /// <summary>
    /// Falls back to the upper-cased method and the path when the operation id is blank, so "get"
    /// and "/pets" give "GET /pets".
    /// </summary>
    public static string KeyOf(string? operationId, string method, string path)
    {
        ArgumentNullException.ThrowIfNull(method);
        ArgumentNullException.ThrowIfNull(path);
        return !string.IsNullOrWhiteSpace(operationId) ? operationId : method.ToUpperInvariant() + " " + path;
    }

    public static SpecifiedOperation Of(string key, HttpMethod method, string url, IEnumerable<KeyValueEntry> parameters, IEnumerable<KeyValueEntry> headers, string? bodySchema, RequestAuth auth)
    {
        ArgumentNullException.ThrowIfNull(key);
        ArgumentNullException.ThrowIfNull(method);
        ArgumentNullException.ThrowIfNull(url);
        ArgumentNullException.ThrowIfNull(parameters);
        ArgumentNullException.ThrowIfNull(headers);
        ArgumentNullException.ThrowIfNull(auth);

        // Empty names are dropped and repeats removed. For headers the first spelling wins, since
        // case is ignored.
        return new SpecifiedOperation
        {
            Key = key,
            Method = method.Name,
            Url = WithoutQuery(url),
            Query = [.. parameters.Select(row => row.Name).Where(name => name.Length > 0).Distinct(StringComparer.Ordinal)],
            Headers = [.. headers.Select(row => row.Name).Where(name => name.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase)],
            BodySchema = FingerprintOf(bodySchema),
            Auth = AuthOf(auth),
        };
    }

    /// <summary>
    /// Explicit parameters come first. Query-string pairs from the URL are added only when no
    /// explicit parameter has the same ordinal name.
    /// </summary>
    public static IReadOnlyList<KeyValueEntry> ParametersOf(ApiRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        List<KeyValueEntry> rows = [];
        rows.AddRange(request.Parameters);
        rows.AddRange(QueryString.Read(request.Url).Where(pair => request.Parameters.All(row => !string.Equals(row.Name, pair.Name, StringComparison.Ordinal))));
        return [.. rows];
    }

    /// <summary>
    /// Blank schemas give null. Any other text gives a 64-character lowercase SHA-256 hex string of
    /// its UTF-8 bytes, so any whitespace change gives a new fingerprint.
    /// </summary>
    public static string? FingerprintOf(string? schema)
    {
        return string.IsNullOrWhiteSpace(schema)
            ? null
            : Convert.ToHexStringLower(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(schema)));
    }

    public static string AuthOf(RequestAuth auth)
    {
        ArgumentNullException.ThrowIfNull(auth);
        // Only the first letter of the enum name is lowered, so a kind named ApiKey becomes
        // "apiKey". For that kind, the key name and lowercased placement are appended.
        string kind = char.ToLowerInvariant(auth.Kind.ToString()[0]) + auth.Kind.ToString()[1..];
        return auth.Kind != RequestAuthKind.ApiKey
            ? kind
            : $"{kind} {auth.KeyName} {auth.KeyPlacement.ToString().ToLowerInvariant()}";
    }

    public static string PathOf(string url, IReadOnlyDictionary<string, string> variables, IEnumerable<string> servers)
    {
        ArgumentNullException.ThrowIfNull(url);
        ArgumentNullException.ThrowIfNull(variables);
        ArgumentNullException.ThrowIfNull(servers);

        string address = WithoutQuery(url).Trim();
        (string Name, string Remainder)? variable = VariableAtTheStart(address);
        if (variable is not null)
        {
            // A known variable is trimmed and loses its trailing slashes before the remainder is
            // appended. An unknown variable is dropped and the remainder alone is used.
            address = variables.TryGetValue(variable.Value.Name, out string? value) ? value.Trim().TrimEnd('/') + variable.Value.Remainder : variable.Value.Remainder;
        }

        // Only absolute http or https addresses are reduced to their unescaped path. Anything
        // else, such as a relative path, is compared as written.
        bool absolute = Uri.TryCreate(address, UriKind.Absolute, out Uri? uri) && uri.Scheme is "http" or "https";
        string path = absolute ? Uri.UnescapeDataString(uri!.AbsolutePath) : address;
        return Trimmed(PastTheBasePath(path, servers));
    }

    /// <summary>
    /// Unlike PathOf, a leading variable is dropped without being resolved, and no base path is
    /// removed.
    /// </summary>
    public static string OperationPathOf(string url)
    {
        ArgumentNullException.ThrowIfNull(url);
        string address = WithoutQuery(url).Trim();
        (string Name, string Remainder)? variable = VariableAtTheStart(address);
        return Trimmed(variable is not null ? variable.Value.Remainder : address);
    }

    private static (string Name, string Remainder)? VariableAtTheStart(string address)
    {
        if (!address.StartsWith("{{", StringComparison.Ordinal))
        {
            return null;
        }

        int close = address.IndexOf("}}", StringComparison.Ordinal);
        // The closing braces must come after "{{", so "{{}}" counts as having no variable. The
        // first "}}" ends the name.
        if (close <= 2)
        {
            return null;
        }

        return (address[2..close].Trim(), address[(close + 2)..]);
    }

    private static string Trimmed(string path)
    {
        string trimmed = path.TrimEnd('/');
        // An empty result, as from "/" or from a path equal to its base path, becomes "/".
        return trimmed is { Length: > 0 } ? trimmed : "/";
    }

    private static string PastTheBasePath(string path, IEnumerable<string> servers)
    {
        // Longer base paths are tried first, so "/v1/admin" wins over "/v1" when both prefix the
        // path.
        foreach (string basePath in servers.Select(BasePathOf).OfType<string>().Where(basePath => basePath.Length > 0).OrderByDescending(basePath => basePath.Length))
        {
            // The character after the prefix must be a slash or the end of the path, so "/v1" is
            // not cut from "/v10/pets".
            if (path.StartsWith(basePath, StringComparison.Ordinal) && (path.Length == basePath.Length || path[basePath.Length] == '/'))
            {
                return path[basePath.Length..];
            }
        }

        return path;
    }

    /// <summary>
    /// A server starting with '/' keeps its text minus the query. An absolute http(s) server gives
    /// its unescaped path, where a bare host gives "" and is then filtered out. Anything else gives
    /// null.
    /// </summary>
    private static string? BasePathOf(string? server)
    {
        string? address = server?.Trim();
        if (string.IsNullOrEmpty(address))
        {
            return null;
        }

        if (address.StartsWith('/'))
        {
            return WithoutQuery(address).TrimEnd('/');
        }

        bool absolute = Uri.TryCreate(address, UriKind.Absolute, out Uri? uri) && uri.Scheme is "http" or "https";
        return absolute ? Uri.UnescapeDataString(uri!.AbsolutePath).TrimEnd('/') : null;
    }

    internal static string WithoutQuery(string url)
    {
        (string address, _, string fragment) = QueryString.Split(url);
        // Joins the address and fragment parts from QueryString.Split, dropping the middle part.
        return address + fragment;
    }
}
