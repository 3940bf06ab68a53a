namespace SylaZa.Domain.Sending;

/// <summary>One dynamic variable a placeholder can name: its <c>$</c> name and the key of the words that describe it.</summary>
public sealed record DynamicVariable
{
    /// <summary>The name with its <c>$</c>, as a placeholder writes it, for example <c>$guid</c>.</summary>
    public required string Name { get; init; }

    /// <summary>The resource key of the one-line description.</summary>
    public required string DescriptionKey { get; init; }
}
