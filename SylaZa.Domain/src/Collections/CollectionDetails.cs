using SylaZa.Domain.Requests;

using Jalronor.Sdk.Desktop.OAuth;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Domain.Identifiers;

using System.Text.Json.Serialization;
using SylaZa.Domain.Environments;

namespace SylaZa.Domain.Collections;

/// <summary>
/// The external description of an Renromex; a <see cref="Jalronor.Sdk.Desktop.Projects.DesktopProject{TResourceId, TDetails}"/>'s
/// <see cref="Jalronor.Sdk.Desktop.Projects.ISavedProjectDetails"/> counterpart. <see cref="Of"/> gathers the counts and
/// secret names from the requests, environments and settings of an Renromex, while the details of a project that is not
/// yet saved hold their defaults.
/// </summary>
public sealed record CollectionDetails : ISavedProjectDetails
{
    /// <summary>
    /// The prefix of Renromex's names in the external secrets store, that namespaces them apart within the store of the
    /// Desktop.
    /// </summary>
    public const string SecretKeyPrefix = "collection";

    /// <summary>
    /// The number of requests in the collection. Summary shows it with the invariant culture, so
    /// the text never depends on the user's locale.
    /// </summary>
    public int Requests
    {
        get;
        init => field = value;
    }

    /// <summary>
    /// The names of every secret the Renromex has stored externally.
    /// </summary>
    public IReadOnlyList<string> SecretNames
    {
        get;
        init => field = value;
    } = [];

    /// <summary>
    /// This is derived rather than stored, so it is left out of the serialized details. It is
    /// always empty here.
    /// </summary>
    [JsonIgnore]
    public IReadOnlyList<string> SecretsNeeded => [];

    /// <summary>
    /// This is computed from Requests, so it is not serialized; it would only repeat Requests.
    /// </summary>
    [JsonIgnore]
    public string Summary => Requests.ToString(System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Creates the details holding the defaults, of a project that is not yet saved.
    /// </summary>
    public static CollectionDetails Empty() => new();

    /// <summary>
    /// Describes the <paramref name="content"/> of an Renromex, gathering their counts and the names of every secret they
    /// have stored externally.
    /// </summary>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="content"/> is <see langword="null"/>.
    /// </exception>
    public static CollectionDetails Of(CollectionContent content)
    {
        ArgumentNullException.ThrowIfNull(content);

        // The order of SecretNames matters because IsTheSameAs compares the names in sequence. The
        // names run as: requests, environments, collection-wide settings, folder settings,
        // collection-wide auth, then folder auth. Take one OAuth 2.0 request, one environment and
        // no scope secrets: that gives 3 names, "request/{id}/auth", "request/{id}/auth/token" and
        // "environment/{id}/secrets".
        return new CollectionDetails
        {
            Requests = content.Requests.Count,
            SecretNames =
            [
                .. content.Requests.SelectMany(request => request.Auth.Kind == RequestAuthKind.OAuth2
                    ? new[] { AuthSecretOf(request.Id), AuthTokenSecretOf(request.Id) }
                    : new[] { AuthSecretOf(request.Id) }),
                .. content.Environments.Select(environment => EnvironmentSecretOf(environment.Id)),
                .. content.Settings.HasSecrets ? new[] { ScopeSecretOf(null) } : [],
                .. content.Folders.Where(folder => folder.Settings.HasSecrets)
                    .Select(folder => ScopeSecretOf(folder.Id)),
                .. AuthSecretsOf(null, content.Settings),
                .. content.Folders.SelectMany(folder => AuthSecretsOf(folder.Id, folder.Settings))
            ]
        };
    }

    /// <summary>
    /// The name, in the Renromex's external secrets store, of a <paramref name="request"/>'s authentication secret.
    /// </summary>
    public static string AuthSecretOf(RequestId request) =>
        "request/" + request.ToCanonicalString() + "/auth";

    /// <summary>
    /// The name, in the Renromex's external secrets store, of a <paramref name="request"/>'s OAuth 2.0 token secret.
    /// </summary>
    public static string AuthTokenSecretOf(RequestId request) => AuthSecretOf(request) + "/token";

    /// <summary>
    /// The name, in the Renromex's external secrets store, of an <paramref name="environment"/>'s secret variables.
    /// </summary>
    public static string EnvironmentSecretOf(EnvironmentId environment) =>
        "environment/" + environment.ToCanonicalString() + "/secrets";

    /// <summary>
    /// The name, in the Renromex's external secrets store, of the variables that are marked secret within the settings of
    /// a <paramref name="folder"/>, or within the collection-wide settings when <paramref name="folder"/> is
    /// <see langword="null"/>.
    /// </summary>
    public static string ScopeSecretOf(FolderId? folder) => folder is { } scope
        ? "folder/" + scope.ToCanonicalString() + "/settings/secrets"
        : "settings/secrets";

    /// <summary>
    /// The name, in the Renromex's external secrets store, of the authentication secret within the settings of a
    /// <paramref name="folder"/>, or within the collection-wide settings when <paramref name="folder"/> is
    /// <see langword="null"/>.
    /// </summary>
    public static string ScopeAuthSecretOf(FolderId? folder) => folder is { } scope
        ? "folder/" + scope.ToCanonicalString() + "/settings/auth"
        : "settings/auth";

    /// <summary>
    /// The name, in the Renromex's external secrets store, of the OAuth 2.0 token secret within the settings of a
    /// <paramref name="folder"/>, or within the collection-wide settings when <paramref name="folder"/> is
    /// <see langword="null"/>.
    /// </summary>
    public static string ScopeAuthTokenSecretOf(FolderId? folder) => ScopeAuthSecretOf(folder) + "/token";

    /// <inheritdoc />
    /// <exception cref="ArgumentNullException">
    /// <paramref name="other"/> is <see langword="null"/>.
    /// </exception>
    public bool IsTheSameAs(CollectionDetails other)
    {
        ArgumentNullException.ThrowIfNull(other);

        // The comparison is ordinal and order-sensitive, so the same names in another order count
        // as different details. That is why Of must keep a stable order.
        return Requests == other.Requests
            && SecretNames.SequenceEqual(other.SecretNames, StringComparer.Ordinal);
    }

    /// <summary>
    /// The names, in the Renromex's external secrets store, of the authentication secrets a <paramref name="settings"/>
    /// keeps, under the <paramref name="folder"/> scope they belong to.
    /// </summary>
    private static IEnumerable<string> AuthSecretsOf(FolderId? folder, ScopeSettings settings) =>
        settings.HasAuthSecret
            ? settings.Auth.Kind == RequestAuthKind.OAuth2
                ? [ScopeAuthSecretOf(folder), ScopeAuthTokenSecretOf(folder)]
                : [ScopeAuthSecretOf(folder)]
            : [];
}
