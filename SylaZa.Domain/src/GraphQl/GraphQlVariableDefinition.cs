using System.Diagnostics.CodeAnalysis;

namespace SylaZa.Domain.GraphQl;

/// <summary>A <see cref="GraphQlVariableDefinition"/> is a variable an operation declares, with the type the document writes for it.</summary>
/// <remarks>
/// <para>
/// The type is kept exactly as written, including its list wrapping and nonnull markers.
/// <para><see href="https://spec.graphql.org/September2025/#sec-Language.Variables"/>
/// </para>
/// </para>
/// </remarks>
public sealed record GraphQlVariableDefinition
{
    /// <summary>The variable's name, without its leading <c>$</c>.</summary>
    public required string Name { get; init; }

    /// <summary>The type the document writes, exactly as written.</summary>
    public required string Type { get; init; }

    /// <summary>The span the name covers, which is where a finding about it points.</summary>
    public required GraphQlSpan Span { get; init; }
}
