namespace SylaZa.Contracts.Sending;

/// <summary>A built-in variable, named <c>{{$name}}</c> in a reference, with the key
/// for its one-line description.</summary>
public sealed record ScopedDynamicVariable
{
    /// <summary>The name without its <c>$</c>.</summary>
    public required string Name { get; init; }

    /// <summary>The resource key for the one-line description.</summary>
    public required string DescriptionKey { get; init; }
}
