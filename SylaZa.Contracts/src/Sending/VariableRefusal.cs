namespace SylaZa.Contracts.Sending;

/// <summary>Nothing was sent: the variables the request refers to that resolve nowhere, or
/// whose secret could not be read, with the environment that was in use.</summary>
public sealed record VariableRefusal
{
    /// <summary>The environment in use; null when none was selected.</summary>
    public string? Environment { get; init; }

    /// <summary>Every refused name, without the braces.</summary>
    public required IReadOnlyList<string> Names { get; init; }

    /// <summary>The refused names an environment should have declared.</summary>
    public IReadOnlyList<string> EnvironmentNames { get; set; } = [];

    /// <summary>The refused names that look dynamic (<c>$name</c>) but name no generator.</summary>
    public IReadOnlyList<string> DynamicNames { get; set; } = [];

    /// <summary>True when the names are declared as secrets the secret store would not open.</summary>
    public bool SecretRefused { get; set; }
}
