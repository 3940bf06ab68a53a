/*
 * Carries the result of changing the request tree: an optional new id, branches, places keyed by
 * id, or a refusal.
 */
namespace SylaZa.Contracts.Requests;

public sealed record TreeChangeAnswer
{
    public Guid? CreatedId { get; init; }

    public IReadOnlyList<TreeBranch> Branches { get; init; }

    public IReadOnlyDictionary<Guid, TreePlace> Places { get; init; }

    public RequestRefusal? Refusal { get; init; }

    /// <summary>
    /// True for Created and Done, false only after Refused.
    /// </summary>
    public bool Changed => Refusal is null;

    public static TreeChangeAnswer Created(Guid id) => new() { CreatedId = id };

    public static TreeChangeAnswer Done() => new();

    public static TreeChangeAnswer Refused(RequestRefusal refusal)
        => new() { Refusal = refusal };
}
