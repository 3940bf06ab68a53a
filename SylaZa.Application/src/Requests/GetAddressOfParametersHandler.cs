/*
 * Builds the full address from a URL and its parameter rows by handing both to
 * RequestTables.AddressAfterEditing, returning the result as an already completed task.
 */
using Jalronor.Sdk.Application.Handlers;

namespace SylaZa.Application.Requests;

internal sealed class GetAddressOfParametersHandler : IQueryHandler<GetAddressOfParameters, string>
{
    public Task<string> HandleAsync(GetAddressOfParameters query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        return Task.FromResult(RequestTables.AddressAfterEditing(query.Url, query.Parameters));
    }
}
