// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.History), not to be had: written from its callers.
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Desktop.History;

/// <summary>The bytes kept beside an entry of the history named <paramref name="Name"/>; null when none are.</summary>
public sealed record GetHistoryAttachment(string Name, string Scope, Guid Id, int Index = 0) : IQuery<byte[]?>;

internal sealed class GetHistoryAttachmentHandler(IServiceProvider services) : IQueryHandler<GetHistoryAttachment, byte[]?>
{
    public Task<byte[]?> HandleAsync(GetHistoryAttachment query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        return services.GetRequiredKeyedService<IExecutionHistory>(query.Name).AttachmentAsync(query.Scope, query.Id, query.Index, cancellationToken);
    }
}
