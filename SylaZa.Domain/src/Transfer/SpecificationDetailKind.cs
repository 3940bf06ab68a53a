namespace SylaZa.Domain.Transfer;

/// <summary>What one line of a specification diff is about.</summary>
public enum SpecificationDetailKind
{
    /// <summary>
    /// Each Added and Removed pair reports an entry present on only one side of the diff.
    /// </summary>
    Address,
    Method,
    QueryAdded,
    QueryRemoved,
    HeaderAdded,
    HeaderRemoved,
    PathParameterAdded,
    PathParameterRemoved,
    BodySchema,
    Auth
}
