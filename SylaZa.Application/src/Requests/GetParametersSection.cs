using SylaZa.Contracts.Requests;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace SylaZa.Application.Requests;

/// <summary>
/// The parameters section of a request — the path table, taken from the url,
/// then set over with any recorded value.
/// </summary>
/// <param name="Url">The shown url; <c>:name</c> or <c>{name}</c> segments list the table.</param>
/// <param name="PathValues">The recorded path values, the current pass's first.</param>
/// <param name="Parameters">The recorded parameters, the current pass's first.</param>
public sealed record GetParametersSection(
    string Url,
    IReadOnlyList<PathParameterValue> PathValues,
    IReadOnlyList<RequestRow> Parameters) : IQuery<ParametersSection>;

/// <summary>
/// Counts start from the recorded parameters, and each path row with a value adds one to both
/// counts.
/// </summary>
internal sealed class GetParametersSectionHandler : IQueryHandler<GetParametersSection, ParametersSection>
{
    public Task<ParametersSection> HandleAsync(GetParametersSection query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        IReadOnlyList<PathParameterValue> pathRows = RequestTables.PathParametersOf(query.Url, query.PathValues);

        int counted = RequestTables.Counted(query.Parameters);
        int named = RequestTables.Named(query.Parameters);
        // A path row with an empty value is left out of both counts. For example, two counted
        // parameters and a url with :id set to "7" and {name} blank give 3.
        for (int each = 0; each < pathRows.Count; each++)
        {
            if (pathRows[each].Value.Length > 0)
            {
                counted++;
                named++;
            }
        }

        return Task.FromResult(new ParametersSection { PathRows = pathRows, Counted = counted, Named = named });
    }
}
