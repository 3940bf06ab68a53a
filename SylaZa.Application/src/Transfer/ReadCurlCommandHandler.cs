/*
 * Turns pasted curl command text into a request draft and a suggested request name.
 * CurlParser.Read supplies the method, address, headers, body and credentials, and each goes
 * through its translation helper into the draft. The name is built from the method and the address
 * path. Text the parser cannot read yields an empty CurlImport instead of an error.
 */
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Credentials;
using SylaZa.Application.Requests;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Transfer;
using SylaZa.Domain.Requests;
using SylaZa.Domain.Transfer;

namespace SylaZa.Application.Transfer;

internal sealed class ReadCurlCommandHandler : IQueryHandler<ReadCurlCommand, CurlImport>
{
    public Task<CurlImport> HandleAsync(ReadCurlCommand query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        ArgumentNullException.ThrowIfNull(query.Text);
        CurlReading read = CurlParser.Read(query.Text);
        if (read is null)
        {
            return Task.FromResult(new CurlImport());
        }
        RequestMethod method = MethodTranslation.ToContract(read.Method);
        RequestDraft draft = new()
        {
            Method = method,
            Url = read.Address,
            Parameters = RequestTables.ParametersAfterTyping(read.Address, []),
            Headers = RowTranslation.ToContract(read.Headers),
            Body = BodyTranslation.ToContract(read.Body),
            Auth = AuthOf(read.Auth)
        };
        string derived = method.Name + " " + PathOf(read.Address);
        return Task.FromResult(new CurlImport
        {
            Draft = draft,
            Name = derived.Length > ApiRequest.MaximumNameLength ? derived[..ApiRequest.MaximumNameLength] : derived,
            Ignored = read.Ignored
        });
    }

    /// <summary>
    /// A missing credential makes auth?.Kind null, which falls to AuthDraft.None, as does any
    /// unlisted kind. AWS signing always uses the access-key source, with User as the key id.
    /// </summary>
    private static AuthDraft AuthOf(CurlAuthentication? auth) => auth?.Kind switch
    {
        Domain.Requests.RequestAuthKind.Bearer => new AuthDraft
        {
            Type = AuthType.Bearer, Token = auth.Secret
        },
        Domain.Requests.RequestAuthKind.Basic => new AuthDraft
        {
            Type = AuthType.Basic, User = auth.User, Password = auth.Secret
        },
        Domain.Requests.RequestAuthKind.Ntlm => new AuthDraft
        {
            Type = AuthType.Ntlm, User = auth.User, Password = auth.Secret
        },
        Domain.Requests.RequestAuthKind.Digest => new AuthDraft
        {
            Type = AuthType.Digest, User = auth.User, Password = auth.Secret,
            Domain = auth.Domain
        },
        Domain.Requests.RequestAuthKind.AwsSignature => new AuthDraft
        {
            Type = AuthType.AwsSignature, AwsSource = AwsCredentialSource.AccessKey,
            AwsAccessKeyId = auth.User, AwsSecretKey = auth.Secret,
            AwsSessionToken = auth.SessionToken, AwsRegion = auth.Region, AwsService = auth.Service,
            AwsSignBody = auth.SignBody
        },
        _ => AuthDraft.None
    };

    private static string PathOf(string address)
    {
        int offset = address.IndexOfAny(['?', '#']);
        string address2 = offset < 0 ? address : address[..offset];
        int paths = address2.IndexOf("://", StringComparison.Ordinal);
        // Searching from just past "://" skips the scheme's own slashes. Without a scheme, the
        // search starts at 0.
        int path = address2.IndexOf('/', paths < 0 ? 0 : paths + 3);
        return path < 0 ? "/" : address2[path..];
    }
}
