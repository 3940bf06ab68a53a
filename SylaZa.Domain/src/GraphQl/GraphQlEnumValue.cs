/*
 * Holds one enum value as introspection reports it: its name, optional description and deprecation
 * state.
 */
namespace SylaZa.Domain.GraphQl;

/// <summary>Внутренний вид <c>__EnumValue</c>: имя + deprecation-state.</summary>
public sealed record GraphQlEnumValue
{
    public required string Name { get; init; }

    public string? Description { get; init; }

    /// <summary>
    /// Defaults to false when not set at initialization.
    /// </summary>
    public bool IsDeprecated { get; init; }

    public string? DeprecationReason { get; init; }
}
