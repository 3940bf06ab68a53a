/*
 * Derives display flags for a request's headers section from the header rows, inherited header
 * rows and two auth drafts, without any I/O. It computes counted and named results from the
 * headers, a replaced flag list for the inherited rows and an auth-overridden flag, then returns
 * them in an already completed task.
 */
using SylaZa.Contracts.Requests;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace SylaZa.Application.Requests;

public sealed record GetHeadersSection(
    IReadOnlyList<RequestRow> Headers,
    IReadOnlyList<InheritedHeaderRow> Inherited,
    AuthDraft Auth,
    AuthDraft Sent) : IQuery<HeadersSection>;

internal sealed class GetHeadersSectionHandler : IQueryHandler<GetHeadersSection, HeadersSection>
{
    public Task<HeadersSection> HandleAsync(GetHeadersSection query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        var counted = RequestTables.Counted(query.Headers);
        var named = RequestTables.Named(query.Headers);

        // With no inherited rows, an empty array is used and ReplacedAmong is not called.
        var inherited = query.Inherited.Count != 0
            ? RequestTables.ReplacedAmong(query.Inherited, query.Headers, query.Sent)
            : Array.Empty<bool>();

        // The short-circuit means headers are only checked when the auth type is not None.
        var authOverridden = query.Auth.Type != AuthType.None && RequestAuths.AreOverriddenBy(query.Headers);

        HeadersSection section = new()
        {
            Counted = counted,
            Named = named,
            Replaced = inherited,
            AuthOverridden = authOverridden,
        };
        return Task.FromResult(section);
    }
}
