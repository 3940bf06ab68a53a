/*
 * Immutable record pairing a request's earlier specified operation with its new specified request;
 * initializers must set all four properties.
 */
using System.Collections.Generic;

namespace SylaZa.Domain.Transfer;

public sealed record ChangedOperation
{
    public required SylaZa.Domain.Requests.RequestId Request { get; init; }
    public required SpecifiedOperation Before { get; init; }
    public required SpecifiedRequest After { get; init; }
    public required IReadOnlyList<SpecificationDetail> Details { get; init; }
}
