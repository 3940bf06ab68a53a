using System.Diagnostics.CodeAnalysis;

namespace SylaZa.Domain.GraphQl;

/// <summary>A <see cref="GraphQlVariableUse"/> is one place a document writes a variable.</summary>
/// <remarks>
/// <para>
/// The name is carried without its <c>$</c> because the declaration is written that
/// way too, and comparing the two must not depend on which side carried the sigil.
/// <para><see href="https://spec.graphql.org/September2025/#sec-Language.Variables"/>
/// </para>
/// </para>
/// </remarks>
public sealed record GraphQlVariableUse
{
    /// <summary>The variable's name, without its leading <c>$</c>.</summary>
    public required string Name { get; init; }

    /// <summary>The span the variable covers, including its <c>$</c>.</summary>
    public required GraphQlSpan Span { get; init; }
}
