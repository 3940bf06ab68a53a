namespace SylaZa.Domain.GraphQl;

/// <summary>How grave a diagnostic is.</summary>
public enum GraphQlSeverity
{
    /// <summary>
    /// The two grades a diagnostic can carry, the graver first.
    /// </summary>
    Error,
    Warning
}
