// Stand-in for the maker's SDK (Jalronor.Sdk.Domain), which is not to be had: written from its callers.
namespace Jalronor.Sdk.Domain;

/// <summary>Why a domain rule refused something: a stable code, a message and the fields it concerns.</summary>
public sealed record Error
{
    /// <summary>The stable code callers switch on, for example "renromex.requests.not_found".</summary>
    public required string Code { get; init; }

    /// <summary>The refusal told in words.</summary>
    public required string Message { get; init; }

    /// <summary>The fields or values the refusal is about; empty when it concerns none.</summary>
    public IReadOnlyList<string> Subjects { get; init; } = [];
}
