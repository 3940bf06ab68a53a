namespace SylaZa.Application.GraphQl;

/// <summary>
/// A schema held read, with when it was read.
/// </summary>
/// <param name="FetchedAt">When it was read.</param>
/// <param name="Schema">The schema.</param>
internal sealed record KeptSchema(DateTimeOffset FetchedAt, Domain.GraphQl.GraphQlSchema Schema);
