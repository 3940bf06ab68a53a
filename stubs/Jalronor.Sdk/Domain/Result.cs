// Stand-in for the maker's SDK (Jalronor.Sdk.Domain), which is not to be had: written from its callers.
namespace Jalronor.Sdk.Domain;

/// <summary>The outcome of a domain operation: a success, or a failure that carries its <see cref="Error"/>.</summary>
public sealed class Result
{
    private static readonly Result Succeeded = new(null);

    private Result(Error? error) => Error = error;

    /// <summary>The refusal of a failure; null for a success.</summary>
    public Error? Error { get; }

    public bool IsSuccess => Error is null;

    public bool IsFailure => Error is not null;

    public static Result Success() => Succeeded;

    public static Result Failure(Error error)
    {
        ArgumentNullException.ThrowIfNull(error);
        return new Result(error);
    }
}
