/*
 * Pretty-prints JSON only when RequestBodies reports that the text can be formatted. Otherwise,
 * including on unreadable input, it returns the text unchanged as an already completed task.
 */
using Jalronor.Sdk.Application.Handlers;

namespace SylaZa.Application.Requests;

internal sealed class FormatJsonBodyHandler : IQueryHandler<FormatJsonBody, string>
{
    public Task<string> HandleAsync(FormatJsonBody query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        string json = RequestBodies.Read(query.Json).CanFormat
            ? RequestBodies.FormatJson(query.Json)
            : query.Json;

        return Task.FromResult(json);
    }
}
