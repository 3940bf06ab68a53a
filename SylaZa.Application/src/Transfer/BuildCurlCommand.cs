using SylaZa.Application.Sending;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Transfer;
using SylaZa.Domain.Transfer;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace SylaZa.Application.Transfer;

/// Render the assembled request as a curl command.
///
/// The command carries the request's headers merged with the cookies of its jar. Secrets are
/// hidden unless the caller asks for them, and the command reports whether the text it returns
/// holds any. The effective address is returned alongside it.
public sealed record BuildCurlCommand(
    Guid? CollectionId,
    Guid? RequestId,
    RequestDraft Draft,
    bool HideSecrets) : IQuery<CurlCommand>;

/// <summary>
/// Both dependencies are checked at construction, so a missing one fails when the handler is built
/// rather than on the first query.
/// </summary>
internal sealed class BuildCurlCommandHandler(OutgoingAssembly assembly, TimeProvider clock)
    : IQueryHandler<BuildCurlCommand, CurlCommand>
{
    private readonly OutgoingAssembly _assembly = assembly ?? throw new ArgumentNullException(nameof(assembly));
    private readonly TimeProvider _clock = clock ?? throw new ArgumentNullException(nameof(clock));

    public async Task<CurlCommand> HandleAsync(BuildCurlCommand query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        ArgumentNullException.ThrowIfNull(query.Draft);

        // The literal true and the four nulls are passed positionally; their meaning is fixed by
        // the parameter order of AssembleAsync.
        var assembled = await _assembly
            .AssembleAsync(
                query.Draft,
                query.CollectionId,
                query.RequestId,
                true,
                null,
                null,
                null,
                null,
                cancellationToken)
            .ConfigureAwait(false);

        var request = assembled.Request;
        // With no request to render, only the refusal is returned; Text and Address stay unset.
        if (request is null)
        {
            return new CurlCommand { Refused = assembled.Refused };
        }

        // The jar's cookies go out too, so the command shows them.
        var jar = request.Cookies;
        if (jar is not null)
        {
            // The jar matches cookies against the real address, so the masked address is revealed
            // before it becomes a Uri.
            var url = new Uri(assembled.Mask.RevealAddress(request.Address.ToString()));
            request = request with { Headers = jar.Over(request.Headers, url, _clock.GetUtcNow()) };
        }

        var mask = assembled.Mask;
        // Both forms are always written so that comparing them shows whether the revealed text
        // differs, that is, holds a secret.
        var hidden = CurlText.Write(request, assembled.Basic, mask, hide: true);
        var revealed = CurlText.Write(request, assembled.Basic, mask, hide: false);
        var address = request.Address.ToString();

        return new CurlCommand
        {
            Text = query.HideSecrets ? hidden : revealed,
            TextHoldsSecrets = !query.HideSecrets && !string.Equals(hidden, revealed, StringComparison.Ordinal),
            Address = mask.RevealAddress(address),
            AddressHoldsSecrets = mask.IsIn(address),
        };
    }
}
