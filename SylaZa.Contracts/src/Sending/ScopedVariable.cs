using System.Collections.Generic;

namespace SylaZa.Contracts.Sending;

/// <summary>One variable, as the host holds it: its value, and where that value came
/// from — what a "{{name}}" resolves to.</summary>
public sealed record ScopedVariable
{
    /// <summary>Without the braces.</summary>
    public required string Name { get; init; }

    /// <summary>Null when the provider had none.</summary>
    public string? Value { get; init; }

    /// <summary>Whether the value is secret and hidden in the panel.</summary>
    public bool Secret { get; init; }

    /// <summary>Where the value came from.</summary>
    public required VariableSource Source { get; init; }

    /// <summary>The sources this value shadows.</summary>
    public IReadOnlyList<VariableSource> Hidden { get; init; } = [];
}
